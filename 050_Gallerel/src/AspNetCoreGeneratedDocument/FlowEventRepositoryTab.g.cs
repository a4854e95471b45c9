#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Log_FlowEvent_FlowEventRepositoryTab : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
 

    
    string tabAnchor = string.Format("{0}_{1}_{2}", ViewBag.FlowSearchGroup, Model.LogDatabaseId, Model.SequenceNo);

    var linkedTransportContracts = Model.TransportContracts?
        .Where(tc => tc.TransportContractId.HasValue)
        .GroupBy(tc => tc.TransportContractId!.Value)
        .Select(g => g.First())
        .ToList();
    var hasTransportContractCard = linkedTransportContracts is { Count: > 0 };

#line default
#line hidden
#nullable disable

            WriteLiteral("<div class=\"tab-pane\"");
            BeginWriteAttribute("id", " id=\"", 832, "\"", 859, 2);
            WriteAttributeValue("", 837, "repositoryTab_", 837, 14, true);
#nullable restore
#line 10 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 851, tabAnchor, 851, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 11 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
      if ((Model.Services != null && Model.Services.Count > 0 || ViewBag.UseContracts && Model.Contracts != null && Model.Contracts.Count > 0) && (Model.TransportContracts != null && Model.TransportContracts.Count > 0))
    {

#line default
#line hidden
#nullable disable

            WriteLiteral("        <div class=\"card\">\r\n            <div class=\"table-responsive\">\r\n                <table class=\"table mb-0\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th class=\"border-top-0\">Transport Contract</th>\r\n                            <th class=\"border-top-0\">Service</th>\r\n");
#nullable restore
#line 20 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                             if (ViewBag.UseContracts)
                            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <th class=\"border-top-0\">Contract</th>\r\n");
#nullable restore
#line 23 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <th class=\"border-top-0\">Integration</th>\r\n                        </tr>\r\n                    </thead>\r\n");
#nullable restore
#line 27 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                     if (Model.MessageType != null && Model.EndPoint != null)
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <tfoot>\r\n                            <tr>\r\n                                <td></td>\r\n                                <td></td>\r\n");
#nullable restore
#line 32 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 if (ViewBag.UseContracts)
                                    

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <td></td>\r\n");
#nullable restore
#line 33 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                <td>\r\n");
#nullable restore
#line 35 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                     if (ViewBag.currentUserIsAdministrator)
                                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                        <button");
            BeginWriteAttribute("ng-click", " ng-click=\"", 2393, "\"", 3023, 22);
            WriteAttributeValue("", 2404, "openCreateConnectTransportContractModal(", 2404, 40, true);
            WriteAttributeValue("\r\n                                            ", 2444, Model.MessageType.MessageTypeId, 2490, 34, false);
            WriteAttributeValue("", 2524, ",", 2524, 1, true);
            WriteAttributeValue(" ", 2525, "\'", 2526, 2, true);

#line 37 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 2527, Html.JsonSafe(Model.MessageType.Name), 2527, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2565, "\',", 2565, 2, true);
            WriteAttributeValue("\r\n                                            ", 2567, Model.EndPoint.EndPointId, 2613, 26, false);
            WriteAttributeValue("", 2639, ",", 2639, 1, true);
            WriteAttributeValue(" ", 2640, "\'", 2641, 2, true);

#line 38 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 2642, Html.JsonSafe(Model.EndPoint.Name), 2642, 35, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2677, "\',", 2677, 2, true);
            WriteAttributeValue(" ", 2679, "\'", 2680, 2, true);

#line 39 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 2681, Html.JsonSafe(Model.EndPoint.URI), 2681, 34, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2715, "\',", 2715, 2, true);
            WriteAttributeValue(" \r\n                                            ", 2717, "\'", 2764, 48, true);

#line 40 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 2765, Html.JsonSafe(Model.EndPoint.EndPointType.Name), 2765, 48, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2813, "\',", 2813, 2, true);
            WriteAttributeValue(" \r\n                                            ", 2815, "\'", 2862, 48, true);

#line 41 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 2863, Html.JsonSafe(Model.EndPoint.LogAgent != null ? Model.EndPoint.LogAgent.Name : ""), 2863, 77, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2940, "\',", 2940, 2, true);
            WriteAttributeValue("\r\n                                            ", 2942, (int)Model.EndPoint.DirectionId, 2988, 34, false);
            WriteAttributeValue("", 3022, ")", 3022, 1, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n                                                class=\"float-right btn btn-primary btn-sm\">\r\n                                            <i class=\"fa fa-fw fa-plug\"></i> Create/Connect to Transport Contract\r\n                                        </button>\r\n");
#nullable restore
#line 45 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                </td>\r\n\r\n                            </tr>\r\n                        </tfoot>\r\n");
#nullable restore
#line 52 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <tbody>\r\n");
#nullable restore
#line 54 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                         foreach (var tc in Model.TransportContracts)
                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <tr>\r\n                                <td>\r\n                                    <strong>\r\n                                        <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 3774, "\"", 3872, 4);
            WriteAttributeValue("", 3785, "scrollTo(\'", 3785, 10, true);
