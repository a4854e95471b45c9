using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// New, change or reset base ResourceGroup description
/// </summary>
public class ResourceGroupData
{
#nullable disable

    /// <summary>
    /// Description of ResourceGroup.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

#nullable restore
}
