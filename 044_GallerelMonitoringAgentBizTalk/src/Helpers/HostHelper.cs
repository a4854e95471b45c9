/*
 * The detail views of one artifact of the BizTalk group (receive location, send port, send port
 * group, orchestration, host instance, the group itself), the configuration overview and the
 * running state of hosts. Artifacts are read through the source manager's connector (the
 * management database) and the catalog; host instances are the Windows services BTSSvc$Host on
 * their servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Microsoft.BizTalk.ExplorerOM;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Windows.Services;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Each action turns one BizTalk artifact into its view model. Some copy the connector's model
    /// through As&lt;T&gt;, some read the catalog, and host instances query their Windows service.
    /// The HTML disabled attributes of the action buttons are derived from the artifact's status.
    /// </summary>
    public class HostHelper : BaseHelper
    {
        /// <summary>
        /// Optional. GroupName and the host-instance audit guard against null, but the other
        /// actions dereference it directly and so need a source manager.
        /// </summary>
        private readonly SourceManager _sourceManager;

        internal HostHelper(ref IServiceSettings settings, SourceManager sourceManager = null) : base(ref settings, "HostHelper")
        {
            _sourceManager = sourceManager;
        }

        /// <summary>
        /// Null when the helper was built without a source manager.
        /// </summary>
        private string GroupName => _sourceManager?.BizTalkGroupName;

        /// <summary>
        /// Copies the connector's model into its view model, which extends it.
        /// </summary>
        private static T As<T>(object model) where T : new() => model == null ? new T() : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(model));

        /// <summary>
        /// Returns the attribute text for an unavailable action and an empty string for an
        /// available one, e.g. Disabled(false) gives " disabled=\"disabled\"".
        /// </summary>
        private static string Disabled(bool enabled) => enabled ? string.Empty : " disabled=\"disabled\"";

        internal ReceiveLocationViewModel Action_ReceiveLocationDetails(string applicationName, string categoryName, string resourceName, string activeTab)
        {
            // The JSON round trip copies only properties whose names match the view model. A null
            // model from the connector gives a view model with default values.
            var viewModel = As<ReceiveLocationViewModel>(_sourceManager.Connector.SelectReceiveLocation(resourceName));
            viewModel.GroupName = GroupName;
            viewModel.ActiveTabReceiveLocation = activeTab == "Tracking" ? string.Empty : "active";
            viewModel.ActiveTabTracking = activeTab == "Tracking" ? "active" : string.Empty;
            // An enabled location gets its Enable button disabled; a disabled location gets its
            // Disable button disabled.
            viewModel.ActionEnableDisabled = Disabled(!viewModel.Enabled);
            viewModel.ActionDisableDisabled = Disabled(viewModel.Enabled);
            viewModel.EndPointsHrefQuery = BuildEndpointsHrefQuery(resourceName);
            return viewModel;
        }

        internal SendPortViewModel Action_SendPortDetails(string applicationName, string categoryName, string resourceName, string activeTab)
        {
            var viewModel = As<SendPortViewModel>(_sourceManager.Connector.SelectSendPort(resourceName));
            viewModel.GroupName = GroupName;
            viewModel.ActiveTabSendPort = activeTab == "Tracking" ? string.Empty : "active";
            viewModel.ActiveTabTracking = activeTab == "Tracking" ? "active" : string.Empty;
            // For a Started port, Start is disabled and Stop is available. Enlist is available
            // only while the port is Bound, and Unenlist only while it is not.
            viewModel.ActionStartDisabled = Disabled(viewModel.PortStatus != (int)PortStatus.Started);
            viewModel.ActionStopDisabled = Disabled(viewModel.PortStatus == (int)PortStatus.Started);
            viewModel.ActionEnlistDisabled = Disabled(viewModel.PortStatus == (int)PortStatus.Bound);
            viewModel.ActionUnenlistDisabled = Disabled(viewModel.PortStatus != (int)PortStatus.Bound);
            viewModel.EndPointsHrefQuery = BuildEndpointsHrefQuery(resourceName);
            return viewModel;
        }

        internal SendPortGroupViewModel Action_SendPortGroupDetails(string applicationName, string categoryName, string resourceName)
        {
            // The filter list is built while the catalog is open, because GetFilterListFromXML
            // reads catalog.ReceivePorts.
            using var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString };
            // A group not found is shown as Bound, with no description and no filters.
            var group = catalog.SendPortGroups[resourceName];

            var viewModel = new SendPortGroupViewModel
            {
                Name = resourceName,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                GroupName = GroupName,
                Description = group?.Description,
                PortStatus = (int)(group?.Status ?? PortStatus.Bound),
                Status = (group?.Status ?? PortStatus.Bound).ToString(),
                ActiveTabSendPortGroup = "active",
                Filters = string.IsNullOrWhiteSpace(group?.Filter) ? new List<Models.BizTalk.FilterProperty>() : PortHelper.GetFilterListFromXML(group.Filter, catalog.ReceivePorts),
                Properties = new List<PropertyObject>()
            };
            // Same Start and Stop rule as for a send port.
            viewModel.ActionStartDisabled = Disabled(viewModel.PortStatus != (int)PortStatus.Started);
            viewModel.ActionStopDisabled = Disabled(viewModel.PortStatus == (int)PortStatus.Started);
            return viewModel;
        }

        internal OrchestrationViewModel Action_OrchestrationDetails(string applicationName, string categoryName, string resourceName, string activeTab)
        {
            using var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString };
            // An orchestration not found is shown as Unenlisted under resourceName.
            var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalog, resourceName, applicationName);

            var viewModel = new OrchestrationViewModel
            {
                Name = orchestration?.FullName ?? resourceName,
                Description = orchestration?.Description,
                AssemblyQualifiedName = orchestration?.AssemblyQualifiedName,
                Status = (int)(orchestration?.Status ?? OrchestrationStatus.Unenlisted),
                StatusString = (orchestration?.Status ?? OrchestrationStatus.Unenlisted).ToString(),
                HostName = orchestration?.Host?.Name,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                GroupName = GroupName,
                ActiveTabDetails = activeTab == "Tracking" ? string.Empty : "active",
                ActiveTabTracking = activeTab == "Tracking" ? "active" : string.Empty,
                Properties = new List<PropertyObject>()
            };
            // Example: an Unenlisted orchestration can be started and enlisted but not stopped or
            // unenlisted. A Started one can be stopped and unenlisted but not started.
            viewModel.ActionStartEnabled = viewModel.Status != (int)OrchestrationStatus.Started;
            viewModel.ActionStopEnabled = viewModel.Status == (int)OrchestrationStatus.Started;
            viewModel.ActionEnlistEnabled = viewModel.Status == (int)OrchestrationStatus.Unenlisted;
            viewModel.ActionUnenlistEnabled = viewModel.Status != (int)OrchestrationStatus.Unenlisted;
            // The attribute strings mirror the four flags above.
            viewModel.ActionStartDisabled = Disabled(viewModel.ActionStartEnabled);
            viewModel.ActionStopDisabled = Disabled(viewModel.ActionStopEnabled);
            viewModel.ActionEnlistDisabled = Disabled(viewModel.ActionEnlistEnabled);
            viewModel.ActionUnenlistDisabled = Disabled(viewModel.ActionUnenlistEnabled);
            return viewModel;
        }

        /// <summary>
        /// A host instance is named "Host@Server"; its state is that of the Windows service
        /// BTSSvc$Host on the server.
        /// </summary>
        internal HostViewModel Action_HostInstanceDetails(string resourceName, string categoryName)
        {
            // "Host@Server" splits into Name Host and Server Server. A name without '@' gets an
            // empty Server, a null name gets an empty Name, and parts after a second '@' are
            // ignored.
            var parts = (resourceName ?? string.Empty).Split('@');
            var viewModel = new HostViewModel { Name = parts[0], Server = parts.Length > 1 ? parts[1] : string.Empty };

            try
            {
                // The instance's state is read from the Windows service "BTSSvc$" plus the host
                // name, on the given server.
                var status = WindowsServices.GetServiceStatus("BTSSvc$" + viewModel.Name, viewModel.Server);
                viewModel.Status = status.ToString();
                viewModel.StatusIcon = status == ServiceControllerStatus.Running ? "fa-check-square text-success" : "fa-times-circle text-danger";
            }
            catch (Exception ex)
            {
                // Any failure to query the service yields "Unknown" and a warning. The method then
                // continues with the audit fields.
                viewModel.Status = "Unknown";
                viewModel.StatusIcon = "fa-times-hexagon text-dark";
                LogWarning($"Could not read the state of host instance '{resourceName}': {ex.Message}");
            }

            // The audit is read only when the Monitoring database and auditing are both on and a
            // connector exists. It is looked up with an empty application name.
            var audit = _settings.UseMonitorAgentDatabase && _settings.AuditIsEnabled ? _sourceManager?.Connector?.GetHostInstanceLastAudit(resourceName, string.Empty) : null;
            viewModel.IsAuditEnabled = _settings.AuditIsEnabled;
            // "o" is the round-trip ISO 8601 format. Without an audit, all three fields stay null.
            viewModel.AuditLastModified = audit?.Created.ToString("o");
            viewModel.AuditLastModifiedBy = audit?.CreatedBy;
            viewModel.AuditLastOperation = audit?.Operation;
            return viewModel;
        }

        internal GroupViewModel Action_GroupDetails(Libraries.Contracts.DataContracts.Application application, string categoryName, string resourceName)
        {
            // Fields of the connector's group information are copied by name. Only the category,
            // resource name, description and date strings are set here.
            var viewModel = As<GroupViewModel>(_sourceManager.Connector.GetExtendedGroupInformation());
            viewModel.CategoryName = categoryName;
            viewModel.ResourceName = resourceName;
            viewModel.Description = application?.Description;
            // Three renderings of one date: ISO round-trip, UTC via ToUniversalTime (which treats
            // an Unspecified date as local), and the default local format.
            viewModel.DateModifiedIso = viewModel.DateModified.ToString("o");
            viewModel.DateModifiedUTC = viewModel.DateModified.ToUniversalTime().ToString();
            viewModel.DateModifiedFormatted = viewModel.DateModified.ToString();
            return viewModel;
        }

        /// <summary>
        /// The hosts of the group with their instances' last audited change, newest first.
        /// </summary>
        internal object Action_GroupHostInstancesAudit(string applicationName, int page)
        {
            var group = _sourceManager.Connector.GetExtendedGroupInformation();
            // A group without service hosts gives an empty list instead of a null reference.
            var hosts = group.ServiceHosts ?? new List<BizTalkServiceHost>();

            var items = hosts.Select(h =>
            {
                var name = h.Host + "@" + h.Server;
                // One audit query is made per host instance, named "Host@Server" the same way as
                // in the details view.
                var audit = _sourceManager.Connector.GetHostInstanceLastAudit(name, applicationName);
                return new { Name = name, h.Host, h.Server, LastModified = audit?.Created, LastModifiedBy = audit?.CreatedBy, LastOperation = audit?.Operation };
            }).OrderByDescending(i => i.LastModified).ToList();

            return new { GroupName = group.Name, ApplicationName = applicationName, Page = page, HostInstances = items };
        }

        /// <summary>
        /// Sets IsRunning from the host instance's Windows service; it stays null when the
        /// service cannot be asked.
        /// </summary>
        internal void GetHostRunningState(BizTalkServiceHost host)
        {
            try
            {
                // Only Running counts as running; Stopped, StartPending or any other state gives
                // false.
                host.IsRunning = WindowsServices.GetServiceStatus("BTSSvc$" + host.Host, host.Server) == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                host.IsRunning = null;
                LogWarning($"Could not read the state of host instance '{host.Host}@{host.Server}': {ex.Message}");
            }
        }

        /// <summary>
        /// The artifacts of the group as the source lists them, with the last audited change of
        /// each when auditing is on; one page of them, by name.
        /// </summary>
        internal List<Models.BizTalkOverviewItem> GetBizTalkConfigurationOverview(int page, int numberOfRows)
        {
            var items = GetOverviewItems();
            // Pages start at 1, and page 0 or below is treated as 1. For example, page 3 with 20
            // rows skips 40 items and takes 20, and zero rows gives an empty page.
            return items.Skip(Math.Max(page - 1, 0) * numberOfRows).Take(numberOfRows).ToList();
        }

        /// <summary>
        /// The count rebuilds the whole list, including the audit query, to get its size.
        /// </summary>
        internal int GetBizTalkConfigurationOverviewCount() => GetOverviewItems().Count;

        private List<Models.BizTalkOverviewItem> GetOverviewItems()
        {
            var source = _sourceManager.GetSource();
            // ToDictionary throws if the source lists an ApplicationId or CategoryId twice.
            // Missing lists give empty lookups.
            var applications = source.Applications?.ToDictionary(a => a.ApplicationId, a => a.Name) ?? new Dictionary<int, string>();
            var categories = source.Categories?.ToDictionary(c => c.CategoryId, c => c.Name) ?? new Dictionary<int, string>();

            // A resource with an unknown application or category gets an empty string there.
            // Sorting by application, type and name gives the paging above a fixed order.
            var items = (source.Resources ?? new List<Libraries.Contracts.DataContracts.Resource>())
                .Select(r => new Models.BizTalkOverviewItem
                {
                    Name = r.Name,
                    Descr = r.Description,
                    ApplicationName = applications.TryGetValue(r.ApplicationId, out var application) ? application : string.Empty,
                    Type = categories.TryGetValue(r.CategoryId, out var category) ? category : string.Empty
                })
                .OrderBy(i => i.ApplicationName).ThenBy(i => i.Type).ThenBy(i => i.Name)
                .ToList();

            // The audit lookup is skipped for an empty list, so no query runs when there is
            // nothing to match.
            if (_settings.UseMonitorAgentDatabase && _settings.AuditIsEnabled && items.Count > 0)
            {
                // A single query fetches the audits for all items at once.
                var audits = new AuditsDataAccess(_settings.MonitorAgentConnectionString).SelectWhenMatch(items);
                foreach (var item in items)
                {
                    // An audit matches on name, type and application name together, and the first
                    // match wins. Items with no match keep null audit fields.
                    var audit = audits.FirstOrDefault(a => a.Name == item.Name && a.Type == item.Type && a.ApplicationName == item.ApplicationName);
                    if (audit == null) continue;
                    item.LastModifiedBy = audit.CreatedBy;
                    item.LastOperation = audit.Operation;
                }
            }

            return items;
        }
    }
}
