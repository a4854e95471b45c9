/*
 * Renders a role-picking dialog whose markup is driven by AngularJS: two tabs list all roles and
 * the selected roles, each with its own filters, paging and empty-state partials. ExecuteAsync
 * writes literal HTML, model-derived attributes and awaited partial views to the page output
 * strictly in document order, so each await must finish before the next write. The RoleEditModal
 * model picks the dialog id, the client-side manager name and which permit columns the selected
 * table gets. Two script blocks go through tag helpers between paired Begin and End calls on a
 * scope manager that is created on first use. The properties at the end are injected by the
 * framework before rendering starts.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    /// <summary>
    /// The Identifier metadata ties this page class to the view path it is resolved by;
    /// CreateNewOnMetadataUpdate asks hot reload to create a new type for changes instead of
    /// patching this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/RoleModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_RoleModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.RoleEditModal>
    {
        /// <summary>
        /// Static and shared by every render. A script element of type text/ng-template is not run
        /// by the browser; AngularJS stores its body in the template cache under the element's id,
        /// which is how the checkbox column headers below find their markup.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id is the cache key that the All table's checkbox column looks up through
        /// header="'modal/roleHeaderCheckbox.html'"; both strings must stay identical or the header
        /// renders empty. Wrapping the value in HtmlString keeps it from being encoded again.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/roleHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Cache key for the Selected table's header template, matched by
        /// header="'modal/roleHeaderCheckboxSelected.html'" further down; renaming one side without
        /// the other loses the "remove all" header checkbox.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/roleHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the script element being processed; Begin replaces it and End
        /// restores the enclosing one, so it is only meaningful between a Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every tag helper that has been added to the current context, in the order they were
        /// added.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Stays null until the scope manager property is first read, so a render that never
        /// reaches a script element never allocates one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is given StartTagHelperWritingScope and EndTagHelperWritingScope so that a
        /// script element's child content is written into a buffer instead of straight to the page
        /// output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The first read creates the manager; later reads during the same page instance
                // return that same object, which is what lets Begin and End pair up across the two
                // script blocks.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both helper fields are reassigned for each script element, so after a render they refer
        /// to the helpers of the second block.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;

        /// <summary>
        /// Builds the entire dialog in one pass. Literal text, encoded model values, partial output
        /// and tag helper output are appended in the exact order they must appear, and the await on
        /// each partial keeps later writes from overtaking it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral(@"<div class=""modal""");

// Opens the id attribute with one value part. With a single part, Razor leaves the whole attribute
// out when that value is null or false, so a null ModalId yields a div with no id at all.
BeginWriteAttribute("id", " id=\"", 77, "\"", 96, 1);
// The false argument marks the value as non-literal, so ModalId is HTML-encoded before it is
// written into the attribute.
WriteAttributeValue("", 82, Model.ModalId, 82, 14, false);

EndWriteAttribute();
// Every AngularJS expression inside this element, such as modal, tableControl and tableData, is
// evaluated against the scope of roleModalController.
WriteLiteral(" ng-controller=\"roleModalController\"");

// ng-init is assembled from six parts that alternate model values and fixed text. With JSManager
// "roleMgr" and ModalId "roleModal" the attribute becomes
// roleMgr.setModal(init('roleModal',roleMgr)); so the modal id is passed as a quoted string while
// the manager name is passed as an expression.
BeginWriteAttribute("ng-init", " \r\n        ng-init=\"", 133, "\"", 226, 6);
// Non-literal part: JSManager is HTML-encoded, not script-escaped, so it goes into the expression
// exactly as the manager's name.
WriteAttributeValue("", 153, Model.JSManager, 153, 18, false);
WriteAttributeValue("", 171, ".setModal(init('", 171, 16, true);
WriteAttributeValue("", 187, Model.ModalId, 187, 16, false);
WriteAttributeValue("", 203, "',", 203, 2, true);
WriteAttributeValue("", 205, Model.JSManager, 205, 18, false);
WriteAttributeValue("", 223, "));", 223, 3, true);

EndWriteAttribute();
// The ng-class toggles between fullscreen and normal layout classes based on modal.isMaximized;
// tabindex -1 and role dialog follow the usual markup for a focusable dialog.
WriteLiteral(" \r\n        ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" \r\n        tabindex=\"-1\" role=\"dialog\"");

// A single-part attribute like the id, so it is also dropped when ModalId is null.
BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 371, "\"", 403, 1);
WriteAttributeValue("", 389, Model.ModalId, 389, 14, false);

EndWriteAttribute();
// Opens the dialog and content wrappers; the last literal in this method closes these two divs
// together with the outer modal div.
WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line (12,13)-(12,67) "/Views/Shared/Modals/RoleModal.cshtml"
// Unlike the other partials here, the header gets the whole RoleEditModal, not a purpose-built
// part model, so it can read any property the dialog model has.
Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
// The tab links target roles-all-tab and roles-selected-tab by href, which must match the tab-pane
// ids further down; the counts in brackets come from tableControl.table.all.count and
// tableControl.table.selected.count.
WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card mb-3"">
                    <div class=""card-header"">
                        <nav>
                            <div class=""nav nav-tabs card-header-tabs"">
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab"" href=""#roles-all-tab""><i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})</a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab"" href=""#roles-selected-tab""><i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0"">
                        <div class=""tab-content"">
                            <div id=""roles-all-tab"" class=""tab-pane active"">
                                <div class=""p-3 bg-dark"">
                        ");
// Continues the same literal markup; opens the filter row of the All tab.
WriteLiteral(@"            <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (33,45)-(33,148) "/Views/Shared/Modals/RoleModal.cshtml"
                                       // The text filter writes into
                                       // tableControl.table.all.filters; the Selected tab gets its
                                       // own filters object, so filtering one table does not
                                       // narrow the other.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (35,45)-(35,180) "/Views/Shared/Modals/RoleModal.cshtml"
                                       // Bound to the same filters object as the text filter. The
                                       // deleted-status column of the All table is shown by ng-if
                                       // on filters.includeDeleted, so turning this on both adds
                                       // that column and, presumably through the controller,
                                       // changes the rows.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart { NgModel = "tableControl.table.all.filters", DisplayName = "Roles" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
#nullable restore
#line (38,33)-(38,168) "/Views/Shared/Modals/RoleModal.cshtml"
                           // Status and loading panel for the table data, given the client manager
                           // name tableData and the expression that holds the number of items
                           // shown.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
// Whitespace before the first script element, keeping the markup layout.
WriteLiteral("\r\n\r\n                                ");
            // Opens the first script element's tag helper scope with a unique id string; the
            // lambda writes the element's child content only when it is requested after the
            // helpers have run.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "104e977d4ae4eb0ca491cbdb058e9839b55ab70a780e97b20527f0412f79fb8910400", async() => {
                // The template body is the master checkbox for the All table; changing it calls
                // tableControl.checkboxAllMasterChange(), and its input id must differ from the
                // Selected tab's master checkbox id.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""RolesTableMasterChecked"" name=""RolesTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""RolesTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Two helpers target script elements, and both are added to the same context so each
            // can process the element in turn.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // The type value goes to the MVC script helper's Type property and is also registered
            // as a tag helper attribute, whereas the id below is added as a plain HTML attribute
            // that is passed through to the output.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs the helpers added to the context against this element's output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the child-content lambda is executed now and its
            // buffered result becomes the element's content; content a helper has already set is
            // kept as is.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element, tags and content, to the page output.
            Write(__tagHelperExecutionContext.Output);
            // End closes this scope and returns the enclosing context, restoring the state that
            // existed before Begin.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The table is wrapped in ng-hide plus ng-show on showCount, so it stays hidden until
            // AngularJS evaluates the expression and remains hidden while showCount is 0. ng-table
            // uses the custom card pager template, and each row binds to an item from $data.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.all.showCount > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.all.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td data-title=""''"" ng-if=""tableControl.table.all.filters.includeDeleted"" sortable=""'IsDeleted'"" class=""table-col-deleted"">
                                                        <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Role is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                        <span class=""badge badge-success"" ng-show=""!item.IsDeleted"" title=""This Role is available""><i ");
            // The checkbox column's header attribute names the template registered by the first
            // script element, so that header shows the master checkbox. A row checkbox binds
            // item.checked and calls checkboxChange(item, false); the false marks a change that
            // came from the All table.
            WriteLiteral(@"class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/roleHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""RolesTableChecked_{{$index}}"" name=""RolesTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""RolesTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">");
            // Long descriptions go through the valrito-read-more directive with no limit attribute
            // in this table.
            WriteLiteral(@"
                                                        {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Description'"" sortable=""'Description'"">
                                                        <div valrito-read-more valrito-text=""{{item.Description}}""></div>
                                                    </td>
                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line (72,41)-(72,227) "/Views/Shared/Modals/RoleModal.cshtml"
                                   // Pagination summary for the All table; the "Role" constructor
                                   // argument is passed alongside the pagination and ngTable
                                   // expressions of the All table.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Role") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
// Closes the pagination wrapper and the All table's ng-show block.
WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (75,33)-(75,208) "/Views/Shared/Modals/RoleModal.cshtml"
                           // Empty-state partial for the All tab, keyed by showCount and given the
                           // id "roles", which must stay different from the Selected tab's
                           // "roles_noselection".
                           Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Roles", Id = "roles", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
// Starts the Selected tab pane, whose id must match the second tab link's href.
WriteLiteral(@"
                            </div>

                            <div id=""roles-selected-tab"" class=""tab-pane"">
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (81,45)-(81,152) "/Views/Shared/Modals/RoleModal.cshtml"
                                       // Text filter for the Selected table, bound to its own
                                       // filters object; this tab has no include-deleted toggle.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
// Closes the Selected tab's filter row before the second script element.
WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Same Begin/End pattern as the first script element, with its own unique id so the
            // two elements' contexts never mix.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "104e977d4ae4eb0ca491cbdb058e9839b55ab70a780e97b20527f0412f79fb8917535", async() => {
                // Template body for the "Remove all Roles" master checkbox, which calls
                // checkboxSelectedMasterChange().
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Roles"">
                                        <input class=""custom-control-input"" id=""RolesTableMasterCheckedSelected"" name=""RolesTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""RolesTableMasterCheckedSelected""></label>
                                    </div>
                                ");
            }
            );
            // New helper instances are created for this element rather than reusing the first
            // block's instances.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Uses the second id, so this template is cached under
            // modal/roleHeaderCheckboxSelected.html.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // Same run, content and output sequence as for the first script element.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // This table is shown when selected.count is above 0, while the All table uses
            // showCount. Row checkboxes call checkboxChange(item, true); the true marks a change
            // from the Selected table, as opposed to false in the All table.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.selected.count > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.selected.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/roleHeaderCheckboxSelected.html'"">
                                                        <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove this Role"">
                                                            <input class=""custom-control-input"" id=""RolesTableCheckedSelected_{{$index}}"" name=""RolesTableCheckedSelected_{{$index}}"" ng-model=""t");
            // Deleted roles here get a warning badge inline with the name rather than the separate
            // status column the All table uses.
            WriteLiteral(@"ableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""RolesTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Role is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span> {{item.Name}}
                                                    </td>
");
#nullable restore
#line (113,53)-(113,68) "/Views/Shared/Modals/RoleModal.cshtml"
                                     // When ShowPermissions is false, only Name and Description
                                     // follow, with no limit on the description. When it is true,
                                     // the description gets valrito-limit 32 and permit columns
                                     // are added after it.
                                     if (Model.ShowPermissions)
                                    {

#line default
#line hidden
#nullable disable
// Written only inside the ShowPermissions branch; the valrito-limit of 32 is the sole difference
// from the description cell in the other branch.
WriteLiteral("                                                        <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                            <div valrito-read-more valrito-text=\"{{item.Description}}\" valrito-limit=\"32\"></div>\r\n                                                        </td>\r\n");
#nullable restore
#line (117,57)-(117,96) "/Views/Shared/Modals/RoleModal.cshtml"
                                         // Picks one permit column set, in order:
                                         // UseC4DiagramSetPermissions first, then a Monitor
                                         // ViewType, otherwise the log set. For example,
                                         // UseC4DiagramSetPermissions true together with ViewType
                                         // Monitor still yields the repository columns, because
                                         // the first test wins.
                                         if (Model.UseC4DiagramSetPermissions)
                                        {

#line default
#line hidden
#nullable disable
// Column header markup comes from a template name looked up on the client, in the same way as the
// checkbox headers.
WriteLiteral("                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-repository-access.html\'\">\r\n                                                                <div>");
#nullable restore
#line (119,86)-(119,252) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // The main repository permit, bound to
                                               // item.p560.value, uses selectDirectorMainPermits
                                               // and has no Disabled expression. AppendTo is a CSS
                                               // id selector built from ModalId: "roleModal" gives
                                               // "#roleModal".
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p560.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-repository-modify.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (122,86)-(122,307) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // A dependent permit that is disabled while
                                               // item.p560.value.value == false. With AngularJS
                                               // loose equality, false matches but null or
                                               // undefined do not, so an unset main permit leaves
                                               // this select enabled.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p5601.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p560.value.value == false" }));

#line default
#line hidden
#nullable disable
// Closes the second repository permit cell and ends the repository branch's markup.
WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (124,55)-(130,12) "/Views/Shared/Modals/RoleModal.cshtml"
                                        }
                                        else if (Model.ViewType == Gallerel.Libraries.Model.Config.MessageViewType.Monitor)
                                        {

#line default
#line hidden
#nullable disable
// Monitor set: item.p210.value is the main permit, and the five cells after it depend on it.
WriteLiteral("                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-access.html\'\">\r\n                                                                <div>");
#nullable restore
#line (128,86)-(128,248) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Main monitor permit with
                                               // selectDirectorMainPermits; it has no Disabled
                                               // expression, so it is always editable.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p210.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-execute-action.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (131,86)-(131,308) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Each of the following monitor permits uses
                                               // selectDirectorPermits and is disabled while
                                               // item.p210.value.value == false.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p2100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-metrics.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (134,86)-(134,310) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Same dependency on the main monitor permit as the
                                               // cell before it, bound to item.p2104.value.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p2104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-history.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (137,86)-(137,309) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Bound to item.p2101.value, with the same
                                               // dependency on item.p210.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p2101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-repository.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (140,86)-(140,311) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Bound to item.p2102.value, with the same
                                               // dependency on item.p210.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p2102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-articles.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (143,86)-(143,310) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Last monitor permit, bound to item.p2103.value,
                                               // with the same dependency on item.p210.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p2103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
// Closes the last monitor cell; the fallback branch that follows handles any ViewType other than
// Monitor.
WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (145,55)-(227,12) "/Views/Shared/Modals/RoleModal.cshtml"
                                        }
                                        else
                                        {

#line default
#line hidden
#nullable disable
// Fallback set for any other ViewType: item.p110.value is the main permit.
WriteLiteral("                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-access.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (149,86)-(149,249) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Main log permit with selectDirectorMainPermits and
                                               // no Disabled expression.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p110.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-context.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (152,86)-(152,308) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Dependent on the main log permit: disabled while
                                               // item.p110.value.value == false.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p1101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-body.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (155,86)-(155,305) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Bound to item.p1100.value, with the same
                                               // dependency on item.p110.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p1100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-transformed.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (158,86)-(158,311) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Bound to item.p1104.value, with the same
                                               // dependency on item.p110.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p1104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-resend.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (161,86)-(161,308) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // Bound to item.p1102.value, with the same
                                               // dependency on item.p110. The next cell also
                                               // depends on this value.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p1102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-repair.html\'\">\r\n                                                                <div>");
                #nullable restore
#line (164,86)-(164,375) "/Views/Shared/Modals/RoleModal.cshtml"
                                               // The only permit here that depends on two others:
                                               // it is disabled when either item.p110 or item.p1102
                                               // is false. For example, p110 true with p1102 false
                                               // leaves it disabled, while p110 true with p1102
                                               // true enables it.
                                               Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart { NgModel = "item.p1103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = "item.p110.value.value == false || item.p1102.value.value == false" }));

#line default
#line hidden
#nullable disable
// Closes the last log permit cell; the braces that follow end both the inner choice and the
// ShowPermissions branch.
WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (166,48)-(166,55) "/Views/Shared/Modals/RoleModal.cshtml"
                                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line (168,45)-(168,58) "/Views/Shared/Modals/RoleModal.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
WriteLiteral("                                                        <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                            <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                        </td>\r\n");
#nullable restore
#line (173,45)-(173,52) "/Views/Shared/Modals/RoleModal.cshtml"
                                    }

#line default
#line hidden
#nullable disable
// Closes the Selected table's row template, table and responsive wrapper, then opens its
// pagination area.
WriteLiteral("                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
#nullable restore
#line (178,41)-(178,247) "/Views/Shared/Modals/RoleModal.cshtml"
                                   // Pagination summary bound to the Selected table's own
                                   // pagination and ngTable expressions.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Role") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
// Closes the pagination area and the selected.count ng-show block.
WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (181,33)-(181,211) "/Views/Shared/Modals/RoleModal.cshtml"
                           // Uses the TableNoSelection partial but reuses the TableNoResultsPart
                           // model. It is keyed by selected.count and given the id
                           // "roles_noselection" so that it does not clash with the All tab's
                           // "roles".
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Roles", Id = "roles_noselection", NumberOfItems = "tableControl.table.selected.count" }));

#line default
#line hidden
#nullable disable
// Closes the Selected tab pane, the tab content, the card body and the card.
WriteLiteral(@"
                            </div>
                        </div>
                    </div>
                </div>
            </div>
            ");
#nullable restore
#line (186,13)-(186,83) "/Views/Shared/Modals/RoleModal.cshtml"
       // Called without a model argument, so the footer partial receives this view's
       // RoleEditModal.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
// Closes the modal-content, modal-dialog and outer modal divs opened at the top.
WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }

        /// <summary>
        /// The RazorInject attribute has the page activator set this property from the request's
        /// services before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Framework service set the same way; it is available to expressions in the view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed HTML helper used by every PartialAsync call in ExecuteAsync; partials called
        /// without a model get this page's model through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.RoleEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
