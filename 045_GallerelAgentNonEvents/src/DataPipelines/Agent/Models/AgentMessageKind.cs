namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;

/// <summary>
/// Discriminator for the messages the Gallerel agent sends to a Gallerel server.
/// </summary>
public enum AgentMessageKind
{
    /// <summary>
    /// Periodic liveness ping.
    /// </summary>
    Heartbeat = 0,

    /// <summary>
    /// One DB query duration sample.
    /// </summary>
    Duration = 1,

    /// <summary>
    /// Zero the agent's own aggregated statistics.
    /// </summary>
    ClearStatistics = 2
}
