/*
 * Renders the admin categories table as an HTML shell bound to the AngularJS
 * `categoriesController`. The server contributes markup, server-resolved URLs and the
 * permission-dependent badge, while the browser fills, filters, sorts and pages the rows via
 * `ng-table`. `ExecuteAsync` interleaves literal writes with awaited partial renders, so moving a
 * call moves its element in the output. The partials and the controller meet only through scope
 * names such as `filters`, `tableParams`, `tableData`, `apiCalls`, `numberOfItems`,
 * `selectedCategory` and `articleBadge`, so a change to one name must be matched in the script.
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
    /// The Identifier value is the view path that partial lookups resolve to this class and must
    /// match the path callers use.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Categories/CategoriesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Categories_CategoriesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        
        /// <summary>
        /// Writes the whole fragment in a single pass, awaiting each partial in place so its HTML
        /// stays between the surrounding literals.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Opens the controller scope for everything below; the last literal closes this div,
            // so the pair must stay together.
            WriteLiteral("<div ng-controller=\"categoriesController\">\r\n\r\n    ");
            // The text reads `selectedCategory.Name`, so the controller must set
            // `selectedCategory` before opening `ConfirmModalDelete`; Yes calls
            // `deleteCategory()`.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Category: <strong>{{selectedCategory.Name}}</strong>?", YesClick = "deleteCategory()" }));
            WriteLiteral("\r\n\r\n    ");
            // Mirrors the delete modal with its own id, icon, text and `restoreCategory()`
            // handler; the shared `AriaLabelledBy` is harmless because the ids differ.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Category: <strong>{{selectedCategory.Name}}</strong>?", YesClick = "restoreCategory()" }));
            WriteLiteral("\r\n\r\n    ");
            // General message panel on `apiCalls`, kept apart from the table's `tableData` panel
            // below.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel",new ApiMessagePanel{ JSManager = "apiCalls"}));

            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            // The text, agent and deleted filters all write into the one `filters` object.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart{NgModel = "filters"}));

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            // `SelectDirector` names the scope object the agent select is driven by, which the
            // controller must provide.
            Write(await Html.PartialAsync("Parts/Filters/MonitorAgent", new MonitorAgentPart{NgModel = "filters", SelectDirector = "selectDirectorMonitorAgents"}));

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            // Drives `filters.includeDeleted`, which shows or removes both the status header and
            // the status cell together, keeping the columns aligned.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart{NgModel = "filters", DisplayName = "Categories"}));

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            // Loading panel tied to `numberOfItems`, the same value that later picks between the
            // table and the no-results part.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel",new ApiMessagePanel{ JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems"}));

            // The `ng-hide` class keeps the table hidden until `ng-show` is evaluated, and it
            // stays hidden while `numberOfItems` is zero.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            // `Sortable` names the row property `ng-table` sorts by; with empty `Text`, only the
            // title identifies the column.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted"}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ IsNameWithChangedCreated = true}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            // Hidden below the sm breakpoint, as the description row cell is, so the two stay
            // aligned.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top"}));

            WriteLiteral("\r\n\t\t\t\t\t    ");
            // Sorting uses `MonitorAgentId`, so the order follows agent ids, not the names
            // displayed.
            Write(await Html.PartialAsync("Parts/Tables/TableTh",new TableThPart{ Sortable = "MonitorAgentId", Text = "Monitoring Agent", Title = "Monitoring Agent"}));

            // Rows are keyed by `CategoryId`, so duplicate ids in `$data` would make AngularJS
            // reject the repeater. The empty `th` heads the action column.
            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"category in $data track by category.CategoryId\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"category.IsDeleted\" title=\"This Category is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!category.IsDeleted\" title=\"This Category is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
            // `Url.Action` gives the encoded server route for Admin Category (flag false), and the
            // literal id template is appended unencoded (flag true). For example, /Admin/Category
            // with id 7 gives /Admin/Category/7.
            BeginWriteAttribute("href", " href=\"", 4244, "\"", 4307, 2);
            WriteAttributeValue("", 4251, Url.Action("Category", "Admin"), 4251, 32, false);
            WriteAttributeValue("", 4283, "/{{category.CategoryId}}", 4283, 24, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{category.Name}}</a>\r\n                            ");
            // Row variable and table parameter names are passed as strings and must match
            // `category` and `tableParams`.
            Write(Html.CreatedChangedSort("category", "tableParams"));

            WriteLiteral("\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{category.Description}}\"></div>\r\n                        </td>\r\n                        <td>\r\n                            <a title=\"{{category.MonitorAgent.Description}}\"");
            // Same route-plus-template pattern as the name link; a missing `MonitorAgent` leaves
            // an href ending in a slash with empty text.
            BeginWriteAttribute("href", " href=\"", 4754, "\"", 4838, 2);
            WriteAttributeValue("", 4761, Url.Action("MonitorAgent", "Admin"), 4761, 36, false);
            WriteAttributeValue("", 4797, "/{{category.MonitorAgent.MonitorAgentId}}", 4797, 41, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{category.MonitorAgent.Name}}</a>\r\n                        </td>\r\n                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
            // Evaluated once per render on the server, so the badge is in every row's template or
            // in none.
            if (Html.IsPermitted(PermissionObjectTypes.Article, _scopedSettings.Settings))
            {
                // Both arguments are per-row AngularJS expressions, with the count read from
                // `articleBadge`.
                Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart ("category.CategoryId", "articleBadge.count(category.CategoryId)")));
            }
            // The window boundary lets the dropdown open outside the scrolling table wrapper
            // instead of being clipped.
            WriteLiteral("                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                    <a class=\"dropdown-item\"");
            // Same target as the name link, so both open the category edit page.
            BeginWriteAttribute("href", " href=\"", 5814, "\"", 5877, 2);
            WriteAttributeValue("", 5821, Url.Action("Category", "Admin"), 5821, 32, false);
            WriteAttributeValue("", 5853, "/{{category.CategoryId}}", 5853, 24, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
            Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Category", "category.CategoryId")));

            WriteLiteral("\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
            // Takes the repeat alias `category`, which must match the one in `ng-repeat`.
            Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("category")));


            WriteLiteral("\r\n                                </div>\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            // Lives inside the `ng-show` container, so the count appears only when items exist.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Category")));

            WriteLiteral("\r\n    </div>\r\n    ");
            // Outside the hidden container and bound to the same `numberOfItems`, so it is what
            // shows when the count is zero.
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart{ NgModel = "tableData", DisplayName = "Categories", Id = "categories", NumberOfItems = "numberOfItems"}));

            WriteLiteral("    \r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Provides the `Settings` used by the article permission check; the injected properties
        /// are populated before `ExecuteAsync` runs.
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
