#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Gallerel.WebClientCore.Extensions;
    #nullable restore
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/DocumentationHealth.cshtml")]
    internal sealed class Views_Repository_DocumentationHealth : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "..\..\Views\Repository\DocumentationHealth.cshtml"
 
    ViewBag.Title = "Documentation Health";
    Layout = "~/Views/Shared/_Layout.cshtml";

    var currentSettings = _scopedSettings.Settings ?? throw new System.InvalidOperationException("The current request has no Settings.");
    var canModifyArticles = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ArticleRepository, currentSettings);
    var editHref = Html.IsAdministrationArea() ? Url.Action("", "Admin") + "/{{item.RouteSegment}}/{{item.ArticleId}}" : Url.Action("", "Repository") + "/{{item.RouteSegment}}/{{item.ArticleId}}/Edit";

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div ng-controller=""documentationHealthController"">
    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i class=""far fa-fw fa-file-medical""></i> Documentation Health
            <div class=""small"">Findings over every Article, Snippet, Template and Document Profile, including soft-deleted ones awaiting a Restore or a Permanently Delete. Findings are recomputed on each load; they never block a save.</div>
        </div>
        <div class=""page-btn-toolbar"" n-compact-toolbar>
            ");
#nullable restore
#line 15 "..\..\Views\Repository\DocumentationHealth.cshtml"
       Write(await Html.PartialAsync("Parts/_FindReplaceButton"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"reloadFindings()\" ng-disabled=\"tableData.apiState === tableData.enumState.Loading\" title=\"Recompute the findings\"><i class=\"fas fa-fw fa-arrows-rotate\"></i><span class=\"n-btn-label\"> Reload</span></button>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n\r\n");
#nullable restore
#line 22 "..\..\Views\Repository\DocumentationHealth.cshtml"
         if (canModifyArticles)
        {
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "..\..\Views\Repository\DocumentationHealth.cshtml"
       Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
            {
                ConfirmModalId = "ConfirmModalUnlink",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Unlink",
                Icon = "<i class=\"far fa-fw fa-link-horizontal-slash\"></i>",
                Text = "Remove <strong>{{unlinkTargets.length}}</strong> orphan link(s)? Their entities no longer exist; the Articles themselves are not changed.",
                YesClick = "unlinkOrphans()"
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "..\..\Views\Repository\DocumentationHealth.cshtml"
       Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
            {
                ConfirmModalId = "ConfirmModalRestore",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Restore",
                Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                Text = "Are you sure you want to Restore {{documentTypeLabel(selectedArticle.DocumentType)}}: <strong>{{selectedArticle.Title}}</strong>?",
                YesClick = "restoreArticle()"
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "..\..\Views\Repository\DocumentationHealth.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 39 "..\..\Views\Repository\DocumentationHealth.cshtml"
         if (Html.IsAdministrator())
        {
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "..\..\Views\Repository\DocumentationHealth.cshtml"
       Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
            {
                ConfirmModalId = "ConfirmModalHardDelete",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to permanently Delete",
                Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
                Text = "Are you sure you want to permanently Delete {{documentTypeLabel(selectedArticle.DocumentType)}}: <strong>{{selectedArticle.Title}}</strong>?<br/>This operation can not be undone. It is refused while live documents still include, are composed from, or use this item; those are listed above the table.",
                YesClick = "hardDeleteArticle()"
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "..\..\Views\Repository\DocumentationHealth.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
#nullable restore
#line 48 "..\..\Views\Repository\DocumentationHealth.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
    {
        JSManager = "apiCalls"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 52 "..\..\Views\Repository\DocumentationHealth.cshtml"
     if (Html.IsAdministrator())
    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        <div class=""alert alert-warning alert-dismissible ng-hide"" ng-show=""hardDeleteBlockers.length > 0"" data-testid=""hard-delete-blockers"">
            <div class=""row"">
                <div class=""col alert-icon-col"">
                    <i class=""far fa-fw fa-link""></i>
                </div>
                <div class=""col"">
                    <strong>Still used by live documents</strong>
                    <p class=""m-0"">Soft delete or edit these first, then try again:</p>
                    <ul class=""mb-0"">
                        <li ng-repeat=""blocker in hardDeleteBlockers track by $index"">
                            <a");
            BeginWriteAttribute("href", " href=\"", 4482, "\"", 4559, 2);
            WriteAttributeValue("", 4489, Url.Action("Article", "Repository", new { id = "" }), 4489, 53, false);
#nullable restore
#line 63 "..\..\Views\Repository\DocumentationHealth.cshtml"
WriteAttributeValue("", 4542, "/{{blocker.Code}}", 4542, 17, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">{{blocker.Title}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a> &mdash; {{blocker.Message}}\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n            <button type=\"button\" class=\"close\" ng-click=\"hardDeleteBlockers = []\">\r\n                <span>&times;</span>\r\n            </button>\r\n        </div>\r\n");
#nullable restore
#line 71 "..\..\Views\Repository\DocumentationHealth.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line 76 "..\..\Views\Repository\DocumentationHealth.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    <ui-select multiple ng-model=\"filters.rules\" theme=\"bootstrap\" on-select=\"reloadTable()\" on-remove=\"reloadTable()\" data-testid=\"documentation-health-rule-filter\">\r\n                        <ui-select-match placeholder=\"All rules\">\r\n                            <span class=\"mr-1\" ng-bind-html=\"IconHelper.getIcon($item.icon)\"></span>{{$item.label}}\r\n                        </ui-select-match>\r\n                        <ui-select-choices repeat=\"item.value as item in rules | filter: { label: $select.search }\">\r\n                            <div><div class=\"d-inline mr-2\"><i class=\"{{item.icon}}\"></i></div><span ng-bind-html=\"item.label | highlightHtmlSafe: $select.search\"></span></div>\r\n                        </ui-select-choices>\r\n                    </ui-select>\r\n                    <div class=\"small text-white-50\">Filter on one or more rules; click a rule in the counts or a row to add or remove it</div>\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n  ");
            WriteLiteral(@"                  <ui-select ng-model=""filters.documentType"" theme=""bootstrap"" on-select=""reloadTable()"" on-remove=""reloadTable()"">
                        <ui-select-match placeholder=""All document types"" allow-clear=""true"">
                            <div class=""d-inline mr-2"" ng-if=""$select.selected != null""><span ng-bind-html=""IconHelper.getIcon($select.selected.icon)""></span></div>{{$select.selected.label}}
                        </ui-select-match>
                        <ui-select-choices repeat=""item.value as item in documentTypes | filter: { label: $select.search }"">
                            <div><div class=""d-inline mr-2""><i class=""{{item.icon}}""></i></div><span ng-bind-html=""item.label | highlightHtmlSafe: $select.search""></span></div>
                        </ui-select-choices>
                    </ui-select>
                    <div class=""small text-white-50"">Filter on document type</div>
                </div>
            </div>
        </div>
    </div>

    ");
#nullable restore
#line 101 "..\..\Views\Repository\DocumentationHealth.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
    {
        JSManager = "tableData",
        ShowLoadingNumberOfItemsVariable = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"mb-2 small\">\r\n            <span class=\"badge mr-1\" ng-class=\"isRuleSelected(count.rule) ? \'badge-dark\' : \'badge-secondary\'\" ng-repeat=\"count in ruleCounts track by count.rule\" ng-click=\"toggleRule(count.rule)\" role=\"button\" title=\"{{isRuleSelected(count.rule) ? \'Remove this rule from the filter\' : \'Add this rule to the filter\'}}\"><i class=\"{{count.icon}}\"></i> {{count.label}}: {{count.count}}</span>\r\n        </div>\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n                    <tr>\r\n                        ");
#nullable restore
#line 111 "..\..\Views\Repository\DocumentationHealth.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { Sortable = "Rule", Text = "Rule", Title = "Rule", Class = "text-left sortable align-top text-nowrap" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line 112 "..\..\Views\Repository\DocumentationHealth.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { Sortable = "DocumentType", Text = "Type", Title = "Document type", Class = "text-left sortable align-top text-nowrap" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line 113 "..\..\Views\Repository\DocumentationHealth.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { IsNameWithChangedCreated = true, Sortable = "Title", Text = "Title", Title = "Title" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line 114 "..\..\Views\Repository\DocumentationHealth.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { Sortable = "Detail", Text = "Finding", Title = "Finding" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        <th class=\"text-right\">\r\n");
#nullable restore
#line 116 "..\..\Views\Repository\DocumentationHealth.cshtml"
                             if (canModifyArticles)
                            {
                                
#line default
#line hidden
#nullable disable
#nullable restore
#line 118 "..\..\Views\Repository\DocumentationHealth.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart
                                {
                                    Actions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>
                                    {
                                        new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction
                                        {
                                            Group = Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedGroup.Destructive,
                                            Label = "Unlink orphan links ({{multiCheck.numChecked}})",
                                            IconClass = "far fa-fw fa-link-horizontal-slash",
                                            NgClick = "confirmUnlink(multiCheck.selected())",
                                            CssClass = "text-danger"
                                        }
                                    }
                                }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 137 "..\..\Views\Repository\DocumentationHealth.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"item in $data\" ng-class=\"{\'deleted\': isSoftDeleted(item)}\">\r\n                        <td class=\"text-nowrap\">\r\n                            <span class=\"badge badge-warning\" ng-click=\"toggleRule(item.RuleValue)\" role=\"button\" title=\"{{isRuleSelected(item.RuleValue) ? \'Remove this rule from the filter\' : \'Add this rule to the filter\'}}\"><i class=\"{{ruleIcon(item.Rule)}}\"></i> {{ruleLabel(item.Rule)}}</span>\r\n                        </td>\r\n                        <td class=\"text-nowrap\">\r\n                            <span class=\"badge badge-secondary\"><i class=\"{{documentTypeIcon(item.DocumentType)}}\"></i> {{documentTypeLabel(item.DocumentType)}}</span>\r\n                        </td>\r\n                        <td class=\"table-col-break-all\">\r\n                            ");
#nullable restore
#line 150 "..\..\Views\Repository\DocumentationHealth.cshtml"
                       Write(Html.NameViewEditUrl(Url,
                                currentSettings,
                                Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ArticleRepository,
                                "item",
                                "{{item.ArticleId}}",
                                "{{item.Title}}",
                                searchableText: "{{item.RouteSegment}}"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            <div class=\"small text-muted\">{{item.Slug}}</div>\r\n                        </td>\r\n                        <td class=\"word-wrap\">{{item.Detail}}</td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 12326, "\"", 12403, 2);
            WriteAttributeValue("", 12333, Url.Action("", "Repository"), 12333, 29, false);
#nullable restore
#line 161 "..\..\Views\Repository\DocumentationHealth.cshtml"
WriteAttributeValue("", 12362, "/{{item.RouteSegment}}/{{item.ArticleId}}", 12362, 41, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n");
#nullable restore
#line 164 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                 if (canModifyArticles)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a class=\"dropdown-item\" ng-hide=\"isSoftDeleted(item)\"");
            BeginWriteAttribute("href", " href=\"", 12702, "\"", 12718, 1);
#nullable restore
#line 166 "..\..\Views\Repository\DocumentationHealth.cshtml"
WriteAttributeValue("", 12709, editHref, 12709, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                    </a>\r\n                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"isSoftDeleted(item)\"\r\n                                       data-toggle=\"modal\" data-target=\"#ConfirmModalRestore\" ng-click=\"setSelectedArticle(item)\">\r\n                                        <i class=\"fas fa-fw fa-trash-can-arrow-up\"></i> Restore\r\n                                    </a>\r\n");
#nullable restore
#line 171 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 172 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                 if (Html.IsAdministrator())
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link text-danger\" ng-show=\"isSoftDeleted(item)\"\r\n                                       data-toggle=\"modal\" data-target=\"#ConfirmModalHardDelete\" ng-click=\"setSelectedArticle(item)\">\r\n                                        <i class=\"far fa-fw fa-trash-xmark\"></i> Permanently Delete\r\n                                    </a>\r\n");
#nullable restore
#line 176 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 177 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                 if (canModifyArticles)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link text-danger\" ng-show=\"isOrphanLink(item)\" ng-click=\"confirmUnlink([item])\">\r\n                                        <i class=\"far fa-fw fa-link-horizontal-slash\"></i> Unlink\r\n                                    </a>\r\n");
#nullable restore
#line 181 "..\..\Views\Repository\DocumentationHealth.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </div>\r\n");
#nullable restore
#line 183 "..\..\Views\Repository\DocumentationHealth.cshtml"
                             if (canModifyArticles)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span class=\"d-inline-block align-middle\" ng-if=\"isOrphanLink(item)\">\r\n                                    ");
#nullable restore
#line 186 "..\..\Views\Repository\DocumentationHealth.cshtml"
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart { Row = "item", RowId = "item.LinkId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line 188 "..\..\Views\Repository\DocumentationHealth.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line 194 "..\..\Views\Repository\DocumentationHealth.cshtml"
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Finding")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    ");
#nullable restore
#line 196 "..\..\Views\Repository\DocumentationHealth.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart
    {
        NgModel = "tableData",
        DisplayName = "Findings",
        NumberOfItems = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    <div class=""card mt-4 ng-hide"" id=""changeImpactCard"" ng-show=""findingsLoaded"">
        <div class=""card-header"">
            <h5 class=""my-0""><i class=""far fa-fw fa-diagram-project""></i> Change impact</h5>
            <div class=""small text-muted"">Every document that depends on a Snippet, Template or Document Profile, directly or through other documents. Lineage (Template, Clone) is advisory: those are snapshots that only become possibly outdated.</div>
        </div>
        <div class=""card-body"">
            <div class=""form-row align-items-end"">
                <div class=""form-group col-12 col-md-6 mb-2"">
                    <label for=""ImpactDocument"" class=""mb-0 small"">Snippet, Template or Document Profile</label>
                    <ui-select id=""ImpactDocument"" ng-model=""impact.document"" theme=""bootstrap"" on-select=""loadImpact()"">
                        <ui-select-match placeholder=""Type to search by title"" allow-clear=""true"">
                            <div class=""d-inline mr-2");
            WriteLiteral(@"""><span ng-bind-html=""IconHelper.getIcon(documentTypeIcon($select.selected.DocumentType))""></span></div>{{$select.selected.Title}}
                            <span class=""small text-muted ml-1"">{{$select.selected.Slug}}</span>
                        </ui-select-match>
                        <ui-select-choices repeat=""item in selectDirectorImpactDocuments.values track by item.ArticleId"" refresh=""selectDirectorImpactDocuments.load($select)"" refresh-delay=""200"" data-when-scrolled=""selectDirectorImpactDocuments.loadMore()"">
                            <div class=""float-right align-top""><sup class=""badge badge-light badge-sm align-top mt-1""><i class=""{{documentTypeIcon(item.DocumentType)}}""></i> {{documentTypeLabel(item.DocumentType)}}</sup></div>
                            <div>
                                <div class=""d-inline mr-2""><i class=""{{documentTypeIcon(item.DocumentType)}}""></i></div><span ng-bind-html=""item.Title | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                  ");
            WriteLiteral(@"              <div class=""small text-muted"">{{item.Slug}}</div>
                            </div>
                        </ui-select-choices>
                        <ui-select-no-choice class=""d-none"">
                            Could not find any documents <span ng-show=""$select.search!=''"">like</span> <span class=""ui-select-highlight"">{{$select.search}}</span>
                        </ui-select-no-choice>
                    </ui-select>
                </div>
                <div class=""form-group col-6 col-md-2 mb-2"">
                    <label for=""ImpactDepth"" class=""mb-0 small"">Depth (1–10)</label>
                    <input type=""number"" id=""ImpactDepth"" class=""form-control form-control-sm"" ng-model=""impact.depth"" min=""1"" max=""10"" />
                </div>
                <div class=""form-group col-6 col-md-2 mb-2"">
                    <button type=""button"" class=""btn btn-secondary btn-sm"" ng-click=""loadImpact()"" ng-disabled=""impact.loading || !impact.document"" title=""");
            WriteLiteral(@"Re-run with the chosen depth""><i class=""far fa-fw fa-magnifying-glass""></i> Show impact</button>
                </div>
            </div>
            <div class=""alert alert-warning py-2 small ng-hide"" ng-show=""impact.error"">{{impact.error}}</div>
            <div class=""ng-hide"" ng-show=""impact.root"">
                <div class=""small mb-2"">
                    <strong>{{impact.root.Title}}</strong> <span class=""text-muted"">({{impact.root.Slug}})</span>:
                    <span ng-show=""impact.entries.length === 0"">nothing depends on it.</span>
                    <span ng-show=""impact.entries.length > 0"">{{impact.entries.length}} dependent document(s), {{impact.advisoryCount}} advisory.</span>
                </div>
                <div class=""table-responsive"" ng-show=""impact.entries.length > 0"">
                    <table class=""table table-sm table-hover border"">
                        <thead class=""thead-light"">
                            <tr>
                                <th style");
            WriteLiteral(@"=""width:60px;"">Depth</th>
                                <th>Document</th>
                                <th>Relation</th>
                                <th>Path</th>
                            </tr>
                        </thead>
                        <tbody>
                            <tr ng-repeat=""entry in impact.entries track by entry.ArticleId"">
                                <td>{{entry.Depth}}</td>
                                <td>
                                    <span class=""badge badge-secondary mr-1""><i class=""{{documentTypeIcon(entry.DocumentType)}}""></i> {{documentTypeLabel(entry.DocumentType)}}</span>
                                    <a ng-href=""{{documentHref(entry)}}"">{{entry.Title}}</a>
                                </td>
                                <td>
                                    {{relationLabel(entry.Kind)}}
                                    <span class=""badge badge-warning ml-1"" ng-if=""entry.Advisory"" title=""A snapshot: it does not chan");
            WriteLiteral(@"ge with the source, it only becomes possibly outdated."">advisory</span>
                                </td>
                                <td class=""small text-muted"">{{entry.Path.join(' → ')}}</td>
                            </tr>
                        </tbody>
                    </table>
                </div>
            </div>
        </div>
    </div>
</div>

");
#nullable restore
#line 269 "..\..\Views\Repository\DocumentationHealth.cshtml"
Write(await Html.PartialAsync("Modals/Repository/_FindReplaceModal"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
