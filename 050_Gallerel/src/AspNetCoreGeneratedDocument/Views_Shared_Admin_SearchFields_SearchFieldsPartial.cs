/*
 * Renders the admin list of search fields as HTML that the AngularJS controller
 * "adminSearchFieldsController" takes over in the browser. ExecuteAsync writes literal markup and
 * the output of partial views strictly in sequence, so the page reads top to bottom as modals,
 * message panel, filter bar, table, pager and empty-result notice. The server only builds URLs
 * with Url.Action and hands small model objects to partials. Every {{...}} expression, ng-*
 * attribute and scope name such as "filters", "tableParams", "tableData" or "numberOfItems" passes
 * through as text, so each must match what the client controller defines. The injected helpers
 * must be set before ExecuteAsync runs.
 */
#pragma warning disable 1591
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore.Extensions;

    // The Identifier metadata links this class to its view path, which is how the view engine
    // finds it when "SearchFieldsPartial.cshtml" is requested; CreateNewOnMetadataUpdate makes a
    // hot-reload edit produce a fresh type instead of patching this one.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/SearchFields/SearchFieldsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Admin_SearchFields_SearchFieldsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each partial is awaited before the next write, so fragments never interleave and appear
        /// exactly in source order.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // This opening div is closed only by the final literal, which keeps every later
            // fragment inside the controller's scope; moving a write after that close would leave
            // it unbound.
            WriteLiteral("<div ng-controller=\"adminSearchFieldsController\">\r\n\r\n");
            WriteLiteral("    ");
#nullable restore
#line (4,6)-(8,210) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart("Search Field", null)
    {
        ItemHref = Url.Action("SearchField", "Admin") + "/{{item.id}}",
        ShowTags = true,
        SelectDirector = "selectDirectorTags"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (10,6)-(17,148) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The dialog text embeds HTML plus a binding to selectedSearchField.Name, so it shows whichever
// field the scope holds when the modal opens; YesClick names the scope function run on
// confirmation.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalDelete",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Delete",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        Text = "Are you sure you want to delete the Search Field: <strong>{{selectedSearchField.Name}}</strong>?",
        YesClick = "deleteSearchField()"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (19,6)-(26,174) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Mirrors the delete dialog but needs its own ConfirmModalId, since both dialogs sit on the page
// at once and are told apart by id.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalRestore",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Restore",
        Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
        Text = "Are you sure you want to restore the Search Field: <strong>{{selectedSearchField.Name}}</strong>?",
        YesClick = "restoreSearchField()"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (28,6)-(30,105) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// This panel reports messages for the "apiCalls" scope object, separate from the "tableData" panel
// above the table, so action errors and load errors show in different places.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
    {
        JSManager = "apiCalls"
    }));

