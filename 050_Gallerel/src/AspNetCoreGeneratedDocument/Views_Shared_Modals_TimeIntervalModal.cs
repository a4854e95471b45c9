/*
 * Renders the time interval picker dialog as HTML. Its behaviour comes from the AngularJS
 * controller timeIntervalModalController: the server fills in ids, links and partial views, and
 * expressions such as tableControl, editing and timeInterval are written as plain text for the
 * browser to evaluate. ExecuteAsync writes everything top to bottom: the header partial, three
 * tabs (add/edit form, all intervals, selected intervals), then the confirm footer. Model.ModalId
 * is the shared prefix of the dialog id and every tab anchor and pane id, so anchors and panes
 * pair up only while both build their ids from it. Each table's header-checkbox template is
 * emitted through a tag helper scope just before the table that references it by id.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    #line default
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.DependencyInjection;
    using Gallerel.WebClientCore.Models;

    // Ties this class to the view path, so the view engine finds it when that view or partial is
    // requested by name.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/TimeIntervalModal.cshtml")]
    #nullable restore
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_TimeIntervalModal : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    #nullable disable
    {
        /// <summary>
        /// One shared static instance serves both script blocks. The value text/ng-template keeps
        /// the browser from running the block's content and lets AngularJS register it as a
        /// template under the element's id.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Given as an HtmlString, the id is written without encoding. It must equal the header
        /// value of the checkbox column in the All table, or ng-table finds no header template.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/timeIntervalHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Same rule as the previous id, but paired with the checkbox column header of the Selected
        /// table.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/timeIntervalHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Points at the context of the script element being processed. Begin replaces it and End
        /// restores the enclosing one, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null!;
        /// <summary>
        /// A single runner serves both script blocks, because each run is given its own execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = null!;
        #pragma warning disable 169
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first use, so the manager can be bound to this page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope. Child content is then buffered
        /// instead of going straight to the page output.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the helper for whichever script block is being processed. The second block
        /// overwrites it, so after End it is not tied to any live element.
        /// </summary>
        private WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        /// <summary>
        /// Unlike the WebOptimizer helper, this instance receives the Type property before the run.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning restore 169
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog into the page output in document order. Every partial is awaited
        /// before the next write, so the markup never interleaves.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            // Literal text is written raw, without HTML encoding.
            WriteLiteral("<!-- MODAL INTEGRATIONS  -->\r\n<div class=\"modal\"");
            // The last argument is the number of value parts that follow. With a single part, a
            // null ModalId drops the whole id attribute instead of writing an empty one.
            BeginWriteAttribute("id", " id=\"", 111, "\"", 130, 1);
#nullable restore
            // Non-literal parts such as ModalId are HTML-encoded; parts marked literal are written
            // as they stand.
            WriteAttributeValue("", 116, Model.ModalId, 116, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Binds the dialog element to the AngularJS controller. Every expression written below
            // is evaluated in that controller's scope.
            WriteLiteral(" ng-controller=\"timeIntervalModalController\"");
            // The six parts join into one AngularJS expression. For example, JSManager "m1" and
            // ModalId "tim" give ng-init="m1.setModal(init('tim',m1));". The browser decodes the
            // attribute before AngularJS parses it, so ModalId must contain no single quote and
            // JSManager must be a valid scope expression.
            BeginWriteAttribute("ng-init", " ng-init=\"", 175, "\"", 258, 6);
#nullable restore
            WriteAttributeValue("", 185, Model.JSManager, 185, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 203, ".setModal(init('", 203, 16, true);
#nullable restore
            WriteAttributeValue("", 219, Model.ModalId, 219, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 235, "',", 235, 2, true);
#nullable restore
            WriteAttributeValue("", 237, Model.JSManager, 237, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 255, "));", 255, 3, true);
            EndWriteAttribute();
            // ng-class switches between the two fullscreen classes from modal.isMaximized. The
            // tabindex and role attributes give the dialog its focus and accessibility behaviour.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            // One part, so the rule from the id attribute applies: a null ModalId removes
            // aria-labelledby entirely.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 383, "\"", 415, 1);
#nullable restore
            WriteAttributeValue("", 401, Model.ModalId, 401, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
            // The header partial gets the whole model, so it sees the same ModalId and JSManager
            // values used here.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card mb-3"">
                    <div class=""card-header"">
                        <nav>
                            <div class=""nav nav-tabs card-header-tabs"">
");
            WriteLiteral("                                <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            // Three parts join to, for example, "#tim-form-tab". Bootstrap's tab toggle uses that
            // href to find the pane whose id is written further down. With more than one part a
            // null ModalId is not suppressed and yields "#-form-tab".
            BeginWriteAttribute("href", " href=\"", 1062, "\"", 1095, 3);
            WriteAttributeValue("", 1069, "#", 1069, 1, true);
#nullable restore
            WriteAttributeValue("", 1070, Model.ModalId, 1070, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1086, "-form-tab", 1086, 9, true);
            EndWriteAttribute();
            // The editing flag in scope picks the Add or Edit label. ng-if removes the span that
            // does not apply rather than hiding it.
            WriteLiteral(" data-testid=\"time-interval-form-tab\">\r\n                                    <span ng-if=\"!editing\"><i class=\"fas fa-fw fa-plus\"></i> Add</span>\r\n                                    <span ng-if=\"editing\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</span>\r\n                                </a>\r\n                                <a class=\"nav-item nav-link active bg-dark-active\" data-toggle=\"tab\"");
            // This anchor and the All pane both carry "active", so the All tab is shown when the
            // dialog opens. Changing one without the other leaves the highlighted tab and the
            // visible pane out of step.
            BeginWriteAttribute("href", " href=\"", 1493, "\"", 1525, 3);
            WriteAttributeValue("", 1500, "#", 1500, 1, true);
#nullable restore
            WriteAttributeValue("", 1501, Model.ModalId, 1501, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1517, "-all-tab", 1517, 8, true);
            EndWriteAttribute();
            // The badge count comes from tableControl.table.all.count and updates as AngularJS
            // digests.
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-list\"></i> All ({{tableControl.table.all.count}})</a>\r\n");
            WriteLiteral("                                <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 1708, "\"", 1745, 3);
            WriteAttributeValue("", 1715, "#", 1715, 1, true);
#nullable restore
            WriteAttributeValue("", 1716, Model.ModalId, 1716, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1732, "-selected-tab", 1732, 13, true);
            EndWriteAttribute();
            // Each pane id below is its anchor's href without the leading "#". Both must keep the
            // same suffix.
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-check\"></i> Selected ({{tableControl.table.selected.count}})</a>\r\n                            </div>\r\n                        </nav>\r\n                    </div>\r\n                    <div class=\"card-body p-0 pb-3\">\r\n                        <div class=\"tab-content\">\r\n                            <div");
            BeginWriteAttribute("id", " id=\"", 2079, "\"", 2109, 2);
#nullable restore
            WriteAttributeValue("", 2084, Model.ModalId, 2084, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2100, "-form-tab", 2100, 9, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\">\r\n                                <div class=\"p-3\">\r\n                                    ");
#nullable restore
            // Form errors go to the formMessages channel. The list panels use tableData, so
            // messages from the form and from the tables stay separate.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "formMessages" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    ");
#nullable restore
            // These properties carry names of scope expressions, not values, and are written into
            // the form's bindings. Renaming timeInterval or timeIntervalEditor in the controller
            // means changing them here too.
            Write(await Html.PartialAsync("Parts/_TimeIntervalForm", new Gallerel.WebClientCore.Models.Parts.TimeIntervalFormPart() { BaseId = Model.ModalId, NgModel = "timeInterval", Helper = "timeIntervalEditor", NgValidated = "timeIntervalEditor.submitted" }));

#line default
#line hidden
#nullable disable
            // The two notes and the buttons are toggled by editing: Add appears when not editing,
            // Save and Cancel when editing. Add and Save both call submitForm(), so whether it
            // creates or updates is decided inside submitForm.
            WriteLiteral(@"
                                    <div class=""d-flex align-items-center mt-3"" style=""gap:1rem;"">
                                        <div class=""small text-black-50 ng-hide"" ng-show=""editing"">
                                            <i class=""far fa-fw fa-circle-info""></i> Saving updates this Time Interval everywhere it is used, not only in this configuration.
                                        </div>
                                        <div class=""small text-black-50 ng-hide"" ng-show=""!editing"">
                                            <i class=""far fa-fw fa-circle-info""></i> The new Time Interval is added to the selection; confirm to assign it to this configuration.
                                        </div>
                                        <div class=""btn-group ml-auto"">
                                            <button type=""button"" class=""btn btn-success text-nowrap"" ng-if=""!editing"" ng-click=""submitForm()"" data-testid=""time-interval-form-add""><i class=""fas fa");
            WriteLiteral(@"-fw fa-plus""></i> Add</button>
                                            <button type=""button"" class=""btn btn-success text-nowrap"" ng-if=""editing"" ng-click=""submitForm()"" data-testid=""time-interval-form-save""><i class=""fas fa-fw fa-check""></i> Save</button>
                                            <button type=""button"" class=""btn btn-primary text-nowrap"" ng-if=""editing"" ng-click=""cancelEdit()"" data-testid=""time-interval-form-cancel""><i class=""fas fa-fw fa-xmark""></i> Cancel</button>
                                        </div>
                                    </div>
                                </div>
                            </div>

                            <div");
            // Same three-part pattern as the anchor: ModalId plus "-all-tab", without the "#".
            BeginWriteAttribute("id", " id=\"", 4601, "\"", 4630, 2);
#nullable restore
            WriteAttributeValue("", 4606, Model.ModalId, 4606, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4622, "-all-tab", 4622, 8, true);
            EndWriteAttribute();
            // Carries "active" to match the All anchor, so this pane is visible first.
            WriteLiteral(" class=\"tab-pane active\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
            // The text filter and the include-deleted switch below bind to the same
            // tableControl.table.all.filters object. Both therefore shape one query for the All
            // table.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0\">\r\n                                            ");
#nullable restore
            // Besides filtering, includeDeleted also decides, through ng-if in the table, whether
            // the Deleted status column is rendered at all.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Time Intervals" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
            // Shares the tableData channel with the no-results part further down, and reports the
            // loading count from tableControl.table.all.showCount.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

                                ");
            // Opens a scope for a script element with start and end tags; the string only
            // identifies this element. The lambda fills its buffered content lazily, only if no
            // helper supplies content. It holds the All table's master checkbox, bound to
            // masterCheckbox and calling checkboxAllMasterChange().
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8020b4849ce1c19ecbcf0e7ef44a58a6bca689f6f12f3e2eed3ce367cb75b3416585", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""TimeIntervalsTableMasterChecked"" name=""TimeIntervalsTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""TimeIntervalsTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Both the WebOptimizer and MVC script helpers apply to script elements, so both are
            // attached and run on this one element.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type is set on the MVC helper and also registered as a tag helper attribute, so
            // type="text/ng-template" still appears in the rendered output.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The id is added as a plain HTML attribute that the helpers pass through; it is the
            // name the table header refers to.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs the attached helpers, which may change the element's attributes or content
            // before it is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the lambda runs now and its buffered checkbox
            // markup becomes the element's body. Otherwise the helper's content wins and the
            // lambda's markup is never rendered.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element, attributes and content, to the page.
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's scope and returns the enclosing context, if any. Here the
            // script blocks are not nested, so the field is left without a live element.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The table shows only while showCount > 0. Rows come from ngTable's current page
            // ($data). Checkbox ids carry $index so each label-for pair is unique on a page. Rows
            // bind item.checked and call checkboxChange(item, false); the false marks the All
            // table, while the Selected table passes true.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                        <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Time Interval is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                        <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Time Interval");
            WriteLiteral(@" is available""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/timeIntervalHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""TimeIntervalsTableChecked_{{$index}}"" name=""TimeIntervalsTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""TimeIntervalsTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                            ");
            WriteLiteral("        <td data-title=\"\'Quantity\'\" sortable=\"\'Quantity\'\">\r\n                                                        <span class=\"badge badge-warning\" ng-show=\"item.IsDeleted\" title=\"This Time Interval is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n                                                        <a");
            // Two parts: the server-resolved URL and a literal AngularJS fragment.
            BeginWriteAttribute("href", " href=\"", 8904, "\"", 8971, 2);
#nullable restore
            // Url.Action is resolved once per render on the server and is the same for every row.
            // If it returns null, the href degrades to "/{{item.TimeIntervalId}}".
            WriteAttributeValue("", 8911, Url.Action("TimeInterval", "Admin"), 8911, 36, false);

#line default
#line hidden
#nullable disable
            // Written raw and interpolated per row by AngularJS. If the action URL is
            // "/Admin/TimeInterval" and the row id is 7, the link becomes "/Admin/TimeInterval/7".
            WriteAttributeValue("", 8947, "/{{item.TimeIntervalId}}", 8947, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Quantity}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Unit\'\" sortable=\"\'Unit\'\">\r\n                                                        <a");
            BeginWriteAttribute("href", " href=\"", 9209, "\"", 9276, 2);
#nullable restore
            WriteAttributeValue("", 9216, Url.Action("TimeInterval", "Admin"), 9216, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9252, "/{{item.TimeIntervalId}}", 9252, 24, true);
            EndWriteAttribute();
            // getTimeUnit in scope turns the Unit value into display text. editClick receives
            // 'all' so the controller knows which table the edit came from; the Selected table
            // passes 'selected'.
            WriteLiteral(">{{getTimeUnit(item.Unit)}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'\'\" class=\"table-col-action text-right\">\r\n                                                        <button type=\"button\" class=\"btn btn-success btn-xs text-nowrap\" ng-click=\"editClick(item, \'all\')\" title=\"Edit this Time Interval\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</button>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                             ");
            WriteLiteral("       <div class=\"pl-2\">\r\n                                        ");
#nullable restore
            // "Time Interval" is the singular label for the count. The part is bound to the All
            // table's pagination state and ngTable instance.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Time Interval") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
            // Gets the same tableData channel and showCount expression as the message panel above
            // the table.
            Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Time Intervals", Id = "timeintervals", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </div>\r\n\r\n                            <div");
            // Pane id for the Selected tab, matching its anchor's href.
            BeginWriteAttribute("id", " id=\"", 11259, "\"", 11293, 2);
#nullable restore
            WriteAttributeValue("", 11264, Model.ModalId, 11264, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11280, "-selected-tab", 11280, 13, true);
            EndWriteAttribute();
            // The Selected pane offers only a text filter, with no include-deleted switch and no
            // Deleted status column.
            WriteLiteral(" class=\"tab-pane\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row justify-content-between\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
            // Binds to tableControl.table.selected.filters, so filtering here does not affect the
            // All table.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
            // The same scope sequence as the first script block. The content here is the Selected
            // table's master checkbox, which calls checkboxSelectedMasterChange().
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b8020b4849ce1c19ecbcf0e7ef44a58a6bca689f6f12f3e2eed3ce367cb75b3426331", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Time Intervals"">
                                        <input class=""custom-control-input"" id=""TimeIntervalsTableMasterCheckedSelected"" name=""TimeIntervalsTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""TimeIntervalsTableMasterCheckedSelected""></label>
                                    </div>
                                ");
            }
            );
            // Both script helpers are created afresh for this element and replace the instances
            // held from the first block.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Uses the second id, matching the header value of the Selected table's checkbox
            // column.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Visibility here keys on tableControl.table.selected.count rather than a showCount
            // value. Row checkboxes call checkboxChange(item, true), and ids get a Selected suffix
            // plus $index so they never collide with the All table's ids on the same page.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/timeIntervalHeaderCheckboxSelected.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Time Interval\">\r\n                                                            <input class=\"custom-control-input\" id=\"TimeIntervalsTableCheckedSelected_{{$index}}\" name=\"TimeIntervalsTableChecke");
            WriteLiteral(@"dSelected_{{$index}}"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""TimeIntervalsTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Quantity'"" sortable=""'Quantity'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Time Interval is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span>
                                                        <a");
            // Same link construction as in the All table: server action URL plus a per-row id that
            // AngularJS interpolates.
            BeginWriteAttribute("href", " href=\"", 14476, "\"", 14543, 2);
#nullable restore
            WriteAttributeValue("", 14483, Url.Action("TimeInterval", "Admin"), 14483, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14519, "/{{item.TimeIntervalId}}", 14519, 24, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Quantity}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Unit\'\" sortable=\"\'Unit\'\">\r\n                                                        <a");
            BeginWriteAttribute("href", " href=\"", 14781, "\"", 14848, 2);
#nullable restore
            WriteAttributeValue("", 14788, Url.Action("TimeInterval", "Admin"), 14788, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14824, "/{{item.TimeIntervalId}}", 14824, 24, true);
            EndWriteAttribute();
            // editClick receives 'selected', telling the controller the edit came from this table.
            WriteLiteral(">{{getTimeUnit(item.Unit)}}</a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'\'\" class=\"table-col-action text-right\">\r\n                                                        <button " +
"type=\"button\" class=\"btn btn-success btn-xs text-nowrap\" ng-click=\"editClick(item, \'sele" +
"cted\')\" title=\"Edit this Time Interval\"><i class=\"far fa-fw fa-pen-to-square\"></i" +
"> Edit</button>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                        ");
            WriteLiteral("            <div class=\"pl-2\">\r\n                                        ");
#nullable restore
            // Same pagination part as the All table, bound to the Selected table's pagination and
            // ngTable.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Time Interval") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
            // Reuses the TableNoResultsPart type for a different partial, counting from
            // tableControl.table.selected.count.
            Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Time Intervals", Id = "timeinterval_noselection", NumberOfItems = "tableControl.table.selected.count" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            ");
#nullable restore
            // Called without a model argument, so the footer receives this page's model.
            Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the content, dialog and outer modal elements opened at the start.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998



        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Filled by the view activator before ExecuteAsync runs. It resolves the edit links in
        /// both tables.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to this page's model. Every partial in the dialog is rendered through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute, System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.Razor.Language", "10.0.8")]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; } = default!;
        #nullable restore
    }
}
#pragma warning restore 1591
