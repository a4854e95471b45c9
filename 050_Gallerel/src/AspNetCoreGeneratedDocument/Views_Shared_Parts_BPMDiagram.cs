/*
 * Builds the markup for one process diagram panel inside an AngularJS controller wrapper, in a
 * fixed order: the opening tag with permission flags, the picker dialogs when editable, the
 * resource status dialog, the nested palette, toolbar and diagram hosts, a style block, and a
 * script block. Every element id comes from the model's DiagramId or BpmId, so several panels can
 * share one page without id clashes. Permission checks read the injected scoped settings, and the
 * script body only declares a system model when the view bag holds one.
 */
#pragma warning disable 219, 162, 1591, 1998
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Shared/Parts/BPMDiagram.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Shared_Parts_BPMDiagram : RazorPage<BPMDiagramPart>
    {
        /// <summary>
        /// Holds the context of the tag helper being run; Begin sets it and End restores the
        /// enclosing one, so it is only valid between that pair.
        /// </summary>
        private TagHelperExecutionContext __tagHelperExecutionContext;
        private TagHelperScopeManager __backed__tagHelperScopeManager;
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private TagHelperRunner __tagHelperRunner = new TagHelperRunner();

        /// <summary>
        /// Created lazily on first use and bound to the page's writing-scope callbacks, so content
        /// written inside a tag helper body goes to that helper's buffer instead of the response.
        /// </summary>
        private TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }

        /// <summary>
        /// Writes straight to the page output in document order, so reordering these calls reorders
        /// the emitted HTML.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div");

            WriteLiteral(" class=\"control-section w-100 h-100\"");

            WriteLiteral(" ng-controller=\"bpmDiagramController\"");

            WriteLiteral(" ");

            // The attribute text from GenerateNgInit lands inside the opening div tag, between the
            // space written before it and the closing bracket after it. The five flags are passed
            // positionally in this order: EditBPM, WebSettingBam, EditBPMDiagram, TeamAdmin,
            // ManageMessageFlow. Each flag is checked against the same scoped settings.
            Write(Model.GenerateNgInit(Html.IsPermitted(PermissionObjectTypes.EditBPM, _scopedSettings.Settings), Html.IsPermitted(PermissionObjectTypes.WebSettingBam, _scopedSettings.Settings), Html.IsPermitted(PermissionObjectTypes.EditBPMDiagram, _scopedSettings.Settings), Html.IsPermitted(PermissionObjectTypes.TeamAdmin, _scopedSettings.Settings), Html.IsPermitted(PermissionObjectTypes.ManageMessageFlow, _scopedSettings.Settings)));

            WriteLiteral(" >\r\n");

            // Only the server-side Editable flag decides whether the picker dialogs exist at all;
            // the palette's ng-show below only hides or shows it in the browser.
            if (Model.Editable)
            {
                // Ids get the BpmId appended, so BpmId 7 yields "SelectServiceModal7"; two panels
                // with the same BpmId would produce duplicate dialog ids.
                Write(await Html.PartialAsync("Modals/Repository/SelectServiceModal", new SelectServiceModal() { ModalId = "SelectServiceModal" + Model.BpmId.ToString(), AriaLabelledBy = "selectServiceModal", Title = "Service to use in BPM", Text = "Service", JSManager = "selectServiceManager", Icon = "<i class=\"far fa-fw fa-gear\"></i>", FiltersDisabled = false }));
                Write(await Html.PartialAsync("Modals/Repository/SelectDomainModal", new EditRepositoryItemModal() { ModalId = "SelectDomainModal" + Model.BpmId.ToString(), AriaLabelledBy = "selectDomainModal", Title = "Domain to use in BPM", Text = "Domain", JSManager = "selectDomainManager", Icon = "<i class=\"far fa-fw fa-gear\"></i>" }));
                Write(await Html.PartialAsync("Modals/Repository/SelectBPMModal", new EditRepositoryItemModal() { ModalId = "SelectBPMModal" + Model.BpmId.ToString(), AriaLabelledBy = "selectBPMModal", Title = "BPM to use in a sub-process of another BPM", Text = "BPM", JSManager = "selectBPMManager", Icon = "<i class=\"far fa-fw fa-arrow-progress\"></i>" }));
            }

            WriteLiteral("\r\n    ");

            // Always rendered, even when not editable. The {{name}} and {{what}} placeholders in
            // the title are left as-is for AngularJS to fill in on the client, and the label id is
            // the modal id plus "Label".
            Write(await Html.PartialAsync("Modals/Repository/LandscapeStatusModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal() { ModalId = Model.StatusModalId, AriaLabelledBy = Model.StatusModalId + "Label", Title = "Resources for the \'{{name}}\' {{what}}", JSManager = "resourceStatusModalManager" }));

            WriteLiteral("\r\n\r\n");

            WriteLiteral("    <div");

            WriteLiteral(" id=\"");

            // DiagramId is the shared prefix for every host element; with DiagramId "d1" the ids
            // are d1-swimlane, d1-palette-space, d1-toolbar, d1-symbolpalette, d1-container and
            // plain d1.
            Write(Model.DiagramId);

            WriteLiteral("-swimlane\"");

            WriteLiteral(" ng-style=\"diagramStyle\">\r\n        <div");

            WriteLiteral(" class=\"d-flex flex-row w-100 h-100\"");

            WriteLiteral(">\r\n            <div");

            WriteLiteral(" id=\"");

            Write(Model.DiagramId);

            WriteLiteral("-palette-space\"");

            WriteLiteral(" class=\"sb-mobile-palette\"");

            WriteLiteral(" ng-show=\"editable\">\r\n                <div");

            WriteLiteral(" id=\"");

            Write(Model.DiagramId);

            WriteLiteral("-toolbar\"");

            // The data-bpm-host values toolbar, palette, container and diagram mark each mount
            // point by role, separately from the id prefix.
            WriteLiteral(" data-bpm-host=\"toolbar\"");

            WriteLiteral("></div>\r\n\t\t\t    <div");

            WriteLiteral(" id=\"");

            Write(Model.DiagramId);

            WriteLiteral("-symbolpalette\"");

            WriteLiteral(" data-bpm-host=\"palette\"");

            WriteLiteral("></div>\r\n            </div>\r\n            <div");

            WriteLiteral(" id=\"");

            Write(Model.DiagramId);

            WriteLiteral("-container\"");

            WriteLiteral(" class=\"sb-mobile-diagram\"");

            WriteLiteral(" ng-style=\"diagramContainerStyle\"");

            WriteLiteral(" data-bpm-host=\"container\"");

            WriteLiteral(">\r\n\t\t\t    <div");

            WriteLiteral(" id=\"");

            Write(Model.DiagramId);

            WriteLiteral("\"");

            WriteLiteral(" data-bpm-host=\"diagram\"");

            // The palette keeps a fixed 140px width and never shrinks, while min-width 0 on the
            // diagram lets it take the rest and shrink with the window. The blink classes change
            // fill and stroke with a half-second transition.
            WriteLiteral("></div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n<style>\r\n" +
"    /* These styles are used for aligning palette and diagram, side by side in a fle" +
"x row */\r\n    .sb-mobile-palette {\r\n        /* the palette keeps its width at" +
" any window size, the diagram gets the rest */\r\n        flex-shrink: 0;\r\n       " +
" width: 140px;\r\n        height: 570px;\r\n    }\r\n\r\n    .sb-mobile-diagram {\r\n  " +
"      /* lets the diagram shrink with the window, instead of keeping its last wi" +
"dth and squeezing the palette */\r\n        min-width: 0;\r\n        border: 1px sol" +
"id #eee;\r\n        border-left: none;\r\n    }\r\n\r\n    .e-accordion .e-acrdn-item" +
".e-selected.e-select > .e-acrdn-header {\r\n        background: #8c8b8a !import" +
"ant;\r\n    }\r\n\r\n    .e-accordion .e-acrdn-item.e-selected.e-select > .e-acrdn-" +
"header > .e-acrdn-header-content {\r\n        color:white !important;\r\n    }\r\n\r\n" +
"    .bpm-item-blinking {\r\n        transition: fill 0.5s ease, stroke 0.5s ease" +
";\r\n    }\r\n\r\n    .bpm-item-blinking.bpm-item-blink {\r\n        fill: #f39655 " +
" !important;\r\n        stroke: #fff !important;\r\n");

            // The event count badge is a 16px circle; the smallFont and smallerFont modifiers
            // reduce the font and raise the line height to keep text centred, and hidden removes
            // it from layout.
            WriteLiteral("    }\r\n\r\n    .bpm_diagram_eventcount {\r\n        border: 1px solid black;\r\n" +
"        background-color:white;\r\n        border-radius:8px;\r\n        width:16px;\r\n" +
"        height:16px;\r\n        color:black;\r\n        font-size:10px;\r\n" +
"        text-align:center;\r\n        line-height:10px;\r\n        padding-top:1px;\r\n" +
"    }\r\n    \r\n    .bpm_diagram_eventcount.smallFont {font-size:8px; line-height:12px;}\r\n" +
"    .bpm_diagram_eventcount.smallerFont {font-size:6px; line-height:14px;}\r\n" +
"    .bpm_diagram_eventcount.hidden {display:none;}\r\n</style>\r\n\r\n");

            // The lambda is the script tag's body. It is not run here but only when the
            // WebOptimizer script tag helper or the unmodified-content path below asks for the
            // child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8115be5b70d20b9c38d6964cbcf2a88ab0e225136667d01a74ecd623004562812447", async() => {
                WriteLiteral("\r\n");

                // When the view bag has no system model the script body holds only a line break
                // and no systemModel variable is declared. Otherwise the value's text is written
                // verbatim, not encoded, as the variable's initializer.
                if (ViewBag.SystemModel != null)
                {
                    WriteLiteral("var systemModel = " + ViewBag.SystemModel + ";");
                }
            });
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the tag helper left the content untouched, its body still has to be produced, so
            // this runs the lambda and makes it the output content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened by Begin; every Begin needs exactly one End, or later tag
            // helpers would see the wrong context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }

        /// <summary>
        /// Injected properties are set before ExecuteAsync runs. _scopedSettings supplies the
        /// Settings that every permission check in the opening tag uses.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.BPMDiagramPart> Html { get; private set; }
    }
}
#pragma warning restore 219, 162, 1591, 1998
