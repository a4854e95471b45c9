/*
 * Builds the Claims admin page as markup for an AngularJS claimsController: it sets the title and
 * layout, then writes literal HTML and partial views in page order. The server only shapes the
 * page; listing, editing, deleting and restoring run through the controller's scope, which every
 * ng- attribute below reads. Shared scope names tie the pieces together. filters drives the filter
 * bar and the Is Deleted column, and tableParams and $data feed the table. editing and
 * editingPristine hold per-row edit state keyed by ClaimId, selectedClaim feeds both confirm
 * modals, and tableData with numberOfItems drive the loading panel and the empty result.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Abstractions;
    using global::Microsoft.AspNetCore.Mvc.ActionConstraints;
    using global::Microsoft.AspNetCore.Mvc.Filters;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
#nullable restore
#line (4,2)-(4,21) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Newtonsoft.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,23) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,26) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,29) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,27) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,38) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,34) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,2)-(12,36) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,28) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (14,2)-(14,52) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (15,2)-(15,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (16,2)-(16,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (17,2)-(17,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (18,2)-(18,45) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line (19,2)-(19,29) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (20,2)-(20,56) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (21,2)-(21,49) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (22,2)-(22,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (23,2)-(23,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (24,2)-(24,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (25,2)-(25,34) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (26,2)-(26,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (27,2)-(27,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (28,2)-(28,37) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (29,2)-(29,51) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line (30,2)-(30,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (31,2)-(31,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line (32,2)-(32,37) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line (33,2)-(33,38) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line (34,2)-(34,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (35,2)-(35,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (36,2)-(36,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (37,2)-(37,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line (39,2)-(39,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (40,2)-(40,41) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line (41,2)-(41,43) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (42,2)-(42,56) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (43,2)-(43,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (44,2)-(44,59) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (45,2)-(45,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (46,2)-(46,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (47,2)-(47,70) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (48,2)-(48,43) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (72,2)-(72,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line (73,2)-(73,44) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Abstractions;
#line default
#line hidden
#line (73,46)-(73,51) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Controllers;

#line default
#line hidden
#nullable disable
using Gallerel.WebClientCore.Models.Parts;

    /// <summary>
    /// The Identifier metadata maps this class to /Views/Admin/Claims.cshtml, which is the path
    /// view lookup resolves. CreateNewOnMetadataUpdate makes hot reload swap in a new type instead
    /// of patching this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Claims.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Claims : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in document order into the response buffer. Each Write of an
        /// awaited PartialAsync inserts that partial's HTML at that point without encoding it
        /// again, while WriteLiteral copies fixed text as it stands, so moving a call moves its
        /// markup.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // ViewBag is shared with the layout, which renders after this body finishes, so any
            // use of the title there sees this value.
            ViewBag.Title = "Claims";
            
            #nullable restore
#line (3,2)-(5,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
// The layout wraps the body written below; without it the page would go out as a bare fragment
// without the shared page shell.
Layout = "~/Views/Shared/_Layout.cshtml"; 

#line default
#line hidden
#nullable disable

            // Everything up to the closing div at the end sits inside
            // ng-controller="claimsController". Each binding below, including those inside the
            // modal texts, therefore resolves against that one controller's scope.
            WriteLiteral("\r\n\r\n<div ng-controller=\"claimsController\">\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-paperclip\"></i> Claims\r\n            <div class=\"small\">Manage Claims</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <div class=\"btn btn-success\" ng-click=\"addClaim()\" title=\"Add Claim\">\r\n                <i class=\"far fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add Claim</span>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n\r\n    ");
            // The delete modal's Text holds two blocks that never show together: one when
            // activePolicies(selectedClaim) has entries, one when it has none. YesDisabled repeats
            // the same test, so the blocking message and the disabled Yes button always agree;
            // change both together. Example: if activePolicies returns two Policies, the list
            // names both and Yes is disabled. If it returns none while selectedClaim.Policies
            // holds three, the confirmation shows with a note listing those three, worded as
            // deleted Policies. Each block starts with ng-hide so neither shows before Angular
            // evaluates it, and a doubled quote in this verbatim string writes one quote mark.
            Write(
#nullable restore
#line (18,6)-(18,46) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = @"<div class=""ng-hide"" ng-show=""activePolicies(selectedClaim).length > 0"">You can't delete this Claim: <strong>{{selectedClaim.Key}} = {{selectedClaim.Value}}</strong>. It is used in these Policies:<ul class=""mb-2 mt-2""><li ng-repeat=""policy in activePolicies(selectedClaim)""><i class=""far fa-fw fa-file-lock""></i> {{policy.Name}}</li></ul>Remove it from those Policies first.</div><div class=""ng-hide"" ng-show=""activePolicies(selectedClaim).length == 0"">Are you sure you want to Delete Claim: <strong>{{selectedClaim.Key}} = {{selectedClaim.Value}}</strong>?<div class=""ng-hide mt-3"" ng-show=""selectedClaim.Policies.length > 0"">It is used only in deleted Policies. If one of them is restored, it grants nothing until the Claim is restored or removed from it:<ul class=""mb-0 mt-2""><li ng-repeat=""policy in selectedClaim.Policies""><i class=""far fa-fw fa-file-lock""></i> {{policy.Name}}</li></ul></div></div>",
    YesClick = "deleteClaim()",
    YesDisabled = "activePolicies(selectedClaim).length > 0"
})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    ");
            // Restore has no YesDisabled, so this page never blocks a restore. The count picks its
            // word from the length: 1 gives "1 Policy" and 3 gives "3 Policies". With 0 the whole
            // list block stays hidden and only the question shows. Both modals read selectedClaim,
            // so it has to point at the intended row whenever either of them opens.
            Write(
#nullable restore
#line (21,6)-(21,45) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = @"Are you sure you want to Restore Claim: <strong>{{selectedClaim.Key}} = {{selectedClaim.Value}}</strong>?<div class=""ng-hide mt-3"" ng-show=""selectedClaim.Policies.length > 0"">It is used in <strong>{{selectedClaim.Policies.length}}</strong> {{selectedClaim.Policies.length == 1 ? 'Policy' : 'Policies'}}, which grant their Roles again once the Claim is restored:<ul class=""mb-0 mt-2""><li ng-repeat=""policy in selectedClaim.Policies""><i class=""far fa-fw fa-file-lock""></i> {{policy.Name}}</li></ul></div>",
    YesClick = "restoreClaim()"
})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    ");
            // JSManager names the scope object this panel reads. Here it is apiCalls, while the
            // table panel further down reads tableData, so the two panels follow separate objects.
            Write(
#nullable restore
#line (27,6)-(27,73) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
{
    JSManager = "apiCalls"
})

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            // NgModel hands the scope name filters to the partial; the include-deleted part below
            // writes into the same object.
            Write(
#nullable restore
#line (37,22)-(37,94) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            // filters.includeDeleted, set here, is what the Is Deleted header and its row cell
            // both test with ng-if. Keep the two tests identical, or the header and the cells fall
            // out of line by one column.
            Write(
#nullable restore
#line (40,22)-(40,145) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "filters", DisplayName = "Claims" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            // This panel and TableNoResults at the end share tableData and numberOfItems. The
            // table block below shows only when numberOfItems is above 0; with 0 or an undefined
            // count it stays hidden, because Angular treats undefined > 0 as false.
            Write(
#nullable restore
#line (47,6)-(47,144) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
{
    JSManager = "tableData",
    ShowLoadingNumberOfItemsVariable = "numberOfItems"
})

#line default
#line hidden
#nullable disable
            );
            // ng-table puts the current page's rows into $data, which the rows below repeat over,
            // and tableParams carries the sort and page state. table-fixed, together with the
            // header widths set below, keeps the column sizes fixed while rows switch between view
            // and edit.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" data-ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0 table-fixed\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            // Sortable gives the row property that a header sorts by: IsDeleted here, Value and
            // Description further on, and an empty one for Used In. This header uses the same
            // ng-if as its cells, so the column exists only while deleted Claims are included.
            Write(
#nullable restore
#line (56,26)-(56,167) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted", ThStyle = "width:90px;" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            // The Key header uses IsNameWithChangedCreated instead of Sortable. Each Key cell
            // pairs with the CreatedChangedSort output shown under the key in view mode.
            Write(
#nullable restore
#line (57,26)-(57,119) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true, Text = "Key", Title = "Key", ThStyle = "width:20%;" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(
#nullable restore
#line (58,26)-(58,125) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Value", Text = "Value", Title = "Value", ThStyle = "width:20%;" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(
#nullable restore
#line (59,26)-(59,144) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", ThStyle = "width:auto;" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(
#nullable restore
#line (60,26)-(60,130) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "", Text = "Used In", Title = "Used In", ThStyle = "width:100px;" })

#line default
#line hidden
#nullable disable
            );
            // Rows are tracked by ClaimId, so each shown row needs a distinct ClaimId, and
            // AngularJS raises an error on a duplicate key. editing and editingPristine are keyed
            // by the same ClaimId, which keeps a row's edit state attached to it when sorting or
            // paging builds a new row list. Each cell holds a view part and an edit part, switched
            // by editing[claim.ClaimId].
            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th style=\"width:230px;\"></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"claim in $data track by claim.ClaimId\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"claim.IsDeleted\" title=\"This Claim is deleted\">\r\n                                <i class=\"fal fa-fw fa-trash-can\"></i> Deleted\r\n                            </span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!claim.IsDeleted\" title=\"This Claim is available\">\r\n                                <i class=\"far fa-fw fa-check\"></i> Available\r\n                            </span>\r\n                        </td>\r\n                        <td>\r\n                            <div ng-show=\"!editing[claim.ClaimId]\">\r\n                                <span class=\"align-middle\">{{claim.Key}}</span>\r\n                            </div>\r\n                       ");
            // The Key input writes straight into claim.Key and calls updateEditingPristine on
            // every change, which fills editingPristine[ClaimId]. Two messages read error there.
            // 'required' shows only alongside errorKey, while 'available', for a Key/Value pair
            // already in use, shows whenever error holds that value. Because ng-model edits claim
            // in place, the row already holds the typed text before Save.
            WriteLiteral("     <div ng-show=\"editing[claim.ClaimId]\">\r\n                                <input style=\"width:100%;\" type=\"text\" class=\"form-control d-inline-block align-middle\"\r\n                                       ng-model=\"claim.Key\" ng-change=\"updateEditingPristine(claim)\" ng-class=\"{\'border-danger\':editingPristine[claim.ClaimId].errorKey}\" />\r\n                                <span class=\"text-danger\" ng-show=\"editingPristine[claim.ClaimId].errorKey && editingPristine[claim.ClaimId].error==\'required\'\">This field is required</span>\r\n                                <span class=\"text-danger\" ng-show=\"editingPristine[claim.ClaimId].error==\'available\'\">This Key/Value combination is already in use</span>\r\n                                ");
            // The hint reads the same claim row; Compact is set for use inside the table cell.
            Write(
#nullable restore
#line (81,33)-(81,110) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/_ClaimKeyHint", new ClaimKeyHintPart { NgModel = "claim", Compact = true })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                            </div>\r\n                            <div ng-show=\"!editing[claim.ClaimId]\">\r\n                                ");
            // Shown only while the row is not being edited. Both arguments are scope names passed
            // as strings, the row variable and the ng-table parameters, not their values.
            Write(
#nullable restore
#line (84,33)-(84,87) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
Html.CreatedChangedSort("claim", "tableParams")

#line default
#line hidden
#nullable disable
            );
            // The Value cell follows the Key cell's pattern but has a single error flag,
            // errorValue, with only a required message; the Key/Value clash is reported under Key.
            // The Description cell that follows shows read-only text through valrito-read-more and
            // edits in a textarea that has no error display.
            WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n                        <td>\r\n                            <div ng-show=\"!editing[claim.ClaimId]\">\r\n                                <span class=\"align-middle\">{{claim.Value}}</span>\r\n                            </div>\r\n                            <div ng-show=\"editing[claim.ClaimId]\">\r\n                                <input style=\"width:100%;\" type=\"text\" class=\"form-control d-inline-block align-middle\" \r\n                                       ng-model=\"claim.Value\" ng-change=\"updateEditingPristine(claim)\" ng-class=\"{'border-danger':editingPristine[claim.ClaimId].errorValue}\" />\r\n                                <span class=\"text-danger\" ng-show=\"editingPristine[claim.ClaimId].errorValue\">This field is required</span>\r\n                            </div>\r\n                        </td>\r\n                        <td>\r\n                            <div ng-show=\"!editing[claim.ClaimId]\">\r\n                                <div valrito-read-more valrito-text=");
            // The Used In cell repeats at most the first 10 entries of claim.Policies through
            // limitTo; the badge after the loop covers the rest.
            WriteLiteral("\"{{claim.Description}}\" class=\"align-middle\"></div>\r\n                            </div>\r\n                            <div ng-show=\"editing[claim.ClaimId]\">\r\n                                <textarea style=\"min-width:400px; width:100%;\" class=\"form-control d-inline-block align-middle\" ng-model=\"claim.Description\" ng-change=\"updateEditingPristine(claim)\"></textarea>\r\n                            </div>\r\n                        </td>\r\n                        <td>\r\n                            <span ng-repeat=\"policy in claim.Policies | limitTo: 10\">\r\n                                <a");
            // The policy link's href is written from two parts. The first is the result of
            // Url.Action for the Admin controller, HTML-encoded. The second is the literal
            // /Policy/{{policy.PolicyId}}, which Angular fills in. If Url.Action returned /Admin
            // and PolicyId were 7, the link would become /Admin/Policy/7.
            BeginWriteAttribute("href", " href=\"", 9656, "\"", 9714, 2);
            WriteAttributeValue("", 9663, 
#nullable restore
#line (114,48)-(114,76) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
         Url.Action("", "Admin")

#line default
#line hidden
#nullable disable
            , 9663, 24, false);
            WriteAttributeValue("", 9687, "/Policy/{{policy.PolicyId}}", 9687, 27, true);
            EndWriteAttribute();
            WriteLiteral("\r\n                                   title=\"{{policy.Description}}\" class=\"badge badge-secondary\">\r\n                                    <i class=\"far fa-fw fa-file-lock\"></i> {{policy.Name}}\r\n                                </a>\r\n                            </span>\r\n");
            // For 13 Policies the loop above shows 10 badges and this badge reads +3 more, with
            // its title from policyNamesTitle(claim); with 10 or fewer it stays hidden. In the
            // action cell Save calls stopEditing(claim,false) and Cancel calls
            // stopEditing(claim,true). Save carries the disabled class while editingPristine
            // reports errors or no change. The Action menu shows only for a ClaimId above 0.
            WriteLiteral("                            <span class=\"badge badge-secondary ng-hide\" ng-show=\"claim.Policies.length > 10\"\r\n                                  ng-attr-title=\"{{policyNamesTitle(claim)}}\">+{{claim.Policies.length - 10}} more</span>\r\n                        </td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <div class=\"d-inline-block\" ng-show=\"!editing[claim.ClaimId]\">\r\n                                <div class=\"btn btn-primary align-middle btn-xs\" ng-click=\"startEditing(claim)\" title=\"Edit\"><i class=\"fal fa-fw fa-pen\"></i></div>\r\n                            </div>\r\n                            <div class=\"d-inline-block\" ng-show=\"editing[claim.ClaimId]\">\r\n                                <div class=\"btn-group align-middle\">\r\n                                    <div class=\"btn btn-success btn-xs text-nowrap\"\r\n                                         ng-class=\"{\'disabled\':editingPristine[claim.ClaimId].errors || editingPristine[claim.ClaimId].pristin");
            WriteLiteral("e}\"\r\n                                        ng-click=\"stopEditing(claim,false)\"><i class=\"far fa-check\"></i> Save</div>\r\n                                    <div class=\"btn btn-danger btn-xs text-nowrap\" ng-click=\"stopEditing(claim,true)\"><i class=\"far fa-xmark\"></i> Cancel</div>\r\n                                </div>\r\n                            </div>\r\n\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" ng-show=\"claim.ClaimId>0\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                Action\r\n                            </button>\r\n\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                ");
            // The diagram menu entry gets the type name Claim and the expression claim.ClaimId,
            // which is read per row inside the repeat.
            Write(
#nullable restore
#line (142,33)-(142,141) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Claim", "claim.ClaimId"))

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
            // Row actions receive the row variable name claim, while the confirm modals near the
            // top read selectedClaim rather than the row variable.
            Write(
#nullable restore
#line (144,33)-(144,114) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("claim"))

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
            // The pagination count sits inside the numberOfItems > 0 block, so it disappears along
            // with the table when nothing is loaded.
            Write(
#nullable restore
#line (151,10)-(151,117) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Claim"))

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n    </div>\r\n    ");
            // Uses the same tableData and numberOfItems names as the table panel above. It sits
            // outside the block that hides at 0 items, so it stays in the page while the table is
            // hidden.
            Write(
#nullable restore
#line (153,6)-(153,225) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\Claims.cshtml"
await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Claims", Id = "claims", NumberOfItems = "numberOfItems" })

#line default
#line hidden
#nullable disable
            );
            // Closes the claimsController element opened at the top; any markup added after it
            // falls outside that scope and its bindings.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection before ExecuteAsync
        /// runs. Of these, Url builds the policy links and Html renders every partial.
        /// </summary>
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
        /// <summary>
        /// Html is contextualized for this view before rendering, so PartialAsync looks up names
        /// such as Modals/ConfirmModal through the normal view search for this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
