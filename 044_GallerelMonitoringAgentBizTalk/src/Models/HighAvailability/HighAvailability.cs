/*
 * Plain data holders for the high-availability setup with no logic. They cover stored agent
 * settings (a key, value and data type as text, plus audit fields), registered nodes with their
 * last ping, and a status summary that names the master node and lists the active nodes.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability
{
    public class AgentConfiguration
    {
        /// <summary>
        /// Nullable, so a setting can exist without an id.
        /// </summary>
        public int? AgentConfigurationId { get; set; }
        public DateTimeOffset Changed { get; set; }
        public string ChangedBy { get; set; }
        public DateTimeOffset Created { get; set; }
        public string CreatedBy { get; set; }
        public string DataType { get; set; }
        public string Description { get; set; }
        public string Key { get; set; }
        public byte[] Timestamp { get; set; }
        public string Value { get; set; }
    }

    public class HighAvailabilityNode
    {
        public int? HighAvailabilityNodeId { get; set; }
        public string HostName { get; set; }
        public DateTimeOffset? LastPing { get; set; }
        public string Name { get; set; }
        public byte[] Timestamp { get; set; }
    }

    public class HighAvailabilityStatus
    {
        public int ActiveNodeCount { get; set; }
        public string MasterNodeName { get; set; }
        public bool IsCurrentNodeMaster { get; set; }
        public DateTimeOffset? CurrentNodeLastPing { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until set.
        /// </summary>
        public List<HighAvailabilityNode> ActiveNodes { get; set; }
    }
}
