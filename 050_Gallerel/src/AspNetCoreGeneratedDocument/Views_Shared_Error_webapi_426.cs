/*
 * Produces the page for a 426 answer from the web API, which here means the product key is expired
 * or invalid, using "Product Key Invalid" as the fallback title and 426 as the fallback code.
 * ExecuteAsync writes a header with a dashboard link, then a card containing the ProductKey
 * partial, a seasonal key icon and the message with a note that data is still being collected.
 * After the card come the ErrorDetails partial and a footer. The footer adds a Manage License
 * button only when the model marks the user as a global administrator. Unlike the 401 and 403
 * pages, this one reads no authentication settings and offers no account controls.
 */
#pragma warning disable 219, 1998
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
#nullable restore
#line 1 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
using Gallerel.WebClientCore.Models.Error;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier maps this class to /Views/Shared/Error/webapi_426.cshtml for view lookup.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/webapi_426.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_webapi_426 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<ErrorViewModel>
    {
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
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
        /// ViewBag.Title is set first, before any markup. The visible heading text "Upgrade
        /// Required" is fixed, while the small line beneath it shows the model's code and title.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            ViewBag.Title = Model.GetTitleOrDefault("Product Key Invalid");
            WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-code-merge\"></i> Upgrade Required\r\n        <div class=\"small\">");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
                      // Write encodes these model values. 426 is only the fallback handed to
                      // GetStatusCodeOrDefault.
                      Write(Model.GetStatusCodeOrDefault(426));

#line default
#line hidden
#nullable disable
            WriteLiteral(" - ");
#nullable restore
#line 7 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
                                                         Write(Model.GetTitleOrDefault("Product Key Invalid"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 500, "\"", 525, 1);
#nullable restore
#line 10 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
WriteAttributeValue("", 507, Url.Content("~/"), 507, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n        ");
#nullable restore
#line 16 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
   // The ProductKey partial opens the card and receives the same model as this page.
   Write(await Html.PartialAsync("Error/Parts/ProductKey", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        <div class=\"d-flex flex-wrap mt-2\">\r\n            <div class=\"mr-2\">\r\n");
#nullable restore
#line 19 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
                 // The icon is chosen by the server's local month. Months 11, 12, 1, 2 and 3 show
                 // the snow cloud: for example March (3) passes 3 < 4 and November (11) passes 11
                 // > 10. Months 4 to 10, including April and October, fall to the rain cloud
                 // branch.
                 if (DateTime.Now.Month < 4 || DateTime.Now.Month > 10)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                        <i class=\"far fa-key text-danger\" data-fa-transform=\"shrink-6 right-4 down-3\"></i>\r\n                        <i class=\"far fa-cloud-snow text-black-30\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n                    </span>\r\n");
#nullable restore
#line 24 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                        <i class=\"far fa-key text-danger\" data-fa-transform=\"shrink-6 right-4 down-3\"></i>\r\n                        <i class=\"far fa-cloud-rain text-info\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n                    </span>\r\n");
#nullable restore
#line 30 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n            <div>\r\n                ");
#nullable restore
#line 33 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
           // The fallback message is passed to GetMessageOrDefault, and the result is
           // HTML-encoded.
           Write(Model.GetMessageOrDefault("Your product key is either expired or invalid"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <div class=\"text-black-50 small\">Log API and Logging Service will still receive and save data. Nothing will be lost while you update your license.</div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line 37 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
// ErrorDetails is always rendered below the card, independent of the model's administrator flag.
Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

#line default
#line hidden
#nullable disable
            // history.back() is handled entirely in the browser. If there is no earlier page, the
            // button does nothing.
            WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 2250, "\"", 2275, 1);
#nullable restore
#line 40 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
WriteAttributeValue("", 2257, Url.Content("~/"), 2257, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n");
#nullable restore
#line 41 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
     // Only when IsGlobalAdministratorUser is true does the footer gain the Manage License link.
     // Other users see just the back and dashboard buttons.
     if (Model.IsGlobalAdministratorUser)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 2435, "\"", 2479, 1);
#nullable restore
#line 43 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
// Url.Content resolves ~/Admin/ManageLicense against the path base. Under a base of /monitor, for
// example, it yields /monitor/Admin/ManageLicense.
WriteAttributeValue("", 2442, Url.Content("~/Admin/ManageLicense"), 2442, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-file-certificate\"></i> Manage License</a>\r\n");
#nullable restore
#line 44 "/Users/builduser/Code/Gallerel.Web.WebClient/Views/Shared/Error/webapi_426.cshtml"
    }

#line default
#line hidden
#nullable disable
            // This closes the footer's flex container for both outcomes of the administrator
            // check.
            WriteLiteral("</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
