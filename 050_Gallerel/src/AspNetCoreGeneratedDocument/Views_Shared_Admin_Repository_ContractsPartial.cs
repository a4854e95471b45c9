/*
 * Renders the contracts list as one HTML response in which server-side checks decide which markup
 * exists, while AngularJS expressions are written as literal text for the browser to fill in.
 * ExecuteAsync writes strictly top to bottom: modals, message panels, the filter bar, the ng-table
 * header and its repeated row template, then pagination and a no-results panel. Every permission
 * check reads the injected _scopedSettings. One feature check is kept in a local so the filter bar
 * and the row icon agree. Client scope names such as filters, tableParams, numberOfItems and
 * selectedContract must match everywhere they appear in this markup.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Models.Parts.Base;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (1,1)-(1,1) "/Views/Shared/Repository/Contracts.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier metadata ties this class to the view path the view engine looks up.
    /// CreateNewOnMetadataUpdate makes hot reload build a new type instead of patching this one, so
    /// the static attributes below are recreated along with it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ContractsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ContractsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// This value is shared by every render, so it must stay fixed text. UrlResolutionTagHelper
        /// resolves the ~/ prefix against the app base path, and {{contract.System.SystemId}} stays
        /// literal for Angular to fill in for each row.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/System/{{contract.System.SystemId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Built like the System link above: the server resolves ~/ and Angular fills
        /// contract.Service.ServiceId in the browser.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/Service/{{contract.Service.ServiceId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag-helper element being rendered. Begin replaces it and End
        /// restores the enclosing one, so it is valid only between a matching Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner is reused for both anchors, because RunAsync takes the whole element state
        /// from the execution context it is given.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily built scope manager. It stays null on renders that never
        /// reach a tag-helper element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (this.__backed__tagHelperScopeManager == null)
                {
                    // Built on first use with the page's start/end writing-scope callbacks, so
                    // child content can be captured into a buffer instead of going straight to the
                    // response.
                    this.__backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(this.StartTagHelperWritingScope, this.EndTagHelperWritingScope);
                }
                return this.__backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned before each anchor, because CreateTagHelper gives every element its own
        /// helper instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in source order; each awaited PartialAsync inserts that partial's HTML
        /// at the current point, so awaiting in sequence keeps the output order. Server conditions
        /// run once per request, while the {{ }} and ng- attributes are evaluated later in the
        /// browser for each row.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (7,2)-(7,171) "/Views/Shared/Repository/ContractsPartial.cshtml"
// The title keeps {{selectedContract.Name}} as literal text, so the client must set
// selectedContract before opening this modal or the confirm modals below; Angular shows an
// undefined name as empty text.
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal { ModalId = "DuplicateModal", AriaLabelledBy = "duplicateModal", Title = "Duplicate Contract: {{selectedContract.Name}}", Icon = "<i class=\"far fa-fw fa-clone\"></i>", Text = "Contract", JSManager = "duplicateManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (9,2)-(9,381) "/Views/Shared/Repository/ContractsPartial.cshtml"
// YesClick is an Angular expression that runs deleteContract() on the page scope when the user
// confirms. The Restore modal that follows mirrors it with restoreContract().
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Contract: <strong>{{selectedContract.Name}}</strong>?", YesClick = "deleteContract()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (11,2)-(11,400) "/Views/Shared/Repository/ContractsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Contract: <strong>{{selectedContract.Name}}</strong>?", YesClick = "restoreContract()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            WriteLiteral("    ");
#nullable restore
#line (14,5)-(14,367) "/Views/Shared/Repository/ContractsPartial.cshtml"
// ItemHref joins a server-built URL with a client placeholder. For example, if Url.Action returns
// /Repository/Contract, an item with id 7 links to /Repository/Contract/7. The placeholder reads
// item.id, not contract.ContractId.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Contract") { ItemHref = Url.Action("Contract", Html.CurrentController()) + "/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (16,2)-(21,120) "/Views/Shared/Repository/ContractsPartial.cshtml"
 // The same IsAdministrator check decides whether the batch header and the row menu offer hard
 // delete. Those actions therefore never appear without this modal being present.
 if (Html.IsAdministrator()) {

#line default
#line hidden
#nullable disable
#nullable restore
#line (17,3)-(17,338) "/Views/Shared/Repository/ContractsPartial.cshtml"
Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new RepositoryHardDeleteModal { ModalId = "RepositoryHardDeleteModal", Title = "Permanently Delete Contracts", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", JSManager = "hardDeleteModalManager", EntityName = "Contract", EntityNamePlural = "Contracts", ApiRoute = "Contracts" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (17,340)-(19,3) "/Views/Shared/Repository/ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (21,122)-(21,181) "/Views/Shared/Repository/ContractsPartial.cshtml"
// The apiCalls manager name connects this panel to the page's general API messages, separately
// from the tableData panel used for loading the table.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (23,2)-(25,3) "/Views/Shared/Repository/ContractsPartial.cshtml"
 // Evaluated once and reused by the filter bar and the row icon cell, so both always follow the
 // same answer for this request.
 bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify); if (hasMapify) {

#line default
#line hidden
#nullable disable
            // The div stays hidden and exists only to run ng-init. It sets hasMapify on the client
            // scope and starts loadComponentTypeCategoryFilter() once, when Angular compiles it.
            WriteLiteral("    <div ng-init=\"hasMapify = true; loadComponentTypeCategoryFilter()\" class=\"d-none\"></div>\r\n");
#nullable restore
#line (26,3)-(26,6) "/Views/Shared/Repository/ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            // Each filter part below binds into the one filters scope object, so a single object
            // carries every search criterion; custom metadata goes under filters.customMetaDatas.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n        <div class=\"n-filter-item n-filter-text\">\r\n            ");
#nullable restore
#line (31,13)-(31,87) "/Views/Shared/Repository/ContractsPartial.cshtml"
       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
        <div class=""n-filter-item"">
            ");
#nullable restore
#line (34,13)-(34,103) "/Views/Shared/Repository/ContractsPartial.cshtml"
       // selectDirectorSystems holds the System choices, and the picked value lands on the shared
       // filters object.
       Write(await Html.PartialAsync("Parts/Filters/System", new SystemPart { NgModel = "filters", SelectDirector = "selectDirectorSystems" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
        <div class=""n-filter-item"">
            ");
#nullable restore
#line (37,13)-(37,132) "/Views/Shared/Repository/ContractsPartial.cshtml"
       // directionHelper is also used by the Service cell in each row to draw the direction icon,
       // so both places show the same icon for a direction.
       Write(await Html.PartialAsync("Parts/Filters/Service", new ServicePart { NgModel = "filters", SelectDirector = "selectDirectorServices", IconHelper = "directionHelper" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
");
#nullable restore
#line (39,2)-(55,3) "/Views/Shared/Repository/ContractsPartial.cshtml"
 // Reuses the cached flag, so the Category and visual-type filters are written only when the init
 // div above was also written.
 if (hasMapify) {

#line default
#line hidden
#nullable disable
            // allow-clear lets the user return to All Categories. The choices are narrowed by
            // $select.search, and the highlight filter marks the typed text inside each name.
            WriteLiteral(@"            <div class=""n-filter-item"" data-testid=""filter-contracts-category"">
                <ui-select ng-model=""filters.category"" theme=""bootstrap"">
                    <ui-select-match placeholder=""All Categories"" allow-clear=""true"">{{$select.selected.name}}</ui-select-match>
                    <ui-select-choices repeat=""cat in selectDirectorCategories.values | filter: $select.search"">
                        <span ng-bind-html=""cat.name | highlight: $select.search""></span>
                    </ui-select-choices>
                </ui-select>
                <div class=""small text-white-50"">Filter by Category</div>
            </div>
            <div class=""n-filter-item"" data-testid=""filter-contracts-visualtype"">
                ");
#nullable restore
#line (51,17)-(51,134) "/Views/Shared/Repository/ContractsPartial.cshtml"
           Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart { NgModel = "filters", SelectDirector = "selectDirectorComponentTypes" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line (53,3)-(53,6) "/Views/Shared/Repository/ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"n-filter-item\">\r\n            ");
#nullable restore
#line (56,13)-(56,106) "/Views/Shared/Repository/ContractsPartial.cshtml"
       // IsMultiple makes the tag filter a list. selectDirectorTags is also passed to the batch
       // tag modal and to every row's tag button, so all three share one set of tags.
       Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart { NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
#nullable restore
#line (59,13)-(59,109) "/Views/Shared/Repository/ContractsPartial.cshtml"
       // The Deleted column header and its row cell both depend on filters.includeDeleted, which
       // is part of the same filters object this part binds to.
       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart {NgModel = "filters", DisplayName = "Contracts" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\t\t");
#nullable restore
#line (61,3)-(61,208) "/Views/Shared/Repository/ContractsPartial.cshtml"
   // RepositoryTypes limits the custom metadata fields offered to those defined for Contracts.
   Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart { NgModel = "filters.customMetaDatas", RepositoryTypes = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.Contracts }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
    </div>
</div>

");
#nullable restore
#line (65,1)-(65,136) "/Views/Shared/Repository/ContractsPartial.cshtml"
// numberOfItems is the scope name shared with the table wrapper's ng-show and the no-results
// panel. Renaming it means changing all three.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable
            // The ng-hide class keeps the table hidden until Angular evaluates ng-show. With zero
            // items the table stays hidden and only the no-results panel can appear.
            WriteLiteral(@"

<div class=""ng-hide"" ng-show=""numberOfItems > 0"">
    <div class=""table-responsive"">
        <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light border border-top-0"" template-pagination=""custom-ng-table/pager.html"">
			<thead>
				<tr>
					");
#nullable restore
#line (71,6)-(71,135) "/Views/Shared/Repository/ContractsPartial.cshtml"
               // Header cells must match the row cells below in number and order. This one uses
               // the same filters.includeDeleted condition as the row's Deleted cell, so both
               // appear or disappear together.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (72,6)-(72,108) "/Views/Shared/Repository/ContractsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (73,6)-(73,125) "/Views/Shared/Repository/ContractsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (74,6)-(74,153) "/Views/Shared/Repository/ContractsPartial.cshtml"
               // d-none d-sm-table-cell hides this column on the smallest screens. The row's
               // Description cell has the same classes, which keeps the columns aligned.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (75,6)-(75,136) "/Views/Shared/Repository/ContractsPartial.cshtml"
               // Sortable is the property path used as the sort key, so System.Name sorts by the
               // name of the nested System rather than by the System object.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "System.Name", Text = "System", Title = "System" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (76,6)-(76,139) "/Views/Shared/Repository/ContractsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Service.Name", Text = "Service", Title = "Service" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\r\n\t\t\t\t\t");
#nullable restore
#line (78,6)-(78,150) "/Views/Shared/Repository/ContractsPartial.cshtml"
               // IsHeader writes the metadata column headers, and the row version below uses
               // NgModel "contract". Both must list the same fields in the same order.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { IsHeader = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\r\n");
#nullable restore
#line (80,6)-(90,8) "/Views/Shared/Repository/ContractsPartial.cshtml"
 // The action header appears with ContractPart, like each row's action cell; its batch actions
 // only with ContractFull, the same check that gates each row's selection checkbox.
 if (Html.IsPermitted(PermissionObjectTypes.ContractPart, _scopedSettings.Settings))
					{

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t<th class=\"text-right\">\r\n                            ");
#nullable restore
#line (82,29)-(88,30) "/Views/Shared/Repository/ContractsPartial.cshtml"
                       // Tag management comes first because Concat keeps order, followed by Delete
                       // and Restore. The hard-delete handler name is passed only for
                       // administrators; other users get null.
                       if (Html.IsPermitted(PermissionObjectTypes.ContractFull, _scopedSettings.Settings))
                       Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", 
                                new WithSelectedPart
                                {
                                    Actions = new List<WithSelectedAction>() { WithSelectedAction.BatchManageTags("batch.tags") }
                                        .Concat(WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null)).ToList()
                                }
                            ));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </th>\r\n");
#nullable restore
#line (91,6)-(91,8) "/Views/Shared/Repository/ContractsPartial.cshtml"
					}

#line default
#line hidden
#nullable disable
            // track by ContractId keys each row by id, so Angular reuses row elements when the
            // table reloads. Two rows in $data with the same id make ng-repeat throw.
            WriteLiteral(@"				</tr>
			</thead>
			<tbody>
                <tr ng-repeat=""contract in $data track by contract.ContractId"" ng-class=""{'deleted':(contract.IsDeleted == true)}"">
                    <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                        <span class=""badge badge-danger"" ng-show=""contract.IsDeleted"" title=""This Contract is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                        <span class=""badge badge-success"" ng-show=""!contract.IsDeleted"" title=""This Contract is available""><i class=""far fa-fw fa-check""></i> Available</span>
                    </td>
                    <td class=""table-col-break-all"">
");
#nullable restore
#line (99,4)-(99,6) "/Views/Shared/Repository/ContractsPartial.cshtml"
                         // The icon span is also hidden per row unless the contract has a
                         // ComponentTypeIconReference or an IconReference.
                         if (hasMapify)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <span ng-if=\"contract.ComponentTypeIconReference || contract.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{contract.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"contract\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
#nullable restore
#line (104,5)-(104,28) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                                                                    
                        }

#line default
#line hidden
#nullable disable
            // ng-bind-html inserts the HTML returned by checkIfCompleted(contract) in front of the
            // name.
            WriteLiteral("                        <span ng-bind-html=\"checkIfCompleted(contract)\"></span>\r\n                        ");
#nullable restore
#line (106,25)-(106,150) "/Views/Shared/Repository/ContractsPartial.cshtml"
                   // The helper gets the ContractFull permission and the scoped settings, so the
                   // name cell can differ by user rights. The row variable name and tableParams
                   // are passed as plain strings.
                   Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.ContractFull, "contract", null, null, null, null, false, false, ngTable: "tableParams"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                    </td>
                    <td>
                        ");
#nullable restore
#line (109,25)-(109,133) "/Views/Shared/Repository/ContractsPartial.cshtml"
                   Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart { NgModel = "contract.Tags", JSManager = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable
            // The System cell hides entirely when contract.System is null. When the System exists
            // but is deleted, a warning badge appears in front of its link.
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{contract.Description}}\"></div>\r\n                    </td>\r\n                    <td>\r\n                        <div ng-show=\"contract.System!=null\" title=\"System of the Contract\"><span class=\"badge badge-warning\" ng-show=\"contract.System.IsDeleted\" title=\"This System is deleted\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span> ");
            // Begin opens a buffered scope. The lambda that writes the link text runs only when
            // the content is requested below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "9ad9fbe4581f5f0987f63cf4c10db121a933e5bb91d8f0183f59485793a0c35c23264", async() => {
                WriteLiteral("{{contract.System.Name}}");
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // RunAsync runs the URL helper, which rewrites the ~/ href to an app-relative path
            // before the anchor is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper set the anchor's content, the buffered child content is rendered here;
            // skipping this step would leave the link with no text.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must follow every Begin, so the scope stack and __tagHelperExecutionContext
            // return to the enclosing element.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Service cell follows the same pattern as System: it hides when Service is null
            // and shows a badge when the Service is deleted.
            WriteLiteral("</div>\r\n                    </td>\r\n                    <td>\r\n                        <div ng-show=\"contract.Service!=null\" title=\"Service of the Contract\"><span class=\"badge badge-warning\" ng-show=\"contract.Service.IsDeleted\" title=\"This Service is deleted\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span> ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "9ad9fbe4581f5f0987f63cf4c10db121a933e5bb91d8f0183f59485793a0c35c24714", async() => {
                // The direction icon is HTML bound through ng-bind-html, followed by the service
                // name as literal Angular text.
                WriteLiteral("<span ng-bind-html=\"directionHelper.getIcon(contract.Service.Direction)\"></span> {{contract.Service.Name}}");
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("</div>\r\n                    </td>\r\n\t\t\t\t\t");
#nullable restore
#line (119,6)-(119,153) "/Views/Shared/Repository/ContractsPartial.cshtml"
               // Row metadata cells are bound to "contract" and must line up with the header
               // metadata cells written with IsHeader.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { NgModel = "contract" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (120,6)-(138,8) "/Views/Shared/Repository/ContractsPartial.cshtml"
 // The whole action cell, including View and the diagram menu entries, is written only with
 // ContractPart.
 if (Html.IsPermitted(PermissionObjectTypes.ContractPart, _scopedSettings.Settings))
					{

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
#nullable restore
#line (122,33)-(122,112) "/Views/Shared/Repository/ContractsPartial.cshtml"
                             if (Html.IsPermitted(PermissionObjectTypes.ArticlePart, _scopedSettings.Settings))
                            {                                                                        

#line default
#line hidden
#nullable disable
#nullable restore
#line (123,29)-(123,170) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               // The id and count are Angular expressions passed as strings, so
                               // articleBadge.count is evaluated for each row in the browser.
                               Write(await Html.PartialAsync("Parts/ArticleBadgePart", new Gallerel.WebClientCore.Models.Parts.ArticleBadgePart("contract.ContractId", "articleBadge.count(contract.ContractId)")));

#line default
#line hidden
#nullable disable
#nullable restore
#line (123,172)-(125,33) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                                                                                                                                                               
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (125,35)-(125,114) "/Views/Shared/Repository/ContractsPartial.cshtml"
                             // Both ContractAdmin and TransportContractFull are required. The link
                             // also hides per row when the contract has no TransportContract.
                             if (Html.IsPermitted(PermissionObjectTypes.ContractAdmin, _scopedSettings.Settings) && Html.IsPermitted(PermissionObjectTypes.TransportContractFull, _scopedSettings.Settings))
							{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                <a ng-if=""contract.TransportContract != null"" class=""btn btn-primary btn-xs my-1 my-md-0 mr-1""
                                   title=""Transport Contract""
                                   href=""");
#nullable restore
#line (129,42)-(129,78) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                   // The server fills in the base URL, and Angular appends the id
                                   // and query flag. For example, /Admin/Contract with contract 12
                                   // becomes /Admin/Contract/12/?TransportContract.
                                   Write(Url.Action("Contract", "Admin"));

#line default
#line hidden
#nullable disable
            WriteLiteral("/{{contract.ContractId}}/?TransportContract\">\r\n                                    <i class=\"fal fa-microchip fa-fw\"></i>\r\n                                </a>\r\n");
#nullable restore
#line (132,33)-(132,35) "/Views/Shared/Repository/ContractsPartial.cshtml"
							}

#line default
#line hidden
#nullable disable
            // showFull receives the click event along with the contract. The caret-up icon starts
            // hidden, so only one of the two carets shows at a time. data-boundary=window keeps
            // the Bootstrap dropdown from being clipped by the scrolling table-responsive wrapper.
            WriteLiteral(@"                            <button class=""btn btn-primary btn-xs my-1 my-md-0 mr-1""
                                    ng-click=""showFull($event, contract)""
                                    title=""Full Details"">
                                <i class=""far fa-square-caret-down""></i>
                                <i class=""far fa-square-caret-up ng-hide""></i>
                            </button>
                            <div class=""btn-group"">
                                <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                                    Action
                                </button>
                                <div class=""dropdown-menu dropdown-menu-right"">
                                    ");
#nullable restore
#line (143,37)-(143,128) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               Write(await Html.PartialAsync("Parts/OpenLandscapeDropdownMenuPart", new BasePart { NgModel = "contract" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n                                    ");
#nullable restore
#line (150,37)-(150,126) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new BasePart { NgModel = "contract" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                 \r\n                                    <a class=\"dropdown-item\"");
            // The href is written in two parts: the Url.Action result is HTML-encoded (isLiteral
            // false), and the id suffix is written verbatim (isLiteral true), so the braces reach
            // Angular unchanged.
            BeginWriteAttribute("href", " href=\"", 13946, "\"", 14014, 2);
            WriteAttributeValue("", 13953, 
#nullable restore
#line (152,58)-(152,85) "/Views/Shared/Repository/ContractsPartial.cshtml"
Url.Action("Contract", "Repository")

#line default
#line hidden
#nullable disable
            , 13953, 37, false);
            WriteAttributeValue("", 13990, "/{{contract.ContractId}}", 13990, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
#nullable restore
#line (155,37)-(155,119) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                     // Edit, Duplicate and Export are all inside this ContractFull
                                     // block. Duplicate also needs ContractAdd.
                                     if (Html.IsPermitted(PermissionObjectTypes.ContractFull, _scopedSettings.Settings))
                                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (156,37)-(156,78) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                         // Inside the administration area, Edit goes to the Admin
                                         // Contract action. Everywhere else it goes to the
                                         // Repository route ending in /Contract/{id}/Edit.
                                         if (Html.IsAdministrationArea())
                                        { 

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 14502, "\"", 14565, 2);
            WriteAttributeValue("", 14509, 
#nullable restore
#line (157,71)-(157,97) "/Views/Shared/Repository/ContractsPartial.cshtml"
Url.Action("Contract", "Admin")

#line default
#line hidden
#nullable disable
            , 14509, 32, false);
            WriteAttributeValue("", 14541, "/{{contract.ContractId}}", 14541, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
#nullable restore
#line (159,45)-(159,58) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                        }
                                        else
                                        { 

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 14834, "\"", 14907, 2);
            WriteAttributeValue("", 14841, 
#nullable restore
#line (161,71)-(161,99) "/Views/Shared/Repository/ContractsPartial.cshtml"
Url.Action("", "Repository")

#line default
#line hidden
#nullable disable
            , 14841, 28, false);
            // Literal suffix: Angular fills in the id and the path ends in /Edit.
            WriteAttributeValue("", 14869, "/Contract/{{contract.ContractId}}/Edit", 14869, 38, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
#nullable restore
#line (164,41)-(164,46) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                       }

#line default
#line hidden
#nullable disable
#nullable restore
#line (165,41)-(165,115) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                     // The ng-show test is a loose comparison with false. A
                                     // contract whose IsDeleted is missing hides Duplicate,
                                     // because undefined == false is false.
                                     if (Html.IsPermitted(PermissionObjectTypes.ContractAdd, _scopedSettings.Settings))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"contract.IsDeleted==false\" ng-click=\"duplicateSelectedContract(contract)\">\r\n                                                <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                            </a>\r\n");
#nullable restore
#line (169,41)-(169,46) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                       }

#line default
#line hidden
#nullable disable
#nullable restore
#line (170,41)-(170,120) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                   // Export is written after the Duplicate check but still inside
                                   // the ContractFull block, so users without ContractFull get no
                                   // export entry.
                                   Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("contract", true)));

#line default
#line hidden
#nullable disable
#nullable restore
#line (170,122)-(171,37) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    \r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
#nullable restore
#line (172,37)-(172,153) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               // The diagram menu for the contract itself has no permission check
                               // beyond the ContractPart check on the cell.
                               Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Contract", "contract.ContractId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    ");
#nullable restore
#line (173,37)-(173,171) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               // NgIf hides the transport-contract diagram entries per row when
                               // TransportContract is null, so the TransportContractId expression
                               // is never followed through a null.
                               Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("TransportContract", "contract.TransportContract.TransportContractId") { NgIf = "contract.TransportContract != null", MapifyLabel = "Show Transport Contract in Mapify", MermaidLabel = "Show Transport Contract in Mermaid" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n");
#nullable restore
#line (175,41)-(175,121) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                     // The delete, restore and hard-delete row actions need
                                     // ContractFull, the same right the batch header requires.
                                     if (Html.IsPermitted(PermissionObjectTypes.ContractFull, _scopedSettings.Settings))
									{

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
#nullable restore
#line (177,41)-(177,179) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                       // The single contract is wrapped in an array, so a row's
                                       // hard delete goes through the same confirm call as a
                                       // batch. For users who are not administrators the handler
                                       // is null.
                                       Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("contract") { HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([contract])" : null }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (177,181)-(179,41) "/Views/Shared/Repository/ContractsPartial.cshtml"
                                                                                                                                                                      
									}

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                </div>
                            </div>
");
#nullable restore
#line (182,33)-(182,115) "/Views/Shared/Repository/ContractsPartial.cshtml"
                             // The selection checkbox feeds the batch actions in the header, so it
                             // uses the same ContractFull check as those actions.
                             if (Html.IsPermitted(PermissionObjectTypes.ContractFull, _scopedSettings.Settings))
							{

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line (184,37)-(184,155) "/Views/Shared/Repository/ContractsPartial.cshtml"
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart { Row = "contract", RowId = "contract.ContractId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line (186,33)-(186,35) "/Views/Shared/Repository/ContractsPartial.cshtml"
							}

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </td>\r\n");
#nullable restore
#line (188,6)-(188,8) "/Views/Shared/Repository/ContractsPartial.cshtml"
					}

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                </tr>
            </tbody>
        </table>
    </div>
    ");
#nullable restore
#line (192,5)-(192,85) "/Views/Shared/Repository/ContractsPartial.cshtml"
// Sits inside the numberOfItems > 0 wrapper, so the count appears only together with the table.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Contract")));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
</div>


");
#nullable restore
#line (195,2)-(195,149) "/Views/Shared/Repository/ContractsPartial.cshtml"
// Uses the same tableData manager and numberOfItems name as the loading panel, so the loading
// state and the empty state read one source.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Contracts", Id = "contracts", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the framework when the page is activated. Its Settings value is passed to every
        /// IsPermitted call and to NameViewEditUrl.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Builds the server part of every action URL; Angular completes the row-specific part.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Provides the partial rendering and the permission and feature checks used throughout
        /// ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
