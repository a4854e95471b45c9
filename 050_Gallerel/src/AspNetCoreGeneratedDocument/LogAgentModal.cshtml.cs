/*
 * Renders a modal dialog for choosing monitoring log agents and writes it to the response as one
 * stream of HTML with AngularJS attributes that a client-side controller brings to life.
 * ExecuteAsync writes the markup top to bottom. It puts Model.ModalId and Model.JSManager into the
 * dialog's attributes and awaits shared partial views for the header, filters, message panel,
 * pagination, empty-state text and footer. It also runs two script tag helpers that emit
 * ng-template checkbox headers. The "All" tab binds to tableControl.table.all and the "Selected"
 * tab to tableControl.table.selected. Model.ArtifactRenaming decides on the server whether the
 * Selected table gets a rename column and a renamed-name display. The tag helper fields are reused
 * by both script blocks, and each Begin on the scope manager is paired with an End before the next
 * one.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden

    using System;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    
    #line default
    #line hidden
    // The Identifier metadata ties this class to the view path it answers for, so view lookup can
    // find it by that path. CreateNewOnMetadataUpdate makes the runtime build a new type, not
    // patch this one, when metadata is updated while the app runs.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/LogAgentModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_LogAgentModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal>
    #nullable disable
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Holds the context of the script element being processed. Begin replaces it and End
        /// restores the enclosing one, so it is only meaningful between one Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner is kept for the page and reused by both script blocks; it runs every
        /// helper added to the current context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager below. It starts null because a field
        /// initializer cannot refer to the instance methods the manager needs.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is given this page's StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so the body of a tag helper element is written into a separate
        /// buffer instead of straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Creates the manager on first use and keeps it for later calls, so both script
                // blocks share one manager and its nesting state.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both helper fields hold the most recently created instance; the second script block
        /// overwrites what the first one set.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        /// <summary>
        /// Shared, static attribute for both script blocks. With type text/ng-template, the browser
        /// does not run the script body, and AngularJS stores that body as a template under the
        /// element's id.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id must match the header="'modal/logAgentHeaderCheckbox.html'" value in the All
        /// table's checkbox column, because ng-table loads the column header template by that name.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/logAgentHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Matches header="'modal/logAgentHeaderCheckboxSelected.html'" in the Selected table.
        /// Using a different id from the All template lets both templates sit in the template cache
        /// together.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/logAgentHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog in document order. Each await on a partial view or tag helper
        /// finishes before the next literal is written, which keeps the output in sequence.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<!-- MODAL MONITORING AGENTS -->\r\n<div class=\"modal\"");
            // Opens the id attribute with one value part, which is the final argument;
            // EndWriteAttribute closes it.
            BeginWriteAttribute("id", " id=\"", 131, "\"", 150, 1);
            // The false flag HTML-encodes Model.ModalId. The same value is reused for
            // aria-labelledby and inside ng-init below.
            WriteAttributeValue("", 136, Model.ModalId, 136, 14, false);
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"logAgentModalController\"");
            // Builds ng-init from six parts, alternating model values (HTML-encoded) and fixed
            // text (not encoded). With JSManager "logAgents" and ModalId "logAgentModal" the
            // result is logAgents.setModal(init('logAgentModal',logAgents));. ModalId must
            // therefore fit inside a single-quoted JavaScript string, and JSManager must be a
            // usable expression in the controller's scope.
            BeginWriteAttribute("ng-init", " ng-init=\"", 191, "\"", 274, 6);
            WriteAttributeValue("", 201, Model.JSManager, 201, 18, false);
            WriteAttributeValue("", 219, ".setModal(init('", 219, 16, true);
            WriteAttributeValue("", 235, Model.ModalId, 235, 16, false);
            WriteAttributeValue("", 251, "',", 251, 2, true);
            WriteAttributeValue("", 253, Model.JSManager, 253, 18, false);
            WriteAttributeValue("", 271, "));", 271, 3, true);
            EndWriteAttribute();
            // ng-class switches between the fullscreen and normal layout classes from the
            // client-side modal.isMaximized flag. Nothing on the server sets that value.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" logAgent=\"dialog\"");
            // Uses the same ModalId value as the dialog's id attribute.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 403, "\"", 435, 1);
            WriteAttributeValue("", 421, Model.ModalId, 421, 14, false);
            EndWriteAttribute();
            WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line (8,13)-(8,76) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
       // The header partial gets the full page model, so it can read the same ModalId and
       // JSManager.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // The tab captions show counts that AngularJS fills in from
            // tableControl.table.all.count and tableControl.table.selected.count. The server
            // writes them as literal {{...}} text.
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                <div class=\"card mb-3\">\r\n                    <div class=\"card-header\">\r\n                        <nav>\r\n                            <div class=\"nav nav-tabs card-header-tabs\">\r\n                                <a class=\"nav-item nav-link active bg-dark-active\" data-toggle=\"tab\" href=\"#logAgents-all-tab\"><i class=\"far fa-fw fa-clipboard-list\"></i> All ({{tableControl.table.all.count}})</a>\r\n                                <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\" href=\"#logAgents-selected-tab\"><i class=\"far fa-fw fa-clipboard-check\"></i> Selected ({{tableControl.table.selected.count}})</a>\r\n                            </div>\r\n                        </nav>\r\n                    </div>\r\n                    <div class=\"card-body p-0\">\r\n                        <div class=\"tab-content\">\r\n                            <div id=\"logAgents-all-tab\" class=\"tab-pane active\">\r\n                                <div class=\"p-3 bg-dark\">\r\n");
            WriteLiteral("                                    <div class=\"row\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
#line (20,44)-(20,148) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                       // Every filter partial in the All tab is given the same
                                       // NgModel path, tableControl.table.all.filters, so all of
                                       // them write into one filters object for that table.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-sm-0\">\r\n                                            ");
#nullable restore
#line (23,44)-(23,265) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                       // Same filters object as the text filter, with its own
                                       // placeholder and description for the log agent value.
                                       Write(await Html.PartialAsync("Parts/Filters/LogAgentValue", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.all.filters", Placeholder = "Filter by Log Agent Value", Description = "Filter by Log Agent Value" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0\">\r\n                                            ");
#nullable restore
#line (26,44)-(26,218) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                       // The include-deleted toggle writes into the same filters
                                       // object. Its includeDeleted flag also controls the Deleted
                                       // status column in the table below through ng-if.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Log Agents" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (31,33)-(31,159) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                           // The message panel gets the JSManager name "tableData" and the
                           // showCount variable, which is the same variable that hides the All
                           // table when it has no rows.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            // Opens the first script element. The lambda is the element's body and only runs when
            // the content is requested, either by SetOutputContentAsync below or by a helper
            // reading its child content. The long string is an identifier for this element and is
            // passed as it is.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "119452c8f9ce765032ba495ccbbdb46e6ebfe839ad55df38eecf72efa42351e011178", async() => {
                // Master checkbox for the All table's header. It binds to
                // tableControl.table.all.masterCheckbox and calls checkboxAllMasterChange() when
                // it changes.
                WriteLiteral("\r\n                                    <div class=\"custom-control custom-checkbox\">\r\n                                        <input class=\"custom-control-input\" id=\"LogAgentsTableMasterChecked\" name=\"LogAgentsTableMasterChecked\" ng-model=\"tableControl.table.all.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxAllMasterChange()\" />\r\n                                        <label class=\"custom-control-label\" for=\"LogAgentsTableMasterChecked\"></label>\r\n                                    </div>\r\n                                ");
            }
            );
            // Both script helpers are attached to the same element, and the runner executes both
            // of them.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Sets the MVC script helper's Type from the shared attribute. AddTagHelperAttribute
            // then records that attribute as bound, so it stays on the element's output.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // No helper property binds the id, so it is added as a plain HTML attribute and
            // written out unchanged.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper has replaced the element's content, the body lambda is run now.
            // Otherwise the helper's content is kept and the body is never written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element. End then brings back the enclosing context, if
            // there is one, so the next Begin starts clean.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The All table stays hidden until showCount is above zero. The ng-hide class keeps it
            // hidden before AngularJS has compiled the page. The Deleted column appears only when
            // filters.includeDeleted is true. Row checkboxes call checkboxChange(item, false),
            // where false marks the All table.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                        <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Log Agent is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                        <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Log Agent is avai");
            WriteLiteral("lable\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/logAgentHeaderCheckbox.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                                            <input class=\"custom-control-input\" id=\"LogAgentsTableChecked_{{$index}}\" name=\"LogAgentsTableChecked_{{$index}}\" ng-model=\"item.checked\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, false)\" />\r\n                                                            <label class=\"custom-control-label\" for=\"LogAgentsTableChecked_{{$index}}\"></label>\r\n                                                        </div>\r\n                                                    </td>\r\n                                                    <td data-title=");
            WriteLiteral("\"\'Name\'\" sortable=\"\'Name\'\">\r\n                                                        <a");
            // The link is built from two parts. Url.Action gives the server-resolved path, for
            // example "/Admin/LogAgent". The unencoded literal "/{{item.LogAgentId}}" is added
            // after it, so an agent with id 42 links to "/Admin/LogAgent/42" once AngularJS fills
            // in the value.
            BeginWriteAttribute("href", " href=\"", 5936, "\"", 5995, 2);
#nullable restore
#line (53,33)-(53,91) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
WriteAttributeValue("", 5943, Url.Action("LogAgent", "Admin"), 5943, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5975, "/{{item.LogAgentId}}", 5975, 20, true);
            EndWriteAttribute();
            // target="_blank" opens the agent in a new tab, so the modal stays open. Long
            // descriptions go through the read-more directive instead of being printed in full.
            WriteLiteral(" target=\"_blank\">{{item.Name}} <sup><i class=\"far fa-external-link\"></i></sup></a>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Log Agent Value\'\" sortable=\"\'LogAgentValueId\'\">\r\n                                                        {{item.LogAgentValueId}}\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
#nullable restore
#line (67,41)-(67,186) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                   // The pagination count for the All table, labelled "Log Agent",
                                   // reads that table's pagination state and ng-table instance.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Log Agent") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (103,33)-(103,241) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                           // The empty-state message for the All tab uses the same showCount
                           // variable as the table's ng-show, so exactly one of the two is
                           // visible.
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Log Agents", Id = "logagents_noselection", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            // The Selected tab starts here. Its filter partials point at
            // tableControl.table.selected.filters, so filtering one tab leaves the other tab's
            // filters alone.
            WriteLiteral("\r\n                            </div>\r\n\r\n                            <div id=\"logAgents-selected-tab\" class=\"tab-pane\">\r\n                                <div class=\"p-3 bg-dark\">\r\n                                    <div class=\"row\">\r\n                                        <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                            ");
#nullable restore
#line (110,44)-(110,151) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        <div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-sm-0\">\r\n                                            ");
#nullable restore
#line (113,44)-(113,265) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/LogAgentValue", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.selected.filters", Placeholder = "Filter by Log Agent Value", Description = "Filter by Log Agent Value" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                        ");
#nullable restore
#line (115,41)-(115,121) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                   // The artifact renaming part receives the full page model
                                   // instead of a filter model.
                                   Write(await Html.PartialAsync("Parts/ShowArtifactRenamingPart", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // The second script element follows the same Begin, run, write and End steps as the
            // first. Its body is the "Remove all" master checkbox, bound to
            // tableControl.table.selected.masterCheckbox and calling
            // checkboxSelectedMasterChange().
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "119452c8f9ce765032ba495ccbbdb46e6ebfe839ad55df38eecf72efa42351e020250", async() => {
                WriteLiteral("\r\n                                    <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove all Log Agents\">\r\n                                        <input class=\"custom-control-input\" id=\"LogAgentsTableMasterCheckedSelected\" name=\"LogAgentsTableMasterCheckedSelected\" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxSelectedMasterChange()\" />\r\n                                        <label class=\"custom-control-label\" for=\"LogAgentsTableMasterCheckedSelected\"></label>\r\n                                    </div>\r\n                                ");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Only the id differs from the first script block, which gives the Selected table's
            // header template its own cache key.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Selected table is shown when selected.count is above zero; the All table uses
            // showCount instead. Row checkboxes call checkboxChange(item, true), where true marks
            // the Selected table.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/logAgentHeaderCheckboxSelected.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Log Agent\">\r\n                                                            <input class=\"custom-control-input\" id=\"LogAgentsTableCheckedSelected_{{$index}}\" name=\"LogAgentsTableCheckedSelected_{{$ind");
            WriteLiteral("ex}}\" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, true)\" />\r\n                                                            <label class=\"custom-control-label\" for=\"LogAgentsTableCheckedSelected_{{$index}}\"></label>\r\n                                                        </div>\r\n                                                    </td>\r\n");
#nullable restore
#line (148,53)-(148,63) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                             // Checked on the server. When ArtifactRenaming is
                                             // false, the rename column is not written at all.
                                             // When it is true, the column is written but still
                                             // appears only if the client-side
                                             // showArtifactRenaming is true.
                                             if (Model.ArtifactRenaming)

#line default
#line hidden
#nullable disable
            {
                // The rename input binds directly to item.ArtifactRenaming, with a length limit of
                // 256 through n-maxlength. The clear button sets the value to null, which counts
                // as "not renamed" in the name cell below.
                WriteLiteral("                                                        <td data-title=\"\'Artifact Renaming\'\" ng-if=\"showArtifactRenaming\">\r\n                                                            <div class=\"input-group\">\r\n                                                                <input type=\"text\" id=\"LogAgentArtifactRenaming_{{$index}}\" name=\"LogAgentArtifactRenaming_{{$index}}\" ng-model=\"item.ArtifactRenaming\" class=\"form-control form-control-sm\" n-maxlength=\"256\" n-maxlength-text=\"Name length must be between 1 and 256 characters\" title=\"If the Artifact Renaming is set it will be used instead of the original name\" placeholder=\"If the Artifact Renaming is set it will be used instead of the original name\" />\r\n                                                                <div class=\"input-group-append\">\r\n                                                                    <button class=\"input-group-btn btn btn-secondary btn-sm\" ng-click=\"item.ArtifactRenaming = null\" style=\"cursor:pointer;\" title=\"Clear/remove the");
                WriteLiteral(" Artifact Renaming\"><i class=\"fa fa-times\"></i></button>\r\n                                                                </div>\r\n                                                            </div>\r\n                                                        </td>\r\n");
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                    <td data-title=\"\'Name\'\" sortable=\"\'Name\'\" class=\"table-col-break-all\">\r\n                                                        <span class=\"badge badge-warning\" ng-show=\"item.IsDeleted\" title=\"This Log Agent is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n");
#nullable restore
#line (163,53)-(163,63) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                             // A second server-side check on the same flag picks
                                             // how the Name cell looks. When the flag is true, the
                                             // cell gets the renamed text, a badge and a link;
                                             // when it is false, the cell gets only the plain name
                                             // with no link.
                                             if (Model.ArtifactRenaming)

#line default
#line hidden
#nullable disable
            {
                // A rename counts as set only when it is neither '' nor null. For example, ''
                // shows only the original name, with no badge and an empty title. "Report" shows
                // "Report", adds the secondary badge and sets the title to "This field is artifact
                // renamed".
                WriteLiteral("                                                            <span ng-show=\"!(item.ArtifactRenaming == \'\' || item.ArtifactRenaming == null)\">{{item.ArtifactRenaming}}</span>\r\n                                                            <span ng-class=\"{ \'badge badge-secondary\' : !(item.ArtifactRenaming === \'\' || item.ArtifactRenaming === null)}\" ng-attr-title=\"{{(item.ArtifactRenaming === \'\' || item.ArtifactRenaming === null)?\'\':\'This field is artifact renamed\'}}\">\r\n                                                                <span ng-show=\"!(item.ArtifactRenaming == \'\' || item.ArtifactRenaming == null)\">\r\n                                                                    <span class=\"fa-layers n-icon-1-5\"><i class=\"far fa-font\" data-fa-transform=\"shrink-6 left-8\"></i><i class=\"fas fa-arrow-alt-right\" data-fa-transform=\"shrink-8\"></i><i class=\"far fa-bold\" data-fa-transform=\"shrink-6 right-8\"></i></span>\r\n                                                                </span>\r\n                              ");
                WriteLiteral("                                  <a");
                // Builds the link to the agent in the same way as the All table: the Url.Action
                // path followed by "/{{item.LogAgentId}}".
                BeginWriteAttribute("href", " href=\"", 14211, "\"", 14270, 2);
#nullable restore
#line (172,54)-(172,112) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
WriteAttributeValue("", 14218, Url.Action("LogAgent", "Admin"), 14218, 32, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14250, "/{{item.LogAgentId}}", 14250, 20, true);
                EndWriteAttribute();
                // The original name goes through the read-more directive, limited by the nearest
                // .table-col-break-all cell, so long names are shortened inside this column.
                WriteLiteral(" target=\"_blank\">\r\n                                                                    <span valrito-read-more valrito-parent=\".table-col-break-all\" valrito-text=\"{{item.Name}}\"></span>\r\n                                                                    <sup><i class=\"far fa-external-link\"></i></sup>\r\n                                                                </a>\r\n                                                            </span>\r\n");
            }
            else
            {
                // Without artifact renaming, the name is printed as plain interpolated text, with
                // no link and no rename badge.
                WriteLiteral("{{item.Name}}");
            }

#line default
#line hidden
#nullable disable
            // The value and description columns are the same as in the All table, so both tabs
            // sort on the same field names.
            WriteLiteral("                                                    </td>\r\n                                                    <td data-title=\"\'Log Agent Value\'\" sortable=\"\'LogAgentValueId\'\">\r\n                                                        {{item.LogAgentValueId}}\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
#nullable restore
#line (186,41)-(186,189) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                                   // The pagination count for the Selected table reads
                                   // selected.pagination and selected.ngTable.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Log Agent") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (222,33)-(222,245) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
                           // The empty-state message for the Selected tab is keyed to
                           // selected.count, the same value that hides the Selected table.
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Log Agents", Id = "logagents_noselection", NumberOfItems = "tableControl.table.selected.count" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("                                \r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            ");
#nullable restore
#line (231,13)-(231,100) "D:\Projekt\Gallerel\Src\WebClientCore\Views\Shared\Modals\LogAgentModal.cshtml"
       // Called without a model argument, so the footer partial receives this page's current
       // model.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the content, dialog and outer modal elements opened at the start of
            // ExecuteAsync.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled by the view activator before ExecuteAsync runs.
        /// Url and Html are used above to build agent links and render the partial views.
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
        /// Html is typed to the page model, so calls that pass Model hand the partial views the
        /// same StandardArtifactRenamingEditModal instance.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
