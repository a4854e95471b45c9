/*
 * The detail view of one BizTalk application, read from the catalog of the management database.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Builds the view model of one application from a single catalog read. The source manager is
    /// used only for the group name.
    /// </summary>
    public class ApplicationHelper : BaseHelper
    {
        private readonly SourceManager _sourceManager;

        internal ApplicationHelper(ref IServiceSettings settings, SourceManager sourceManager) : base(ref settings, "ApplicationHelper")
        {
            _sourceManager = sourceManager;
        }

        internal ApplicationViewModel Action_ApplicationDetails(string resourceName, string categoryName, string applicationName, string activeTab)
        {
            // Every count and the orchestration list are materialized before the method returns,
            // so nothing reads the catalog after it is disposed.
            using var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString };
            // A blank applicationName falls back to resourceName. Each later use is null-guarded,
            // so an application not found yields zero counts, and Name then falls back to
            // applicationName itself.
            var application = catalog.Applications[string.IsNullOrWhiteSpace(applicationName) ? resourceName : applicationName];

            var orchestrations = application?.Orchestrations.ToList() ?? new List<BtsOrchestration>();
            var receiveLocations = application?.ReceivePorts.SelectMany(rp => rp.ReceiveLocations).ToList() ?? new List<ReceiveLocation>();
            var sendPorts = application?.SendPorts.ToList() ?? new List<SendPort>();
            // All() is true on an empty list. An application with no orchestrations, receive
            // locations or send ports is therefore reported as "Started", with its Start action
            // disabled.
            var running = orchestrations.All(o => o.Status == OrchestrationStatus.Started) && receiveLocations.All(rl => rl.Enable) && sendPorts.All(sp => sp.Status == PortStatus.Started);

            // Only the exact value "Tracking" selects the tracking tab; any other value, null
            // included, selects details. The Stop action is never disabled here, and receive ports
            // and properties are left empty.
            return new ApplicationViewModel
            {
                Name = application?.Name ?? applicationName,
                Description = application?.Description,
                CategoryName = categoryName,
                GroupName = _sourceManager?.BizTalkGroupName,
                ActiveTabDetails = activeTab == "Tracking" ? string.Empty : "active",
                ActiveTabTracking = activeTab == "Tracking" ? "active" : string.Empty,
                NumberOfOrchestrations = orchestrations.Count,
                NumberOfReceivePorts = application?.ReceivePorts.Count ?? 0,
                NumberOfReceiveLocations = receiveLocations.Count,
                NumberOfSendPorts = sendPorts.Count,
                NumberOfSchemas = application?.Schemas.Count ?? 0,
                NumberOfPipelines = application?.Pipelines.Count ?? 0,
                Status = running ? "Started" : "Partially started",
                StatusIcon = running ? "fa-check-square text-success" : "fa-triangle-exclamation text-warning",
                ActionStartDisabled = running ? " disabled=\"disabled\"" : string.Empty,
                ActionStopDisabled = string.Empty,
                OrchestrationsViewModel = orchestrations.Select(o => new OrchestrationViewModel { Name = o.FullName, Description = o.Description, Status = (int)o.Status, StatusString = o.Status.ToString() }).ToList(),
                ReceivePortsViewModel = new List<ReceivePortViewModel>(),
                Properties = new List<PropertyObject>()
            };
        }
    }
}
