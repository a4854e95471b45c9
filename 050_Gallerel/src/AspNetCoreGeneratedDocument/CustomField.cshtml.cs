/*
 * Renders the page for a single custom field, with a RepositoryItemViewModel as its model. At the
 * start it stores a permission result on the model by calling IsPermittedCreateOrModify for
 * CustomFieldType, passing the scope names addCustomField and customFieldAvailable. The rest of
 * the page reads that stored object to decide which toolbar buttons are emitted and which Angular
 * attributes they carry. The toolbar holds a View link to the field by id, an Add link when create
 * is permitted, an export button, and Save when create or modify is permitted; the editor partial
 * follows, all inside the customFieldController scope. The assignment must stay ahead of every
 * read of PermittedCreateOrModify, or those reads see whatever the model held before.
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
#line 3 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The identifier binds this class to /Views/Admin/CustomField.cshtml.
    /// CreateNewOnMetadataUpdate makes a hot reload replace the type instead of patching it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/CustomField.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_CustomField : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        /// <summary>
        /// Writes the body in document order; the layout named below wraps it after this method
        /// finishes.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 6 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
  
    // Model must not be null here, or this assignment throws before anything is written. The
    // result is kept on the model itself, so every later check in this method reads the same
    // object. "addCustomField" is also the scope flag used by the ng-show and ng-if attributes
    // below.
    Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(PermissionObjectTypes.CustomFieldType, "addCustomField", "customFieldAvailable");
    
    ViewBag.Title = "Admin - Custom Field";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div ng-controller=\"customFieldController\">\r\n    ");
#nullable restore
#line 13 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
// ViewBag.Breadcrumb is dynamic. A null value writes nothing, HTML content is written as is, and a
// plain string is HTML-encoded.
Write(ViewBag.Breadcrumb);

#line default
#line hidden
#nullable disable
            // The View link carries the ng-hide class, so it stays hidden until Angular evaluates
            // ng-show. It then appears only while addCustomField is false, since a field still
            // being added has no id to view.
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-paint-roller\"></i> Custom Field\r\n            <div class=\"small\">Custom Fields allow you to add customized information/properties to any repository item</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <div class=\"btn-group\">\r\n                <a class=\"btn btn-primary ng-hide\" ng-show=\"!addCustomField\"");
            // Two value parts build the href: the server-built action URL, then a literal Angular
            // suffix.
            BeginWriteAttribute("href", " href=\"", 955, "\"", 1019, 2);
#nullable restore
#line 21 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
// Url.Action resolves the route for the CustomField action on the Repository controller. For
// example, if that yields "/Repository/CustomField" and customFieldId is 42, the browser shows
// "/Repository/CustomField/42".
WriteAttributeValue("", 962, Url.Action("CustomField", "Repository"), 962, 39, false);

#line default
#line hidden
#nullable disable
            // isLiteral is true, so the text is written unchanged, and Angular fills in
            // customFieldId in the browser. An undefined id interpolates to empty and leaves a
            // trailing slash.
            WriteAttributeValue("", 1001, "/{{customFieldId}}", 1001, 18, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"View\">\r\n                    <i class=\"far fa-fw fa-eye\"></i><span class=\"n-btn-label\"> View</span>\r\n                </a>\r\n            </div>\r\n\r\n            <div class=\"btn-group ng-hide\" ");
#nullable restore
#line 26 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                                       // Writes the ng-show expression held by the permission
                                       // object straight into the opening tag. Together with the
                                       // ng-hide class, this keeps the whole button group hidden
                                       // until that expression is true.
                                       Write(Model.PermittedCreateOrModify.NgShowCreatedOrModify);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line 27 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                 // Only the create right is checked here, so a user allowed to modify but not
                 // create never receives the Add link.
                 if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {

#line default
#line hidden
#nullable disable
            // ng-if removes the Add link from the DOM while addCustomField is true, so it is
            // absent while a new field is being added.
            WriteLiteral("                    <a class=\"btn btn-primary\" ng-if=\"!addCustomField\"");
            // The prefix carries a line break and indentation, which places href on its own line
            // in the output.
            BeginWriteAttribute("href", "\r\n                       href=\"", 1430, "\"", 1518, 1);
#nullable restore
#line 29 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
// Same URL building as on the list pages: the current controller plus "CustomField".
WriteAttributeValue("", 1461, Html.GetUrl(Url, Html.CurrentController(), "CustomField"), 1461, 57, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Add Custom Field\">\r\n                        <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Custom Field</span>\r\n                    </a>\r\n");
#nullable restore
#line 32 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                \r\n                ");
#nullable restore
#line 34 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
           // The export button is rendered whatever the user's permissions are.
           Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("customField", false)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 35 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                 // Save is emitted when either right is held, so users who may only modify still
                 // get it.
                 if (Model.PermittedCreateOrModify.IsPermittedCreateOrModify)
                {

#line default
#line hidden
#nullable disable
            // The button is disabled while the form is pristine or a name check is pending.
            // Without this, save() could run before any edit or before that check has returned.
            WriteLiteral("                    <button ng-disabled=\"pristine === true || nameCheckPending\" class=\"btn btn-success\"\r\n                            ng-click=\"save()\" ");
#nullable restore
#line 37 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                                        // Inserts an attribute computed from the permission
                                        // object; it must stay inside the tag before title so the
                                        // markup stays valid.
                                        Write(Html.InputNgIf(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
            WriteLiteral(" title=\"Save\">\r\n                        <i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span>\r\n                    </button>\r\n");
#nullable restore
#line 40 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
                }

#line default
#line hidden
#nullable disable
            // Closes the button group, toolbar and title divs on every branch, so the markup
            // balances whichever buttons were emitted.
            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n    ");
#nullable restore
#line 44 "C:\Projects\Gallerel\WebClientCore\Views\Admin\CustomField.cshtml"
// The editor partial is rendered inside the controller div, so it shares the customFieldController
// scope with the toolbar bindings.
Write(await Html.PartialAsync("Admin/Repository/CustomFieldPartial"));

#line default
#line hidden
#nullable disable
            // Closes the ng-controller div opened at the top of the body.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected but not read anywhere in this page's body.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed on RepositoryItemViewModel to match the page model. It provides
        /// IsPermittedCreateOrModify, InputNgIf, GetUrl and PartialAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
