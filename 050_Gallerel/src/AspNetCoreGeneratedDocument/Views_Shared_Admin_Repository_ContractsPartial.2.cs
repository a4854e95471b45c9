/*
 * Renders the contracts list for the admin and repository screens as server HTML, which AngularJS
 * then binds in the browser. ExecuteAsync writes its markup strictly top to bottom: the duplicate,
 * delete and restore modals, a message panel, a filter bar, an ng-table of contracts with a
 * per-row action menu, and the pagination and no-results parts. Text in {{ }} and the ng-*
 * attributes pass through as plain text so the client can fill them for each row. The Mapify
 * feature flag is read once into hasMapify, and the injected _scopedSettings feed every permission
 * check. The System and Service links each run through a paired Begin/End tag helper scope, so the
 * ~ in their href is resolved on the server.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Base;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.Libraries.Common.Generic;
    #nullable restore
    // The Identifier metadata ties this class to its view path, which is how the Razor runtime
    // finds it when "Admin/Repository/ContractsPartial" is requested.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ContractsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Admin_Repository_ContractsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
object
#line default
#line hidden
#nullable disable
    >
    {
        /// <summary>
        /// The leading ~ is resolved to the app base path by UrlResolutionTagHelper, while the
        /// {{contract.System.SystemId}} part stays literal for AngularJS to fill per row. The field
        /// is static and readonly, so every render shares one instance.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/System/{{contract.System.SystemId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Same pattern as the System link, but for the Service link. The ~ is resolved on the
        /// server and the service id is bound on the client.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/Service/{{contract.Service.ServiceId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag helper now being rendered. It is replaced by each Begin and
        /// restored by the matching End, so a Begin without its End would leave the wrong context
        /// for later writes.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Scratch buffer kept for tag helper attribute values. Nothing in ExecuteAsync writes to
        /// it.
        /// </summary>
        private global::System.String __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily built scope manager; it stays null until the first tag
        /// helper is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access and reused for the rest of the render. It is bound to the page's
        /// Start/EndTagHelperWritingScope, so child content of a tag helper is captured into a
        /// buffer instead of going straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // A render with no tag helpers never reaches this point, so it never allocates a
                // manager.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned by CreateTagHelper before each anchor, so the System and Service links each
        /// get their own helper instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Streams the page in document order. Each await on Html.PartialAsync finishes writing a
        /// partial before the next literal is written, so the order of calls is the order of the
        /// HTML.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The leading line break comes before the modals.
            WriteLiteral("\r\n");
#nullable restore
#line (9,5)-(9,59) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The duplicate dialog is keyed by "DuplicateModal". Its title binds selectedContract.Name on the
// client, and JSManager names the client-side object that the modal part is wired to.
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal() {
    ModalId = "DuplicateModal",
    AriaLabelledBy = "duplicateModal",
    Title = "Duplicate Contract: {{selectedContract.Name}}",
    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
    Text = "Contract",
    JSManager = "duplicateManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (18,5)-(18,51) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The delete confirmation has id "ConfirmModalDelete", which the row's Delete menu item opens
// through data-target. Clicking yes runs deleteContract() on whichever contract
// setSelectedContract stored last.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() {
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to Delete Contract: <strong>{{selectedContract.Name}}</strong>?",
    YesClick = "deleteContract()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (26,5)-(26,52) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The restore confirmation mirrors the delete one. Its distinct id "ConfirmModalRestore" keeps the
// two modals apart even though both share AriaLabelledBy "confirmModal".
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() {
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = "Are you sure you want to Restore Contract: <strong>{{selectedContract.Name}}</strong>?",
    YesClick = "restoreContract()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (34,5)-(34,83) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Shows the results of calls tracked by the client-side "apiCalls" object, above the filters.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel(){JSManager = "apiCalls"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (36,2)-(37,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
  
    // Read once here and reused for the client flag, the extra filters and the row icons, so these
    // three stay consistent within one render.
    bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);

#line default
#line hidden
#nullable disable
#nullable restore
#line (37,6)-(39,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Only when Mapify is active is the client told about it; otherwise no element sets hasMapify on
// the client scope.
if (hasMapify) {

#line default
#line hidden
#nullable disable
            // The div is hidden and exists only for its ng-init, which sets the client flag and
            // loads the category choices when Angular compiles it.
            WriteLiteral("    <div ng-init=\"hasMapify = true; loadComponentTypeCategoryFilter()\" class=\"d-none\"></div>\r\n");
#nullable restore
#line (39,10)-(40,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            // Opens three wrappers (container, bar, grid), which the literal after the metadata
            // filters closes in reverse order. Each n-filter-item is opened and closed around its
            // own partial.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n        <div class=\"n-filter-item n-filter-text\">\r\n            ");
#nullable restore
#line (45,13)-(45,75) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
       // Free-text filter bound to the shared "filters" model, which the other filter parts also
       // write to.
       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() {NgModel = "filters"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item\">\r\n            ");
#nullable restore
#line (48,13)-(48,101) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
       // The system picker gets its choices from the client-side "selectDirectorSystems".
       Write(await Html.PartialAsync("Parts/Filters/System", new SystemPart(){NgModel = "filters", SelectDirector = "selectDirectorSystems"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item\">\r\n            ");
#nullable restore
#line (51,13)-(51,153) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
       // "directionHelper" is the same client object that the Service cell of each row uses for
       // its direction icon, so filter and table show the same icons.
       Write(await Html.PartialAsync("Parts/Filters/Service", new ServicePart(){NgModel = "filters", SelectDirector = "selectDirectorServices", IconHelper = "directionHelper"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line (53,9)-(70,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The category and component-type filters appear only with Mapify, which matches the ng-init above
// that loads the category list.
if (hasMapify) {

#line default
#line hidden
#nullable disable
            // The category select writes to filters.category. allow-clear lets the user go back to
            // the "All Categories" placeholder, and the choices are
            // selectDirectorCategories.values narrowed by the typed search text.
            WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-contracts-category\">\r\n                <ui-select ng-model=\"filters.category\" theme=\"bootstrap\">\r\n                    <ui-select-match placeholder=\"All Categories\" allow-clear=\"true\">{{$select.selected.name}}</ui-select-match>\r\n                    <ui-select-choices repeat=\"cat in selectDirectorCategories.values | filter: $select.search\">\r\n                        <span ng-bind-html=\"cat.name | highlight: $select.search\"></span>\r\n                    </ui-select-choices>\r\n                </ui-select>\r\n                <div class=\"small text-white-50\">Filter by Category</div>\r\n            </div>\r\n            <div class=\"n-filter-item\" data-testid=\"filter-contracts-visualtype\">\r\n                ");
#nullable restore
             // The component-type filter uses "selectDirectorComponentTypes" on the same filters
             // model.
             Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart(){NgModel = "filters", SelectDirector = "selectDirectorComponentTypes"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line (69,13)-(70,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            // The n-filter-auto item holds the include-deleted toggle.
            WriteLiteral("        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
#nullable restore
#line (72,13)-(72,141) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
       // Its DisplayName "Contracts" labels the toggle. The deleted-status column in the table
       // appears only while filters.includeDeleted is true.
       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart(){NgModel = "filters", DisplayName = "Contracts"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\t\t");
#nullable restore
#line (74,3)-(76,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Custom metadata filters write under filters.customMetaDatas and are limited to the Contracts
// repository type. They sit inside the grid but outside any n-filter-item.
Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart(){NgModel = "filters.customMetaDatas", RepositoryTypes = CustomMetaDataRepositoryTypes.Contracts}));

#line default
#line hidden
#nullable disable
            // Closes the grid, the bar and the container opened before the text filter.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line (80,9)-(80,100) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// "tableData" tracks the load state, and the part exposes the item count through the client
// variable "numberOfItems". The table wrapper and the no-results part both read that same name.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel(){JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems"}));

#line default
#line hidden
#nullable disable
            // The ng-hide class keeps the table hidden until Angular evaluates ng-show, so an
            // empty table does not flash before the data arrives. The table is driven by the
            // client-side "tableParams", with a custom pager template.
            WriteLiteral(@"

<div class=""ng-hide"" ng-show=""numberOfItems > 0"">
    <div class=""table-responsive"">
        <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light border border-top-0"" template-pagination=""custom-ng-table/pager.html"">
			<thead>
				<tr>
					");
#nullable restore
#line (89,7)-(89,130) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Header cells are written in the same order as the body cells in each row: deleted status, name,
// description, system, service, metadata, then actions. This header carries the same
// filters.includeDeleted condition as its body cell.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart(){Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (90,7)-(90,73) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// A single name header that the TableTh part builds for IsNameWithChangedCreated.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart(){IsNameWithChangedCreated = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (91,7)-(91,152) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Uses d-none d-sm-table-cell like the description body cell, so header and column hide together
// on extra-small screens.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart(){Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (92,7)-(92,108) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The sort key is the nested path "System.Name", so sorting goes by the related system's name, not
// its id.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart(){Sortable = "System.Name", Text = "System", Title = "System"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line (93,7)-(93,110) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Sorts by the related service's name, in the same way as the System column.
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart(){Sortable = "Service.Name", Text = "Service", Title = "Service"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\r\n\t\t\t\t\t");
#nullable restore
#line (95,7)-(95,136) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// IsHeader makes the metadata part emit header cells. The body uses the same part with NgModel
// "contract", so the columns line up.
Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart(){IsHeader = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\r\n");
#nullable restore
#line (97,6)-(99,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The header action cell depends on the WebApiUser permission, like the body action cell.
if (Html.IsPermitted(PermissionObjectTypes.WebApiUser, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            // An empty header cell is added only under the same WebApiUser check that adds the
            // action cell to each row.
            WriteLiteral("\t\t\t\t\t\t<th></th>\r\n");
#nullable restore
#line (98,9)-(100,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            // Closes the header and defines the row template. ng-repeat renders one tr per item in
            // the current ng-table page ($data), and deleted contracts get the "deleted" class.
            // The badges switch on contract.IsDeleted.
            WriteLiteral(@"				</tr>
			</thead>
			<tbody>
                <tr ng-repeat=""contract in $data"" ng-class=""{'deleted':(contract.IsDeleted == true)}"">
                    <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                        <span class=""badge badge-danger"" ng-show=""contract.IsDeleted"" title=""This Contract is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                        <span class=""badge badge-success"" ng-show=""!contract.IsDeleted"" title=""This Contract is available""><i class=""far fa-fw fa-check""></i> Available</span>
                    </td>
                    <td class=""table-col-break-all"">
");
#nullable restore
#line (108,3)-(112,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The icon span is added only with Mapify, and on the client it shows only if the contract or its
// component type has an icon reference.
if (hasMapify) {

#line default
#line hidden
#nullable disable
            // The component-type-icon element reads the row's contract, with type "contract" and a
            // size of 20.
            WriteLiteral("                            <span ng-if=\"contract.ComponentTypeIconReference || contract.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{contract.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"contract\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
#nullable restore
#line (112,31)-(113,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            // The name cell first shows the HTML returned by the client function checkIfCompleted
            // for this row.
            WriteLiteral("                        <span ng-bind-html=\"checkIfCompleted(contract)\"></span>\r\n                        ");
#nullable restore
#line (114,25)-(114,144) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                   // Writes the name cell's link through a helper, using the ApiContracts
                   // permission, the row variable "contract" and the table name "tableParams". The
                   // other positional arguments are passed as they stand.
                   Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.ApiContracts, "contract", null, null, null, null, false, false, false, null, true, "tableParams", null, false, null));

#line default
#line hidden
#nullable disable
            // The description goes through the read-more directive. The System cell shows only if
            // the contract has a system, with a warning badge when that system is deleted.
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{contract.Description}}\"></div>\r\n                    </td>\r\n                    <td>\r\n                        <div ng-show=\"contract.System!=null\" title=\"System of the Contract\"><span class=\"badge badge-warning\" ng-show=\"contract.System.IsDeleted\" title=\"This System is deleted\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span> ");
            // Starts the System anchor scope. The id string is unique to this tag, and the
            // callback holds its child content, which runs only if the output still needs content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c07298e3d9b9d8125d7198f043e8c1777c561f3923529fc72f29f2c92940ee1a19256", async() => {
                // The link text stays an AngularJS binding of the system's name.
                WriteLiteral("{{contract.System.Name}}");
            }
            );
            // Each anchor gets a fresh helper from the page's activator, and it is added before
            // the attribute so the runner sees both.
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            // Adds the static href with the ~ prefix so the helper can resolve it.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Runs all helpers in the context; here that rewrites the ~ URL.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the captured child content (the name binding) is
            // rendered into the output instead of being lost.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished anchor, with its resolved href and content, into the page.
            Write(__tagHelperExecutionContext.Output);
            // Pops the scope opened by Begin and restores the outer context. Every Begin above
            // needs exactly one End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the System cell and opens the Service cell, which shows only if the contract
            // has a service, with a warning badge for a deleted service.
            WriteLiteral("</div>\r\n                    </td>\r\n                    <td>\r\n                        <div ng-show=\"contract.Service!=null\" title=\"Service of the Contract\"><span class=\"badge badge-warning\" ng-show=\"contract.Service.IsDeleted\" title=\"This Service is deleted\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span> ");
            // The Service anchor follows the same Begin, add, run, write, End sequence as the
            // System anchor, with its own id.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c07298e3d9b9d8125d7198f043e8c1777c561f3923529fc72f29f2c92940ee1a20706", async() => {
                // The child content puts the directionHelper icon for the service's direction
                // before the service name, both bound on the client.
                WriteLiteral("<span ng-bind-html=\"directionHelper.getIcon(contract.Service.Direction)\"></span> {{contract.Service.Name}}");
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            // Uses the Service href attribute, so this link points at the service and not the
            // system.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                // As with System, the fallback renders the icon-and-name content when the helper
                // left the content untouched.
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the Service scope so the writes that follow go back to the page.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("</div>\r\n                    </td>\r\n\t\t\t\t\t");
#nullable restore
#line (123,6)-(123,157) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Body metadata cells for this row, bound to the row variable "contract".
Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart(){NgModel = "contract"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (125,6)-(193,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The whole action cell needs WebApiUser. Every check below nests inside it, so without WebApiUser
// no row gets any actions.
if (Html.IsPermitted(PermissionObjectTypes.WebApiUser, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle\">\r\n");
#nullable restore
#line (127,33)-(129,28) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                            // The transport-contract button needs both the contract and the
                            // contract-file permissions, and on the client it shows only if the
                            // contract has a TransportContract.
                            if (Html.IsPermitted(PermissionObjectTypes.WebApiContract, _scopedSettings.Settings) && Html.IsPermitted(PermissionObjectTypes.WebApiContractFile, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <a ng-if=\"contract.TransportContract != null\" class=\"btn btn-primary btn-xs my-1 my-md-0 mr-1\"\r\n                                   title=\"Transport Contract\"");
            // The href is written in two pieces: the server-resolved action URL, then a literal
            // suffix with client bindings.
            BeginWriteAttribute("href", "\r\n                                   href=\"", 9600, "\"", 9718, 2);
#nullable restore
#line (130,39)-(130,93) 2 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The false flag means this value is HTML-encoded as it is written.
WriteAttributeValue("", 9643, Url.Action("Contract", "Admin"), 9643, 32, false);

#line default
#line hidden
#nullable disable
            // The literal suffix is written as it stands. For example, if Url.Action returns
            // "/Admin/Contract" and the row's ContractId is 42, the browser gets
            // "/Admin/Contract/42/?TransportContract".
            WriteAttributeValue("", 9675, "/{{contract.ContractId}}/?TransportContract", 9675, 43, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"fal fa-microchip fa-fw\"></i>\r\n                                </a>\r\n");
#nullable restore
#line (133,29)-(134,28) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            // The Full Details button passes the click event and the row to showFull and carries
            // two caret icons, one hidden. The Action toggle uses data-boundary="window" so the
            // menu can extend outside the scrolling table.
            WriteLiteral("                            <button class=\"btn btn-primary btn-xs my-1 my-md-0 mr-1\"\r\n                                    ng-click=\"showFull($event, contract)\"\r\n                                    title=\"Full Details\">\r\n                                <i class=\"far fa-caret-square-down\"></i>\r\n                                <i class=\"far fa-caret-square-up ng-hide\"></i>\r\n                            </button>\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                Action\r\n                            </button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                ");
#nullable restore
#line (143,33)-(143,187) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                           // Menu entries for opening the row's contract elsewhere, built by a
                           // shared part from the row variable.
                           Write(await Html.PartialAsync("Parts/OpenLandscapeDropdownMenuPart", new BasePart(){NgModel = "contract"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
#nullable restore
#line (145,33)-(145,187) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                           // Repository menu entries from the same part pattern.
                           Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new BasePart(){NgModel = "contract"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                             \r\n                                <a class=\"dropdown-item\"");
            // The View link is written to every row that has an action cell, with no permission
            // check of its own.
            BeginWriteAttribute("href", " href=\"", 11151, "\"", 11219, 2);
#nullable restore
#line (147,65)-(147,103) 2 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
WriteAttributeValue("", 11158, Url.Action("Contract", "Repository"), 11158, 37, false);

#line default
#line hidden
#nullable disable
            // Appends the client-bound id to the Repository Contract action URL.
            WriteAttributeValue("", 11195, "/{{contract.ContractId}}", 11195, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n");
#nullable restore
#line (149,33)-(151,32) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                // ApiContracts gates Edit, Duplicate and Export as a group. The
                                // delete/restore block further down checks it again on its own.
                                if (Html.IsPermitted(PermissionObjectTypes.ApiContracts, _scopedSettings.Settings)) {
                                    // Chooses the Edit target by the current controller. This
                                    // needs a "Controller" route value, because if it is missing
                                    // the indexer yields null and ToString throws.
                                    if (Strings.Compare(this.ViewContext.RouteData.Values["Controller"].ToString(), "Admin", true)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 11741, "\"", 11804, 2);
#nullable restore
#line (152,62)-(152,106) 2 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Under the Admin controller, Edit goes to the Admin Contract action plus the id.
WriteAttributeValue("", 11748, Url.Action("Contract", "Admin"), 11748, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11780, "/{{contract.ContractId}}", 11780, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
#nullable restore
#line (155,55)-(157,40) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                    }
                                    else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 12057, "\"", 12130, 2);
#nullable restore
#line (158,62)-(158,104) 2 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// Outside Admin, the URL the helper returns for the Repository controller gets
// "/Contract/{id}/Edit" appended below.
WriteAttributeValue("", 12064, Url.Action("", "Repository"), 12064, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 12092, "/Contract/{{contract.ContractId}}/Edit", 12092, 38, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
#nullable restore
#line (161,43)-(162,62) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            // Duplicate is offered only for contracts that are not deleted, and it hands the row
            // to duplicateSelectedContract on the client.
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"contract.IsDeleted==false\" ng-click=\"duplicateSelectedContract(contract)\">\r\n                                        <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                    </a>\r\n");
#nullable restore
#line (165,37)-(165,112) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                     // The export button is built for the "contract" row variable,
                                     // and it is written only inside the ApiContracts branch.
                                     Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("contract", true)));

#line default
#line hidden
#nullable disable
#nullable restore
#line (166,33)-(166,40) 2 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (169,33)-(169,142) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                           // The Mapify/Mermaid menu part receives the type "Contract" and the
                           // client expression for the row's id.
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Contract", "contract.ContractId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (170,33)-(171,105) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                // This checks the Mapify feature directly again, where the earlier
                                // sections reused hasMapify.
                                if (Html.IsPartActive(GallerelFeatures.Mapify)) {

#line default
#line hidden
#nullable disable
            // Opens the Mapify view for the row's transport contract, and shows only if the
            // contract has one.
            WriteLiteral("                                    <a ng-if=\"contract.TransportContract != null\" class=\"dropdown-item dropdown-item-link\" ng-click=\"openMapifyModal(MapTypeEnum.TransportContract, contract.TransportContract.TransportContractId)\">\r\n                                        <i class=\"far fa-fw fa-chart-network\"></i> Show Transport Contract in Mapify\r\n                                    </a>\r\n");
#nullable restore
#line (174,33)-(178,64) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // The Mermaid entry needs no Mapify check, but it still requires a TransportContract
            // on the row.
            WriteLiteral("                                <a ng-if=\"contract.TransportContract != null\" class=\"dropdown-item dropdown-item-link\" ng-click=\"openMermaidModal(MapTypeEnum.TransportContract, contract.TransportContract.TransportContractId)\">\r\n                                    <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\" alt=\"Mermaid\" class=\"n-mermaid-fw\" /> Show Transport Contract in Mermaid\r\n                                </a>\r\n\r\n");
#nullable restore
#line (182,33)-(184,44) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                // Delete and Restore need ApiContracts. Because they switch on
                                // IsDeleted, at most one of them shows. Each one first stores the
                                // row through setSelectedContract, and then its modal acts on that
                                // row.
                                if (Html.IsPermitted(PermissionObjectTypes.ApiContracts, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <div class=\"dropdown-divider\"></div>\r\n                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"contract.IsDeleted==false\" data-toggle=\"modal\" data-target=\"#ConfirmModalDelete\" ng-click=\"setSelectedContract(contract)\">\r\n                                        <i class=\"far fa-fw fa-trash-can\"></i> Delete\r\n                                    </a>\r\n                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"contract.IsDeleted==true\" data-toggle=\"modal\" data-target=\"#ConfirmModalRestore\" ng-click=\"setSelectedContract(contract)\">\r\n                                        <i class=\"fas fa-fw fa-trash-restore-alt\"></i> Restore\r\n                                    </a>\r\n");
#nullable restore
#line (189,33)-(190,32) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // Closes the dropdown menu and the action cell.
            WriteLiteral("                            </div>\r\n                        </td>\r\n");
#nullable restore
#line (192,28)-(194,6) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the row template and the table, then adds the pagination count labelled
            // "Contract" inside the ng-show wrapper.
            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
#nullable restore
#line (197,6)-(197,116) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Contract")));

#line default
#line hidden
#nullable disable
            // Closes the ng-show wrapper opened before the table.
            WriteLiteral("\r\n</div>\r\n\r\n\r\n");
#nullable restore
#line (200,2)-(200,141) 1 "..\..\Views\Shared\Admin\Repository\ContractsPartial.cshtml"
// The no-results part reads the same "tableData" and "numberOfItems" names as the table panel, so
// it can react to an empty result that hides the table.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart(){NgModel = "tableData", DisplayName = "Contracts", Id = "contracts", NumberOfItems = "numberOfItems"}));

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the view engine before rendering. Its Settings value goes into every permission
        /// check and into the name-link helper.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        /// <summary>
        /// Injected by the view engine; ExecuteAsync does not use it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds the server parts of the action URLs. It is set on each activation, so the URLs
        /// follow the current request's routing.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        /// <summary>
        /// Injected view component helper; ExecuteAsync does not use it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        /// <summary>
        /// Injected JSON helper; ExecuteAsync does not use it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Renders every partial and answers the IsPermitted and IsPartActive checks, and the
        /// NameViewEditUrl helper hangs off it too.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<
#nullable restore
object
#line default
#line hidden
#nullable disable
        > Html { get; private set; } = default!;
        #nullable disable
        /// <summary>
        /// A single runner per page instance executes the helpers of both anchor links.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
