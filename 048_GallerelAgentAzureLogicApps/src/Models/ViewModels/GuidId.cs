using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Base model for API Actions
/// </summary>
public class GuidId
{
    /// <summary>
    /// Gets or sets the unique identifier.
    /// </summary>
    /// <value>The unique identifier.</value>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
}
