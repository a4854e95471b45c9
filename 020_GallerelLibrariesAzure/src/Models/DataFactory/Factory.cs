/*
 * Binds a Data Factory resource and its properties block, deriving resource group and subscription
 * from the Id path.
 */
using System;
using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.DataFactory
{
    public class Factory : AzureResource
    {
        [JsonProperty("properties")]
        public FactoryProperties Properties { get; set; }

        public string ResourceGroupName => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[4] : null;
        /// <summary>
        /// A blank or slash-free Id comes back unchanged here, whereas ResourceGroupName returns
        /// null in that case.
        /// </summary>
        public string SubscriptionId => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[2] : this.Id;
    }

    public class FactoryProperties
    {
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Non-nullable, so a missing createTime reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("createTime")]
        public DateTime CreateTime { get; set; }

        [JsonProperty("publicNetworkAccess")]
        public string publicNetworkAccess { get; set; }
    }
}
