using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// Keeps the servers of the running configuration in step with the per-server workers and
    /// builds the agent's Source from what the workers last collected.
    /// Init and Reload compare the configured servers (enabled groups) with the active ones and
    /// queue the new, deleted and updated servers under a new configuration revision; the
    /// coordinator takes those batches, and a batch entry is activated or deactivated only while
    /// it still agrees with the configuration. Each worker stores one snapshot per run; GetSource
    /// joins the snapshots of the active servers.
    /// </summary>
    public class SourceManager : Log4NetLogger
    {
        private const string MetricsFileName = "Metrics.json";

        private readonly object _lock = new object();
        private readonly ExtendedServiceSettings _settings;
        private readonly List<WindowsServerEntry> _newWindowsServers = new List<WindowsServerEntry>();
        private readonly List<WindowsServerEntry> _deletedWindowsServers = new List<WindowsServerEntry>();
        private readonly List<(WindowsServerEntry Server, long Revision)> _updatedWindowsServers = new List<(WindowsServerEntry, long)>();
        private readonly Dictionary<ServerSnapshotKey, ServerSourceSnapshot> _snapshots = new Dictionary<ServerSnapshotKey, ServerSourceSnapshot>();
        private readonly NameAddressComparer _comparer = new NameAddressComparer();
        private long _configurationRevision;
        private int _lastApplicationId = Constants.DiagnosticsVirtualApplicationId;

        /// <summary>
        /// The servers that have a worker; the metrics worker reads them.
        /// </summary>
        internal readonly List<WindowsServerEntry> _activeWindowsServers = new List<WindowsServerEntry>();

        public SourceManager(ref IServiceSettings settings)
            : base(ref settings, "SourceManager")
        {
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Queues every configured server as new.
        /// </summary>
        public void Init() => Reload();

        /// <summary>
        /// Compares the running configuration with the active servers: servers no longer
        /// configured are queued for deletion, servers not yet active are queued as new, and the
        /// active ones that stay are queued as updated.
        /// </summary>
        public void Reload()
        {
            lock (_lock)
            {
                var revision = ++_configurationRevision;
                var configured = ConfiguredServers().ToList();

                foreach (var active in _activeWindowsServers.Where(a => !configured.Contains(a, _comparer)))
                {
                    if (!_deletedWindowsServers.Contains(active, _comparer))
                        _deletedWindowsServers.Add(active);
                }

                foreach (var server in configured)
                {
                    if (_activeWindowsServers.Contains(server, _comparer))
                    {
                        _updatedWindowsServers.RemoveAll(u => _comparer.Equals(u.Server, server));
                        _updatedWindowsServers.Add((server, revision));
                    }
                    else if (!_newWindowsServers.Contains(server, _comparer))
                    {
                        _newWindowsServers.Add(server);
                    }
                }

                LogInformation($"Configuration revision {revision}: {configured.Count} server(s) configured, {_newWindowsServers.Count} new, {_deletedWindowsServers.Count} to delete.");
            }
        }

        internal ServerConfigurationBatch TakeNewWindowsServers() => Take(_newWindowsServers);

        internal ServerConfigurationBatch TakeDeletedWindowsServers() => Take(_deletedWindowsServers);

        internal ServerConfigurationBatch TakeUpdatedWindowsServers()
        {
            lock (_lock)
            {
                var batch = new ServerConfigurationBatch(_updatedWindowsServers.Select(u => u.Server), _configurationRevision);
                _updatedWindowsServers.Clear();
                return batch;
            }
        }

        private ServerConfigurationBatch Take(List<WindowsServerEntry> queue)
        {
            lock (_lock)
            {
                var batch = new ServerConfigurationBatch(queue, _configurationRevision);
                queue.Clear();
                return batch;
            }
        }

        /// <summary>
        /// Makes a queued server active when it is still configured and not active yet; managed is
        /// the configuration's own entry (which gets an application id) and group its group.
        /// </summary>
        internal bool TryActivateNewWindowsServer(WindowsServerEntry server, long configurationRevision, out WindowsServerEntry managedServer, out GroupConfiguration group)
        {
            lock (_lock)
            {
                managedServer = null;
                group = _settings.Groups?.Where(g => g.Enabled).FirstOrDefault(g => g.Servers.Contains(server, _comparer));

                if (group == null || _activeWindowsServers.Contains(server, _comparer))
                {
                    group = null;
                    return false;
                }

                managedServer = group.Servers.First(s => _comparer.Equals(s, server));
                if (managedServer.ApplicationId <= Constants.DiagnosticsVirtualApplicationId)
                {
                    managedServer.ApplicationId = ++_lastApplicationId;
                }

                _activeWindowsServers.Add(managedServer);
                return true;
            }
        }

        /// <summary>
        /// Takes a server out of the active ones, unless it was configured again since.
        /// </summary>
        internal bool TryDeactivateWindowsServer(WindowsServerEntry server, long configurationRevision, out WindowsServerEntry managedServer)
        {
            lock (_lock)
            {
                managedServer = _activeWindowsServers.FirstOrDefault(a => _comparer.Equals(a, server));

                if (managedServer == null || ConfiguredServers().Contains(server, _comparer))
                {
                    return false;
                }

                _activeWindowsServers.Remove(managedServer);
                return true;
            }
        }

        internal void RequeueNewWindowsServer(WindowsServerEntry server)
        {
            lock (_lock)
            {
                _activeWindowsServers.RemoveAll(a => _comparer.Equals(a, server));
                _newWindowsServers.Add(server);
            }
        }

        internal void RequeueDeletedWindowsServer(WindowsServerEntry server)
        {
            lock (_lock)
            {
                _deletedWindowsServers.Add(server);
            }
        }

        internal void RequeueUpdatedWindowsServer(WindowsServerEntry server, long configurationRevision)
        {
            lock (_lock)
            {
                _updatedWindowsServers.Add((server, configurationRevision));
            }
        }

        /// <summary>
        /// Stores what a worker collected for its server; a snapshot of an older configuration
        /// revision than the stored one is dropped.
        /// </summary>
        internal void UpdateServerSnapshot(ServerSourceSnapshot snapshot)
        {
            lock (_lock)
            {
                if (_snapshots.TryGetValue(snapshot.Key, out var stored) && stored.ConfigurationRevision > snapshot.ConfigurationRevision)
                {
                    return;
                }

                _snapshots[snapshot.Key] = snapshot;
            }
        }

        internal void RemoveServerSnapshot(WindowsServerEntry server)
        {
            lock (_lock)
            {
                _snapshots.Remove(new ServerSnapshotKey(server?.Name, server?.Address));
            }
        }

        /// <summary>
        /// The categories, and the applications and resources of the enabled active servers'
        /// snapshots, plus the agent's own diagnostics resource when diagnostics are enabled.
        /// </summary>
        public Source GetSource()
        {
            var source = new Source { Environment = _settings.Environment, Categories = CategoriesHelper.CreateCategories() };

            lock (_lock)
            {
                foreach (var server in _activeWindowsServers.Where(s => s.Enabled))
                {
                    if (!_snapshots.TryGetValue(new ServerSnapshotKey(server.Name, server.Address), out var snapshot))
                    {
                        continue;
                    }

                    source.Applications.AddRange(snapshot.Applications.Where(a => source.Applications.All(s => s.ApplicationId != a.ApplicationId)));
                    source.Resources.AddRange(snapshot.Resources);
                }
            }

            var diagnosticsOptions = Core.RefreshToLatestVersion(ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>()).DiagnosticsOptions;
            if (diagnosticsOptions?.Enabled == true)
            {
                source.Applications.Add(new Application { ApplicationId = Constants.DiagnosticsVirtualApplicationId, Name = Constants.DiagnosticsVirtualResourceName, Description = Constants.DiagnosticsVirtualResourceDescription });
                source.Resources.Add(new Resource
                {
                    ApplicationId = Constants.DiagnosticsVirtualApplicationId,
                    CategoryId = WindowsServerCategories.Diagnostics,
                    Name = Constants.DiagnosticsVirtualResourceName,
                    Description = Constants.DiagnosticsVirtualResourceDescription,
                    StatusCode = DiagnosticsLogHelper.GetCurrentDiagnosticsStatus(diagnosticsOptions, out var logText),
                    LogText = logText
                });
            }

            return source;
        }

        /// <summary>
        /// A new application id for an application a server adds (a certificate user store).
        /// </summary>
        internal int NextApplicationId()
        {
            lock (_lock)
            {
                return ++_lastApplicationId;
            }
        }

        /// <summary>
        /// Writes the graph metrics beside the settings file.
        /// </summary>
        internal static void WriteToMetricsFileJson(MetricsModel metrics)
        {
            File.WriteAllText(GetMetricsFilePathForDiagnostics(), JsonConvert.SerializeObject(metrics));
        }

        internal static string GetMetricsFilePathForDiagnostics()
        {
            var settingsFile = ConfigurationManager.AppSettings["SettingsFile"] ?? string.Empty;
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsFile)) ?? string.Empty, MetricsFileName);
        }

        private IEnumerable<WindowsServerEntry> ConfiguredServers() =>
            (_settings.Groups ?? new List<GroupConfiguration>()).Where(g => g.Enabled).SelectMany(g => g.Servers ?? new List<WindowsServerEntry>());
    }
}
