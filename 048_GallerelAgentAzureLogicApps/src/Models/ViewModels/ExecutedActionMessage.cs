using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Action events
/// </summary>
[Serializable]
public class ExecutedActionMessage
{
    /// <summary>
    /// Gets or sets a value indicating whether [status ok].
    /// </summary>
    /// <value><c>true</c> if [status ok]; otherwise, <c>false</c>.</value>
    [JsonPropertyName(@"statusok")]
    public bool StatusOk { get; set; }

    /// <summary>
    /// Returns message
    /// </summary>
    [JsonPropertyName(@"message")]
    public string Message { get; set; } = null!;
}
