using Gallerel.Libraries.Agent.Settings;


namespace Gallerel.Agent.RabbitMQ.Settings;

/// <summary>
/// Configures all logging-related settings for the agent.
/// </summary>
public class Logging
{
    public int LogAgentId { get; set; }

    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// Both sections start as new instances rather than null, before any value is assigned.
    /// </summary>
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = new();

    public LogApi LogApi { get; set; } = new();
}