#nullable restore
#line 58 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 3795, string.Format("{0}_{1}_TC", Model.LogDatabaseId, Model.SequenceNo), 3795, 67, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3862, "\',", 3862, 2, true);
            WriteAttributeValue(" ", 3864, "$event)", 3865, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            ");
#nullable restore
#line 59 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                       Write(Html.AngularSafe(tc.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                            <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                        </a>\r\n                                    </strong>\r\n                                </td>\r\n                                <td>\r\n");
#nullable restore
#line 64 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    if (tc.Service != null)
                                    {
                                        tc.Service = Model.Services?.FirstOrDefault(s => s.ServiceId == tc.Service.ServiceId);

                                        if (tc.Service != null)
                                        {
                                            if (_activePartsSettings.Helper.IsEnabled(Gallerel.WebClientCore.Helpers.GallerelFeatures.BPM) && Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.BPM, _scopedSettings.Settings))
                                            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                <!-- BPMs -->\r\n                                                <div class=\"dropdown float-right\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 4847, "\"", 4899, 3);
            WriteAttributeValue("", 4857, "loadBPMsByServiceId(", 4857, 20, true);
#nullable restore
#line 73 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 4877, tc.Service.ServiceId, 4877, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4898, ")", 4898, 1, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-show", " ng-show=\"", 4900, "\"", 4957, 3);
            WriteAttributeValue("", 4910, "bpmsByServiceId[", 4910, 16, true);
#nullable restore
#line 73 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 4926, tc.Service.ServiceId, 4926, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4947, "].length>1", 4947, 10, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                    <div class=\"btn btn-primary btn-sm dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                                        <i");
            BeginWriteAttribute("class", " class=\"", 5171, "\"", 5249, 2);
            WriteAttributeValue("", 5179, "far", 5179, 3, true);
#nullable restore
#line 75 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue(" ", 5182, Html.GetIcon(Gallerel.Libraries.Model.Config.RepositoryTypes.BPM), 5183, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> BPMs\r\n                                                    </div>\r\n                                                    <div class=\"dropdown-menu\">\r\n                                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("ng-repeat", "\r\n                                                            ng-repeat=\"", 5483, "\"", 5601, 5);
            WriteAttributeValue("", 5556, "bpm", 5556, 3, true);
            WriteAttributeValue(" ", 5559, "in", 5560, 3, true);
            WriteAttributeValue(" ", 5562, "bpmsByServiceId[", 5563, 17, true);
#nullable restore
#line 78 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 5579, tc.Service.ServiceId, 5579, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5600, "]", 5600, 1, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", "\r\n                                                            href=\"", 5602, "\"", 5750, 3);
#nullable restore
#line 79 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 5670, Url.Action("","Repository"), 5670, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5698, "/BPM/{{bpm.BPMId}}?serviceId=", 5698, 29, true);
#nullable restore
#line 79 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 5727, tc.Service.ServiceId, 5727, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n                                                            <i");
            BeginWriteAttribute("class", " class=\"", 5832, "\"", 5910, 2);
            WriteAttributeValue("", 5840, "far", 5840, 3, true);
#nullable restore
#line 80 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue(" ", 5843, Html.GetIcon(Gallerel.Libraries.Model.Config.RepositoryTypes.BPM), 5844, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i>\r\n");
#nullable restore
#line 81 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                            if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                <span ng-if=\"bpm.ComponentTypeIconReference || bpm.IconReference\" class=\"d-inline-block mr-1 align-middle\" title=\"{{bpm.ComponentTypeName}}\">\r\n                                                                    <component-type-icon type=\"bpm\" size=\"16\"></component-type-icon>\r\n                                                                </span>\r\n");
#nullable restore
#line 85 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                            {{bpm.Name}}\r\n                                                        </a>\r\n                                                    </div>\r\n                                                </div>\r\n                                                <a class=\"btn btn-primary btn-sm float-right\"");
            BeginWriteAttribute("ng-show", "\r\n                                                    ng-show=\"", 6913, "\"", 7024, 3);
            WriteAttributeValue("", 6976, "bpmsByServiceId[", 6976, 16, true);
#nullable restore
#line 90 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 6992, tc.Service.ServiceId, 6992, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7013, "].length==1", 7013, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", "\r\n                                                    href=\"", 7025, "\"", 7203, 5);
#nullable restore
#line 91 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7085, Url.Action("","Repository"), 7085, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7113, "/BPM/{{bpmsByServiceId[", 7113, 23, true);
#nullable restore
#line 91 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7136, tc.Service.ServiceId, 7136, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7157, "][0].BPMId}}?serviceId=", 7157, 23, true);
#nullable restore
#line 91 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7180, tc.Service.ServiceId, 7180, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n                                                    <i");
            BeginWriteAttribute("class", " class=\"", 7277, "\"", 7355, 2);
            WriteAttributeValue("", 7285, "far", 7285, 3, true);
#nullable restore
#line 92 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue(" ", 7288, Html.GetIcon(Gallerel.Libraries.Model.Config.RepositoryTypes.BPM), 7289, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i>\r\n");
#nullable restore
#line 93 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                        if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                        <span");
            BeginWriteAttribute("ng-if", " ng-if=\"", 7581, "\"", 7716, 7);
            WriteAttributeValue("", 7589, "bpmsByServiceId[", 7589, 16, true);
#nullable restore
#line 94 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7605, tc.Service.ServiceId, 7605, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7626, "][0].ComponentTypeIconReference", 7626, 31, true);
            WriteAttributeValue(" ", 7657, "||", 7658, 3, true);
            WriteAttributeValue(" ", 7660, "bpmsByServiceId[", 7661, 17, true);
#nullable restore
#line 94 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7677, tc.Service.ServiceId, 7677, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7698, "][0].IconReference", 7698, 18, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"d-inline-block mr-1 align-middle\"");
            BeginWriteAttribute("title", " title=\"", 7758, "\"", 7829, 3);
            WriteAttributeValue("", 7766, "{{bpmsByServiceId[", 7766, 18, true);
#nullable restore
#line 95 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7784, tc.Service.ServiceId, 7784, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7805, "][0].ComponentTypeName}}", 7805, 24, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                            <component-type-icon");
            BeginWriteAttribute("type", " type=\"", 7913, "\"", 7961, 3);
            WriteAttributeValue("", 7920, "bpmsByServiceId[", 7920, 16, true);
#nullable restore
#line 96 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 7936, tc.Service.ServiceId, 7936, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7957, "][0]", 7957, 4, true);
            EndWriteAttribute();
            WriteLiteral(" size=\"16\"></component-type-icon>\r\n                                                        </span>\r\n");
#nullable restore
#line 98 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    {{bpmsByServiceId[");
#nullable restore
#line 99 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                                 Write(tc.Service.ServiceId);

#line default
#line hidden
#nullable disable
            WriteLiteral("][0].Name}}\r\n                                                </a>\r\n");
#nullable restore
#line 101 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            <!-- Service -->\r\n                                            <div class=\"break-word\">\r\n                                                <strong>\r\n                                                    <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", "\r\n                                                        ng-click=\"", 8597, "\"", 8777, 4);
            WriteAttributeValue("", 8665, "scrollTo(\'", 8665, 10, true);
#nullable restore
#line 105 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 8675, string.Format("{0}_{1}_S_{2}", Model.LogDatabaseId, Model.SequenceNo, tc.Service.ServiceId), 8675, 92, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8767, "\',", 8767, 2, true);
            WriteAttributeValue(" ", 8769, "$event)", 8770, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                        ");
#nullable restore
#line 106 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(tc.Service.ArtifactRenamingOrName());

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                                        <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                                    </a>\r\n                                                </strong>\r\n                                                <br />\r\n                                                <i class=\"far fa-cube\"></i>\r\n");
#nullable restore
#line 111 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                if (tc.Service.System != null)
                                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", "\r\n                                                        ng-click=\"", 9389, "\"", 9577, 4);
            WriteAttributeValue("", 9457, "scrollTo(\'", 9457, 10, true);
