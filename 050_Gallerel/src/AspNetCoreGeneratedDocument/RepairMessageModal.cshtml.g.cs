#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;

#nullable restore
#line (1,8)-(1,12) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/RepairMessageModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_RepairMessageModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = default!;
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null!;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning restore 0169
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (6,2)-(11,2) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"

	string FormId = Model.ModalId + "ResendForm";
	string FileFilenameId = Model.ModalId + "FileFilename";
	string FileDestinationId = Model.ModalId + "FileDestination";
	string FileEncodingId = Model.ModalId + "FileEncoding";
	string FormFileFilenameId = FormId + "." + FileFilenameId;
	string FormFileDestinationId = FormId + "." + FileDestinationId;
	string FormFileEncodingId = FormId + "." + FileEncodingId;
	string MsmqDestinationId = Model.ModalId + "MsmqDestination";
	string MsmqEncodingId = Model.ModalId + "MsmqEncoding";
	string FormMsmqDestinationId = FormId + "." + MsmqDestinationId;
	string FormMsmqEncodingId = FormId + "." + MsmqEncodingId;
	string ActiveMqDestinationId = Model.ModalId + "ActiveMqDestination";
	string ActiveMqConnectionStringId = Model.ModalId + "ActiveMqConnectionString";
	string ActiveMqEncodingId = Model.ModalId + "ActiveMqEncoding";
	string ActiveMqCorrelationId = Model.ModalId + "ActiveMqCorrelationId";
	string FormActiveMqConnectionStringId = FormId + "." + ActiveMqConnectionStringId;
	string FormActiveMqDestinationId = FormId + "." + ActiveMqDestinationId;
	string FormActiveMqEncodingId = FormId + "." + ActiveMqEncodingId;
	string FormActiveMqCorrelationId = FormId + "." + ActiveMqCorrelationId;
	string WebhookUriId = Model.ModalId + "ActiveMqConnectionString";
	string FormWebhookUriId = FormId + "." + WebhookUriId;

#line default
#line hidden
#nullable disable
            WriteLiteral("<!-- MODAL REPAIR MESSSAGE -->\r\n");
#nullable restore
#line (34,2)-(703,2) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
if (Model != null)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"modal admin viewRepairMessageModal\"");
            BeginWriteAttribute("id", " id=\"", 1646, "\"", 1665, 1);
