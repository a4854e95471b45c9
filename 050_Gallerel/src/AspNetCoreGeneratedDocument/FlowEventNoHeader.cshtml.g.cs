#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.Libraries.Model.Log;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;

    #nullable restore
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowEventNoHeader.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Log_FlowEventNoHeader : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FlowEventViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,2)-(8,2) "/Views/Shared/Log/FlowEventNoHeader.cshtml"

  var tabId = string.Format("{0}_{1}_{2}", Model.FlowSearchGroup, Model.FlowEvent.LogDatabaseId, Model.FlowEvent.SequenceNo);
  ViewBag.FlowSearchGroup = Model.FlowSearchGroup;


#line default
#line hidden
#nullable disable

WriteLiteral("<div ng-controller=\"flowEventController\"");
BeginWriteAttribute("ng-init", " ng-init=\"", 320, "\"", 436, 11);
WriteAttributeValue("", 330, "init(", 330, 5, true);
#line (9,71)-(9,93) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 335, Model.LogView.LogViewId, 335, 24, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 359, ",", 359, 1, true);
WriteAttributeValue(" ", 360, "\'", 361, 2, true);
#line (9,96)-(9,117) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 362, Model.FlowEvent.EventId, 362, 26, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 388, "\',", 388, 2, true);
WriteAttributeValue(" ", 390, 
#line (9,124)-(9,150) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
Model.FlowEvent.LogDatabaseId

#line default
#line hidden
#nullable disable
, 391, 32, false);
WriteAttributeValue("", 423, ",", 423, 1, true);
WriteAttributeValue(" ", 424, "\'", 425, 2, true);
#line (9,153)-(9,165) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 426, tabId, 426, 8, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 434, "\')", 434, 2, true);
EndWriteAttribute();
WriteLiteral(">\r\n    <div");
BeginWriteAttribute("class", " class=\"", 448, "\"", 474, 2);
WriteAttributeValue("", 456, "card", 456, 4, true);
WriteAttributeValue(" ", 460, 
#line (10,21)-(10,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
Model.Margin

#line default
#line hidden
#nullable disable
, 461, 13, false);
EndWriteAttribute();
WriteLiteral(">\r\n        <div class=\"card-header p-2\">\r\n            <div class=\"d-flex flex-wrap\">\r\n                Information\r\n                <div class=\"ml-auto\" title=\"Gallerel processing state\">");
#line (14,73)-(14,162) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                  Write(Model.FlowEvent.ProcessingStateIcon());