#nullable restore
#line 113 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 9467, string.Format("{0}_{1}_SYS_{2}", Model.LogDatabaseId, Model.SequenceNo, tc.Service.System.SystemId), 9467, 100, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9567, "\',", 9567, 2, true);
            WriteAttributeValue(" ", 9569, "$event)", 9570, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                        ");
#nullable restore
#line 114 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(tc.Service.System.ArtifactRenamingOrName());

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                                        <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                                    </a>\r\n");
#nullable restore
#line 116 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }
                                                else
                                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    <span class=\"text-black-20\">N/A</span>\r\n");
#nullable restore
#line 119 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            </div>\r\n");
#nullable restore
#line 121 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        }
                                        else
                                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            <div>\r\n                                                <span class=\"text-black-20\">N/A</span>\r\n                                            </div>\r\n");
#nullable restore
#line 126 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        }
                                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                </td>\r\n");
#nullable restore
#line 128 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 if (ViewBag.UseContracts)
                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <td>\r\n");
#nullable restore
#line 130 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        if (tc.Contract != null)
                                        {
                                            var contract = Model.Contracts?.FirstOrDefault(c => c.ContractId == tc.Contract.ContractId);

                                            if (contract != null)
                                                tc.Contract = contract;

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            <div class=\"break-word\">\r\n                                                <strong>\r\n                                                    <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", "\r\n                                                        ng-click=\"", 11048, "\"", 11230, 4);
            WriteAttributeValue("", 11116, "scrollTo(\'", 11116, 10, true);
#nullable restore
#line 137 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 11126, string.Format("{0}_{1}_C_{2}", Model.LogDatabaseId, Model.SequenceNo, tc.Contract.ContractId), 11126, 94, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11220, "\',", 11220, 2, true);
            WriteAttributeValue(" ", 11222, "$event)", 11223, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                        ");
#nullable restore
#line 138 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(tc.Contract.ArtifactRenamingOrName());

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                                        <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                                    </a>\r\n                                                </strong>\r\n                                                <br />\r\n                                                <i class=\"far fa-cube\"></i>\r\n");
#nullable restore
#line 143 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                if (tc.Contract.System != null)
                                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", "\r\n                                                        ng-click=\"", 11844, "\"", 12033, 4);
            WriteAttributeValue("", 11912, "scrollTo(\'", 11912, 10, true);
#nullable restore
#line 145 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 11922, string.Format("{0}_{1}_SYS_{2}", Model.LogDatabaseId, Model.SequenceNo, tc.Contract.System.SystemId), 11922, 101, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 12023, "\',", 12023, 2, true);
            WriteAttributeValue(" ", 12025, "$event)", 12026, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                        ");
#nullable restore
#line 146 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(tc.Contract.System.ArtifactRenamingOrName());

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                                        <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                                    </a>\r\n");
#nullable restore
#line 148 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }
                                                else
                                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    <span class=\"text-black-20\">N/A</span>\r\n");
