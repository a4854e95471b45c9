/*
 * Renders the roles administration fragment to HTML by writing fixed AngularJS-bound markup and
 * awaiting shared partial views one after another, so the output keeps page order: confirm modals,
 * a message panel, the filter bar, the table with its row actions, the pager count and the
 * no-results block. The markup and the partial models refer to scope names as plain strings
 * (filters, tableData, numberOfItems, tableParams, role, selectedRole), so they must match what
 * rolesController puts on its scope. Url and Html are injected properties that must be set before
 * ExecuteAsync runs, because it uses them to build links and render partials.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Abstractions;
    using Microsoft.AspNetCore.Mvc.ApplicationParts;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
#nullable restore
#line (1,9)-(8,2) "Admin/RolesPartial.cshtml"

    using System.Net;

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,9)-(11,1) "Admin/RolesPartial.cshtml"
using Gallerel.WebClientCore.Models;


#line default
#line hidden
#nullable disable
#nullable restore
#line (12,9)-(13,1) "Admin/RolesPartial.cshtml"
using Gallerel.WebClientCore.Extensions;


#line default
#line hidden
#nullable disable
#nullable restore
#line (14,9)-(15,1) "Admin/RolesPartial.cshtml"
using Gallerel.Libraries.Models.Generic;


#line default
#line hidden
#nullable disable
#nullable restore
#line (16,9)-(17,1) "Admin/RolesPartial.cshtml"
using Gallerel.Libraries.Core;


#line default
#line hidden
#nullable disable
#nullable restore
#line (18,9)-(19,1) "Admin/RolesPartial.cshtml"


#line default
#line hidden
#nullable disable
#nullable restore
#line (20,9)-(21,1) "Admin/RolesPartial.cshtml"
using Gallerel.Libraries.Authorization;


#line default
#line hidden
#nullable disable
#nullable restore
#line (22,9)-(23,1) "Admin/RolesPartial.cshtml"


#line default
#line hidden
#nullable disable
    /// <summary>
    /// Razor page with a dynamic model; the fragment reads nothing from the model, and all row data
    /// comes from the client-side scope.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Roles/RolesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Roles_RolesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page strictly in sequence; each partial is awaited before the next literal is
        /// written, so reordering these calls reorders the HTML.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Opens the container that binds everything below to rolesController; the closing tag
            // is written last, so every later block stays inside that controller's scope.
            WriteLiteral("<div ng-controller=\"rolesController\">\r\n\r\n    ");
#nullable restore
#line (2,6)-(4,1) "Admin/RolesPartial.cshtml"
      // The modal text interpolates selectedRole.Name on the client, so selectedRole must be set
      // on the scope before this modal is shown, or the name renders blank; Yes runs deleteRole()
      // on the same scope.
      Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
                     {
                         ConfirmModalId = "ConfirmModalDelete",
                         AriaLabelledBy = "confirmModal",
                         Title = "Confirm intent to Delete",
                         Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                         Text = "Are you sure you want to Delete Role: <strong>{{selectedRole.Name}}</strong>?",
                         YesClick = "deleteRole()"
                     }));

#line default
#line hidden
#nullable disable
            // Separator markup only; it keeps the two modals as siblings inside the controller
            // container.
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (16,6)-(18,1) "Admin/RolesPartial.cshtml"
      // Same pattern as the delete modal, with a distinct ConfirmModalId so the two dialogs can be
      // opened independently; confirming runs restoreRole().
      Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
                     {
                         ConfirmModalId = "ConfirmModalRestore",
                         AriaLabelledBy = "confirmModal",
                         Title = "Confirm intent to Restore",
                         Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                         Text = "Are you sure you want to Restore Role: <strong>{{selectedRole.Name}}</strong>?",
                         YesClick = "restoreRole()"
                     }));

#line default
#line hidden
#nullable disable
            // Whitespace before the message panel; the panel must stay inside the controller div
            // to see its scope.
            WriteLiteral("\r\n    ");
#nullable restore
#line (19,6)-(22,1) "Admin/RolesPartial.cshtml"
      // This panel is bound to the scope object named apiCalls, separate from the tableData object
      // that the table's own panel watches below.
      Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
                     {
                         JSManager = "apiCalls"
                     }));

#line default
#line hidden
#nullable disable
            // Opens the nested filter bar; the closing tags are written after the IncludeDeleted
            // partial.
            WriteLiteral(@"

    <div class=""n-filter-container bg-dark rounded-top"">
        <div class=""n-filter-bar"">
            <div class=""n-filter-grid"">
                <div class=""n-filter-item n-filter-text"">
                    ");
#nullable restore
#line (28,6)-(30,1) "Admin/RolesPartial.cshtml"
              // Both filter partials are given the same NgModel, filters, so the text filter and
              // the include-deleted switch edit one shared scope object.
              Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                                                       {
                                                           NgModel = "filters"
                                                       }));

#line default
#line hidden
#nullable disable
            // Closes the text-filter cell and opens the auto-width cell for the deleted switch.
            WriteLiteral(@"
                </div>
                <div class=""n-filter-item n-filter-auto"">
                    ");
#nullable restore
#line (33,6)-(36,1) "Admin/RolesPartial.cshtml"
              // Sets filters.includeDeleted, which the Is Deleted header and the matching row cell
              // both read through ng-if.
              Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                                                              {
                                                                  NgModel = "filters",
                                                                  DisplayName = "Roles"
                                                              }));

#line default
#line hidden
#nullable disable
            // Closes the filter bar's grid, bar and container in the same order they were opened.
            WriteLiteral(@"
                </div>
            </div>
        </div>
    </div>

    ");
#nullable restore
#line (41,6)-(44,1) "Admin/RolesPartial.cshtml"
      // Names numberOfItems as the loading-count variable; the same name drives the table's
      // ng-show and the no-results partial, so all three must use one spelling.
      Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
                     {
                         JSManager = "tableData",
                         ShowLoadingNumberOfItemsVariable = "numberOfItems"
                     }));

#line default
#line hidden
#nullable disable
            // The ng-hide class hides the table before AngularJS runs, and ng-show then reveals it
            // only once numberOfItems is above 0. For example, a count of 0 keeps it hidden while
            // the no-results block is shown instead.
            WriteLiteral(@"

    <div class=""ng-hide"" ng-show=""numberOfItems > 0"">
        <div class=""table-responsive"">
            <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light border border-top-0"" template-pagination=""custom-ng-table/pager.html"">
                <thead>
				    <tr>
					    ");
#nullable restore
#line (51,8)-(54,1) "Admin/RolesPartial.cshtml"
                // The header's NgIf must match the row cell's ng-if="filters.includeDeleted"; if
                // only one of them were shown, the header and body columns would shift out of
                // line.
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                                                           {
                                                               Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted"
                                                           }));

#line default
#line hidden
#nullable disable
            // Tab-and-newline spacing between header cells; it has no effect on layout.
            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (55,8)-(57,1) "Admin/RolesPartial.cshtml"
                // A header for the name column with the created/changed sort flag set; its row
                // cell below pairs the name link with the CreatedChangedSort output.
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                                                           {
                                                               IsNameWithChangedCreated = true
                                                           }));

#line default
#line hidden
#nullable disable
            // Spacing before the Description header.
            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (58,8)-(60,1) "Admin/RolesPartial.cshtml"
                // The Description header uses the same d-none d-sm-table-cell classes as its body
                // cell, so both hide together on extra-small screens.
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
                                                           {
                                                               Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top"
                                                           }));

#line default
#line hidden
#nullable disable
            // Rows are keyed by role.RoleId; duplicate RoleId values in $data would make
            // AngularJS's ng-repeat raise a duplicates error instead of rendering.
            WriteLiteral(@"

						<th></th>
				    </tr>
			    </thead>
                
                <tbody>
                    <tr ng-repeat=""role in $data track by role.RoleId"">
                        <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                            <span class=""badge badge-danger"" ng-show=""role.IsDeleted"" title=""This Role is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                            <span class=""badge badge-success"" ng-show=""!role.IsDeleted"" title=""This Role is available""><i class=""far fa-fw fa-check""></i> Available</span>
                        </td>
                        <td>
                            <a");
            // Starts an href built from two value pieces, as the trailing count of 2 says, and
            // closed by EndWriteAttribute.
            BeginWriteAttribute("href", " href=\"", 3677, "\"", 3728, 2);
#nullable restore
#line (83,37)-(83,65) "Admin/RolesPartial.cshtml"
// The server-resolved action URL is written encoded because it is marked non-literal. For example,
// if it resolves to /Admin/Role, the row with RoleId 7 links to /Admin/Role/7.
WriteAttributeValue("", 3684, Url.Action("Role", "Admin"), 3684, 28, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (83,65)-(83,80) "Admin/RolesPartial.cshtml"
// A literal piece written as is, so the {{role.RoleId}} placeholder reaches the browser intact for
// AngularJS to fill in.
WriteAttributeValue("", 3712, "/{{role.RoleId}}", 3712, 16, true);

#line default
#line hidden
#nullable disable
            // Closes the href attribute; the quote suffix given at BeginWriteAttribute is written
            // here.
            EndWriteAttribute();
            // The link text is also a client-side binding, shown only after AngularJS compiles the
            // row.
            WriteLiteral(">{{role.Name}}</a>\r\n                            ");
#nullable restore
#line (84,29)-(84,79) "Admin/RolesPartial.cshtml"
                       // Receives the row variable and the ng-table parameter names as strings,
                       // which must match the ng-repeat alias and ng-table="tableParams".
                       Write(Html.CreatedChangedSort("role", "tableParams"));

#line default
#line hidden
#nullable disable
            // data-boundary="window" on the toggle keeps the dropdown positioned against the
            // window rather than the scrolling table-responsive wrapper.
            WriteLiteral(@"
                        </td>
                        <td class=""d-none d-sm-table-cell"">
                            <div valrito-read-more valrito-text=""{{role.Description}}""></div>
                        </td>
                        <td class=""table-col-action text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">Action</button>
                            <div class=""dropdown-menu dropdown-menu-right"">
                                <a class=""dropdown-item""");
            // Same two-piece href as the name link, so Edit and the name open the same role page.
            BeginWriteAttribute("href", " href=\"", 4381, "\"", 4432, 2);
#nullable restore
#line (92,103)-(92,131) "Admin/RolesPartial.cshtml"
// Same encoded, server-resolved action path as the name link.
WriteAttributeValue("", 4388, Url.Action("Role", "Admin"), 4388, 28, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line (92,131)-(92,146) "Admin/RolesPartial.cshtml"
// Appends the literal, client-filled id segment.
WriteAttributeValue("", 4416, "/{{role.RoleId}}", 4416, 16, true);

#line default
#line hidden
#nullable disable
            // Ends the Edit link's href.
            EndWriteAttribute();
            // Closes the Edit link; the export item follows inside the same menu.
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                ");
#nullable restore
#line (93,33)-(96,1) "Admin/RolesPartial.cshtml"
          // The model gets the row variable name role, so the export item works on the row it
          // appears in.
          Write(await Html.PartialAsync("Export/ExportButton", new Gallerel.WebClientCore.Models.Parts.ExportButtonPart("role", true)));

#line default
#line hidden
#nullable disable
            // Divider between export and the diagram item.
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (98,33)-(101,1) "Admin/RolesPartial.cshtml"
          // Given the entity name Role and the client expression role.RoleId, from which it reads
          // the current row's id.
          Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("Role", "role.RoleId")));

#line default
#line hidden
#nullable disable
            // Divider before the delete/restore actions.
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (103,33)-(106,5) "Admin/RolesPartial.cshtml"
          // Protected is a client-side expression evaluated per row: for RoleId 0 it is true, so
          // that row gets ProtectedReason instead of a delete action; every other id gives false.
          Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("role")
                                                          {
                                                              Protected = "role.RoleId == 0",
                                                              ProtectedReason = "The Administrators Role can't be deleted."
                                                          }));

#line default
#line hidden
#nullable disable
            // Closes the menu, cell, row, body, table and responsive wrapper in nesting order; the
            // pager count stays inside the ng-show block.
            WriteLiteral(@"
                            </div>
                        </td>
                    </tr>
                </tbody>
            </table>
        </div>
        ");
#nullable restore
#line (113,9)-(116,1) "Admin/RolesPartial.cshtml"
   // The pagination count sits inside the ng-show block, so it is hidden along with the table when
   // numberOfItems is 0.
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Role")));

#line default
#line hidden
#nullable disable
            // Closes the ng-show block; the no-results part is placed outside it so it can show
            // when the table is hidden.
            WriteLiteral("\r\n    </div>\r\n\r\n     ");
#nullable restore
#line (118,7)-(121,1) "Admin/RolesPartial.cshtml"
// Reads the same tableData and numberOfItems names as the table's message panel, so the loading
// state and the empty state come from one source.
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart()
                            {
                                NgModel = "tableData",
                                DisplayName = "Roles",
                                Id = "roles",
                                NumberOfItems = "numberOfItems"
                            }));

#line default
#line hidden
#nullable disable
            // Closes the rolesController container opened at the start.
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by Razor's page activator from dependency injection before rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        /// <summary>
        /// Injected by the page activator like the other properties in this group.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Used to resolve the Role action for both row links; a null here would fail when the
        /// first href is written.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        /// <summary>
        /// Injected by the activator for view components.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        /// <summary>
        /// Injected by the activator for JSON serialization helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Used for every PartialAsync call and the CreatedChangedSort extension, so nearly all of
        /// the output depends on it being set.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
