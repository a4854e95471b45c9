#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System.Collections.Generic;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Html;
    using global::System.Net;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Filters;
    using global::Microsoft.AspNetCore.Mvc.Abstractions;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.Routing;
    using global::Microsoft.AspNetCore.Mvc.ViewComponents;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/Tables/ResourcesTable.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_Tables_ResourcesTable : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.Tables.ResourceTablePart>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");

WriteLiteral("<div class=\"ng-hide\"");

            BeginWriteAttribute("ng-show", " ng-show=\"", 91, "\"", 125, 3);
            WriteAttributeValue("", 101, 
#nullable restore
#line 3 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                            Model.NumberOfItems

#line default
#line hidden
#nullable disable
            , 101, 20, false);
            WriteAttributeValue(" ", 121, ">", 122, 2, true);
            WriteAttributeValue(" ", 123, "0", 124, 2, true);
            EndWriteAttribute();
WriteLiteral(">\r\n    <div class=\"table-responsive\">\r\n        <table");

            BeginWriteAttribute("ng-table", " ng-table=\"", 179, "\"", 204, 1);
            WriteAttributeValue("", 190, 
#nullable restore
#line 6 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                     Model.NgTable

#line default
#line hidden
#nullable disable
            , 190, 14, false);
            EndWriteAttribute();
WriteLiteral(" class=\"table table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status\"");

            BeginWriteAttribute("template-pagination", "\r\n               template-pagination=\"", 303, "\"", 409, 3);
            WriteAttributeValue("", 341, "custom-ng-table/pager", 341, 21, true);
            WriteAttributeValue("", 362, 
#nullable restore
#line 8 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                Html.Raw(Model.IsInCard ? "-card" : "")

#line default
#line hidden
#nullable disable
            , 362, 42, false);
            WriteAttributeValue("", 404, ".html", 404, 5, true);
            EndWriteAttribute();
WriteLiteral(">\r\n            <thead>\r\n                <tr>\r\n                    ");
#nullable restore
#line 11 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    Sortable = "IsDeleted",
                    Text = "",
                    Title = "Is Deleted",
                    NgIf = "filters.includeDeleted",
                    NgTable = Model.NgTable
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    ");
#nullable restore
#line 18 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    Sortable = "StatusCode",
                    Text = "",
                    Title = "",
                    NgTable = Model.NgTable
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    ");
#nullable restore
#line 24 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    Sortable = "AutoHealingState",
                    Text = "",
                    Title = "Auto-healing",
                    NgIf = "numberOfAutoHealings>0",
                    NgTable = Model.NgTable
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    ");
#nullable restore
#line 31 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    IsNameWithChangedCreated = true,
                    NgTable = Model.NgTable
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n");
#nullable restore
#line 36 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                    
                        if (Model.ShowTags)
                        {
                            

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                        {
                            Text = "Tags",
                            Title = "Tags"
                        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                                              
                        }
                    

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                    ");
#nullable restore
#line 43 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    Sortable = "Description",
                    Text = "Description",
                    Title = "Description",
                    Class = "d-none sortable d-lg-table-cell text-nowrap",
                    NgTable = Model.NgTable
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n                    <th title=\"Monitoring Agent / Category / Application\">\r\n                        Monitoring Agent / Category / Application\r\n");
WriteLiteral("                        <div class=\"d-flex flex flex-row flex-wrap n-flex-gap-2\">\r\n                            <n-sort n-sort-by=\"MonitorAgentId\" class=\"text-nowrap small badge badge-secondary\"");

            BeginWriteAttribute("ng-model", " ng-model=\"", 3315, "\"", 3342, 1);
            WriteAttributeValue("", 3326, 
#nullable restore
#line 51 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                         Model.NgTable

#line default
#line hidden
#nullable disable
            , 3326, 16, false);
            EndWriteAttribute();
WriteLiteral(" title=\"Monitoring Agent\"><i class=\"far fa-monitor-waveform\"></i> Monitoring Agent</n-sort>\r\n                            <n-sort n-sort-by=\"CategoryId\" class=\"text-nowrap small badge badge-secondary\"");

            BeginWriteAttribute("ng-model", " ng-model=\"", 3542, "\"", 3569, 1);
            WriteAttributeValue("", 3553, 
#nullable restore
#line 52 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                    Model.NgTable

#line default
#line hidden
#nullable disable
            , 3553, 16, false);
            EndWriteAttribute();
WriteLiteral(" title=\"Category\"><i class=\"far fa-folder\"></i> Category</n-sort>\r\n                            <n-sort n-sort-by=\"ApplicationId\" class=\"text-nowrap small badge badge-secondary\"");

            BeginWriteAttribute("ng-model", " ng-model=\"", 3746, "\"", 3773, 1);
            WriteAttributeValue("", 3757, 
#nullable restore
#line 53 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                         Model.NgTable

#line default
#line hidden
#nullable disable
            , 3757, 16, false);
            EndWriteAttribute();
