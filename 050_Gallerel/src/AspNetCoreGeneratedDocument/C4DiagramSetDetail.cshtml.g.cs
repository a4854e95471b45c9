#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Views.Shared;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Newtonsoft.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/C4DiagramSetDetail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_C4DiagramSetDetail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
  
    ViewBag.Title = "Admin - Diagram Set";
    ViewBag.HideBreadcrumb = true;
    Layout = "~/Views/Shared/_Layout.cshtml";

    var setId = (int)ViewBag.C4DiagramSetId;
    var showMapify = Html.IsPartActive(GallerelFeatures.Mapify);
    var canCreateC4 = Html.IsPermitted(PermissionObjectTypes.C4DiagramSetRepositoryCreate, _scopedSettings.Settings);
    var canModifyC4 = (ViewBag.CanModifyC4 as bool?) ?? Html.IsPermitted(PermissionObjectTypes.C4DiagramSetRepositoryModify, _scopedSettings.Settings);
    var showBizTalkWizard = canCreateC4 && showMapify && Html.IsAdministrator();

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div ng-controller=\"c4diagramSetDetailController\" ng-init=\"init(");
#nullable restore
#line 16 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                        Write(setId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@")"" ng-cloak id=""c4-set-overview-root"" data-testid=""set-overview-component"">

