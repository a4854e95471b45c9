namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Monitoring data for a continuous WebJob.
/// </summary>
public class WebJobContinuousMonitoringData
{
    /// <summary>
    /// Subscription display name.
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the WebJob.
    /// </summary>
    public required string WebJobName { get; set; }

    /// <summary>
    /// Name of the App Service containing the WebJob.
    /// </summary>
    public required string AppServiceName { get; set; }

    /// <summary>
    /// Resource group name.
    /// </summary>
    public required string ResourceGroupName { get; set; }

    /// <summary>
    /// Current status of the continuous WebJob.
    /// </summary>
    public required string Status { get; set; }

    /// <summary>
    /// Expected status from configuration (Running, Error, or Ignore).
    /// </summary>
    public string? ExpectedStatus { get; set; }

    /// <summary>
    /// Current state of the parent Web App/Function App.
    /// </summary>
    public string? AppServiceState { get; set; }

    /// <summary>
    /// Marks this data as a resource deletion marker (original resource was deleted).
    /// When true, the processor should remove the resource from its collection.
    /// </summary>
    public bool Delete { get; set; } = false;
}
