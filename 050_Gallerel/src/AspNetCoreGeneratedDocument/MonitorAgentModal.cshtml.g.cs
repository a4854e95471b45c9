#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Routing;
    using WebOptimizer.Taghelpers;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.WebClientCore.Models.Modals;
#line default
#line hidden
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/MonitorAgentModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_MonitorAgentModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/monitorAgentHeaderCheckbox.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("modal/monitorAgentHeaderCheckboxSelected.html"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral(@"<!-- MODAL MONITORING AGENTS -->
<div class=""modal""");
            BeginWriteAttribute("id", " id=\"", 115, "\"", 134, 1);
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
WriteAttributeValue("", 120, Model.ModalId, 120, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"monitorAgentModalController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 179, "\"", 262, 6);
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
WriteAttributeValue("", 189, Model.JSManager, 189, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 207, ".setModal(init('", 207, 16, true);
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
WriteAttributeValue("", 223, Model.ModalId, 223, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 239, "',", 239, 2, true);
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
WriteAttributeValue("", 241, Model.JSManager, 241, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 259, "));", 259, 3, true);
            EndWriteAttribute();
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isM" +
"aximized }\" tabindex=\"-1\" monitorAgent=\"dialog\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 395, "\"", 427, 1);
#nullable restore
#line 1 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
WriteAttributeValue("", 413, Model.ModalId, 413, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" >\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 4 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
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
                                <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab"" href=""#monitorAgents-all-tab""><i class=""far fa-fw fa-clipboard-list""></i> All ({{tableControl.table.all.count}})</a>
                                <a class=""nav-item nav-link bg-dark-active"" data-toggle=""tab"" href=""#monitorAgents-selected-tab""><i class=""far fa-fw fa-clipboard-check""></i> Selected ({{tableControl.table.selected.count}})</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body p-0"">
                        <div class=""tab-content"">
                            <div id=""monitorAgents-all-tab"" class=""tab-pane active"">
                                <div class=""p-3 bg-dark"">
    ");
            WriteLiteral(@"                                <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line 22 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line 25 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "tableControl.table.all.filters", DisplayName = "Monitoring Agents" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                    </div>
                                </div>
                                ");
#nullable restore
#line 29 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                           Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d2b04c7205c01a61e5dfada333db7fc1be442b0a5ced53d63e413f2f625f08c610603", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""MonitorAgentsTableMasterChecked"" name=""MonitorAgentsTableMasterChecked"" ng-model=""tableControl.table.all.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxAllMasterChange()"" />
                                        <label class=""custom-control-label"" for=""MonitorAgentsTableMasterChecked""></label>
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
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.all.showCount > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.all.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td data-title=""''"" ng-if=""tableControl.table.all.filters.includeDeleted"" sortable=""'IsDeleted'"" class=""table-col-deleted"">
                                                        <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Monitoring Agent is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                        <span class=""badge badge-success"" ng-show=""!item.IsDeleted"" title=""This Monitoring");
            WriteLiteral(@" Agent is operational""><i class=""far fa-fw fa-check""></i> Available</span>
                                                    </td>
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/monitorAgentHeaderCheckbox.html'"">
                                                        <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                            <input class=""custom-control-input"" id=""MonitorAgentsTableChecked_{{$index}}"" name=""MonitorAgentsTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" />
                                                            <label class=""custom-control-label"" for=""MonitorAgentsTableChecked_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                    ");
            WriteLiteral(@"                <td data-title=""'Name'"" sortable=""'Name'"">
                                                        {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Agent Type'"" sortable=""'AgentType'"">
                                                        {{item.AgentType}}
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
#line 53 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Monitoring Agent") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 56 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                           Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Monitoring Agents", Id = "monitoringagents", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                            </div>

                            <div id=""monitorAgents-selected-tab"" class=""tab-pane"">
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line 62 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "tableControl.table.selected.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d2b04c7205c01a61e5dfada333db7fc1be442b0a5ced53d63e413f2f625f08c618133", async() => {
                WriteLiteral(@"
                                    <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Monitoring Agents"">
                                        <input class=""custom-control-input"" id=""MonitorAgentsTableMasterCheckedSelected"" name=""MonitorAgentsTableMasterCheckedSelected"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxSelectedMasterChange()"" />
                                        <label class=""custom-control-label"" for=""MonitorAgentsTableMasterCheckedSelected""></label>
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
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                                <div class=""ng-hide"" ng-show=""tableControl.table.selected.count > 0"">
                                    <div class=""table-responsive"">
                                        <table ng-table=""tableControl.table.selected.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                            <tbody>
                                                <tr ng-repeat=""item in $data"">
                                                    <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" header=""'modal/monitorAgentHeaderCheckboxSelected.html'"">
                                                        <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove this Monitoring Agent"">
                                                            <input class=""custom-control-input"" id=""MonitorAgentsTableCheckedSelected_{{$index}}"" name=""MonitorAgentsTableChe");
            WriteLiteral(@"ckedSelected_{{$index}}"" ng-model=""tableControl.table.selected.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, true)"" />
                                                            <label class=""custom-control-label"" for=""MonitorAgentsTableCheckedSelected_{{$index}}""></label>
                                                        </div>
                                                    </td>
                                                    <td data-title=""'Name'"" sortable=""'Name'"">
                                                        <span class=""badge badge-warning"" ng-show=""item.IsDeleted"" title=""This Monitoring Agent is deleted""><i class=""far fa-triangle-exclamation""></i> Deleted</span> {{item.Name}}
                                                    </td>
                                                    <td data-title=""'Agent Type'"" sortable=""'AgentType'"">
                                                        {{item.AgentType}}
                         ");
            WriteLiteral(@"                           </td>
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
#line 88 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                                   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Monitoring Agent") { NgModel = "tableControl.table.selected.pagination", NgTable = "tableControl.table.selected.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line 91 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
                           Write(await Html.PartialAsync("Parts/TableNoSelection", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Monitoring Agents", Id = "monitoringagents_noselection", NumberOfItems = "tableControl.table.selected.count" }));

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
#line 96 "C:\Code\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\MonitorAgentModal.cshtml"
       Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; }
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
