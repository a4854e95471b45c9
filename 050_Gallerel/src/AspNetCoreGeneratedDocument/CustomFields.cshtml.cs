/*
 * Renders the admin Custom Fields list page as HTML. ExecuteAsync sets the title and shared
 * layout, then writes a copy-API-URL modal whose values are Angular expressions bound to the
 * customFieldsController scope. Next comes a toolbar with a copy button and, only when the user's
 * settings permit CustomField objects, an Add Custom Field link. The custom fields list partial is
 * written last. Output follows the order of the Write calls, and the injected _scopedSettings, Url
 * and Html are assigned before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 5 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Diagnostics;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Diagnostics.HealthChecks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http.Abstractions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Razor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewEngines;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Options;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using WebOptimizer;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using ModelContextProtocol.Server;

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Markdig;

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomFields.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The identifier binds this class to /Views/Admin/CustomFields.cshtml.
    /// CreateNewOnMetadataUpdate makes a hot reload replace the type instead of patching it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/CustomFields.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_CustomFields : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// The body is written before the layout wraps it, so ViewBag values set here are in place
        /// when the layout renders.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // A leading line break is written ahead of everything else, so the body output starts
            // with it.
            WriteLiteral("\r\n");
#nullable restore
#line 1 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomFields.cshtml"
  
    ViewBag.Title = "Admin - Custom Fields";
    // The "~" makes the layout path relative to the application root.
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            // Opens the customFieldsController scope. It supplies apiURL, apiURL2 and
            // filterCustomFieldType to the modal and to the partial written later.
            WriteLiteral("\r\n<div ng-controller=\"customFieldsController\">\r\n\r\n    ");
            // These strings pass through unevaluated and are read by Angular in the browser.
            // ShowFilterType is true only while filterCustomFieldType is set. For example, a type
            // named "Color" with id 7 gives "filtered by CustomFieldType='Color'
            // (customFieldTypeId=7)". ModalId must match the copy button's data-target
            // "#CopySearchUrl", or the button opens nothing.
            Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal()
       {
           ModalId = "CopySearchUrl",
           AriaLabelledBy = "copySearchUrlModal",
           Title = "Copy API URL",
           Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label = "URL - Current resultset",
           Value = "{{apiURL}}",
           ShowFilterType = "filterCustomFieldType != null",
           FilterType = "<b>Note:</b> Custom Fields are filtered by CustomFieldType='{{filterCustomFieldType.data.Name}}' (customFieldTypeId={{filterCustomFieldType.id}})",           
           ConfirmModalId2 = "CopySearchUrl",
           AriaLabelledBy2 = "copySearchUrlModal",
           Title2 = "Copy API URL",
           Text2 = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label2 = "URL - Complete resultset",
           Value2 = "{{apiURL2}}"
       }));

#line default
#line hidden
#nullable disable
            // The literal ends inside the toolbar div, so the conditional Add link lands in that
            // toolbar.
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields\r\n            <div class=\"small\">Manage Custom Fields</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#CopySearchUrl\" title=\"Copy API URL\"><i class=\"fal fa-copy\"></i><span class=\"n-btn-label\"> Copy API URL</span></button>\r\n");
#nullable restore
#line 36 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomFields.cshtml"
             // The check uses the CustomField object type. When it fails, the Add link is left out
             // of the HTML entirely rather than hidden in the browser.
             if (Html.IsPermitted(PermissionObjectTypes.CustomField, _scopedSettings.Settings))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"btn btn-success\"");
            // One value part follows, so href is exactly the URL built next.
            BeginWriteAttribute("href", " href=\"", 1817, "\"", 1881, 1);
#nullable restore
#line 38 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomFields.cshtml"
// The link target is built from the current request's controller and "CustomField". isLiteral is
// false, so the URL is HTML-encoded on output.
WriteAttributeValue("", 1824, Html.GetUrl(Url, Html.CurrentController(), "CustomField"), 1824, 57, false);

#line default
#line hidden
#nullable disable
            // Must pair with BeginWriteAttribute to close the href quote.
            EndWriteAttribute();
            WriteLiteral(" title=\"Add Custom Field\">\r\n                    <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Custom Field</span>\r\n                </a>\r\n");
#nullable restore
#line 41 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomFields.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the toolbar and title divs on both branches, keeping the markup balanced.
            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n    ");
            // The list partial is written inside the controller div, so its bindings share the
            // customFieldsController scope.
            Write(await Html.PartialAsync("Admin/Repository/CustomFieldsPartial"));

#line default
#line hidden
#nullable disable
            // Closes the ng-controller div opened near the top.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings passed to IsPermitted; only injection can set it, because the
        /// setter is private.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used by GetUrl to build the Add Custom Field link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The helper is typed on dynamic because the page declares no model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
