/*
 * Renders the admin editor page for one process diagram under a client-side bpmController. It
 * first stores create and modify permissions on the model. The toolbar buttons and the BPMPartial
 * that follows both read those permissions. Each toolbar button combines a server-side permission
 * check, which decides whether it is written at all, with Angular bindings on addBPM, pristine and
 * related flags, which show, hide or disable it in the browser.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;
using Gallerel.WebClientCore.Helpers;
using Newtonsoft.Json;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/BPM.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_BPM : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
  
    // This must run before any output, because the Add, Duplicate and Save checks below and
    // BPMPartial, which receives the same Model, all read PermittedCreateOrModify.
    Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Bpm,"addBpm", "bpmAvailable");

    ViewBag.Title = "Admin - BPM";
    Layout = "~/Views/Shared/_Layout.cshtml";

    string currentController = Html.CurrentController();

            WriteLiteral("<div ng-controller=\"bpmController\" class=\"w-100 h-100 position-relative\">\r\n    ");
Write(ViewBag.Breadcrumb);
            WriteLiteral("\r\n");
            // The toolbar is positioned absolutely over the top of the diagram area and lifted by
            // its own height, with z-index 2 keeping it above the editor.
            WriteLiteral("    <div class=\"page-title-flex position-absolute justify-content-end\" style=\"top:42px; right:8px; left:232px; z-index:2; transform:translateY(-100%);\">\r\n        <div class=\"page-btn-toolbar justify-content-end\">\r\n            <div class=\"btn-group\">\r\n                <a class=\"btn btn-primary ng-hide\" ng-show=\"!addBPM\"");
            // The server URL gets the literal "/{{bpmId}}" appended, which Angular fills in on the
            // client; ng-show="!addBPM" hides it while a new BPM is being added.
            BeginWriteAttribute("href", " href=\"", 1186, "\"", 1234, 2);
WriteAttributeValue("", 1193, Url.Action("BPM", "Repository"), 1193, 31, false);
            WriteAttributeValue("", 1224, "/{{bpmId}}", 1224, 10, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"View\">\r\n                    <i class=\"far fa-fw fa-eye\"></i><span class=\"n-btn-label d-none d-lg-inline\"> View</span>\r\n                </a>\r\n");
                
                    // Written only with LogView permission; on the client it is also hidden for a
                    // deleted BPM.
                    if (Html.IsPermitted(PermissionObjectTypes.LogView, _scopedSettings.Settings))
                    {
            WriteLiteral("                    <a class=\"btn btn-primary ng-hide\" ng-show=\"!addBPM && !bpm.IsDeleted\"");
            BeginWriteAttribute("href", " href=\"", 1635, "\"", 1682, 2);
WriteAttributeValue("", 1642, Url.Action("BPMSearch", "Log"), 1642, 30, false);
            WriteAttributeValue("", 1672, "/{{bpmId}}", 1672, 10, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Search a Log View and show the result in this BPM\">\r\n                        <i class=\"far fa-fw fa-magnifying-glass\"></i><span class=\"n-btn-label d-none d-lg-inline\"> Log Search</span>\r\n                    </a>\r\n");
                    }

            WriteLiteral("            </div>\r\n            ");
       // The Mapify and Mermaid buttons follow the same "!addBPM" visibility rule as the View
       // link.
       Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart("BPM", "bpmId") { NgShow = "!addBPM", LabelClass = "n-btn-label d-none d-xl-inline" }));
            WriteLiteral(@"
            <div class=""btn-group"">
");
                // Requires create permission; on the client the link is disabled once
                // bpmLimitReached is true.
                if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {
            WriteLiteral("                    <a class=\"btn btn-primary ng-hide\" ng-disabled=\"{'disabled':bpmLimitReached}\" ng-if=\"!addBPM\" ng-show=\"!addBPM\"");
            BeginWriteAttribute("href", "\r\n                       href=\"", 2422, "\"", 2502, 1);
WriteAttributeValue("", 2453, Html.GetUrl(Url, currentController, "BPM"), 2453, 49, false);
            EndWriteAttribute();
            WriteLiteral(" target=\"_self\" title=\"Add BPM\">\r\n                        <i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add BPM</span>\r\n                    </a>\r\n");
                }

            WriteLiteral("                ");
           Write(await Html.PartialAsync("Export/ExportButton", new Gallerel.WebClientCore.Models.Parts.ExportButtonPart("bpm", false)));
            WriteLiteral("\r\n");
                // Requires IsPermitted, and is disabled while there are unsaved changes (pristine
                // false) or while a new BPM is being added.
                if (Model.PermittedCreateOrModify.IsPermitted)
                {
            WriteLiteral(@"                    <button ng-disabled=""pristine === false || addBPM === true""
                            ng-if=""!addBPM"" ng-show=""!addBPM"" class=""btn btn-primary ng-hide""
                            ng-click=""duplicateManager.modal.show()"" title=""Duplicate"">
                        <i class=""fal fa-fw fa-clone""></i><span class=""n-btn-label""> Duplicate</span>
                    </button>
");
                }
                // Save is enabled only after a change, after the designer has been opened at least
                // once, and while no name check is pending; InputNgIf adds a further attribute
                // derived from the same permission result.
                if (Model.PermittedCreateOrModify.IsPermittedCreateOrModify)
                {
            WriteLiteral("                    <button ng-disabled=\"pristine === true || !openedDesignerAtLeastOnc" +
"e || nameCheckPending\" class=\"btn btn-success\"\r\n                            ng-click=\"save()\" ");
            Write(Html.InputNgIf(Model.PermittedCreateOrModify));
            WriteLiteral(" title=\"Save\">\r\n                        <i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span>\r\n                    </button>\r\n");
                }

            WriteLiteral(@"            </div>
        </div>
    </div>

    ");
// The diagram editor itself comes from this partial and shares the model whose permissions were
// set above.
Write(await Html.PartialAsync("Admin/Repository/BPMPartial", Model));
            // Hides the site footer and trims the bottom padding so the editor can fill the page
            // height.
            WriteLiteral(@"



    <style>
        footer, .sticky-footer {
            display:none !important;
        }

        #content-wrapper {
            padding-bottom:1rem !important;
        }
    </style>
</div>
");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
