namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Collected data for network connectivity status of an upstream resource in Azure API Management.
/// </summary>
public class NetworkStatusData
{
    /// <summary>
    ///     When true, the subscription owning this resource was unchecked in the admin UI and the resource
    ///     should be removed from Gallerel. No other fields are populated in this case.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    ///     Resource name.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    ///     The service name.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    ///     The resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    ///     The subscription display name.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Part of the monitored resource name as "Name [ResourceType@Location]", so a null type or
    /// location still yields a name, with an empty segment. Changing this field's value changes the
    /// name and leaves the old resource behind.
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    ///     Azure region of the resource.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    ///     Network status ("Success", "Failure", etc.).
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    ///     Timestamp when the status was last updated.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; set; }
}