#nullable restore
#line 151 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                <br />\r\n                                                <i class=\"fa fa-gear\"></i>\r\n");
#nullable restore
#line 154 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                if (tc.Contract.Service != null)
                                                {
                                                    

#line default
#line hidden
#nullable disable
#nullable restore
#line 156 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(tc.Contract.Service.ArtifactRenamingOrName()); 
#nullable restore
#line 157 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }
                                                else
                                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                    <span class=\"text-black-20\">N/A</span>\r\n");
#nullable restore
#line 160 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            </div>\r\n");
#nullable restore
#line 162 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    </td>\r\n");
#nullable restore
#line 164 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <td>\r\n");
#nullable restore
#line 166 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    ICollection<Gallerel.Libraries.Model.Config.Integration>? integrations = null;
                                    var activeScopeValue = "";
                                    var activeArtifactName = "";
                                    if (tc.Service != null)
                                    {
                                        integrations = tc.Service.Integrations;

                                        activeScopeValue = "service:" + tc.Service.ServiceId;
                                        activeArtifactName = tc.Service.ArtifactRenamingOrNameAsString();
                                    }
                                    else if (tc.Contract != null)
                                    {
                                        integrations = tc.Contract.Integrations;

                                        activeScopeValue = "contract:" + tc.Contract.ContractId;
                                        activeArtifactName = tc.Contract.ArtifactRenamingOrNameAsString();
                                    }

                                    if (integrations != null)
                                    {
                                        foreach (var integration in integrations)
                                        {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                <div class=\"break-word\">\r\n");
#nullable restore
#line 193 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                    if (Html.IsPermittedViewLandscape(_scopedSettings.Settings))
                                                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                        <a class=\"btn btn-primary btn-sm float-right\" target=\"_blank\"");
            BeginWriteAttribute("title", " \r\n                                                            title=\"", 14749, "\"", 14917, 13);
            WriteAttributeValue("", 14819, "Open", 14819, 4, true);
            WriteAttributeValue(" ", 14823, "the", 14824, 4, true);
            WriteAttributeValue(" ", 14827, "Landscape", 14828, 10, true);
            WriteAttributeValue(" ", 14837, "view", 14838, 5, true);
            WriteAttributeValue(" ", 14842, "of", 14843, 3, true);
            WriteAttributeValue(" ", 14845, "\'", 14846, 2, true);
#nullable restore
#line 195 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 14847, integration.ArtifactRenamingOrNameAsString(), 14847, 45, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14892, "\',", 14892, 2, true);
            WriteAttributeValue(" ", 14894, "and", 14895, 4, true);
            WriteAttributeValue(" ", 14898, "highlight", 14899, 10, true);
            WriteAttributeValue(" ", 14908, "\'", 14909, 2, true);
#nullable restore
#line 195 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 14910, activeArtifactName, 14910, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14915, "\'.", 14915, 2, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", "\r\n                                                            href=\"", 14918, "\"", 15106, 1);
#nullable restore
#line 196 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 14986, string.Format("{0}/{1}?search={2}", Url.Action("IntegrationLandscape","Repository"), integration.IntegrationId, activeScopeValue), 14986, 120, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\r\n                                                            ><i class=\"far fa-fw fa-map\"></i>\r\n                                                        </a>\r\n");
#nullable restore
#line 198 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                    <strong>\r\n                                                        <a class=\"link-normal-ng-click\"");
            BeginWriteAttribute("ng-click", "\r\n                                                            ng-click=\"", 15470, "\"", 15659, 4);
            WriteAttributeValue("", 15542, "scrollTo(\'", 15542, 10, true);
#nullable restore
#line 200 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 15552, string.Format("{0}_{1}_I_{2}", Model.LogDatabaseId, Model.SequenceNo, integration.IntegrationId), 15552, 97, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15649, "\',", 15649, 2, true);
            WriteAttributeValue(" ", 15651, "$event)", 15652, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                            ");
#nullable restore
#line 201 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                       Write(integration.ArtifactRenamingOrName());

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n                                                            <sub><i class=\"fa fa-anchor\"></i></sub>\r\n                                                        </a>\r\n                                                    </strong>\r\n                                                    <div class=\"clearfix\"></div>\r\n                                                    <br />\r\n                                                </div>\r\n");
#nullable restore
#line 207 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        }
                                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                </td>\r\n                            </tr>\r\n");
#nullable restore
#line 210 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                    </tbody>\r\n                </table>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 215 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable

            WriteLiteral("        <div class=\"card\">\r\n            <div class=\"card-body\">\r\n                No matching Transport Contract is associated with this Log Event.\r\n\r\n");
#nullable restore
#line 220 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                 if (ViewBag.currentUserIsAdministrator && Model.MessageType != null && Model.EndPoint != null)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <span>\r\n                        To ensure proper documentation and traceability, please use the Transport Contract Wizard to create or assign a Transport Contract for the related Service");
#nullable restore
#line 222 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                                                                                                                     Write(ViewBag.UseContracts ? "/Contract" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(".\r\n                        <button");
            BeginWriteAttribute("ng-click", " ng-click=\"", 17039, "\"", 17589, 22);
            WriteAttributeValue("", 17050, "openCreateConnectTransportContractModal(", 17050, 40, true);
            WriteAttributeValue("\r\n                            ", 17090, Model.MessageType.MessageTypeId, 17120, 34, false);
            WriteAttributeValue("", 17154, ",", 17154, 1, true);
            WriteAttributeValue(" ", 17155, "\'", 17156, 2, true);

