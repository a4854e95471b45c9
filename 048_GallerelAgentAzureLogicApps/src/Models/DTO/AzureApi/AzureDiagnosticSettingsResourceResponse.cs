/*
 * Maps the value array of a diagnostic settings response to a list, with no paging link.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureDiagnosticSettingsResourceResponse
    {
        [JsonPropertyName("value")]
        public List <DiagnosticSettingsResourceDto> DiagnosticSettingsResources { get; set; }
    }
}