#line default
#line hidden
#nullable disable
WriteLiteral(" ");
#line (14,165)-(14,201) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                      Write(Model.FlowEvent.ProcessingStateTitle());

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n            </div>\r\n        </div>\r\n        <div class=\"card-body p-2\">\r\n            <div class=\"row\">\r\n                <div class=\"col-12 col-lg-4 mb-2 mb-xl-0\">\r\n                    <div title=\"Log Date Time\">\r\n                        <i class=\"far fa-fw fa-clock\"></i>\r\n                        <span");
BeginWriteAttribute("title", " title=\"", 1049, "\"", 1104, 1);
#line (21,40)-(21,111) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 1057, Model.FlowEvent.LogDateTimeWithUtcOffset(showMilliseconds: false), 1057, 47, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
BeginWriteAttribute("ng-bind", " \r\n                        ng-bind=\"", 1105, "\"", 1212, 3);
WriteAttributeValue("", 1141, "nCommon.fromOffsetToLocalFormatted(\'", 1141, 36, true);
#line (22,55)-(22,93) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 1177, Model.FlowEvent.LogDateTimeISO(), 1177, 33, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 1210, "\')", 1210, 2, true);
EndWriteAttribute();
WriteLiteral(" class=\"informational-alt-title\">                            \r\n                        </span>\r\n                    </div>\r\n                    <div title=\"Log Status\">\r\n");
#line (27,26)-(27,56) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                         if (Model.FlowEvent.LogStatusCode != null)
                        {
                            if (Model.FlowEvent.LogStatusCode.LogStatusCodeType == LogStatusCodeType.Unknown)
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <i class=\"far fa-fw fa-flag\"></i>\r\n");
#line (30,32)-(30,41) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span");
BeginWriteAttribute("class", " class=\"", 1850, "\"", 2634, 5);
WriteAttributeValue("\r\n                                      ", 1858, 
#line (33,41)-(38,38) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                         Html.IfTrueAddClass(Model.FlowEvent.LogStatusCode.LogStatusCodeType == LogStatusCodeType.Information, "text-info")

#line default
#line hidden
#nullable disable
, 1898, 147, false);
WriteAttributeValue("\r\n                                      ", 2045, 
#line (33,188)-(38,38) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                                               Html.IfTrueAddClass(Model.FlowEvent.LogStatusCode.LogStatusCodeType == LogStatusCodeType.Success, "text-success")

#line default
#line hidden
#nullable disable
, 2085, 146, false);
WriteAttributeValue("\r\n                                      ", 2231, 
#line (33,334)-(38,38) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                                                                                            Html.IfTrueAddClass(Model.FlowEvent.LogStatusCode.LogStatusCodeType == LogStatusCodeType.Warning, "text-warning")

#line default
#line hidden
#nullable disable
, 2271, 146, false);
WriteAttributeValue("\r\n                                      ", 2417, 
#line (33,480)-(38,38) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                                                                                                                           Html.IfTrueAddClass(Model.FlowEvent.LogStatusCode.LogStatusCodeType == LogStatusCodeType.Error, "text-danger")

#line default
#line hidden
#nullable disable
, 2457, 143, false);
WriteAttributeValue("\r\n                                ", 2600, 
#line (34,32)-(38,38) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                               ""
                               

#line default
#line hidden
#nullable disable
, 2634, 34, true);
EndWriteAttribute();
WriteLiteral(">\r\n                                    <i class=\"fas fa-fw fa-flag\"></i>\r\n                                </span>\r\n");
#line (38,32)-(40,36) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                            <i class=\"fas fa-fw fa-flag\"></i>\r\n");
#line (42,32)-(42,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                        <span class=\"small\">\r\n                            ");
#line (44,29)-(44,64) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       Write(Model.FlowEvent.LogStatusId);

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
#line (45,30)-(45,534) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                             if ((Model.FlowEvent.LogStatusCode != null) && (Model.FlowEvent.LogStatusCode.IsActive))
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"badge badge-light mx-1\">=</span>\r\n");
#line (48,40)-(48,427) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                     if (!String.IsNullOrEmpty(Model.FlowEvent.LogStatusCode.URL))
                                    {

#line default
#line hidden
#nullable disable
WriteLiteral("                                    <a");
BeginWriteAttribute("href", " href=\"", 3452, "\"", 3520, 1);
#line (49,76)-(49,135) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 3459, Html.AngularSafeAttribute(Model.FlowEvent.LogStatusCode.URL), 3459, 61, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" target=\"_blank\"> ");
#line (49,148)-(49,216) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                             Write(Html.AngularSafe(Model.FlowEvent.LogStatusCode.Description));

#line default
#line hidden
#nullable disable
WriteLiteral("<sup> <i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n");
#line (50,40)-(50,375) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line (52,44)-(52,77) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                   Write(Html.AngularSafe(Model.FlowEvent.LogStatusCode.Description));

#line default
#line hidden
#nullable disable
#nullable restore
#line (52,79)-(53,40) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
               
                                    }
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                        </span>\r\n                    </div>\r\n                    <div>\r\n                        <span title=\"Size\"><i class=\"fal fa-fw fa-paperclip\"></i></span>\r\n                        <span class=\"small\">\r\n                            ");
#line (58,29)-(58,67) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       Write(Model.FlowEvent.Size());

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
#line (59,30)-(61,40) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                             if (Model.FlowEvent.NumberOfMessageBodies > 1)
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"badge badge-secondary\">in ");
#line (61,75)-(61,122) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                Write(Model.FlowEvent.NumberOfMessageBodies);

