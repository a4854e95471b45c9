#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Gallerel.WebClientCore;
    #nullable restore
    #line (1,2)-(2,143) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Microsoft.AspNetCore.Mvc.Routing
    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (3,2)-(3,85) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Gallerel.WebClientCore.Extensions

    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (4,2)-(4,50) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Gallerel.WebClientCore.Models

    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (5,2)-(5,47) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (6,2)-(6,53) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (7,2)-(7,46) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels

    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (8,2)-(8,53) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line (9,2)-(9,51) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts

    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (10,2)-(10,52) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables

    #line default
    #line hidden
    ;
    #nullable disable
    #nullable restore
    #line (11,2)-(11,44) "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml"
    #line default
    #line hidden
    #nullable disable
    using Gallerel.WebClientCore.Models.Parts.Filters;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/MonitorAgents/MonitorAgentsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_MonitorAgents_MonitorAgentsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
        #pragma warning restore 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div ng-controller=\"monitorAgentsController\">\r\n\r\n");
            WriteLiteral("    ");
            Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Monitoring Agent") 
            {
                ItemHref = Url.Action("MonitorAgent", "Admin") + @"/{{item.id}}",
                ShowTags = true,
                SelectDirector = "selectDirectorTags",
                DeleteNote = "They are no longer monitored and their Resources are deleted. They can be restored.",
                DeleteNoteSingular = "It is no longer monitored and its Resources are deleted. It can be restored."
            }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() 
            {
                ConfirmModalId = "ConfirmModalDelete",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Delete",
                Text = "Are you sure you want to delete the <strong>{{selectedMonitorAgent.Name}}</strong> Monitoring Agent?<br /> <span class=\"small\">The Monitoring Agent is no longer monitored and all resources are deleted.</span>",
                YesClick = "deleteMonitorAgent()"
            }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() 
            {
                ConfirmModalId = "ConfirmModalRestore",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Restore",
                Text = "Are you sure you want to restore the <strong>{{selectedMonitorAgent.Name}}</strong> Monitoring Agent?",
                YesClick = "restoreMonitorAgent()"
            }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
            {
                JSManager = "apiCalls"
            }));
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart()
            {
                NgModel = "filters"
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorTags",
                IsMultiple = true
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart()
            {
                NgModel = "filters",
                DisplayName = "Monitoring Agents"
            }));
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
            {
                JSManager = "tableData",
                ShowLoadingNumberOfItemsVariable = "numberOfItems"
            }));
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "IsDeleted", Text = string.Empty, Title = "Is Deleted", NgIf = "filters.includeDeleted"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "IsAlive", Text = "", Title = "Sort by Status"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                IsNameWithChangedCreated = true
            }));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Text = "Tags", Title = "Tags"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "AgentType", Text = "Agent Type", Title = "Agent Type"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "Server", Text = "Server", Title = "Server"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "Environment", Text = "Environment", Title = "Environment",  Class = "text-left sortable d-none d-lg-table-cell align-top" 
            }));
            WriteLiteral("\r\n");
            WriteLiteral("\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Text = "Version", Title = "Version", Class = "text-left align-top" 
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-lg-table-cell align-top" 
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "LogText", Text = "Log Text", Title = "Log Text", Class = "text-left sortable d-none d-lg-table-cell align-top"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "PollingInterval", Text = "Polling Interval", Title = "Polling Interval"
            }));
            WriteLiteral("\r\n\r\n                        <th class=\"text-right\">\r\n                            ");
            Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart()
            {
                Actions = new List<WithSelectedAction>() 
                {
                    WithSelectedAction.BatchManageTags("batch.tags")
                }.Concat(WithSelectedAction.BatchDeleteRestore("batch"))
                .ToList()
            }));
            WriteLiteral("\r\n                        </th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n");
            WriteLiteral("                <tbody>\r\n" +
                "                    <tr ng-repeat=\"monitorAgent in $data track by monitorAgent.MonitorAgentId\">\r\n" +
                "                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n" +
                "                            <span class=\"badge badge-danger\" ng-show=\"monitorAgent.IsDeleted\" title=\"This Monitoring Agent is deleted\">\r\n" +
                "                                <i class=\"fal fa-fw fa-trash-can\"></i> Deleted\r\n" +
                "                            </span>\r\n" +
                "                            <span class=\"badge badge-success\" ng-show=\"!monitorAgent.IsDeleted\" title=\"This Monitoring Agent is operational\">\r\n" +
                "                                <i class=\"far fa-fw fa-check\"></i> Available\r\n" +
                "                            </span>\r\n" +
                "                        </td>\r\n" +
                "                        <td class=\"pl-2 pr-1 table-col-connection\">\r\n" +
                "                            <span class=\"fa-layers fa-fw\" style=\"font-size:1.25rem\" ng-show=\"isAliveByMonitorAgentId[monitorAgent.MonitorAgentId]===true\" title=\"Online\">\r\n" +
                "                                <i class=\"fas fa-plug\" data-fa-transform=\"shrink-1 left-4\"></i>\r\n" +
                "                                <i class=\"fas fa-circle text-white\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                                <i class=\"fas fa-circle-check text-success\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                            </span>\r\n" +
                "                            <span class=\"fa-layers fa-fw\" style=\"font-size:1.25rem\" ng-show=\"isAliveByMonitorAgentId[monitorAgent.MonitorAgentId]===false\" title=\"Offline, the Monitoring Agent is not available right now\">\r\n" +
                "                                <i class=\"fas fa-plug\" data-fa-transform=\"shrink-1 left-4\"></i>\r\n" +
                "                                <i class=\"fas fa-circle text-white\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                                <i class=\"fas fa-circle-xmark text-danger\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                            </span>\r\n" +
                "                            <span class=\"fa-layers fa-fw\" style=\"font-size:1.25rem\" ng-show=\"isAliveByMonitorAgentId[monitorAgent.MonitorAgentId]==='error'\" title=\"Unknown error, the status check for this Monitoring Agent failed. Retrying every {{isAliveRetrySeconds}} seconds\">\r\n" +
                "                                <i class=\"fas fa-plug\" data-fa-transform=\"shrink-1 left-4\"></i>\r\n" +
                "                                <i class=\"fas fa-circle text-white\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                                <i class=\"fas fa-circle-exclamation text-warning\" data-fa-transform=\"shrink-4 right-4 down-2\"></i>\r\n" +
                "                            </span>\r\n" +
                "                            <span class=\"fa-fw\" style=\"font-size:1.25rem\" ng-show=\"isAliveByMonitorAgentId[monitorAgent.MonitorAgentId]==null\" title=\"Fetching the status for the Monitoring Agent\">\r\n" +
                "                                <i class=\"far fa-fw fa-spin fa-code-commit\"></i>\r\n" +
                "                            </span>\r\n" +
                "                        </td>\r\n" +
                "                        <td>\r\n" +
                "\t\t\t\t\t\t\t<a class=\"btn btn-light btn-xxxs align-middle\" title=\"Configuration\" \r\n" +
                "\t\t\t\t\t\t\t   href=\"");
            Write(Url.Action("MonitorAgent", "Admin"));
            WriteLiteral("/{{monitorAgent.MonitorAgentId}}?configure\">\r\n\t\t\t\t\t\t\t\t<span class=\"fa-layers fa-fw\">\r\n\t\t\t\t\t\t\t\t\t<i class=\"far fa-pen-to-square\"></i>\r\n\t\t\t\t\t\t\t\t\t<i class=\"fas fa-circle text-light\" data-fa-transform=\"shrink-2 down-6 right-5\"></i>\r\n\t\t\t\t\t\t\t\t\t<i class=\"far fa-wifi\" data-fa-transform=\"shrink-5 down-6 right-5\"></i>\r\n\t\t\t\t\t\t\t\t</span>\r\n\t\t\t\t\t\t\t</a>\r\n                            <a class=\"align-middle\" href=\"");
            Write(Url.Action("MonitorAgent", "Admin"));
            WriteLiteral("/{{monitorAgent.MonitorAgentId}}\">{{monitorAgent.Name}}</a>\r\n                            ");
            Write(Html.CreatedChangedSort("monitorAgent", "tableParams"));
            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            ");
            Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart()
            {
                NgModel = "monitorAgent.Tags",
                JSManager = "selectDirectorTags"
            }));
            WriteLiteral("\r\n" +
                "                        </td>\r\n" +
                "                        <td>\r\n" +
                "                            {{monitorAgent.AgentType}}\r\n" +
                "                        </td>\r\n" +
                "                        <td>\r\n" +
                "                            {{monitorAgent.Server}}\r\n" +
                "                        </td>\r\n" +
                "                        <td class=\"d-none d-lg-table-cell\">\r\n" +
                "                            {{monitorAgent.Environment}}\r\n" +
                "                        </td>\r\n" +
                "                        <td>\r\n" +
                "                            {{monitorAgent.Version}}\r\n" +
                "                        </td>\r\n" +
                "                        <td class=\"d-none d-lg-table-cell\">\r\n" +
                "                            <div valrito-read-more valrito-text=\"{{monitorAgent.Description}}\" valrito-limit=\"60\" valrito-line-limit=\"1\"></div>\r\n" +
                "                        </td>\r\n" +
                "                        <td class=\"d-none d-lg-table-cell\">\r\n" +
                "                            <div valrito-read-more valrito-text=\"{{monitorAgent.LogText}}\" valrito-limit=\"60\" valrito-line-limit=\"1\" ng-show=\"monitorAgent.LogText !== null\"></div>\r\n" +
                "                        </td>\r\n" +
                "                        <td>\r\n" +
                "                            {{monitorAgent.PollingInterval}} s\r\n" +
                "                        </td>\r\n" +
                "                        <td class=\"table-col-action text-right align-middle\">\r\n" +
                "                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n" +
                "                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n" +
                "                                <a class=\"dropdown-item\" href=\"");
            Write(Url.Action("MonitorAgent", "Admin"));
            WriteLiteral("/{{monitorAgent.MonitorAgentId}}\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <a class=\"dropdown-item\" href=\"");
            Write(Url.Action("MonitorAgent", "Admin"));
            WriteLiteral("/{{monitorAgent.MonitorAgentId}}?configure\">\r\n\t\t\t\t\t\t\t\t\t<span class=\"fa-layers fa-fw\">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-pen-to-square\"></i>\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"fas fa-circle text-light\" data-fa-transform=\"shrink-3 down-6 right-5\"></i>\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-wifi\" data-fa-transform=\"shrink-5 down-6 right-5\"></i>\r\n\t\t\t\t\t\t\t\t\t</span> Configuration\r\n\t\t\t\t\t\t\t\t</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
            Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("MonitorAgent", "monitorAgent.MonitorAgentId")));
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
            Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("monitorAgent")));
            WriteLiteral("\r\n                            </div>\r\n                            <span class=\"d-inline-block align-middle\">\r\n                                ");
            Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart() { Row = "monitorAgent", RowId = "monitorAgent.MonitorAgentId" }));
            WriteLiteral("\r\n                            </span>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Monitoring Agent")));
            WriteLiteral("\r\n    </div>\r\n    ");
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Monitor Agents", Id = "monitoragents", NumberOfItems = "numberOfItems" }));
            WriteLiteral("    \r\n</div>");
        }
    }
}
#pragma warning restore 1591
