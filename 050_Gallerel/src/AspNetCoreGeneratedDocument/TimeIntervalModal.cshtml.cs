/*
 * Renders a Bootstrap modal whose markup is driven on the client by an AngularJS controller,
 * listing time intervals in two tabs: "All" and "Selected". ExecuteAsync writes the HTML top to
 * bottom, splicing in the model's ModalId and JSManager, server-resolved link roots and several
 * partial views bound to Angular expressions. Two script blocks pass through tag helpers and
 * become inline Angular templates, which the checkbox column headers load by id. Each block pairs
 * Begin and End on a lazily built scope manager and shares one execution-context field, so the
 * blocks must stay strictly sequential and never overlap.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    /// <summary>
    /// The identifier is the view's application-relative path, so this class is what gets picked
    /// when that path is rendered; the model type is StandardEditModal.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/TimeIntervalModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_TimeIntervalModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        /// <summary>
        /// Bound to the MVC script tag helper's Type property, so the script blocks get type
        /// "text/ng-template" and the browser does not run their bodies as JavaScript.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Wrapped in HtmlString so the id is written as-is without re-encoding; it must match the
        /// header attribute of the All tab's checkbox column exactly, or that header renders
        /// without its master checkbox.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/timeIntervalHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Same matching rule as the id above, but for the Selected tab's checkbox column header.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/timeIntervalHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the script block currently being processed; Begin replaces it and
        /// End hands back the enclosing one, so it is only valid between a matching pair of calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner executes the tag helpers of both script blocks, one block at a time.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Starts as null and is built on first access through the property below, so pages that
        /// never reach a tag helper do not create it.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Lazily creates the manager and wires it to the page's own writing-scope methods,
                // so child content captured inside a script block goes into a buffer instead of
                // straight to the response.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both fields are set again for each script block, because both helpers are attached to
        /// the same script element; each field points at the most recent block's instance.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in document order: outer div with Angular attributes, header
        /// partial, tab navigation, the All tab, the Selected tab and finally the footer partial.
        /// Each await on a partial or tag helper finishes before the next literal is written, which
        /// is how the output order is kept.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<!-- MODAL INTEGRATIONS  -->\r\n<div class=\"modal\"");
            // The arguments are the attribute name, the prefix written before the value, its
            // offset in the view source, the closing quote and its offset, and how many value
            // pieces follow; here one piece follows, the modal id.
            BeginWriteAttribute("id", " id=\"", 111, "\"", 130, 1);
#nullable restore
#line 2 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
// The final false marks the value as non-literal, so it is HTML-encoded. Because this is the
// attribute's only piece, a null ModalId leaves the whole id attribute out rather than writing an
// empty one.
WriteAttributeValue("", 116, Model.ModalId, 116, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"timeIntervalModalController\"");
            // Six pieces follow and are joined into one attribute value. With JSManager "mgr" and
            // ModalId "m1" the result is ng-init="mgr.setModal(init('m1',mgr));", so the Angular
            // controller receives both the id and the manager object when it starts.
            BeginWriteAttribute("ng-init", " ng-init=\"", 175, "\"", 258, 6);
#nullable restore
#line 2 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 185, Model.JSManager, 185, 18, false);

#line default
#line hidden
#nullable disable
            // Literal pieces like this are written unencoded; only the model values between them
            // are encoded.
            WriteAttributeValue("", 203, ".setModal(init('", 203, 16, true);
#nullable restore
#line 2 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 219, Model.ModalId, 219, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 235, "',", 235, 2, true);
#nullable restore
#line 2 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 237, Model.JSManager, 237, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 255, "));", 255, 3, true);
            EndWriteAttribute();
            // ng-class switches between fullscreen and normal sizing whenever the Angular scope's
            // modal.isMaximized changes, with no server round trip.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" time-interval=\"dialog\"");
            // Uses the same ModalId as the id attribute, so the dialog labels itself with its own
            // id.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 392, "\"", 424, 1);
#nullable restore
#line 2 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 410, Model.ModalId, 410, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" >
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
            // The header partial gets the full StandardEditModal, so it sees the same ModalId and
            // JSManager as the outer div.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card mb-3"">
                    <div class=""card-header"">
                        <nav>
                            <div class=""nav nav-tabs card-header-tabs"">
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab"" href=""#time-intervals-all-tab""><i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})</a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab"" href=""#time-intervals-selected-tab""><i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0 pb-3"">
                        <div class=""tab-content"">
                            <div id=""time-i");
            // The markup is split across several WriteLiteral calls, even mid-word; the pieces are
            // written one after another, so the browser receives continuous HTML.
            WriteLiteral("ntervals-all-tab\" class=\"tab-pane active\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
            // The filter partial is handed only an Angular expression string; the filtering itself
            // happens on the client against tableControl.table.all.filters.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.all.filters" }));
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0\">\r\n                                            ");
            // Shares the same filters object as the text filter, so turning on includeDeleted also
            // shows the Deleted/Available column below, whose ng-if reads that flag.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Time Intervals" }));
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Shows API status and loading messages for the tableData manager, with the row count
            // taken from the all table's showCount.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));
            WriteLiteral("\r\n\r\n                                ");
            // Opens a tag helper scope for a script element with both end tags kept; the long
            // string is a unique id for this block, and the lambda is its child content, which
            // runs only if some step asks for it.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1bb486e1cbf39c380587cf1bdab2cfbfb2e3d4038ac6e70ac5f307f4bae1de7f10607", async() => {
                // This markup becomes the master checkbox in the All tab's column header; ticking
                // it calls checkboxAllMasterChange on the shared table control.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""TimeIntervalsTableMasterChecked"" name=""TimeIntervalsTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""TimeIntervalsTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Each helper is created through the page and added to the context; the runner
            // processes them in the order they were added.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Only the MVC helper has its Type set; the WebOptimizer helper gets no properties
            // here.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            // The type attribute is recorded as bound to a helper property, while the id goes
            // through as a plain HTML attribute and is copied into the output unchanged.
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs every helper added above against this script element; any of them may rewrite
            // the tag or its content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the child-content lambda is run now so the
            // checkbox template still ends up inside the script tag.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Must be paired with the Begin above; it restores the outer context, which the second
            // script block then replaces in turn.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The table is shown only when showCount is above zero. ng-repeat draws one row per
            // item in $data from ng-table, and the Deleted/Available column appears only while
            // includeDeleted is set in the filters.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                        <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Time Interval is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                        <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Time Interval");
            // The header attribute loads the template from the first script block by id. Each
            // row's checkbox binds to item.checked and calls checkboxChange with false, which
            // marks a change made from the All tab.
            WriteLiteral(@" is available""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/timeIntervalHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""TimeIntervalsTableChecked_{{$index}}"" name=""TimeIntervalsTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""TimeIntervalsTableChecked_{{$index}}""></label>
                                                        </div>
   ");
            WriteLiteral("                                                 </td>\r\n                                                    <td data-title=\"\'Quantity\'\" sortable=\"\'Quantity\'\">\r\n                                                        <span class=\"badge badge-warning\" ng-show=\"item.IsDeleted\" title=\"This Time Interval is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n                                                        <a");
            // Two pieces form the link: the server-resolved action URL and a literal Angular
            // placeholder. For example, if the action resolves to /Admin/TimeInterval, the href
            // becomes /Admin/TimeInterval/{{item.TimeIntervalId}} and Angular fills in the id for
            // each row.
            BeginWriteAttribute("href", " href=\"", 5797, "\"", 5864, 2);
#nullable restore
#line 87 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 5804, Url.Action("TimeInterval","Admin"), 5804, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5840, "/{{item.TimeIntervalId}}", 5840, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Quantity}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Unit\'\" sortable=\"\'Unit\'\">\r\n                                                        <a");
            // The Unit column links to the same per-interval address as Quantity, so either cell
            // opens the same record.
            BeginWriteAttribute("href", " href=\"", 6102, "\"", 6169, 2);
#nullable restore
#line 90 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 6109, Url.Action("TimeInterval","Admin"), 6109, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6145, "/{{item.TimeIntervalId}}", 6145, 24, true);
            EndWriteAttribute();
            // getTimeUnit is expected on the Angular scope to turn the stored unit value into
            // display text; the description goes through a read-more directive rather than being
            // printed directly.
            WriteLiteral(">{{getTimeUnit(item.Unit)}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
            // Pagination text for the All table takes both the pagination state and the ngTable
            // instance, so it can read the current page and size.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Time Interval") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Shows the "no results" message for the All tab, driven by the same showCount that
            // hides the table above.
            Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Time Intervals", Id = "timeintervals", NumberOfItems = "tableControl.table.all.showCount" }));
            // The Selected tab follows the same layout as All but reads
            // tableControl.table.selected instead of table.all.
            WriteLiteral("\r\n                            </div>\r\n\r\n                            <div id=\"time-intervals-selected-tab\" class=\"tab-pane\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
            // Only the text filter is offered here; there is no include-deleted switch and no
            // deleted-status column in this tab.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.selected.filters" }));
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Same script-block sequence as the first one, with its own unique id, producing the
            // master checkbox for the Selected tab's header.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1bb486e1cbf39c380587cf1bdab2cfbfb2e3d4038ac6e70ac5f307f4bae1de7f19422", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Time Intervals"">
                                        <input class=""custom-control-input"" id=""TimeIntervalsTableMasterCheckedSelected"" name=""TimeIntervalsTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""TimeIntervalsTableMasterCheckedSelected""></label>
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
            // This id is what the Selected table's header attribute asks for; pairing it with the
            // other id would show the wrong master checkbox.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // This table is shown when selected.count, not showCount, is above zero; each row's
            // checkbox is styled as a removal control.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/timeIntervalHeaderCheckboxSelected.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Time Interval\">\r\n                                                            <input class=\"custom-control-input\" id=\"TimeIntervalsTableCheckedSelected_{{$index}}\" name=\"TimeIntervalsTableChecke");
            // checkboxChange is called with true, marking a change made from the Selected tab so
            // the control can tell it apart from the same call made in All.
            WriteLiteral(@"dSelected_{{$index}}"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""TimeIntervalsTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Quantity'"" sortable=""'Quantity'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Time Interval is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span>
                                                        <a");
            // Same href pattern as in the All tab: the resolved action URL plus the row's Angular
            // id placeholder.
            BeginWriteAttribute("href", " href=\"", 10953, "\"", 11020, 2);
#nullable restore
#line 144 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 10960, Url.Action("TimeInterval","Admin"), 10960, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10996, "/{{item.TimeIntervalId}}", 10996, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Quantity}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Unit\'\" sortable=\"\'Unit\'\">\r\n                                                        <a");
            BeginWriteAttribute("href", " href=\"", 11258, "\"", 11325, 2);
#nullable restore
#line 147 "C:\Projects\Gallerel\WebClientCore\Views\Shared\Modals\TimeIntervalModal.cshtml"
WriteAttributeValue("", 11265, Url.Action("TimeInterval","Admin"), 11265, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11301, "/{{item.TimeIntervalId}}", 11301, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{getTimeUnit(item.Unit)}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
            // Pagination text for the Selected table, bound to its own pagination state and
            // ngTable instance.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Time Interval") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // Renders the "no selection" partial but reuses TableNoResultsPart as its model, with
            // the item count bound to selected.count.
            Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Time Intervals", Id = "timeinterval_noselection", NumberOfItems = "tableControl.table.selected.count" }));
            WriteLiteral("                                \r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            ");
            // No model is passed explicitly, so the footer gets the page's current model through
            // ViewData, the same StandardEditModal.
            Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));
            // Closes the modal-content, modal-dialog and outer modal divs opened at the top of the
            // method.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties with this attribute are filled in by the view activator before ExecuteAsync
        /// runs; their values are not set anywhere else in this class.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used by every row link to resolve the TimeInterval action on the Admin controller into a
        /// URL.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the page's model and used for every PartialAsync call in ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
