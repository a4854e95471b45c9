/*
 * Resource properties block that inherits provisioningState and adds created and changed
 * timestamps plus a free-form state string, all bound by their JSON names.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class BaseResourceProperties : ProvisioningStateProperties
    {
        [JsonProperty("createdTime")]
        public DateTime CreatedTime { get; set; }

        [JsonProperty("changedTime")]
        public DateTime ChangedTime { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}
