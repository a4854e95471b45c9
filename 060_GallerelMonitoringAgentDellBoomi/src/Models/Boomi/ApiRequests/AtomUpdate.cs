/*
 * Plain request-body models that Newtonsoft.Json turns into the JSON sent to the Boomi API: an
 * atom settings update, a log download request, and a process execution request. The execution
 * request nests two groups of name/value pairs. Keys come from the JsonProperty attributes. The
 * list properties without an attribute are written under their C# property name as is.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    using Microsoft.AspNetCore.Mvc;

    using Newtonsoft.Json;

    public class AtomUpdate
    {
        [JsonProperty("id")]
        public Guid AtomId { get; set; }

        [JsonProperty("purgeHistoryDays")]
        public int PurgeHistoryDays { get; set; }

        [JsonProperty("purgeImmediate")]
        public bool PurgeImmediate { get; set; }

        /// <summary>
        /// Written as a JSON integer. The unit is whatever the API expects; nothing here converts
        /// it.
        /// </summary>
        [JsonProperty("forceRestartTime")]
        public long ForceRestartTime { get; set; }
    }

    public class DownloadLogProcessRequest
    {
        [JsonProperty("executionId")]
        public string ExecutionId { get; set; }

        [JsonProperty("logLevel")]
        public string LogLevel { get; set; }
    }  
    
    public class DynamicProcessProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class DynamicProcessProperties
    {     
        /// <summary>
        /// With no JsonProperty attribute, Newtonsoft uses the property name, so the list is
        /// written under the key "DynamicProcessProperty", with its first letter uppercase.
        /// </summary>
        public List<DynamicProcessProperty> DynamicProcessProperty { get; set; }
    }

    public class ProcessPropertyValue
    {
        /// <summary>
        /// The attribute, not the lowercase C# name, fixes the JSON key as "key".
        /// </summary>
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class ProcessProperty
    {
        [JsonProperty("componentId")]
        public Guid ComponentId { get; set; }

        /// <summary>
        /// Also has no attribute, so the key is the C# name "ProcessPropertyValue".
        /// </summary>
        public List<ProcessPropertyValue> ProcessPropertyValue { get; set; }
    }

    public class ProcessProperties
    {
        public List<ProcessProperty> ProcessProperty { get; set; }
    }   
    
    public class ExecutionProcess
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("atomId")]
        public Guid AtomId { get; set; }

        [JsonProperty("processId")]
        public Guid ProcessId { get; set; }

        /// <summary>
        /// Either group may be left null. Nothing here strips nulls, so an unset group is written
        /// as JSON null.
        /// </summary>
        public DynamicProcessProperties DynamicProcessProperties { get; set; }

        public ProcessProperties ProcessProperties { get; set; }
    }
}