#line default
#line hidden
#nullable disable
WriteLiteral(" message bodies </span>\r\n");
#line (62,32)-(62,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                        </span>\r\n\r\n                    </div>\r\n                    <div title=\"Log Text\">\r\n                        <div class=\"d-flex flex-row\">\r\n                            <div class=\"pr-2\">\r\n                                <i class=\"fal fa-fw fa-message\"></i>\r\n                            </div>\r\n");
#line (69,32)-(69,80) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            if (!String.IsNullOrWhiteSpace(Model.FlowEvent.LogText))
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <div class=\"small\" valrito-read-more valrito-limit=\"128\">");
#line (70,91)-(70,158) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                          Write(Html.AngularSafe(Model.FlowEvent.LogText));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#line (71,32)-(71,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"small text-black-20\">-</span>\r\n");
#line (74,32)-(74,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                        </div>\r\n                    </div>\r\n                    <div>\r\n                        <div class=\"d-flex flex-row flex-wrap\">\r\n                            <div class=\"pr-2 text-70\" title=\"Event Direction\">\r\n                                <i class=\"far fa-fw fa-diamond-turn-right\"></i>\r\n                            </div>\r\n");
#line (80,32)-(80,62) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            if (Model.FlowEvent.EventDirection.HasValue)
                            {
                                if (Model.FlowEvent.EventDirection.Value.HasFlag(EventDirection.BizTalkOriginalRouting))
                                {

#line default
#line hidden
#nullable disable
WriteLiteral("                                    <div>\r\n                                        <div class=\"mr-1 badge badge-light text-wrap text-left\">\r\n                                            <div class=\"d-inline\"");
BeginWriteAttribute("ng-bind-html", " \r\n                                            ng-bind-html=\"", 6090, "\"", 6232, 3);
WriteAttributeValue("", 6151, "eventDirectionHelper.getBizTalkIcon(", 6151, 36, true);
#line (86,105)-(86,186) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 6187, (int)Model.FlowEvent.EventDirection.Value, 6187, 44, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 6231, ")", 6231, 1, true);
EndWriteAttribute();
WriteLiteral(">\r\n                                            </div> \r\n                                            {{eventDirectionHelper.getBizTalkName(");
#line (88,88)-(88,141) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                            Write((int)Model.FlowEvent.EventDirection.Value);

#line default
#line hidden
#nullable disable
WriteLiteral(")}}\r\n                                        </div>\r\n                                    </div>\r\n");
#line (90,44)-(92,44) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                }
                                if (((int)Model.FlowEvent.EventDirection.Value & 2047) != 0)
                                {

#line default
#line hidden
#nullable disable
WriteLiteral("                                    <div>\r\n                                        <div class=\"mr-1 badge badge-light text-wrap text-left\">\r\n                                            <div class=\"d-inline\"");
BeginWriteAttribute("ng-bind-html", "\r\n                                                 ng-bind-html=\"", 6938, "\"", 7077, 3);
WriteAttributeValue("", 7003, "eventDirectionHelper.getIcon(", 7003, 29, true);
#line (98,103)-(98,184) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 7032, (int)Model.FlowEvent.EventDirection.Value, 7032, 44, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 7076, ")", 7076, 1, true);
EndWriteAttribute();
WriteLiteral(">\r\n                                            </div> \r\n                                            {{eventDirectionHelper.getName(");
#line (100,89)-(100,148) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                           Write((int)Model.FlowEvent.EventDirection.Value & 2047);

#line default
#line hidden
#nullable disable
WriteLiteral(")}}\r\n                                        </div>\r\n                                        ");
#line (102,43)-(102,140) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                   Write(Model.FlowEvent.EventDirectionGroups("mr-1 badge badge-light"));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                    </div>\r\n");
#line (104,44)-(105,125) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                }
                                if ((Model.FlowEvent.EventDirection.Value.HasFlag(EventDirection.BizTalkOriginalRouting)) && (((int)Model.FlowEvent.EventDirection.Value & 2047) == 1 || ((int)Model.FlowEvent.EventDirection.Value & 2047) == 2))
                                {

#line default
#line hidden
#nullable disable
WriteLiteral("                                    <div>\r\n                                        <div class=\"mr-1 badge badge-warning text-wrap text-left\" title=\"The full Event Direction of this BizTalk Event could not be determined. If the event is missing context properties, Gallerel is unable to parse the Event Direction from the Event.\">\r\n                                            <i class=\"far fa-triangle-exclamation\"></i> Missing Context Properties\r\n                                        </div>\r\n                                    </div>\r\n");
#line (111,44)-(114,40) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                }
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"col-12 col-lg-4 pl-xl-2 mb-2 mb-xl-0\">\r\n                    <i class=\"far fa-fw fa-file\"></i> Message Type\r\n                    <div>\r\n");
#line (118,28)-(118,57) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        if (Model.FlowEvent.MessageType != null)
                        {
                            if (Html.IsAdministrator() || Html.IsPermitted(PermissionObjectTypes.MESSAGETYPE_MANAGE, _scopedSettings.Settings))
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"word-wrapper\">\r\n                                    <span");
BeginWriteAttribute("title", " title=\"", 9629, "\"", 9704, 1);
#line (123,77)-(123,158) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 9637, Html.AngularSafeAttribute(Model.FlowEvent.MessageType.Description), 9637, 67, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" class=\"font-weight-bold\">\r\n                                        ");
#line (124,43)-(124,117) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                   Write(Model.FlowEvent.MessageTypeWithUrlAndArtifactRenaming());

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                    </span>\r\n                                    <a class=\"text-success small\"");
BeginWriteAttribute("href", "\r\n                                        href=\"", 9941, "\"", 10085, 1);
#line (126,47)-(127,137) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 9989, Url.Action("MessageType", "Repository", new { id = Model.FlowEvent.MessageType.MessageTypeId }), 9989, 96, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" target=\"_blank\" \r\n                                        title=\"Edit this Message Type\">\r\n                                        <i class=\"far fa-pen-to-square\"></i><sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                    </a>\r\n                                </span>\r\n");
#line (131,32)-(132,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"word-wrapper font-weight-bold\">");
#line (133,78)-(133,152) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                       Write(Model.FlowEvent.MessageTypeWithUrlAndArtifactRenaming());

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n");
#line (134,32)-(134,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                            <div class=\"small\"><span class=\"text-black-50\">Original Message Type:</span> ");
#line (135,108)-(135,237) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                     Write(Html.AngularSafe(Model.FlowEvent.OriginalMessageTypeName()));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#line (136,30)-(139,36) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line (137,28)-(137,76) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       Write(Html.AngularSafe(Model.FlowEvent.OriginalMessageTypeName()));

#line default
#line hidden
#nullable disable
#nullable restore
#line (137,78)-(138,34) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                      
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    </div>\r\n");
#line (140,28)-(140,61) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       if (Model.MessageEncoding != null)
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                        <div class=\"small\"");
BeginWriteAttribute("title", " title=\"", 11323, "\"", 11528, 7);
WriteAttributeValue("", 11331, "Character", 11331, 9, true);
WriteAttributeValue(" ", 11340, "encoding", 11341, 9, true);
WriteAttributeValue(" ", 11349, "of", 11350, 3, true);
WriteAttributeValue(" ", 11352, "the", 11353, 4, true);
WriteAttributeValue(" ", 11356, 
#line (141,112)-(141,168) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
 Model.FlowEvent.NumberOfMessageBodies > 1 ? "first message body" : "message body"

#line default
#line hidden
#nullable disable
, 11357, 84, false);
WriteAttributeValue(" ", 11441, "-", 11442, 2, true);
WriteAttributeValue(" ", 11443, 
#line (141,172)-(141,226) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                                             Gallerel.Libraries.Core.MessageEncodingManager.GetSourceText(Model.MessageEncoding)

#line default
#line hidden
#nullable disable
, 11444, 84, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            <span class=\"text-black-50\">Encoding:</span>\r\n                            ");
#line (143,32)-(143,127) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       Write(await Html.PartialAsync("Parts/MessageEncodingSourceIcon", new Gallerel.WebClientCore.Models.Parts.MessageEncodingSourceIconPart() { NgSource = ((int)Model.MessageEncoding.Source).ToString() }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                            ");
#line (144,29)-(144,146) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       Write(Gallerel.Libraries.Core.MessageEncodingManager.GetName(Model.MessageEncoding.MessageEncodingType));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                        </div>\r\n");
#line (146,32)-(146,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                </div>\r\n                <div class=\"col-12 col-lg-4 pl-xl-2 mb-2 mb-xl-0\">\r\n                    <i class=\"far fa-fw fa-right-to-bracket\"></i> End Point\r\n                    <div>\r\n                        ");
#line (150,29)-(150,115) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                   Write(Html.AddDirectionIcon(Model.FlowEvent.EndpointDirection, isPrintMode: false));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
#line (151,28)-(151,55) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                         if (Model.FlowEvent.EndPoint != null)
                        {
                            if (Html.IsAdministrator() || Html.IsPermitted(PermissionObjectTypes.ENDPOINT_MANAGE, _scopedSettings.Settings))
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"word-wrapper\">\r\n                                    <span");
BeginWriteAttribute("title", " title=\"", 12767, "\"", 12839, 1);
#line (156,77)-(156,155) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 12775, Html.AngularSafeAttribute(Model.FlowEvent.EndPoint.Description), 12775, 64, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" class=\"font-weight-bold\">\r\n                                        ");
#line (157,43)-(157,114) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                   Write(Model.FlowEvent.EndPointWithUrl());

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                    </span>\r\n                                    <a class=\"text-success small\"");
BeginWriteAttribute("href", "\r\n                                       href=\"", 13054, "\"", 13188, 1);
WriteAttributeValue("", 13101, Url.Action("EndPoint", "Repository", new { id = Model.FlowEvent.EndPoint.EndPointId }), 13101, 87, false);
EndWriteAttribute();
WriteLiteral("\r\n                                       target=\"_blank\" title=\"Edit this End Point\">\r\n                                        <i class=\"far fa-pen-to-square\"></i><sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                    </a>\r\n                                </span>\r\n");
#line (162,32)-(163,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <span class=\"word-wrapper font-weight-bold\">");
#line (164,78)-(164,149) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                       Write(Model.FlowEvent.EndPointWithUrl());

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n");
#line (165,32)-(165,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (166,29)-(167,73) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                       
                            bool equal = Gallerel.Libraries.Common.Generic.Strings.Compare(Model.FlowEvent.EndPoint.URI, Model.FlowEvent.EndpointUri);
                            if (equal || !await Model.FlowEvent.IsLogAgentBizTalkLogAgent(CommonApiHelper))
                            {

#line default
#line hidden
#nullable disable
WriteLiteral("                                <div class=\"small\"><span class=\"text-black-50\">URI:</span> ");
#line (169,96)-(169,150) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                         Write(Html.AngularSafe(Model.FlowEvent.EndPoint.URI));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#line (170,32)-(179,36) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
WriteLiteral(@"                                <div class=""row"">
                                    <div class=""col-xs-6 col-sm-3 col-lg-2 small""><span class=""text-black-50"" title=""Original/Actual URI where the event was seen at"">Event URI:</span></div>
                                    <div class=""col-xs-6 col-sm-9 col-lg-10 small"">");
#line (175,86)-(175,141) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                               Write(Html.AngularSafe(Model.FlowEvent.EndpointUri));

#line default
#line hidden
#nullable disable
WriteLiteral(@"</div>
                                </div>
                                <div class=""row"">
                                    <div class=""col-xs-6 col-sm-3 col-lg-2 small""><span class=""text-black-50"">End Point URI:</span></div>
                                    <div class=""col-xs-6 col-sm-9 col-lg-10 small"">");
#line (178,86)-(178,140) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                               Write(Html.AngularSafe(Model.FlowEvent.EndPoint.URI));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                                </div>\r\n");
#line (180,32)-(181,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                            }

#line default
#line hidden
#nullable disable
WriteLiteral("                            <div class=\"small\"");
BeginWriteAttribute("title", " title=\"", 15092, "\"", 15177, 1);
#line (182,48)-(182,130) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 15100, Html.AngularSafeAttribute(Model.FlowEvent.EndPoint.EndPointType.Description), 15100, 77, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral("><span class=\"text-black-50\">End Point Type:</span> ");
#line (182,179)-(182,262) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                               Write(Html.AngularSafe(Model.FlowEvent.EndPoint.EndPointType.Name));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n                            <div class=\"small\" title=\"Log Agent\">\r\n                                <i class=\"far fa-fw fa-box-archive text-black-50\"></i>\r\n");
#line (184,32)-(186,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                if (Model.FlowEvent.LogAgent != null)
                                { 
                                    if (Html.IsAdministrator())
                                    {

#line default
#line hidden
#nullable disable
WriteLiteral("                                        <span class=\"word-wrapper\">\r\n                                            <span");
BeginWriteAttribute("title", " title=\"", 15783, "\"", 15855, 1);
#line (189,99)-(189,179) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 15791, Html.AngularSafeAttribute(Model.FlowEvent.LogAgent.Description), 15791, 64, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n                                                ");
#line (190,49)-(190,118) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                           Write(Model.FlowEvent.LogAgentWithUrl());

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                                            </span> \r\n                                            <a class=\"text-success small\"");
BeginWriteAttribute("href", "\r\n                                                href=\"", 16070, "\"", 16208, 1);
#line (193,56)-(193,126) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 16126, Url.Action("LogAgent", "Admin", new { id = Model.FlowEvent.LogAgent.LogAgentId }), 16126, 82, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" \r\n                                                target=\"_blank\" title=\"Edit this Log Agent\"> \r\n                                                    <i class=\"far fa-pen-to-square\"></i><sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                            </a>\r\n                                        </span>\r\n");
#line (197,40)-(198,40) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
WriteLiteral("                                        <span");
BeginWriteAttribute("title", " title=\"", 16721, "\"", 16793, 1);
#line (199,91)-(199,171) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 16729, Html.AngularSafeAttribute(Model.FlowEvent.LogAgent.Description), 16729, 64, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" class=\"word-wrapper\">");
#line (199,180)-(199,252) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                                                                  Write(Model.FlowEvent.LogAgentWithUrl());

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n");
#line (200,40)-(201,40) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                    }
                                }
                                else
                                {

#line default
#line hidden
#nullable disable
WriteLiteral("                                    <span class=\"text-black-20\">N/A</span>\r\n");
#line (204,38)-(204,45) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                }

#line default
#line hidden
#nullable disable
WriteLiteral("                            </div>\r\n");
#line (206,30)-(208,36) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
WriteLiteral("                            <span class=\"word-wrapper\">");
#line (207,57)-(207,105) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                   Write(Html.AngularSafe(Model.FlowEvent.EndpointName));

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n                            <div class=\"small\"><span class=\"text-black-50\">URI:</span> ");
#line (208,97)-(208,150) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                                                                         Write(Html.AngularSafe(Model.FlowEvent.EndpointUri));

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n");
#line (209,28)-(209,35) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                        }

#line default
#line hidden
#nullable disable
WriteLiteral("                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    <div class=\"card\">\r\n        <div class=\"card-header\">\r\n            <ul class=\"nav nav-tabs card-header-tabs\">\r\n");
#line (217,30)-(217,127) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                 if (Model.FlowEvent.EventDetailsSearchFields != null && Model.FlowEvent.EventDetailsSearchFields.Count > 0)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <li class=\"nav-item\">\r\n                        <a class=\"nav-link active\"");
BeginWriteAttribute("href", " href=\"", 17971, "\"", 17997, 2);
WriteAttributeValue("", 17978, "#searchTab_", 17978, 11, true);
#line (219,87)-(219,99) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 17989, tabId, 17989, 8, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" data-toggle=\"tab\">\r\n                            <i class=\"far fa-magnifying-glass-location\"></i> Search Field Values (");
#line (220,101)-(220,143) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
Write(ViewBag.VisibleSearchFieldValues); // the controller sets the number of visible values

#line default
#line hidden
#nullable disable
WriteLiteral(")\r\n                        </a>\r\n                    </li>\r\n");
#line (222,32)-(222,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
WriteLiteral("                <li class=\"nav-item\"><a");
BeginWriteAttribute("class", " class=\"", 18268, "\"", 18316, 2);
WriteAttributeValue("", 18276, "nav-link", 18276, 8, true);
#line (223,83)-(223,114) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue(" ", 18284, ViewBag.additionalFieldsActive, 18285, 31, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
BeginWriteAttribute("href", " href=\"", 18317, "\"", 18347, 2);
WriteAttributeValue("", 18324, "#additionalTab_", 18324, 15, true);
#line (223,148)-(223,160) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 18339, tabId, 18339, 8, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" data-toggle=\"tab\"><i class=\"far fa-fw fa-info\"></i> Additional Field Values</a></li>\r\n");
#line (224,30)-(224,88) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                 if (Model.FlowEvent.Context != null && Model.FlowEvent.Context.Count > 0)
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <li class=\"nav-item\"><a class=\"nav-link\"");
BeginWriteAttribute("href", " href=\"", 18606, "\"", 18633, 2);
WriteAttributeValue("", 18613, "#contextTab_", 18613, 12, true);
#line (225,83)-(225,95) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 18625, tabId, 18625, 8, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" data-toggle=\"tab\"><i class=\"far fa-fw fa-key\"></i> Context Values (");
#line (225,190)-(225,224) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
Write(Model.FlowEvent.Context.Count());

#line default
#line hidden
#nullable disable
WriteLiteral(")</a></li>\r\n");
#line (226,32)-(226,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line (227,30)-(227,109) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                 if (Html.IsPermitted(PermissionObjectTypes.METADATA_MANAGE, _scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <li class=\"nav-item\"><a class=\"nav-link\"");
BeginWriteAttribute("href", " href=\"", 18986, "\"", 19016, 2);
WriteAttributeValue("", 18993, "#repositoryTab_", 18993, 15, true);
#line (228,85)-(228,97) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 19008, tabId, 19008, 8, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" data-toggle=\"tab\"");
BeginWriteAttribute("ng-click", " ng-click=\"", 19035, "\"", 19091, 3);
WriteAttributeValue("", 19046, "showRepositoryModel(\'repositoryTab_", 19046, 35, true);
#line (228,133)-(228,145) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 19081, tabId, 19081, 8, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 19089, "\')", 19089, 2, true);
EndWriteAttribute();
WriteLiteral("><i class=\"fal fa-fw fa-sitemap\"></i> Repository Model</a></li>\r\n");
#line (230,32)-(230,39) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                }

#line default
#line hidden
#nullable disable
WriteLiteral("                <li class=\"nav-item\"><a class=\"nav-link\"");
BeginWriteAttribute("href", " href=\"", 19232, "\"", 19259, 2);
WriteAttributeValue("", 19239, "#commentTab_", 19239, 12, true);
#line (231,85)-(231,97) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
WriteAttributeValue("", 19251, tabId, 19251, 8, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" data-toggle=\"tab\"><i class=\"far fa-fw fa-comment\"></i> Comments<span class=\"ng-hide\" ng-show=\"commentsCount > 0\"> ({{commentsCount}})</span></a></li>\r\n            </ul>\r\n        </div>\r\n        <div class=\"card-body\">\r\n            <div class=\"tab-content\">\r\n                ");
#line (235,29)-(235,111) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
           Write(await Html.PartialAsync("Log/FlowEvent/FlowEventSearchFieldValuesTab", Model));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                ");
#line (236,29)-(236,118) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
           Write(await Html.PartialAsync("Log/FlowEvent/FlowEventAdditionalFieldValuesTab", Model));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
#line (237,30)-(237,108) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                 if (Model.LogView.IsPermitted(PermissionObjectTypes.METADATACONTEXTVALUE_MANAGE))
                {
                    

#line default
#line hidden
#nullable disable
#nullable restore
#line (239,21)-(239,110) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
               Write(await Html.PartialAsync("Log/FlowEvent/FlowEventContextValuesTab", Model));

#line default
#line hidden
#nullable disable
#nullable restore
#line (239,112)-(240,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line (241,30)-(241,109) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                 if (Html.IsPermitted(PermissionObjectTypes.METADATA_MANAGE, _scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable
#nullable restore
#line (243,21)-(243,114) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
               Write(await Html.PartialAsync("Log/FlowEvent/FlowEventRepositoryTab", Model.FlowEvent));

#line default
#line hidden
#nullable disable
#nullable restore
#line (243,116)-(244,32) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
                
                }

#line default
#line hidden
#nullable disable
WriteLiteral("                ");
#line (245,29)-(245,108) "/Views/Shared/Log/FlowEventNoHeader.cshtml"
           Write(await Html.PartialAsync("Log/FlowEvent/FlowEventCommentsTab", Model.FlowEvent, ViewData.ContainsKey("LogViewId") ? ViewData : new ViewDataDictionary(ViewData) { { "LogViewId", Model.LogView.LogViewId } }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n            </div>\r\n        </div>\r\n        \r\n    </div>\r\n</div>\r\n");
    }
    #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.WebClientCore.Helpers.CommonApiHelper CommonApiHelper { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.FlowEventViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
