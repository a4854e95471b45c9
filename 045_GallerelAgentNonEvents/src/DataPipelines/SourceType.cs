namespace Gallerel.Agent.NonEvents.DataPipelines;

/// <summary>
/// Enumeration to Enable Runtime for choosing correct approach when querying the correct DataSource.
/// </summary>
public enum SourceType
{
    /// <summary>
    /// AI Diagnostics monitoring using Azure AI or Ollama.
    /// </summary>
    AIDiagnostics,

    /// <summary>
    /// Monitoring using Full Interval pattern.
    /// </summary>
    FullInterval,

    /// <summary>
    /// Monitoring using Partial Interval pattern.
    /// </summary>
    PartialInterval,

    /// <summary>
    /// Monitoring using multi-day Partial Interval pattern.
    /// </summary>
    PartialIntervalMultipleDays,

    /// <summary>
    /// Monitoring using Partial Interval sliding window pattern.
    /// </summary>
    PartialIntervalSlidingWindow,

    /// <summary>
    /// Monitoring using multi-day Partial Interval sliding window pattern.
    /// </summary>
    PartialIntervalSlidingWindowMultipleDays,

    /// <summary>
    /// Monitoring using Monthly Interval pattern.
    /// </summary>
    MonthlyInterval,

    /// <summary>
    /// Monitoring using ACK/NAK pattern.
    /// </summary>
    AckNak,

    /// <summary>
    /// Monitoring the Agent itself. Uses DiskSpace, Memory and Services.
    /// </summary>
    Agent
}
