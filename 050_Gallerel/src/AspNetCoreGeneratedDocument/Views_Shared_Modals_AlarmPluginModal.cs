/*
 * Renders the alarm plugin picker modal as HTML for an AngularJS front end: a dialog tied to the
 * model's ModalId and JSManager, a shared header, two tabbed tables (all plugins and selected
 * plugins) and a confirm-and-close footer. ExecuteAsync writes everything in document order,
 * mixing literal markup, HTML-encoded model values and awaited partial views, so moving a call
 * moves that fragment in the page. The two script tag helper blocks emit text/ng-template scripts
 * whose ids match the header templates named by the tables' checkbox columns. Tag helper work
 * shares one execution context field and a lazily built scope manager, and every Begin on that
 * manager must be matched by an End. Warning 1591 about missing XML documentation is switched off
 * for the whole file.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    /// <summary>
    /// The Identifier metadata is the application-relative view path that view lookup matches
    /// against. CreateNewOnMetadataUpdate tells hot reload to build a new type rather than patch
    /// this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/AlarmPluginModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_AlarmPluginModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        /// <summary>
        /// Shared by both script blocks below. It is added as a bound tag helper attribute and also
        /// fed to the MVC ScriptTagHelper's Type property, so the emitted tag carries
        /// type="text/ng-template" and the browser does not run its content as JavaScript.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The value is an HtmlString, so it is written without further encoding. It must equal the
        /// header template name in the all-plugins checkbox column,
        /// 'modal/alarmPluginHeaderCheckbox.html'; AngularJS finds ng-template scripts by id, and a
        /// mismatch leaves that column header empty.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/alarmPluginHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Same pairing as the id above, but for the selected table's checkbox column header,
        /// 'modal/alarmPluginHeaderCheckboxSelected.html'.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/alarmPluginHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Each awaited PartialAsync finishes before the next write, so the partials' output lands
        /// exactly between the surrounding literals.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("<!-- MODAL ALARM PLUGIN -->\r\n<div class=\"modal\"");
// The final argument, 1, means the id attribute has a single value. With a single value, Razor
// drops the whole attribute when that value is null or false, so a null ModalId yields a div with
// no id at all.
BeginWriteAttribute("id", " id=\"", 110, "\"", 129, 1);
#nullable restore
#line (8,134)-(8,144) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
// The false flag marks this as a model value, not literal text, so it is HTML-encoded before it is
// written into the attribute.
WriteAttributeValue("", 115, Model.ModalId, 115, 14, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
// The controller name is a fixed string. Every instance of this modal binds to the same AngularJS
// controller, whatever ModalId it carries.
WriteLiteral(" ng-controller=\"alarmPluginModalController\"");
// Six values make up ng-init, and they are the six WriteAttributeValue calls that follow. With
// JSManager "m" and ModalId "x", the output is ng-init="m.setModal(init('x',m));". Because there
// are six values, not one, a null value here only blanks its own piece and does not drop the
// attribute.
BeginWriteAttribute("ng-init", " ng-init=\"", 173, "\"", 256, 6);
#nullable restore
#line (8,230)-(8,245) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
WriteAttributeValue("", 183, Model.JSManager, 183, 18, false);

#line default
#line hidden
#nullable disable
// The literal pieces, flagged true, are written as they stand. The quote opened here is closed by
// the "'," piece below, so ModalId reaches init as a JavaScript string and JSManager as a bare
// expression.
WriteAttributeValue("", 201, ".setModal(init('", 201, 16, true);
#nullable restore
#line (8,248)-(8,258) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
WriteAttributeValue("", 217, Model.ModalId, 217, 16, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 233, "',", 233, 2, true);
#nullable restore
#line (8,258)-(8,272) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
// JSManager appears twice, once as the object whose setModal is called and once as the second
// argument to init.
WriteAttributeValue("", 235, Model.JSManager, 235, 18, false);

#line default
#line hidden
#nullable disable
// This closes both init( and setModal( and ends the statement.
WriteAttributeValue("", 253, "));", 253, 3, true);
// End flushes the attribute; its suffix is the closing quote given to Begin.
EndWriteAttribute();
// ng-class switches between full-screen and normal sizing by modal.isMaximized, a scope value the
// controller is expected to provide.
WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" alarmPlugin=\"dialog\"");
// The single value follows the same rule as the id attribute: a null ModalId removes
// aria-labelledby entirely.
BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 388, "\"", 420, 1);
#nullable restore
#line (8,436)-(8,446) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
WriteAttributeValue("", 406, Model.ModalId, 406, 14, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line (11,13)-(11,79) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
       // The header partial receives the whole model, so it can use the same ModalId and JSManager
       // values.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
// The tab counters are AngularJS bindings to tableControl.table.all.count and
// tableControl.table.selected.count. Both tab panes stay in the document at once, and the
// Bootstrap tabs only show or hide them.
WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card mb-3"">
                    <div class=""card-header"">
                        <nav>
                            <div class=""nav nav-tabs card-header-tabs"">
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab"" href=""#alarmPlugins-all-tab""><i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})</a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab"" href=""#alarmPlugins-selected-tab""><i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0"">
                        <div class=""tab-content"">
                            <div id=""alarmPlugins-all-tab"" class=""tab-pane active"">
                                <div class=""p-3 bg-dark"">
       ");
WriteLiteral(@"                             <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (29,45)-(29,155) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                                       // The filter partial is handed the Angular expression of
                                       // the all table's filter object, as a string, through
                                       // NgModel. The selected tab's filter gets the matching
                                       // selected path.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (32,45)-(32,189) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                                       // This partial binds to the same filters object as the text
                                       // filter. The includeDeleted flag it drives is what the
                                       // ng-if on the deleted column below reads.
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Alarm Plugins" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
#nullable restore
#line (35,33)-(35,152) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                           // The message panel watches the tableData object and
                           // tableControl.table.all.showCount, so load status for the all table
                           // shows above it.
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n                                ");
            // Begin pushes a new tag helper scope. The lambda holds the block's body, which is
            // only rendered if no tag helper replaces the content. The third argument is a fixed
            // unique id for this block.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2eea584731bbf1aeac7ed2fbfb11046b87d065f06f05fefa5afd785e61d103d410572", async() => {
                // The master checkbox calls checkboxAllMasterChange on the controller. Its id
                // carries no row index because only one header copy is wanted.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""AlarmPluginsTableMasterChecked"" name=""AlarmPluginsTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""AlarmPluginsTableMasterChecked""></label>
                                    </div>
                                ");
            }
            );
            // Two script tag helpers are attached to the same tag. RunAsync runs them in order of
            // their Order property and, when that is equal, in the order they were added.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type is set before RunAsync, so the MVC helper sees the template type when it
            // processes the tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The id is added as a plain HTML attribute, not a bound one, and is copied into the
            // output tag as it stands.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // SetOutputContentAsync runs the Begin lambda to produce the body. The check means a
            // helper that has already set content keeps its version.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops the scope opened by Begin and hands back the outer context. Leaving it out
            // would send later writes into this script's buffer.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The ng-hide class keeps the table hidden until AngularJS evaluates ng-show and finds
            // showCount above zero, so an empty table does not flash on load. Row checkbox ids end
            // in {{$index}}, so each input and label pair is unique within the table. The
            // deleted-status column is rendered only when includeDeleted is set. Rows pass false
            // as the second argument to checkboxChange; the selected table passes true.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                        <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Alarm Plugin is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                " +
                "                                        <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Alarm Plugin is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/alarmPluginHeaderCheckbox.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                                            <input class=\"custom-control-input\" id=\"AlarmPluginsTableChecked_{{$index}}\" name=\"AlarmPluginsTableChecked_{{$index}}\" ng-model=\"item.checked\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, false)\" />\r\n                                                            <label class=\"custom-control-label\" for=\"AlarmPluginsTableChecked_{{$index}}\"></label>\r\n             " +
                "                                           </div>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n                                                        {{item.Name}}\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
#nullable restore
#line (76,41)-(76,216) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                                   // The pagination count part gets both the pagination state and
                                   // the ngTable instance for the all table. The constructor
                                   // argument is the item label.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Alarm Plugin") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                    </div>
                                </div>
                                ");
#nullable restore
#line (79,33)-(79,220) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                           // The no-results part watches the all table's showCount. Its Id,
                           // "alarmplugins", differs from the selected tab's
                           // "alarmplugins_noselection", so the two elements do not share an id in
                           // one page.
                           Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Alarm Plugins", Id = "alarmplugins", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                            </div>

                            <div id=""alarmPlugins-selected-tab"" class=""tab-pane"">
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (85,45)-(85,157) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                                       // This is the same filter partial as in the all tab, bound
                                       // to the selected table's filters. This tab has no
                                       // include-deleted toggle.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            // This block uses the same Begin, run and End sequence as the first script block, with
            // its own unique block id and the selected-header template id.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2eea584731bbf1aeac7ed2fbfb11046b87d065f06f05fefa5afd785e61d103d417823", async() => {
                // The input and label ids end in "Selected", keeping them distinct from the all
                // tab's master checkbox, which lives in the same document.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Alarm Plugins"">
                                        <input class=""custom-control-input"" id=""AlarmPluginsTableMasterCheckedSelected"" name=""AlarmPluginsTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""AlarmPluginsTableMasterCheckedSelected""></label>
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
            // __tagHelperAttribute_2 provides the id here, pairing this template with the selected
            // table's header attribute.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // This pairs with the Begin above. After it, writes go back to the page's own output.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The selected table is shown only when tableControl.table.selected.count is above
            // zero. Deleted plugins stay listed and are marked with a warning badge beside the
            // name, since this table has no include-deleted filter.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <tbody>\r\n                                                <tr ng-repeat=\"item in $data\">\r\n                                                    <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\" header=\"\'modal/alarmPluginHeaderCheckboxSelected.html\'\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Alarm Plugin\">\r\n                                                            <input class=\"custom-control-input\" id=\"AlarmPluginsTableCheckedSelected_{{$index}}\" name=\"AlarmPluginsTableCheckedSelec" +
                "ted_{{$index}}\" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, true)\" />\r\n                                                            <label class=\"custom-control-label\" for=\"AlarmPluginsTableCheckedSelected_{{$index}}\"></label>\r\n                                                        </div>\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n                                                        <span class=\"badge badge-warning\" ng-show=\"item.IsDeleted\" title=\"This AlarmPlugin is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span> {{item.Name}}\r\n                                                    </td>\r\n                                                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                        <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                 " +
                "                                   </td>\r\n                                                </tr>\r\n                                            </tbody>\r\n                                        </table>\r\n                                    </div>\r\n                                    <div class=\"pl-2\">\r\n                                        ");
#nullable restore
#line (109,41)-(109,222) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                                   // This is the selected table's pagination count, bound to its
                                   // own pagination state and ngTable instance.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Alarm Plugin") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
WriteLiteral(@"
                                    </div>
                                </div>
                                ");
#nullable restore
#line (112,33)-(112,231) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
                           // The empty-state partial for this tab is TableNoSelection, still built
                           // from a TableNoResultsPart, and it watches selected.count instead of
                           // showCount.
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Alarm Plugins", Id = "alarmplugins_noselection", NumberOfItems = "tableControl.table.selected.count" }));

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
#line (119,13)-(119,86) "WebClientCore/Views/Shared/Modals/AlarmPluginModal.cshtml"
       // The footer partial is called without a model argument.
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
// These closing tags end the modal-content, modal-dialog and modal divs opened at the top, in that
// order.
WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked with RazorInject are filled in by the view activator before
        /// ExecuteAsync runs. Their setters are private, so the page cannot reassign them.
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
        /// Html is typed to the page model. Every PartialAsync call above goes through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; }
        /// <summary>
        /// Each page instance creates its own runner. It runs the tag helpers attached to the
        /// current execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// This field holds whichever context the last Begin or End returned. It is only valid
        /// between a matched pair of those calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0169
        #pragma warning disable 0414
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        #pragma warning restore 0414
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is created on first use and then reused. Its start and end callbacks
        /// redirect writes into a buffer so a tag helper's child content can be captured.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// These helper fields are overwritten by each CreateTagHelper call above, so after both
        /// blocks they refer to the second block's instances.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
    }
}
#pragma warning restore 1591
