/*
 * Adds managedBy and the created and changed timestamps to AzureResource. A timestamp missing from
 * the JSON leaves its DateTime at DateTime.MinValue.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class AzureResourceExpanded : AzureResource
    {
        [JsonProperty("managedBy")]
        public string ManagedBy { get; set; }

        [JsonProperty("changedTime")]
        public DateTime ChangedTime { get; set; }

        [JsonProperty("createdTime")]
        public DateTime CreatedTime { get; set; }
    }

   
}