#nullable restore
#line (36,49)-(36,61) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 1651, Model.ModalId, 1651, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"repairMessageModalController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 1711, "\"", 1794, 6);
#nullable restore
#line (36,103)-(36,115) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 1721, Model.JSManager, 1721, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1739, ".setModal(init('", 1739, 16, true);
#nullable restore
#line (36,129)-(36,141) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 1755, Model.ModalId, 1755, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1771, "',", 1771, 2, true);
#nullable restore
#line (36,151)-(36,163) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 1773, Model.JSManager, 1773, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1791, "));", 1791, 3, true);
            EndWriteAttribute();
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1919, "\"", 1951, 1);
#nullable restore
#line (36,326)-(36,338) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 1937, Model.ModalId, 1937, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" >\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
#nullable restore
#line (39,17)-(39,79) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <div class=\"modal-body\">\r\n                    <div class=\"mr-auto\">\r\n                        <b>Step 1 - Edit message</b>\r\n                    </div>\r\n\t\t\t\t\t<div style=\"border: 1px solid #ddd;\">\r\n\t\t\t\t\t\t");
#nullable restore
#line (48,7)-(48,208) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Parts/ViewRawMessageEditor", new Gallerel.WebClientCore.Models.Parts.ViewRawMessageEditorPart() { JSManager = "ViewRawMessageEditorManager", ModalId = Model.ModalId, ResolveEncoding = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t</div>\r\n                    <div ng-show=\"messageLoaded\">\r\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "e8bcbdc8a44d8c0f75af867253bc7ff7f335e7d7c967a8755d16888fd8a485b49391", async() => {
                WriteLiteral("\r\n\r\n                            <hr />\r\n                            <div>\r\n                                <p>\r\n                                    <b>Step 2 - Select transport type</b>\r\n                                </p>\r\n                                <div class=\"row\">\r\n                                    <div class=\"col-lg col-md-6 col-sm-12 ng-hide\" ng-show=\"showDestinationType(0)\">\r\n                                        <div class=\"custom-control custom-radio\">\r\n                                            <input type=\"radio\" class=\"custom-control-input\" id=\"repair1Radios1\" name=\"repair1Radios\" ng-model=\"messageDestinationType\" ng-value=\"messageDestinationTypes[0]\">\r\n                                            <label class=\"custom-control-label\" for=\"repair1Radios1\">File</label>\r\n                                        </div>\r\n                                        <div class=\"small text-black-50\">Resubmit the message body as a file to the specified folder</div>\r\n                                    ");
                WriteLiteral("</div>\r\n                                    <div class=\"col-lg col-md-6 col-sm-12 ng-hide\" ng-show=\"showDestinationType(1)\">\r\n                                        <div class=\"custom-control custom-radio\">\r\n                                            <input type=\"radio\" class=\"custom-control-input\" id=\"repair1Radios2\" name=\"repair1Radios\" ng-model=\"messageDestinationType\" ng-value=\"messageDestinationTypes[1]\">\r\n                                            <label class=\"custom-control-label\" for=\"repair1Radios2\">MSMQ</label>\r\n                                        </div>\r\n                                        <div class=\"small text-black-50\">Resubmit the message to a Microsoft Message Queue (MSMQ)</div>\r\n                                    </div>\r\n                                    <div class=\"col-lg col-md-6 col-sm-12 ng-hide\" ng-show=\"showDestinationType(2)\">\r\n                                        <div class=\"custom-control custom-radio\">\r\n                                            <input type=\"radio");
                WriteLiteral("\" class=\"custom-control-input\" id=\"repair1Radios3\" name=\"repair1Radios\" ng-model=\"messageDestinationType\" ng-value=\"messageDestinationTypes[2]\">\r\n                                            <label class=\"custom-control-label\" for=\"repair1Radios3\">ActiveMQ</label>\r\n                                        </div>\r\n                                        <div class=\"small text-black-50\">Resubmit the message to an ActiveMQ Queue</div>\r\n                                    </div>\r\n                                    <div class=\"col-lg col-md-6 col-sm-12 ng-hide\" ng-show=\"showDestinationType(3)\">\r\n                                        <div class=\"custom-control custom-radio\">\r\n                                            <input type=\"radio\" class=\"custom-control-input\" id=\"repair1Radios4\" name=\"repair1Radios\" ng-model=\"messageDestinationType\" ng-value=\"messageDestinationTypes[3]\">\r\n                                            <label class=\"custom-control-label\" for=\"repair1Radios4\">Webhook</label>\r\n                  ");
                WriteLiteral(@"                      </div>
                                        <div class=""small text-black-50"">Resubmit the message to a Webhook</div>
                                    </div>
                                </div>
                            </div>
                            <hr />
                            <div>
                                <p>
                                    <b>Step 3 - Transport type: {{messageDestinationType.data.name}}</b>
                                </p>
                                <div>
                                    <div ng-if=""messageDestinationType != null && messageDestinationType.id == 2"">
                                        <div class=""form-group"">
                                            <label");
                BeginWriteAttribute("for", " for=\"", 6571, "\"", 6599, 1);
#nullable restore
#line (96,53)-(96,76) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 6577, ActiveMqCorrelationId, 6577, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Correlation Id</label>\r\n                                            <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 6687, "\"", 6714, 1);
#nullable restore
#line (97,68)-(97,95) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 6692, ActiveMqCorrelationId, 6692, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 6715, "\"", 6744, 1);
#nullable restore
#line (97,104)-(97,133) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 6722, ActiveMqCorrelationId, 6722, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"activeMq.correlationId\" class=\"form-control\" />\r\n                                            <div class=\"small text-black-50\">Correlation Id of the Message set when sent to ActiveMQ</div>\r\n                                        </div>\r\n                                        <!-- activemq context -->\r\n                                        <b>Context</b>\r\n                                        <div class=\"table-responsive\">\r\n                                            <table class=\"table table-sm border\">\r\n                                                <thead>\r\n                                                    <tr>\r\n                                                        <th class=\"table-col-checkbox\">\r\n                                                            <div class=\"custom-control custom-checkbox\">\r\n                                                                <input type=\"checkbox\" class=\"custom-control-input\" id=\"activemq_contextSelectAllMasterChecked\" \r\n                          ");
                WriteLiteral(@"                                           ng-model=""context.activeMq.contextSelectAllMaster"" ng-change=""contextSelectAllMasterClick(context.activeMq);"">
                                                                <label class=""custom-control-label"" for=""activemq_contextSelectAllMasterChecked""></label>
                                                            </div>
                                                        </th>
                                                        <th style=""width: 40%;"">Key</th>
                                                        <th>Value</th>
                                                        <th style=""width:28px;""></th>
                                                    </tr>
                                                </thead>
                                                <tbody>
                                                    <tr ng-repeat=""contextRow in context.activeMq.contextValues"">
                                           ");
                WriteLiteral(@"             <td class=""table-col-checkbox"">
                                                            <div class=""custom-control custom-checkbox"">
                                                                <input type=""checkbox"" class=""custom-control-input"" id=""activemq_contextChecked_{{$index}}"" ng-model=""context.activeMq.selectCheckboxes[$index]"">
                                                                <label class=""custom-control-label"" for=""activemq_contextChecked_{{$index}}""></label>
                                                            </div>
                                                        </td>
                                                        <td>
                                                            <input type=""text"" ng-model=""contextRow.Key"" class=""form-control form-control-sm"" required ng-focus />
                                                        </td>
                                                        <td>
                            ");
                WriteLiteral(@"                                <input type=""text"" ng-model=""contextRow.Value"" class=""form-control form-control-sm"" />
                                                        </td>
                                                        <td style=""width:28px;vertical-align:middle;"" class=""text-danger"">
                                                            <a ng-click=""contextRemove(context.activeMq, $index)"" class=""item-link""><i class=""far fw-fw fa-minus-circle""></i></a>
                                                        </td>
                                                    </tr>
                                                </tbody>
                                            </table>
                                        </div>

                                        <div class=""clearfix""></div>
                                        <div class=""small text-black-50"">Properties to attach with this message when sent to ActiveMQ</div>
                                        <di");
                WriteLiteral("v class=\"text-right\">\r\n                                            <div class=\"btn-group\">\r\n                                                <button ng-click=\"contextLoad(context.activeMq)\" class=\"btn btn-primary\"><i class=\"fa fa-fw fa-download\"></i> Load event Context</button>\r\n                                                <button ng-click=\"contextAdd(context.activeMq)\" class=\"btn btn-success\"><i class=\"fa fa-fw fa-plus\"></i> Add Context</button>\r\n                                                <button ng-click=\"contextRemoveAll(context.activeMq)\" class=\"btn btn-danger\"><i class=\"fa fa-fw fa-times\"></i> Clear All</button>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n\r\n                                    <div ng-if=\"messageDestinationType != null && messageDestinationType.id == 3\">\r\n                                        <!-- webhook context -->\r\n                                        <b>Context</b>\r\n       ");
                WriteLiteral(@"                                 <div class=""table-responsive"">
                                            <table class=""table table-sm border"">
                                                <thead>
                                                    <tr>
                                                        <th class=""table-col-checkbox"">
                                                            <div class=""custom-control custom-checkbox"">
                                                                <input type=""checkbox"" class=""custom-control-input"" id=""webhook_contextSelectAllMasterChecked"" 
                                                                        ng-model=""context.webhook.contextSelectAllMaster"" ng-change=""contextSelectAllMasterClick(context.webhook);"">
                                                                <label class=""custom-control-label"" for=""webhook_contextSelectAllMasterChecked""></label>
                                                            </div>
 ");
                WriteLiteral(@"                                                       </th>
                                                        <th style=""width: 40%;"">Key</th>
                                                        <th>Value</th>
                                                        <th style=""width:28px;""></th>
                                                    </tr>
                                                </thead>
                                                <tbody>
                                                    <tr ng-repeat=""contextRow in context.webhook.contextValues"">
                                                        <td class=""table-col-checkbox"">
                                                            <div class=""custom-control custom-checkbox"">
                                                                <input type=""checkbox"" class=""custom-control-input"" 
                                                                        id=""webhook_contextChecked_{{$index}}"" n");
                WriteLiteral(@"g-model=""context.webhook.selectCheckboxes[$index]"">
                                                                <label class=""custom-control-label"" for=""webhook_contextChecked_{{$index}}""></label>
                                                            </div>
                                                        </td>
                                                        <td>
                                                            <input type=""text"" ng-model=""contextRow.Key"" class=""form-control form-control-sm"" required ng-focus />
                                                        </td>
                                                        <td>
                                                            <input type=""text"" ng-model=""contextRow.Value"" class=""form-control form-control-sm"" />
                                                        </td>
                                                        <td style=""width:28px;vertical-align:middle;"" class=""text-danger"">
    ");
                WriteLiteral(@"                                                        <a ng-click=""contextRemove(context.webhook,$index)"" class=""item-link""><i class=""far fw-fw fa-minus-circle""></i></a>
                                                        </td>
                                                    </tr>
                                                </tbody>
                                            </table>
                                        </div>

                                        <div class=""clearfix""></div>
                                        <div class=""small text-black-50"">Properties to attach with this message when sent to the Webhook</div>
                                        <div class=""text-right"">
                                            <div class=""btn-group"">
                                                <button ng-click=""contextLoad(context.webhook)"" class=""btn btn-primary""><i class=""fa fa-fw fa-download""></i> Load event Context</button>
                                ");
                WriteLiteral(@"                <button ng-click=""contextAdd(context.webhook)"" class=""btn btn-success""><i class=""fa fa-fw fa-plus""></i> Add Context</button>
                                                <button ng-click=""contextRemoveAll(context.webhook)"" class=""btn btn-danger""><i class=""fa fa-fw fa-times""></i> Clear All</button>
                                            </div>
                                        </div>
                                    </div>

                                    <div ng-if=""messageDestinationType != null && messageDestinationType.id==0"">

                                        <div class=""custom-control custom-checkbox"">
                                            <input type=""checkbox"" class=""custom-control-input""");
                BeginWriteAttribute("id", " id=\"", 16724, "\"", 16755, 2);
#nullable restore
#line (231,75)-(231,93) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 16729, FileFilenameId, 16729, 17, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 16746, "Overwrite", 16746, 9, true);
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"file.overwrite\">\r\n                                            <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 16864, "\"", 16896, 2);
#nullable restore
#line (232,78)-(232,96) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 16870, FileFilenameId, 16870, 17, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 16887, "Overwrite", 16887, 9, true);
                EndWriteAttribute();
                WriteLiteral(">Overwrite existing file</label>\r\n                                        </div>\r\n                                        <div class=\"small text-black-50 mb-2\">When checked, Gallerel overwrites any existing file with the same name</div>\r\n\r\n                                        <div class=\"form-group\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 17200, "\"", 17355, 11);
                WriteAttributeValue("", 17211, "{\'has-error\':", 17211, 13, true);
                WriteAttributeValue(" ", 17224, "(", 17225, 2, true);
#nullable restore
#line (236,50)-(236,68) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17226, FormFileFilenameId, 17226, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 17257, ".$dirty", 17257, 7, true);
                WriteAttributeValue(" ", 17264, "&&", 17265, 3, true);
                WriteAttributeValue(" ", 17267, "", 17268, 1, true);
#nullable restore
#line (236,76)-(236,94) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17268, FormFileFilenameId, 17268, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 17299, ".$invalid", 17299, 9, true);
                WriteAttributeValue(" ", 17308, "&&", 17309, 3, true);
                WriteAttributeValue(" ", 17311, "!", 17312, 2, true);
#nullable restore
#line (236,103)-(236,121) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17313, FormFileFilenameId, 17313, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 17344, ".$focused)}", 17344, 11, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                            <label");
                BeginWriteAttribute("for", " for=\"", 17409, "\"", 17430, 1);
#nullable restore
#line (237,58)-(237,74) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17415, FileFilenameId, 17415, 15, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Filename *</label>\r\n                                            <div class=\"input-group\">\r\n                                                <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 17589, "\"", 17609, 1);
#nullable restore
#line (239,68)-(239,84) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17594, FileFilenameId, 17594, 15, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 17610, "\"", 17632, 1);
#nullable restore
#line (239,88)-(239,106) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 17617, FileFilenameId, 17617, 15, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"file.filename\" class=\"form-control\" required ng-focus />\r\n                                                <div class=\"input-group-append\" title=\"Undo changes\" ng-if=\"file.filename!=fileOriginal.filename\">\r\n                                                    <a class=\"btn input-group-btn btn-secondary item-link\" ng-click=\"file.filename=fileOriginal.filename\"><i class=\"far fa-fw fa-undo\"></i></a>\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 18224, "\"", 18368, 9);
#nullable restore
#line (243,75)-(243,93) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18234, FormFileFilenameId, 18234, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18265, ".$dirty", 18265, 7, true);
                WriteAttributeValue(" ", 18272, "&&", 18273, 3, true);
                WriteAttributeValue(" ", 18275, "", 18276, 1, true);
#nullable restore
#line (243,101)-(243,119) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18276, FormFileFilenameId, 18276, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18307, ".$error.required", 18307, 16, true);
                WriteAttributeValue(" ", 18323, "&&", 18324, 3, true);
                WriteAttributeValue(" ", 18326, "!", 18327, 2, true);
#nullable restore
#line (243,137)-(243,155) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18328, FormFileFilenameId, 18328, 31, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18359, ".$focused", 18359, 9, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                                Filename is required\r\n                                            </div>\r\n                                            <div class=\"small text-black-50\">Name of the file to create/overwrite. *Warning: If the file already exists in the file system, then the requested operation overwrites the existing file</div>\r\n                                        </div>\r\n\r\n                                        <div class=\"form-group\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 18844, "\"", 19008, 11);
                WriteAttributeValue("", 18855, "{\'has-error\':", 18855, 13, true);
                WriteAttributeValue(" ", 18868, "(", 18869, 2, true);
#nullable restore
#line (247,50)-(247,73) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18870, FormFileDestinationId, 18870, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18904, ".$dirty", 18904, 7, true);
                WriteAttributeValue(" ", 18911, "&&", 18912, 3, true);
                WriteAttributeValue(" ", 18914, "", 18915, 1, true);
#nullable restore
#line (247,81)-(247,104) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18915, FormFileDestinationId, 18915, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18949, ".$invalid", 18949, 9, true);
                WriteAttributeValue(" ", 18958, "&&", 18959, 3, true);
                WriteAttributeValue(" ", 18961, "!", 18962, 2, true);
#nullable restore
#line (247,108)-(247,131) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 18963, FormFileDestinationId, 18963, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 18997, ".$focused)}", 18997, 11, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                            <label");
                BeginWriteAttribute("for", " for=\"", 19062, "\"", 19086, 1);
#nullable restore
#line (248,58)-(248,78) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19068, FileDestinationId, 19068, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Target Path *</label>\r\n                                            <div class=\"input-group\">\r\n                                                <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 19248, "\"", 19271, 1);
#nullable restore
#line (250,68)-(250,88) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19253, FileDestinationId, 19253, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 19272, "\"", 19297, 1);
#nullable restore
#line (250,89)-(250,112) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19279, FileDestinationId, 19279, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"file.path\" class=\"form-control\" required ng-focus />\r\n                                                <div class=\"input-group-append\" title=\"Undo changes\" ng-if=\"file.path!=fileOriginal.path\">\r\n                                                    <a class=\"btn input-group-btn btn-secondary item-link\" ng-click=\"file.path=fileOriginal.path\"><i class=\"far fa-fw fa-undo\"></i></a>\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 19869, "\"", 20022, 9);
#nullable restore
#line (254,75)-(254,98) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19879, FormFileDestinationId, 19879, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 19913, ".$dirty", 19913, 7, true);
                WriteAttributeValue(" ", 19920, "&&", 19921, 3, true);
                WriteAttributeValue(" ", 19923, "", 19924, 1, true);
#nullable restore
#line (254,106)-(254,129) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19924, FormFileDestinationId, 19924, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 19958, ".$error.required", 19958, 16, true);
                WriteAttributeValue(" ", 19974, "&&", 19975, 3, true);
                WriteAttributeValue(" ", 19977, "!", 19978, 2, true);
#nullable restore
#line (254,142)-(254,165) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 19979, FormFileDestinationId, 19979, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 20013, ".$focused", 20013, 9, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                                Destination is required\r\n                                            </div>\r\n                                            <div class=\"small text-black-50\">The target path where to write the file. The default is: <a ng-click=\"file.path=fileOriginal.path\" title=\"Click to use\" class=\"informational-alt-title\">{{fileOriginal.path}}</a><span ng-if=\"fileOriginal.pathAlternative!=''\"> or alternative path is <a ng-click=\"file.path=fileOriginal.pathAlternative\" title=\"Click to use\" class=\"informational-alt-title\">{{fileOriginal.pathAlternative}}</a></span></div>\r\n                                        </div>\r\n                                        ");
#nullable restore
#line (262,41)-(262,240) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Parts/RepairSendEncoding", new Gallerel.WebClientCore.Models.Parts.RepairSendEncodingPart() { ElementId = FileEncodingId, HelpText = "The encoding the file is written in" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        <div class=\"clearfix\"></div>\r\n                                        <div class=\"small text-black-50\">\r\n                                            <i>Fields marked with * are mandatory</i>\r\n                                        </div>\r\n                                    </div>\r\n\r\n                                    <div ng-if=\"messageDestinationType != null && messageDestinationType.id==1\">\r\n                                        <div class=\"form-group\">\r\n                                            <div class=\"custom-control custom-checkbox\">\r\n                                                <input type=\"checkbox\" class=\"custom-control-input\"");
                BeginWriteAttribute("id", " id=\"", 21746, "\"", 21788, 2);
#nullable restore
#line (269,74)-(269,94) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 21751, MsmqDestinationId, 21751, 20, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 21771, "MsqmTransactional", 21771, 17, true);
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"msmq.transactional\">\r\n                                                <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 21905, "\"", 21948, 2);
#nullable restore
#line (270,77)-(270,97) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 21911, MsmqDestinationId, 21911, 20, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 21931, "MsqmTransactional", 21931, 17, true);
                EndWriteAttribute();
                WriteLiteral(">Queue is transactional</label>\r\n                                            </div>\r\n                                            <div class=\"small text-black-50\">When checked, the destination queue is transactional</div>\r\n                                        </div>\r\n                                        <div class=\"form-group\">\r\n                                            <label for=\"MsmqLabel\">Message label</label>\r\n                                            <input type=\"text\" id=\"MsmqLabel\" name=\"MsmqLabel\" ng-model=\"msmq.label\" class=\"form-control\" />\r\n                                            <div class=\"small text-black-50\">Set a label on the target message</div>\r\n                                        </div>\r\n\r\n                                        <div class=\"form-group\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 22748, "\"", 22912, 11);
                WriteAttributeValue("", 22759, "{\'has-error\':", 22759, 13, true);
                WriteAttributeValue(" ", 22772, "(", 22773, 2, true);
#nullable restore
#line (275,50)-(275,76) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 22774, FormMsmqDestinationId, 22774, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 22808, ".$dirty", 22808, 7, true);
                WriteAttributeValue(" ", 22815, "&&", 22816, 3, true);
                WriteAttributeValue(" ", 22818, "", 22819, 1, true);
#nullable restore
#line (275,84)-(275,110) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 22819, FormMsmqDestinationId, 22819, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 22853, ".$invalid", 22853, 9, true);
                WriteAttributeValue(" ", 22862, "&&", 22863, 3, true);
                WriteAttributeValue(" ", 22865, "!", 22866, 2, true);
#nullable restore
#line (275,113)-(275,139) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 22867, FormMsmqDestinationId, 22867, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 22901, ".$focused)}", 22901, 11, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                            <label");
                BeginWriteAttribute("for", " for=\"", 22966, "\"", 22990, 1);
#nullable restore
#line (276,58)-(276,80) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 22972, MsmqDestinationId, 22972, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Destination *</label>\r\n                                            <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 23077, "\"", 23100, 1);
#nullable restore
#line (277,68)-(277,90) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 23082, MsmqDestinationId, 23082, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 23101, "\"", 23126, 1);
#nullable restore
#line (277,94)-(277,116) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 23108, MsmqDestinationId, 23108, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"msmq.destination\" class=\"form-control\" required ng-focus />\r\n                                            <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 23272, "\"", 23425, 9);
#nullable restore
#line (278,75)-(278,101) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 23282, FormMsmqDestinationId, 23282, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 23316, ".$dirty", 23316, 7, true);
                WriteAttributeValue(" ", 23323, "&&", 23324, 3, true);
                WriteAttributeValue(" ", 23326, "", 23327, 1, true);
#nullable restore
#line (278,103)-(278,129) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 23327, FormMsmqDestinationId, 23327, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 23361, ".$error.required", 23361, 16, true);
                WriteAttributeValue(" ", 23377, "&&", 23378, 3, true);
                WriteAttributeValue(" ", 23380, "!", 23381, 2, true);
#nullable restore
#line (278,142)-(278,168) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 23382, FormMsmqDestinationId, 23382, 34, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 23416, ".$focused", 23416, 9, true);
                EndWriteAttribute();
                WriteLiteral(@">
                                                Destination queue is required.
                                            </div>
                                            <div class=""small text-black-50"">Destination queue for the message. Example: <span class=""informational-alt-title"" title=""Click to use"" ng-click=""msmq.destination='hostname\\private$\\test'"">hostname\private$\test</span></div>
                                        </div>

                                        ");
#nullable restore
#line (282,41)-(282,235) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Parts/RepairSendEncoding", new Gallerel.WebClientCore.Models.Parts.RepairSendEncodingPart() { ElementId = MsmqEncodingId, HelpText = "The encoding the message is sent in" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        <div class=\"clearfix\"></div>\r\n                                        <div class=\"small text-black-50\">\r\n                                            <i>Fields marked with * are mandatory</i>\r\n                                        </div>\r\n                                    </div>\r\n\r\n                                    <div ng-if=\"messageDestinationType != null && messageDestinationType.id==2\">\r\n                                        <div class=\"form-group\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 24756, "\"", 24932, 11);
                WriteAttributeValue("", 24767, "{\'has-error\':", 24767, 13, true);
                WriteAttributeValue(" ", 24780, "(", 24781, 2, true);
#nullable restore
#line (288,54)-(288,84) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 24782, FormActiveMqDestinationId, 24782, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 24820, ".$dirty", 24820, 7, true);
                WriteAttributeValue(" ", 24827, "&&", 24828, 3, true);
                WriteAttributeValue(" ", 24830, "", 24831, 1, true);
#nullable restore
#line (288,92)-(288,122) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 24831, FormActiveMqDestinationId, 24831, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 24869, ".$invalid", 24869, 9, true);
                WriteAttributeValue(" ", 24878, "&&", 24879, 3, true);
                WriteAttributeValue(" ", 24881, "!", 24882, 2, true);
#nullable restore
#line (288,125)-(288,155) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 24883, FormActiveMqDestinationId, 24883, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 24921, ".$focused)}", 24921, 11, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                            <label");
                BeginWriteAttribute("for", " for=\"", 24986, "\"", 25014, 1);
#nullable restore
#line (289,58)-(289,84) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 24992, ActiveMqDestinationId, 24992, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Destination queue *</label>\r\n                                            <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 25107, "\"", 25134, 1);
#nullable restore
#line (290,68)-(290,94) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25112, ActiveMqDestinationId, 25112, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 25135, "\"", 25164, 1);
#nullable restore
#line (290,98)-(290,126) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25142, ActiveMqDestinationId, 25142, 22, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"activeMq.destination\" class=\"form-control\" required ng-focus />\r\n                                            <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 25314, "\"", 25479, 9);
#nullable restore
#line (291,75)-(291,105) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25324, FormActiveMqDestinationId, 25324, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 25362, ".$dirty", 25362, 7, true);
                WriteAttributeValue(" ", 25369, "&&", 25370, 3, true);
                WriteAttributeValue(" ", 25372, "", 25373, 1, true);
#nullable restore
#line (291,107)-(291,137) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25373, FormActiveMqDestinationId, 25373, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 25411, ".$error.required", 25411, 16, true);
                WriteAttributeValue(" ", 25427, "&&", 25428, 3, true);
                WriteAttributeValue(" ", 25430, "!", 25431, 2, true);
#nullable restore
#line (291,146)-(291,176) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25432, FormActiveMqDestinationId, 25432, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 25470, ".$focused", 25470, 9, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                                ActiveMQ Destination queue is required\r\n                                            </div>\r\n                                            <div class=\"small text-black-50\">Destination queue for the message</div>\r\n                                        </div>\r\n\r\n                                        <div class=\"form-group\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 25854, "\"", 26045, 11);
                WriteAttributeValue("", 25865, "{\'has-error\':", 25865, 13, true);
                WriteAttributeValue(" ", 25878, "(", 25879, 2, true);
#nullable restore
#line (296,54)-(296,88) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25880, FormActiveMqConnectionStringId, 25880, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 25923, ".$dirty", 25923, 7, true);
                WriteAttributeValue(" ", 25930, "&&", 25931, 3, true);
                WriteAttributeValue(" ", 25933, "", 25934, 1, true);
#nullable restore
#line (296,96)-(296,130) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25934, FormActiveMqConnectionStringId, 25934, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 25977, ".$invalid", 25977, 9, true);
                WriteAttributeValue(" ", 25986, "&&", 25987, 3, true);
                WriteAttributeValue(" ", 25989, "!", 25990, 2, true);
#nullable restore
#line (296,132)-(296,166) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 25991, FormActiveMqConnectionStringId, 25991, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 26034, ".$focused)}", 26034, 11, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                            <label");
                BeginWriteAttribute("for", " for=\"", 26099, "\"", 26132, 1);
#nullable restore
#line (297,58)-(297,86) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26105, ActiveMqConnectionStringId, 26105, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">URI *</label>\r\n                                            <input type=\"text\"");
                BeginWriteAttribute("id", " id=\"", 26211, "\"", 26243, 1);
#nullable restore
#line (298,68)-(298,96) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26216, ActiveMqConnectionStringId, 26216, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 26244, "\"", 26278, 1);
#nullable restore
#line (298,100)-(298,131) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26251, ActiveMqConnectionStringId, 26251, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"activeMq.connectionString\" class=\"form-control\" required ng-focus />\r\n                                            <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 26433, "\"", 26613, 9);
#nullable restore
#line (299,75)-(299,109) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26443, FormActiveMqConnectionStringId, 26443, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 26486, ".$dirty", 26486, 7, true);
                WriteAttributeValue(" ", 26493, "&&", 26494, 3, true);
                WriteAttributeValue(" ", 26496, "", 26497, 1, true);
#nullable restore
#line (299,111)-(299,145) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26497, FormActiveMqConnectionStringId, 26497, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 26540, ".$error.required", 26540, 16, true);
                WriteAttributeValue(" ", 26556, "&&", 26557, 3, true);
                WriteAttributeValue(" ", 26559, "!", 26560, 2, true);
#nullable restore
#line (299,151)-(299,185) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 26561, FormActiveMqConnectionStringId, 26561, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 26604, ".$focused", 26604, 9, true);
                EndWriteAttribute();
                WriteLiteral(@">
                                                ActiveMQ URI is required
                                            </div>
                                            <div class=""small text-black-50"">Address to the ActiveMQ broker API. Example: <span class=""informational-alt-title"" title=""Click to use"" ng-click=""activeMq.connectionString='tcp://localhost:61616'"">tcp://localhost:61616</span></div>
                                        </div>

                                        ");
#nullable restore
#line (303,41)-(303,225) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Parts/RepairSendEncoding", new Gallerel.WebClientCore.Models.Parts.RepairSendEncodingPart() { ElementId = ActiveMqEncodingId, HelpText = "The encoding the message is read with before it is sent as an ActiveMQ text message" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        <div class=\"clearfix\"></div>\r\n                                        <div class=\"small text-black-50\">\r\n                                            <i>Fields marked with * are mandatory</i>\r\n                                        </div>\r\n                                    </div>\r\n\r\n                                    <div ng-if=\"messageDestinationType != null && messageDestinationType.id==3\">\r\n                                        <div class=\"form-group mt-2\"");
                BeginWriteAttribute("ng-class", " ng-class=\"", 28001, "\"", 28150, 11);
                WriteAttributeValue("", 28012, "{\'has-error\':", 28012, 13, true);
                WriteAttributeValue(" ", 28025, "(", 28026, 2, true);
#nullable restore
#line (309,58)-(309,86) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28027, FormWebhookUriId, 28027, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 28056, ".$dirty", 28056, 7, true);
                WriteAttributeValue(" ", 28063, "&&", 28064, 3, true);
                WriteAttributeValue(" ", 28066, "", 28067, 1, true);
#nullable restore
#line (309,94)-(309,122) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28067, FormWebhookUriId, 28067, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 28096, ".$invalid", 28096, 9, true);
                WriteAttributeValue(" ", 28105, "&&", 28106, 3, true);
                WriteAttributeValue(" ", 28108, "!", 28109, 2, true);
#nullable restore
#line (309,127)-(309,155) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28110, FormWebhookUriId, 28110, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 28139, ".$focused)}", 28139, 11, true);
                EndWriteAttribute();
                WriteLiteral(@">
                                            <div class=""row"">
                                                <div class=""col-lg col-md-12"" ng-class=""{'d-lg-none':webhookUriSelect.model != null || webhookSettings.EditableURI == false}"">
                                                    <label");
                BeginWriteAttribute("for", " for=\"", 28451, "\"", 28470, 1);
#nullable restore
#line (311,62)-(311,75) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28457, WebhookUriId, 28457, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@">URI *</label>
                                                    <input type=""text"" class=""form-control"" ng-model=""webhook.uri""
                                                           ng-disabled=""webhookUriSelect.model != null""");
                BeginWriteAttribute("id", "\r\n                                                           id=\"", 28706, "\"", 28784, 1);
#nullable restore
#line (313,60)-(313,73) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28771, WebhookUriId, 28771, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 28785, "\"", 28805, 1);
#nullable restore
#line (313,76)-(313,89) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28792, WebhookUriId, 28792, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n                                                    <div class=\"invalid-feedback\"");
                BeginWriteAttribute("ng-show", " ng-show=\"", 28892, "\"", 29030, 9);
#nullable restore
#line (314,77)-(314,105) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28902, FormWebhookUriId, 28902, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 28931, ".$dirty", 28931, 7, true);
                WriteAttributeValue(" ", 28938, "&&", 28939, 3, true);
                WriteAttributeValue(" ", 28941, "", 28942, 1, true);
#nullable restore
#line (314,105)-(314,133) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28942, FormWebhookUriId, 28942, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 28971, ".$error.required", 28971, 16, true);
                WriteAttributeValue(" ", 28987, "&&", 28988, 3, true);
                WriteAttributeValue(" ", 28990, "!", 28991, 2, true);
#nullable restore
#line (314,141)-(314,169) 35 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 28992, FormWebhookUriId, 28992, 29, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 29021, ".$focused", 29021, 9, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                                        URI for the Webhook is required\r\n                                                    </div>\r\n                                                </div>\r\n                                                <div class=\"col-lg col-md-12\" ng-if=\"webhookSettings.Webhooks.length > 0\">\r\n                                                    <label");
                BeginWriteAttribute("for", " for=\"", 29421, "\"", 29449, 2);
#nullable restore
#line (317,62)-(317,75) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 29427, WebhookUriId, 29427, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 29442, "_Select", 29442, 7, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"d-inline-block\" ng-class=\"{\'d-lg-none\':webhookUriSelect.model != null || webhookSettings.EditableURI == false}\">Or select a predefined Webhook:</label>\r\n                                                    <label");
                BeginWriteAttribute("for", " for=\"", 29669, "\"", 29697, 2);
#nullable restore
#line (318,62)-(318,75) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 29675, WebhookUriId, 29675, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 29690, "_Select", 29690, 7, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"d-none\" ng-class=\"{\'d-lg-inline-block\':webhookUriSelect.model != null || webhookSettings.EditableURI == false}\">URI *</label>\r\n\r\n                                                    <style>\r\n                                                        .ui-select-match-text {\r\n                                                            width: 100%;\r\n                                                            display:flex;\r\n                                                            justify-content:space-between;\r\n                                                            flex: 1;\r\n                                                            padding-right:8px;\r\n                                                            gap:4px;\r\n                                                        }\r\n                                                    </style>\r\n\r\n                                                    <ui-select style=\"width:100% !important;\"");
                BeginWriteAttribute("id", " id=\"", 30654, "\"", 30681, 2);
#nullable restore
#line (331,74)-(331,87) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 30659, WebhookUriId, 30659, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 30674, "_Select", 30674, 7, true);
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 30682, "\"", 30711, 2);
#nullable restore
#line (331,106)-(331,119) 31 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 30689, WebhookUriId, 30689, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 30704, "_Select", 30704, 7, true);
                EndWriteAttribute();
                WriteLiteral(@" ng-model=""webhookUriSelect.model"" theme=""bootstrap"">
                                                        <ui-select-match allow-clear=""true"">
                                                            <div class=""d-inline-block ui-select-longwords"" ng-bind-html=""$select.selected.DisplayName"" title=""{{$select.selected.Description}}""></div>
                                                            <div class=""w-auto align-middle"">
                                                                <span class=""badge badge-light badge-50 align-middle"">
                                                                    URI: {{$select.selected.URI}} 
                                                                    <span ng-show=""$select.selected.SecureWebhook""><i class=""fa fa-fw fa-lock""></i></span>
                                                                </span>
                                                            </div>
                                                        </ui-s");
                WriteLiteral(@"elect-match>
                                                        <ui-select-choices repeat=""item in webhookSettings.Webhooks track by item.URI"">
                                                            <div class=""float-right align-top"">
                                                                <sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">
                                                                    URI: {{item.URI}} 
                                                                    <span ng-show=""item.SecureWebhook""><i class=""fa fa-fw fa-lock""></i></span>
                                                                </sup>
                                                            </div>
                                                            <div>
                                                                <div ng-bind-html=""item.DisplayName | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></div>
                                  ");
                WriteLiteral(@"                              <span class=""small text-black-50"">{{item.Description}}</span>
                                                            </div>
                                                        </ui-select-choices>
                                                    </ui-select>
                                                    <div class=""small text-black-50"" ng-if=""webhookUriSelect.model.Description && webhookUriSelect.model.Description != ''""><strong>Description: </strong>{{webhookUriSelect.model.Description}}</div>
                                                </div>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                            </div>
                            <hr />
                            <div>
                                <p>
                                    <b>Step 4 - Comment</b>
                          ");
                WriteLiteral("      </p>\r\n\r\n                                <div class=\"custom-control custom-checkbox\">\r\n                                    <input type=\"checkbox\" class=\"custom-control-input\"");
                BeginWriteAttribute("id", " id=\"", 33963, "\"", 33995, 2);
#nullable restore
#line (366,76)-(366,93) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 33968, Model.ModalId, 33968, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 33984, "SaveComment", 33984, 11, true);
                EndWriteAttribute();
                WriteLiteral(" ng-model=\"comment.saveComment\">\r\n                                    <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 34101, "\"", 34134, 2);
#nullable restore
#line (367,79)-(367,96) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
WriteAttributeValue("", 34107, Model.ModalId, 34107, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 34123, "SaveComment", 34123, 11, true);
                EndWriteAttribute();
                WriteLiteral(">Add comment</label>\r\n                                </div>\r\n\r\n                                <div class=\"ng-hide\" ng-show=\"comment.saveComment\">\r\n                                    <div ng-show=\"comment.edit === false\">\r\n                                        <div class=\"card\">\r\n                                            <div style=\"padding:4px 10px\" title=\"{{comment.exampleText}}\">\r\n                                                {{comment.autoText}}\r\n                                            </div>\r\n                                        </div>\r\n                                        <button class=\"btn btn-secondary btn-sm mt-1 float-right\" ng-click=\"editComment(true)\"><i class=\"far fa-fw fa-comment-pen\"></i> Edit comment</button>\r\n                                    </div>\r\n                                    <div class=\"ng-hide\" ng-show=\"comment.edit === true\">\r\n                                        <textarea class=\"form-control\" rows=\"5\" type=\"text\" ng-model=\"comment.editText\" title=\"{{commen");
                WriteLiteral("t.exampleText}}\"></textarea>\r\n                                        <button class=\"btn btn-secondary btn-sm mt-1 float-right\" ng-click=\"editComment(false)\"><i class=\"far fa-fw fa-comment-plus\"></i> Use generated comment</button>\r\n                                    </div>\r\n                                    <div class=\"small text-black-50\">When checked, add a comment to the Log Event <span class=\"ng-hide\" ng-show=\"messageDestinations.length > 1\">{batch.number} will be replaced with order of the message and {batch.size} with size of the batch</span></div>\r\n                                    <div class=\"clearfix mb-3\"></div>\r\n                                </div>\r\n                            </div>\r\n                        ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line (281,46)-(281,53) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
AddHtmlAttributeValue("", 2688, FormId, 2688, 7, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "name", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line (281,71)-(281,78) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
AddHtmlAttributeValue("", 2703, FormId, 2703, 7, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                    </div>\r\n                    ");
#nullable restore
#line (375,21)-(375,98) 34 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "repairConnection" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                </div>

                <div class=""modal-footer"">
                    <div class=""btn-group"">
                        <button ng-disabled=""repairConnection.apiState == repairConnection.enumState.Loading""
                                class=""btn btn-success"" ng-click=""repair()""><i class=""far fa-fw fa-envelope""></i> Send and close</button>
                        <button class=""btn btn-primary"" data-dismiss=""modal"" ng-click=""modal.close(true)""><i class=""fa fa-fw fa-times""></i> Cancel</button>
                    </div>
                </div>
            </div>
        </div>
    </div>
");
#nullable restore
#line (704,2)-(707,2) 1 "C:\Projekt\Gallerel\InformationPortal\WebClientCore\Views\Shared\Modals\RepairMessageModal.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; } = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
