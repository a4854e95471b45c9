/*
 * Renders the 403 page for an ErrorViewModel in one pass through ExecuteAsync, writing fixed
 * markup interleaved with model values that carry fallback arguments. The model decides whether
 * the user-caused partial appears and, through CanChangeAccount, whether any account button
 * appears at all. The per-request services settings then choose between a Windows sign-in link and
 * an OpenID log-out. The shared ErrorDetails partial and the navigation buttons close the page,
 * and markup order follows call order exactly.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    #line default
    using System;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/403.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Error_403 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    #nullable disable
    {
        #line 1 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<global::Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; }

        #line default
        #line 2 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Http.IHttpContextAccessor _HttpContextAccessor { get; private set; }

        #line default
        #line 3 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        #line default
        #line 4 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; }

        #line default
        #line 5 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        #line default
        #line 6 "/Views/Shared/Error/403.cshtml"
        /// <summary>
        /// Builds the root and action links; results depend on the current request's path base and
        /// routes.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        #line default
        #line 7 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        #line default
        #line 8 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        #line default
        #line 9 "/Views/Shared/Error/403.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }

        #line default
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom, with branches deciding only whether a block is emitted.
        /// Model is used without a null check throughout, so the view must always be given an
        /// ErrorViewModel.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 19 "/Views/Shared/Error/403.cshtml"
 
                // Set before any output with "Forbidden" as the fallback argument, so later
                // readers of ViewBag.Title in the request get the same title as the subheading
                // below.
                ViewBag.Title = Model.GetTitleOrDefault("Forbidden");
            

#line default
#line hidden
#nullable disable
WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-ban text-danger\"></i> Forbidden\r\n        <div class=\"small\">");
#nullable restore
#line 26 "/Views/Shared/Error/403.cshtml"
                      // Encoded by Write; with the fallback arguments 403 and "Forbidden", a model
                      // that falls back on both yields the subheading "403 - Forbidden".
                      Write(Model.GetStatusCodeOrDefault(403));

#line default
#line hidden
#nullable disable
WriteLiteral(" - ");
#nullable restore
#line 26 "/Views/Shared/Error/403.cshtml"
                                                               Write(Model.GetTitleOrDefault("Forbidden"));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 873, "\"", 898, 1);
#nullable restore
#line 29 "/Views/Shared/Error/403.cshtml"
// Url.Content resolves "~/" against the app's path base, so the dashboard link survives hosting
// under a sub-path.
WriteAttributeValue("", 880, Url.Content("~/"), 880, 18, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n");
#nullable restore
#line 37 "/Views/Shared/Error/403.cshtml"
         // User-caused errors get the CommunicationErrorYouOnly partial; unlike the 401 page no
         // spacer div follows it, and the message div below carries a my-4 vertical margin
         // instead.
         if (Model.ErrorFromUser)
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/Views/Shared/Error/403.cshtml"
       Write(await Html.PartialAsync("Error/Parts/CommunicationErrorYouOnly", Model));

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "/Views/Shared/Error/403.cshtml"
        }

#line default
#line hidden
#nullable disable
WriteLiteral("        <div class=\"my-4\">");
#nullable restore
#line 41 "/Views/Shared/Error/403.cshtml"
        // The fallback here is a full sentence rather than the title word, used when the model
        // gives no message; Write HTML-encodes whichever text results.
        Write(Model.GetMessageOrDefault("You have no access to this page"));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n\r\n");
#nullable restore
#line 43 "/Views/Shared/Error/403.cshtml"
         // Gate for both account buttons: when false, no sign-in or log-out link is written,
         // whatever the authentication type.
         if (Model.CanChangeAccount)
        {
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "/Views/Shared/Error/403.cshtml"
             // Exact, case-sensitive match on the configured string; any value other than
             // "WindowsAuth" or "OpenId", null included, writes no button even when
             // CanChangeAccount is true.
             if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
            {

#line default
#line hidden
#nullable disable
WriteLiteral("                <a class=\"btn btn-primary mt-3\"");
BeginWriteAttribute("href", "\r\n                   href=\"", 1493, "\"", 1590, 1);
// Adds the current identity name as userName to the Account/Login link, so Login receives the name
// the request is authenticated with.
WriteAttributeValue("", 1520, 
#nullable restore
#line 47 "/Views/Shared/Error/403.cshtml"
                                Url.Action("Login", "Account", new { userName = User.Identity.Name })

#line default
#line hidden
#nullable disable
, 1520, 70, false);
EndWriteAttribute();
// The note warns that returning to the Windows account needs all browser windows closed, as
// integrated security gives no log-out.
WriteLiteral(">\r\n                    <i class=\"fas fa-fw fa-arrow-right-to-bracket\"></i> Log in with a different account\r\n                </a>\r\n                <div class=\"small text-black-50\">\r\n                    <i class=\"far \r\nfa-fw\"></i> \r\n                    NOTE: If you log in with a different account, you must close all windows of your browser \r\n                    to change back to your Windows account. There is no logout button since this is integrated security.\r\n                </div>\r\n");
#nullable restore
#line 55 "/Views/Shared/Error/403.cshtml"
            }
            else if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "OpenId")
            {

#line default
#line hidden
#nullable disable
WriteLiteral("                <a class=\"btn btn-primary mt-3\"");
BeginWriteAttribute("href", " href=\"", 2234, "\"", 2270, 1);
#nullable restore
#line 57 "/Views/Shared/Error/403.cshtml"
// Links to the Logout action on the Home controller; reached only for "OpenId" with
// CanChangeAccount true.
WriteAttributeValue("", 2241, Url.Action("Logout", "Home"), 2241, 29, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" id=\"logout\" title=\"Log out\">\r\n                    <i class=\"fas fa-arrow-right-from-bracket\"></i><span class=\"d-none d-sm-inline-block ml-1\">Log out</span>\r\n                </a>\r\n");
#nullable restore
#line 60 "/Views/Shared/Error/403.cshtml"
            }
        

#line default
#line hidden
#nullable disable
#nullable restore
#line 61 "/Views/Shared/Error/403.cshtml"
        }

#line default
#line hidden
#nullable disable
WriteLiteral("    </div>\r\n</div>\r\n");
#nullable restore
#line 64 "/Views/Shared/Error/403.cshtml"
// Awaited so the ErrorDetails partial, given the same model, lands between the card and the
// navigation buttons.
Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

#line default
#line hidden
#nullable disable
// Go Back is client-side only: history.back() needs JavaScript and does nothing when the tab has
// no earlier entry.
WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 2761, "\"", 2786, 1);
#nullable restore
#line 67 "/Views/Shared/Error/403.cshtml"
WriteAttributeValue("", 2768, Url.Content("~/"), 2768, 18, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
// Closes the page with a second dashboard link, matching the one in the header toolbar.
WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
