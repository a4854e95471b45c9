namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// Represents the result of LogFileEvent data collection.
/// </summary>
public class LogFileEventMonitorUnionType
{
    /// <summary>
    /// Gets or sets the collected data from the LogFileEvent results.
    /// </summary>
    public LogFileEventCollectedData CollectedData { get; set; }

    /// <summary>
    /// Gets or sets the application associated with the LogFileEvent results.
    /// </summary>
    public Settings.Application Application { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the initial collection is complete.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the collector should be deleted.
    /// </summary>
    public bool Delete { get; set; }
}
