using Gallerel.Agent.NonEvents.Helpers.Mermaid;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Represents the view model for a monthly interval, including its configuration, error thresholds, schedules, and diagram representation.
/// </summary>
public class MonthlyIntervalViewModel
{
  /// <summary>
  /// Gets or sets the error information associated with the current action.
  /// </summary>
  public ActionError Error { get; set; }

  /// <summary>
  /// Gets or sets the date and time when the clearing operation was performed.
  /// </summary>
  public DateTime ClearDateTime { get; set; }

  /// <summary>
  /// Gets the clear time as an ISO 8601 formatted string. Returns an empty string if <see cref="ClearDateTime"/> is <see cref="DateTime.MinValue"/>.
  /// </summary>
  public string ClearTime => ClearDateTime == DateTime.MinValue
    ? string.Empty
    : ClearDateTime.ToString("o");

  /// <summary>
  /// Gets the clear time in UTC as a formatted string.
  /// </summary>
  public string ClearTimeUTC => "UTC: " + ClearTime;

  /// <summary>
  /// Gets or sets a mermaid diagram with the state flow for this Monthly Interval.
  /// </summary>
  public MermaidDiagram Diagram { get; set; } = MermaidDiagram.None;

  /// <summary>
  /// Gets or sets a mermaid diagram with the decision flow for this months interval.
  /// </summary>
  public MermaidDiagram DecisionDiagram { get; set; } = MermaidDiagram.None;

  /// <summary>
  /// Gets or sets the description of the interval.
  /// </summary>

  public string Description { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets a value indicating whether the interval contains at least one schedule.
  /// </summary>
  public bool HasSchedule { get; set; }

  /// <summary>
  /// Determines whether the object is inside an ACK/NAK interval window.
  /// </summary>
  /// <value>
  /// <c>true</c> if the object is within an interval; otherwise, <c>false</c>.
  /// </value>
  public bool InsideInterval { get; set; }

  /// <summary>
  /// ErrorLogText written to Event Log.
  /// </summary>
  public string ErrorLogText { get; set; } = string.Empty;

  /// <summary>
  /// Maximum number of events in this interval before an error event is logged.
  /// </summary>
  public string ErrorThresholdMax { get; set; } = string.Empty;

  /// <summary>
  /// Minimum number of events in this interval before an error event is logged.
  /// </summary>
  public string ErrorThresholdMin { get; set; } = string.Empty;

  /// <summary>
  /// HREF to the Log View ID, used to link to the Gallerel Client when creating external notification messages.
  /// </summary>
  /// <value>
  /// The HREF to the Log View ID.
  /// </value>
  public string LogViewIdHref { get; set; } = string.Empty;

  /// <summary>
  /// The HREF query string for the log view ID, typically used to navigate to a specific log view in the user interface.
  /// </summary>
  public string LogViewIdHrefQuery { get; set; } = string.Empty;

  /// <summary>
  /// The current number of events registered in this Monthly Interval.
  /// </summary>
  public long NumberOfEvents { get; set; }

  /// <summary>
  /// Gets or sets the name of the resource this interval belongs to.
  /// </summary>
  public string ResourceName { get; internal set; } = string.Empty;

  /// <summary>
  /// Counter of schedules in this interval.
  /// </summary>
  public int ScheduleCount { get; set; }

  /// <summary>
  /// Gets or sets the list of schedules associated with this interval.
  /// </summary>
  public List<ScheduleViewModel> Schedules { get; set; } = new();

  /// <summary>
  /// Gets or sets a value indicating whether alerts should be suppressed
  /// for the specified period.
  /// </summary>
  public bool SuppressAlertsInPeriod { get; set; }

  /// <summary>
  /// Gets or sets the time span covered by the partial interval.
  /// </summary>
  public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();

  /// <summary>
  /// Gets or sets the time span of the interval.
  /// </summary>
  public string TimeSpan { get; set; } = string.Empty;

  /// <summary>
  /// Displayname of the interval.
  /// Contains "-schedule" if this interval has one or more schedules.
  /// </summary>
  public string TimeSpanToolTip { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the title of the interval.
  /// </summary>
  public string Title { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the Authentication method in use.
  /// </summary>
  public string AuthenticationMethod { get; set; } = string.Empty;

  /// <summary>
  /// WarningLogText written to Event Log.
  /// </summary>
  public string WarningLogText { get; set; } = string.Empty;

  /// <summary>
  /// Maximum number of events in this interval before an warning event is logged.
  /// </summary>
  public string WarningThresholdMax { get; set; } = string.Empty;

  /// <summary>
  /// Minimum number of events in this interval before an warning event is logged.
  /// </summary>
  public string WarningThresholdMin { get; set; } = string.Empty;
}
