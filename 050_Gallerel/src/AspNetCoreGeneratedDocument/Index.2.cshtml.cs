/*
 * Renders the log view list page: server-side code uses the ViewBag administrator flag to decide
 * which admin-only pieces to emit, and the rest is AngularJS markup bound to the
 * logViewsController scope, which fills the rows, filters and modals in the browser. Rendering
 * runs top to bottom in one async method, and each partial is awaited so its output lands in
 * markup order. Scope names such as selectedLogView, filters, tableData, numberOfItems and
 * selectDirectorTags tie the modals, filter bar, table and no-results panel together. The view
 * with LogViewId 0 is protected: row and batch delete show a reason instead, and its Edit link is
 * hidden.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Abstractions;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.ViewFeatures.Buffers;
    using Microsoft.AspNetCore.Mvc.Razor;
    #nullable restore
#line (1,2)-(2,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (2,8)-(3,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (3,8)-(4,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (4,8)-(5,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (5,8)-(6,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (6,8)-(7,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (7,8)-(8,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (8,8)-(9,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (9,8)-(10,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (10,8)-(11,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (11,8)-(12,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (12,8)-(13,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (13,8)-(14,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (14,8)-(15,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (15,8)-(16,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (16,8)-(17,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (17,8)-(18,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (18,8)-(19,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (19,8)-(20,1) "/_/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
    #pragma warning disable 1998
    /// <summary>
    /// The page model is dynamic and never read. The only server-side input is ViewBag, and the row
    /// data lives entirely in the client scope.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Log/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Log_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Builds the response by interleaving literal markup with awaited partial renders. The
        /// administrator flag is tested in four separate places: the modals, the Add button, the
        /// header action cell and the row action cell. The header and row tests must stay
        /// identical, or the action column will exist in one and not the other and the table will
        /// misalign.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            #nullable restore
#line 3 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// Sets the page title in ViewBag and picks the shared layout, so everything written below is
// placed inside that layout's body.
ViewBag.Title = "Log";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            // Opens the element that binds logViewsController. Every Angular expression below,
            // including those inside partials, resolves against that controller's scope, so all
            // page content must stay inside this div.
            WriteLiteral("\r\n\r\n\r\n<div ng-controller=\"logViewsController\">\r\n\r\n    ");
            #nullable restore
#line 9 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// Delete confirmation dialog. The braces in Text are an Angular expression left for the browser,
// so the name shown is whatever selectedLogView holds when the dialog opens. The row action menu
// is given setSelectedLogView(messageView) as its selection call, which is how selectedLogView
// comes to point at a row.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to delete Log View: <strong>{{selectedLogView.Name}}</strong>?",
    YesClick = "deleteLogView()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            #nullable restore
#line 19 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// The flag is read from a dynamic ViewBag, so the controller must set currentUserIsAdministrator
// to a bool before this page renders. Non-administrators get none of the selection modals.
if (ViewBag.currentUserIsAdministrator)
{
    // Modals behind the batch actions. ItemHref appends an Angular placeholder to the server-built
    // LogView URL, so each item link is completed in the browser. These modals share the
    // selectDirectorTags manager with the tag filter and the row tag buttons.
    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Log View", null)
    {
        ItemHref = Url.Action("LogView", "Log") + "/{{item.id}}",
        ShowTags = true,
        SelectDirector = "selectDirectorTags"
    }));
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
            #nullable restore
#line 22 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// Duplicate dialog driven by the duplicateManager object in scope. Its title reads
// selectedLogView.Name, so it shows whatever view selectedLogView currently holds rather than
// taking a row directly.
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal
{
    ModalId = "DuplicateModal",
    AriaLabelledBy = "duplicateModal",
    Title = "Duplicate Log View: {{selectedLogView.Name}}",
    Text = "Log View",
    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
    JSManager = "duplicateManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
            #nullable restore
#line 32 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// Shows API messages from the defaultConnection manager, separate from the table's own loading and
// error panel further down.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
{
    JSManager = "defaultConnection"
}));

#line default
#line hidden
#nullable disable
            // Filter bar. The text filter here and the tag filter below both bind NgModel to the
            // same filters object, so both write into one scope object rather than two.
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            #nullable restore
#line 39 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            #nullable restore
#line 42 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
               // Multi-select tag filter: IsMultiple lets several tags be chosen at once.
               // SelectDirector names the same selectDirectorTags manager used by the row tag
               // buttons and the batch modals, so all three use one shared manager.
               Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart
               {
                   NgModel = "filters",
                   SelectDirector = "selectDirectorTags",
                   IsMultiple = true
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
            #nullable restore
#line 48 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                // Only administrators see the Add button.
                if (ViewBag.currentUserIsAdministrator)
                { 

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"n-filter-item n-filter-auto n-filter-end\">\r\n                        <a");
            // Builds the Add link from the Admin controller's LogView action with no id, whereas
            // the row Edit link appends an id to the same action.
            BeginWriteAttribute("href", " href=\"", 2629, "\"", 2666, 1);
            WriteAttributeValue("", 2636, 
#nullable restore
#line 50 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                  Url.Action("LogView", "Admin")

#line default
#line hidden
#nullable disable
            , 2636, 30, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"btn btn-secondary\"><i class=\"fa fa-plus\"></i> Add Log View</a>\r\n                    </div>\r\n");
#nullable restore
#line 52 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            #nullable restore
#line 55 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// Loading and error panel for the table. It reports through the tableData manager and the
// numberOfItems variable, the same variable that decides below whether the table is shown.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
{
    JSManager = "tableData",
    ShowLoadingNumberOfItemsVariable = "numberOfItems"
}));

#line default
#line hidden
#nullable disable
            // The ng-hide class keeps the table hidden from first paint until Angular evaluates
            // ng-show. While numberOfItems is 0 or not yet loaded, the user sees only the loading
            // state or the no-results panel. ng-table binds to tableParams in scope, which drives
            // paging and sorting.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\"");
            BeginWriteAttribute("class", " class=\"", 3175, "\"", 3326, 7);
            WriteAttributeValue("", 3183, "table", 3183, 5, true);
            WriteAttributeValue(" ", 3188, "table-hover", 3189, 12, true);
            WriteAttributeValue(" ", 3200, "table-sm", 3201, 9, true);
            WriteAttributeValue(" ", 3209, "table-sm-header-light", 3210, 22, true);
            WriteAttributeValue(" ", 3231, "border", 3232, 7, true);
            WriteAttributeValue(" ", 3238, "border-top-0", 3239, 13, true);
            // Only this last class value varies: administrators get action-column, and everyone
            // else gets an empty string, which adds nothing to the fixed class list.
            WriteAttributeValue(" ", 3251, 
#nullable restore
#line 59 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                           ViewBag.currentUserIsAdministrator ? "action-column" : ""

#line default
#line hidden
#nullable disable
            , 3252, 74, false);
            EndWriteAttribute();
            WriteLiteral(" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            #nullable restore
#line 62 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                   // Name header cell; the part works out its own header content from
                   // IsNameWithChangedCreated.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t    ");
            #nullable restore
#line 63 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags", Class = "text-left align-top" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t    ");
            #nullable restore
#line 64 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                   // Sortable names the field ng-table sorts on when this header is clicked. The
                   // d-none d-sm-table-cell classes hide the column on extra-small screens and
                   // must match the description cell in each row, or header and body lose
                   // alignment on narrow screens.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        \r\n");
            #nullable restore
#line 66 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                         // Admin-only header cell holding the with-selected controls. It must stay
                         // gated by the same test as the row action cell below.
                         if (ViewBag.currentUserIsAdministrator)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <th class=\"text-right\">\r\n");
            #nullable restore
#line 70 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                 // Batch actions offered on selected rows: tag management first,
                                 // then the delete and restore pair from BatchDeleteRestore. Its
                                 // message repeats the row-level protected reason, so the admin
                                 // view is explained the same way in both places.
                                 var batchActions = new List<WithSelectedAction> { WithSelectedAction.BatchManageTags("batch.tags") };
                                batchActions.AddRange(WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", null, true, "The Admin Log View can't be deleted."));

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
            #nullable restore
#line 72 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                           // Renders the with-selected header from the list just built. Rows take
                           // part in it through the checkbox rendered in each row's action cell.
                           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart() { Actions = batchActions }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </th>\r\n");
            #nullable restore
#line 74 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                        }

#line default
#line hidden
#nullable disable
            // ng-repeat walks $data, the rows ng-table supplies for the current page. Tracking by
            // LogViewId needs ids to be unique across rows, because AngularJS raises a
            // duplicate-key error when two rows share one.
            WriteLiteral("\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"messageView in $data track by messageView.LogViewId\">\r\n                        <td class=\"table-col-break-all\">\r\n\t\t\t\t\t\t    ");
            #nullable restore
#line 81 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                       // Name cell. The helper receives the injected scoped settings, the LogView
                       // permission object type, the row variable name and the Angular id
                       // placeholder, so the link it produces is completed per row in the browser.
                       Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.LogView, "messageView", "{{messageView.LogViewId}}", null, null, "LogView"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </td>\r\n\r\n                        <td>\r\n                            ");
            #nullable restore
#line 85 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                       // Tags for the row, shown as buttons tied to selectDirectorTags, the same
                       // manager the tag filter uses.
                       Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart { NgModel = "messageView.Tags", Id = "LogViewTags", JSManager = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable
            // The description cell carries the same responsive classes as its header so the two
            // hide together; valrito-read-more receives the text through interpolation.
            WriteLiteral("\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{messageView.Description}}\"></div>\r\n                        </td>\r\n");
            #nullable restore
#line 90 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                         // Admin-only action cell, paired with the header cell above.
                         if (ViewBag.currentUserIsAdministrator)
                        {  

#line default
#line hidden
#nullable disable
            // data-boundary="window" makes the Bootstrap dropdown position against the window
            // instead of the table-responsive wrapper, which would otherwise clip the menu in
            // short tables.
            WriteLiteral("                            <td class=\"text-right align-middle\">\r\n                                <div class=\"btn-group\">\r\n                                    <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                    <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                        <a class=\"dropdown-item\"");
            // Show link: the server supplies the Log controller's LogView URL and Angular appends
            // the id, so row 7 gets that URL followed by /7. Show has no ng-show, so even the
            // protected view with id 0 keeps it.
            BeginWriteAttribute("href", " href=\"", 6790, "\"", 6852, 2);
            WriteAttributeValue("", 6797, 
#nullable restore
#line 95 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                                                                                          Url.Action("LogView", "Log")

#line default
#line hidden
#nullable disable
            , 6797, 29, false);
            WriteAttributeValue("", 6826, "/{{messageView.LogViewId}}", 6826, 26, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-magnifying-glass\"></i> Show</a>\r\n                                        <a class=\"dropdown-item\" ng-show=\"messageView.LogViewId>0\"");
            // Edit is hidden by ng-show unless LogViewId is above 0. For the id-0 view, only Show,
            // Duplicate and the row actions remain in the menu.
            BeginWriteAttribute("href", " href=\"", 7008, "\"", 7072, 2);
            WriteAttributeValue("", 7015, 
#nullable restore
#line 96 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                                                                                                                              Url.Action("LogView", "Admin")

#line default
#line hidden
#nullable disable
            , 7015, 31, false);
            WriteAttributeValue("", 7046, "/{{messageView.LogViewId}}", 7046, 26, true);
            EndWriteAttribute();
            // Duplicate passes the row object straight to duplicateSelectedLogView. The divider
            // after it uses the same LogViewId>0 test, so the id-0 view is not left with a stray
            // separator.
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" ng-click=\"duplicateSelectedLogView(messageView)\"><i class=\"fal fa-fw fa-clone\"></i> Duplicate</a>\r\n                                        <div class=\"dropdown-divider\" ng-show=\"messageView.LogViewId>0\"></div>\r\n                                        ");
            #nullable restore
#line 101 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                   // The MapifyMermaidDropdownMenuPart entries get the same NgShow
                                   // test, so they are also absent for the view with id 0.
                                   Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("LogView", "messageView.LogViewId") { NgShow = "messageView.LogViewId>0" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        <div class=""dropdown-divider""></div>
                                        ");
            #nullable restore
#line 103 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                                   // Per-row actions. SetSelected is the scope call that makes
                                   // this row selectedLogView, which the delete confirmation
                                   // reads. Protected marks the id-0 row, so delete is withheld
                                   // and ProtectedReason is shown instead. ShowRestore false
                                   // leaves restore out of the row menu, although batch restore is
                                   // still offered in the header.
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("messageView")
                                   {
                                       SetSelected = "setSelectedLogView(messageView)",
                                       Protected = "messageView.LogViewId==0",
                                       ProtectedReason = "The Admin Log View can't be deleted.",
                                       ShowRestore = false
                                   }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
            #nullable restore
#line 110 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                               // Selection checkbox keyed by LogViewId, feeding the with-selected
                               // header's batch actions.
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart { Row = "messageView", RowId = "messageView.LogViewId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n                            </td>\r\n");
            #nullable restore
#line 113 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            #nullable restore
#line 118 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
   // The pagination count sits inside the ng-show block, so it disappears along with the table
   // when there are no items.
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Log View")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n\r\n    ");
            #nullable restore
#line 121 "/_/Gallerel.WebClientCore/Views/Log/Index.cshtml"
// The no-results panel sits outside the ng-show block and is bound to tableData, so it stays in
// the page while the table above is hidden.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Log Views", Id = "logviews"}));

#line default
#line hidden
#nullable disable
            // Closes the controller div, which must enclose every scope-bound element above.
            WriteLiteral("\r\n\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Scoped settings, filled in by dependency injection before ExecuteAsync runs. The name
        /// cell passes its Settings to NameViewEditUrl.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// URL helper that builds every server-side link on the page. Angular placeholders are
        /// appended to its output rather than passed to it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// HTML helper that renders each partial and the name cell.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
