/*
 * The lookups the ServiceApi parts call and no part holds: the service a per-service resource
 * names, the catalog application of a route, the live artifacts whose tracking is edited and
 * the tracking lists, the health check edit forms, the assemblies comparison of the servers and
 * the node's own values kept when the settings are written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// Whether a port's tracking is on; True is the first value.
    /// </summary>
    public enum Trilean
    {
        True,
        False,
        Unknown
    }

    /// <summary>
    /// Two tracking entries are alike when they are about the same artifact with the same
    /// current tracking.
    /// </summary>
    internal sealed class TrackingSettingsCurrentComparer : IEqualityComparer<TrackingSettings>
    {
        public bool Equals(TrackingSettings x, TrackingSettings y) => x?.Id == y?.Id && x?.CurrentTracking == y?.CurrentTracking;

        public int GetHashCode(TrackingSettings obj) => obj.Id.GetHashCode();
    }

    /// <summary>
    /// Two tracking entries are alike when they are about the same artifact with the same new
    /// tracking.
    /// </summary>
    internal sealed class TrackingSettingsNewComparer : IEqualityComparer<TrackingSettings>
    {
        public bool Equals(TrackingSettings x, TrackingSettings y) => x?.Id == y?.Id && x?.NewTracking == y?.NewTracking;

        public int GetHashCode(TrackingSettings obj) => obj.Id.GetHashCode();
    }

    public partial class ServiceApi
    {
        /// <summary>
        /// The service that a per-service resource ("Orders - Active instance(s)") is about in the
        /// application, or null for an application-wide resource.
        /// </summary>
        private BizTalkService FindService(string resourceName, string applicationName)
        {
            var stateName = InstanceHelper.StateNameOf(resourceName);
            if (stateName == resourceName)
                return null;

            var applicationId = _sourceManager._applications.Values.FirstOrDefault(a => Strings.Compare(a.Name, applicationName, true))?.ApplicationId;

            return _sourceManager.Connector.GetServices()
                .FirstOrDefault(s => (applicationId == null || s.ApplicationId == applicationId) && Strings.Compare(s.GetName(stateName), resourceName));
        }

        private Guid GetServiceTypeId(string resourceName, string categoryName, string applicationName) =>
            FindService(resourceName, applicationName)?.Id ?? Guid.Empty;

        private string GetServiceName(string resourceName, string categoryName, string applicationName) =>
            FindService(resourceName, applicationName)?.Name ?? string.Empty;

        /// <summary>
        /// The application of the catalog that the route names; the group's placeholder names
        /// give an empty application.
        /// </summary>
        private Application GetBizTalkApplication(string applicationName)
        {
            if (string.IsNullOrWhiteSpace(applicationName)
                || applicationName.IndexOf("Missing Application Name", StringComparison.OrdinalIgnoreCase) > -1
                || applicationName.IndexOf("BizTalk Group", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return new Application { Name = applicationName, Description = string.Empty };
            }

            using var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString };

            return catalog.Applications[applicationName]
                ?? throw new InvalidOperationException($"BizTalk application not found: '{applicationName}'");
        }

        /// <summary>
        /// The live artifacts of a tracking resource, as the management database lists them.
        /// </summary>
        private List<BizTalkArtifact> GetBizTalkArtifacts(string resourceName)
        {
            var connector = _sourceManager.Connector;

            switch (resourceName)
            {
                case "Receive ports":
                    return connector.SelectReceivePorts(false, true).Cast<BizTalkArtifact>().ToList();
                case "Receive ports Request/Response":
                    return connector.SelectReceivePorts(true, true).Cast<BizTalkArtifact>().ToList();
                case "Send Ports":
                    return connector.SelectSendPorts(false, true).Cast<BizTalkArtifact>().ToList();
                case "Send ports Solicit/Response":
                    return connector.SelectSendPorts(true, true).Cast<BizTalkArtifact>().ToList();
                case "Orchestrations":
                    return ((Connectors.SqlConnector)connector).SelectAllOrchestrationsWithTracking().Cast<BizTalkArtifact>().ToList();
                default:
                    return new List<BizTalkArtifact>();
            }
        }

        /// <summary>
        /// The artifacts of a tracking resource by application, each port with its tracking
        /// value and whether tracking is on; total is the number of artifacts. A name prefix keeps
        /// only the pipelines whose name starts with it.
        /// </summary>
        private List<object> GetBizTalkTrackingForListAction(string resourceName, out int total, string namePrefix)
        {
            var applications = _sourceManager._applications;
            string ApplicationName(int id) => applications.TryGetValue(id, out var application) ? application.Name : string.Empty;

            List<(int ApplicationId, Guid Id, string Name, int Tracking)> artifacts;
            if (resourceName == "Pipelines" || !string.IsNullOrEmpty(namePrefix))
            {
                IServiceSettings settings = _settings;
                artifacts = new HealthCheckHelper(ref settings).GetTrackingForPipelines()
                    .Where(p => string.IsNullOrEmpty(namePrefix) || p.Name.StartsWith(namePrefix, StringComparison.OrdinalIgnoreCase))
                    .Select(p => (p.ApplicationId, p.Id, p.Name, (p.TrackEvents_PortStartAndEndEvents ? 1 : 0) | (p.TrackEvents_MessageSendAndReceiveEvents ? 2 : 0) | (p.TrackEvents_MessageBeforePipelineProcessing ? 4 : 0) | (p.TrackEvents_MessageAfterPipelineProcessing ? 8 : 0)))
                    .ToList();
            }
            else
            {
                artifacts = GetBizTalkArtifacts(resourceName).Select(a => (a.ApplicationId, a.Id, a.Name, a.TrackingValue)).ToList();
            }

            total = artifacts.Count;

            return artifacts
                .GroupBy(a => ApplicationName(a.ApplicationId))
                .OrderBy(g => g.Key)
                .Select(g => (object)new
                {
                    Name = g.Key,
                    Ports = g.OrderBy(a => a.Name).Select(a => (object)new
                    {
                        a.Id,
                        a.Name,
                        TrackingValue = a.Tracking,
                        Status = (int)(a.Tracking != 0 ? Trilean.True : Trilean.False)
                    }).ToList()
                })
                .ToList();
        }

        /// <summary>
        /// The edit form of a health check: the count and grace time limits of the spool and the
        /// tracking data, or the SQL Agent jobs check with the job names to choose from.
        /// </summary>
        private ApiCollection Edit_HealthCheckCategory(string resourceName, string applicationName, Collection collection)
        {
            var settings = ReadFromSettingsFileJson<SettingsModel>();
            var healthCheck = Core.RefreshToLatestVersion(settings).HealthCheckConfiguration;
            var groupName = _sourceManager.BizTalkGroupName;

            if (Strings.Compare(resourceName, "Spool count") || Strings.Compare(resourceName, "Tracking Data count", true))
            {
                var threshold = Strings.Compare(resourceName, "Spool count") ? healthCheck.Spool : healthCheck.TrackingData;
                collection.Items.Add(new Item { Data = new { GroupName = groupName, ResourceName = resourceName, CategoryName = "Health Check", Application = applicationName, Environment = settings.Environment, Settings = threshold } });
                collection.Template = GetTemplates(new List<string> { "_CommonScripts", "SpoolAndTrackingdataEdit" });
                return OkCollection(collection);
            }

            if (resourceName.IndexOf("SQL Agent", StringComparison.OrdinalIgnoreCase) > -1)
            {
                collection.Items.Add(new Item { Data = new { GroupName = groupName, ResourceName = resourceName, CategoryName = "Health Check", Application = applicationName, Environment = settings.Environment, Settings = healthCheck.SqlAgentJobs, JobNames = GetSqlAgentJobNamesForEdit() } });
                collection.Template = GetTemplates(new List<string> { "_CommonScripts", "SqlAgentJobsEdit" });
                return OkCollection(collection);
            }

            return Response_NotFound("404", "Wrong Resource", $"The resource '{resourceName}' has no edit form");
        }

        /// <summary>
        /// The assemblies of the group's applications against what each server holds on disk,
        /// with the number of mismatches.
        /// </summary>
        private RunTimeConfigurationModelView ActionDetailsAssemblyRunTimeConfigurationComparison(string resourceName)
        {
            IServiceSettings settings = _settings;
            var assemblyHelper = new AssemblyHelper(ref settings, _sourceManager);
            var assemblies = assemblyHelper.GetAllAssemblies();
            var servers = assemblies.SelectMany(a => a.Servers ?? new List<Server>()).GroupBy(s => s.Name).Select(g => g.First()).ToList();

            var applications = assemblies
                .GroupBy(a => a.ApplicationId)
                .Select((g, index) => new BizTalkApplicationRunTimeConfigurationViewModel
                {
                    Id = g.Key,
                    Order = index,
                    Name = _sourceManager._applications.TryGetValue(g.Key, out var application) ? application.Name : g.Key.ToString(),
                    Assemblies = g.Select((a, i) => new ViewModels.AssembliesViewModel { Index = i, Name = a.Name, FullName = a.FullName, Status = a.Status, DateModified = a.DateModifiedUTC }).ToList()
                })
                .ToList();

            var mismatches = assemblies.Count(a => a.Status != AssemblyStatus.OK);

            return new RunTimeConfigurationModelView
            {
                ResourceName = resourceName,
                GroupName = _sourceManager.BizTalkGroupName,
                Servers = servers,
                Applications = applications,
                BTConfigurationApplications = new List<BizTalkApplicationRunTimeConfigurationViewModel>(),
                BTPipelineComponentFolderFilesApplications = new List<BizTalkApplicationRunTimeConfigurationViewModel>(),
                BTInstallationFolderFilesApplications = new List<BizTalkApplicationRunTimeConfigurationViewModel>(),
                CumulativeUpdates = new List<ServerCumulativeUpdateInventory>(),
                ApplicationsAssembliesCount = assemblies.Count,
                NumberOfResources = assemblies.Count,
                NumberOfApplicationsMismatches = mismatches,
                TotalNumberOfMismatches = mismatches
            };
        }

        /// <summary>
        /// Keeps this node's own values in a settings model from the cluster before it is written
        /// to the local file.
        /// </summary>
        internal static void UpdateSettingsBeforeFileJson(SettingsModel settingsModel, ExtendedServiceSettings settings)
        {
            settingsModel.HighAvailability = settings.HighAvailability;
            settingsModel.HighAvailabilityNodeName = settings.HighAvailabilityNodeName;
            settingsModel.MonitorAgentConnectionString = settings.MonitorAgentConnectionString;
            settingsModel.UseMonitorAgentDatabase = settings.UseMonitorAgentDatabase;
        }
    }
}
