/*
 * Maps the JSON shape of an atom response that includes cluster details. A Response wraps a list
 * of AtomResponseWithCluster entries, and each entry holds a status code and a MoleculeCluster.
 * That cluster's Cluster lists Node entries, each with an id, host, status and problem text. All
 * mapping goes through Newtonsoft.Json property names, and several of them are '@type'.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class Cluster
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("node")]
        public List<Node> Node { get; set; }
    }

    public class Node
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("clusterProblem")]
        public string ClusterProblem { get; set; }
    }

    public class AtomResponseWithCluster
    {
        /// <summary>
        /// The JSON key here is 'Result', not camel case like the other keys.
        /// </summary>
        [JsonProperty("Result")]
        public MoleculeCluster MoleculeCluster { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }
    }

    public class MoleculeCluster
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("capabilities")]
        public List<object> Capabilities { get; set; }

        [JsonProperty("cluster")]
        public Cluster Cluster { get; set; }

        /// <summary>
        /// An id missing from the JSON stays Guid.Empty.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string WelcomeType { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Non-nullable, so a missing dateInstalled leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("dateInstalled")]
        public DateTime DateInstalled { get; set; }

        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }

        [JsonProperty("purgeHistoryDays")]
        public int PurgeHistoryDays { get; set; }

        [JsonProperty("purgeImmediate")]
        public bool PurgeImmediate { get; set; }

        [JsonProperty("forceRestartTime")]
        public int ForceRestartTime { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
    }
}
