/*
 * Renders the Component Types list: a filter bar, an ng-table of types with icons, categories,
 * sort order, built-in and deleted markers, per-row action menus, bulk selection, pagination and a
 * no-results message. ExecuteAsync computes canModifyC4 once and uses it in several places. It
 * decides whether the edit modal is included, whether names and buttons open that modal, and
 * whether the bulk header, row checkboxes and delete/restore row actions are emitted.
 * Html.IsAdministrator additionally controls whether hard-delete expressions are passed to the
 * bulk and row action partials. Html.IsAdministrationArea switches the name cell between a link to
 * the view page and an in-place edit trigger. Rows, filters and sorting are driven in the browser
 * by AngularJS scope members such as filters, tableParams, numberOfItems and hasActiveFilter,
 * which the enclosing controller must provide.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.SignalR;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Microsoft.JSInterop;
    using Gallerel;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Authorization;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Services;
    using System.Security.Claims;
    #line default

    /// <summary>
    /// Represents a Razor page associated with the Admin repository Component Types list view partial in the WebClient Core application.
    /// </summary>
    /// <remarks>This page is responsible for rendering the Component Types list view within the admin repository.</remarks>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ComponentTypesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ComponentTypesPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Output order equals statement order. Every server-side condition below is evaluated once
        /// per render, not per row, because the rows themselves are repeated in the browser.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The edit permission is taken from the C4 repository permission only. Unlike the C4
            // diagram view, there is no ViewBag override.
            bool canModifyC4 = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.GallerelRepositoryC4, _scopedSettings.Settings);

    WriteLiteral("\r\n");

#nullable restore
#line 1 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
// Binds the message panel to the client object named apiCalls, which reports results of API calls
// made from this page.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n\r\n");

#nullable restore
#line 4 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
 // The edit modal is emitted only for permitted users. Every trigger that calls
 // openEditComponentType further down is behind the same canModifyC4 check, so the modal is
 // present whenever something can open it.
 if (canModifyC4)
{
    
#line default
#line hidden
#nullable disable

#nullable restore
#line 6 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
Write(await Html.PartialAsync("Modals/_ComponentTypeEditModal", new ComponentTypeEditModal()));

#line default
#line hidden
#nullable disable

#nullable restore
#line 6 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                                                                              
}

#line default
#line hidden
#nullable disable

    // The ng-hide class keeps the panel hidden until AngularJS evaluates ng-show. The panel stays
    // visible when a filter or include-deleted is active even if zero rows match, so the user can
    // still clear the filter that emptied the list.
    WriteLiteral(@"
<!-- Filter Panel — always visible when results exist or a filter is active -->
<div class=""n-filter-container bg-dark rounded-top ng-hide"" ng-show=""numberOfItems > 0 || hasActiveFilter || filters.includeDeleted"">
        <div class=""n-filter-bar"">
            <div class=""n-filter-grid"">
            <div class=""n-filter-item n-filter-text"">
                ");

#nullable restore
#line 11 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
            // The search text is stored in filters.search, and onSearchChange() runs on each
            // change.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "filters", Field = "search", NgChange = "onSearchChange()", TestId = "filter-componenttypes-text" }));

#line default
#line hidden
#nullable disable

    // Category choices come from selectDirectorCategories.values, narrowed by the text typed into
    // the select and highlighted to match. Each choice shows its count. allow-clear lets the user
    // reset filters.category, which brings back the "All Categories" placeholder.
    WriteLiteral(@"
            </div>
            <div class=""n-filter-item"" data-testid=""filter-componenttypes-category"">
                <ui-select ng-model=""filters.category"" theme=""bootstrap"">
                    <ui-select-match placeholder=""All Categories"" allow-clear=""true"">
                        <i class=""far fa-fw fa-tag mr-1""></i>{{$select.selected.name}}
                    </ui-select-match>
                    <ui-select-choices repeat=""cat in selectDirectorCategories.values | filter: $select.search"">
                        <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">{{cat.count}}</sup></div>
                        <div>
                            <i class=""far fa-fw fa-tag d-inline mr-2""></i>
                            <span ng-bind-html=""cat.name | highlight: $select.search""></span>
                        </div>
                    </ui-select-choices>
                </ui-select>
                <div class=""small text-white-50"">Filter ");
    WriteLiteral("by Category</div>\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");

#nullable restore
#line 25 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
            // Toggles filters.includeDeleted. That flag also adds the deleted-status column in the
            // table header and rows.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() { NgModel = "filters", DisplayName = "Component Types" }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n            </div>\r\n            </div>\r\n        </div>\r\n</div>\r\n\r\n");

#nullable restore
#line 32 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
// This panel is bound to tableData, not apiCalls. ShowLoadingNumberOfItemsVariable points it at
// numberOfItems, the same count that drives the filter bar and table visibility.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable

    // The table is shown only when numberOfItems is above zero. It is driven by tableParams and
    // paged with the custom pager template named in template-pagination.
    WriteLiteral(@"

<!-- Type List — visible when items exist -->
<div class=""ng-hide"" ng-show=""numberOfItems > 0"">
    <div class=""table-responsive"">
            <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light border border-top-0"" template-pagination=""custom-ng-table/pager.html"">
                <thead>
                    <tr>
                        <th ng-if=""filters.includeDeleted"" class=""table-col-deleted""></th>
                        ");

#nullable restore
#line 40 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                   // One shared header cell covers the name column together with its changed and
                   // created badges.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable

    // Each sortable header reads its state from tableParams under the PascalCase names 'Category'
    // and 'SortOrder', but requests sorting with the lowercase keys 'category' and 'sortorder'.
    // Renaming either spelling means checking how setSortField maps them.
    WriteLiteral(@"
                        <th class=""d-none d-lg-table-cell"">Description</th>
                        <th class=""d-none d-md-table-cell text-nowrap sortable"" ng-class=""{'sort-asc': tableParams.isSortBy('Category', 'asc'), 'sort-desc': tableParams.isSortBy('Category', 'desc')}"" ng-click=""setSortField('category')"" data-testid=""sort-header-category"" title=""Default sorting starts here: Category, then Sort Order"">
                            <span class=""sort-indicator""></span> Category
                        </th>
                        <th class=""text-nowrap sortable"" ng-class=""{'sort-asc': tableParams.isSortBy('SortOrder', 'asc'), 'sort-desc': tableParams.isSortBy('SortOrder', 'desc')}"" ng-click=""setSortField('sortorder')"" data-testid=""sort-header-sortorder"" title=""Display priority within a Category; lower values appear first"">
                            <span class=""sort-indicator""></span> <span data-testid=""col-sort-order"">Sort Order</span>
                        </th>
                        <th s");
    // The last header cell holds either the bulk-action control or a plain Actions label,
    // depending on canModifyC4.
    WriteLiteral("tyle=\"width: 80px;\" class=\"text-center\">Built-in</th>\r\n                        <th style=\"width: 120px;\" class=\"text-right\">\r\n");

#nullable restore
#line 47 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                             if (canModifyC4)
                            {

#line default
#line hidden
#nullable disable

#nullable restore
#line 49 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                           // Bulk delete and restore run through the client object "batch". Hard
                           // delete is offered only to administrators; other users get null for
                           // that argument. lockBuiltIn together with lockedReason marks built-in
                           // types as not deletable in bulk.
                           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart()
                                                                                            {
                                                                                                Actions = WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore",
                                                                                                        Html.IsAdministrator() ? "hardDelete" : null,
                                                                                                        lockBuiltIn: true,
                                                                                                        lockedReason: "Built-in types can't be deleted.")
                                                                                            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 59 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable

    // Users without edit permission get only a static label, with no bulk controls.
    WriteLiteral("                                <span>Actions</span>\r\n");

#nullable restore
#line 64 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable

    // Rows are tracked by TypeId, so each TypeId must be unique within $data, as ng-repeat
    // requires. A row gets table-active when it matches selectedType and the deleted class when
    // IsDeleted is set. The deleted/available cell exists only while includeDeleted is on, which
    // keeps it aligned with the conditional header.
    WriteLiteral(@"                        </th>
                    </tr>
                </thead>
                <tbody>
                    <tr ng-repeat=""type in $data track by type.TypeId"" ng-class=""{'table-active': selectedType && selectedType.TypeId === type.TypeId, 'deleted': type.IsDeleted}"">
                        <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                            <span class=""badge badge-danger"" ng-show=""type.IsDeleted"" title=""This Component Type is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                            <span class=""badge badge-success"" ng-show=""!type.IsDeleted"" title=""This Component Type is available""><i class=""far fa-fw fa-check""></i> Available</span>
                        </td>
                        <!-- Name (with icon) -->
                        <td class=""align-middle table-col-break-all"" data-testid=""componenttype-name-cell"">
                            <span class=""d-inline-flex align-items-center"">
                 ");
    // getIconHtml(type) decides the icon. With no IconReference or a 'fallback' result, a muted
    // question mark is shown. An 'fa' result has 'fas' replaced by 'far' once before IconHelper
    // renders it, so 'fas fa-server' becomes 'far fa-server'. An 'img' result loads the url at
    // 24×24 pixels.
    WriteLiteral(@"               <span class=""mr-2"" style=""min-width:24px; text-align:center;"">
                                    <span ng-if=""!type.IconReference || getIconHtml(type).type === 'fallback'"">
                                        <i class=""far fa-question text-muted"" title=""No icon assigned""></i>
                                    </span>
                                    <span ng-if=""getIconHtml(type).type === 'fa'"">
                                        <span title=""{{type.Name}}"" ng-bind-html=""IconHelper.getIcon((getIconHtml(type).faClass || '').replace('fas','far'))""></span>
                                    </span>
                                    <span ng-if=""getIconHtml(type).type === 'img'"">
                                        <img ng-src=""{{getIconHtml(type).url}}""
                                             style=""width: 24px; height: 24px; object-fit: contain;""
                                             alt=""{{type.Name}}""
                                             one");
    // If the image fails, the handler hides it and reveals the warning icon. That icon must stay
    // the img's next sibling, because the handler finds it through nextElementSibling.
    WriteLiteral(@"rror=""console.warn('Icon failed to load:', this.src); this.style.display='none'; this.nextElementSibling.style.display='inline';"" />
                                        <i class=""far fa-question text-warning"" style=""display: none;"" title=""Icon failed to load""></i>
                                    </span>
                                </span>
");

#nullable restore
#line 83 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                 // The name cell has three cases. Outside the administration area
                                 // it links to /Repository/ComponentTypes/{TypeId}. Inside that
                                 // area it opens the edit modal for permitted users and is plain
                                 // text for everyone else.
                                 if (!Html.IsAdministrationArea())
                                {

#line default
#line hidden
#nullable disable

    WriteLiteral("                                    <a class=\"align-baseline\" ng-href=\"/Repository/ComponentTypes/{{type.TypeId}}\" data-testid=\"componenttype-view-link\">{{type.Name}}</a>\r\n");

#nullable restore
#line 85 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }
                                else if (canModifyC4)
                                {

#line default
#line hidden
#nullable disable

    // The empty href keeps the element rendered as a link, while ng-click performs the action.
    WriteLiteral("                                    <a class=\"align-baseline\"");
    BeginWriteAttribute("href", " href=\"", 8202, "\"", 8209, 0);
    EndWriteAttribute();
    WriteLiteral(" ng-click=\"openEditComponentType($event, type)\">{{type.Name}}</a>\r\n");

#nullable restore
#line 88 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable

    WriteLiteral("                                    <span class=\"align-baseline\">{{type.Name}}</span>\r\n");

#nullable restore
#line 92 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable

    WriteLiteral("                            </span>\r\n                            <div class=\"extra-buttons-container\">\r\n");

#nullable restore
#line 96 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                 // The separate edit button appears only outside the
                                 // administration area. Inside it, the name itself already opens
                                 // the editor.
                                 if (canModifyC4 && !Html.IsAdministrationArea())
                                {

#line default
#line hidden
#nullable disable

    // Same empty href and edit call as the name link. Here the click event is passed along with
    // the type.
    WriteLiteral("                                    <a class=\"btn btn-xxxs btn-secondary align-baseline\" title=\"Edit\"");
    BeginWriteAttribute("href", " href=\"", 8928, "\"", 8935, 0);
    EndWriteAttribute();
    WriteLiteral(" ng-click=\"openEditComponentType($event, type)\">\r\n                                        <i class=\"far fa-pen-to-square\"></i>\r\n                                    </a>\r\n");

#nullable restore
#line 99 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable

    // Badge texts and tooltips come from the row helpers getTypeCreatedAge, getTypeCreatedTitle,
    // getTypeChangedAge and getTypeChangedTitle.
    WriteLiteral(@"                                <span class=""badge badge-secondary badge-created align-baseline"" title=""{{getTypeCreatedTitle(type)}}"">
                                    <span><i class=""far fa-calendar-plus""></i> {{getTypeCreatedAge(type)}}</span>
                                </span>
                                <span class=""badge badge-secondary badge-changed align-baseline"" title=""{{getTypeChangedTitle(type)}}"">
                                    <span><i class=""far fa-calendar-pen""></i> {{getTypeChangedAge(type)}}</span>
                                </span>
                            </div>
                        </td>
                        <!-- Description -->
                        <td class=""d-none d-lg-table-cell align-middle"">
                            <span class=""text-muted"">{{type.Description}}</span>
                        </td>
                        <!-- Category -->
                        <td class=""d-none d-md-table-cell align-middle"" data-testid=""componentty");
    // The category name and its tooltip both come from scope helpers rather than from fields on
    // the row.
    WriteLiteral(@"pe-category-cell"">
                            <span class=""badge badge-secondary"" title=""{{getTypeCategoryTitle(type)}}"">{{getTypeCategoryName(type)}}</span>
                        </td>
                        <!-- Sort Order -->
                        <td class=""align-middle"">
                            {{type.SortOrder}}
                        </td>
                        <!-- Built-in Badge -->
                        <td class=""text-center align-middle"">
                            <span class=""badge badge-info"" ng-if=""type.IsBuiltIn"" title=""Built-in type (cannot be deleted)"">
                                <i class=""far fa-lock""></i> Built-in
                            </span>
                        </td>
                        <!-- Actions -->
                        <td class=""text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                                Action
      ");
    // The menu is right-aligned. The button's data-boundary="window" lets it position against the
    // window instead of the scrolling table.
    WriteLiteral("                      </button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n");

#nullable restore
#line 128 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                 if (canModifyC4)
                                {

#line default
#line hidden
#nullable disable

    // The dropdown's Edit passes null for the event, unlike the name link and edit button, which
    // pass $event.
    WriteLiteral(@"                                    <a class=""dropdown-item dropdown-item-link"" ng-click=""openEditComponentType(null, type)"">
                                        <i class=""far fa-fw fa-pen-to-square""></i> Edit
                                    </a>
                                    <div class=""dropdown-divider""></div>
");

#nullable restore
#line 133 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable

    WriteLiteral("                                ");

#nullable restore
#line 134 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                           // Adds Mapify and Mermaid entries for the ComponentType kind.
                           // "type.TypeId" is passed as an expression string that is evaluated per
                           // row in the browser.
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("ComponentType", "type.TypeId")));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n");

#nullable restore
#line 135 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                 if (canModifyC4)
                                {

#line default
#line hidden
#nullable disable

    WriteLiteral("                                    <div class=\"dropdown-divider\"></div>\r\n");

#nullable restore
#line 137 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                    // The delete action calls confirmDelete(type). Rows with
                                    // IsBuiltIn are protected and show the given reason. Hard
                                    // delete is wired only for administrators and passes a
                                    // one-element array, [type], to hardDelete.confirm.
                                    Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("type")
                                                                                              {
                                                                                                  SetSelected = "confirmDelete(type)",
                                                                                                  Protected = "type.IsBuiltIn",
                                                                                                  ProtectedReason = "Built-in types can't be deleted.",
                                                                                                  HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([type])" : null
                                                                                              }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 144 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable

    WriteLiteral("                            </div>\r\n");

#nullable restore
#line 146 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                             if (canModifyC4)
                            {

#line default
#line hidden
#nullable disable

    WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");

#nullable restore
#line 148 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                               // The row checkbox feeds the bulk selection and is emitted under
                               // the same canModifyC4 check as the bulk header. RowId is the
                               // expression that identifies the row.
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart()
                                                                                                      {
                                                                                                          Row = "type",
                                                                                                          RowId = "type.TypeId"
                                                                                                      }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n                                </span>\r\n");

#nullable restore
#line 153 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable

    WriteLiteral(@"                        </td>
                    </tr>
                </tbody>
            </table>
        </div>

        ");

#nullable restore
#line 160 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
   // Shows pagination and item counts for the same tableParams, labelled per Component Type.
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Component Type") { NgModel = "pagination", NgTable = "tableParams" }));

#line default
#line hidden
#nullable disable

    WriteLiteral(@"
</div>

<!-- No Results — visible only when an active filter yields zero matches -->
<div ng-if=""hasActiveFilter"">
    ");

#nullable restore
#line 165 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\ComponentTypesPartial.cshtml"
// Rendered only when hasActiveFilter is true, so an empty list with no filter shows no no-results
// message.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Component Types", Id = "componenttypes", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n</div>\r\n");

        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings read by the permission check that sets canModifyC4.
        /// </summary>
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
        /// <summary>
        /// Html renders the partials and provides IsPermitted, IsAdministrator and
        /// IsAdministrationArea, which decide what is emitted.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
