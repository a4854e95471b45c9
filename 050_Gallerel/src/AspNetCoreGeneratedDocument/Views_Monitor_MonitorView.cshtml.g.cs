#pragma warning disable 1591

#pragma warning disable 0414

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Widget;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Monitor/MonitorView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Monitor_MonitorView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MonitorViewDetailsViewModel>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            ViewBag.Title = $"{Model.MonitorView.Name} - Monitor View";
            Layout = "~/Views/Shared/_Layout.cshtml";
            WriteLiteral("\r\n<div class=\"monitorView\" ng-controller=\"monitorViewController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 319, "\"", 664, 11);
            WriteAttributeValue("", 329, "init(", 329, 5, true);
            WriteAttributeValue("", 334, ViewBag.MonitorViewId, 334, 22, false);
            WriteAttributeValue("", 356, ",", 356, 1, true);
            WriteAttributeValue(" ", 357, Html.JsonTrueFalse((object)ViewBag.currentUserIsAdministrator), 358, 63, false);
            WriteAttributeValue("", 421, ",", 421, 1, true);
            WriteAttributeValue(" ", 422, Model.MonitorView.IsPermitted(PermissionObjectTypes.UpdateAllRows).ToString().ToLower(), 423, 151, false);
            WriteAttributeValue("", 574, ",", 574, 1, true);
            WriteAttributeValue(" ", 575, new global::Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                PushWriter(__razor_attribute_value_writer);
                WriteLiteral(Model.HistoryFilters);
                PopWriter();
            }
            ), 576, 40, false);
            WriteAttributeValue("", 616, ",", 616, 1, true);
            WriteAttributeValue(" ", 617, new global::Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                PushWriter(__razor_attribute_value_writer);
                WriteLiteral(Model.NotificationsFields);
                PopWriter();
            }
            ), 618, 45, false);
            WriteAttributeValue("", 663, ")", 663, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"page-title-flex mb-3\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-display\"></i> ");
            Write(Html.AngularSafe(Model.MonitorView.Name));
            WriteLiteral("\r\n            <div class=\"small text-nowrap d-flex\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 883, "\"", 966, 1);
            WriteAttributeValue("", 893, string.IsNullOrEmpty(Model.MonitorView.Description) ? "false" : "true", 893, 73, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <div class=\"d-inline align-top mr-2\">\r\n                    <i class=\"far fa-fw fa-quote-right\"></i>\r\n                </div>\r\n                <div valrito-line-limit=\"2\" valrito-limit=\"200\" valrito-read-more>");
            Write(Html.AngularSafe(Model.MonitorView.Description));
            WriteLiteral("</div>\r\n            </div>\r\n            <div class=\"small\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 1290, "\"", 1369, 1);
            WriteAttributeValue("", 1300, string.IsNullOrEmpty(Model.MonitorView.WebSite) ? "false" : "true", 1300, 69, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <i class=\"far fa-fw fa-globe\"></i> \r\n                <a");
            BeginWriteAttribute("href", " href=\"", 1444, "\"", 1504, 1);
            WriteAttributeValue("", 1451, Html.AngularSafeAttribute(Model.MonitorView.WebSite), 1451, 53, false);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n                    ");
            Write(Html.AngularSafe(Model.MonitorView.WebSite));
            WriteLiteral(" \r\n                    <sup><i class=\"far fa-w-16 fa-arrow-up-right-from-square\"></i></sup>\r\n                </a>\r\n            </div>\r\n            ");
            Write(Model.MonitorView.FormatTags("small"));
            WriteLiteral("\r\n        </div>\r\n");
            if (ViewBag.currentUserIsAdministrator)
            {
            WriteLiteral(@"            <div class=""page-btn-toolbar"" n-compact-toolbar>
                <div class=""btn-group"">
                    <button class=""btn btn-primary"" ng-click=""syncMonitorAgents()"" ng-disabled=""unfilteredNumberOfResources==0"" title=""Sync all Monitoring Agents now"">
                        <i class=""fa fa-fw fa-arrow-right-arrow-left""></i><span class=""n-btn-label""> Sync All</span>
                    </button>
                    <button class=""btn btn-primary dropdown-toggle"" style=""padding-right: 24px;"" data-toggle=""dropdown"" title=""Sync selected Monitoring Agent now"" ng-click=""loadMonitorAgentInMonitorView(null, $event)""></button>
                    <div class=""dropdown-menu dropdown-menu-right"">
                        <h6 class=""dropdown-header dropdown-header-inline-separator"">
                            <div class=""dropdown-header-container"">
                                Monitoring Agents to sync
                            </div>
                        </h6>
                       ");
            WriteLiteral(" <a class=\"dropdown-item dropdown-item-link\" ng-repeat=\"monitorAgent in monitorAgentsInMonitorView\" title=\"Sync {{monitorAgent.Name}} now&#10;--------------{{monitorAgent.Description}}{{'\\r\\n\\r\\n--------------\\r\\nEnvironment: ' + monitorAgent.Environment + '\\r\\nAgent Type: ' + (monitorAgent.AgentType==null?'Unknown/Old':monitorAgent.AgentType) + '\\r\\nVersion: ' + monitorAgent.Version + '\\r\\nServer: ' + monitorAgent.Server}}\" ng-click=\"syncMonitorAgent(monitorAgent.MonitorAgentId, monitorAgent.Name)\"><span><i class=\"far fa-fw fa-monitor-waveform\"></i></span> {{monitorAgent.Name}}</a>\r\n                    </div>\r\n                </div>\r\n                <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 3552, "\"", 3630, 1);
            WriteAttributeValue("", 3559, Url.Action("MonitorView", "Admin", new {id = ViewBag.MonitorViewId}), 3559, 71, false);
            EndWriteAttribute();
            WriteLiteral(" title=\"Edit Monitor View\">\r\n                    <i class=\"far fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit Monitor View</span>\r\n                </a>\r\n            </div>\r\n");
            }
            WriteLiteral("    </div>\r\n\r\n");
    if (Model.MonitorView.IsPermitted(PermissionObjectTypes.GetAllRowsFromView))
    {
       Write(await Html.PartialAsync("Modals/RemoteActionModal", new MonitoringAgentModal { ModalId = "RemoteActionModal", AriaLabelledBy = "remoteActionModal", Title = "{{manager.title}}", JSManager = "remoteActionManager", NgModel = "manager.resource" }));
    }

    if (Model.MonitorView.IsPermitted(PermissionObjectTypes.ViewMetricsContinuously))
    {
       Write(await Html.PartialAsync("Modals/ResourceMetricsModal", new MonitoringAgentModal { ModalId = "ResourceMetricsModal", AriaLabelledBy = "resourceMetricsModal", Title = "Metrics for '{{manager.resource.Name}}'", JSManager = "metricsManager", NgModel = "manager.resource", Icon = "<i class=\"far fa-fw fa-fw fa-chart-user\"></i>"}));
    }

    if (ViewBag.currentUserIsAdministrator)
    {
       Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalExcludeFromMonitorView", AriaLabelledBy = "confirmModalExcludeFromMonitorView", Title = "Confirm intent to Exclude", Text = $"Are you sure you want to Exclude the <span ng-show='selectedResources.length>1'><strong>{{{{selectedResources.length}}}} selected Resources</strong></span> <span ng-show='selectedResources.length==1'><strong>{{{{selectedResources[0].Name}}}}</strong> Resource</span> from the <strong>{Model.MonitorView.Name.Text()}</strong> Monitor View?", YesClick = "excludeResourceFromMonitorView()" } ));
    }
            WriteLiteral("    \r\n");
    if (ViewBag.DashboardIFrame)
    {
       Write(await Html.PartialAsync("Widgets/PluginIFrameWidget", Model.MonitorView.MonitorViewId));
    }
            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Widgets/MonitorViewNotificationsWidget", new WidgetMonitorViewNotifications { MonitorViewId = Model.MonitorView.MonitorViewId }));
            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCallsNotifications" }));
            WriteLiteral("\r\n\r\n    <div class=\"card mb-3\">\r\n        <div class=\"card-header\">\r\n            <nav>\r\n                <div class=\"nav nav-tabs card-header-tabs\">\r\n                    <a class=\"nav-item nav-link active bg-dark-active\" \r\n\t\t\t\t\t   data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 6711, "\"", 6749, 2);
            WriteAttributeValue("", 6718, "#liveTab_", 6718, 9, true);
            WriteAttributeValue("", 6727, ViewBag.MonitorViewId, 6727, 22, false);
            EndWriteAttribute();
            WriteLiteral(@">
						<i class=""fas fa-heart-pulse text-danger""></i> Live Monitor
					</a>
");
                    if (Model.MonitorView.IsPermitted(PermissionObjectTypes.UpdateAllRows))
                    {
            WriteLiteral("                        <a class=\"nav-item nav-link bg-dark-active\" \r\n\t\t\t\t\t\t   data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 7107, "\"", 7159, 2);
            WriteAttributeValue("", 7114, "#monitorViewHistoryTab_", 7114, 23, true);
            WriteAttributeValue("", 7137, ViewBag.MonitorViewId, 7137, 22, false);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t   ng-click=\"showMonitorViewHistoryTable()\">\r\n\t\t\t\t\t\t\t<i class=\"fas fa-clock-rotate-left\"></i> Monitor View History\r\n\t\t\t\t\t\t</a>\r\n                        <a class=\"nav-item nav-link bg-dark-active\" \r\n\t\t\t\t\t\t   data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 7393, "\"", 7442, 2);
            WriteAttributeValue("", 7400, "#resourceHistoryTab_", 7400, 20, true);
            WriteAttributeValue("", 7420, ViewBag.MonitorViewId, 7420, 22, false);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t   ng-click=\"showResourceHistoryTable()\">\r\n\t\t\t\t\t\t\t<i class=\"fas fa-clock-rotate-left\"></i> Resource History\r\n\t\t\t\t\t\t</a>\r\n");
                    }
                    if (Model.MonitorView.IsPermitted(PermissionObjectTypes.GetAllIntegrationRowsFromView) && Html.IsPermitted(PermissionObjectTypes.ViewIntegration, _scopedSettings.Settings) && Model.MonitorView.Integrations != null && Model.MonitorView.Integrations.Count > 0)
                    {
            WriteLiteral("                        <a class=\"nav-item nav-link bg-light-active\" \r\n\t\t\t\t\t\t   data-toggle=\"tab\"");
            BeginWriteAttribute("href", " \r\n\t\t\t\t\t\t   href=\"", 8123, "\"", 8178, 2);
            WriteAttributeValue("", 8141, "#repositoryTab_", 8141, 15, true);
            WriteAttributeValue("", 8156, ViewBag.MonitorViewId, 8156, 22, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", " \r\n\t\t\t\t\t\t   ng-click=\"", 8179, "\"", 8346, 5);
            WriteAttributeValue("", 8201, "showRepositoryModel(", 8201, 20, true);
            WriteAttributeValue("", 8221, Model.MonitorView.Integrations[0].IntegrationId.Value, 8221, 54, false);
            WriteAttributeValue("", 8275, ",", 8275, 1, true);
            WriteAttributeValue(" ", 8276, Html.Raw(Model.MonitorView.Integrations.Count > 1 ? "true" : "false"), 8277, 68, false);
            WriteAttributeValue("", 8345, ")", 8345, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                            <i class=\"fal fa-sitemap\"></i> Repository Model ");
                                        if (Model.MonitorView.Integrations.Count > 1)
                                        {
            WriteLiteral("<span>(");
            Write(Model.MonitorView.Integrations.Count);
            WriteLiteral(")</span>");
                                        }
            WriteLiteral("                        </a>\r\n");
                    }
                    if (Model.MonitorView.Alarms != null && Model.MonitorView.Alarms.Count > 0 && ViewBag.currentUserIsAdministrator)
                    {
            WriteLiteral("                        <a class=\"nav-item nav-link bg-dark-active\" \r\n\t\t\t\t\t\t   data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 8866, "\"", 8913, 2);
            WriteAttributeValue("", 8873, "#notificationsTab_", 8873, 18, true);
            WriteAttributeValue("", 8891, ViewBag.MonitorViewId, 8891, 22, false);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t   ng-click=\"showDistributedNotificationsTable()\">\r\n\t\t\t\t\t\t\t<i class=\"fas fa-bullhorn\"></i> Distributed Notifications\r\n\t\t\t\t\t\t</a>\r\n");
                    }
            WriteLiteral("                </div>\r\n            </nav>\r\n        </div>\r\n\r\n        <div class=\"tab-content\">\r\n            ");
            Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewLiveTab"));
            WriteLiteral("\r\n");
            if(Model.MonitorView.IsPermitted(PermissionObjectTypes.UpdateAllRows))
            {
               Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewHistoryTab"));
               Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewResourceHistoryTab"));
            }
            if (Model.MonitorView.IsPermitted(PermissionObjectTypes.GetAllIntegrationRowsFromView) && Html.IsPermitted(PermissionObjectTypes.ViewIntegration, _scopedSettings.Settings) && Model.MonitorView.Integrations != null && Model.MonitorView.Integrations.Count > 0)
            {
               Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewRepositoryTab"));
            }
            if (Model.MonitorView.Alarms != null && Model.MonitorView.Alarms.Count > 0 && ViewBag.currentUserIsAdministrator)
            {
               Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewDistributedNotificationsTab", new MonitorViewDistributedNotificationsTab { TabId = ViewBag.MonitorViewId.ToString() }));
            }
            WriteLiteral("        </div>\r\n    </div>\r\n</div>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<MonitorViewDetailsViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
