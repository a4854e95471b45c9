/*
 * Identifies one repetition by its scope name and the index of its item within that scope.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
	public class RepetitionIndexDTO
    {
        [JsonPropertyName("itemIndex")]
        public int ItemIndex { get; set; }
        [JsonPropertyName("scopeName")]
        public string ScopeName { get; set; }
    }
}
