using Gallerel.MonitoringAgent.BizTalk.DAL.HighAvailability;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability;
using Newtonsoft.Json;
using System;
using Gallerel.Libraries.Service;
using IServiceSettings = Gallerel.Libraries.Service.Contracts.IServiceSettings;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Manages High Availability cluster state: node registration, heartbeat, master election, and settings synchronization.
    /// </summary>
    public class HighAvailabilityManager
    {
        private readonly HighAvailabilityNodesDataAccess _db;
        private readonly ExtendedServiceSettings _settings;

        public HighAvailabilityManager(ref IServiceSettings settings)
        {
            _settings = (ExtendedServiceSettings)settings;
            _db = new HighAvailabilityNodesDataAccess(_settings.MonitorAgentConnectionString);
        }

        /// <summary>
        /// Registers this node in the database and loads the shared cluster configuration.
        /// </summary>
        internal void Init()
        {
            RegisterAndPingNode(_settings.HighAvailabilityNodeName);
            LoadAndApplyConfiguration();
        }

        /// <summary>
        /// Registers this node if new or updates its heartbeat timestamp if already known.
        /// </summary>
        /// <param name="nodeName">The logical name of this cluster node.</param>
        private void RegisterAndPingNode(string nodeName)
        {
            var node = _db.SelectByName(nodeName);

            if (node == null)
            {
                _db.Insert(new Models.HighAvailability.HighAvailabilityNode
                {
                    Name = nodeName,
                    HostName = Environment.MachineName,
                    LastPing = DateTimeOffset.UtcNow
                });
            }
            else
            {
                // The id is assumed present for any node read back from the database; a missing id
                // throws here and stops Init.
                _db.Ping(node.HighAvailabilityNodeId!.Value);
            }
        }

        /// <summary>
        /// If the database already holds Settings.json, uses those settings; otherwise uploads the local Settings.json to the database.
        /// If the settings are upgraded to a newer version, the local file and the database copy are updated.
        /// </summary>
        private void LoadAndApplyConfiguration()
        {
            var configurationsDataAccess = new AgentConfigurationsDataAccess(_settings.MonitorAgentConnectionString);
            var cloudSettings = configurationsDataAccess.SelectByKey("Settings.json");

            SettingsModel? settingsModel;

            if (cloudSettings != null)
            {
                settingsModel = JsonConvert.DeserializeObject<SettingsModel>(cloudSettings.Value);
            }
            else
            {
                settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                var settingsClone = JsonConvert.DeserializeObject<SettingsModel>(JsonConvert.SerializeObject(settingsModel));
                // The copy is made so that clearing the node name affects only what is stored,
                // leaving this node's own model intact; every node shares the one database row, so
                // a stored name would make every node adopt this node's identity.
                settingsClone!.HighAvailabilityNodeName = null;

                configurationsDataAccess.Insert(new AgentConfiguration
                {
                    Key = "Settings.json",
                    Value = JsonConvert.SerializeObject(settingsClone),
                    DataType = "json",
                    Description = "Agent settings"
                });
            }

            // Check for configuration updates
            var oldVersion = settingsModel!.Version;
            // The version is captured before refreshing, so a changed value is the only signal
            // that an upgrade happened and needs writing back locally and to the database.
            settingsModel = Core.RefreshToLatestVersion(settingsModel);

            if (oldVersion != settingsModel.Version)
            {
                // The model is adjusted from the running settings before the local file is
                // written, so the file keeps this node's own values rather than only what came
                // from the database.
                ServiceApi.UpdateSettingsBeforeFileJson(settingsModel, _settings);
                ServiceApiBase.WriteToSettingsFileJson(settingsModel);

                UpdateConfiguration(settingsModel, _settings);
            }

            IServiceSettings serviceSettings = _settings;
            // Applied on every start, whether the model came from the database, the local file or
            // an upgrade, so the running settings always end up matching the resolved model.
            ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, settingsModel);
        }

        /// <summary>
        /// Updates the global Settings.json file in the database, ensuring this node's name is not propagated to the rest of the cluster.
        /// </summary>
        /// <param name="settingsModel">The settings model to save.</param>
        /// <param name="settings">The extended service settings providing the database connection string.</param>
        internal static void UpdateConfiguration(SettingsModel settingsModel, ExtendedServiceSettings settings)
        {
            var configurationsDataAccess = new AgentConfigurationsDataAccess(settings.MonitorAgentConnectionString);
            var cloudSettings = configurationsDataAccess.SelectByKey("Settings.json");

            var settingsClone = JsonConvert.DeserializeObject<SettingsModel>(JsonConvert.SerializeObject(settingsModel));
            // The node name is cleared on a copy so it never reaches the shared row; the caller's
            // model keeps it for this node's local file.
            settingsClone!.HighAvailabilityNodeName = null;

            // Assumes the shared row already exists, as the load path inserts it when missing;
            // without it this dereference throws.
            cloudSettings!.Value = JsonConvert.SerializeObject(settingsClone);
            configurationsDataAccess.Update(cloudSettings);
        }

        /// <summary>
        /// Returns the specified cluster node from the database, registering it if not already present.
        /// </summary>
        /// <param name="nodeName">The logical name of the node to retrieve or register.</param>
        /// <returns>The matching <see cref="HighAvailabilityNode"/>.</returns>
        private HighAvailabilityNode GetOrAddNode(string nodeName)
        {
            var node = _db.SelectByName(nodeName);

            if (node == null)
            {
                node = _db.Insert(new Models.HighAvailability.HighAvailabilityNode
                {
                    Name = nodeName,
                    HostName = Environment.MachineName,
                    LastPing = DateTimeOffset.UtcNow
                });
            }
            else
            {
                // Unlike RegisterAndPingNode, the returned ping time is stored on the node, so
                // callers see the heartbeat just written rather than the one read.
                node.LastPing = _db.Ping(node.HighAvailabilityNodeId!.Value);
            }

            return node;
        }

        /// <summary>
        /// Returns true if this node is the active master.
        /// Also returns true if no master is found or the database cannot be queried, so that a single-node installation always functions normally.
        /// </summary>
        /// <returns>True if this node should perform exclusive cluster operations.</returns>
        public bool IsActiveMaster()
        {
            try
            {
                // A null result means no node is currently seen as master, so this node acts as
                // master; with two nodes and no reachable database, both will act as master.
                var masterNode = _db.SelectMasterNode(5);

                if (masterNode == null)
                {
                    return true;
                }

                // Names are compared ignoring case, so "Node1" and "node1" count as the same node.
                return string.Equals(masterNode.Name, _settings.HighAvailabilityNodeName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Fallback: treat this node as master if the database cannot be queried
                return true;
            }
        }

        /// <summary>
        /// Returns a snapshot of the current cluster state for display in the portal.
        /// </summary>
        /// <returns>An <see cref="HighAvailabilityStatus"/> describing the cluster at the moment of the call.</returns>
        public HighAvailabilityStatus GetClusterStatus()
        {
            try
            {
                // Each lookup is a separate query, so the count, master and current node can come
                // from slightly different moments.
                var activeNodes = _db.SelectActiveNodes(5);
                var masterNode = _db.SelectMasterNode(5);
                var currentNode = _db.SelectByName(_settings.HighAvailabilityNodeName);

                return new HighAvailabilityStatus
                {
                    ActiveNodeCount = activeNodes.Count,
                    MasterNodeName = masterNode?.Name,
                    IsCurrentNodeMaster = string.Equals(masterNode?.Name, _settings.HighAvailabilityNodeName, StringComparison.OrdinalIgnoreCase),
                    CurrentNodeLastPing = currentNode?.LastPing,
                    ActiveNodes = activeNodes
                };
            }
            catch (Exception)
            {
                // Fallback if the cluster state cannot be read - show this node as master
                return new HighAvailabilityStatus
                {
                    ActiveNodeCount = 1,
                    MasterNodeName = this._settings.HighAvailabilityNodeName,
                    IsCurrentNodeMaster = true,
                    ActiveNodes = []
                };
            }
        }
    }
}
