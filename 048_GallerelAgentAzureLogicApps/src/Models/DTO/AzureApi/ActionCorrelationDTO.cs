/*
 * Redeclares the inherited Guid actionTrackingId as a string under the same JSON key.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
	public class ActionCorrelationDTO: CorrelationDTO
    {
        [JsonPropertyName("actionTrackingId")]
        public new string ActionTrackingId { get; set; }
    }
}