#line default
#line hidden
#nullable disable
            // The container divs opened here are closed after the include-deleted filter.
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line (36,22)-(38,26) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// All four filters bind to the same "filters" object, so text, data type, tags and include-deleted
// sit side by side on one scope value; the table reads filters.includeDeleted again for its first
// column.
Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                    {
                        NgModel = "filters"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line (41,22)-(44,26) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// SelectDirector names the scope object that supplies the data type options.
Write(await Html.PartialAsync("Parts/Filters/SearchFieldDataType", new Gallerel.WebClientCore.Models.Parts.Filters.SearchFieldDataTypePart()
                    {
                        NgModel = "filters",
                        SelectDirector = "selectDirectorSearchFieldDataTypes"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line (47,22)-(51,26) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// IsMultiple allows several tags at once; "selectDirectorTags" is also given to the batch modals
// and the row tag buttons, so one tag source serves all three.
Write(await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart()
                    {
                        NgModel = "filters",
                        SelectDirector = "selectDirectorTags",
                        IsMultiple = true
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line (54,22)-(56,45) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                    {
                        NgModel = "filters",
                        DisplayName = "Search Field"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    ");
#nullable restore
#line (61,6)-(63,106) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// ShowLoadingNumberOfItemsVariable names the scope counter, the same "numberOfItems" that gates
// the table and the no-results part.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
    {
        JSManager = "tableData",
        ShowLoadingNumberOfItemsVariable = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            // The row starts with ng-hide so the table stays hidden until Angular evaluates
            // numberOfItems > 0; ng-table drives sorting and paging through "tableParams" and the
            // custom pager template.
            WriteLiteral("\r\n\r\n    <div class=\"row ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"col-md-12 col-sm-12 col-xs-12\">\r\n            <div class=\"content-table\">\r\n                <div class=\"tableWrapper\">\r\n                    <div class=\"table-responsive\">\r\n                        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                            <thead>\r\n\t\t\t\t                <tr>\r\n\t\t\t\t\t                ");
#nullable restore
#line (74,22)-(75,53) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// This header appears only when filters.includeDeleted is true, matching the ng-if on the first
// cell of each row; if the two conditions differ, headers and cells shift out of line.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t                ");
#nullable restore
#line (76,22)-(77,53) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// IsNameWithChangedCreated builds the name column header, which pairs with the created/changed
// sort helper written in each row's name cell.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (77,6)-(78,103) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// No Sortable key is given, so the Tags column has no sort key.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                    {
                        Text = "Tags",
                        Title = "Tags"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t                ");
#nullable restore
#line (80,22)-(82,70) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The sort key is a nested path, ordering rows by the name of each field's data type.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                    {
                        Sortable = "SearchFieldDataType.Name",
                        Text = "Data Type",
                        Title = "Data Type"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t                ");
#nullable restore
#line (84,22)-(86,93) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The d-none d-sm-table-cell classes hide this header on extra-small screens, as the matching
// description cell does, so columns stay aligned at every width.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                    {
                        Sortable = "Description",
                        Text = "Description",
                        Title = "Description",
                        Class = "text-left sortable d-none d-sm-table-cell align-top"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                    <th class=\"text-right\">\r\n                                        ");
#nullable restore
#line (90,43)-(92,89) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The tag action goes first and BatchDeleteRestore's actions are appended after it; Concat yields
// a sequence, so ToList turns it into the List the model holds.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart()
                    {
                        Actions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction> { Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags") }.Concat(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch")).ToList()
                    }));

#line default
#line hidden
#nullable disable
            // Rows are tracked by SearchFieldId, so every item needs a distinct id or ng-repeat
            // stops on duplicates; a row gets the "deleted" class only when IsDeleted is exactly
            // true, and checkIfCompleted's result is inserted as HTML.
            WriteLiteral("\r\n                                    </th>\r\n\t\t\t\t                </tr>\r\n\t\t\t                </thead>\r\n                            \r\n                            <tbody>\r\n                                <tr ng-repeat=\"searchField in $data track by searchField.SearchFieldId\" ng-class=\"{\'deleted\':(searchField.IsDeleted == true)}\">\r\n                                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                                        <span class=\"badge badge-danger\" ng-show=\"searchField.IsDeleted\" title=\"This Search Field is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                        <span class=\"badge badge-success\" ng-show=\"!searchField.IsDeleted\" title=\"This Search Field is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                                    </td>\r\n                                    <td>\r\n                                        <span ng-bind-html=\"checkIfCompleted(searchField)\"></span>\r\n                                        <a href=\"");
#nullable restore
#line (109,50)-(109,128) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Same route pattern as ItemHref, but bound to the row's SearchFieldId.
Write(Url.Action("SearchField", "Admin") + "/{{searchField.SearchFieldId}}");

#line default
#line hidden
#nullable disable
            WriteLiteral("\"> {{searchField.Name}}</a>\r\n                                        ");
#nullable restore
#line (110,41)-(110,89) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Passes the row variable and table-params names as plain strings, which the helper uses when
// building its markup.
Write(Html.CreatedChangedSort("searchField", "tableParams"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </td>\r\n                                    <td>\r\n                                        ");
#nullable restore
#line (113,41)-(116,45) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Each row shows its own Tags array while sharing the page-wide tag source.
Write(await Html.PartialAsync("Parts/Filters/TagButton", new Gallerel.WebClientCore.Models.Parts.TagsPart()
                    {
                        NgModel = "searchField.Tags",
                        JSManager = "selectDirectorTags"
                    }));

#line default
#line hidden
#nullable disable
            // data-boundary="window" lets the Bootstrap dropdown position against the window, so
            // it is not clipped by the scrolling table wrapper.
            WriteLiteral("\r\n                                    </td>\r\n                                    <td>\r\n                                        {{searchField.SearchFieldDataType.Name}}\r\n                                    </td>\r\n                                    <td class=\"d-none d-sm-table-cell\">\r\n                                        <div valrito-read-more valrito-text=\"{{searchField.Description}}\"></div>\r\n                                    </td>\r\n                                    <td class=\"table-col-action text-right align-middle\">\r\n                                        <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                        <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                            <a class=\"dropdown-item\" href=\"");
#nullable restore
#line (124,76)-(124,154) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The Edit entry points at the same URL as the name link, so both reach the same edit view.
Write(Url.Action("SearchField", "Admin") + "/{{searchField.SearchFieldId}}");

#line default
#line hidden
#nullable disable
            WriteLiteral("\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                            <div class=\"dropdown-divider\"></div>\r\n                                            ");
#nullable restore
#line (126,44)-(127,124) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Gets the entity name and the Angular expression for the row id, so its menu items can refer to
// the current search field.
Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("SearchField", "searchField.SearchFieldId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                            <div class=\"dropdown-divider\"></div>\r\n                                            ");
#nullable restore
#line (129,44)-(130,101) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// RowActionsPart gets the row variable name so its items act on the current row.
Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("searchField")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <span class=\"d-inline-block align-middle\">\r\n                                            ");
#nullable restore
#line (132,45)-(133,159) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Row and RowId tie each checkbox to its item, which the header's batch actions then act on as a
// selection.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart()
                    {
                        Row = "searchField",
                        RowId = "searchField.SearchFieldId"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </span>\r\n                                    </td>\r\n                                </tr>\r\n                            </tbody>\r\n                        </table>\r\n                    </div>\r\n                    ");
#nullable restore
#line (140,21)-(141,111) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// The label "Search Field" is the item name passed to the count part below the table.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Search Field")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    ");
#nullable restore
#line (145,6)-(146,123) 1 "Admin/SearchFields/SearchFieldsPartial.cshtml"
// Bound to the same tableData and numberOfItems as the table, so this notice and the table take
// turns rather than showing together.
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Search Fields", Id = "searchfields", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable
            // Closes the controller div opened at the start of the page.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework fills each RazorInject property before rendering; the default!
        /// initialisers only silence nullable warnings and hold no real value.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Url resolves the SearchField action on the Admin controller for every edit link on the
        /// page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html renders every partial through PartialAsync; its model type is dynamic to match the
        /// page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
