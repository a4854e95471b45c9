namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

/// <summary>
/// Represents metrics for hybrid flows, including event statistics and processing times.
/// </summary>
public class HybridMetrics
{
  /// <summary>
  /// Gets or sets the number of execution errors that have occurred.
  /// </summary>
  public int ExecutionErrors { get; set; }

  /// <summary>
  /// Gets or sets the number of fatal errors that have occurred during execution.
  /// </summary>
  public int FatalErrors { get; set; }

  /// <summary>
  /// Gets or sets the minimum processing time for flows during the monitoring period.
  /// </summary>
  public string MinProcessingTime { get; set; }

  /// <summary>
  /// Gets or sets the maximum processing time for flows during the monitoring period.
  /// </summary>
  public string MaxProcessingTime { get; set; }

  /// <summary>
  /// Gets or sets the average processing time for flows during the monitoring period.
  /// </summary>
  public string AverageProcessingTime { get; set; }

  /// <summary>
  /// Gets or sets the total processing time for all flows during the monitoring period.
  /// </summary>
  public string TotalProcessingTime { get; set; }

  /// <summary>
  /// Gets or sets the number of processed events.
  /// </summary>
  public int ProcessedEvents { get; set; }

  /// <summary>
  /// Gets or sets the count of synchronous events that have been received.
  /// </summary>
  public int SyncEventsReceived { get; set; }

  /// <summary>
  /// Gets or sets the count of asynchronous events that have been received.
  /// </summary>
  public int AsyncEventsReceived { get; set; }

  /// <summary>
  /// Gets or sets the total number of events received from all flows during the monitoring period.
  /// </summary>
  public int TotalEventsReceived { get; set; }
}