WriteLiteral(" title=\"Application\"><i class=\"far fa-box-open\"></i> Application</n-sort>\r\n                        </div>\r\n                    </th>\r\n\r\n                    ");
#nullable restore
#line 57 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                {
                    Sortable = "LogText",
                    Text = "Log Text",
                    NgTable = Model.NgTable,
                    Class = "d-none sortable d-lg-table-cell text-nowrap"
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n                    ");
#nullable restore
#line 64 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart
                {
                    IsHeader = true
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n                    <!-- action -->\r\n                    <th class=\"text-right\">\r\n");
#nullable restore
#line 71 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                         if (Model.ShowWithSelected)
                        {
                            var actions = new List<WithSelectedAction>
                            {
                                WithSelectedAction.BatchManageTags("batch.tags")
                            };

                            actions.AddRange(WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null));

                            

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart {Actions = actions}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                                                                              
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    </th>\r\n                </tr>\r\n            </thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"resource in $data track by resource.ResourceId\" ng-class=\"{\'bg-success\': statusCodeHelper.getVirtualStatusCode(resource)==0, \'bg-warning\': statusCodeHelper.getVirtualStatusCode(resource)==1, \'bg-danger\': statusCodeHelper.getVirtualStatusCode(resource)==2, \'bg-light\': statusCodeHelper.getVirtualStatusCode(resource)==3, \'bg-dark\': statusCodeHelper.getVirtualStatusCode(resource)==4}\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"resource.IsDeleted\" title=\"This Resource is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!resource.IsDeleted\" title=\"This Resource is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-status-code\">");
WriteLiteral(@"
                        <div ng-bind-html=""statusCodeHelper.getStatusIcon(resource)""></div>
                    </td>
                    <td class=""table-col-status-code"" ng-if=""numberOfAutoHealings > 0"">
                        <div ng-bind-html=""statusCodeHelper.getAutoHealingIcon(resource)""></div>
                    </td>
                    <td class=""table-col-break-all"">
                        <a");

            BeginWriteAttribute("href", " href=\"", 6957, "\"", 7020, 2);
            WriteAttributeValue("", 6964, 
#nullable restore
#line 95 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                       Url.Action("Resource", "Admin")

#line default
#line hidden
#nullable disable
            , 6964, 32, false);
            WriteAttributeValue("", 6996, "/{{resource.ResourceId}}", 6996, 24, true);
            EndWriteAttribute();
WriteLiteral(" class=\"table-monitor-status-link\">{{resource.Name}}</a>\r\n                        <div class=\"flex flex-row extra-buttons-container\"");

            BeginWriteAttribute("ng-class", " \r\n                            ng-class=\"", 7153, "\"", 7303, 6);
            WriteAttributeValue("", 7194, "{\'extra-buttons-container-show\':", 7194, 32, true);
            WriteAttributeValue("", 7226, 
#nullable restore
#line 97 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                     Model.NgTable

#line default
#line hidden
#nullable disable
            , 7226, 16, false);
            WriteAttributeValue("", 7242, ".isSortBy(\'Created\')", 7242, 20, true);
            WriteAttributeValue(" ", 7262, "||", 7263, 3, true);
            WriteAttributeValue(" ", 7265, 
#nullable restore
#line 97 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                                            Model.NgTable

#line default
#line hidden
#nullable disable
            , 7266, 16, false);
            WriteAttributeValue("", 7282, ".isSortBy(\'Changed\')}", 7282, 21, true);
            EndWriteAttribute();
WriteLiteral(@">
                            <span class=""badge badge-secondary"" title=""Created: {{nCommon.fromOffsetToLocalFormatted(resource.Created)}}""><i class=""far fa-calendar-plus""></i> {{nCommon.formatDurationHumanized(resource.Created)}}</span>
                            <span class=""badge badge-secondary"" title=""Changed: {{nCommon.fromOffsetToLocalFormatted(resource.Changed)}}""><i class=""far fa-calendar-pen""></i> {{nCommon.formatDurationHumanized(resource.Changed)}}</span>
                            <span class=""badge badge-secondary ng-hide""
                                  ng-show=""resource.MonitorViewsCount!==null""
                                  title=""Resource is included in {{resource.MonitorViewsCount}} Monitor Views"">
                                <i class=""far fa-display""></i> {{resource.MonitorViewsCount}}
                            </span>
                            <span title=""Resource is not included in any Monitor View"" class=""badge badge-warning ng-hide"" ng-show=""resource.MonitorViewsCount===null"">
                                <i class=""far fa-display-slash""></i>
 ");
WriteLiteral("                           </span>\r\n                        </div>\r\n                    </td>\r\n");
#nullable restore
#line 115 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                     if (Model.ShowTags)
                    {
                        

#line default
#line hidden
#nullable disable
WriteLiteral("                        <td>\r\n                            ");
#nullable restore
#line 117 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                       Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart {NgModel = "resource.Tags", JSManager = "selectDirectorTags"}));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </td>\r\n");
#nullable restore
#line 119 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                    }
                    

#line default
#line hidden
#nullable disable
WriteLiteral(@"                    <td class=""d-none d-lg-table-cell"">
                        <div valrito-read-more valrito-text=""{{resource.Description}}""></div>
                    </td>
                    <td>
                        <div>
                            <i class=""far fa-monitor-waveform""></i>
                            <a title=""{{resource.MonitorAgent.Description}}""");

            BeginWriteAttribute("href", "\r\n                               href=\"", 9457, "\"", 9598, 2);
            WriteAttributeValue("", 9496, 
#nullable restore
#line 129 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                          Url.Action("MonitorAgent", "Admin", new {Id = (int?) null })

#line default
#line hidden
#nullable disable
            , 9496, 61, false);
            WriteAttributeValue("", 9557, "/{{resource.MonitorAgent.MonitorAgentId}}", 9557, 41, true);
            EndWriteAttribute();
WriteLiteral("\r\n                               class=\"table-monitor-status-link\">{{resource.MonitorAgent.Name}}</a>\r\n                        </div>\r\n                        <div>\r\n                            <i class=\"far fa-folder\"></i>\r\n                            <a title=\"{{resource.Category.Description}}\"");

            BeginWriteAttribute("href", "\r\n                               href=\"", 9896, "\"", 10025, 2);
            WriteAttributeValue("", 9935, 
#nullable restore
#line 134 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                          Url.Action("Category", "Admin", new {Id = (int?) null })

#line default
#line hidden
#nullable disable
            , 9935, 57, false);
            WriteAttributeValue("", 9992, "/{{resource.Category.CategoryId}}", 9992, 33, true);
            EndWriteAttribute();
WriteLiteral("\r\n                               class=\"table-monitor-status-link\">{{resource.Category.Name}}</a>\r\n                        </div>\r\n                        <div>\r\n                            <i class=\"far fa-box-open\"></i>\r\n                            <a title=\"{{resource.Application.Description}}\"");

            BeginWriteAttribute("href", "\r\n                               href=\"", 10324, "\"", 10462, 2);
            WriteAttributeValue("", 10363, 
#nullable restore
#line 139 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                          Url.Action("Application", "Admin", new {Id = (int?) null})

#line default
#line hidden
#nullable disable
            , 10363, 60, false);
            WriteAttributeValue("", 10423, "/{{resource.Application.ApplicationId}}", 10423, 39, true);
            EndWriteAttribute();
WriteLiteral("\r\n                               class=\"table-monitor-status-link\">{{resource.Application.Name}}</a>\r\n                        </div>\r\n                    </td>\r\n                    <td class=\"d-none d-lg-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{resource.LogText}}\"></div>\r\n                    </td>\r\n\r\n                    ");
#nullable restore
#line 145 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart
                {
                    NgModel = "resource"
                }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n\r\n");
#nullable restore
#line 150 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                     if (string.IsNullOrEmpty(Model.ActionButton))
                    {
                        var hasPrivilegedArticles = Model.ShowArticles && Html.IsPermitted(ArticleConstants.ARTICLE_PRIVILEGES, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
WriteLiteral("                        <td");

            BeginWriteAttribute("class", " class=\"", 11377, "\"", 11481, 3);
            WriteAttributeValue("", 11385, 
#nullable restore
#line 153 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                        hasPrivilegedArticles ? "table-col-md-action text-nowrap" : "table-col-action"

#line default
#line hidden
#nullable disable
            , 11385, 72, false);
            WriteAttributeValue(" ", 11457, "text-right", 11458, 11, true);
            WriteAttributeValue(" ", 11468, "align-middle", 11469, 13, true);
            EndWriteAttribute();
WriteLiteral(">\r\n");
#nullable restore
#line 155 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                             if (hasPrivilegedArticles)
                            {
                                

#line default
#line hidden
#nullable disable
#nullable restore
#line 157 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                           Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("resource.ResourceId", "resource.ArticleCount")));

#line default
#line hidden
#nullable disable
#nullable restore
#line 157 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                                                                                                         
                            }

#line default
#line hidden
#nullable disable
WriteLiteral(@"                            <button class=""btn btn-primary btn-xs my-1 my-md-0"" ng-click=""expandResource($event, resource.ResourceId)"">
                                <i class=""far fa-square-caret-down""></i>
                                <i class=""far fa-square-caret-up ng-hide""></i>
                            </button>

");
WriteLiteral("                            <div class=\"btn-group\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                Action\r\n                            </button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");

            BeginWriteAttribute("href", " href=\"", 12669, "\"", 12732, 2);
            WriteAttributeValue("", 12676, 
#nullable restore
#line 166 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                     Url.Action("Resource", "Admin")

#line default
#line hidden
#nullable disable
            , 12676, 32, false);
            WriteAttributeValue("", 12708, "/{{resource.ResourceId}}", 12708, 24, true);
            EndWriteAttribute();
WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <div class=\"dropdown-item dropdown-item-link dropdown-toggle-submenu\"\r\n                                    aria-expanded=\"false\"\r\n                                    ng-click=\"toggleMonitorViewsList($event, resource)\">\r\n                                    <i class=\"far fa-fw fa-display\"></i> Monitor Views\r\n                                    <span ng-hide=\"monitorViewsListLoading == 1\"><i class=\"fas fa-xs fa-chevron-right\"></i></span>\r\n                                    <span ng-show=\"monitorViewsListLoading == 1\"><i class=\"fas fa-xs fa-chevron-down\"></i></span>\r\n                                </div>\r\n                                <div class=\"dropdown-menu dropdown-submenu\">\r\n                                    <div class=\"dropdown-item\" ng-show=\"monitorViewsListLoading<2\">\r\n                                        <i class=\"far fa-fw fa-spin fa-code-commit\"></i> Loading...\r\n                                    </div>\r\n   ");
WriteLiteral("                                 <div class=\"dropdown-item\"\r\n                                         ng-show=\"monitorViewsListLoading == 3\">\r\n                                        <i class=\"far fa-fw fa-triangle-exclamation\"></i> No Monitor Views found.\r\n                                    </div>\r\n                                    <div class=\"position-relative\" style=\"max-height:600px; overflow-y: auto;\">\r\n                                        <a class=\"dropdown-item\"\r\n                                           ng-show=\"monitorViewsListLoading == 2\"\r\n                                           ng-repeat=\"monitorView in monitorViewsList\"");

            BeginWriteAttribute("href", "\r\n                                           href=\"", 14407, "\"", 14523, 2);
            WriteAttributeValue("", 14458, 
#nullable restore
#line 191 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                Url.Action("MonitorView", "Admin")

#line default
#line hidden
#nullable disable
            , 14458, 35, false);
            WriteAttributeValue("", 14493, "/{{monitorView.MonitorViewId}}", 14493, 30, true);
            EndWriteAttribute();
WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-display\"></i> {{monitorView.Name}}\r\n                                        </a>\r\n                                    </div>\r\n                                </div>\r\n                                <a class=\"dropdown-item dropdown-item-link\" ng-show=\"resource.IsDeleted==false\"");

            BeginWriteAttribute("href", " href=\"", 14871, "\"", 14949, 2);
            WriteAttributeValue("", 14878, 
#nullable restore
#line 198 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                                                           Url.Action("Resource", "Admin")

#line default
#line hidden
#nullable disable
            , 14878, 32, false);
            WriteAttributeValue("", 14910, "?id={{resource.ResourceId}}&tab=history", 14910, 39, true);
            EndWriteAttribute();
WriteLiteral("><i class=\"fas fa-fw fa-clock-rotate-left\"></i> View History</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line 200 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Resource", "resource.ResourceId")));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n");
WriteLiteral("                                ");
#nullable restore
#line 203 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("resource")
                          {
                              DeleteModalId = "ConfirmModalDeleteResource",
                              RestoreModalId = "ConfirmModalRestoreResource",
                              HardDeleteNgClick = Model.ShowWithSelected && Html.IsAdministrator() ? "hardDelete.confirm([resource])" : null
                          }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            </div>\r\n                            </div>\r\n");
#nullable restore
#line 209 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                     if (Model.ShowWithSelected)
                    {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line 211 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart {Row = "resource", RowId = "resource.ResourceId"}));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line 213 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                    }

#line default
#line hidden
#nullable disable
WriteLiteral("                        </td>\r\n");
#nullable restore
#line 215 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                    }
                    else
                    {
                        

#line default
#line hidden
#nullable disable
#nullable restore
#line 217 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                   Write(Html.Raw(Model.ActionButton));

#line default
#line hidden
#nullable disable
#nullable restore
#line 217 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
                                                    
                    }

#line default
#line hidden
#nullable disable
WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    <div ");
#nullable restore
#line 222 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
     Write(Html.Raw(Model.IsInCard ? "class='ml-3'" : ""));

#line default
#line hidden
#nullable disable
WriteLiteral(">\r\n        ");
#nullable restore
#line 223 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", Model));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line 227 "/Views/Shared/Parts/Tables/ResourcesTable.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart
{
    NgModel = Model.NgTableData,
    DisplayName = "Resources", 
    Id = "resources",
    NumberOfItems = Model.NumberOfItems
}));

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.Tables.ResourceTablePart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
