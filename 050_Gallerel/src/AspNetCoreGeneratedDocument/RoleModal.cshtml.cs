/*
 * Renders the role-picking dialog as HTML for an AngularJS controller named roleModalController.
 * ExecuteAsync writes the markup top to bottom, putting Model values into attributes and awaiting
 * each partial view so output stays in document order. The dialog has two tabs: an "All" table
 * where roles are ticked and a "Selected" table where they are removed. Both tables read their
 * rows, filters, counts and paging from client scope objects under tableControl and tableData. The
 * selected table's permission columns are chosen on the server from the model's flags. Two script
 * elements are run through tag helpers to emit AngularJS header templates, using a lazily built
 * scope manager whose Begin and End calls must stay paired.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using PermitPart = global::Gallerel.WebClientCore.Models.Parts.Select2.PermitPart;
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.WebClientCore;
    using Gallerel;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Select2;
    using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden

#nullable restore
#line (1,2)-(1,17) 1 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable

#nullable restore
#line (3,2)-(3,20) 3 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable

#nullable restore
#line (4,2)-(4,29) 4 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable

#nullable restore
#line (5,2)-(5,23) 5 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable

#nullable restore
#line (6,2)-(6,41) 6 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// Page typed to RoleEditModal, so Model exposes the values read below: ModalId, JSManager,
    /// ShowPermissions, UseC4DiagramSetPermissions, ViewType and ResendRepairSwitches. The
    /// Identifier metadata is the view path that view lookup resolves to this class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/RoleModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_RoleModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.RoleEditModal>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole response in one pass. Server-side branches are decided once per render,
        /// and the row markup they emit becomes a template that ng-repeat copies on the client. The
        /// permission columns chosen here are therefore the same for every role row.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Root element of the dialog; the controller and ng-init set on it bind every Angular
            // expression inside.
            WriteLiteral("<div class=\"modal\"");
            // The trailing count tells the writer how many WriteAttributeValue calls come before
            // EndWriteAttribute; here it is one. With a single value, Razor drops the whole
            // attribute when that value is null.
            BeginWriteAttribute("id", " id=\"", 77, "\"", 96, 1);
#nullable restore
#line (12,87)-(12,106) 171 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
// ModalId is written HTML-encoded because the literal flag is false. The same value feeds
// aria-labelledby and every picker's AppendTo, so the dialog's id and those references always
// agree.
WriteAttributeValue("", 82, Model.ModalId, 82, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"roleModalController\"");
            // ng-init is assembled from six pieces, matching the count of six. For example,
            // JSManager "rolesManager" and ModalId "roleModal" give
            // rolesManager.setModal(init('roleModal',rolesManager));.
            BeginWriteAttribute("ng-init", " \r\n        ng-init=\"", 133, "\"", 226, 6);
#nullable restore
#line (13,21)-(13,35) 894 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
// JSManager appears twice: once as the object whose setModal is called, and again as the second
// argument to init.
WriteAttributeValue("", 153, Model.JSManager, 153, 18, false);

#line default
#line hidden
#nullable disable
            // Fixed fragments carry the literal flag true and are written as they stand between
            // the two model values.
            WriteAttributeValue("", 171, ".setModal(init('", 171, 16, true);
#nullable restore
#line (13,54)-(13,73) 897 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
WriteAttributeValue("", 187, Model.ModalId, 187, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 203, "',", 203, 2, true);
#nullable restore
#line (13,88)-(13,108) 900 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
WriteAttributeValue("", 205, Model.JSManager, 205, 18, false);

#line default
#line hidden
#nullable disable
            // Closes the call expression; without this fragment the ng-init text would not parse
            // as a statement.
            WriteAttributeValue("", 223, "));", 223, 3, true);
            EndWriteAttribute();
            // modal.isMaximized toggles between the fullscreen and normal class. tabindex -1 lets
            // the dialog take focus without joining the tab order.
            WriteLiteral(" \r\n        ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" \r\n        tabindex=\"-1\" role=\"dialog\"");
            // Another single-value attribute; it points the dialog's accessible label at ModalId.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 371, "\"", 403, 1);
#nullable restore
#line (15,62)-(15,81) 967 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
WriteAttributeValue("", 389, Model.ModalId, 389, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Wrappers for the extra-large dialog; the header partial renders first inside the
            // content box.
            WriteLiteral(@" >
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
#nullable restore
#line (18,13)-(18,84) 997 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
       // The header gets the full RoleEditModal, unlike the filter and table partials, which get
       // small part objects naming client scope paths.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // The tab counters read tableControl.table.all.count and selected.count. Each href
            // must match a tab-pane id below, or the tab switch finds no pane.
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
            // Filter row of the All tab: a text filter on the left and the include-deleted switch
            // on the right.
            WriteLiteral(@"                   <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (37,45)-(37,118) 1717 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                       // The filter writes into tableControl.table.all.filters,
                                       // the same object the All table reads when it reloads.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (40,45)-(40,149) 1919 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                       // Sets includeDeleted on the All filters. The same flag,
                                       // through ng-if, also decides whether the All table shows
                                       // its Deleted/Available column.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Roles" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
#nullable restore
#line (44,33)-(44,161) 2110 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                           // Loading and message panel for the tableData manager. showCount tells
                           // it how many items are being loaded.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            // Opens a tag-helper scope for a script element whose body is buffered through the
            // lambda. The string argument is the element's unique id for the runner.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f2f39ffdf69516e7656175fd6441faef80fd1fc631f514bb4c0a31b51140571b10400", async() => {
                // Header template for the All table's checkbox column; the master checkbox calls
                // checkboxAllMasterChange when toggled.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""RolesTableMasterChecked"" name=""RolesTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""RolesTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Both script tag helpers are created fresh for this element and attached to the same
            // context, so both see its attributes.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type comes from the shared text/ng-template attribute. AngularJS stores such a
            // script's body under its id instead of running it, which lets the table column header
            // find it by name.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            // type is bound to the helper's property, while the id goes on as a plain HTML
            // attribute. For this element the id is modal/roleHeaderCheckbox.html.
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs every attached helper in order before any output is taken.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper replaced the body, the buffered lambda content becomes the element's
            // content; without this the template would render empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element. End then restores the outer context, and it must
            // run once for every Begin.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The All table stays hidden while showCount is 0; the ng-hide class keeps it hidden
            // before Angular first evaluates. Its checkbox column header uses the template
            // registered above by id, and each row's toggle calls checkboxChange with false.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.all.showCount > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.all.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td data-title=""''"" ng-if=""tableControl.table.all.filters.includeDeleted"" sortable=""'IsDeleted'"" class=""table-col-deleted"">
                                                        <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Role is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                        <span class=""badge badge-success"" ng-show=""!item.IsDeleted"" title=""This Role is available"">");
            // The checkbox column header names the template registered just above. That id string
            // must match the script element's id attribute exactly.
            WriteLiteral(@"<i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/roleHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""RolesTableChecked_{{$index}}"" name=""RolesTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""RolesTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">" );
            // Name is sortable. Description goes through the read-more directive with no limit in
            // this table.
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
#line (75,41)-(75,185) 4060 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                   // Pagination count for the All table, bound to its pagination
                                   // object and ngTable instance, with "Role" as the item label.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Role") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (78,33)-(78,184) 4328 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                           // No-results notice keyed to showCount. It appears when the All table
                           // has nothing to show and uses the "roles" id.
                           Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Roles", Id = "roles", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            // Selected tab: it has only a text filter, since this table has no include-deleted
            // switch.
            WriteLiteral(@"
                            </div>

                            <div id=""roles-selected-tab"" class=""tab-pane"">
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (84,45)-(84,120) 4619 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                       // Writes into tableControl.table.selected.filters, kept
                                       // apart from the All filters so each tab filters on its
                                       // own.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
            // Second header template, built the same way as the first. Its id is
            // modal/roleHeaderCheckboxSelected.html, matching the Selected table's checkbox
            // header.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f2f39ffdf69516e7656175fd6441faef80fd1fc631f514bb4c0a31b51140571b17535", async() => {
                // Danger-styled master checkbox; toggling it calls checkboxSelectedMasterChange.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Roles"">
                                        <input class=""custom-control-input"" id=""RolesTableMasterCheckedSelected"" name=""RolesTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""RolesTableMasterCheckedSelected""></label>
                                    </div>
                                ");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // This is the only step that differs from the first template: the second id attribute.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Visibility here depends on selected.count, not showCount, so the table appears as
            // soon as any role is picked. Rows use the danger checkbox header.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.selected.count > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.selected.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/roleHeaderCheckboxSelected.html'"">
                                                        <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove this Role"">
                                                            <input class=""custom-control-input"" id=""RolesTableCheckedSelected_{{$index}}"" name=""RolesTableCheckedSelected_{{$index}}"" ng-model=""t");
            // Row toggles call checkboxChange with true, which tells the controller this is the
            // Selected table. Deleted roles stay listed with a warning badge next to the name.
            WriteLiteral(@"ableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""RolesTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Role is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span> {{item.Name}}
                                                    </td>
");
#nullable restore
#line (119,49)-(177,49) 6312 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
   // Decided once on the server. With ShowPermissions the description is cut to 32 characters and
   // permit columns follow; otherwise only an uncut description column is emitted.
   if (Model.ShowPermissions)
  { 

#line default
#line hidden
#nullable disable
            // The valrito-limit of 32 leaves room for the permit columns that follow in the same row.
            WriteLiteral(@"                                                        <td data-title=""'Description'"" sortable=""'Description'"">
                                                            <div valrito-read-more valrito-text=""{{item.Description}}"" valrito-limit=""32""></div>
                                                        </td>
");
#nullable restore
#line (123,49)-(144,49) 7023 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
       // UseC4DiagramSetPermissions is checked before ViewType. If it is true and ViewType is
       // Monitor, only the repository columns render; Monitor columns need the flag false, and
       // every other ViewType gets the log columns.
       if(Model.UseC4DiagramSetPermissions)
      { 

#line default
#line hidden
#nullable disable
            // Repository access column; its header template comes from
            // permissions-table/col-repository-access.html.
            WriteLiteral(@"                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-repository-access.html'"">
                                                                <div>");
#nullable restore
#line (126,71)-(126,230) 7334 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Main permit p560 uses selectDirectorMainPermits,
                                                                 // while dependent permits use selectDirectorPermits.
                                                                 // AppendTo is "#" plus ModalId, so ModalId
                                                                 // "roleModal" attaches the dropdown to "#roleModal"
                                                                 // inside the dialog.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p560.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-repository-modify.html'"">
                                                                <div>");
#nullable restore
#line (129,71)-(129,286) 7659 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Disabled is an Angular expression evaluated per
                                                                 // row. The loose == means the modify picker locks
                                                                 // when the main value is false or 0, but not when it
                                                                 // is null or undefined.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p5601.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p560.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (131,57)-(140,49) 8036 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
      }
      else if (Model.ViewType == Gallerel.Libraries.Model.Config.MessageViewType.Monitor)
      {

#line default
#line hidden
#nullable disable
            // Monitor view access column, driven by main permit p210.
            WriteLiteral(@"                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-view-access.html'"">
                                                                <div>");
#nullable restore
#line (134,71)-(134,230) 8379 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Main picker for p210; every other Monitor column
                                                                 // checks its value.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p210.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-execute-action.html'"">
                                                                <div>");
#nullable restore
#line (137,71)-(137,286) 8705 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Execute-action permit p2100, disabled whenever
                                                                 // p210's value equals false.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p2100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-view-metrics.html'"">
                                                                <div>");
#nullable restore
#line (140,71)-(140,286) 9057 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Metrics, history, repository and articles permits
                                                                 // each carry the same p210 disable expression.
                                                                 // Turning off view access therefore greys out all
                                                                 // five dependent Monitor pickers together.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p2104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-view-history.html'"">
                                                                <div>");
#nullable restore
#line (143,71)-(143,286) 9416 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // History permit p2101, gated on p210.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p2101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-view-repository.html'"">
                                                                <div>");
#nullable restore
#line (146,71)-(146,286) 9821 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Repository view permit p2102, gated on p210.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p2102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-monitor-view-articles.html'"">
                                                                <div>");
#nullable restore
#line (149,71)-(149,286) 10216 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Articles permit p2103, gated on p210.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p2103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p210.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (151,57)-(175,49) 10567 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            // Log view access column, driven by main permit p110, which gates every log column
            // after it.
            WriteLiteral(@"                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-view-access.html'"">
                                                                <div>");
#nullable restore
#line (154,71)-(154,230) 10842 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Main picker for p110, using
                                                                 // selectDirectorMainPermits like the other main
                                                                 // permits.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p110.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-view-context.html'"">
                                                                <div>");
#nullable restore
#line (157,71)-(157,288) 11192 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Context permit p1101, disabled when p110's value
                                                                 // equals false.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p1101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-view-body.html'"">
                                                                <div>");
#nullable restore
#line (160,71)-(160,288) 11536 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Body permit p1100, gated on p110 in the same way.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p1100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-view-transformed.html'"">
                                                                <div>");
#nullable restore
#line (163,71)-(163,288) 11894 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Transformed permit p1104, gated on p110.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p1104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = @"item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                            </td>\r\n");
#nullable restore
#line (164,65)-(164,234) 12203 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                              
                                                                // Each note part is built once from
                                                                // ResendRepairSwitches for one object type. It
                                                                // supplies both IsLocked for the picker and the
                                                                // model for the note shown under it, so the lock and
                                                                // the note always agree.
                                                                var resendSwitch = new ResendRepairSwitchNotePart(Model.ResendRepairSwitches, PermissionObjectTypes.Resend);
                                                                var repairSwitch = new ResendRepairSwitchNotePart(Model.ResendRepairSwitches, PermissionObjectTypes.Repair);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-resend.html'"">
                                                                <div>");
#nullable restore
#line (168,71)-(168,249) 12548 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // A locked resend switch turns Disabled into the
                                                                 // constant "true" for every row. Otherwise the
                                                                 // picker follows p110, so with p110 false it is
                                                                 // disabled and with p110 true it is enabled.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p1102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = resendSwitch.IsLocked ? "true" : "item.p110.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                                ");
#nullable restore
#line (169,65)-(169,123) 12803 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                           // Note under the resend picker, rendered from the
                                                           // same resendSwitch part that set the lock.
                                                           Write(await Html.PartialAsync("Parts/ResendRepairSwitchNote", resendSwitch));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                            </td>
                                                            <td class=""table-col-permit"" header-class=""'table-col-permit'"" header=""'permissions-table/col-log-repair.html'"">
                                                                <div>");
#nullable restore
#line (172,71)-(172,308) 13054 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                                 // Repair needs both log access and resend. If not
                                                                 // locked, p110 true with p1102 false still disables
                                                                 // it; only when neither equals false is it enabled.
                                                                 // A locked repair switch disables it regardless.
                                                                 Write(await Html.PartialAsync("Parts/Select2/Permit", new PermitPart() { NgModel = "item.p1103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "#" + Model.ModalId, Disabled = repairSwitch.IsLocked ? "true" : "item.p110.value.value == false || item.p1102.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                                ");
#nullable restore
#line (173,65)-(173,121) 13378 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                                           // Note under the repair picker, from the same
                                                           // repairSwitch part.
                                                           Write(await Html.PartialAsync("Parts/ResendRepairSwitchNote", repairSwitch));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                            </td>\r\n");
#nullable restore
#line (175,49)-(177,49) 13622 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
        }
     
    }
    else
    { 

#line default
#line hidden
#nullable disable
            // Without permissions the description column is the last cell and uses no length
            // limit.
            WriteLiteral(@"                                                        <td data-title=""'Description'"" sortable=""'Description'"">
                                                            <div valrito-read-more valrito-text=""{{item.Description}}""></div>
                                                        </td>
");
#nullable restore
#line (181,49)-(184,49) 13749 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
    } 

#line default
#line hidden
#nullable disable
            // Closes the Selected row template and table before its paging.
            WriteLiteral(@"                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line (188,41)-(188,187) 13997 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                                   // Pagination for the Selected table, bound to the selected
                                   // pagination and ngTable objects.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Role") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (191,33)-(191,191) 14306 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
                           // Uses TableNoSelection but reuses TableNoResultsPart. It counts
                           // selected.count under the id roles_noselection, which keeps it apart
                           // from the All tab's "roles" id.
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Roles", Id = "roles_noselection", NumberOfItems = "tableControl.table.selected.count" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                            </div>
                        </div>
                    </div>
                </div>
            </div>
            ");
#nullable restore
#line (197,13)-(197,89) 14550 "C:\Projects\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\RoleModal.cshtml"
       // Confirm and close buttons, rendered last inside the dialog content.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the content, dialog and root elements opened at the start.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// RazorInject properties are filled from the service container by the page activator
        /// before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to RoleEditModal and provides the PartialAsync calls used throughout the
        /// render.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.RoleEditModal> Html { get; private set; }
        /// <summary>
        /// Holds the context for whichever script element is being processed; it is replaced by
        /// each Begin and restored by the matching End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Backing field for the scope manager; it stays null until the first script element needs
        /// it.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Built on first use with the page's start and end writing-scope callbacks, so
                // child content is buffered, not written straight to the response.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned for each script element; only the latest instance is held between elements.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        /// <summary>
        /// One runner is reused for both script elements in this render.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Shared across renders because the attribute values never change. The type value makes
        /// AngularJS treat both scripts as templates.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Wrapped in HtmlString so the id is written without encoding. It must match the All
        /// table's header attribute.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/roleHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Id for the Selected table's header template; it must match
        /// modal/roleHeaderCheckboxSelected.html in that column header.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/roleHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
