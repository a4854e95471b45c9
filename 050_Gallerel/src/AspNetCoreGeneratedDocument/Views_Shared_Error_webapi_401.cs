/*
 * Renders the page shown when the web API answers 401, filling its title, status code and message
 * from ErrorViewModel with fixed "Unauthorized" texts as fallbacks. ExecuteAsync writes everything
 * in one pass from top to bottom: a header with a dashboard link, a card holding the message, the
 * shared ErrorDetails partial, and a footer with back and dashboard buttons. The account control
 * inside the card is chosen on each request from the configured Authenticationtype. Windows
 * authentication gets a re-login link, OpenId gets a log-out link, and any other value gets
 * neither.
 */
#pragma warning disable 219, 1998
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
#nullable restore
#line 1 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
using Gallerel.WebClientCore.Models.Error;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier ties this class to the view path /Views/Shared/Error/webapi_401.cshtml, which
    /// is how a lookup for that view finds it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/webapi_401.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_webapi_401 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<ErrorViewModel>
    {
        /// <summary>
        /// Because this is read through IOptionsSnapshot, each request sees the settings as they
        /// are currently configured. Its Authenticationtype decides which account button the card
        /// shows.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Options.IOptionsSnapshot<Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Http.IHttpContextAccessor _HttpContextAccessor { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Like every RazorInject property, this is assigned by the view activator before
        /// ExecuteAsync runs. The default! initializer only satisfies the non-nullable type until
        /// then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<ErrorViewModel> Html { get; private set; } = default!;
        #pragma warning disable 1998
        /// <summary>
        /// The order of steps matters. ViewBag.Title is set before any markup is written, so
        /// anything that reads the title afterwards, such as a layout, sees it. Each partial is
        /// awaited where it stands, so its HTML lands exactly between the surrounding literals.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            ViewBag.Title = Model.GetTitleOrDefault("Unauthorized");
            WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-ban text-danger\"></i> Unauthorized\r\n        <div class=\"small\">");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
                      // Write HTML-encodes its value, so a status code or title taken from the
                      // model appears as text rather than being parsed as markup. WriteLiteral
                      // writes its text unencoded.
                      Write(Model.GetStatusCodeOrDefault(401));

#line default
#line hidden
#nullable disable
            WriteLiteral(" - ");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
                                                         Write(Model.GetTitleOrDefault("Unauthorized"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 882, "\"", 907, 1);
#nullable restore
#line 10 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
// Url.Content resolves the ~/ prefix against the request's path base. For an app hosted under
// /monitor, the dashboard link therefore becomes /monitor/.
WriteAttributeValue("", 889, Url.Content("~/"), 889, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n");
#nullable restore
#line 16 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
         // When the error is attributed to the user, the CommunicationErrorYouOnly partial is
         // rendered ahead of the message, followed by a spacer. Otherwise the card starts directly
         // with the message.
         if (Model.ErrorFromUser)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            ");
#nullable restore
#line 18 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
       Write(await Html.PartialAsync("Error/Parts/CommunicationErrorYouOnly", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"mt-5\"></div>\r\n");
#nullable restore
#line 20 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div>");
#nullable restore
#line 21 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
        // "Unauthorized" is the fallback text handed to GetMessageOrDefault. The result is encoded
        // like every other Write.
        Write(Model.GetMessageOrDefault("Unauthorized"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        \r\n");
#nullable restore
#line 23 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
         // The == comparison is ordinal and case-sensitive, so only the exact strings
         // "WindowsAuth" and "OpenId" produce a button. A value such as "windowsauth" renders the
         // message with no account control.
         if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
            BeginWriteAttribute("href", "\r\n               href=\"", 1468, "\"", 1561, 1);
#nullable restore
#line 25 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
// The current identity's name is passed as the userName route value to the Account controller's
// Login action, so that action knows which account is in use now.
WriteAttributeValue("", 1491, Url.Action("Login", "Account", new { userName = User.Identity.Name }), 1491, 70, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <i class=\"fas fa-fw fa-arrow-right-to-bracket\"></i> Log in with a different account\r\n            </a>\r\n            <div class=\"small text-black-50\"><i class=\"far fa-exclamation fa-fw\"></i> NOTE: If you log in with a different account, you must close all windows of your browser to change back to your Windows account. There is no log out button since this is integrated security.</div>\r\n");
#nullable restore
#line 29 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
        }
        else if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "OpenId")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
            BeginWriteAttribute("href", " href=\"", 2111, "\"", 2147, 1);
#nullable restore
#line 31 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
// Under OpenId the card offers a link to the Home controller's Logout action instead. The id and
// title written next belong to this anchor.
WriteAttributeValue("", 2118, Url.Action("Logout", "Home"), 2118, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" id=\"logout\" title=\"Log out\">\r\n                <i class=\"fas fa-arrow-right-from-bracket\"></i><span class=\"d-none d-sm-inline-block ml-1\">Log out</span>\r\n            </a>\r\n");
#nullable restore
#line 34 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n</div>\r\n");
#nullable restore
#line 37 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
// ErrorDetails is rendered for every visitor, outside the card and after the account controls.
Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

#line default
#line hidden
#nullable disable
            // history.back() runs only in the browser and returns to the previous page without a
            // server request. If there is no earlier history entry, the button does nothing.
            WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 2615, "\"", 2640, 1);
#nullable restore
#line 40 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_401.cshtml"
WriteAttributeValue("", 2622, Url.Content("~/"), 2622, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
