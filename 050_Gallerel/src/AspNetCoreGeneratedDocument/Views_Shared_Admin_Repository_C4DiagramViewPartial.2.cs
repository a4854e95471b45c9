/*
 * Renders the read-only view of one C4 diagram as an AngularJS template, with a loading spinner, a
 * version banner, a header toolbar, the Mermaid diagram area and a confirmation modal for
 * synchronizing related diagrams. ExecuteAsync writes literal markup and the output of several
 * partials in a fixed order, so the response follows the order of the calls. The server decides
 * only one thing: a single permission check, stored in canModifyC4, includes or leaves out the
 * editing buttons and the whole sync modal. Every ng- attribute and {{ }} expression is passed
 * through as plain text and is evaluated later in the browser against the page's Angular scope.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Razor;
    
    #line 1 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel;
    
    #line default
    #line hidden
    
    #line 2 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 3 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.SecretManagement;
    
    #line default
    #line hidden
    
    #line 4 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore;
    
    #line default
    #line hidden
    
    #line 5 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden
    
    #line 6 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 7 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Services;
    
    #line default
    #line hidden
    
    #line 8 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 9 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using System.Security.Claims;
    
    #line default
    #line hidden
    
    #line 10 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Authentication;
    
    #line default
    #line hidden
    
    #line 11 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Policies;
    
    #line default
    #line hidden
    
    #line 2 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    using Gallerel.Libraries.Model.Config.Permissions;
    
    #line default
    #line hidden
    
    #line 4 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    using Gallerel.WebClientCore.Models.Modals;
    
    #line default
    #line hidden
    
    #line 5 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    using Gallerel.WebClientCore.Models.Panels;
    
    #line default
    #line hidden
    
    #line 6 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    using Gallerel.WebClientCore.Models.Parts;
    
    #line default
    #line hidden
    
    #line 3 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    
    #line default
    #line hidden
    
    /// <summary>
    /// Links this page class to its view path so the view engine can find it by that identifier.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/C4DiagramViewPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_C4DiagramViewPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        /// <summary>
        /// Filled in by the framework's view activator after the page is created, so it is null in
        /// constructors and field initializers. ExecuteAsync reads its Settings to check the C4
        /// designer permission.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Injected like the other helpers here; nothing in this page reads it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Standard URL helper injected for the view; this page builds its links client-side
        /// through c4Routes rather than through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Injected view component helper; this page renders no view components.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper; this page serializes nothing into the markup.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Renders every partial on this page and performs the permission check through the
        /// IsPermitted extension.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
        /// <summary>
        /// Writes the page top to bottom. Each await on a partial finishes that partial's output
        /// before the next literal is written. The same canModifyC4 value gates both the toolbar's
        /// edit buttons and the sync modal.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 4 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
  
    // Evaluated once per render, before any output is written. When it is false, the Edit button,
    // the Designer link and the sync modal are left out of the response entirely rather than
    // merely hidden.
    bool canModifyC4 = Html.IsPermitted(PermissionObjectTypes.C4DesignerAccess, _scopedSettings.Settings);

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
            
            #line 7 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
// The JSManager value "apiCalls" is the name of the client-side object this message panel binds
// to. It has to match the scope variable that the page's script uses for its API calls.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "apiCalls" }));

            
            #line default
            #line hidden
            // The spinner and the diagram block use opposite ng-if conditions on isLoading, so
            // exactly one of them is in the DOM at any time.
            WriteLiteral(@"

<!-- Loading spinner -->
<div ng-if=""isLoading"" class=""text-center py-5"">
    <i class=""far fa-fw fa-spin fa-code-commit fa-2x""></i>
    <div class=""mt-2"">Loading diagram…</div>
</div>

<!-- Diagram loaded -->
<div ng-if=""!isLoading"">

    <!-- Breadcrumb -->
    ");
            
            #line 17 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
// ShowVersionContext = true tells the breadcrumb partial to include version information; the other
// properties of the part keep their defaults.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4Breadcrumb", new Gallerel.WebClientCore.Models.Parts.C4BreadcrumbPart() { ShowVersionContext = true }));

            
            #line default
            #line hidden
            // The banner uses strict comparisons. It appears only when DiagramMode is exactly 1
            // and IsLatestVersion is exactly false, so an undefined or null IsLatestVersion keeps
            // it hidden. The branch name falls back to 'unnamed'. The version span is skipped when
            // VersionNumber is falsy, which includes 0.
            WriteLiteral(@"

    <!-- Non-Latest version awareness banner (Layered mode) -->
    <div class=""alert alert-warning d-flex align-items-start"" role=""alert""
         data-testid=""diagram-non-latest-banner""
         ng-if=""diagram.DiagramMode === 1 && diagram.IsLatestVersion === false"">
        <i class=""far fa-fw fa-clock-rotate-left mt-1 mr-2"" style=""flex-shrink:0;""></i>
        <div>
            <strong>You are viewing a non-latest version.</strong>
            <div class=""small mt-1"">
                This diagram is on branch <strong>{{diagram.VersionBranch || 'unnamed'}}</strong><span ng-if=""diagram.VersionNumber""> (version {{diagram.VersionNumber}})</span> and is not the latest working head. Changes here may be superseded.
            </div>
        </div>
    </div>

    <div class=""card mb-3"">
        <div class=""card-header"">
            <div class=""float-right"">
                ");
            
            #line 35 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
           // Called without a model, so this partial receives this page's own model and view data.
           Write(await Html.PartialAsync("Admin/Repository/_C4DiagramNavigateDropdown"));

            
            #line default
            #line hidden
            // Both the Mermaid button and the Print button below are disabled while mermaidSource
            // is empty, so they can't open or print an empty diagram.
            WriteLiteral("\r\n                <button class=\"btn btn-sm btn-primary n-mermaid-button\" ng-click=\"openMermaidView()\" ng-disabled=\"!mermaidSource\" title=\"Open in Mermaid modal with zoom, download and more\">\r\n                    <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\" alt=\"Mermaid\" width=\"14\" height=\"14\" class=\"n-mermaid-icon\" /> Mermaid\r\n                </button>\r\n                ");

    // Shown only when isDynamicDiagram(diagram) is true. It opens the same Mermaid modal with
    // diagramType 'sequence', passing this diagram's C4DiagramId.
    WriteLiteral("\r\n                <button type=\"button\" class=\"btn btn-sm btn-primary n-mermaid-button\" ng-if=\"isDynamicDiagram(diagram)\" ng-click=\"openMermaidModal(MapTypeEnum.C4Diagram, diagram.C4DiagramId, { diagramType: \'sequence\' })\" title=\"Show the numbered steps as a Mermaid sequence diagram\" aria-label=\"Show the steps as a sequence\" data-testid=\"c4-open-sequence-btn\">\r\n                    <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\" alt=\"Mermaid\" class=\"n-mermaid-fw\" /> Sequence\r\n                </button>\r\n                ");
            
            #line 38 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
           // Given a fresh C4ExportDropdownPart with default values.
           Write(await Html.PartialAsync("Admin/Repository/_C4ExportDropdown", new Gallerel.WebClientCore.Models.Parts.C4ExportDropdownPart()));

            
            #line default
            #line hidden
            // The literal ends with a line break so that the optional buttons written next start
            // on their own line inside the same float-right toolbar.
            WriteLiteral("\r\n                <button class=\"btn btn-sm btn-primary\" ng-click=\"printDiagram()\" ng-disabled=\"!mermaidSource\" title=\"Print the C4 diagram\">\r\n                    <i class=\"far fa-fw fa-print\"></i> Print\r\n                </button>\r\n");
            
            #line 41 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
                // This branch is server-side. When the user lacks C4 designer access, the two
                // buttons below never reach the browser.
                if (canModifyC4)
                {
                
            
            #line default
            #line hidden
            // The Designer link gets its address from c4Routes.diagramDesign(setId, diagramId) on
            // the client. ng-href keeps the browser from following an unresolved {{ }} address
            // before Angular fills it in.
            WriteLiteral("                    <button class=\"btn btn-sm btn-success\" ng-click=\"openEditPropertiesModal()\" data-testid=\"view-edit-properties-btn\">\r\n                        <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                    </button>\r\n                    <a class=\"btn btn-sm btn-success\" ng-href=\"{{c4Routes.diagramDesign(setId, diagramId)}}\" data-testid=\"view-open-designer-btn\">\r\n                        <i class=\"far fa-fw fa-pencil-ruler\"></i> Designer\r\n                    </a>\r\n");
            
            #line 47 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
                }
                
            
            #line default
            #line hidden
            // Closes the toolbar's float-right container. The title and badges that follow sit in
            // the header's normal flow.
            WriteLiteral("            </div>\r\n            ");
            
            #line 49 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
       // Rendered without a model, so the title partial works from this page's model and the
       // Angular scope.
       Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderTitle"));

            
            #line default
            #line hidden
            // The badges partial is wrapped in its own extra-buttons-container div, separate from
            // the right-floated toolbar.
            WriteLiteral("\r\n            <div class=\"extra-buttons-container\">\r\n                ");
            
            #line 51 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
           // Like the title, the badges partial is called without a model.
           Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderBadges"));

            
            #line default
            #line hidden
            // The container's min-height, calc(100vh - 280px), together with overflow: hidden and
            // position: relative, gives the zoom overlay and the panned diagram a fixed viewport
            // to move within.
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n        <div class=\"card-body p-0\">\r\n\r\n    <!-- Static Mermaid diagram with pan & zoom -->\r\n    <div ng-if=\"mermaidSource\">\r\n        <div id=\"c4-view-container\" class=\"c4-view-pan-container\" style=\"min-height: calc(100vh - 280px); overflow: hidden; position: relative;\">\r\n            ");
            
            #line 57 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
       // The zoom overlay is placed inside #c4-view-container, so it positions against that
       // container rather than the page.
       Write(await Html.PartialAsync("Admin/Repository/Parts/_C4ZoomOverlay", new Gallerel.WebClientCore.Models.Parts.C4ZoomOverlayPart()));

            
            #line default
            #line hidden
            // The Mermaid markup is placed as interpolated text inside an element with the mermaid
            // class. The info alert covers the case where loading has finished but mermaidSource
            // is still empty.
            WriteLiteral("\r\n            <div id=\"mermaid-c4-view\" class=\"mermaid\">{{mermaidSource}}</div>\r\n        </div>\r\n    </div>\r\n\r\n    <div ng-if=\"!mermaidSource && !isLoading\" class=\"alert alert-info m-3\">\r\n        <i class=\"far fa-fw fa-info-circle\"></i> No Mermaid diagram markup is available for this C4 diagram. Use the designer to add entities, or import a Mermaid C4 diagram.\r\n    </div>\r\n        </div><!-- /card-body -->\r\n    </div><!-- /card -->\r\n</div>\r\n\r\n<!-- Synchronize Related Diagrams Confirmation Modal -->\r\n");
            
            #line 65 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
     // The sync modal is written only when canModifyC4 is true. Any client code that opens
     // syncLinksModal therefore finds no element for users without designer access.
     if (canModifyC4)
    {
        // ModalId, AriaLabelledBy and ModalExpression must stay equal to the id, aria-labelledby
        // and syncLinksModal references written by hand in the modal markup below. The header
        // partial uses these values while the body does not, so renaming one side alone breaks the
        // link between them.
        StandardViewModal modelViewModelBackdrop = new StandardViewModal()
        {
            ModalId = "c4SyncLinksModal",
            AriaLabelledBy = "c4SyncLinksModalLabel",
            Title = "Synchronize Related Diagrams",
            Icon = "<i class=\"far fa-fw fa-retweet\"></i>",
            ModalExpression = "syncLinksModal"
        };
        
            
            #line default
            #line hidden
            // ng-init registers the element id with the client-side syncLinksModal object. The
            // isMaximized flag switches between the fullscreen and normal classes.
            WriteLiteral("<div class=\"modal\" id=\"c4SyncLinksModal\" ng-init=\"syncLinksModal.setId(\'c4SyncLinksModal\')\" ng-class=\"{ \'modal-fullscreen\': syncLinksModal.isMaximized, \'modal-no-fullscreen\': !syncLinksModal.isMaximized }\" data-testid=\"sync-links-modal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"c4SyncLinksModalLabel\" aria-hidden=\"true\">\r\n    <div class=\"modal-dialog\" role=\"document\">\r\n        <div class=\"modal-content\">\r\n            ");
            
            #line 76 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
       // Only the modal header is produced from the StandardViewModal model. The body and footer
       // are literal markup.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", modelViewModelBackdrop));

            
            #line default
            #line hidden
            // The result area shows a primary summary plus optional secondary lines and warnings,
            // each taken from helper functions called with syncResult. A list renders only when
            // its helper returns a non-empty array.
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""alert alert-warning mb-3"" data-testid=""sync-warning-text"">
                    <i class=""fas fa-fw fa-exclamation-triangle""></i>
                    <strong>Warning:</strong> Synchronization may re-introduce previously removed related diagrams/links.
                </div>
                <p class=""text-muted small"" data-testid=""sync-matching-logic"">
                    Nodes are matched by both entity type and entity id, then linked to diagrams in the same set when a match is found.
                </p>
                <!-- Result feedback -->
                <div ng-if=""syncResult"" class=""alert alert-success mt-3"" data-testid=""sync-result-summary"">
                    <i class=""far fa-fw fa-check-circle""></i>
                    <strong>Synchronization complete.</strong>
                    <span>{{getSyncResultPrimaryText(syncResult)}}</span>
                    <div ng-if=""getSyncResultSecondaryLines(syncResult).length"" class=");
            // track by $index lets the lists repeat identical strings. Without it, AngularJS
            // ng-repeat rejects duplicate entries.
            WriteLiteral(@"""mt-2"">
                        <ul class=""mb-0 pl-3"">
                            <li ng-repeat=""line in getSyncResultSecondaryLines(syncResult) track by $index"">{{line}}</li>
                        </ul>
                    </div>
                    <div ng-if=""getSyncResultWarnings(syncResult).length"" class=""mt-2"">
                        <strong>Warnings:</strong>
                        <ul class=""mb-0 pl-3"">
                            <li ng-repeat=""w in getSyncResultWarnings(syncResult) track by $index"">{{w}}</li>
                        </ul>
                    </div>
                </div>
                <div ng-if=""syncError"" class=""alert alert-danger mt-3"" data-testid=""sync-error-message"">
                    <i class=""far fa-fw fa-exclamation-triangle""></i> {{syncError}}
                </div>
            </div>
            <div class=""modal-footer py-2"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-click=""confi");
            // This literal continues the previous one in the middle of the word confirmSync, so
            // the browser receives one continuous attribute. While syncLoading is true, the Sync
            // button is disabled and its icon switches to a spinner. Cancel calls
            // syncLinksModal.close(true).
            WriteLiteral(@"rmSync()"" ng-disabled=""syncLoading""
                            data-testid=""sync-proceed-btn"">
                        <span ng-show=""!syncLoading""><i class=""fas fa-fw fa-retweet""></i></span><span ng-show=""syncLoading""><i class=""fas fa-fw fa-spin fa-code-commit""></i></span> Sync
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""syncLinksModal.close(true)""><i class=""fas fa-fw fa-times""></i> Cancel</button>
                </div>
            </div>
        </div>
    </div>
</div>
");
            
            #line 113 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
    }

            
            #line default
            #line hidden
            // Written after the conditional modal, so the page ends with a line break whether or
            // not the modal was included.
            WriteLiteral("\r\n");
        }
    }
}
#pragma warning restore 1591
