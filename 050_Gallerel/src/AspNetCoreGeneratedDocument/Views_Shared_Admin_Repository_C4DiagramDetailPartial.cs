/*
 * Renders the read-only view of one C4 architecture diagram as a page driven by AngularJS. It
 * shows a loading spinner first, then a card. The card header holds the title, the badges and a
 * toolbar. The card body holds a scope warning, an auto-arrange error, a canvas with interactive
 * and Mermaid modes, and the related-diagrams and steps toolboxes. The server decides only
 * canModifyC4, once, and reuses it for both permission branches; loading, view mode and dialogs
 * are left to the client-side scope values named in the ng- attributes.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore.Extensions;

    /// <summary>
    /// The Identifier metadata ties this class to its view path, so a partial lookup for that path
    /// resolves to it. CreateNewOnMetadataUpdate makes a hot-reload edit produce a fresh type
    /// instead of patching this one.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Shared/Admin/Repository/C4DiagramDetailPartial.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Shared_Admin_Repository_C4DiagramDetailPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        /// <summary>
        /// Writes the page as one linear stream: WriteLiteral writes the static markup and Write
        /// writes each partial's result. Each PartialAsync is awaited before the next write, so
        /// nested output lands exactly where it is called.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
    #nullable restore
    #line (1,2)-(3,5) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
  
    // A bool stored in ViewBag.CanModifyC4 overrides the permission check. Anything else,
    // including a missing entry or a non-bool value, becomes null through the as-cast, and
    // Html.IsPermitted then decides on UserC4Write. For example, a caller that sets
    // ViewBag.CanModifyC4 = false hides editing even from a user who has write permission, while
    // leaving it unset lets the permission alone decide.
    bool canModifyC4 = (ViewBag.CanModifyC4 as bool?) ?? Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.UserC4Write, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,7)-(5,3) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n");
#nullable restore
#line (5,3)-(5,29) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
       // The API message panel is written before both ng-if blocks, so it stays on the page while
       // the diagram loads as well as afterwards. JSManager is given the string "apiCalls".
       Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "apiCalls"}));

#line default
#line hidden
#nullable disable

#nullable restore
#line (5,31)-(12,1) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The spinner and the diagram container are opposite ng-if branches on isLoading. The whole
// diagram subtree, including the canvas host, is therefore absent from the DOM until loading ends,
// and it is rebuilt if isLoading turns true again.
WriteLiteral("\r\n\r\n<!-- Loading spinner (the only loader: the interactive canvas renders as soon as this is gone) -->\r\n<div ng-if=\"isLoading\" class=\"c4-page-fill align-items-center justify-content-center text-center py-5\">\r\n    <i class=\"far fa-fw fa-spin fa-code-commit fa-2x\"></i>\r\n    <div class=\"mt-2\">Loading diagram…</div>\r\n</div>\r\n\r\n<!-- Diagram loaded -->\r\n<div ng-if=\"!isLoading\" class=\"c4-page-fill\">\r\n\r\n    <!-- Breadcrumb -->\r\n    ");
#nullable restore
#line (20,5)-(20,66) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The breadcrumb gets a new default C4BreadcrumbPart rather than this page's model.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4Breadcrumb", new Gallerel.WebClientCore.Models.Parts.C4BreadcrumbPart()));

#line default
#line hidden
#nullable disable

#nullable restore
#line (20,68)-(30,1) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// Opens a single full-width column. This row and the card wrap everything else, down to the
// closing tags at the end.
WriteLiteral("\r\n\r\n    <div class=\"row c4-related-layout\">\r\n        <!-- Main diagram column -->\r\n        <div class=\"col-12 c4-main-content\">\r\n\r\n            <div class=\"card c4-diagram-card\">\r\n");
            // The header splits into a title block, holding the title and badges, and a button
            // toolbar; partials below fill both.
            WriteLiteral("                <div class=\"card-header c4-canvas-chrome page-title-flex c4-diagram-header-flex\">\r\n                    <div class=\"page-title\">\r\n                        ");
#nullable restore
#line (35,25)-(35,79) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// No model is passed, so the title partial receives this page's model and view data.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderTitle"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (35,81)-(36,28) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n                        <div class=\"extra-buttons-container\">\r\n                            ");
#nullable restore
#line (37,29)-(37,86) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderBadges"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (37,88)-(38,28) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// Closes the title block and opens the toolbar. Its buttons appear in write order: navigate, flow
// filters, custom metadata, Mapify/Mermaid, Sequence, export, then the permission-gated Edit and
// Designer.
WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"page-btn-toolbar\">\r\n                        ");
#nullable restore
#line (41,25)-(41,81) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_C4DiagramNavigateDropdown"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (41,83)-(42,24) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n                        ");
#nullable restore
#line (42,25)-(42,80) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4FlowFilterButtons"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (42,82)-(43,24) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n                        ");
#nullable restore
#line (43,25)-(43,87) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CustomMetadataButton"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (43,89)-(44,24) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n");
            WriteLiteral("                        ");
#nullable restore
#line (45,25)-(45,150) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The buttons part is built from the strings "C4Diagram" and "diagramId". Its LabelClass "d-none
// d-xl-inline" is the Bootstrap pattern that hides text labels below the xl breakpoint, and the
// Sequence, Edit and Designer labels use the same classes.
Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart("C4Diagram", "diagramId") { ButtonClass = "btn-sm", MermaidButtonClass = "n-mermaid-button", LabelClass = "n-btn-label d-none d-xl-inline" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (45,152)-(45,261) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The Sequence button exists only while isDynamicDiagram(diagram) is true. It asks
// openMermaidModal for a 'sequence' rendering of the current diagram, which it identifies by
// diagram.C4DiagramId.
WriteLiteral("\r\n                        <button type=\"button\" class=\"btn btn-sm btn-primary n-mermaid-button\" ng-if=\"isDynamicDiagram(diagram)\" ng-click=\"openMermaidModal(MapTypeEnum.C4Diagram, diagram.C4DiagramId, { diagramType: \'sequence\' })\" title=\"Show the numbered steps as a Mermaid sequence diagram\" aria-label=\"Show the steps as a sequence\" data-testid=\"c4-open-sequence-btn\">\r\n                            <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\"");
            // The attribute has zero value parts, so the logo image is written with an empty alt,
            // and the button's title and aria-label carry its meaning.
            BeginWriteAttribute("alt", " alt=\"", 3125, "\"", 3131, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"n-mermaid-fw\" /><span class=\"d-none d-xl-inline\"> Sequence</span>\r\n                        </button>\r\n                        ");
#nullable restore
#line (47,25)-(47,163) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_C4ExportDropdown", new Gallerel.WebClientCore.Models.Parts.C4ExportDropdownPart() { IncludePrint = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (47,165)-(48,24) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n");
#nullable restore
#line (48,27)-(54,32) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
                        // This is decided on the server. When canModifyC4 is false, the Edit
                        // button and the Designer link are never sent to the browser at all,
                        // rather than being hidden on the client.
                        if (canModifyC4) {

#line default
#line hidden
#nullable disable

            // ng-href keeps the Designer link without a usable href until Angular has evaluated
            // c4Routes.diagramDesign(setId, diagramId).
            WriteLiteral("                            <button type=\"button\" class=\"btn btn-sm btn-success\" ng-click=\"openEditPropertiesModal()\" data-testid=\"view-edit-properties-btn\" title=\"Edit properties\" aria-label=\"Edit properties\">\r\n                                <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"d-none d-xl-inline\"> Edit</span>\r\n                            </button>\r\n                            <a class=\"btn btn-sm btn-success\" ng-href=\"{{c4Routes.diagramDesign(setId, diagramId)}}\" data-testid=\"view-open-designer-btn\" title=\"Open in Designer\" aria-label=\"Open in Designer\">\r\n                                <i class=\"far fa-fw fa-pen-ruler\"></i><span class=\"d-none d-xl-inline\"> Designer</span>\r\n                            </a>\r\n");
                        }
#nullable restore
#line (54,34)-(56,6) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("                    </div>\r\n                </div>\r\n                <div class=\"card-body p-0 c4-diagram-area\" ng-class=\"{\'c4-has-related-pinned\': _rt && _rt.pinned && _rt.expanded, \'c4-has-related-expanded\': _rt && _rt.expanded, \'c4-has-steps-expanded\': stepsConnectors.length > 0 && _st.expanded}\">\r\n\r\n                    <div ng-if=\"showViewScopeWarning()\" class=\"alert m-3 mb-0 c4-canvas-chrome\" ng-class=\"getViewScopeCalloutAlertClass()\" data-testid=\"view-scope-required-alert\">\r\n                        <i class=\"fas fa-fw fa-triangle-exclamation\"></i>\r\n                        <strong>{{getViewScopeCalloutTitle()}}.</strong>\r\n                        <span>{{getViewScopeCalloutText()}}</span>\r\n");
#nullable restore
#line (63,27)-(65,32) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
                        // Users who can modify C4 get a link inside the warning that sets the
                        // scope; other users see only the warning's title and text.
                        if (canModifyC4) {

#line default
#line hidden
#nullable disable

            // The link opens the same properties dialog as the toolbar's Edit button, and
            // javascript:void(0) keeps it from navigating.
            WriteLiteral("                            <a href=\"javascript:void(0)\" class=\"alert-link ml-1\" ng-click=\"openEditPropertiesModal()\" data-testid=\"view-scope-set-link\">Set Architectural Scope</a>\r\n");
#nullable restore
#line (65,34)-(66,82) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
                        }
            // Clicking close sets autoArrangeError to null, so the ng-if removes the alert until a
            // new error is assigned. The surface host that opens next contains the canvas toolbar
            // and both view modes.
            WriteLiteral("                    </div>\r\n\r\n                    <!-- Auto-arrange error -->\r\n                    <div ng-if=\"autoArrangeError\" class=\"alert alert-danger alert-dismissible m-3 mb-0\" data-testid=\"auto-arrange-error\">\r\n                        <i class=\"far fa-fw fa-triangle-exclamation\"></i> {{autoArrangeError}}\r\n                        <button type=\"button\" class=\"close\" ng-click=\"$parent.$parent.autoArrangeError = null\"><span>&times;</span></button>\r\n                    </div>\r\n\r\n                    <div class=\"c4-diagram-surface-host\" data-c4-canvas-host>\r\n                        ");
#nullable restore
#line (74,25)-(74,85) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The canvas toolbar is the surface host's first child, ahead of both view modes, and it is given
// IsDetail = true.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CanvasToolbar", new Gallerel.WebClientCore.Models.Parts.C4CanvasToolbarPart() { IsDetail = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (74,87)-(91,2) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// The two view modes use ng-show, not ng-if, so switching viewMode only hides the other mode, and
// the #c4-interactive-surface element stays in the DOM. Inside the Mermaid mode, the source
// container exists only while mermaidSource is set. The info message appears only when
// mermaidSource is empty and loading has finished, and its text continues in the next write.
WriteLiteral("\r\n\r\n                        <!-- Interactive view mode -->\r\n                        <div class=\"c4-canvas-mode\" ng-show=\"viewMode === 'interactive'\" data-testid=\"interactive-view\">\r\n                            <div id=\"c4-interactive-surface\"></div>\r\n                        </div>\r\n\r\n                        <!-- Mermaid view mode -->\r\n                        <div class=\"c4-canvas-mode\" ng-show=\"viewMode === 'mermaid'\">\r\n                            <div class=\"c4-canvas-mode\" ng-if=\"mermaidSource\">\r\n                                <div id=\"c4-view-container\" class=\"c4-view-pan-container\">\r\n                                    <div id=\"mermaid-c4-view\" class=\"mermaid\">{{mermaidSource}}</div>\r\n                                </div>\r\n                            </div>\r\n\r\n                            <div ng-if=\"!mermaidSource && !isLoading\" class=\"alert alert-info m-3 c4-canvas-mode-message\">\r\n                                <i class=\"far fa-fw fa-circle-info\"></i> No Mermaid diagram markup is available for this C4");
            WriteLiteral(" diagram.\r\n                            </div>\r\n                        </div>\r\n\r\n                    </div>\r\n\r\n                    ");
#nullable restore
#line (97,25)-(97,84) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// Both toolboxes sit inside the card body after the surface host. No model is passed, so each
// receives this page's model.
Write(await Html.PartialAsync("Admin/Repository/_C4RelatedDiagramsToolbox"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (97,86)-(98,24) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
WriteLiteral("\r\n                    ");
#nullable restore
#line (98,25)-(98,73) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_C4StepsToolbox"));

#line default
#line hidden
#nullable disable

#nullable restore
#line (98,75)-(103,3) "C:\_source\Github\Gallerel\Gallerel.WebClientCore\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramDetailPartial.cshtml"
// Closes the card body, the card, the column, the row and the !isLoading container, in the reverse
// of the order they were opened.
WriteLiteral("\r\n\r\n                </div><!-- /card-body -->\r\n            </div><!-- /card -->\r\n        </div>\r\n    </div>\r\n</div>\r\n");

#line default
#line hidden
#nullable disable
        }

        /// <summary>
        /// Supplies the Settings object that the canModifyC4 permission check receives.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        /// <summary>
        /// This HTML helper serves every PartialAsync call and the IsPermitted check, and it is
        /// typed to object, like the page.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<object> Html { get; private set; }
    }
}
#pragma warning restore 1591
