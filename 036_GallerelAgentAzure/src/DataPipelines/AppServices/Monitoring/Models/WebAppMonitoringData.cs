namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Monitoring data for a Web App.
/// </summary>
public class WebAppMonitoringData
{
    /// <summary>
    /// Subscription display name.
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the Web App.
    /// </summary>
    public required string WebAppName { get; set; }

    /// <summary>
    /// Resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Current state of the Web App (e.g., Running, Stopped).
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    /// Kind of Web App (e.g., app).
    /// </summary>
    public string? Kind { get; set; }

    /// <summary>
    /// Marks this data as a resource deletion marker (original resource was deleted).
    /// When true, the processor should remove the resource from its collection.
    /// </summary>
    public bool Delete { get; set; } = false;
}
