namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Settings of the logging pipeline ("Settings:Logging:LogPipelinesConfiguration"); the batching
/// limits LoggingDataProcessorsBackgroundService reads.
/// </summary>
public class LogPipelinesConfiguration : IPipelinesConfiguration
{
    /// <summary>
    /// Gets or sets the bounded capacity of the logging channel.
    /// </summary>
    public int ChannelCapacity { get; set; } = 5000;

    /// <summary>
    /// Gets or sets the most items sent in one batch.
    /// </summary>
    public int MaxBatchSize { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the most bytes (sum of the items' Size) sent in one batch; the Log API's
    /// default request body limit.
    /// </summary>
    public long MaxRequestSize { get; set; } = 30_000_000;

    /// <summary>
    /// Gets or sets the number of workers reading the logging channel.
    /// </summary>
    public int LogDataProcessingConsumers { get; set; } = 16;
}
