/*
 * Diagnostic setting resource: inherited Azure resource fields plus its destination and category
 * settings.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;

public class DiagnosticSettingsResource : AzureResource
{
    [JsonProperty("properties")]
    public DiagnosticSettingsResourceProperties Properties { get; set; }
}
