/*
 * Renders the admin detail page for one C4 diagram set as HTML for an AngularJS controller, which
 * fills in the set's data on the client. ExecuteAsync reads the set id from ViewBag and works out
 * three capability flags from a feature check and two permission checks. It then writes the markup
 * top to bottom, adding modal and part partials only where those flags allow. The server decides
 * which buttons and modals exist at all, while client expressions in the markup decide what is
 * visible, what is disabled and what text appears. The injected _scopedSettings feeds the
 * permission checks, and the diagram list partial depends on ViewData entries written just before
 * it.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;

    /// <summary>
    /// The Identifier metadata ties this class to the view path, so a request to render
    /// /Views/Admin/C4DiagramSetDetail.cshtml resolves to it. The model type is object because the
    /// page takes its input from ViewBag rather than Model.
    /// </summary>
    [RazorCompiledItemMetadata("Identifier", "/Views/Admin/C4DiagramSetDetail.cshtml")]
    internal sealed class Views_Admin_C4DiagramSetDetail : RazorPage<object>
    {
        /// <summary>
        /// Builds the page in one pass. Each WriteLiteral or Write appends to the output in call
        /// order, so each block must sit where its markup belongs. Awaited partials are written in
        /// place before the next literal.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // ViewBag is shared with the layout, and the layout renders after this body, so these
            // values must be set here, before any output, to be available when it runs.
            ViewBag.Title = "Admin - Diagram Set";
            ViewBag.HideBreadcrumb = true;
            Layout = "~/Views/Shared/_Layout.cshtml";
            // The caller must put an integer in ViewBag.C4DiagramSetId; if it is missing, the
            // dynamic conversion to int throws and the page fails before any markup is written.
            int setId = (int)ViewBag.C4DiagramSetId;
            // The result gates the Mapify button and, together with the other two flags, the
            // BizTalk wizard.
            bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);
            // Both permission checks pass the same scoped settings. Create and modify are separate
            // rights, so a user may hold one without the other, and each gates a different set of
            // buttons and modals below.
            bool canCreateC4 = Html.IsPermitted(PermissionObjectTypes.Modeler_Diagrams_CreateDiagram, _scopedSettings.Settings);
            bool canModifyC4 = Html.IsPermitted(PermissionObjectTypes.Modeler_Diagrams_ModifyDiagram, _scopedSettings.Settings);
            // All three must hold. For example, a user who may create diagrams and has Mapify
            // active but is not an administrator gets the plain New Diagram button and no wizard
            // modals.
            bool showBizTalkWizard = canCreateC4 && hasMapify && Html.IsAdministrator();

            // Everything from here to the closing div at the end of the method sits inside this
            // controller element, so every {{ }} expression, ng-click and ng-show below, including
            // those in partials, resolves against the scope of c4diagramSetDetailController.
            WriteLiteral("\r\n<div ng-controller=\"c4diagramSetDetailController\"");
            // The ng-init value is written in three parts: the literal "init(", the set id, and
            // ")". The final argument of 3 is the number of parts that follow.
            BeginWriteAttribute("ng-init", " ng-init=\"", 713, "\"", 735, 3);
            WriteAttributeValue("", 723, "init(", 723, 5, true);
            // The id is the only non-literal part, so it is written HTML-encoded. With setId 42
            // the attribute comes out as ng-init="init(42)", and the client controller receives
            // the set id when it starts.
            WriteAttributeValue("", 728, setId, 728, 6, false);
            WriteAttributeValue("", 734, ")", 734, 1, true);
            EndWriteAttribute();
            // ng-cloak keeps the element hidden until AngularJS has compiled it, so raw {{ }} text
            // does not flash before the controller binds.
            WriteLiteral(" ng-cloak id=\"c4-set-overview-root\" data-testid=\"set-overview-component\">\r\n\r\n");

            // The image picker modal is emitted only for users who may modify diagrams; without
            // that right the modal is absent from the page.
            if (canModifyC4)
            {
                // JSManager is a string naming a client-side object path; it is passed as text for
                // the partial to place in its markup.
                IHtmlContent imagePicker = await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal() { ModalId = "CmdImagePickerModal", Title = "Choose Image", JSManager = "customMetaDataManager.cmdImagePicker" });
                Write(imagePicker);
            }
            WriteLiteral("\r\n");

            if (canCreateC4)
            {
                // The title carries an Angular expression as plain text. Because the modal sits
                // inside the controller element, {{selectedDiagram.Name}} is interpolated on the
                // client with whichever diagram is selected.
                IHtmlContent duplicate = await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal() { ModalId = "DuplicateModal", AriaLabelledBy = "duplicateModal", Title = "Clone C4 Diagram: {{selectedDiagram.Name}}", Icon = "<i class=\"far fa-fw fa-clone\"></i>", Text = "C4 Diagram", JSManager = "duplicateManager" });
                Write(duplicate);
            }

            // The last two breadcrumb items exclude each other through ng-show and ng-hide on
            // breadcrumbDiagramName. When a diagram name is set, the set name becomes a link back
            // to the set and the diagram name is the current item. Otherwise the set name itself
            // is the current item.
            WriteLiteral(
                "    <nav aria-label=\"breadcrumb\" data-testid=\"set-breadcrumb\">\r\n" +
                "        <ol class=\"breadcrumb mb-3\">\r\n" +
                "            <li class=\"breadcrumb-item\">\r\n" +
                "                <a ng-href=\"{{c4Routes.root()}}\">{{c4Routes.rootLabel()}}</a>\r\n" +
                "            </li>\r\n" +
                "            <li class=\"breadcrumb-item\">\r\n" +
                "                <a ng-href=\"{{c4Routes.diagramSets()}}\" data-testid=\"breadcrumb-sets-link\">Diagram Sets</a>\r\n" +
                "            </li>\r\n" +
                "            <li class=\"breadcrumb-item\" ng-show=\"breadcrumbDiagramName\">\r\n" +
                "                <a ng-href=\"{{c4Routes.diagramSet(fixedSetId)}}\" data-testid=\"breadcrumb-set-name-link\">\r\n" +
                "                    {{diagramSet.Name}}\r\n" +
                "                </a>\r\n" +
                "            </li>\r\n" +
                "            <li class=\"breadcrumb-item active\" aria-current=\"page\" ng-show=\"breadcrumbDiagramName\" data-testid=\"breadcrumb-diagram-name\">\r\n" +
                "                {{breadcrumbDiagramName}}\r\n" +
                "            </li>\r\n" +
                "            <li class=\"breadcrumb-item active\" aria-current=\"page\" ng-hide=\"breadcrumbDiagramName\" data-testid=\"breadcrumb-set-name\">\r\n" +
                "                {{diagramSet.Name}}\r\n" +
                "            </li>\r\n" +
                "        </ol>\r\n" +
                "    </nav>\r\n\r\n");

            // ng-if keeps the whole header card out of the DOM until the client has loaded
            // diagramSet. The right-floated group is then assembled in this order: Sync, Mapify,
            // Mermaid, Export, Import, Edit, New Diagram.
            WriteLiteral(
                "    <div class=\"card mb-3\" ng-if=\"diagramSet\" data-testid=\"set-header-card\">\r\n" +
                "        <div class=\"card-header break-word\">\r\n" +
                "            <div class=\"float-right\">\r\n");

            // The Sync button needs the modify right on the server and showSyncButton on the
            // client, and it is disabled while the set has no items. It opens the sync modal that
            // is emitted further down under the same modify check.
            if (canModifyC4)
            {
                WriteLiteral(
                    "                    <button class=\"btn btn-sm btn-primary\" data-testid=\"set-sync-btn\" ng-show=\"showSyncButton\" ng-disabled=\"numberOfItems === 0\" ng-click=\"openSyncModal()\">\r\n" +
                    "                        <i class=\"far fa-fw fa-retweet\"></i> Sync\r\n" +
                    "                    </button>\r\n");
            }

            // Mapify appears only when the feature check passed; the button does not depend on any
            // permission.
            if (hasMapify)
            {
                WriteLiteral(
                    "                    <button class=\"btn btn-sm btn-primary\" ng-click=\"openSetMapify()\" title=\"Show in Mapify\">\r\n" +
                    "                        <i class=\"far fa-fw fa-chart-network\"></i> Mapify\r\n" +
                    "                    </button>\r\n");
            }

            // The Mermaid button and the Export menu are written for every user who reaches the
            // page, whatever their rights. Image formats go through openExportZipModal, which
            // opens the selection modal below, while markup formats call exportAllAsZip directly
            // with no selection step. The menu is disabled when numberOfItems is 0.
            WriteLiteral(
                "                <button class=\"btn btn-sm btn-primary n-mermaid-button\" ng-click=\"openSetMermaid()\" title=\"Show in Mermaid\">\r\n" +
                "                    <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\" alt=\"Mermaid\" class=\"n-mermaid-fw\" /> Mermaid\r\n" +
                "                </button>\r\n" +
                "                <div class=\"btn-group\" ng-class=\"{'disabled': numberOfItems === 0}\">\r\n" +
                "                    <button type=\"button\" class=\"btn btn-sm btn-primary dropdown-toggle\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\" ng-disabled=\"numberOfItems === 0\" data-testid=\"set-export-zip-dropdown\" title=\"Export all diagrams as a ZIP file\">\r\n" +
                "                        <i class=\"far fa-fw fa-file-zipper\"></i> Export <span class=\"caret\"></span>\r\n" +
                "                    </button>\r\n" +
                "                    <div class=\"dropdown-menu dropdown-menu-right\">\r\n" +
                "                        <h6 class=\"dropdown-header\">Images</h6>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"openExportZipModal('svg')\" data-testid=\"set-export-svg-zip\"><i class=\"far fa-fw fa-image\"></i> SVGs</a>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"openExportZipModal('png')\" data-testid=\"set-export-png-zip\"><i class=\"far fa-fw fa-image\"></i> PNGs</a>\r\n" +
                "                        <div class=\"dropdown-divider\"></div>\r\n" +
                "                        <h6 class=\"dropdown-header\">Markup</h6>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"exportAllAsZip('mermaid')\" data-testid=\"set-export-mermaid-zip\"><img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\"");
            // An attribute with zero value parts writes only its prefix and suffix, so this
            // Mermaid icon carries an alt attribute with nothing inside it.
            BeginWriteAttribute("alt", " alt=\"", 5129, "\"", 5135, 0);
            EndWriteAttribute();
            // The lowercase format keys passed to exportAllAsZip ('mermaid', 'dsl', 'puml',
            // 'drawio') are what the client function receives, so renaming one here must match the
            // controller.
            WriteLiteral(
                " width=\"14\" height=\"14\" class=\"mr-1\" /> Mermaid</a>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"exportAllAsZip('dsl')\"><i class=\"far fa-fw fa-code\"></i> DSL</a>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"exportAllAsZip('puml')\"><i class=\"far fa-fw fa-diagram-project\"></i> PlantUML</a>\r\n" +
                "                        <a class=\"dropdown-item\" href ng-click=\"exportAllAsZip('drawio')\"><i class=\"far fa-fw fa-share-nodes\"></i> Draw.io</a>\r\n" +
                "                    </div>\r\n" +
                "                </div>\r\n");

            // Import passes fixedSetId so imported diagrams land in this set; only users with the
            // create right get the button.
            if (canCreateC4)
            {
                WriteLiteral(
                    "                    <button class=\"btn btn-sm btn-success\" data-testid=\"set-import-btn\" ng-click=\"openImportMermaid(fixedSetId)\">\r\n" +
                    "                        <i class=\"far fa-fw fa-file-import\"></i> Import\r\n" +
                    "                    </button>\r\n");
            }

            // Edit calls startEditSet, which relies on the edit set modal written later under the
            // same modify check, so the button and its modal appear or disappear together.
            if (canModifyC4)
            {
                WriteLiteral(
                    "                    <button class=\"btn btn-sm btn-success\" ng-click=\"startEditSet()\" data-testid=\"set-edit-btn\">\r\n" +
                    "                        <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n" +
                    "                    </button>\r\n");
            }

            // The if/else-if ensures New Diagram appears at most once. With the wizard, it becomes
            // a split button whose dropdown opens the BizTalk wizard. With only the create right,
            // it is a single button. With neither, no create control is written.
            if (showBizTalkWizard)
            {
                WriteLiteral(
                    "                    <div class=\"btn-group\">\r\n" +
                    "                        <button class=\"btn btn-sm btn-success\" data-testid=\"set-new-diagram-btn\" ng-click=\"openCreateDialog(fixedSetId)\">\r\n" +
                    "                            <i class=\"far fa-fw fa-plus\"></i> New Diagram\r\n" +
                    "                        </button>\r\n" +
                    "                        <button type=\"button\" class=\"btn btn-sm btn-success dropdown-toggle dropdown-toggle-split\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">\r\n" +
                    "                            <span class=\"sr-only\">Toggle Dropdown</span>\r\n" +
                    "                        </button>\r\n" +
                    "                        <div class=\"dropdown-menu dropdown-menu-right\">\r\n" +
                    "                            <button type=\"button\" class=\"dropdown-item\" ng-click=\"openBizTalkWizardForSet()\">\r\n" +
                    "                                <i class=\"far fa-fw fa-server\"></i> From BizTalk Application\r\n" +
                    "                            </button>\r\n" +
                    "                        </div>\r\n" +
                    "                    </div>\r\n");
            }
            else if (canCreateC4)
            {
                // Same data-testid and ng-click as the split-button version, so tests and client
                // code find one New Diagram button whichever branch ran.
                WriteLiteral(
                    "                    <button class=\"btn btn-sm btn-success\" data-testid=\"set-new-diagram-btn\" ng-click=\"openCreateDialog(fixedSetId)\">\r\n" +
                    "                        <i class=\"far fa-fw fa-plus\"></i> New Diagram\r\n" +
                    "                    </button>\r\n");
            }

            // Each optional line of the header has its own ng-if, so an empty description, an
            // empty website or an empty tag list leaves no blank row. The website opens in a new
            // tab with rel noopener noreferrer.
            WriteLiteral(
                "            </div>\r\n" +
                "            <h5 class=\"my-0\" data-testid=\"set-detail-name\"><i class=\"far fa-fw fa-diagram-nested\"></i> {{diagramSet.Name}}</h5>\r\n" +
                "            <div ng-if=\"diagramSet.Description\" class=\"small text-muted mt-1\">{{diagramSet.Description}}</div>\r\n" +
                "            <div ng-if=\"diagramSet.WebSite\" class=\"small mt-1\">\r\n" +
                "                <i class=\"far fa-link\"></i>\r\n" +
                "                <a ng-href=\"{{diagramSet.WebSite}}\" target=\"_blank\" rel=\"noopener noreferrer\" data-testid=\"set-detail-website-link\">\r\n" +
                "                    {{diagramSet.WebSite}} <sup><i class=\"far fa-external-link\"></i></sup>\r\n" +
                "                </a>\r\n" +
                "            </div>\r\n" +
                "            <div ng-if=\"diagramSet.Tags.length > 0\" class=\"small mt-1\" data-testid=\"set-detail-tags\">\r\n" +
                "                <span title=\"Tags\"><i class=\"far fa-fw fa-hashtag\"></i></span>\r\n" +
                "                ");
            // NgModel is the text of a client expression, not the tags themselves; the partial's
            // markup binds to diagramSet.Tags on this controller's scope.
            Write(await Html.PartialAsync("Parts/_TagBadges", new TagBadgesPart { NgModel = "diagramSet.Tags" }));
            WriteLiteral(
                "\r\n" +
                "            </div>\r\n" +
                "            <div class=\"extra-buttons-container\">\r\n" +
                "                ");
            // Each property holds a function call as text. The badges partial places these calls
            // in its markup, and the controller's getSetCreated and getSetChanged functions supply
            // the titles and ages at runtime.
            IHtmlContent badges = await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new C4CreatedChangedBadgesPart() { CreatedTitle = "getSetCreatedTitle()", CreatedAge = "getSetCreatedAge()", ChangedTitle = "getSetChangedTitle()", ChangedAge = "getSetChangedAge()" });
            Write(badges);
            WriteLiteral(
                "\r\n" +
                "            </div>\r\n" +
                "        </div>\r\n" +
                "    </div>\r\n\r\n");

            // The edit set modal is emitted only with the modify right, matching the Edit button
            // above.
            if (canModifyC4)
            {
                IHtmlContent editSetModal = await Html.PartialAsync("Admin/Repository/_EditDiagramSetModal");
                Write(editSetModal);
            }
            WriteLiteral("\r\n");

            // ModalId must equal the id of the hand-written modal div below, and ModalExpression
            // names the scope object whose setId call and isMaximized flag that div uses. The
            // title text is interpolated on the client with the chosen format's display name.
            var exportSetZipModal = new StandardViewModal() { ModalId = "ExportDiagramSetZipModal", AriaLabelledBy = "exportDiagramSetZipModal", Title = "Export as {{getExportZipFormatDisplayName()}} ZIP", Icon = "<i class=\"far fa-fw fa-file-zipper\"></i>", ModalExpression = "exportSetZipModal" };
            // Built for every user, but used only inside the modify-gated sync modal further down.
            var setSyncLinksModalHeader = new StandardViewModal() { ModalId = "setSyncLinksModal", AriaLabelledBy = "setSyncLinksModalLabel", Title = "Synchronize Diagram Links", Icon = "<i class=\"far fa-fw fa-retweet\"></i>", ModalExpression = "setSyncLinksModal" };
            WriteLiteral("\r\n");

            // The export selection modal is always emitted, since Export is available to everyone.
            // ng-init registers its element id with exportSetZipModal, ng-class switches
            // fullscreen from isMaximized, and data-keyboard false stops Bootstrap from closing it
            // with Escape in the middle of an export.
            WriteLiteral(
                "    <div class=\"modal\" id=\"ExportDiagramSetZipModal\" ng-init=\"exportSetZipModal.setId('ExportDiagramSetZipModal')\" ng-class=\"{ 'modal-fullscreen': exportSetZipModal.isMaximized, 'modal-no-fullscreen': !exportSetZipModal.isMaximized }\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"ExportDiagramSetZipModalLabel\" data-keyboard=\"false\" data-testid=\"set-export-zip-modal\">\r\n" +
                "        <div class=\"modal-dialog modal-lg\" role=\"document\">\r\n" +
                "            <div class=\"modal-content\">\r\n" +
                "                ");
            // The shared header partial draws the title, icon and window controls from the view
            // model built above, so its ids line up with aria-labelledby on the div.
            IHtmlContent exportHeader = await Html.PartialAsync("Modals/Headers/DefaultHeader", exportSetZipModal);
            Write(exportHeader);
            // Rows are ordered by exportZipSortField, descending when exportZipSortAsc is false,
            // and tracked by C4DiagramId, so two diagrams with the same id make ngRepeat fail.
            // Selection is stored per diagram id in exportZipSelection, so ticks stay with their
            // diagrams when the sort changes, while checkbox ids use $index only to pair each
            // input with its label. While exportZipInProgress is true, every checkbox and the
            // confirm button are disabled. Cancel stays enabled throughout.
            WriteLiteral(
                "\r\n" +
                "                <div class=\"modal-body\">\r\n" +
                "                    <p class=\"mb-2\">\r\n" +
                "                        Select the diagrams to include in the {{getExportZipFormatDisplayName()}} ZIP export.\r\n" +
                "                    </p>\r\n" +
                "                    <div class=\"small text-muted mb-2\" ng-show=\"exportZipInProgress\" aria-live=\"polite\" data-testid=\"set-export-zip-progress\">\r\n" +
                "                        Rendering {{exportZipDone}} of {{exportZipTotal}} diagrams...\r\n" +
                "                    </div>\r\n" +
                "\r\n" +
                "                    <div class=\"rounded border\" style=\"max-height: 320px; overflow-y: auto;\">\r\n" +
                "                        <table class=\"table table-sm table-hover mb-0\">\r\n" +
                "                            <thead class=\"thead-light\" style=\"position:sticky;top:0;\">\r\n" +
                "                                <tr>\r\n" +
                "                                    <th style=\"width:32px;\">\r\n" +
                "                                        <div class=\"custom-control custom-checkbox\">\r\n" +
                "                                            <input class=\"custom-control-input\"\r\n" +
                "                                                   id=\"exportZipSelectAllHeader\"\r\n" +
                "                                                   type=\"checkbox\"\r\n" +
                "                                                   ng-checked=\"isExportZipAllSelected()\"\r\n" +
                "                                                   ng-click=\"toggleSelectAllExportZip(!isExportZipAllSelected())\"\r\n" +
                "                                                   ng-disabled=\"exportZipInProgress\" />\r\n" +
                "                                            <label class=\"custom-control-label\" for=\"exportZipSelectAllHeader\" title=\"Select All\"></label>\r\n" +
                "                                        </div>\r\n" +
                "                                    </th>\r\n" +
                "                                    <th style=\"cursor:pointer;\" ng-click=\"setExportZipSort('Name')\">\r\n" +
                "                                        Name <i ng-class=\"getExportZipSortCaret('Name')\"></i>\r\n" +
                "                                    </th>\r\n" +
                "                                    <th style=\"cursor:pointer;\" ng-click=\"setExportZipSort('Description')\">\r\n" +
                "                                        Description <i ng-class=\"getExportZipSortCaret('Description')\"></i>\r\n" +
                "                                    </th>\r\n" +
                "                                    <th style=\"cursor:pointer;width:130px;\" ng-click=\"setExportZipSort('DiagramState')\">\r\n" +
                "                                        State <i ng-class=\"getExportZipSortCaret('DiagramState')\"></i>\r\n" +
                "                                    </th>\r\n" +
                "                                </tr>\r\n" +
                "                            </thead>\r\n" +
                "                            <tbody>\r\n" +
                "                                <tr ng-repeat=\"diagram in exportZipDiagrams | orderBy:exportZipSortField:!exportZipSortAsc track by diagram.C4DiagramId\">\r\n" +
                "                                    <td class=\"align-middle\">\r\n" +
                "                                        <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n" +
                "                                            <input class=\"custom-control-input\"\r\n" +
                "                                                   id=\"exportZipChecked_{{$index}}\"\r\n" +
                "                                                   type=\"checkbox\"\r\n" +
                "                                                   ng-model=\"exportZipSelection[diagram.C4DiagramId]\"\r\n" +
                "                                                   ng-disabled=\"exportZipInProgress\"\r\n" +
                "                                                   data-testid=\"set-export-zip-checkbox\" />\r\n" +
                "                                            <label class=\"custom-control-label\" for=\"exportZipChecked_{{$index}}\"></label>\r\n" +
                "                                        </div>\r\n" +
                "                                    </td>\r\n" +
                "                                    <td class=\"align-middle break-word\">{{diagram.Name}}</td>\r\n" +
                "                                    <td class=\"align-middle text-muted small break-word\">{{diagram.Description}}</td>\r\n" +
                "                                    <td class=\"align-middle\">\r\n" +
                "                                        <span class=\"badge\" ng-class=\"getDiagramStateBadgeClass(diagram.DiagramState)\">\r\n" +
                "                                            <i ng-class=\"getDiagramStateIcon(diagram.DiagramState)\"></i>\r\n" +
                "                                            {{getDiagramStateName(diagram.DiagramState)}}\r\n" +
                "                                        </span>\r\n" +
                "                                    </td>\r\n" +
                "                                </tr>\r\n" +
                "                                <tr ng-if=\"!exportZipDiagrams.length\">\r\n" +
                "                                    <td colspan=\"4\" class=\"text-muted py-3\">No diagrams are available in this set.</td>\r\n" +
                "                                </tr>\r\n" +
                "                            </tbody>\r\n" +
                "                        </table>\r\n" +
                "                    </div>\r\n" +
                "                </div>\r\n" +
                "                <div class=\"modal-footer\">\r\n" +
                "                    <div class=\"btn-group\">\r\n" +
                "                        <button type=\"button\" class=\"btn btn-success\"\r\n" +
                "                                ng-click=\"confirmExportZip()\"\r\n" +
                "                                ng-disabled=\"exportZipInProgress || getExportZipSelectedCount() === 0\"\r\n" +
                "                                ng-attr-aria-busy=\"{{exportZipInProgress}}\"\r\n" +
                "                                data-testid=\"set-export-zip-confirm\">\r\n" +
                "                            <span ng-show=\"!exportZipInProgress\">\r\n" +
                "                                <i class=\"far fa-fw fa-file-zipper\"></i>\r\n" +
                "                                Export ZIP\r\n" +
                "                            </span>\r\n" +
                "                            <span ng-show=\"exportZipInProgress\">\r\n" +
                "                                <i class=\"far fa-fw fa-spin fa-code-commit\"></i>\r\n" +
                "                                Exporting...\r\n" +
                "                            </span>\r\n" +
                "                        </button>\r\n" +
                "                        <button type=\"button\" class=\"btn btn-primary\" ng-click=\"cancelExportZip()\" data-testid=\"set-export-zip-cancel\">\r\n" +
                "                            <i class=\"fas fa-fw fa-times\"></i> Cancel\r\n" +
                "                        </button>\r\n" +
                "                    </div>\r\n" +
                "                </div>\r\n" +
                "            </div>\r\n" +
                "        </div>\r\n" +
                "    </div>\r\n\r\n");

            WriteLiteral("    ");
            // The set detail partial renders with the page's current ViewData, before the diagram
            // list flags below are assigned, so it does not see them.
            IHtmlContent setDetailPartial = await Html.PartialAsync("Admin/Repository/C4DiagramSetDetailPartial");
            Write(setDetailPartial);
            WriteLiteral("\r\n\r\n");

            // These entries must be written before the diagram list partial is called, since it
            // takes a copy of the page's ViewData at that point. Setting both to false hides the
            // set column and the set filter, because every listed diagram belongs to this one set.
            ViewData["ShowDiagramSetColumn"] = false;
            ViewData["ShowDiagramSetFilter"] = false;
            // Hands the same integer used in ng-init to the diagram list, so both parts of the
            // page are scoped to one set.
            ViewData["SetId"] = setId;
            WriteLiteral("    ");
            IHtmlContent diagramsPartial = await Html.PartialAsync("Admin/Repository/C4DiagramsPartial");
            Write(diagramsPartial);
            WriteLiteral("\r\n\r\n");

            // Uses the same flag as the New Diagram split button, so openBizTalkWizardForSet
            // always has its modal on the page whenever the dropdown item exists.
            if (showBizTalkWizard)
            {
                IHtmlContent wizardModal = await Html.PartialAsync("Admin/Repository/_BizTalkC4WizardModal");
                Write(wizardModal);
                // The wizard's Articles step picks their routes in the route picker (bizTalkRoutePickerService).
                Write(await Html.PartialAsync("Modals/Repository/BizTalkRoutePickerModal"));
            }

            if (canModifyC4)
            {
                // The sync modal shows one of three states. It shows the result panel when
                // syncResult is set, the error panel when syncError is set, and otherwise the
                // diagram selection form, which ng-hide removes once either has a value. The
                // footer switches between Sync and Cancel and a lone Close on the same condition.
                WriteLiteral(
                    "    <div class=\"modal\" id=\"setSyncLinksModal\" ng-init=\"setSyncLinksModal.setId('setSyncLinksModal')\" ng-class=\"{ 'modal-fullscreen': setSyncLinksModal.isMaximized, 'modal-no-fullscreen': !setSyncLinksModal.isMaximized }\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"setSyncLinksModalLabel\" data-testid=\"set-sync-modal\">\r\n" +
                    "        <div class=\"modal-dialog modal-lg\" role=\"document\">\r\n" +
                    "            <div class=\"modal-content\">\r\n" +
                    "                ");
                // Reuses the shared header partial, with the sync view model built before the
                // export modal.
                IHtmlContent syncHeader = await Html.PartialAsync("Modals/Headers/DefaultHeader", setSyncLinksModalHeader);
                Write(syncHeader);
                WriteLiteral(
                    "\r\n" +
                    "                <div class=\"modal-body\">\r\n\r\n");
                // The result lines and warnings come from helper functions called with syncResult.
                // They are tracked by $index, so repeated message strings are allowed. Each list
                // is hidden when its function returns an empty array.
                WriteLiteral(
                    "                    <div ng-show=\"syncResult\" data-testid=\"set-sync-result\">\r\n" +
                    "                        <div class=\"alert alert-success mb-0\">\r\n" +
                    "                            <i class=\"far fa-check-circle me-1\"></i>\r\n" +
                    "                            <strong>{{getSyncResultPrimaryText(syncResult)}}</strong>\r\n" +
                    "                            <div ng-if=\"getSyncResultSecondaryLines(syncResult).length\" class=\"mt-2\">\r\n" +
                    "                                <ul class=\"mb-0 pl-3\">\r\n" +
                    "                                    <li ng-repeat=\"line in getSyncResultSecondaryLines(syncResult) track by $index\">{{line}}</li>\r\n" +
                    "                                </ul>\r\n" +
                    "                            </div>\r\n" +
                    "                            <div ng-if=\"getSyncResultWarnings(syncResult).length\" class=\"mt-2\">\r\n" +
                    "                                <strong>Warnings:</strong>\r\n" +
                    "                                <ul class=\"mb-0 pl-3\">\r\n" +
                    "                                    <li ng-repeat=\"w in getSyncResultWarnings(syncResult) track by $index\">{{w}}</li>\r\n" +
                    "                                </ul>\r\n" +
                    "                            </div>\r\n" +
                    "                        </div>\r\n" +
                    "                    </div>\r\n\r\n");
                // syncError is shown as interpolated text, so any markup in the message is
                // displayed literally, not rendered.
                WriteLiteral(
                    "                    <div ng-show=\"syncError\" data-testid=\"set-sync-error\">\r\n" +
                    "                        <div class=\"alert alert-danger mb-0\">\r\n" +
                    "                            <i class=\"far fa-exclamation-triangle me-1\"></i> {{syncError}}\r\n" +
                    "                        </div>\r\n" +
                    "                    </div>\r\n\r\n");
                // The explanatory text states the sync contract: missing links are added and
                // removed links are not restored. The warning points to Clear selected links as
                // the way to start over.
                WriteLiteral(
                    "                    <div ng-hide=\"syncResult || syncError\">\r\n" +
                    "                        <p class=\"mb-3\">\r\n" +
                    "                            Re-discovers and adds missing diagram links between diagrams in this set. Previously removed links will not be automatically restored.\r\n" +
                    "                        </p>\r\n" +
                    "                        <div class=\"alert alert-warning py-2 mb-3\">\r\n" +
                    "                            <i class=\"far fa-fw fa-exclamation-triangle\"></i> Use Clear selected links to remove all links from the checked diagrams before re-running Sync.\r\n" +
                    "                        </div>\r\n\r\n");
                // Each pill flips its own client flag through toggleSyncFilter, and ng-class
                // switches it between the selected style and the plain light badge. The two
                // filters are independent, so both, one or neither can be on.
                WriteLiteral(
                    "                        <div class=\"mb-3\">\r\n" +
                    "                            <button type=\"button\"\r\n" +
                    "                                    class=\"border-0 shadow-none\"\r\n" +
                    "                                    style=\"outline:none;\"\r\n" +
                    "                                    ng-class=\"syncFilterActive ? 'badge badge-success c4-status-pill c4-status-pill-selected' : 'badge badge-light c4-status-pill'\"\r\n" +
                    "                                    ng-click=\"toggleSyncFilter('active')\"\r\n" +
                    "                                    data-testid=\"set-sync-filter-active\">\r\n" +
                    "                                <i class=\"far fa-check-circle\"></i> Active\r\n" +
                    "                            </button>\r\n" +
                    "                            <button type=\"button\"\r\n" +
                    "                                    class=\"border-0 shadow-none\"\r\n" +
                    "                                    style=\"outline:none;\"\r\n" +
                    "                                    ng-class=\"syncFilterDraft ? 'badge badge-warning c4-status-pill c4-status-pill-selected' : 'badge badge-light c4-status-pill'\"\r\n" +
                    "                                    ng-click=\"toggleSyncFilter('draft')\"\r\n" +
                    "                                    data-testid=\"set-sync-filter-draft\">\r\n" +
                    "                                <i class=\"far fa-pencil-alt\"></i> Draft\r\n" +
                    "                            </button>\r\n" +
                    "                        </div>\r\n\r\n");
                // Rows are hidden with ng-show on item.visible, not removed, so a row filtered out
                // by the pills keeps its checked state. Each change calls onSyncCheckChanged,
                // which the footer buttons rely on through syncCheckedCount.
                WriteLiteral(
                    "                        <div class=\"rounded\" style=\"max-height: 300px; overflow-y: auto;\" data-testid=\"set-sync-diagram-list\">\r\n" +
                    "                            <table class=\"table table-sm table-hover mb-0\">\r\n" +
                    "                                <tbody>\r\n" +
                    "                                    <tr ng-repeat=\"item in syncDiagramList track by item.diagram.C4DiagramId\"\r\n" +
                    "                                        ng-show=\"item.visible\">\r\n" +
                    "                                        <td style=\"width: 30px;\" class=\"align-middle text-center\">\r\n" +
                    "                                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light d-inline-block\">\r\n" +
                    "                                                <input class=\"custom-control-input\"\r\n" +
                    "                                                       id=\"setSyncChecked_{{$index}}\"\r\n" +
                    "                                                       type=\"checkbox\"\r\n" +
                    "                                                       ng-model=\"item.checked\"\r\n" +
                    "                                                       ng-change=\"onSyncCheckChanged()\" />\r\n" +
                    "                                                <label class=\"custom-control-label\" for=\"setSyncChecked_{{$index}}\"></label>\r\n" +
                    "                                            </div>\r\n" +
                    "                                        </td>\r\n" +
                    "                                        <td class=\"align-middle\">\r\n" +
                    "                                            {{item.diagram.Name}}\r\n" +
                    "                                        </td>\r\n" +
                    "                                        <td class=\"align-middle\">\r\n" +
                    "                                            <span class=\"badge\" ng-class=\"getDiagramTypeBadgeClass(item.diagram.DiagramType)\">\r\n" +
                    "                                                <i ng-class=\"getDiagramTypeIconClass(item.diagram.DiagramType)\" class=\"far fa-fw\"></i>\r\n" +
                    "                                                {{getDiagramTypeName(item.diagram.DiagramType)}}\r\n" +
                    "                                            </span>\r\n" +
                    "                                        </td>\r\n" +
                    "                                        <td class=\"align-middle\">\r\n" +
                    "                                            <span class=\"badge\" ng-class=\"getDiagramStateBadgeClass(item.diagram.DiagramState)\">\r\n" +
                    "                                                <i ng-class=\"getDiagramStateIcon(item.diagram.DiagramState)\"></i>\r\n" +
                    "                                                {{getDiagramStateName(item.diagram.DiagramState)}}\r\n" +
                    "                                            </span>\r\n" +
                    "                                        </td>\r\n" +
                    "                                    </tr>\r\n" +
                    "                                </tbody>\r\n" +
                    "                            </table>\r\n" +
                    "                        </div>\r\n" +
                    "                    </div>\r\n" +
                    "                </div>\r\n" +
                    "                <div class=\"modal-footer\">\r\n" +
                    "                    <button type=\"button\" class=\"btn btn-danger mr-auto\" ng-click=\"openClearSyncLinksConfirm()\" ng-hide=\"syncResult || syncError\"\r\n" +
                    "                            ng-disabled=\"syncLoading || syncCheckedCount === 0\" data-testid=\"set-sync-clear-btn\">\r\n" +
                    "                        <i class=\"far fa-fw fa-eraser\"></i>\r\n" +
                    "                        Clear selected links\r\n" +
                    "                    </button>\r\n");
                // Sync and Cancel use ng-if rather than ng-show, so they leave the DOM once a
                // result or error exists, and Close takes their place. Sync is disabled while
                // syncLoading is true or when nothing is checked, which blocks a second request
                // while one is running.
                WriteLiteral(
                    "                    <div class=\"btn-group\">\r\n" +
                    "                        <button type=\"button\" class=\"btn btn-success\" ng-click=\"executeSyncLinks()\" ng-if=\"!(syncResult || syncError)\"\r\n" +
                    "                                ng-disabled=\"syncLoading || syncCheckedCount === 0\" data-testid=\"set-sync-execute-btn\"\r\n" +
                    "                                ng-attr-aria-busy=\"{{syncLoading}}\">\r\n" +
                    "                            <span ng-show=\"!syncLoading\">\r\n" +
                    "                                <i class=\"far fa-fw fa-retweet\"></i>\r\n" +
                    "                                Sync\r\n" +
                    "                            </span>\r\n" +
                    "                            <span ng-show=\"syncLoading\">\r\n" +
                    "                                <i class=\"far fa-fw fa-spin fa-code-commit\"></i>\r\n" +
                    "                                Syncing...\r\n" +
                    "                            </span>\r\n" +
                    "                        </button>\r\n" +
                    "                        <button type=\"button\" class=\"btn btn-primary\" ng-click=\"setSyncLinksModal.close(true)\" ng-if=\"!(syncResult || syncError)\"><i class=\"fas fa-fw fa-times\"></i> Cancel</button>\r\n" +
                    "                        <button type=\"button\" class=\"btn btn-primary\" ng-click=\"setSyncLinksModal.close(true)\" ng-if=\"syncResult || syncError\"><i class=\"fas fa-fw fa-times\"></i> Close</button>\r\n" +
                    "                    </div>\r\n" +
                    "                </div>\r\n" +
                    "            </div>\r\n" +
                    "        </div>\r\n" +
                    "    </div>\r\n");
            }
            // The Clear selected links button in the sync footer opens a confirm modal, which is
            // written next under the same modify check, so the button never points at a missing
            // dialog.
            WriteLiteral("\r\n");

            if (canModifyC4)
            {
                // The text is an HTML string with two alerts and a question. Only a Yes click runs
                // executeClearSyncLinks, so the destructive clear always passes through this
                // dialog first.
                IHtmlContent confirmModal = await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
                {
                    ConfirmModalId = "ConfirmModalClearSyncLinks",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Clear links",
                    Text = "<div class=\"alert alert-danger py-2 mb-3\"><i class=\"far fa-fw fa-exclamation-triangle mr-1\"></i> <strong>Warning:</strong> This will remove all links originating from the selected diagrams. This is destructive and can cause data loss.</div><div class=\"alert alert-info py-2 mb-3\"><i class=\"far fa-fw fa-circle-info mr-1\"></i> You can run Sync again afterwards to recreate the missing links.</div>Are you sure you want to clear the selected diagram links?",
                    Icon = "<i class=\"far fa-fw fa-eraser\"></i>",
                    YesClick = "executeClearSyncLinks()"
                });
                Write(confirmModal);
            }
            // Closes the controller root opened at the start of the method; every partial and
            // modal written above lies inside it.
            WriteLiteral("\r\n\r\n</div>\r\n");
        }

        /// <summary>
        /// Supplied by the view activator before ExecuteAsync runs; the two permission checks at
        /// the start read its Settings.
        /// </summary>
        [RazorInject]
        public ScopedSettings _scopedSettings { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// The typed HTML helper used for every partial render, the permission checks and the
        /// feature check on this page; it is set up for the current view context before
        /// ExecuteAsync runs.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<object> Html { get; private set; }
    }
}
