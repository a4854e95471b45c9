/*
 * Renders the 401 page for an ErrorViewModel in one pass through ExecuteAsync, writing fixed
 * markup interleaved with model values that carry fallback arguments. The model supplies the
 * title, status code and message, and flags whether the user caused the error. The per-request
 * services settings choose which account button appears. The shared ErrorDetails partial is
 * written with the same model before the closing navigation buttons, and markup order follows call
 * order exactly, so moving a Write call moves its output.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    #line default
    using System;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/401.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Error_401 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    #nullable disable
    {
        #line 1 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<global::Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; }

        #line default
        #line 2 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Http.IHttpContextAccessor _HttpContextAccessor { get; private set; }

        #line default
        #line 3 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        #line default
        #line 4 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; }

        #line default
        #line 5 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        #line default
        #line 6 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        #line default
        #line 7 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        #line default
        #line 8 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        #line default
        #line 9 "/Views/Shared/Error/401.cshtml"
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }

        #line default
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom, and each branch only decides whether a block of markup is
        /// emitted, never its order. Model is used without a null check throughout, so the view
        /// must always be given an ErrorViewModel.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
#nullable restore
#line 19 "/Views/Shared/Error/401.cshtml"
 
                // Sets the title before any output, with "Unauthorized" as the fallback argument,
                // so anything reading ViewBag.Title later in the request sees the same title as
                // the subheading.
                ViewBag.Title = Model.GetTitleOrDefault("Unauthorized");
            

#line default
#line hidden
#nullable disable
// The heading word stays fixed whatever the model holds; only the small line under it carries the
// model's code and title.
WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-ban text-danger\"></i> Unauthorized\r\n        <div class=\"small\">");
#nullable restore
#line 26 "/Views/Shared/Error/401.cshtml"
                      // Write HTML-encodes the returned value; with 401 and "Unauthorized" as
                      // fallback arguments, a model that falls back on both yields "401 -
                      // Unauthorized".
                      Write(Model.GetStatusCodeOrDefault(401));

#line default
#line hidden
#nullable disable
WriteLiteral(" - ");
#nullable restore
#line 26 "/Views/Shared/Error/401.cshtml"
                                                               Write(Model.GetTitleOrDefault("Unauthorized"));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 884, "\"", 909, 1);
#nullable restore
#line 29 "/Views/Shared/Error/401.cshtml"
// Url.Content resolves "~/" against the app's path base, so the dashboard link still works when
// the site is hosted under a sub-path.
WriteAttributeValue("", 891, Url.Content("~/"), 891, 18, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n");
#nullable restore
#line 36 "/Views/Shared/Error/401.cshtml"
         // Only errors flagged as coming from the user get the CommunicationErrorYouOnly partial,
         // followed by a spacer div that separates it from the message.
         if (Model.ErrorFromUser)
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "/Views/Shared/Error/401.cshtml"
       Write(await Html.PartialAsync("Error/Parts/CommunicationErrorYouOnly", Model));

#line default
#line hidden
#nullable disable
WriteLiteral("            <div class=\"mt-5\"></div>\r\n");
#nullable restore
#line 39 "/Views/Shared/Error/401.cshtml"
        }

#line default
#line hidden
#nullable disable
WriteLiteral("        <div>");
#nullable restore
#line 40 "/Views/Shared/Error/401.cshtml"
        // Write encodes the message, so markup inside a model message shows as text rather than
        // HTML.
        Write(Model.GetMessageOrDefault("Unauthorized"));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n        \r\n");
#nullable restore
#line 42 "/Views/Shared/Error/401.cshtml"
         // Exact, case-sensitive string match: only "WindowsAuth" or "OpenId" writes an account
         // button, and any other value, null included, writes none. Unlike the 403 page, no
         // CanChangeAccount check gates these buttons.
         if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
        {

#line default
#line hidden
#nullable disable
WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
BeginWriteAttribute("href", "\r\n               href=\"", 1470, "\"", 1563, 1);
// Url.Action adds the current identity name as the userName value, so Account/Login receives the
// name the request is authenticated with.
WriteAttributeValue("", 1493, 
#nullable restore
#line 44 "/Views/Shared/Error/401.cshtml"
                            Url.Action("Login", "Account", new { userName = User.Identity.Name })

#line default
#line hidden
#nullable disable
, 1493, 70, false);
EndWriteAttribute();
// The note tells the user that returning to the Windows account needs all browser windows closed,
// since integrated security offers no log-out.
WriteLiteral(">\r\n                <i class=\"fas fa-fw fa-arrow-right-to-bracket\"></i> Log in with a different account\r\n            </a>\r\n            <div class=\"small text-black-50\"><i class=\"far fa-exclamation fa-fw\"></i> NOTE: If you log in with a different account, you must close all windows of your browser to change back to your Windows account. There is no log out button since this is integrated security.</div>\r\n");
#nullable restore
#line 48 "/Views/Shared/Error/401.cshtml"
        }
        else if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "OpenId")
        {

#line default
#line hidden
#nullable disable
WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
BeginWriteAttribute("href", " href=\"", 2113, "\"", 2149, 1);
#nullable restore
#line 50 "/Views/Shared/Error/401.cshtml"
// Links to the Logout action on the Home controller; written only when the configured type is
// exactly "OpenId".
WriteAttributeValue("", 2120, Url.Action("Logout", "Home"), 2120, 29, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" id=\"logout\" title=\"Log out\">\r\n                <i class=\"fas fa-arrow-right-from-bracket\"></i><span class=\"d-none d-sm-inline-block ml-1\">Log out</span>\r\n            </a>\r\n");
#nullable restore
#line 53 "/Views/Shared/Error/401.cshtml"
        }

#line default
#line hidden
#nullable disable
WriteLiteral("    </div>\r\n</div>\r\n");
#nullable restore
#line 56 "/Views/Shared/Error/401.cshtml"
// Awaited so the ErrorDetails partial, rendered with the same model, is written after the card and
// before the buttons.
Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

#line default
#line hidden
#nullable disable
// Go Back has no href and relies on history.back(), so it needs JavaScript and does nothing when
// the tab has no earlier entry.
WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 2617, "\"", 2642, 1);
#nullable restore
#line 59 "/Views/Shared/Error/401.cshtml"
WriteAttributeValue("", 2624, Url.Content("~/"), 2624, 18, false);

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
