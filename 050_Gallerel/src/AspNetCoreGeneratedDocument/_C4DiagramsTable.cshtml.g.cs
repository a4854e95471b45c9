#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Model;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 6 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Model.Config;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 7 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Model.Config.Permissions;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 8 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.AspNetCore;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 9 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Models.Generic;

    #line default
    #line hidden
    #nullable disable
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4DiagramsTable.cshtml")]
    internal sealed class Views_Shared_Admin_Repository__C4DiagramsTable : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            bool showSetColumn = (bool)(ViewData["ShowDiagramSetColumn"] ?? true);
            bool showSetFilter = (bool)(ViewData["ShowDiagramSetFilter"] ?? true);
            object scopedSetId = ViewData["SetId"] as int?;
            bool canCreateC4 = Gallerel.WebClientCore.Extensions.HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.C4Diagram, _scopedSettings.Settings);
            bool canModifyC4 = Gallerel.WebClientCore.Extensions.HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.C4DiagramModify, _scopedSettings.Settings);
            WriteLiteral("\r\n");
            if (scopedSetId != null)
            {
                WriteLiteral("    <div");
                BeginWriteAttribute("ng-init", " ng-init=\"", 577, "\"", 612, 3);
                WriteAttributeValue("", 587, "tableSetId", 587, 10, true);
                WriteAttributeValue(" ", 597, "=", 598, 2, true);
#nullable restore
#line 14 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
WriteAttributeValue(" ", 599, scopedSetId, 600, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" class=\"d-none\"></div>\r\n");
            }
            WriteLiteral(@"
<div class=""n-filter-container bg-dark rounded-top"">
    <div class=""n-filter-bar"">
        <div class=""n-filter-grid"">
        <div class=""n-filter-item n-filter-text"" data-testid=""filter-c4diagrams-text"">
            ");
#nullable restore
#line 18 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
            {
                NgModel = "filters"
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item\" data-testid=\"filter-c4diagrams-state\">\r\n            <ui-select multiple ng-model=\"filters.diagramState\" theme=\"bootstrap\">\r\n                <ui-select-match placeholder=\"All States\" allow-clear=\"true\">\r\n                    <span class=\"d-inline mr-1\" ng-bind-html=\"getC4FilterIcon($item)\"></span>{{$item.Name}}\r\n                </ui-select-match>\r\n                <ui-select-choices repeat=\"item in selectDirectorDiagramStates.values | filter: $select.search\" refresh-delay=\"200\">\r\n                    <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n                    <div><div class=\"d-inline mr-2\" ng-bind-html=\"getC4FilterIcon(item)\"></div><span ng-bind-html=\"item.Name | highlight: $select.search\"></span></div>\r\n                </ui-select-choices>\r\n                <ui-select-no-choice>\r\n                    Select one or more states, or clear all for every state.\r\n              ");
            WriteLiteral(@"  </ui-select-no-choice>
            </ui-select>
            <div class=""small text-white-50"">Filter by State</div>
        </div>
        <div class=""n-filter-item"" data-testid=""filter-c4diagrams-level"">
            <ui-select ng-model=""filters.level"" theme=""bootstrap"">
                <ui-select-match placeholder=""All Levels"" allow-clear=""true"">
                    <div class=""d-inline mr-2"" ng-if=""$select.selected != null"" ng-bind-html=""getC4FilterIcon($select.selected)""></div>{{$select.selected.Name}}
                </ui-select-match>
                <ui-select-choices repeat=""item in selectDirectorLevels.values | filter: $select.search"" refresh-delay=""200"">
                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.Value}}</sup></div>
                    <div><div class=""d-inline mr-2"" ng-bind-html=""getC4FilterIcon(item)""></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></div>
                </ui-");
            WriteLiteral(@"select-choices>
            </ui-select>
            <div class=""small text-white-50"">Filter by Level</div>
        </div>
        <div class=""n-filter-item"" data-testid=""filter-c4diagrams-mode"" ng-if=""!fixedSetId || fixedSetId <= 0"">
            <ui-select ng-model=""filters.mode"" theme=""bootstrap"">
                <ui-select-match placeholder=""All Modes"" allow-clear=""true"">
                    <div class=""d-inline mr-2"" ng-if=""$select.selected != null"" ng-bind-html=""getC4FilterIcon($select.selected)""></div>{{$select.selected.Name}}
                </ui-select-match>
                <ui-select-choices repeat=""item in selectDirectorModes.values | filter: $select.search"" refresh-delay=""200"">
                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.Value}}</sup></div>
                    <div><div class=""d-inline mr-2"" ng-bind-html=""getC4FilterIcon(item)""></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></d");
            WriteLiteral(@"iv>
                </ui-select-choices>
            </ui-select>
            <div class=""small text-white-50"">Filter by Mode</div>
        </div>
        <div class=""n-filter-item"" data-testid=""filter-c4diagrams-generated-by"">
            <ui-select ng-model=""filters.generationSource"" theme=""bootstrap"">
                <ui-select-match placeholder=""Generated by anyone"" allow-clear=""true"">
                    <div class=""d-inline mr-2"" ng-if=""$select.selected != null"" ng-bind-html=""getC4FilterIcon($select.selected)""></div>{{$select.selected.Name}}
                </ui-select-match>
                <ui-select-choices repeat=""item.Value as item in generationSourceOptions | filter: $select.search"">
                    <div><div class=""d-inline mr-2"" ng-bind-html=""getC4FilterIcon(item)""></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></div>
                </ui-select-choices>
            </ui-select>
            <div class=""small text-white-50"">Filter by Generated by</div>
");
            WriteLiteral("        </div>\r\n        <div class=\"n-filter-item\" data-testid=\"filter-c4diagrams-tags\">\r\n            ");
#nullable restore
#line 58 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
       Write(await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorArticleTags",
                IsMultiple = true
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
        <div class=""n-filter-item"" data-testid=""filter-c4diagrams-scope"">
            <ui-select multiple ng-model=""filters.scopeEntities"" theme=""bootstrap"" spinner-enabled=""true"" spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                <ui-select-match placeholder=""Filter on Architectural Scope"" allow-clear=""true"">
                    <span class=""d-inline-block mr-1 align-middle"" ng-if=""$item.ComponentTypeIconReference || $item.IconReference"">
                        <component-type-icon type=""$item"" size=""16""></component-type-icon>
                    </span>
                    <span class=""badge badge-light mr-1"">{{$item.typeLabel}}</span>{{$item.name}}
                </ui-select-match>
                <ui-select-choices repeat=""item in selectDirectorScopeEntities.values track by item.entityKey""
                                   refresh=""selectDirectorScopeEntities.load($select)""
                                   refresh-delay=""200""
         ");
            WriteLiteral(@"                          data-when-scrolled=""selectDirectorScopeEntities.loadMore()"">
                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">{{item.typeLabel}}</sup></div>
                    <div>
                        <span class=""d-inline-block mr-2 align-middle"" ng-if=""item.ComponentTypeIconReference || item.IconReference"">
                            <component-type-icon type=""item"" size=""16""></component-type-icon>
                        </span>
                        <span ng-bind-html=""item.name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                    </div>
                </ui-select-choices>
                <ui-select-no-choice>
                    Search for a System, Domain, Service, or Contract architectural scope.
                </ui-select-no-choice>
            </ui-select>
            <div class=""small text-white-50"">Filter on Architectural Scope</div>
        </div>
");
            if (showSetFilter)
            {
                WriteLiteral(@"            <div class=""n-filter-item"" data-testid=""filter-c4diagrams-diagramset"">
                <label class=""sr-only"" for=""filterC4DiagramsSetName"">Filter on Diagram Set</label>
                <input type=""text"" class=""form-control"" id=""filterC4DiagramsSetName"" ng-model=""filters.diagramSetName"" maxlength=""1000""
                       placeholder=""Filter on Diagram Set"" n-reset-field />
                <div class=""small text-white-50"">Filter by Diagram Set</div>
            </div>
");
            }
            WriteLiteral("        ");
#nullable restore
#line 90 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
       Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart()
            {
                NgModel = "filters.customMetaDatas", RepositoryTypes = CustomMetaDataRepositoryTypes.C4Diagrams, OnlySearchable = false
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
    </div>
</div>

");
#nullable restore
#line 95 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
    {
        JSManager = "tableData",
        ShowLoadingNumberOfItemsVariable = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

<div class=""ng-hide"" ng-show=""numberOfItems > 0"">
    <div class=""table-responsive"">
        <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light border border-top-0"" template-pagination=""custom-ng-table/pager.html"">
            <thead>
                <tr>
                    ");
#nullable restore
#line 103 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    IsNameWithChangedCreated = true, Sortable = "Name", Text = "Name", Title = "The display name of the C4 diagram", Class = "text-left sortable text-nowrap align-top"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 107 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Text = "Tags", Title = "Tags"
                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 109 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Text = "Description", Title = "Description", Class = "text-left align-top d-none d-sm-table-cell"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 112 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                     if (showSetColumn)
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 114 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                        {
                            Sortable = "C4DiagramSetId", Text = "Diagram Set", Title = "The diagram set this diagram belongs to", Class = "text-left sortable text-nowrap align-top"
                        })
                        );

#line default
#line hidden
#nullable disable
#nullable restore
#line 118 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
#nullable restore
#line 118 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Text = "Architectural Scope", Title = "The repository architectural scope assigned to this diagram", Class = "text-left text-nowrap align-top"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 121 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Sortable = "Level", Text = "Level", Title = "The C4 abstraction level: System Landscape (L0), Context (L1), Container (L2), Component (L3), Dynamic (L4), or Deployment (L5)", Class = "text-left sortable text-nowrap align-top"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 123 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Sortable = "DiagramMode", Text = "Mode", Title = "Authoring mode: Layered keeps cross-level structure aligned, while Free Draw keeps diagrams independent.", Class = "text-left sortable text-nowrap align-top"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 125 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                {
                    Sortable = "DiagramState", Text = "State", Title = "Current lifecycle state of the diagram: Active (current architecture), Draft (target architecture), or Archived (superseded/historical)", Class = "text-left sortable text-nowrap align-top"
                })
                );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 127 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart()
                {
                    IsHeader = true
                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 130 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                     if (canModifyC4)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <th class=\"text-right\" data-testid=\"c4-diagrams-with-selected\">\r\n");
#nullable restore
#line 132 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                             var c4WithSelectedActions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>()
                            {
                                Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags"),
                            };
                            c4WithSelectedActions.AddRange(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDeleteDiagrams" : null, false, null));

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
#nullable restore
#line 137 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart()
                            {
                                Actions = c4WithSelectedActions
                            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </th>\r\n");
#nullable restore
#line 140 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <th></th>\r\n");
#nullable restore
#line 143 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </tr>\r\n            </thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"diagram in $data track by diagram.C4DiagramId\">\r\n                    <td class=\"table-col-break-all\">\r\n                        <a class=\"align-baseline\" data-testid=\"diagram-name-link\" ng-href=\"{{c4Routes.diagramDetail(diagram.C4DiagramSetId, diagram.C4DiagramId)}}\">{{diagram.Name}}</a>\r\n                        <span ng-repeat=\"badge in getDiagramBadges(diagram.C4DiagramId)\"\r\n                              class=\"badge badge-sm ml-1 badge-alt-title\"\r\n                              ng-class=\"badge.cssClass\"\r\n                              ng-attr-title=\"{{badge.tooltip}}\"\r\n                              data-testid=\"diagram-assistance-badge\">\r\n                            {{badge.label}} <span class=\"badge badge-light badge-sm\">{{badge.count}}</span>\r\n                        </span>\r\n                            <div class=\"extra-buttons-container\"\r\n                                ng-cl");
            WriteLiteral("ass=\"{\'extra-buttons-container-show\': tableParams.isSortBy(\'Created\') || tableParams.isSortBy(\'Changed\')}\">\r\n");
#nullable restore
#line 154 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                                 if (canModifyC4)
                                {
                                    if (!Html.IsAdministrationArea())
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                    <button class=""btn btn-xxxs btn-secondary"" title=""Edit properties"" ng-click=""openEditPropertiesModal(diagram)"" data-testid=""diagram-row-edit-btn"">
                                        <i class=""far fa-pen-to-square""></i>
                                    </button>
");
#nullable restore
#line 158 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                <a class=""btn btn-xxxs btn-secondary"" title=""Open Designer"" ng-href=""{{c4Routes.diagramDesign(diagram.C4DiagramSetId, diagram.C4DiagramId)}}"" data-testid=""diagram-row-designer-btn"">
                                    <i class=""far fa-pen-ruler""></i>
                                </a>
");
#nullable restore
#line 163 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
#nullable restore
#line 164 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                       Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new Gallerel.WebClientCore.Models.Parts.C4CreatedChangedBadgesPart()
                            {
                                CreatedTitle = "getDiagramCreatedTitle(diagram)", CreatedAge = "getDiagramCreatedAge(diagram)", ChangedTitle = "getDiagramChangedTitle(diagram)", ChangedAge = "getDiagramChangedAge(diagram)", ExtraClasses = "align-baseline"
                            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </td>\r\n                    <td>\r\n                        ");
#nullable restore
#line 168 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                   Write(await Html.PartialAsync("Parts/Filters/TagButton", new Gallerel.WebClientCore.Models.Parts.TagsPart()
                        {
                            NgModel = "diagram.Tags"
                        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{diagram.Description}}\" valrito-line-limit=\"2\" valrito-limit=\"160\"></div>\r\n                    </td>\r\n");
#nullable restore
#line 173 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                     if (showSetColumn)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <td class=\"table-col-break-word\" data-testid=\"col-diagram-set\">\r\n                            <a ng-href=\"{{c4Routes.diagramSet(diagram.C4DiagramSetId)}}\" ng-if=\"diagram.C4DiagramSetName\">{{diagram.C4DiagramSetName}}</a>\r\n                        </td>\r\n");
#nullable restore
#line 177 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <td class=""table-col-break-word"" data-testid=""col-diagram-scope"">
                        <div ng-if=""diagram.ScopeEntityId && diagram.ScopeEntityType"">
                            <span class=""badge badge-light mr-1"">{{getDiagramScopeTypeLabel(diagram.ScopeEntityType)}}</span>
                            <span>{{diagram.ScopeEntityName || ('#' + diagram.ScopeEntityId)}}</span>
                        </div>
                        <span class=""text-muted"" ng-if=""!diagram.ScopeEntityId || !diagram.ScopeEntityType"">Not set</span>
                        <div class=""small mt-1"" ng-if=""diagram.SubjectEntityId && diagram.SubjectEntityType"" data-testid=""col-diagram-subject"" title=""The Service or Contract whose inside this Component diagram shows"">
                            <span class=""text-muted mr-1"">Subject</span>
                            <span class=""badge badge-light mr-1"">{{getDiagramScopeTypeLabel(diagram.SubjectEntityType)}}</span>
                            <span>{{diagram.SubjectEntityName || ('#' + diagram.SubjectEntityId)}}</span>
  ");
            WriteLiteral(@"                      </div>
                    </td>
                    <td>
                        <span class=""badge"" ng-class=""getC4LevelBadgeClass(diagram.Level)"">
                            <span ng-bind-html=""getC4LevelIcon(diagram.Level)""></span> {{getC4LevelName(diagram.Level)}}
                        </span>
                    </td>
                    <td>
                        <span class=""badge badge-info"" ng-if=""diagram.DiagramMode === 1"" data-testid=""diagram-mode-badge""
                              title=""Layered mode: structure is shared and projected across C4 layers (drill-down seeds the next level)."">
                            <i class=""far fa-fw fa-layer""></i> Layered
                        </span>
                        <span class=""badge badge-secondary"" ng-if=""diagram.DiagramMode === 0"" data-testid=""diagram-mode-badge""
                              title=""Free Draw mode: adding or removing an element changes this diagram only."">
                            <i class=""far fa-fw fa-draw-square""></i> Free Draw
                        </span>
                    </td>
                ");
            WriteLiteral("    <td>\r\n                        <span class=\"badge\" ng-class=\"getDiagramStateBadgeClass(diagram.DiagramState)\">\r\n                            {{getDiagramStateName(diagram.DiagramState)}}\r\n                        </span>\r\n                    </td>\r\n                    ");
#nullable restore
#line 204 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart()
                    {
                        NgModel = "diagram"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                    <td class=""table-col-md-action text-right align-middle"">
                        <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                            Action
                        </button>
                        <div class=""dropdown-menu dropdown-menu-right"">
                            <a class=""dropdown-item dropdown-item-link"" ng-click=""viewDiagram(diagram)"">
                                <i class=""far fa-fw fa-eye""></i> View
                            </a>
");
#nullable restore
#line 211 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                             if (canModifyC4)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                <a class=""dropdown-item dropdown-item-link"" ng-click=""openDesigner(diagram)"">
                                    <i class=""far fa-fw fa-pen-ruler""></i> Edit Designer
                                </a>
                                <a class=""dropdown-item dropdown-item-link"" ng-click=""openEditPropertiesModal(diagram)"">
                                    <i class=""far fa-fw fa-pen-to-square""></i> Edit Properties
                                </a>
");
#nullable restore
#line 216 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 217 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                             if (canCreateC4)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                <a class=""dropdown-item dropdown-item-link"" ng-click=""cloneDiagramAsDraft(diagram)"">
                                    <i class=""fal fa-fw fa-clone""></i> Clone as Draft
                                </a>
");
#nullable restore
#line 221 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                            <a class=""dropdown-item dropdown-item-link"" ng-click=""openCompareSelector(diagram)"" data-testid=""diagram-compare-action"">
                                <i class=""far fa-fw fa-table-columns""></i> Compare
                            </a>

                            <div class=""dropdown-divider""></div>
                            ");
#nullable restore
#line 227 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("C4Diagram", "diagram.C4DiagramId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            WriteLiteral("                            ");
#nullable restore
#line 229 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart()
                            {
                                ShowMapify = false,
                                MermaidNgClick = "openMermaid(diagram)",
                                MermaidLabel = "Show Diagram in Mermaid"
                            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 236 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                             if (canModifyC4)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div class=\"dropdown-divider\"></div>\r\n");
            WriteLiteral("                                <a class=\"dropdown-item dropdown-item-link\" ng-show=\"diagram.DiagramState !== 3\" data-toggle=\"modal\" data-target=\"#ConfirmModalArchive\" ng-click=\"setSelectedDiagram(diagram)\" title=\"Archive this diagram to mark it as superseded or historical. This action is reversible.\">\r\n                                    <i class=\"far fa-fw fa-box-archive\"></i> Soft Delete (Archive)\r\n                                </a>\r\n");
#nullable restore
#line 246 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                                 Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("diagram")
                                    {
                                        IsDeleted = "diagram.DiagramState === 3", ShowDelete = false, ShowRestore = false, SetSelected = "setSelectedDiagram(diagram)",
                                        HardDeleteModalId = Html.IsAdministrator() ? "ConfirmModalDelete" : null
                                    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 249 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </div>\r\n");
#nullable restore
#line 251 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                         if (canModifyC4)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <span class=\"d-inline-block align-middle\">\r\n                                ");
#nullable restore
#line 253 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart()
                                {
                                    Row = "diagram", RowId = "diagram.C4DiagramId"
                                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </span>\r\n");
#nullable restore
#line 257 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    </td>
                </tr>
            </tbody>
        </table>
    </div>
    ");
#nullable restore
#line 261 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("C4 Diagram")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>\r\n");
#nullable restore
#line 262 "C:\gitroot\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramsTable.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart()
        {
            NgModel = "tableData", DisplayName = "C4 Diagrams", Id = "c4diagrams", NumberOfItems = "numberOfItems"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
        }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
