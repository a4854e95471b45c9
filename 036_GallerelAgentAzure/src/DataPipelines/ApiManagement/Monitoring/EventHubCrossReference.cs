namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring;

/// <summary>
///     Immutable cross-reference entry from a logger to its Azure Event Hub namespace.
/// </summary>
internal sealed class EventHubCrossReference
{
    /// <summary>The Event Hub resource name (e.g. "eh-namespace-apim").</summary>
    public required string Name { get; init; }

    /// <summary>The Azure resource group containing the Event Hub namespace.</summary>
    public required string ResourceGroup { get; init; }

    /// <summary>The Azure enabled status of the Event Hub namespace.</summary>
    public required string Status { get; init; }
}
