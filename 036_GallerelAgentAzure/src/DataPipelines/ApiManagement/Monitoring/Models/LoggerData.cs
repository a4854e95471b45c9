namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Collected data for a logger in Azure API Management.
/// </summary>
public class LoggerData
{
    /// <summary>
    ///     When true, the subscription owning this logger was unchecked in the admin UI and the resource
    ///     should be removed from Gallerel. No other fields are populated in this case.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    ///     The logger name.
    /// </summary>
    public required string LoggerName { get; set; }

    /// <summary>
    ///     The service name.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    ///     The resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    ///     The subscription id.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    ///     The subscription display name.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    ///     The ARM resource ID of the logger.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    ///     Whether the Azure Event Hub account exists.
    /// </summary>
    public bool? EventHubExists { get; set; }

    /// <summary>
    ///     Whether the Azure Event Hub account is enabled.
    /// </summary>
    public bool? EventHubEnabled { get; set; }

    /// <summary>
    ///     The name of the Event Hub.
    /// </summary>
    public string? EventHubName { get; set; }

    /// <summary>
    ///     The resource group of the Event Hub.
    /// </summary>
    public string? EventHubResourceGroup { get; set; }
}
