/*
 * Renders a Bootstrap modal whose content is driven by AngularJS, letting the user browse
 * stylesheets in an "All" tab and review picked ones in a "Selected" tab, each with a filter, an
 * ngTable grid, a pagination count and an empty-state message. ExecuteAsync writes markup strictly
 * top to bottom, interleaving literal HTML with values from the StandardEditModal model (ModalId,
 * JSManager) and awaited partial views that write into the same output. Two script elements of
 * type text/ng-template pass through tag helpers and supply the header-checkbox templates that the
 * grids reference by id. One execution-context field is reused for both script elements, so each
 * Begin must be matched by End before the next Begin.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line default
    #line hidden
    #nullable restore
    #line 1 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
    using Gallerel.WebClientCore.Models.Modals;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Tables;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
    using Gallerel.WebClientCore.Models.Panels;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Filters;

    #line default
    #line hidden
    #nullable disable
    /// <summary>
    /// Registers this page under the view path that view lookups such as Html.PartialAsync resolve
    /// against, so the path string must match the view's location.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/StylesheetModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_StylesheetModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StandardEditModal>
    {
        /// <summary>
        /// Holds the context of the tag-helper element currently being processed; it is set by the
        /// scope manager's Begin and restored by End, so it is only meaningful between those two
        /// calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner is reused for every tag-helper element on the page; it runs the helpers
        /// registered on whatever context it is given.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Lazily created scope manager; its two delegates let child content of a tag-helper
        /// element be written into a separate buffer instead of straight to the page output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Creation is deferred to first access so the manager is only built when a
                // tag-helper element is actually rendered; later accesses reuse the same instance
                // and its stack of open scopes.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both helper fields are overwritten for each script element, so they only refer to the
        /// helpers of the element currently between Begin and End.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Produces the whole modal in one pass; the order of the Write calls is the order of the
        /// HTML, so moving a call moves its markup.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 6 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
 

#line default
#line hidden
#nullable disable

            WriteLiteral("<div class=\"modal\"");
            // The final argument is the number of WriteAttributeValue calls before
            // EndWriteAttribute; here one value, the modal id, fills the id attribute.
            BeginWriteAttribute("id", " id=\"", 81, "\"", 100, 1);
#nullable restore
#line 8 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
// The false flag marks a non-literal value, so ModalId is HTML-encoded before being written.
WriteAttributeValue("", 86, Model.ModalId, 86, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Binds the modal to the AngularJS controller whose scope provides modal,
            // tableControl, tableData and stylesheetTemplateTypeHelper used throughout the markup
            // below.
            WriteLiteral(" ng-controller=\"stylesheetModalController\"");
            // Six values are declared and six WriteAttributeValue calls follow, alternating model
            // values and literal fragments; with JSManager "mgr" and ModalId "m1" the attribute
            // becomes ng-init="mgr.setModal(init('m1',mgr));".
            BeginWriteAttribute("ng-init", " ng-init=\"", 143, "\"", 226, 6);
#nullable restore
#line 8 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
WriteAttributeValue("", 153, Model.JSManager, 153, 18, false);

#line default
#line hidden
#nullable disable
            // Literal fragments carry true, so they are written as is; the quote opened here is
            // closed by the fragment written after ModalId.
            WriteAttributeValue("", 171, ".setModal(init(\'", 171, 16, true);
#nullable restore
#line 8 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
WriteAttributeValue("", 187, Model.ModalId, 187, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 203, "\',", 203, 2, true);
#nullable restore
#line 8 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
// JSManager is written a second time as the last argument of init, so both occurrences must name
// the same client-side object.
WriteAttributeValue("", 205, Model.JSManager, 205, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 223, "));", 223, 3, true);
            EndWriteAttribute();
            // ng-class switches between the fullscreen and non-fullscreen classes from
            // modal.isMaximized, so exactly one of the two applies at any time.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" messageType=\"dialog\"");
            // aria-labelledby reuses ModalId, so the header markup is expected to carry an element
            // with that id for the label to resolve.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 358, "\"", 390, 1);
#nullable restore
#line 8 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
WriteAttributeValue("", 376, Model.ModalId, 376, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Opens the dialog and content wrappers that the closing literal at the end of
            // ExecuteAsync closes again.
            WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 11 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
       // The header partial receives the same model, so it sees the same ModalId and JSManager as
       // this page.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // The tab labels show live counts from tableControl.table.all.count and
            // tableControl.table.selected.count; the hrefs must match the ids of the two tab-pane
            // divs written further down.
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                <div class=\"card mb-3\">\r\n                    <div class=\"card-header\">\r\n                        <nav>\r\n                            <div class=\"nav nav-tabs card-header-tabs\">\r\n                                <a class=\"nav-item nav-link active bg-dark-active\" data-toggle=\"tab\" href=\"#stylesheets-all-tab\"><i class=\"far fa-fw fa-clipboard-list\"></i> All ({{tableControl.table.all.count}})</a>\r\n                                <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\" href=\"#stylesheets-selected-tab\"><i class=\"far fa-fw fa-clipboard-check\"></i> Selected ({{tableControl.table.selected.count}})</a>\r\n                            </div>\r\n                        </nav>\r\n                    </div>\r\n                    <div class=\"card-body p-0 pb-3\">\r\n                        <div class=\"tab-content\">\r\n                            <div id=\"stylesheets-all-tab\" class=\"tab-pane active\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                      ");
            // Continues the same markup as the previous call; writing it in two pieces produces
            // identical output.
            WriteLiteral("              <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
#line 34 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                                       // The filter partial is bound to
                                       // tableControl.table.all.filters, the same object the
                                       // include-deleted switch below writes to.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0\">\r\n                                            ");
#nullable restore
#line 37 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                                       // Shares the all-table filters object, so its
                                       // includeDeleted flag drives the ng-if that shows or hides
                                       // the deleted-status column in the grid below.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Stylesheets" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 41 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                           // The panel is pointed at tableData, the same object whose apiState
                           // decides whether the "No Stylesheets available" message may appear,
                           // and reports its loading count through
                           // tableControl.table.all.showCount.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
                           {
                               JSManager = "tableData",
                               ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount"
                           }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            // Begin pushes a new context for a script element and stores the lambda as its child
            // content; the lambda only runs when the content is requested, writing the master
            // checkbox markup that becomes the template body.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "fd28e471431484b842847f99c20376a1537a9694e5eb2793a907d8ebba1f758610520", async() => {
                WriteLiteral("\r\n                                    <div class=\"custom-control custom-checkbox\">\r\n                                        <input class=\"custom-control-input\" id=\"stylesheetsTableMasterChecked\" name=\"stylesheetsTableMasterChecked\" ng-model=\"tableControl.table.all.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxAllMasterChange()\" />\r\n                                        <label class=\"custom-control-label\" for=\"stylesheetsTableMasterChecked\"></label>\r\n                                    </div>\r\n                                ");
            }
            );
            // Both the WebOptimizer and the MVC script tag helpers are created for this element
            // and registered on its context so the runner processes it with both.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Binds the type value "text/ng-template" to the MVC helper; AngularJS keeps a script
            // of this type in its template cache under its id instead of executing it.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The id is added as a plain HTML attribute, making the template available as
            // modal/stylesheetHeaderCheckbox.html, which the checkbox column header in the
            // all-table refers to.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, SetOutputContentAsync runs the child-content
            // lambda so the checkbox markup ends up inside the script element; without it the
            // template would be empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the processed element, start tag, attributes, content and end tag, to the
            // page.
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's scope and hands back the enclosing context, or null at top
            // level, which must happen before the second script element begins.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // ng-hide keeps the grid hidden until AngularJS evaluates ng-show, which reveals it
            // only while showCount is above zero; each row's deleted badge appears in a column
            // that exists only when includeDeleted is on.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                        <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Stylesheet is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                        <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Stylesheet is av");
            // The header attribute names the template registered by the first script element; each
            // row checkbox binds item.checked and calls checkboxChange with false for the
            // all-table.
            WriteLiteral(@"ailable""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/stylesheetHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""stylesheetsTableChecked_{{$index}}"" name=""stylesheetsTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""stylesheetsTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td da");
            WriteLiteral("ta-title=\"\'Name\'\" sortable=\"\'Name\'\" class=\"table-col-break-all\">\r\n                                                        <a");
            // Two values are declared: the server-resolved action URL and a literal suffix,
            // matching the two WriteAttributeValue calls that follow.
            BeginWriteAttribute("href", " href=\"", 5536, "\"", 5598, 2);
#nullable restore
#line 64 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
// Url.Action resolves on the server; if it yields "/Admin/Stylesheet", the final href becomes
// "/Admin/Stylesheet/{{item.StylesheetId}}", which AngularJS turns into, for example,
// "/Admin/Stylesheet/42".
WriteAttributeValue("", 5543, Url.Action("Stylesheet", "Admin"), 5543, 33, false);

#line default
#line hidden
#nullable disable
            // The braces are written literally and only filled in on the client, so this part
            // cannot be checked on the server.
            WriteAttributeValue("", 5576, "/{{item.StylesheetId}}", 5576, 22, true);
            EndWriteAttribute();
            // The link opens in a new tab; the Type column takes both its icon (as HTML) and its
            // name from stylesheetTemplateTypeHelper, and the description is passed to the
            // read-more directive through interpolation.
            WriteLiteral(" target=\"_blank\">{{item.Name}} <sup><i class=\"far fa-external-link\"></i></sup></a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Type\'\" sortable=\"\'Type\'\">\r\n                                                        <span class=\"text-black-50\" ng-bind-html=\"stylesheetTemplateTypeHelper.getIcon(item.TemplateType)\"></span> \r\n                                                        <span ng-bind=\"stylesheetTemplateTypeHelper.getName(item.TemplateType)\"></span>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                             ");
            WriteLiteral(@"           </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line 80 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                                   // The pagination count for the all-table reads both the
                                   // pagination state and the ngTable instance of
                                   // tableControl.table.all, so both names must refer to that same
                                   // table.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Stylesheet")
                                   {
                                       NgModel = "tableControl.table.all.pagination",
                                       NgTable = "tableControl.table.all.ngTable"
                                   }));

#line default
#line hidden
#nullable disable
            // The all-table empty message appears only when tableData is not in its Loading state
            // and showCount is zero, so it does not flash while data is still arriving; the
            // selected tab below has a text filter but no include-deleted switch.
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                <div class=\"bg-light p-2 ng-hide\" ng-show=\"tableData.apiState !== tableData.enumState.Loading && tableControl.table.all.showCount == 0\">\r\n                                    No Stylesheets available\r\n                                </div>\r\n                            </div>\r\n\r\n                            <div id=\"stylesheets-selected-tab\" class=\"tab-pane\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
#line 89 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                                       // The selected tab's filter is bound to its own filters
                                       // object, so filtering one table does not affect the other.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Same sequence as the first script element, this time producing the master checkbox
            // of the selected table, which calls checkboxSelectedMasterChange.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "fd28e471431484b842847f99c20376a1537a9694e5eb2793a907d8ebba1f758618432", async() => {
                WriteLiteral("\r\n                                    <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove all Stylesheets\">\r\n                                        <input class=\"custom-control-input\" id=\"stylesheetsTableMasterCheckedSelected\" name=\"stylesheetsTableMasterCheckedSelected\" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxSelectedMasterChange()\" />\r\n                                        <label class=\"custom-control-label\" for=\"stylesheetsTableMasterCheckedSelected\"></label>\r\n                                    </div>\r\n                                ");
            }
            );
#line default
#line hidden
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // The same static type attribute is shared with the first script element, so both
            // templates are rendered as text/ng-template.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Uses the second id attribute, registering the template as
            // modal/stylesheetHeaderCheckboxSelected.html for the selected table's checkbox column
            // header.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the second script element's scope; after this call no tag-helper element is
            // open.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The selected grid is shown while selected.count is above zero, counting rows
            // directly rather than a loading count.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/stylesheetHeaderCheckboxSelected.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Stylesheet\">\r\n                                                            <input class=\"custom-control-input\" id=\"stylesheetsTableCheckedSelected_{{$index}}\" name=\"stylesheetsTableCheckedSelected");
            // Row checkboxes here call checkboxChange with true, telling the controller the change
            // comes from the selected table; their ids and names carry $index so each row's label
            // targets its own input.
            WriteLiteral(@"_{{$index}}"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""stylesheetsTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"" class=""table-col-break-all"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Stylesheet is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span>
                                                        {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Type'"" sortable=""'Type'"">
                                               ");
            // The Type and Description columns repeat the all-table's rendering so both tabs show
            // a stylesheet the same way; deleted items are flagged with a warning badge inside the
            // Name cell instead of a separate column.
            WriteLiteral(@"         <span class=""text-black-50"" ng-bind-html=""stylesheetTemplateTypeHelper.getIcon(item.TemplateType)""></span> 
                                                        <span ng-bind=""stylesheetTemplateTypeHelper.getName(item.TemplateType)""></span>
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
#line 118 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
                                   // Mirrors the all-table pagination count but is wired to the
                                   // selected table's pagination state and ngTable.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Stylesheet")
                                   {
                                       NgModel = "tableControl.table.selected.pagination",
                                       NgTable = "tableControl.table.selected.ngTable"
                                   }));

#line default
#line hidden
#nullable disable
            // The selected-table empty message depends only on selected.count being zero, with no
            // loading check, since this tab shows what was picked on the client.
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                <div class=\"bg-light p-2 ng-hide\" ng-show=\"tableControl.table.selected.count == 0\">\r\n                                    No Stylesheets selected\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            ");
#nullable restore
#line 131 "\src_vs2026\Gallerel.WebClientCore\Views\Shared\Modals\StylesheetModal.cshtml"
       // Without a model argument the footer partial receives this page's current model, the same
       // StandardEditModal.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the modal-content, modal-dialog and outer modal elements opened earlier.
            WriteLiteral(@"
        </div>
    </div>
</div>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked for injection are filled by the page activator before ExecuteAsync
        /// runs; the default! initialisers only hold until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<StandardEditModal> Html { get; private set; } = default!;
        #nullable disable
        /// <summary>
        /// Static and read-only, so one instance is shared by every render and by both script
        /// elements; the type value is a plain string bound to the MVC helper.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id values are HtmlString instances, so they are written without further encoding and
        /// must match the header attributes in the grids exactly.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/stylesheetHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/stylesheetHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