#line 224 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 17157, Html.JsonSafe(Model.MessageType.Name), 17157, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17195, "\',", 17195, 2, true);
            WriteAttributeValue("\r\n                            ", 17197, Model.EndPoint.EndPointId, 17227, 26, false);
            WriteAttributeValue("", 17253, ",", 17253, 1, true);
            WriteAttributeValue(" ", 17254, "\'", 17255, 2, true);

#line 225 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 17256, Html.JsonSafe(Model.EndPoint.Name), 17256, 35, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17291, "\',", 17291, 2, true);
            WriteAttributeValue(" ", 17293, "\'", 17294, 2, true);

#line 226 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 17295, Html.JsonSafe(Model.EndPoint.URI), 17295, 34, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17329, "\',", 17329, 2, true);
            WriteAttributeValue(" \r\n                            ", 17331, "\'", 17362, 32, true);

#line 227 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 17363, Html.JsonSafe(Model.EndPoint.EndPointType.Name), 17363, 48, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17411, "\',", 17411, 2, true);
            WriteAttributeValue(" \r\n                            ", 17413, "\'", 17444, 32, true);

#line 228 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 17445, Html.JsonSafe(Model.EndPoint.LogAgent != null ? Model.EndPoint.LogAgent.Name : ""), 17445, 77, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17522, "\',", 17522, 2, true);
            WriteAttributeValue("\r\n                            ", 17524, (int)Model.EndPoint.DirectionId, 17554, 34, false);
            WriteAttributeValue("", 17588, ")", 17588, 1, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n                                class=\"btn btn-primary btn-sm\">\r\n                            <i class=\"fa fa-fw fa-plug\"></i> Create/Connect to Transport Contract\r\n                        </button>\r\n                    </span>\r\n");
