/*
 * Renders the admin applications table as an HTML shell for the AngularJS
 * `applicationsController`. The server writes only the markup, the server-resolved URLs and the
 * parts that depend on permissions. Rows, filtering, sorting and paging happen in the browser
 * through `ng-table` over `$data`. `ExecuteAsync` writes literal markup in document order and
 * awaits each partial before the next write, so the order of the calls is the order of the HTML.
 * The partials reach the controller only through shared scope names (`filters`, `tableParams`,
 * `tableData`, `apiCalls`, `numberOfItems`, `selectedApplication`, `articleBadge`), so renaming
 * one here needs the same change in the script.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Gallerel;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore;
using Gallerel.Libraries.Model;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Panels;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Models.Parts.Filters;
using Gallerel.WebClientCore.Models.Parts.Tables;
    
    /// <summary>
    /// The Identifier value is the view path that partial lookups resolve to this class, so it must
    /// stay in step with the path callers pass.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Applications/ApplicationsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Applications_ApplicationsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        
        /// <summary>
        /// Runs once per render and writes the whole fragment in one pass; every partial is awaited
        /// in place, so its HTML lands exactly between the literals around it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Opens the controller scope that every binding below depends on; the matching closing
            // div is written by the last literal, so the two must stay paired.
            WriteLiteral("<div ng-controller=\"applicationsController\">\r\n\r\n    ");
            // The modal text interpolates `selectedApplication.Name`, so the controller has to set
            // `selectedApplication` before showing `ConfirmModalDelete`; the Yes button then calls
            // `deleteApplication()` on that same scope.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Application: <strong>{{selectedApplication.Name}}</strong>?", YesClick = "deleteApplication()" }));
            WriteLiteral("\r\n\r\n    ");
            // Differs from the delete modal only in id, icon, text and handler; both share
            // `AriaLabelledBy` "confirmModal" and are told apart by `ConfirmModalId`.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Application: <strong>{{selectedApplication.Name}}</strong>?", YesClick = "restoreApplication()" }));
            WriteLiteral("\r\n    ");
            // Message panel bound to `apiCalls`; the table has its own panel on `tableData`
            // further down, so the two sets of messages appear in separate places.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel",new ApiMessagePanel{ JSManager = "apiCalls"}));

            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            // All three filter parts bind to the one `filters` object, so the text filter, the
            // agent choice and the deleted toggle sit side by side on it.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart{NgModel = "filters"}));

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            // `SelectDirector` names the scope object that drives the monitor agent select, which
            // the controller must define.
            Write(await Html.PartialAsync("Parts/Filters/MonitorAgent", new MonitorAgentPart{NgModel = "filters", SelectDirector = "selectDirectorMonitorAgents"}));

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            // Toggles `filters.includeDeleted`, which gates both the status header cell and the
            // status row cell through `ng-if`, so header and body column counts always match.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart{NgModel = "filters", DisplayName = "Applications"}));

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n\r\n    ");
            // Loading panel reports progress through `numberOfItems`, the same variable that
            // decides below whether the table or the no-results part is shown.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel",new ApiMessagePanel{ JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems"}));

            // The `ng-hide` class keeps the table hidden until AngularJS evaluates `ng-show`, so
            // an empty table never flashes before data arrives; zero items leaves it hidden.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            // `Sortable` is the row property that `ng-table` sorts on; `Text` is empty, so this
            // column header carries only its title.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted"}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ IsNameWithChangedCreated = true}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            // The header class hides this column below the sm breakpoint, the same as the `d-none
            // d-sm-table-cell` on the description row cell, so header and body stay aligned at
            // every width.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top"}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            // Sorts on `MonitorAgentId`, so rows order by agent id rather than by the agent name
            // that the cell displays.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "MonitorAgentId", Text = "Monitoring Agent", Title = "Monitoring Agent"}));

            // `track by application.ApplicationId` means ids must be unique within `$data`,
            // because AngularJS rejects duplicate keys in a repeater. The trailing empty `th` is
            // the header for the action column.
            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"application in $data track by application.ApplicationId\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"application.IsDeleted\" title=\"This Application is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!application.IsDeleted\" title=\"This Application is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
            // Built in two parts: `Url.Action` resolves the Admin Application route on the server
            // and is HTML-encoded (flag false), then the id template is appended as is (flag true)
            // and filled in by AngularJS. For example, /Admin/Application with id 42 becomes
            // /Admin/Application/42.
            BeginWriteAttribute("href", " href=\"", 4255, "\"", 4327, 2);
            WriteAttributeValue("", 4262, Url.Action("Application", "Admin"), 4262, 35, false);
            WriteAttributeValue("", 4297, "/{{application.ApplicationId}}", 4297, 30, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{application.Name}}</a>\r\n                            ");
            // Receives the repeat variable and table parameter names as strings, so they must
            // match `application` and `tableParams` above.
            Write(Html.CreatedChangedSort("application", "tableParams"));

            WriteLiteral("\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{application.Description}}\"></div>\r\n                        </td>\r\n                        <td>\r\n                            <a title=\"{{application.MonitorAgent.Description}}\"");
            // Same two-part URL as the name link. If `MonitorAgent` is missing, AngularJS
            // interpolates an empty string, leaving the href ending in a bare slash and the link
            // text blank.
            BeginWriteAttribute("href", " href=\"", 4786, "\"", 4873, 2);
            WriteAttributeValue("", 4793, Url.Action("MonitorAgent", "Admin"), 4793, 36, false);
            WriteAttributeValue("", 4829, "/{{application.MonitorAgent.MonitorAgentId}}", 4829, 44, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{application.MonitorAgent.Name}}</a>\r\n                        </td>\r\n                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
            // Checked once on the server per render, not per row: the badge is either in the row
            // template for every row or for none.
            if (Html.IsPermitted(PermissionObjectTypes.Article, _scopedSettings.Settings))
            {
                // Both arguments are AngularJS expressions evaluated per row, so the count comes
                // from `articleBadge` on the controller scope.
                Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart ("application.ApplicationId", "articleBadge.count(application.ApplicationId)")));
            }
            // `data-boundary` set to window lets the Bootstrap dropdown escape the
            // `table-responsive` overflow, so the menu is not clipped inside the scrolling table.
            WriteLiteral("                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                    <a class=\"dropdown-item\"");
            // Points to the same URL as the name link, so both lead to the edit page.
            BeginWriteAttribute("href", " href=\"", 5864, "\"", 5936, 2);
            WriteAttributeValue("", 5871, Url.Action("Application", "Admin"), 5871, 35, false);
            WriteAttributeValue("", 5906, "/{{application.ApplicationId}}", 5906, 30, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
            Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Application", "application.ApplicationId")));

            WriteLiteral("\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
            // Gets the repeat variable name, which must match the `ng-repeat` alias `application`.
            Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("application")));


            WriteLiteral("\r\n                                </div>\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            // Sits inside the `ng-show` container, so the count appears only when there is at
            // least one item.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Application")));

            WriteLiteral("\r\n    </div>\r\n    ");
            // Placed outside the hidden container and reading the same `numberOfItems`, so it
            // covers the zero case that hides the table.
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart{ NgModel = "tableData", DisplayName = "Applications", Id = "applications", NumberOfItems = "numberOfItems"}));

            WriteLiteral("    \r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the `Settings` that the article permission check reads; like the other injected
        /// properties, it is set before `ExecuteAsync` runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
