/*
 * Renders the policies admin page as HTML whose behaviour is supplied in the browser by an
 * AngularJS controller named policiesController. ExecuteAsync writes the page strictly top to
 * bottom: literal markup, pieced-together href attributes and awaited partial views, so moving a
 * call moves its markup. Many strings handed to the partials and helpers are AngularJS expressions
 * or scope names (filters, tableParams, tableData, numberOfItems, selectedPolicy, policy), so they
 * must match what that controller defines. The framework fills the injected Url and Html helpers
 * before ExecuteAsync runs.
 */
#pragma warning restore 1591

namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    #line (1,2)-(1,34) 1 "Views/Admin/Policies.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (2,2)-(2,49) 2 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (3,2)-(3,57) 3 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (4,2)-(4,54) 4 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (5,2)-(5,40) 5 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (6,2)-(6,46) 6 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (7,2)-(7,46) 7 "Views/Admin/Policies.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (8,2)-(8,43) 8 "Views/Admin/Policies.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (9,2)-(9,63) 9 "Views/Admin/Policies.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
    #nullable disable

    #nullable restore
    #line (10,2)-(10,34) 10 "Views/Admin/Policies.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
    #nullable disable

    /// <summary>
    /// The Identifier value is the app-relative path under which this page is registered, so it
    /// must match the path that view lookup for the Admin Policies view resolves to.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Policies.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Policies : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in document order; each await finishes one partial view before the next
        /// literal is written, so output order never depends on timing.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (11,2)-(66,1) 6 "Views/Admin/Policies.cshtml"

    // The shared layout reads ViewBag.Title, and setting Layout makes everything this method
    // writes the body that the layout places.
    ViewBag.Title = "Policies";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
            #nullable disable
            // Opens the div that sets the ng-controller scope; it is closed only by the final
            // literal, so every binding in between resolves against policiesController.
            WriteLiteral("\r\n\r\n<div ng-controller=\"policiesController\">\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-paperclip\"></i> Policies\r\n            <div class=\"small\">Manage Policies</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <a class=\"btn btn-success\"");
            // The href is written in pieces: begin with its prefix and a value count of 1, write
            // that one value, then end, which writes the closing quote.
            BeginWriteAttribute("href", " href=\"", 429, "\"", 465, 1);
#nullable restore
#line (12,119)-(12,155) 6 "Views/Admin/Policies.cshtml"
// Called with no id, this action URL opens the add form; the edit links below reuse the same URL
// with the policy id appended. The false flag marks a computed value, so it is HTML-encoded.
WriteAttributeValue("", 436, Url.Action("Policy","Admin"), 436, 29, false);

#line default
#line hidden
            #nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Add Policy\">\r\n                <i class=\"far fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add Policy</span>\r\n            </a>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n\r\n    ");
#nullable restore
#line (19,6)-(25,6) 6 "Views/Admin/Policies.cshtml"
// The delete and restore dialogs share one partial and differ by ConfirmModalId. Text is resolved
// by AngularJS from selectedPolicy, and YesClick is the scope function the Yes button runs.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
    {
        ConfirmModalId = "ConfirmModalDelete",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Delete",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        Text = "Are you sure you want to Delete Policy: <strong>{{selectedPolicy.Name}}</strong>?",
        YesClick = "deletePolicy()",
    }));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (27,6)-(33,6) 6 "Views/Admin/Policies.cshtml"
// Same dialog as the one above, but its Yes button calls restorePolicy() on the controller scope.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
    {
        ConfirmModalId = "ConfirmModalRestore",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Restore",
        Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
        Text = "Are you sure you want to Restore Policy: <strong>{{selectedPolicy.Name}}</strong>?",
        YesClick = "restorePolicy()",
    }));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (35,6)-(40,6) 6 "Views/Admin/Policies.cshtml"
// Shows messages for the scope object named apiCalls, which is separate from tableData, the object
// whose loading state the table panel further down reports.
Write(await Html.PartialAsync("Panels/ApiMessagePanel",
                new ApiMessagePanel
                {
                    JSManager = "apiCalls"
                }
            ));

#line default
#line hidden
            #nullable disable
            WriteLiteral(@"

    <div class=""n-filter-container bg-dark rounded-top"">
        <div class=""n-filter-bar"">
            <div class=""n-filter-grid"">
                <div class=""n-filter-item n-filter-text"">
                    ");
#nullable restore
#line (48,22)-(52,22) 6 "Views/Admin/Policies.cshtml"
               // Text filter bound to the scope object filters; the include-deleted toggle below
               // writes into the same object.
               Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart()
                    {
                        NgModel = "filters"
                    }
                ));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line (55,22)-(59,22) 6 "Views/Admin/Policies.cshtml"
               // Sets filters.includeDeleted, the flag that the NgIf of the Is Deleted header and
               // the ng-if of the matching row cell both read.
               Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted",
                        new IncludeDeletedPart
                        {
                            NgModel = "filters", DisplayName = "Policies"

                        }
                    ));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line (67,6)-(73,6) 6 "Views/Admin/Policies.cshtml"
// Reports loading for tableData and writes numberOfItems, which decides whether the table or the
// no-results panel is shown.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
    {
       JSManager = "tableData",
       ShowLoadingNumberOfItemsVariable = "numberOfItems"
    }
));