#nullable restore
#line 232 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("            </div>\r\n        </div>\r\n");
#nullable restore
#line 235 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
    }

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line 238 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
     foreach (var renderType in Html.OrderedActiveParts(_scopedSettings.Settings))
    {
        if (renderType == Gallerel.Libraries.Model.Config.RepositoryTypes.Integration)
        {
            if (Model.Integrations != null && Model.Integrations.Count > 0)
            {
                var i = 0;

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div");
            BeginWriteAttribute("id", " id=\"", 18225, "\"", 18295, 1);
#nullable restore
#line 247 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 18230, string.Format("{0}_{1}_I", Model.LogDatabaseId, Model.SequenceNo), 18230, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"anchor\">\r\n                    <div class=\"card mt-3\">\r\n                        <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                            <span><i class=\"far fa-fw fa-puzzle-piece\"></i> Integrations</span>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n");
#nullable restore
#line 253 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                             foreach (var integration in Model.Integrations)
                            {
#line default
#line hidden
#nullable disable
#nullable restore
#line 254 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 if (++i > 1)
                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <hr class=\"hr-divider\" />\r\n");
#nullable restore
#line 256 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <a class=\"anchor hidden\"");
            BeginWriteAttribute("id", " id=\"", 18972, "\"", 19063, 1);
#nullable restore
#line 257 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 18977, string.Format("{0}_{1}_I_{2}", Model.LogDatabaseId, Model.SequenceNo, integration.IntegrationId), 18977, 86, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></a>\r\n                                <div class=\"clearfix\">\r\n                                    ");
#nullable restore
#line 259 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                               Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("Integration", integration.IntegrationId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n");
#nullable restore
#line 261 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                
                                    Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                                        new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(integration)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 264 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                {
                                    var componentTypeName = string.IsNullOrWhiteSpace(integration.ComponentTypeName) ? "None" : integration.ComponentTypeName;
                                    var componentTypeIconSource = (int)(integration.ComponentTypeIconSource ?? 0);
                                    var componentTypeIconReference = integration.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <div class=\"card mt-2\">\r\n                                        <div class=\"card-header\">\r\n                                            <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                        </div>\r\n                                        <div class=\"card-body\">\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type</label>\r\n                                                <div>\r\n                                                    ");
#nullable restore
#line 275 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line 276 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type Description</label>\r\n                                                <div>");
#nullable restore
#line 281 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(integration.ComponentTypeDescription) ? "N/A" : integration.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-0\">\r\n                                                <label class=\"mb-0\">Category</label>\r\n                                                <div>");
#nullable restore
#line 285 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(integration.ComponentTypeCategory) ? "N/A" : integration.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n");
#nullable restore
#line 289 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 290 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line 296 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            }
        }
        else if (renderType == Gallerel.Libraries.Model.Config.RepositoryTypes.System)
        {
            if (Model.Systems != null && Model.Systems.Count > 0)
            {
                var i = 0;

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div");
            BeginWriteAttribute("id", " id=\"", 22267, "\"", 22339, 1);
#nullable restore
#line 302 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 22272, string.Format("{0}_{1}_SYS", Model.LogDatabaseId, Model.SequenceNo), 22272, 67, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"anchor\">\r\n                    <div class=\"card mt-3\">\r\n                        <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                            <span><i class=\"far fa-fw fa-cube\"></i> Systems</span>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n");
#nullable restore
#line 308 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                             foreach (var system in Model.Systems)
                            {
#line default
#line hidden
#nullable disable
#nullable restore
#line 309 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 if (++i > 1)
                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <hr class=\"hr-divider\" />\r\n");
#nullable restore
#line 311 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <a class=\"anchor hidden\"");
            BeginWriteAttribute("id", " id=\"", 22998, "\"", 23086, 1);
#nullable restore
#line 312 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 23003, string.Format("{0}_{1}_SYS_{2}", Model.LogDatabaseId, Model.SequenceNo, system.SystemId), 23003, 83, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></a>\r\n                                <div class=\"clearfix\">\r\n                                    ");
#nullable restore
#line 314 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                               Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("System", system.SystemId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n");
#nullable restore
#line 316 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                
                                    Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                                        new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(system)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 319 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                {
                                    var c4TypeMap = new Dictionary<int, string>
                                    {
                                        { 0, "None" }, { 1, "Place at Top" }, { 2, "Place at Bottom" }
                                    };
                                    var type = system.C4Type;
                                    var icon = Html.C4TypeIconClass(type);
                                    var label = Html.C4TypeLabel(type);
                                    var pos = c4TypeMap.GetValueOrDefault(system.C4PositionHint, "None");
                                    var componentTypeName = string.IsNullOrWhiteSpace(system.ComponentTypeName) ? "None" : system.ComponentTypeName;
                                    var componentTypeIconSource = (int)(system.ComponentTypeIconSource ?? 0);
                                    var componentTypeIconReference = system.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <div class=\"card mt-2\">\r\n                                        <div class=\"card-header\">\r\n                                            <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                        </div>\r\n                                        <div class=\"card-body\">\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">C4 Type</label>\r\n                                                <div><i");
            BeginWriteAttribute("class", " class=\"", 25178, "\"", 25193, 1);
#nullable restore
#line 334 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 25186, icon, 25186, 7, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 334 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                                                  Write(label);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n");
#nullable restore
#line 336 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                             if (type == 3)
                                            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                                <div class=\"form-group mb-2\">\r\n                                                    <label class=\"mb-0\">Person Role</label>\r\n                                                    <div>");
#nullable restore
#line 339 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                    Write(Html.AngularSafe(string.IsNullOrWhiteSpace(system.C4PersonRole) ? "N/A" : system.C4PersonRole));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                </div>\r\n");
#nullable restore
#line 341 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Position Hint</label>\r\n                                                <div>");
#nullable restore
#line 344 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(pos);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type</label>\r\n                                                <div>\r\n                                                    ");
#nullable restore
#line 348 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line 349 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type Description</label>\r\n                                                <div>");
#nullable restore
#line 354 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(system.ComponentTypeDescription) ? "N/A" : system.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-0\">\r\n                                                <label class=\"mb-0\">Category</label>\r\n                                                <div>");
#nullable restore
#line 358 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(system.ComponentTypeCategory) ? "N/A" : system.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n");
#nullable restore
#line 362 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 363 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line 369 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            }
        }
        else if (renderType == Gallerel.Libraries.Model.Config.RepositoryTypes.Service)
        {
            if (Model.Services != null && Model.Services.Count > 0)
            {
                var i = 0;

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div");
            BeginWriteAttribute("id", " id=\"", 28047, "\"", 28117, 1);
#nullable restore
#line 375 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 28052, string.Format("{0}_{1}_S", Model.LogDatabaseId, Model.SequenceNo), 28052, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"anchor\">\r\n                    <div class=\"card mt-3\">\r\n                        <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                            <span><i class=\"far fa-fw fa-gear\"></i> Services</span>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n");
#nullable restore
#line 381 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                             foreach (var service in Model.Services)
                            {
#line default
#line hidden
#nullable disable
#nullable restore
#line 382 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 if (++i > 1)
                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <hr class=\"hr-divider\" />\r\n");
#nullable restore
#line 384 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <a class=\"anchor hidden\"");
            BeginWriteAttribute("id", " id=\"", 28778, "\"", 28865, 1);
#nullable restore
#line 385 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 28783, string.Format("{0}_{1}_S_{2}", Model.LogDatabaseId, Model.SequenceNo, service.ServiceId), 28783, 82, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></a>\r\n                                <div class=\"clearfix\">\r\n                                    ");
#nullable restore
#line 387 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                               Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("Service", service.ServiceId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n");
#nullable restore
#line 389 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                
                                    Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                                        new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(service)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 392 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                {
                                    var type = service.C4ContainerType;
                                    var icon = Html.C4ContainerTypeIconClass(type);
                                    var label = Html.C4ContainerTypeLabel(type);
                                    var technology = string.IsNullOrWhiteSpace(service.C4Technology) ? "N/A" : service.C4Technology;
                                    var componentTypeName = string.IsNullOrWhiteSpace(service.ComponentTypeName) ? "None" : service.ComponentTypeName;
                                    var componentTypeIconSource = (int)(service.ComponentTypeIconSource ?? 0);
                                    var componentTypeIconReference = service.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <div class=\"card mt-2\">\r\n                                        <div class=\"card-header\">\r\n                                            <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                        </div>\r\n                                        <div class=\"card-body\">\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">C4 Container Type</label>\r\n                                                <div><i");
            BeginWriteAttribute("class", " class=\"", 30755, "\"", 30777, 1);
#nullable restore
#line 403 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 30763, icon, 30763, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 403 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                                                         Write(label);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">C4 Technology</label>\r\n                                                <div>");
#nullable restore
#line 406 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(technology));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type</label>\r\n                                                <div>\r\n                                                    ");
#nullable restore
#line 410 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    ");
#nullable restore
#line 411 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                               Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-2\">\r\n                                                <label class=\"mb-0\">Component Type Description</label>\r\n                                                <div>");
#nullable restore
#line 416 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(service.ComponentTypeDescription) ? "N/A" : service.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                            <div class=\"form-group mb-0\">\r\n                                                <label class=\"mb-0\">Category</label>\r\n                                                <div>");
#nullable restore
#line 420 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                Write(Html.AngularSafe(string.IsNullOrWhiteSpace(service.ComponentTypeCategory) ? "N/A" : service.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n");
#nullable restore
#line 424 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 425 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line 431 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            }
        }
        else if (renderType == Gallerel.Libraries.Model.Config.RepositoryTypes.Contract)
        {
            if (ViewBag.UseContracts && Model.Contracts != null && Model.Contracts.Count > 0)
            {
                var i = 0;

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <div");
            BeginWriteAttribute("id", " id=\"", 33187, "\"", 33257, 1);
#nullable restore
#line 437 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 33192, string.Format("{0}_{1}_C", Model.LogDatabaseId, Model.SequenceNo), 33192, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"anchor\">\r\n                        <div class=\"card mt-3\">\r\n                            <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                                <span><i class=\"far fa-fw fa-handshake\"></i> Contracts</span>\r\n                            </div>\r\n                            <div class=\"card-body\">\r\n");
#nullable restore
#line 443 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                 foreach (var contract in Model.Contracts)
                                {
#line default
#line hidden
#nullable disable
#nullable restore
#line 444 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                     if (++i > 1)
                                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                        <hr class=\"hr-divider\" />\r\n");
#nullable restore
#line 446 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <a class=\"anchor hidden\"");
            BeginWriteAttribute("id", " id=\"", 33973, "\"", 34061, 1);
#nullable restore
#line 447 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 33978, string.Format("{0}_{1}_C_{2}", Model.LogDatabaseId, Model.SequenceNo, contract.ContractId), 33978, 83, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></a>\r\n                                    <div class=\"clearfix\">\r\n                                        ");
#nullable restore
#line 449 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                   Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("Contract", contract.ContractId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n");
#nullable restore
#line 451 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    
                                        Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                                            new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(contract)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 454 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                                    {
                                        var componentTypeName = string.IsNullOrWhiteSpace(contract.ComponentTypeName) ? "None" : contract.ComponentTypeName;
                                        var componentTypeIconSource = (int)(contract.ComponentTypeIconSource ?? 0);
                                        var componentTypeIconReference = contract.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                                        <div class=\"card mt-2\">\r\n                                            <div class=\"card-header\">\r\n                                                <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                            </div>\r\n                                            <div class=\"card-body\">\r\n                                                <div class=\"form-group mb-2\">\r\n                                                    <label class=\"mb-0\">Component Type</label>\r\n                                                    <div>\r\n                                                        ");
#nullable restore
#line 463 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                        ");
#nullable restore
#line 464 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                   Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                                    </div>\r\n                                                </div>\r\n                                                <div class=\"form-group mb-2\">\r\n                                                    <label class=\"mb-0\">Component Type Description</label>\r\n                                                    <div>");
#nullable restore
#line 469 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                    Write(Html.AngularSafe(string.IsNullOrWhiteSpace(contract.ComponentTypeDescription) ? "N/A" : contract.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                </div>\r\n                                                <div class=\"form-group mb-0\">\r\n                                                    <label class=\"mb-0\">Category</label>\r\n                                                    <div>");
#nullable restore
#line 473 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                    Write(Html.AngularSafe(string.IsNullOrWhiteSpace(contract.ComponentTypeCategory) ? "N/A" : contract.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                                </div>\r\n                                            </div>\r\n                                        </div>\r\n");
#nullable restore
#line 477 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 478 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line 483 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            }
        }
    }


#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    <div");
            BeginWriteAttribute("id", " id=\"", 37206, "\"", 37277, 1);
#nullable restore
#line 487 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 37211, string.Format("{0}_{1}_TC", Model.LogDatabaseId, Model.SequenceNo), 37211, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"anchor\">\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 37308, "\"", 37364, 1);
#nullable restore
#line 488 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 37316, hasTransportContractCard ? "card mt-3" : null, 37316, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 489 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            if (hasTransportContractCard)
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n");
#nullable restore
#line 491 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    if (linkedTransportContracts.Count == 1)
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <span><i class=\"far fa-fw fa-microchip\"></i> Transport Contract <strong>");
#nullable restore
#line 492 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                                                                                                        Write(Html.AngularSafe(linkedTransportContracts[0].Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong></span>\r\n                        <span>\r\n                            ");
#nullable restore
#line 494 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("TransportContract", linkedTransportContracts[0].TransportContractId!.Value.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </span>\r\n");
#nullable restore
#line 496 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <span><i class=\"far fa-fw fa-microchip\"></i> Transport Contracts</span>\r\n");
#nullable restore
#line 499 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                </div>\r\n");
#nullable restore
#line 501 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div");
            BeginWriteAttribute("class", " class=\"", 38330, "\"", 38391, 1);
#nullable restore
#line 502 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
WriteAttributeValue("", 38338, hasTransportContractCard ? "card-body pt-0" : null, 38338, 53, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 503 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
            if (hasTransportContractCard && linkedTransportContracts.Count > 1)
            {
                foreach (var tc in linkedTransportContracts)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <div class=\"clearfix mt-2\">\r\n                            ");
#nullable restore
#line 506 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("TransportContract", tc.TransportContractId!.Value.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            <strong>");
#nullable restore
#line 507 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                              Write(Html.AngularSafe(tc.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong>\r\n                        </div>\r\n");
#nullable restore
#line 509 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                }
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div class=\"row\">\r\n        <div class=\"col-12 col-md-6 mt-3\">\r\n            <div class=\"card\">\r\n                <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                    <span><i class=\"far fa-fw fa-file\"></i> Message Type</span>\r\n");
#nullable restore
#line 515 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    if (Model.MessageType != null)
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <span>\r\n                            ");
#nullable restore
#line 517 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("MessageType", Model.MessageType.MessageTypeId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </span>\r\n");
#nullable restore
#line 519 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                </div>\r\n                <div class=\"card-body\">\r\n");
#nullable restore
#line 522 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    if (Model.MessageType != null)
                    {
                        

#line default
#line hidden
#nullable disable
#nullable restore
#line 524 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                   Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                            new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(Model.MessageType)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 525 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                        if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                        {
                            var componentTypeName = string.IsNullOrWhiteSpace(Model.MessageType.ComponentTypeName) ? "None" : Model.MessageType.ComponentTypeName;
                            var componentTypeIconSource = (int)(Model.MessageType.ComponentTypeIconSource ?? 0);
                            var componentTypeIconReference = Model.MessageType.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <div class=\"card mt-2\">\r\n                                <div class=\"card-header\">\r\n                                    <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                </div>\r\n                                <div class=\"card-body\">\r\n                                    <div class=\"form-group mb-2\">\r\n                                        <label class=\"mb-0\">Component Type</label>\r\n                                        <div>\r\n                                            ");
#nullable restore
#line 534 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                       Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                            ");
#nullable restore
#line 535 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                       Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                    <div class=\"form-group mb-2\">\r\n                                        <label class=\"mb-0\">Component Type Description</label>\r\n                                        <div>");
#nullable restore
#line 540 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        Write(Html.AngularSafe(string.IsNullOrWhiteSpace(Model.MessageType.ComponentTypeDescription) ? "N/A" : Model.MessageType.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                    </div>\r\n                                    <div class=\"form-group mb-0\">\r\n                                        <label class=\"mb-0\">Category</label>\r\n                                        <div>");
#nullable restore
#line 544 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        Write(Html.AngularSafe(string.IsNullOrWhiteSpace(Model.MessageType.ComponentTypeCategory) ? "N/A" : Model.MessageType.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n");
#nullable restore
#line 548 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 549 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n        <div class=\"col-12 col-md-6 mt-3\">\r\n            <div class=\"card\">\r\n                <div class=\"card-header d-flex justify-content-between align-items-center\">\r\n                    <span><i class=\"far fa-fw fa-right-to-bracket\"></i> End Point</span>\r\n");
#nullable restore
#line 556 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    if (Model.EndPoint != null)
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <span>\r\n                            ");
#nullable restore
#line 558 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                       Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("EndPoint", Model.EndPoint.EndPointId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </span>\r\n");
#nullable restore
#line 560 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                </div>\r\n                <div class=\"card-body\">\r\n");
#nullable restore
#line 563 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    if (Model.EndPoint != null)
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 565 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                   Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel",
                            new Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel(Model.EndPoint)));

#line default
#line hidden
#nullable disable
#nullable restore
#line 566 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                           if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify))
                           {
                               var p = Model.EndPoint;
                               var componentTypeName = string.IsNullOrWhiteSpace(p.ComponentTypeName) ? "None" : p.ComponentTypeName;
                               var componentTypeIconSource = (int)(p.ComponentTypeIconSource ?? 0);
                               var componentTypeIconReference = p.ComponentTypeIconReference ?? "";

#line default
#line hidden
#nullable disable

            WriteLiteral("                            <div class=\"card mt-2\">\r\n                                <div class=\"card-header\">\r\n                                    <i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n                                </div>\r\n                                <div class=\"card-body\">\r\n                                    <div class=\"form-group mb-2\">\r\n                                        <label class=\"mb-0\">Component Type</label>\r\n                                        <div>\r\n                                            ");
#nullable restore
#line 575 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                       Write(Html.Raw(Gallerel.Libraries.Core.ComponentTypeIconHtml.Build((Gallerel.Libraries.Model.Config.Types.IconSourceType)componentTypeIconSource, componentTypeIconReference, Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                            ");
#nullable restore
#line 576 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                       Write(Html.AngularSafe(componentTypeName));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                    <div class=\"form-group mb-2\">\r\n                                        <label class=\"mb-0\">Component Type Description</label>\r\n                                        <div>");
#nullable restore
#line 581 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        Write(Html.AngularSafe(string.IsNullOrWhiteSpace(p.ComponentTypeDescription) ? "N/A" : p.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                    </div>\r\n                                    <div class=\"form-group mb-0\">\r\n                                        <label class=\"mb-0\">Category</label>\r\n                                        <div>");
#nullable restore
#line 585 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                                        Write(Html.AngularSafe(string.IsNullOrWhiteSpace(p.ComponentTypeCategory) ? "N/A" : p.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n");
#nullable restore
#line 589 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 590 "/home/vsts_gallerel/Gallerel.WebClientCore/Views/Shared/Log/FlowEvent/FlowEventRepositoryTab.cshtml"
                    }

#line default
#line hidden
#nullable disable

            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
