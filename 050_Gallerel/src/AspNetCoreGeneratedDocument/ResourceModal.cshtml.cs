/*
 * Renders a Bootstrap modal dialog, driven by AngularJS, that lets the user pick resources from a
 * table of all resources and review or remove the picked ones on a second tab. ExecuteAsync writes
 * the markup strictly top to bottom, mixing literal HTML, HTML-encoded model values and awaited
 * partial views for the header, filters, table headers, pagination, empty states and footer.
 * Model.ModalId is appended to element ids, tab targets and checkbox ids so that several modals on
 * one page do not clash. One script block is run through the tag helper pipeline, using the lazily
 * built scope manager and the shared execution context field. The injected Html and Url helpers
 * supply the administrator check and the admin link URLs.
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
#line (1,1)-(1,82) 1 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,1)-(2,34) 2 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,1)-(4,43) 3 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,1)-(5,32) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,1)-(6,29) 6 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,1)-(7,36) 7 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,1)-(8,35) 8 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,1)-(9,40) 9 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,1)-(10,59) 10 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,1)-(11,59) 11 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,1)-(12,53) 12 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier metadata ties this page class to the view path
    /// /Views/Shared/Modals/ResourceModal.cshtml, which is how the view engine finds it by name.
    /// CreateNewOnMetadataUpdate makes hot reload swap in a new type instead of editing this one in
    /// place. The generic argument makes Model and Html typed to StandardEditModal.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ResourceModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_ResourceModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        /// <summary>
        /// Static so every render of this page shares one instance. Its Value is a plain string,
        /// which is why the cast to string when the ScriptTagHelper Type property is set succeeds.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The value is wrapped in HtmlString, so it is written without HTML encoding and the slash
        /// and dot reach the browser unchanged. AngularJS uses a text/ng-template script's id as
        /// the key under which the script body is stored in $templateCache.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/resourceHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0414
        /// <summary>
        /// Holds the context of the tag helper element being processed. It stays null except
        /// between the scope manager's Begin and End calls around the script block.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        #pragma warning restore 0414
        /// <summary>
        /// Runs every tag helper that has been added to an execution context, in the helpers'
        /// Order, against that context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing field for the lazily created scope manager; it stays null until the script block
        /// is first reached during a render.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Builds the scope manager on first use and hands it this page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, so a tag helper body writes
        /// into a buffer instead of straight to the response.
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
        /// Both script tag helpers match the same script element and are added to one context, so
        /// each of them gets to process it.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in document order. Output goes to the page writer as it is
        /// produced, so the order of the Write and WriteLiteral calls is the order of the HTML, and
        /// each awaited partial must finish before the next markup is written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (15, 89)-(27, 2) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Start of the modal root element; its attributes follow as a chain of separate writes that must
// stay in this order.
WriteLiteral(@"<!-- MODAL RESOURCE -->
<div class=""modal""");
            // A single-value attribute: when that one value is null or false Razor drops the whole
            // id attribute, and when it is true it writes the attribute name as the value. A
            // non-literal value (false as the last argument) is HTML-encoded before it is written.
            BeginWriteAttribute("id", " id=\"", 106, "\"", 125, 1);
#nullable restore
#line (15, 97)-(15, 111) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 111, Model.ModalId, 111, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"resourceModalController\"");
            // The 6 passed here must equal the number of WriteAttributeValue calls before
            // EndWriteAttribute. Example: with ModalId "res1" and JSManager "mgr" the pieces join
            // to ng-init="mgr.setModal(init('res1',mgr));". The two model values are HTML-encoded
            // and the literal pieces are written as they are.
            BeginWriteAttribute("ng-init", " ng-init=\"", 166, "\"", 249, 6);
#nullable restore
#line (15, 149)-(15, 164) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 176, Model.JSManager, 176, 18, false);

#line default
#line hidden
#nullable disable
            // Literal piece (true as the last argument), so it is written without encoding; the
            // escaped apostrophes become plain apostrophes in the page.
            WriteAttributeValue("", 194, ".setModal(init(\'", 194, 16, true);
#nullable restore
#line (15, 180)-(15, 189) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 210, Model.ModalId, 210, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 226, "\',", 226, 2, true);
#nullable restore
#line (15, 203)-(15, 218) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 228, Model.JSManager, 228, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 246, "));", 246, 3, true);
            EndWriteAttribute();
            // The ng-class expression reads modal.isMaximized on the AngularJS scope, so
            // fullscreen and non-fullscreen styling swap in the browser without a server round
            // trip.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            // Uses the same ModalId value as the dialog's own id attribute; like that one it is
            // dropped if ModalId is null.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 374, "\"", 406, 1);
#nullable restore
#line (23, 45)-(23, 54) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 392, Model.ModalId, 392, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" >
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
#nullable restore
#line (26, 13)-(26, 96) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
            // The header partial receives the whole StandardEditModal, and its markup is complete
            // before the modal body is written.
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
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab""");
            // Bootstrap data-toggle="tab" uses this href to find the pane to show. It has to match
            // the pane id written further down without the hash: with ModalId "res1" the link is
            // #resources-all-tab-res1 and the pane id is resources-all-tab-res1.
            BeginWriteAttribute("href", " href=\"", 898, "\"", 940, 2);
            WriteAttributeValue("", 905, "#resources-all-tab-", 905, 19, true);
#nullable restore
#line (34, 134)-(34, 144) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 924, Model.ModalId, 924, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The {{...}} count is written as literal text and filled in by AngularJS in the
            // browser; the server never evaluates it.
            WriteLiteral(@">
                                    <i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})
                                </a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab""");
            // Targets the selected pane, whose id is written with the prefix
            // resources-selected-tab- plus ModalId; the two strings must stay in step or the tab
            // does nothing.
            BeginWriteAttribute("href", " href=\"", 1195, "\"", 1242, 2);
            WriteAttributeValue("", 1202, "#resources-selected-tab-", 1202, 24, true);
#nullable restore
#line (37, 135)-(37, 145) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 1226, Model.ModalId, 1226, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@">
                                    <i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})
                                </a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0"">
                        <div class=""tab-content"">
                            <div");
            // Must match the all-tab link href apart from the leading hash. The pane starts with
            // the active class, so this tab is the one shown first.
            BeginWriteAttribute("id", " id=\"", 1643, "\"", 1682, 2);
            WriteAttributeValue("", 1648, "resources-all-tab-", 1648, 18, true);
#nullable restore
#line (44, 53)-(44, 62) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 1666, Model.ModalId, 1666, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n                                <div class=\"n-filter-container bg-dark\">\r\n                                    ");
#nullable restore
#line (46, 37)-(46, 158) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                               // NgModel is passed as text naming the scope path of the all-table
                               // filters, not as a value; the partial decides how it uses that
                               // path.
                               Write(await Html.PartialAsync("Parts/Filters/ResourcesTableFilters", new ResourcesTableFilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                </div>
                                ");
#nullable restore
#line (48, 33)-(50, 33) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                // The panel gets the client-side names "tableData" and the
                                // all-table showCount path as strings, which ties its messages to
                                // the same scope data the table below reads.
                                Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
                                { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            // Begin pushes a new execution context for a script element with start and end tags;
            // the third argument identifies this element to the tag helper infrastructure. The
            // async lambda is the element body and is not run here: it runs only when its content
            // is asked for, and it writes into the scope manager's buffer.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "e1452d3a47e27b8fa0b0db0b44123689efebb2a39b557d09083308385a90d3b811025", async() => {
                // Template body for a master checkbox. The input id and the label's for attribute
                // are both built as ResourcesTableMasterChecked plus ModalId, so clicking the
                // label toggles the box.
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""ResourcesTableMasterChecked");
#nullable restore
#line (54, 131)-(54, 141) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                                                                         // Write HTML-encodes ModalId, so special characters
                                                                                                         // in it cannot break the surrounding attribute
                                                                                                         // quotes.
                                                                                                         Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" name=\"ResourcesTableMasterChecked");
#nullable restore
#line (54, 174)-(54, 184) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                                                                                                        Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                // Binds the box to tableControl.table.all.masterCheckbox, and every change calls
                // checkboxAllMasterChange on the scope's tableControl.
                WriteLiteral(@"""
                                               ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""ResourcesTableMasterChecked");
#nullable restore
#line (56, 111)-(56, 121) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                                                                                                     Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\"></label>\r\n                                    </div>\r\n                                ");
            }
            );
            // A new instance of each helper is created for every render through the page's tag
            // helper factory and added to the same context.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
#nullable restore
#line (53, 32)-(53, 65) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Only the MVC ScriptTagHelper has its Type property set, from the static type attribute.
__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;

#line default
#line hidden
#nullable disable
            // type is recorded as a tag helper attribute because it was bound to a helper
            // property; id is recorded as a plain HTML attribute, which is carried onto the output
            // element.
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs the initialisation and processing of both script helpers against the shared
            // context before anything of this element is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper replaced the element content, SetOutputContentAsync runs the deferred
            // body lambda and uses what it writes as the content; otherwise the helper-supplied
            // content is kept.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element, with its attributes and content, into the page
            // output.
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's context and restores the outer one, which is null here
            // because the script is not nested in another tag helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The wrapper starts with ng-hide and is revealed by ng-show only while showCount is
            // above zero, so an empty table never flashes before AngularJS starts. ng-table names
            // the all-table object, and template-pagination names the pager template.
            WriteLiteral("\r\n                                <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                    <div class=\"table-responsive\">\r\n                                        <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom table-monitor-status\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                            <thead>\r\n                                                <tr>\r\n                                                    ");
#nullable restore
#line (63, 53)-(63, 173) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Each TableTh call writes one header cell. Sortable gives the field the column
               // sorts by, NgTable ties it to the all-table, and NgIf, when set, is an AngularJS
               // condition for showing the column.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (64, 53)-(64, 159) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "StatusCode", Text = "", Title = "", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (65, 53)-(65, 240) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "AutohealingState", Text="", Title="Auto-healing", NgIf="numberOfAutoHealings>0", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (66, 53)-(66, 342) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Builds the master checkbox markup as a plain C# string with ModalId concatenated
               // in three times. Its id prefix, ResourcesTableMasterCheckedSelected, differs from
               // the template checkbox's ResourcesTableMasterChecked, so both can sit on one page,
               // yet both bind the same masterCheckbox model and call the same change handler.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Text = "<div class=\"custom-control custom-checkbox custom-danger-checkbox-light d-inline-block\"><input class=\"custom-control-input\" id=\"ResourcesTableMasterCheckedSelected" + Model.ModalId + "\" name=\"ResourcesTableMasterCheckedSelected" + Model.ModalId + "\"ng-model=\"tableControl.table.all.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxAllMasterChange()\" /><label class=\"custom-control-label\" for=\"ResourcesTableMasterCheckedSelected" + Model.ModalId + "\"></label></div>", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (67, 53)-(67, 190) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Passes only the IsNameWithChangedCreated flag; the cell content is left to the
               // partial.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { IsNameWithChangedCreated = true, NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (68, 53)-(68, 220) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "Description", Text = "Description", Title = "Description", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            // A literal header cell whose n-sort elements sort the all-table by MonitorAgentId,
            // CategoryId or ApplicationId.
            WriteLiteral(@"

                                                    <th title=""Monitoring Agent / Category / Application"">
                                                        Monitoring Agent / Category / Application
                                                        <div class=""d-flex flex flex-row flex-nowrap n-flex-gap-2"">
                                                            <n-sort n-sort-by=""MonitorAgentId"" class=""text-nowrap small badge badge-secondary"" ng-model=""tableControl.table.all.ngTable"" title=""Monitoring Agent""><i class=""far fa-monitor-waveform""></i> Monitoring Agent</n-sort>
                                                            <n-sort n-sort-by=""CategoryId"" class=""text-nowrap small badge badge-secondary"" ng-model=""tableControl.table.all.ngTable"" title=""Category""><i class=""far fa-folder""></i> Category</n-sort>
                                                            <n-sort n-sort-by=""ApplicationId"" class=""text-nowrap small badge badge-secondary"" ng-model=""tableControl.table.a");
            // Continues the previous literal mid-word; both pieces go to the same writer one after
            // another, so the page receives the unbroken text tableControl.table.all.ngTable, and
            // an edit must keep the two halves together.
            WriteLiteral("ll.ngTable\" title=\"Application\"><i class=\"far fa-box-open\"></i> Application</n-sort>\r\n                                                        </div>\r\n                                                    </th>\r\n                                                    \r\n                                                    ");
#nullable restore
#line (75, 53)-(75, 173) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "LogText", Text = "Log Text", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                                    ");
#nullable restore
#line (77, 53)-(77, 243) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Header part of the custom metadata columns (IsHeader true). The row part further
               // down uses the same NgManager with NgModel "item", so header and body cells come
               // from the same source and stay aligned.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart() { IsHeader = true, NgManager = "CustomMetaDataFilter" }));

#line default
#line hidden
#nullable disable
            // ng-class maps the virtual status code to a row colour: 0 bg-success, 1 bg-warning, 2
            // bg-danger, 3 bg-light, 4 bg-dark. For example, an item whose code is 2 gets a red
            // row, and any other value gets none of these classes.
            WriteLiteral(@"
                                                </tr>
                                            </thead>

                                            <tbody>
                                                <tr ng-repeat=""item in $data"" ng-class=""{'bg-success': statusCodeHelper.getVirtualStatusCode(item)==0, 'bg-warning': statusCodeHelper.getVirtualStatusCode(item)==1, 'bg-danger': statusCodeHelper.getVirtualStatusCode(item)==2, 'bg-light': statusCodeHelper.getVirtualStatusCode(item)==3, 'bg-dark': statusCodeHelper.getVirtualStatusCode(item)==4}"">
                                                    <td ng-if=""tableControl.table.all.filters.includeDeleted"" class=""table-col-deleted"">
                                                        <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Resource is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                        <span class=""badge badge-success"" ng-show=""!item.IsDeleted"" title=");
            WriteLiteral(@"""This Resource is available""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-status-code"">
                                                        <div ng-bind-html=""statusCodeHelper.getStatusIcon(item)""></div>
                                                    </td>
                                                    <td class=""table-col-status-code"" ng-if=""numberOfAutoHealings > 0"">
                                                        <div ng-bind-html=""statusCodeHelper.getAutoHealingIcon(item)""></div>
                                                    </td>
                                                    <td class=""table-col-checkbox"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-inp");
            WriteLiteral("ut\"");
            // The literal part keeps {{$index}} for AngularJS to fill in per row, and ModalId is
            // appended by the server. Example: row index 3 in modal "res1" gives
            // ResourcesTableChecked_3_res1, which keeps ids unique across rows and modals.
            BeginWriteAttribute("id", " id=\"", 12475, "\"", 12529, 2);
            WriteAttributeValue("", 12480, "ResourcesTableChecked_{{$index}}_", 12480, 33, true);
#nullable restore
#line (90, 61)-(90, 71) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 12513, Model.ModalId, 12513, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 12530, "\"", 12586, 2);
            WriteAttributeValue("", 12537, "ResourcesTableChecked_{{$index}}_", 12537, 33, true);
#nullable restore
#line (90, 96)-(90, 106) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 12570, Model.ModalId, 12570, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Each row box binds item.checked and calls checkboxChange with false; the selected
            // tab calls it with true, so the handler can tell which table the change came from.
            WriteLiteral("\r\n                                                                   ng-model=\"item.checked\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, false)\" />\r\n                                                            <label class=\"custom-control-label\"");
            // Built from the same prefix and ModalId as the input id above, so the label stays
            // tied to its own row's checkbox.
            BeginWriteAttribute("for", " for=\"", 12848, "\"", 12903, 2);
            WriteAttributeValue("", 12854, "ResourcesTableChecked_{{$index}}_", 12854, 33, true);
#nullable restore
#line (92, 108)-(92, 118) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 12887, Model.ModalId, 12887, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></label>\r\n                                                        </div>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-break-all\">\r\n");
#nullable restore
#line (95, 62)-(96, 70) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                          // The branch is decided once on the server for the
                                                          // whole table. When IsAdministrator returns true
                                                          // every row name becomes a link, and otherwise a
                                                          // plain span; both show {{item.Name}}.
                                                          if (Html.IsAdministrator())
                                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <a");
            BeginWriteAttribute("href", " href=\"", 13274, "\"", 13333, 2);
#nullable restore
#line (97, 77)-(97, 128) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Url.Action supplies the path (HTML-encoded), and the literal /{{item.ResourceId}} is appended
// for AngularJS to fill in. If Url.Action returns /Admin/Resource, a row with ResourceId 42 links
// to /Admin/Resource/42.
WriteAttributeValue("", 13281, Url.Action("Resource", "Admin"), 13281, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 13313, "/{{item.ResourceId}}", 13313, 20, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{item.Name}}</a>\r\n");
#nullable restore
#line (98, 62)-(99, 68) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                        }
                                                        else
                                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <span>{{item.Name}}</span>\r\n");
#nullable restore
#line (100, 62)-(101, 196) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                        }
                                                        

#line default
#line hidden
#nullable disable
            // The created and changed badges get the show class only while the table is sorted by
            // Created or Changed. Their tooltips and text come from nCommon formatting functions
            // on the scope.
            WriteLiteral(@"                                                        <div class=""flex flex-row extra-buttons-container""
                                                             ng-class=""{'extra-buttons-container-show':tableControl.table.all.ngTable.isSortBy('Created') || tableControl.table.all.ngTable.isSortBy('Changed')}"">
                                                            <span class=""badge badge-secondary"" title=""Created: {{nCommon.fromOffsetToLocalFormatted(item.Created)}}""><i class=""far fa-calendar-plus""></i> {{nCommon.formatDurationHumanized(item.Created)}}</span>
                                                            <span class=""badge badge-secondary"" title=""Changed: {{nCommon.fromOffsetToLocalFormatted(item.Changed)}}""><i class=""far fa-calendar-pen""></i> {{nCommon.formatDurationHumanized(item.Changed)}}</span>
                                                        </div>
                                                    </td>
                                                    <td>");
            WriteLiteral(@"
                                                        <div valrito-read-more valrito-text=""{{item.Description}}""></div>
                                                    </td>
                                                    <td>
                                                        <div>
                                                            <i class=""far fa-monitor-waveform""></i>
                                                            <a title=""{{item.MonitorAgent.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 15129, "\"", 15298, 2);
#nullable restore
#line (126, 72)-(126, 151) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// The explicit null id keeps any id from the current request's route values out of the generated
// path, before the AngularJS-filled monitor agent id is appended after the slash.
WriteAttributeValue("", 15200, Url.Action("MonitorAgent", "Admin", new { id = (int?)null }), 15200, 61, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15261, "/{{item.MonitorAgent.MonitorAgentId}}", 15261, 37, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.MonitorAgent.Name}}</a>
                                                        </div>
                                                        <div>
                                                            <i class=""far fa-folder""></i>
                                                            <a title=""{{item.Category.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 15748, "\"", 15905, 2);
#nullable restore
#line (129, 72)-(129, 145) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Same pattern as the monitor agent link: a path with a null id, then
// /{{item.Category.CategoryId}} filled in per row.
WriteAttributeValue("", 15819, Url.Action("Category", "Admin", new { id = (int?)null }), 15819, 57, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15876, "/{{item.Category.CategoryId}}", 15876, 29, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.Category.Name}}</a>
                                                        </div>
                                                        <div>
                                                            <i class=""far fa-box-open""></i>
                                                            <a title=""{{item.Application.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 16356, "\"", 16522, 2);
#nullable restore
#line (132, 72)-(132, 150) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Same pattern again for the application link, with the id taken from
// item.Application.ApplicationId.
WriteAttributeValue("", 16427, Url.Action("Application", "Admin", new { id = (int?)null }), 16427, 60, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16487, "/{{item.Application.ApplicationId}}", 16487, 35, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.Application.Name}}</a>
                                                        </div>
                                                    </td>

                                                    <td class=""d-none d-lg-table-cell"">
                                                        <div valrito-read-more valrito-text=""{{item.LogText}}""></div>
                                                    </td>

                                                    ");
#nullable restore
#line (140, 53)-(140, 244) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Row part of the custom metadata columns, bound to each repeated item; it matches
               // the header part written earlier in this table.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart() { NgModel="item", NgManager = "CustomMetaDataFilter" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line (147, 41)-(147, 253) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                   // The pagination count gets the label argument "Resource" plus
                                   // the scope paths of the all-table pagination and ngTable.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Resource") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (149, 33)-(153, 33) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                // Sits outside the ng-show wrapper, so the no-results partial can
                                // appear exactly when the table is hidden; it uses the same
                                // showCount path as that wrapper.
                                Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart(){ NgModel = "tableData", DisplayName="Resources", Id="", NumberOfItems="tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                
                            </div>

                            <div");
            // The selected pane has no active class, so it stays hidden until its tab link is
            // clicked.
            BeginWriteAttribute("id", " id=\"", 18719, "\"", 18763, 2);
            WriteAttributeValue("", 18724, "resources-selected-tab-", 18724, 23, true);
#nullable restore
#line (156, 60)-(156, 70) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 18747, Model.ModalId, 18747, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\">\r\n                                <div class=\"n-filter-container bg-dark\">\r\n                                    ");
#nullable restore
#line (158, 37)-(158, 198) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                               // The second filter set points at the selected-table filters, hides
                               // the custom metadata filter and passes the "_Selected" suffix,
                               // which the all-tab call leaves at its default.
                               Write(await Html.PartialAsync("Parts/Filters/ResourcesTableFilters", new ResourcesTableFilterPart() { NgModel = "tableControl.table.selected.filters", ShowCustomMetaDataFilter = false, SelectDirectorSuffix = "_Selected" }));

#line default
#line hidden
#nullable disable
            // The selected table is revealed by table.selected.count rather than showCount, the
            // same value shown in the selected tab's label.
            WriteLiteral(@"
                                </div>
                                <div class=""ng-hide"" ng-show=""tableControl.table.selected.count > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.selected.ngTable"" class=""table table-sm table-hover border-bottom table-monitor-status"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <thead>
                                                <tr>
                                                    ");
#nullable restore
#line (165, 53)-(165, 178) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // The selected table repeats the all-table columns but points every header at
               // tableControl.table.selected.ngTable and has no custom metadata column.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (166, 53)-(166, 164) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "StatusCode", Text = "", Title = "", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (167, 53)-(167, 245) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "AutohealingState", Text = "", Title = "Auto-healing", NgIf = "numberOfAutoHealings>0", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (168, 53)-(168, 340) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               // Master checkbox for the selected tab, titled "Remove all Resources". It binds
               // table.selected.masterCheckbox and calls checkboxSelectedMasterChange, and its id
               // prefix keeps it apart from the all-tab master boxes.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Text = "<div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove all Resources\"><input class=\"custom-control-input\" id=\"ResourcesTableSelectedMasterCheckedSelected" + Model.ModalId + "\" name=\"ResourcesTableSelectedMasterCheckedSelected" + Model.ModalId + "\"ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxSelectedMasterChange()\" /><label class=\"custom-control-label\" for=\"ResourcesTableSelectedMasterCheckedSelected" + Model.ModalId + "\"></label></div>", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (169, 53)-(169, 195) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { IsNameWithChangedCreated = true, NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line (170, 53)-(170, 230) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "Description", Text = "Description", Title = "Description", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                    
                                                    <th title=""Monitoring Agent / Category / Application"">
                                                        Monitoring Agent / Category / Application
                                                        <div class=""d-flex flex flex-row flex-nowrap n-flex-gap-2"">
                                                            <n-sort n-sort-by=""MonitorAgentId"" class=""text-nowrap small badge badge-secondary"" ng-model=""tableControl.table.selected.ngTable"" title=""Monitoring Agent""><i class=""far fa-monitor-waveform""></i> Monitoring Agent</n-sort>
                                                            <n-sort n-sort-by=""CategoryId"" class=""text-nowrap small badge badge-secondary"" ng-model=""tableControl.table.selected.ngTable"" title=""Category""><i class=""far fa-folder""></i> Category</n-sort>
                                                            <n-sort n-sort-by=""ApplicationId"" class=""text-nowr");
            WriteLiteral("ap small badge badge-secondary\" ng-model=\"tableControl.table.selected.ngTable\" title=\"Application\"><i class=\"far fa-box-open\"></i> Application</n-sort>\r\n                                                        </div>\r\n                                                    </th>\r\n                                                    \r\n                                                    ");
#nullable restore
#line (177, 53)-(177, 181) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "LogText", Text = "Log Text", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            // Rows of the selected table use the same status colouring as the all-table but have
            // no separate deleted column; the deleted state is shown as a badge beside the name
            // instead.
            WriteLiteral(@"
                                                </tr>
                                            </thead>

                                            <tbody>
                                                <tr ng-repeat=""item in $data"" ng-class=""{'bg-success': statusCodeHelper.getVirtualStatusCode(item)==0, 'bg-warning': statusCodeHelper.getVirtualStatusCode(item)==1, 'bg-danger': statusCodeHelper.getVirtualStatusCode(item)==2, 'bg-light': statusCodeHelper.getVirtualStatusCode(item)==3, 'bg-dark': statusCodeHelper.getVirtualStatusCode(item)==4}"">
                                                    <td class=""table-col-status-code"">
                                                        <div ng-bind-html=""statusCodeHelper.getStatusIcon(item)""></div>
                                                    </td>
                                                    <td class=""table-col-status-code"" ng-if=""numberOfAutoHealings > 0"">
                                                        <div ng-bind-html");
            WriteLiteral("=\"statusCodeHelper.getAutoHealingIcon(item)\"></div>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-checkbox\">\r\n                                                        <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Resource\">\r\n                                                            <input class=\"custom-control-input\"");
            // The prefix ResourcesTableCheckedSelected_ keeps these row ids apart from the all-tab
            // row ids, even when $index and ModalId are the same.
            BeginWriteAttribute("id", " id=\"", 27746, "\"", 27808, 2);
            WriteAttributeValue("", 27751, "ResourcesTableCheckedSelected_{{$index}}_", 27751, 41, true);
#nullable restore
#line (189, 61)-(189, 71) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 27792, Model.ModalId, 27792, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 27809, "\"", 27873, 2);
            WriteAttributeValue("", 27816, "ResourcesTableCheckedSelected_{{$index}}_", 27816, 41, true);
#nullable restore
#line (189, 104)-(189, 114) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 27857, Model.ModalId, 27857, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The change handler gets true as its second argument, marking the change as coming
            // from the selected table.
            WriteLiteral("\r\n                                                                   ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, true)\" />\r\n                                                            <label class=\"custom-control-label\"");
            // The label's for attribute repeats the input's id pattern so each label toggles its
            // own row's box.
            BeginWriteAttribute("for", " for=\"", 28164, "\"", 28227, 2);
            WriteAttributeValue("", 28170, "ResourcesTableCheckedSelected_{{$index}}_", 28170, 41, true);
#nullable restore
#line (191, 116)-(191, 126) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 28211, Model.ModalId, 28211, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The deleted badge uses ng-show on item.IsDeleted, so it stays in the markup and is
            // only hidden for items that are not deleted.
            WriteLiteral(@"></label>
                                                        </div>
                                                    </td>
                                                    
                                                    <td class=""table-col-break-all"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Resource is deleted"">
                                                            <i class=""far fa-triangle-exclamation""></i> Deleted
                                                        </span>
");
#nullable restore
#line (197, 62)-(198, 70) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                          // Same server-side administrator branch as in the
                                                          // all-table, so both tabs show names the same way
                                                          // for a given user.
                                                          if (Html.IsAdministrator())
                                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <a");
            BeginWriteAttribute("href", " href=\"", 28980, "\"", 29039, 2);
#nullable restore
#line (199, 77)-(199, 128) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Url.Action without an id, then the literal /{{item.ResourceId}} appended for AngularJS to fill
// per row, as in the all-table.
WriteAttributeValue("", 28987, Url.Action("Resource", "Admin"), 28987, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 29019, "/{{item.ResourceId}}", 29019, 20, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"table-monitor-status-link\">{{item.Name}}</a>\r\n");
#nullable restore
#line (200, 62)-(201, 68) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                        }
                                                        else
                                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <span>{{item.Name}}</span>\r\n");
#nullable restore
#line (202, 62)-(203, 192) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                                        }
                                                        

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                                        <div class=""flex flex-row extra-buttons-container""
                                                             ng-class=""{'extra-buttons-container-show':tableControl.table.selected.ngTable.isSortBy('Created') || tableControl.table.selected.ngTable.isSortBy('Changed')}"">
                                                            <span class=""badge badge-secondary"" title=""Created: {{nCommon.fromOffsetToLocalFormatted(item.Created)}}""><i class=""far fa-calendar-plus""></i> {{nCommon.formatDurationHumanized(item.Created)}}</span>
                                                            <span class=""badge badge-secondary"" title=""Changed: {{nCommon.fromOffsetToLocalFormatted(item.Changed)}}""><i class=""far fa-calendar-pen""></i> {{nCommon.formatDurationHumanized(item.Changed)}}</span>
                                                        </div>
                                                    </td>

                                            ");
            WriteLiteral(@"        <td>
                                                        <div valrito-read-more valrito-text=""{{item.Description}}""></div>
                                                    </td>

                                                    <td>
                                                        <div>
                                                            <i class=""far fa-monitor-waveform""></i>
                                                            <a title=""{{item.MonitorAgent.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 30849, "\"", 31018, 2);
#nullable restore
#line (225, 72)-(225, 151) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
// Null id again, so the path ends before the AngularJS-filled MonitorAgentId is appended.
WriteAttributeValue("", 30920, Url.Action("MonitorAgent", "Admin", new { id = (int?)null }), 30920, 61, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 30981, "/{{item.MonitorAgent.MonitorAgentId}}", 30981, 37, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.MonitorAgent.Name}}</a>
                                                        </div>
                                                        <div>
                                                            <i class=""far fa-folder""></i>
                                                            <a title=""{{item.Category.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 31468, "\"", 31625, 2);
#nullable restore
#line (228, 72)-(228, 145) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 31539, Url.Action("Category", "Admin", new { id = (int?)null }), 31539, 57, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 31596, "/{{item.Category.CategoryId}}", 31596, 29, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.Category.Name}}</a>
                                                        </div>
                                                        <div>
                                                            <i class=""far fa-box-open""></i>
                                                            <a title=""{{item.Application.Description}}""");
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 32076, "\"", 32242, 2);
#nullable restore
#line (231, 72)-(231, 150) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
WriteAttributeValue("", 32147, Url.Action("Application", "Admin", new { id = (int?)null }), 32147, 60, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 32207, "/{{item.Application.ApplicationId}}", 32207, 35, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                                               class=""table-monitor-status-link"">{{item.Application.Name}}</a>
                                                        </div>
                                                    </td>

                                                    <td class=""d-none d-lg-table-cell"">
                                                        <div valrito-read-more valrito-text=""{{item.LogText}}""></div>
                                                    </td>
                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                    <div class=""pl-2"">
                                        ");
#nullable restore
#line (242, 41)-(242, 258) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                                   // The pagination count for the selected table, with the same
                                   // "Resource" label argument but pointing at the selected
                                   // pagination and ngTable paths.
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Resource") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                              ");
#nullable restore
#line (244, 31)-(248, 31) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
                              // Reuses TableNoResultsPart as the model for the TableNoSelection
                              // partial, with a fixed Id and the selected count as the item count
                              // that decides whether it shows.
                              Write(await Html.PartialAsync("Parts/TableNoSelection", new TableNoResultsPart(){ NgModel = "tableData", DisplayName="Resources", Id="resources_noselection", NumberOfItems="tableControl.table.selected.count" }));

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
#line (253, 13)-(253, 95) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"
            // Called without a model argument, so the footer partial receives the current view's
            // StandardEditModal through ViewData.
            Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the modal-content, modal-dialog and modal root elements opened at the top; an
            // edit must keep this nesting balanced.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line (257, 1)-(257, 2) 5 "C:\Instant\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Modals\ResourceModal.cshtml"




#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection by the page activator
        /// before ExecuteAsync runs; the default! initialisers only keep the compiler's nullable
        /// checks quiet until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Used in ExecuteAsync to build the admin link paths.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to StandardEditModal; it supplies PartialAsync for every partial in this view and
        /// IsAdministrator for the name-link branch.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
