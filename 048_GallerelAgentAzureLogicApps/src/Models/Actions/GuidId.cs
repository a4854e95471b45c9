/*
 * JSON model holding one Guid read from the key "id".
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.Actions
{
    public class GuidId
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }
}