");
#nullable restore
#line 18 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
     if (canModifyC4)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (20,9)-(20,85) 1 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
        Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal { ModalId = "CmdImagePickerModal", Title = "Choose Image", JSManager = "customMetaDataManager.cmdImagePicker" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                                                                                                                                                          
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 22 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
     if (canCreateC4)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (24,9)-(24,185) 1 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
        Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal { ModalId = "DuplicateModal", AriaLabelledBy = "duplicateModal", Title = "Clone C4 Diagram: {{selectedDiagram.Name}}", Icon = "<i class=\"far fa-fw fa-clone\"></i>", Text = "C4 Diagram", JSManager = "duplicateManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                                                                                                                                                                                                                                               
    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <nav aria-label=""breadcrumb"" data-testid=""set-breadcrumb"">
        <ol class=""breadcrumb mb-3"">
            <li class=""breadcrumb-item"">
                <a ng-href=""{{c4Routes.root()}}"">{{c4Routes.rootLabel()}}</a>
            </li>
            <li class=""breadcrumb-item"">
                <a ng-href=""{{c4Routes.diagramSets()}}"" data-testid=""breadcrumb-sets-link"">Diagram Sets</a>
            </li>
            <li class=""breadcrumb-item"" ng-show=""breadcrumbDiagramName"">
                <a ng-href=""{{c4Routes.diagramSet(fixedSetId)}}"" data-testid=""breadcrumb-set-name-link"">
                    {{diagramSet.Name}}
                </a>
            </li>
            <li class=""breadcrumb-item active"" aria-current=""page"" ng-show=""breadcrumbDiagramName"" data-testid=""breadcrumb-diagram-name"">
                {{breadcrumbDiagramName}}
            </li>
            <li class=""breadcrumb-item active"" aria-current=""page"" ng-hide=""breadcrumbDiagramName"" data-testid=""breadcrumb-set-name"">
                " +
                @"{{diagramSet.Name}}
            </li>
        </ol>
    </nav>

");
            WriteLiteral(@"    <div class=""card mb-3"" ng-if=""diagramSet"" data-testid=""set-header-card"">
        <div class=""card-header break-word"">
            <div class=""float-right"" n-compact-toolbar>
                ");
#nullable restore
#line 55 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
           Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart { ButtonClass = "btn-sm", MermaidButtonClass = "n-mermaid-button", MapifyNgClick = "openSetMapify()", MermaidNgClick = "openSetMermaid()" })
);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                <div class=""btn-group"" ng-class=""{'disabled': numberOfItems === 0}"">
                    <button type=""button"" class=""btn btn-sm btn-primary dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"" ng-disabled=""numberOfItems === 0"" data-testid=""set-export-zip-dropdown"" title=""Export all diagrams as a ZIP file"">
                        <i class=""far fa-fw fa-file-zipper""></i><span class=""n-btn-label""> Export</span> <span class=""caret""></span>
                    </button>
                    <div class=""dropdown-menu dropdown-menu-right"">
                        <h6 class=""dropdown-header"">Images</h6>
                        <a class=""dropdown-item"" href ng-click=""openExportZipModal('svg')"" data-testid=""set-export-svg-zip""><i class=""far fa-fw fa-image""></i> SVGs</a>
                        <a class=""dropdown-item"" href ng-click=""openExportZipModal('png')"" data-testid=""set-export-png-zip""><i class=""far fa-fw fa-image""></i> PNGs</a>
                        <div");
            WriteLiteral(@" class=""dropdown-divider""></div>
                        <h6 class=""dropdown-header"">Markup</h6>
                        <a class=""dropdown-item"" href ng-click=""exportAllAsZip('mermaid')"" data-testid=""set-export-mermaid-zip""><img src=""/api/icons/mermaid/mermaid/mermaid.live.logo.svg"" alt="""" class=""n-mermaid-fw"" /> Mermaid</a>
                        <a class=""dropdown-item"" href ng-click=""exportAllAsZip('dsl')""><i class=""far fa-fw fa-code""></i> Structurizr DSL</a>
                        <a class=""dropdown-item"" href ng-click=""exportAllAsZip('puml')""><i class=""far fa-fw fa-diagram-project""></i> PlantUML</a>
                        <a class=""dropdown-item"" href ng-click=""exportAllAsZip('drawio')""><i class=""far fa-fw fa-share-nodes""></i> Draw.io</a>
                    </div>
                </div>
");
#nullable restore
#line 66 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                 if (canCreateC4)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <button class=""btn btn-sm btn-success"" data-testid=""set-import-btn"" ng-click=""openImportMermaid(fixedSetId)"" title=""Import"">
                        <i class=""far fa-fw fa-file-import""></i><span class=""n-btn-label""> Import</span>
                    </button>
");
#nullable restore
#line 70 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 71 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                 if (canModifyC4)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <button class=""btn btn-sm btn-success"" ng-click=""startEditSet()"" data-testid=""set-edit-btn"" title=""Edit"">
                        <i class=""far fa-fw fa-pen-to-square""></i><span class=""n-btn-label""> Edit</span>
                    </button>
");
#nullable restore
#line 75 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 76 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                 if (showBizTalkWizard)
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <div class=""btn-group"">
                        <button class=""btn btn-sm btn-success"" data-testid=""set-new-diagram-btn"" ng-click=""openCreateDialog(fixedSetId)"" title=""New Diagram"">
                            <i class=""far fa-fw fa-plus""></i><span class=""n-btn-label""> New Diagram</span>
                        </button>
                        <button type=""button"" class=""btn btn-sm btn-success dropdown-toggle dropdown-toggle-split"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">
                            <span class=""sr-only"">Toggle Dropdown</span>
                        </button>
                        <div class=""dropdown-menu dropdown-menu-right"">
                            <button type=""button"" class=""dropdown-item"" ng-click=""openBizTalkWizardForSet()"">
                                <i class=""far fa-fw fa-server""></i> From BizTalk Application
                            </button>
     ");
            WriteLiteral("                   </div>\r\n                    </div>\r\n");
#nullable restore
#line 89 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                }
                else if (canCreateC4)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <button class=""btn btn-sm btn-success"" data-testid=""set-new-diagram-btn"" ng-click=""openCreateDialog(fixedSetId)"" title=""New Diagram"">
                        <i class=""far fa-fw fa-plus""></i><span class=""n-btn-label""> New Diagram</span>
                    </button>
");
#nullable restore
#line 94 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </div>
            <h5 class=""my-0"" data-testid=""set-detail-name""><i class=""far fa-fw fa-diagram-nested""></i> {{diagramSet.Name}}</h5>
            <div ng-if=""diagramSet.Description"" class=""small text-muted mt-1"">{{diagramSet.Description}}</div>
            <div ng-if=""diagramSet.WebSite"" class=""small mt-1"">
                <i class=""far fa-link""></i>
                <a ng-href=""{{diagramSet.WebSite}}"" target=""_blank"" rel=""noopener noreferrer"" data-testid=""set-detail-website-link"">
                    {{diagramSet.WebSite}} <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                </a>
            </div>
            <div ng-if=""diagramSet.Tags.length > 0"" class=""small mt-1"" data-testid=""set-detail-tags"">
                <span title=""Tags""><i class=""far fa-fw fa-hashtag""></i></span>
                ");
#nullable restore
#line 108 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            </div>
            <div class=""extra-buttons-container"">
                ");
#nullable restore
#line 110 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
           Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new C4CreatedChangedBadgesPart { CreatedTitle = "getSetCreatedTitle()", CreatedAge = "getSetCreatedAge()", ChangedTitle = "getSetChangedTitle()", ChangedAge = "getSetChangedAge()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n");
#nullable restore
#line 115 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
     if (canModifyC4)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 117 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
          Write(await Html.PartialAsync("Admin/Repository/_EditDiagramSetModal"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 117 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                                        
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 119 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
      var exportZipModal = new StandardViewModal
      {
          ModalId = "ExportDiagramSetZipModal",
          AriaLabelledBy = "exportDiagramSetZipModal",
          Title = "Export as {{getExportZipFormatDisplayName()}} ZIP",
          Icon = "<i class=\"far fa-fw fa-file-zipper\"></i>",
          ModalExpression = "exportSetZipModal"
      };

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    <div class=""modal"" id=""ExportDiagramSetZipModal"" ng-init=""exportSetZipModal.setId('ExportDiagramSetZipModal')"" ng-class=""{ 'modal-fullscreen': exportSetZipModal.isMaximized, 'modal-no-fullscreen': !exportSetZipModal.isMaximized }"" tabindex=""-1"" role=""dialog"" aria-labelledby=""ExportDiagramSetZipModalLabel"" data-keyboard=""false"" data-testid=""set-export-zip-modal"">
        <div class=""modal-dialog modal-lg"" role=""document"">
            <div class=""modal-content"">
                ");
#nullable restore
#line 128 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", exportZipModal));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                <div class=""modal-body"">
                    <p class=""mb-2"">
                        Select the diagrams to include in the {{getExportZipFormatDisplayName()}} ZIP export.
                    </p>
                    <div class=""small text-muted mb-2"" ng-show=""exportZipInProgress"" aria-live=""polite"" data-testid=""set-export-zip-progress"">
                        Rendering {{exportZipDone}} of {{exportZipTotal}} diagrams...
                    </div>

                    <div class=""rounded border"" style=""max-height: 320px; overflow-y: auto;"">
                        <table class=""table table-sm table-hover mb-0 ng-table"">
                            <thead class=""thead-light"" style=""position:sticky;top:0;"">
                                <tr>
                                    <th style=""width:32px;"">
                                        <div class=""custom-control custom-checkbox"">
                                            <input cl");
            WriteLiteral(@"ass=""custom-control-input""
                                                   id=""exportZipSelectAllHeader""
                                                   type=""checkbox""
                                                   ng-checked=""isExportZipAllSelected()""
                                                   ng-click=""toggleSelectAllExportZip(!isExportZipAllSelected())""
                                                   ng-disabled=""exportZipInProgress"" />
                                            <label class=""custom-control-label"" for=""exportZipSelectAllHeader"" title=""Select All""></label>
                                        </div>
                                    </th>
                                    <th class=""text-left text-nowrap align-top sortable""
                                        ng-class=""{'sort-asc': exportZipSortField === 'Name' && exportZipSortAsc, 'sort-desc': exportZipSortField === 'Name' && !exportZipSortAsc}""
                                        ng-click=""setExportZipSort('Name')"">
                        ");
            WriteLiteral(@"                <span class=""sort-indicator""></span> Name
                                    </th>
                                    <th class=""text-left text-nowrap align-top sortable""
                                        ng-class=""{'sort-asc': exportZipSortField === 'Description' && exportZipSortAsc, 'sort-desc': exportZipSortField === 'Description' && !exportZipSortAsc}""
                                        ng-click=""setExportZipSort('Description')"">
                                        <span class=""sort-indicator""></span> Description
                                    </th>
                                    <th class=""text-left text-nowrap align-top sortable"" style=""width:130px;""
                                        ng-class=""{'sort-asc': exportZipSortField === 'DiagramState' && exportZipSortAsc, 'sort-desc': exportZipSortField === 'DiagramState' && !exportZipSortAsc}""
                                        ng-click=""setExportZipSort('DiagramState')"">
             ");
            WriteLiteral(@"                           <span class=""sort-indicator""></span> State
                                    </th>
                                </tr>
                            </thead>
                            <tbody>
                                <tr ng-repeat=""diagram in exportZipDiagrams | orderBy:exportZipSortField:!exportZipSortAsc track by diagram.C4DiagramId"">
                                    <td class=""align-middle"">
                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                            <input class=""custom-control-input""
                                                   id=""exportZipChecked_{{$index}}""
                                                   type=""checkbox""
                                                   ng-model=""exportZipSelection[diagram.C4DiagramId]""
                                                   ng-disabled=""exportZipInProgress""
                                       ");
            WriteLiteral(@"            data-testid=""set-export-zip-checkbox"" />
                                            <label class=""custom-control-label"" for=""exportZipChecked_{{$index}}""></label>
                                        </div>
                                    </td>
                                    <td class=""align-middle break-word"">{{diagram.Name}}</td>
                                    <td class=""align-middle text-muted small break-word"">{{diagram.Description}}</td>
                                    <td class=""align-middle"">
                                        <span class=""badge"" ng-class=""getDiagramStateBadgeClass(diagram.DiagramState)"">
                                            <i ng-class=""getDiagramStateIcon(diagram.DiagramState)""></i>
                                            {{getDiagramStateName(diagram.DiagramState)}}
                                        </span>
                                    </td>
                                </tr>
                             ");
            WriteLiteral(@"   <tr ng-if=""!exportZipDiagrams.length"">
                                    <td colspan=""4"" class=""text-muted py-3"">No diagrams are available in this set.</td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                </div>
                <div class=""modal-footer"">
                    <div class=""btn-group"">
                        <button type=""button"" class=""btn btn-success""
                                ng-click=""confirmExportZip()""
                                ng-disabled=""exportZipInProgress || getExportZipSelectedCount() === 0""
                                ng-attr-aria-busy=""{{exportZipInProgress}}""
                                data-testid=""set-export-zip-confirm"">
                            <span ng-show=""!exportZipInProgress"">
                                <i class=""far fa-fw fa-file-zipper""></i>
                                Export ZIP");
            WriteLiteral(@"
                            </span>
                            <span ng-show=""exportZipInProgress"">
                                <i class=""far fa-fw fa-spin fa-code-commit""></i>
                                Exporting...
                            </span>
                        </button>
                        <button type=""button"" class=""btn btn-primary"" ng-click=""cancelExportZip()"" data-testid=""set-export-zip-cancel"">
                            <i class=""fas fa-fw fa-xmark""></i> Cancel
                        </button>
                    </div>
                </div>
            </div>
        </div>
    </div>

");
            WriteLiteral("    ");
#nullable restore
#line 218 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
Write(await Html.PartialAsync("Admin/Repository/C4DiagramSetDetailPartial"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 220 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
      ViewData["ShowDiagramSetColumn"] = false;
    ViewData["ShowDiagramSetFilter"] = false;
    ViewData["SetId"] = setId;

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
#nullable restore
#line 223 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
Write(await Html.PartialAsync("Admin/Repository/C4DiagramsPartial"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 225 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
     if (showBizTalkWizard)
{
    

#line default
#line hidden
#nullable disable
#nullable restore
#line 227 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_BizTalkC4WizardModal"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 227 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                                      
    
#line default
#line hidden
#nullable disable
#nullable restore
#line 228 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 228 "D:\Work\Gallerel\Gallerel.Web\WebClientCore\Views\Admin\C4DiagramSetDetail.cshtml"
                                                                        

}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
