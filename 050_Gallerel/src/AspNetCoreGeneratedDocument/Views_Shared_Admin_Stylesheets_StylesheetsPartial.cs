/*
 * Renders the stylesheet list page inside the AngularJS stylesheetsController scope. It writes, in
 * order: delete and restore confirm dialogs, a message panel, a filter bar, a sortable ng-table of
 * stylesheets with a per-row action menu, a pagination count, and a no-results panel. The server
 * mostly builds partials whose string properties are client-side scope names or Angular
 * expressions (filters, tableData, numberOfItems, tableParams, selectedStylesheet,
 * stylesheet.IsSystem). The names written here must therefore match the controller's scope
 * exactly. Rows are repeated in the browser from $data, and the server's only per-row contribution
 * is the URL prefix from Url.Action.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Gallerel;
    using global::Gallerel.WebClientCore.Extensions;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Stylesheets_StylesheetsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        /// <summary>
        /// Alternates WriteLiteral with awaited Html.PartialAsync calls. Each partial is awaited
        /// and written before the next literal, which keeps the output in page order.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div ng-controller=\"stylesheetsController\">\r\n\r\n    ");
            // The Text holds {{selectedStylesheet.Name}}, which the server passes through
            // untouched for Angular to interpolate. selectedStylesheet therefore has to be set in
            // scope before this dialog opens, or the name shows empty. YesClick names
            // deleteStylesheet() as the controller function to run on confirmation.
            Write(
#nullable restore
#line 3 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
          await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal(){ConfirmModalId="ConfirmModalDelete", AriaLabelledBy="confirmModal", Title="Confirm intent to Delete", Icon="<i class=\"far fa-fw fa-trash-can\"></i>", Text="Are you sure you want to Delete Stylesheet: <strong>{{selectedStylesheet.Name}}</strong>?", YesClick="deleteStylesheet()"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    ");
            // Same shape as the delete dialog with its own ConfirmModalId, so the two dialogs are
            // separate elements that can be opened independently. Confirming calls
            // restoreStylesheet().
            Write(
#nullable restore
#line 5 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
          await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal(){ConfirmModalId="ConfirmModalRestore", AriaLabelledBy="confirmModal", Title="Confirm intent to Restore", Icon="<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text="Are you sure you want to Restore Stylesheet: <strong>{{selectedStylesheet.Name}}</strong>?", YesClick="restoreStylesheet()"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    ");
            // This panel reports through the apiCalls manager, separate from the tableData manager
            // used by the table panel below. Action results and list-loading messages therefore
            // appear in different places.
            Write(
#nullable restore
#line 7 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
          await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel(){JSManager="apiCalls"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            // The text filter and the include-deleted toggle both bind to the same filters object.
            // filters.includeDeleted is what the header and row ng-if expressions below read.
            Write(
#nullable restore
#line 12 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
               await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart(){NgModel = "filters"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            Write(
#nullable restore
#line 15 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
               await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart(){NgModel = "filters", DisplayName = "Stylesheets"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            // Shares numberOfItems with the ng-show on the table and with the no-results panel, so
            // all three react to the same count.
            Write(
#nullable restore
#line 21 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
          await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel(){JSManager="tableData", ShowLoadingNumberOfItemsVariable="numberOfItems"})

#line default
#line hidden
#nullable disable
            );
            // The ng-hide class keeps the table hidden before Angular evaluates anything; ng-show
            // removes it once numberOfItems > 0. With 0 or an undefined count the table stays
            // hidden.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            // This header cell renders only when filters.includeDeleted is set. That must match
            // the ng-if on the first row cell, or the header and body columns shift by one.
            Write(
#nullable restore
#line 27 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                 await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart(){Sortable="IsDeleted", Text="", Title="Is Deleted", NgIf="filters.includeDeleted"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            // The name column header uses the combined changed/created sort mode instead of a
            // single Sortable field.
            Write(
#nullable restore
#line 28 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                 await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart(){IsNameWithChangedCreated=true})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(
#nullable restore
#line 29 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                 await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart(){Sortable="TemplateType", Text="Type", Title="Type"})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            // The Description header is hidden below the sm breakpoint. The row cell has the same
            // d-none d-sm-table-cell classes, so the columns stay aligned on narrow screens.
            Write(
#nullable restore
#line 30 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                 await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart(){Sortable="Description", Text="Description", Title="Description", Class="text-left sortable d-none d-sm-table-cell align-top"})

#line default
#line hidden
#nullable disable
            );
            // Rows are tracked by StylesheetId, so two items with the same id make ng-repeat fail
            // with a duplicate-key error. The deleted row class uses loose equality with true. The
            // empty th matches the action column.
            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"stylesheet in $data track by stylesheet.StylesheetId\" ng-class=\"{'deleted' :(stylesheet.IsDeleted == true)}\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"stylesheet.IsDeleted\" title=\"This Stylesheet is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!stylesheet.IsDeleted\" title=\"This Stylesheet is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
            // The href is built from two parts: the server-side Url.Action route for
            // Admin/Stylesheet and a literal suffix Angular fills per row. For example, if
            // Url.Action yields "/Admin/Stylesheet" and the row id is 42, the link becomes
            // "/Admin/Stylesheet/42".
            BeginWriteAttribute("href", " href=\"", 3945, "\"", 4014, 2);
            WriteAttributeValue("", 3952, 
#nullable restore
#line 40 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                     Url.Action("Stylesheet", "Admin")

#line default
#line hidden
#nullable disable
            , 3952, 34, false);
            WriteAttributeValue("", 3986, "/{{stylesheet.StylesheetId}}", 3986, 28, true);
            EndWriteAttribute();
            WriteLiteral(">{{stylesheet.Name}}</a>\r\n");
            // The badge starts hidden with ng-hide and appears only for rows whose IsSystem is
            // truthy. data-testid gives tests a stable hook that doesn't depend on the text.
            WriteLiteral("                            <span class=\"badge badge-secondary ml-1 ng-hide\" ng-show=\"stylesheet.IsSystem\" data-testid=\"shipped-badge\" title=\"Shipped by Gallerel with an Alarm Plugin: read and clone only, never edited or deleted. Upgrades update it in place.\">\r\n                                <i class=\"far fa-fw fa-lock\"></i> Shipped\r\n                            </span>\r\n                            ");
            // Both arguments are client-side names that must match the ng-repeat variable
            // "stylesheet" and the ng-table attribute "tableParams" used in this table.
            Write(
#nullable restore
#line 46 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                                                               Html.CreatedChangedSort("stylesheet", "tableParams")

#line default
#line hidden
#nullable disable
            );
            // The icon uses ng-bind-html because getIcon returns markup, while the name uses
            // ng-bind and is inserted as text. data-boundary="window" lets the action menu
            // position itself against the window rather than the table's scroll container.
            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            <span class=\"text-black-50\" ng-bind-html=\"stylesheetTemplateTypeHelper.getIcon(stylesheet.TemplateType)\"></span> <span ng-bind=\"stylesheetTemplateTypeHelper.getName(stylesheet.TemplateType)\"></span>\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{stylesheet.Description}}\"></div>\r\n                        </td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
            // Builds the same URL as the name link, so Edit and clicking the name open the same
            // page.
            BeginWriteAttribute("href", " href=\"", 5510, "\"", 5579, 2);
            WriteAttributeValue("", 5517, 
#nullable restore
#line 58 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                                       Url.Action("Stylesheet", "Admin")

#line default
#line hidden
#nullable disable
            , 5517, 34, false);
            WriteAttributeValue("", 5551, "/{{stylesheet.StylesheetId}}", 5551, 28, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
            // Receives the entity name and an Angular expression for the row id, evaluated per row
            // in the browser.
            Write(
#nullable restore
#line 60 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                           await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart",
                                    new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("Stylesheet",  "stylesheet.StylesheetId" ))

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
            // Protected is an expression evaluated per row, so the same IsSystem flag that shows
            // the Shipped badge also marks the row's delete action as protected, with
            // ProtectedReason as the explanation.
            Write(
#nullable restore
#line 63 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
                           await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("stylesheet"){Protected="stylesheet.IsSystem", ProtectedReason="Shipped by Gallerel: can't be deleted."})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            // Sits inside the ng-show container, so the count hides together with the table when
            // numberOfItems is 0.
            Write(
#nullable restore
#line 69 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
         await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Stylesheet"))

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n    </div>\r\n     ");
            // Placed outside the ng-show container so it can still show when the table is hidden.
            // It reads the same tableData and numberOfItems as the panels above.
            Write(
#nullable restore
#line 71 "/Views/Shared/Admin/Stylesheets/StylesheetsPartial.cshtml"
      await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart(){NgModel="tableData", DisplayName="Stylesheets", Id="stylesheets", NumberOfItems="numberOfItems"})

#line default
#line hidden
#nullable disable
            );
            // Closes the stylesheetsController element. Every Angular expression above is
            // evaluated inside that controller's scope.
            WriteLiteral("    \r\n</div>");
        }
        /// <summary>
        /// These properties are filled from the request's services when the page is activated; Url
        /// and Html are the ones ExecuteAsync calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