#line default
#line hidden
            #nullable disable
            // The ng-hide class keeps the table hidden until AngularJS evaluates ng-show, so an
            // empty table does not flash before data arrives.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" data-ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
#nullable restore
#line (79,22)-(81,22) 6 "Views/Admin/Policies.cshtml"
               // The header NgIf and the row cell ng-if test the same flag, so header and body
               // cells stay aligned; changing one without the other shifts every column.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                        {
                            Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted"
                        })
                    );

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (82,24)-(84,22) 6 "Views/Admin/Policies.cshtml"
               // Header for the name column, whose rows also show created and changed sorting
               // through CreatedChangedSort with the same tableParams.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                        {
                            IsNameWithChangedCreated = true
                        })
                    );

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (85,26)-(87,22) 6 "Views/Admin/Policies.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                        {
                            Sortable = "Description", Text = "Description", Title = "Description"
                        })
                    );

#line default
#line hidden
            #nullable disable
            // Rows are keyed by policy.PolicyId, so two rows with the same id make ng-repeat raise
            // a duplicates error. The 230px empty header sits above the action column.
            WriteLiteral(@"

						<th style=""width:230px;""></th>
				    </tr>
			    </thead>
                
                <tbody>
                    <tr ng-repeat=""policy in $data track by policy.PolicyId"">
                        <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                            <span class=""badge badge-danger"" ng-show=""policy.IsDeleted"" title=""This Policy is deleted"">
                                <i class=""fal fa-fw fa-trash-can""></i> Deleted
                            </span>
                            <span class=""badge badge-success"" ng-show=""!policy.IsDeleted"" title=""This Policy is available"">
                                <i class=""far fa-fw fa-check""></i> Available
                            </span>
                        </td>
                        <td>
                            <a");
            // Two values: the encoded action URL, then the literal "/{{policy.PolicyId}}" written
            // unencoded (true flag) so AngularJS can interpolate it. For example, if Url.Action
            // yields /Admin/Policy, the browser ends up with /Admin/Policy/42 for a policy with id
            // 42.
            BeginWriteAttribute("href", " href=\"", 4607, "\"", 4663, 2);
#nullable restore
#line (102,124)-(102,160) 6 "Views/Admin/Policies.cshtml"
WriteAttributeValue("", 4614, Url.Action("Policy","Admin"), 4614, 29, false);

#line default
#line hidden
            #nullable disable
            WriteAttributeValue("", 4643, "/{{policy.PolicyId}}", 4643, 20, true);
            EndWriteAttribute();
            WriteLiteral(">{{policy.Name}}</a>\r\n                            ");
#nullable restore
#line (103,29)-(103,73) 6 "Views/Admin/Policies.cshtml"
                       // Gets the row variable name and the ng-table parameter name as strings;
                       // both must match the ng-repeat and ng-table attributes above.
                       Write(Html.CreatedChangedSort("policy", "tableParams"));

#line default
#line hidden
            #nullable disable
            WriteLiteral(@"
                        </td>
                        <td>
                            <div valrito-read-more valrito-text=""{{policy.Description}}"" class=""align-middle""></div>
                        </td>
                        <td class=""table-col-action text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                                Action
                            </button>

                            <div class=""dropdown-menu dropdown-menu-right"">
                                <a class=""dropdown-item dropdown-item-link""");
            // Same two-part edit link as the name link; only the prefix differs, since it carries
            // a line break and indentation.
            BeginWriteAttribute("href", "\r\n                                    href=\"", 5397, "\"", 5490, 2);
#nullable restore
#line (111,36)-(111,72) 6 "Views/Admin/Policies.cshtml"
WriteAttributeValue("", 5441, Url.Action("Policy","Admin"), 5441, 29, false);

#line default
#line hidden
            #nullable disable
            WriteAttributeValue("", 5470, "/{{policy.PolicyId}}", 5470, 20, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                </a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (114,34)-(114,121) 6 "Views/Admin/Policies.cshtml"
                           // Gets the entity name and an AngularJS expression for the row's id,
                           // evaluated per row in the browser.
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Policy", "policy.PolicyId")));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (116,34)-(116,110) 6 "Views/Admin/Policies.cshtml"
                           // Gets the ng-repeat variable name, so renaming policy in ng-repeat
                           // means changing this and the other "policy" strings too.
                           Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("policy")));

#line default
#line hidden
            #nullable disable
            WriteLiteral(@"
                            </div>
                        </td>
                    </tr>
                </tbody>
            </table>
        </div>
        ");
#nullable restore
#line (122,10)-(122,97) 6 "Views/Admin/Policies.cshtml"
   // Sits inside the numberOfItems > 0 block, so the page count is shown only when there are
   // results.
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Policy")));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n    </div>\r\n    ");
#nullable restore
#line (124,6)-(130,6) 6 "Views/Admin/Policies.cshtml"
// Placed outside the results block and driven by the same tableData and numberOfItems names, so it
// covers the empty case the table hides.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart
        {
            NgModel = "tableData", DisplayName = "Policies", Id = "policies",
            NumberOfItems = "numberOfItems"
        }
    ));

#line default
#line hidden
            #nullable disable
            // Closes the controller div opened at the start of the page.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are set from dependency injection when the page is
        /// activated, before ExecuteAsync; the default! initializers only satisfy nullability.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds the add and edit policy links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Renders every partial and CreatedChangedSort; typed over dynamic to match the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
