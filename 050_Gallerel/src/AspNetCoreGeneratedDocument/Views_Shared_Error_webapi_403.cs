/*
 * Builds the page for a 403 answer from the web API, taking its title, status code and message
 * from ErrorViewModel and falling back to fixed "Forbidden" texts. ExecuteAsync streams the whole
 * page in a single pass: a header with a dashboard link, a card with the message and an account
 * control, the ErrorDetails partial, and a footer with back and dashboard buttons. The account
 * control depends on the Authenticationtype read from the services settings for this request.
 * "WindowsAuth" yields a link to sign in as someone else, "OpenId" yields a log-out link, and
 * other values yield no control.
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
#line 1 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
using Gallerel.WebClientCore.Models.Error;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier links this class to /Views/Shared/Error/webapi_403.cshtml, so resolving that
    /// view path produces an instance of it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/webapi_403.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_webapi_403 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<ErrorViewModel>
    {
        /// <summary>
        /// IOptionsSnapshot re-evaluates the options per request, so a changed Authenticationtype
        /// affects the next page rendered without a restart.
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
        /// All RazorInject properties are filled by the view activator before ExecuteAsync is
        /// called. The default! initializers exist only to satisfy nullability checks.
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
        /// The title goes into ViewBag before any output, so readers of ViewBag.Title such as a
        /// layout already see it. The partials are awaited in sequence, which keeps their HTML in
        /// its place among the literal fragments.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            ViewBag.Title = Model.GetTitleOrDefault("Forbidden");
            WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-ban text-danger\"></i> Forbidden\r\n        <div class=\"small\">");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
                      // Values passed to Write are HTML-encoded, so model text shows up literally.
                      // The fixed markup around them goes through WriteLiteral unencoded.
                      Write(Model.GetStatusCodeOrDefault(403));

#line default
#line hidden
#nullable disable
            WriteLiteral(" - ");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
                                                         Write(Model.GetTitleOrDefault("Forbidden"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 873, "\"", 898, 1);
#nullable restore
#line 10 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
// "~/" is resolved against the request's path base, so the dashboard button reaches the
// application root even when the site runs below a sub-path.
WriteAttributeValue("", 880, Url.Content("~/"), 880, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n");
#nullable restore
#line 16 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
         // ErrorFromUser puts the CommunicationErrorYouOnly partial and a spacer above the
         // message. When it is false, only the message follows.
         if (Model.ErrorFromUser)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            ");
#nullable restore
#line 18 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
       Write(await Html.PartialAsync("Error/Parts/CommunicationErrorYouOnly", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"mt-5\"></div>\r\n");
#nullable restore
#line 20 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div>");
#nullable restore
#line 21 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
        // The model's message is written encoded, with "Forbidden" as the fallback passed to
        // GetMessageOrDefault.
        Write(Model.GetMessageOrDefault("Forbidden"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        \r\n");
#nullable restore
#line 23 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
         // String == is an exact, case-sensitive match. Any Authenticationtype other than the two
         // literals tested here leaves the card without an account button.
         if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
            BeginWriteAttribute("href", " href=\"", 1456, "\"", 1533, 1);
#nullable restore
#line 25 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
// The Login action of the Account controller receives the current identity's name as its userName
// route value.
WriteAttributeValue("", 1463, Url.Action("Login", "Account", new { userName = User.Identity.Name }), 1463, 70, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-arrow-right-to-bracket\"></i> Login with a different account</a>\r\n            <div class=\"small text-black-50\"><i class=\"far fa-exclamation fa-fw\"></i> NOTE: If you log in with a different account, you must close all windows of your browser to change back to your Windows account. There is no log out button since this is integrated security.</div>\r\n");
#nullable restore
#line 27 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
        }
        else if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "OpenId")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"btn btn-primary mt-3\"");
            BeginWriteAttribute("href", " href=\"", 2050, "\"", 2086, 1);
#nullable restore
#line 29 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
// For OpenId the button links to the Home controller's Logout action, and the id "logout" and the
// title are written onto the same anchor.
WriteAttributeValue("", 2057, Url.Action("Logout", "Home"), 2057, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" id=\"logout\" title=\"Log out\">\r\n                <i class=\"fas fa-arrow-right-from-bracket\"></i><span class=\"d-none d-sm-inline-block ml-1\">Log out</span>\r\n            </a>\r\n");
#nullable restore
#line 32 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n</div>\r\n");
#nullable restore
#line 35 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
// The ErrorDetails partial follows the card and is rendered whatever branch was taken above.
Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

#line default
#line hidden
#nullable disable
            // The Go Back button relies on the browser's history.back(), so it makes no request of
            // its own and has no effect when there is no previous page.
            WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 2554, "\"", 2579, 1);
#nullable restore
#line 38 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_403.cshtml"
WriteAttributeValue("", 2561, Url.Content("~/"), 2561, 18, false);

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
