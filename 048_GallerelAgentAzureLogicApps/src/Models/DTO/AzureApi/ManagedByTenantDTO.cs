using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class ManagedByTenantDTO
    {
        /// <summary>
        /// Binds only to a value that parses as a Guid. Any other text makes deserialization fail.
        /// </summary>
        [JsonPropertyName("tenantId")]
        public Guid TenantId { get; set; }
  
    }
}
