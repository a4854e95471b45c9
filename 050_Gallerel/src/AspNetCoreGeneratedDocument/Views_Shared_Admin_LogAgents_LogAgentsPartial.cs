/*
 * Renders the log agent admin listing as HTML that an AngularJS page drives on the client. Server
 * code fills in only URLs, partial views and the administrator check. Everything else is binding
 * text that refers to shared client-side names. The partials are tied together by those names:
 * `filters`, `tableParams`, `tableData`, `numberOfItems`, `selectDirectorTags`, `selectedLogAgent`
 * and the per-row `logAgent`. If one of these is renamed in one place and not in the others, the
 * filters, modals or table stop lining up. Output is written strictly top to bottom, so the markup
 * order below is the order in the response.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Routing;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Models.Generic;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;

    #line default
    #line hidden
    /// <summary>
    /// The identifier ties this class to the view path that partial lookups such as
    /// `Html.PartialAsync` resolve to.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/LogAgents/LogAgentsPartial.cshtml")]

    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_LogAgents_LogAgentsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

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
        #pragma warning disable 1998
        /// <summary>
        /// Each await finishes writing a partial before the next literal is written, so the nested
        /// output lands exactly where it is called and the opening and closing tags stay balanced.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div>\r\n\r\n");
            WriteLiteral("    ");
#nullable restore
#line (6,5)-(6,152) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
    // The item link is built from the server-side action URL plus an Angular placeholder that the
    // client fills per item. For example, if the route resolves to `/Admin/LogAgent`, the template
    // becomes `/Admin/LogAgent/{{item.id}}` and then `/Admin/LogAgent/42`. `selectDirectorTags`
    // must match the name used by the tag filter and the row tag buttons, so that all three use
    // one tag manager.
    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Log Agent") { ItemHref = Url.Action("LogAgent", "Admin") + "/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (8,5)-(8,236) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
    // The dialog text reads `selectedLogAgent` from the client scope, so a row action has to set
    // it before the dialog opens. Confirming calls `deleteLogAgent()` in that scope.
    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Log Agent: <strong>{{selectedLogAgent.Name}}</strong>?", YesClick = "deleteLogAgent()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (10,5)-(10,245) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
    // This dialog needs its own `ConfirmModalId` so it can be opened apart from the delete dialog.
    // It shares the same scope value and calls `restoreLogAgent()` on confirm.
    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Log Agent: <strong>{{selectedLogAgent.Name}}</strong>?", YesClick = "restoreLogAgent()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line (12,5)-(14,27) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
    // For non-administrators this modal's markup is never sent. The row actions further down make
    // the same check, so the `openHardDelete` handler is wired only when its modal is on the page.
    if (Html.IsAdministrator())
    {
        

#line default
#line hidden
#nullable disable

#nullable restore
#line (14,31)-(14,220) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// `JSManager` names the client object that opens and drives this modal. `ModalId` must be unique
// on the page.
Write(await Html.PartialAsync("Modals/LogAgentHardDeleteModal", new StandardViewModal() { ModalId = "LogAgentHardDeleteModal", Title = "Permanently Delete Log Agent", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", JSManager = "hardDeleteModalManager" }));

#line default
#line hidden
#nullable disable

    }

            WriteLiteral("\r\n    ");
#nullable restore
#line (15,5)-(15,151) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
    // Shows messages from the client's general API calls, which are kept apart from the table's
    // loading panel below.
    Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable

            // Every filter part binds to the one `filters` object, so a table reload sees all
            // criteria together.
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line (20,21)-(20,96) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Free-text filter, written into `filters`.
Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "filters" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line (23,21)-(23,168) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Narrows the list by log agent value, written into the same `filters` object.
Write(await Html.PartialAsync("Parts/Filters/LogAgentValue", new FilterPart() { NgModel = "filters", Placeholder = "Filter by Log Agent Value", Description = "Filter by Log Agent Value" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line (26,21)-(26,141) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// `IsMultiple` allows more than one tag to be chosen at once. The filter shares the
// `selectDirectorTags` manager with the row tag buttons.
Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart() { NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line (29,21)-(29,148) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Sets `filters.includeDeleted`, which also decides whether the Is Deleted header and cell are
// rendered.
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() { NgModel = "filters", DisplayName = "Log Agents" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line (35,5)-(35,165) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Bound to `tableData`. It names `numberOfItems` as the count variable that the table wrapper and
// the no-results part also read.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable

            // The `ng-hide` class keeps the table hidden until `numberOfItems > 0`. A zero or
            // not-yet-loaded count therefore never shows an empty table, and the no-results part
            // at the end handles that case.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
#nullable restore
#line (41,22)-(41,159) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// The header is added only when `filters.includeDeleted` is true, and the matching row cell uses
// the same `ng-if`. If only one of the two changed, every later column would shift by one.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (42,22)-(42,114) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// The row counterpart is the name cell, which also writes `CreatedChangedSort` against the same
// `tableParams`.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (43,6)-(43,94) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Unlike its neighbours, this header has no `Sortable` key, so tags cannot be used to order the
// table.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Text = "Tags", Title = "Tags" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (44,22)-(44,142) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// `LogAgentValueId` is the sort key sent for this column. It matches the value the row cell shows.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "LogAgentValueId", Text = "Log Agent Value", Title = "Log Agent Value" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (45,22)-(45,185) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// The `d-none d-sm-table-cell` classes hide the column on extra-small screens. The row cell
// carries the same classes and `header-class`, so the header and its cells hide together.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n                        <th class=\"text-right\">\r\n                            ");
#nullable restore
#line (48,29)-(48,193) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// The tag action comes first and the delete/restore actions are appended after it with `Concat`.
// `ToList` fixes that order into the list passed to the header.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart() { Actions = new[] { WithSelectedAction.BatchManageTags("batch.tags") }.Concat(WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", null, true, null)).ToList() }));

#line default
#line hidden
#nullable disable

            // `track by logAgent.LogAgentId` makes each row keyed by its id. AngularJS rejects
            // duplicate keys, so ids in `$data` must be unique. Rows with `IsDeleted == true` get
            // the `deleted` class.
            WriteLiteral("\r\n                        </th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"logAgent in $data track by logAgent.LogAgentId\" ng-class=\"{'deleted' :(logAgent.IsDeleted == true)}\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"logAgent.IsDeleted\" title=\"This Log Agent is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!logAgent.IsDeleted\" title=\"This Log Agent is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
            // The link is written in two parts. The first is the server URL, encoded on write. The
            // second is literal text whose Angular binding completes the link for each row, for
            // example `.../{{logAgent.LogAgentId}}` becomes `.../7`.
            BeginWriteAttribute("href", " href=\"", 5979, "\"", 6042, 2);
            WriteAttributeValue("", 5986, Url.Action("LogAgent", "Admin"), 5986, 32, false);
            WriteAttributeValue("", 6018, "/{{logAgent.LogAgentId}}", 6018, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{logAgent.Name}}</a>\r\n                            ");
#nullable restore
#line (56,29)-(56,77) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Given the row variable name and the table parameters name, so its output refers to the same
// client objects as the table.
Write(Html.CreatedChangedSort("logAgent", "tableParams"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            ");
#nullable restore
#line (58,29)-(58,150) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Bound to this row's `Tags`. It uses the same `selectDirectorTags` manager as the tag filter and
// the batch modals.
Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart() { NgModel = "logAgent.Tags", JSManager = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            <a");
            // The value cell links to the log agent itself, by `LogAgentId`, not to the value.
            BeginWriteAttribute("href", " href=\"", 6606, "\"", 6669, 2);
            WriteAttributeValue("", 6613, Url.Action("LogAgent", "Admin"), 6613, 32, false);
            WriteAttributeValue("", 6645, "/{{logAgent.LogAgentId}}", 6645, 24, true);
            EndWriteAttribute();
            // `data-boundary="window"` lets the Bootstrap dropdown position itself against the
            // window, so the menu is not clipped by the scrolling `table-responsive` wrapper.
            WriteLiteral(">{{logAgent.LogAgentValueId}}</a>\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\" header-class=\"\'d-none d-sm-table-cell\'\">\r\n                            <div valrito-read-more valrito-text=\"{{logAgent.Description}}\"></div>\r\n                        </td>\r\n\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
            // Edit uses the same per-row URL pattern as the name link.
            BeginWriteAttribute("href", " href=\"", 7321, "\"", 7384, 2);
            WriteAttributeValue("", 7328, Url.Action("LogAgent", "Admin"), 7328, 32, false);
            WriteAttributeValue("", 7360, "/{{logAgent.LogAgentId}}", 7360, 24, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (71,33)-(71,176) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Receives the entity type and the client expression for the row id, which the client evaluates
// for each row.
Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("LogAgent", "logAgent.LogAgentId")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (73,33)-(73,367) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// `HardDeleteNgClick` is null for non-administrators, matching the earlier check that leaves out
// the hard-delete modal. The test id is bound per row; for id 7 it becomes
// `logagent-harddelete-7`.
Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("logAgent") { HardDeleteNgClick = Html.IsAdministrator() ? "openHardDelete(logAgent)" : null, HardDeleteTestId = "logagent-harddelete-{{logAgent.LogAgentId}}" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                            </div>\r\n                            <span class=\"d-inline-block align-middle\">\r\n                                ");
#nullable restore
#line (77,33)-(77,218) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// `Row` and `RowId` name the row object and its key expression, so the selection collected here
// feeds the batch actions in the header.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart() { Row = "logAgent", RowId = "logAgent.LogAgentId" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                            </span>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line (83,9)-(83,172) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Placed inside the wrapper that needs `numberOfItems > 0`, so the count shows only when there are
// rows.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Log Agent")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    </div>\r\n\r\n    ");
#nullable restore
#line (86,5)-(86,221) "C:\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentsPartial.cshtml"
// Sits outside the hidden wrapper and reads the same `tableData` and `numberOfItems`, so it can
// show when the count is zero.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Log Agents", Id = "logagents", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable

            // Closes the outer `div` opened at the start of the output.
            WriteLiteral("        \r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
