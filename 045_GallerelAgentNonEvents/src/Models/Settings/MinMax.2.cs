namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents error or warning configuration for a number of events.
/// </summary>
public class MinMax
{
  /// <summary>
  /// Text written to event source/log if an error occurs.
  /// </summary>
  public string LogText { get; set; } = default!;

  /// <summary>
  /// When received events exceeds Max, an error is raised and written to the event log or webhook.
  /// </summary>
  public int Max { get; set; }

  /// <summary>
  /// When received events are fewer than Min, an error is raised and written to the event log or webhook.
  /// </summary>
  public int Min { get; set; }
}
