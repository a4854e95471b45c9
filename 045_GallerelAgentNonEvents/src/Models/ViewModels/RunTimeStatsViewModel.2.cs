using Gallerel.Agent.NonEvents.Helpers.Mermaid;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Represents the runtime statistics for a specific view model.
/// </summary>
public class RunTimeStatsViewModel
{
  /// <summary>
  /// Gets or sets the list of durations for ack/naks.
  /// </summary>
  public List<DurationStatisticViewModel> AckNaks { get; set; } = [];

  /// <summary>
  /// Gets or sets the number of ack/nak records.
  /// </summary>
  public int AckNaksCount { get; set; }

  /// <summary>
  /// Gets or sets the name of the NonEvents to which the duration statistics apply.
  /// </summary>
  public string Name { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the list of durations which this instance of the NonEvent service is using for the configured NonEvents.
  /// </summary>
  public List<DurationStatisticViewModel> NonEvents { get; set; } = [];

  /// <summary>
  /// Gets or sets the title of the runtime stats page.
  /// </summary>
  public string Title { get; set; } = string.Empty;
  /// <summary>
  /// Gets or sets the measured NonEvent database query duration in seconds, above which the
  /// service logs a long-running-query warning.
  /// </summary>
  public int LongRunningQueryDurationWarning { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the runtime-stats page shows a long-running-query warning alert.
  /// </summary>
  public bool LongRunningQueryWarning { get; set; }

  /// <summary>
  /// Gets or sets the number of NonEvents in total for the database.
  /// </summary>
  public int NonEventsCount { get; set; }

  /// <summary>
  /// Gets or sets a mermaid transition diagram for NonEvents statistics.
  /// </summary>
  public MermaidDiagram NonEventsDiagram { get; set; } = MermaidDiagram.None;

  /// <summary>
  /// Gets or sets a mermaid transition diagram for AckNaks statistics.
  /// </summary>
  public MermaidDiagram AckNaksDiagram { get; set; } = MermaidDiagram.None;

  /// <summary>
  /// Gets or sets a value indicating whether the runtime-stats page shows a long-running-query warning alert.
  /// </summary>
  public bool ShowLongRunningQueryWarning { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the runtime-stats page shows a slow-query warning alert.
  /// </summary>
  public bool ShowSlowQueryWarning { get; set; }
}
