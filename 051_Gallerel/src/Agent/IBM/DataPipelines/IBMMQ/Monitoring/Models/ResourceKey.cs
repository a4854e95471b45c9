namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;

/// <summary>
/// Stable identity used to correlate monitored resources between polling cycles.
/// </summary>
/// <param name="Name">Resource name.</param>
/// <param name="Application">Application name.</param>
/// <param name="CategoryId">Log category identifier.</param>
public record ResourceKey(string Name, string Application, int CategoryId);
