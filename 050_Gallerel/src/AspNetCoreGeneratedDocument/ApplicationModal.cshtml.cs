/*
 * Renders a Bootstrap modal dialog whose markup is driven by AngularJS: it lets the user pick
 * Applications from an "All" table and review or remove them in a "Selected" table. ExecuteAsync
 * writes literal markup and model values to the page output strictly in document order. The
 * StandardEditModal model supplies only ModalId and JSManager, while the header, filters, panels,
 * pagination, empty-state blocks and footer are delegated to partial views. Two script tag-helper
 * blocks emit ng-template snippets holding the master checkboxes, which the table columns pick up
 * by id. Both blocks share one execution-context field, so each Begin must be closed by End before
 * the next one opens.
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
    #nullable restore
    #line 1 "Views/Shared/Modals/ApplicationModal.cshtml"
    using Gallerel.WebClientCore.Models.Modals;

    #line default
    #line hidden
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    // Registers the page under its view path so the runtime can find it. The class is a RazorPage
    // typed to StandardEditModal, so Model and Html below are strongly typed to that model.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ApplicationModal.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_ApplicationModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StandardEditModal>
    #nullable disable
    {
        /// <summary>
        /// Shared by both script blocks. It is bound to the MVC ScriptTagHelper's Type property as
        /// "text/ng-template", so the browser does not execute the content and AngularJS keeps it
        /// as a template under the element's id.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Id of the master-checkbox template for the "All" table. It must match the header
        /// attribute 'modal/applicationHeaderCheckbox.html' on that table's checkbox column, or the
        /// column header renders without the checkbox.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/applicationHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Id of the master-checkbox template for the "Selected" table, matching the header
        /// attribute 'modal/applicationHeaderCheckboxSelected.html' on that table's checkbox
        /// column.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/applicationHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        /// <summary>
        /// Holds the context of the script element currently being processed. Begin sets it and End
        /// restores the outer one, so it only holds a valid context between each Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner instance runs the tag helpers for both script elements.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Starts out null and is created on first use by the property below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Lazy creation, because StartTagHelperWritingScope and EndTagHelperWritingScope
                // are instance methods of the page and are passed in as delegates, so the scope
                // manager can redirect output while tag-helper bodies render.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned by each script block. Both script helpers are attached to the same element,
        /// so each one sees the same attributes and output.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in one pass. Static HTML goes through WriteLiteral unencoded,
        /// while model values and partial-view results go through Write or WriteAttributeValue. The
        /// awaits on partials and tag helpers run one after another, so the output order equals the
        /// order of the calls.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<!-- MODAL APPLICATION -->\r\n<div class=\"modal\"");
            // Opens the id attribute. The arguments are the name, the prefix text, source offsets
            // used for mapping, the suffix and the number of value pieces that follow (here 1).
            // With exactly one piece, a null ModalId leaves the id attribute out entirely instead
            // of writing id="".
            BeginWriteAttribute("id", " id=\"", 109, "\"", 128, 1);
#nullable restore
#line 2 "Views/Shared/Modals/ApplicationModal.cshtml"
// isLiteral false, so ModalId is HTML-encoded before it is written into the attribute.
WriteAttributeValue("", 114, Model.ModalId, 114, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"applicationModalController\"");
            // The ng-init attribute is assembled from six pieces, and that count must match the
            // WriteAttributeValue calls up to EndWriteAttribute. For example, JSManager "mgr" and
            // ModalId "appModal" give ng-init="mgr.setModal(init('appModal',mgr));".
            BeginWriteAttribute("ng-init", " ng-init=\"", 172, "\"", 255, 6);
#nullable restore
#line 2 "Views/Shared/Modals/ApplicationModal.cshtml"
// First and fifth pieces are the same JSManager value, so the client-side object named there is
// both the receiver of setModal and an argument of init.
WriteAttributeValue("", 182, Model.JSManager, 182, 18, false);

#line default
#line hidden
#nullable disable
            // isLiteral true marks fixed text from the view. It closes over the quote that
            // surrounds ModalId, so the modal id reaches init as a JavaScript string literal.
            WriteAttributeValue("", 200, ".setModal(init('", 200, 16, true);
#nullable restore
#line 2 "Views/Shared/Modals/ApplicationModal.cshtml"
// ModalId is encoded as HTML attribute text, not escaped for JavaScript. It is written inside
// single quotes in the expression.
WriteAttributeValue("", 216, Model.ModalId, 216, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 232, "',", 232, 2, true);
#nullable restore
#line 2 "Views/Shared/Modals/ApplicationModal.cshtml"
WriteAttributeValue("", 234, Model.JSManager, 234, 18, false);

#line default
#line hidden
#nullable disable
            // Closes both the init and setModal calls and ends the expression with a semicolon.
            WriteAttributeValue("", 252, "));", 252, 3, true);
            EndWriteAttribute();
            // ng-class switches between the fullscreen and non-fullscreen CSS classes according to
            // modal.isMaximized, which belongs to the AngularJS scope of
            // applicationModalController.
            WriteLiteral(" ng-class=\"{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            // aria-labelledby reuses ModalId, so the dialog is labelled by the element carrying
            // that id. With a single value piece, a null ModalId leaves this attribute out.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 387, "\"", 419, 1);
#nullable restore
#line 3 "Views/Shared/Modals/ApplicationModal.cshtml"
WriteAttributeValue("", 405, Model.ModalId, 405, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 6 "Views/Shared/Modals/ApplicationModal.cshtml"
       // The header partial receives the same StandardEditModal instance as this page, so it sees
       // the same ModalId and JSManager.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // The tab counters are AngularJS bindings to tableControl.table.all.count and
            // tableControl.table.selected.count. The server writes them verbatim and they are
            // evaluated only in the browser.
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card mb-3"">
                    <div class=""card-header"">
                        <nav>
                            <div class=""nav nav-tabs card-header-tabs"">
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab"" href=""#applications-all-tab""><i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})</a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab"" href=""#applications-selected-tab""><i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0"">
                        <div class=""tab-content"">
                            <div id=""applications-all-tab"" class=""tab-pane active"">
                                <div class=""p-3 bg-d");
            WriteLiteral(@"ark"">
                                    <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line 19 "Views/Shared/Modals/ApplicationModal.cshtml"
                                       // The NgModel strings are AngularJS expressions passed to
                                       // the partials as plain text. All three filters of the
                                       // "All" tab point at the same
                                       // tableControl.table.all.filters object, so each one edits
                                       // a property of one shared filter set.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line 22 "Views/Shared/Modals/ApplicationModal.cshtml"
                                       // SelectDirector names the client-side object the partial
                                       // uses to fill its monitor-agent choices. The "Selected"
                                       // tab passes the same name below.
                                       Write(await Html.PartialAsync("Parts/Filters/MonitorAgent", new Gallerel.WebClientCore.Models.Parts.Filters.MonitorAgentPart { NgModel = "tableControl.table.all.filters", SelectDirector = "selectDirectorMonitorAgents" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line 25 "Views/Shared/Modals/ApplicationModal.cshtml"
                                       // Only the "All" tab gets the include-deleted filter. The
                                       // Deleted/Available column in this table is shown only
                                       // while tableControl.table.all.filters.includeDeleted is
                                       // true.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart { NgModel = "tableControl.table.all.filters", DisplayName = "Applications" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 28 "Views/Shared/Modals/ApplicationModal.cshtml"
                           // The message panel uses the client-side tableData object as its
                           // JSManager. It shows a loading count from
                           // tableControl.table.all.showCount, the same value that decides whether
                           // the table below is shown.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            // Opens a script element processed by tag helpers. The body is given as an async
            // lambda, so it is not written yet. It renders into a separate buffer only when the
            // output content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "53a8ec636cad1af2994279cbccaa2836a72800104337af1947746c6e866beb1911218", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""ApplicationsTableMasterChecked"" name=""ApplicationsTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""ApplicationsTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Each helper is created and then added to the context, so the runner can see it.
            // Attributes and properties set after this point still reach it because the runner
            // executes later.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // The Type value is taken from the shared static attribute, and the same attribute is
            // also recorded as a bound tag-helper attribute on the next line, so it appears in the
            // output.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // id is added as a plain HTML attribute with no helper property bound to it, so it
            // passes through to the rendered script element unchanged.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs both script tag helpers against the shared context. Any of them may rewrite the
            // element's attributes or content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper replaced the content, the body lambda is run here to supply it.
            // Without this step the checkbox markup would not be written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's scope and returns the enclosing context. At this top level
            // that is null, which leaves the field ready for the second script block.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Rows come from ngTable's $data. Each row checkbox binds to item.checked and calls
            // checkboxChange(item, false), where false marks the "All" table. The table is hidden
            // until showCount is greater than 0.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.all.showCount > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.all.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td data-title=""''"" ng-if=""tableControl.table.all.filters.includeDeleted"" sortable=""'IsDeleted'"" class=""table-col-deleted"">
                                                        <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Application is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                        <span class=""badge badge-success"" ng-show=""!item.IsDeleted"" title=""This Application is ");
            WriteLiteral(@"available""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/applicationHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""ApplicationsTableChecked_{{$index}}"" name=""ApplicationsTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""ApplicationsTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    ");
            WriteLiteral(@"<td data-title=""'Name'"" sortable=""'Name'"">
                                                        {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Description'"" sortable=""'Description'"">
                                                        <div valrito-read-more valrito-text=""{{item.Description}}""></div>
                                                    </td>
                                                    <td data-title=""'Monitoring Agent'"" sortable=""'MonitorAgentId'"">
                                                        <span title=""{{item.MonitorAgent.Description}}"">
                                                            {{item.MonitorAgent.Name}}
                                                        </span>
                                                    </td>
                                                </tr>
                                            </tbody>
                   ");
            WriteLiteral(@"                     </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line 67 "Views/Shared/Modals/ApplicationModal.cshtml"
                                   // TablePaginationCountPart takes the singular display name in
                                   // its constructor and the AngularJS paths of this tab's
                                   // pagination state and ngTable as properties.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Application") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 69 "Views/Shared/Modals/ApplicationModal.cshtml"
                           // The empty-state partial watches showCount, the same value that hides
                           // the table, so the two blocks are driven by one value.
                           Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Applications", Id = "applications", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                
                            </div>

                            <div id=""applications-selected-tab"" class=""tab-pane"">
                                <div class=""p-3 bg-dark"">
                                    <div class=""row"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line 75 "Views/Shared/Modals/ApplicationModal.cshtml"
                                       // The "Selected" tab gets only the text and monitor-agent
                                       // filters, both bound to
                                       // tableControl.table.selected.filters. This keeps its
                                       // filtering separate from the "All" tab.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line 78 "Views/Shared/Modals/ApplicationModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/MonitorAgent", new Gallerel.WebClientCore.Models.Parts.Filters.MonitorAgentPart { NgModel = "tableControl.table.selected.filters", SelectDirector = "selectDirectorMonitorAgents" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Second script block, built the same way as the first. The scope manager must have
            // been closed by the earlier End, so the helper instances and the context field can be
            // reassigned here.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "53a8ec636cad1af2994279cbccaa2836a72800104337af1947746c6e866beb1919605", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Applications"">
                                        <input class=""custom-control-input"" id=""ApplicationsTableMasterCheckedSelected"" name=""ApplicationsTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""ApplicationsTableMasterCheckedSelected""></label>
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
            // Attaches the "Selected" template id, so this block's checkbox is used by the
            // "Selected" table's checkbox column header and calls checkboxSelectedMasterChange.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The "Selected" table is shown while tableControl.table.selected.count is greater
            // than 0, the same count shown on its tab. Its row checkboxes call
            // checkboxChange(item, true), where true marks the "Selected" table.
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.selected.count > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.selected.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/applicationHeaderCheckboxSelected.html'"">
                                                        <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove this Application"">
                                                            <input class=""custom-control-input"" id=""ApplicationsTableCheckedSelected_{{$index}}"" name=""ApplicationsTableCheckedSele");
            WriteLiteral(@"cted_{{$index}}"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""ApplicationsTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Application is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span> {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Description'"" sortable=""'Description'"">
                                                        <div valrito-read-more valrito-text=""{{item.Description}}""></d");
            WriteLiteral(@"iv>
                                                    </td>
                                                    <td data-title=""'Monitoring Agent'"" sortable=""'MonitorAgentId'"">
                                                        <span title=""{{item.MonitorAgent.Description}}"">
                                                            {{item.MonitorAgent.Name}}
                                                        </span>
                                                    </td>
                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line 132 "Views/Shared/Modals/ApplicationModal.cshtml"
                                   // Same pagination partial as the "All" tab, pointed at the
                                   // selected table's pagination state and ngTable.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Application") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 134 "Views/Shared/Modals/ApplicationModal.cshtml"
                           // The no-selection partial reuses the TableNoResultsPart model type
                           // with its own element id. It is driven by the selected count rather
                           // than showCount.
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Applications", Id = "applications_noselection", NumberOfItems = "tableControl.table.selected.count" }));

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
#line 140 "Views/Shared/Modals/ApplicationModal.cshtml"
       // Called without a model argument, so the footer partial receives the page's current model.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the modal-content, modal-dialog and outer modal elements opened before the
            // header partial.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection by the page activator
        /// before ExecuteAsync runs. Their setters are private, so only that activation path
        /// assigns them.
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
        /// This helper is typed to StandardEditModal. Every PartialAsync call in ExecuteAsync goes
        /// through it, so it must be set before rendering starts.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<StandardEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
