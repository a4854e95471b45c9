namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// ViewModel used when creating or editing a partial interval configuration.
///
/// Encapsulates the data required by the user interface when working with a
/// <see cref="FullIntervalViewModel"/> (the full 24/7 interval with optional partial
/// intervals on top) or an individual <see cref="PartialIntervalViewModel"/> child
/// entry, regardless of whether exact time period or a sliding window is configured.
/// </summary>
public class PartialIntervalEditViewModel
{
  /// <summary>
  /// Any error information to display.
  /// </summary>
  public ActionError Error { get; set; }

  /// <summary>
  /// Number of events found in the selected calendar component.
  /// </summary>
  public long NumberOfEvents { get; set; }

  /// <summary>
  /// Gets or sets the collection of dates that should be ignored when evaluating the configuration.
  /// Defaults to an empty list.
  /// </summary>
  public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = [];

  /// <summary>
  /// The calendar component related to this partial interval.
  ///
  /// When a sliding window is configured, this is the parent <see cref="FullIntervalViewModel"/>.
  /// When an exact time period is configured, this is the specific <see cref="PartialIntervalViewModel"/>.
  /// </summary>
  public PartialIntervalEditSettings Settings { get; set; }

  /// <summary>
  /// Gets or sets the title of the interval.
  /// </summary>
  public string Title { get; set; } = string.Empty;

  /// <summary>
  /// Log View Id used when creating external notification messages e.g. by email.
  /// </summary>
  public string LogViewIdHref { get; set; } = string.Empty;

  /// <summary>
  /// Query string HREF meant to be used in the Gallerel.Client hyperlink.
  /// </summary>
  public string LogViewIdHrefQuery { get; set; } = string.Empty;
}

/// <summary>
/// Encapsulates the configurable settings of a partial interval, holding the
/// name, time configuration (either an exact time period or a sliding window),
/// scheduling thresholds (day-of-week range with start/end times, warning and
/// error event-count thresholds), and optional project / notification message settings.
/// </summary>
public class PartialIntervalEditSettings
{
  /// <summary>
  /// Gets or sets the display name of the partial interval.
  /// </summary>
  public string DisplayName { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the time span of the interval.
  /// </summary>
  public string TimeSpan { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the specific date when this partial interval will be cleared.
  /// </summary>
  public string ClearDate { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the checked state of each day of the week.
  /// </summary>
  public DaysOfWeekChecked DaysOfWeek { get; set; } = new();

  /// <summary>
  /// Gets or sets the authentication method for the application.
  /// </summary>
  public string AuthenticationMethod { get; set; } = string.Empty;

  /// <summary>
  /// ErrorLogText written to Event Log.
  /// </summary>
  public string ErrorLogText { get; set; } = string.Empty;

  /// <summary>
  /// Maximum number of events in this interval before an error event is logged.
  /// </summary>
  public int ErrorMax { get; set; }

  /// <summary>
  /// Minimum number of events in this interval before an error event is logged.
  /// </summary>
  public int ErrorMin { get; set; }

  /// <summary>
  /// Any floatinginterval time span.
  /// </summary>
  public string FloatingTimeSpan { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the name of the NonEvent.
  /// </summary>
  public string NonEventName { get; set; } = string.Empty;

  /// <summary>
  /// Selectable start days.
  /// </summary>
  public List<FormSelectValue> StartDay { get; set; } = [];

  /// <summary>
  /// Time when first event is expected.
  /// </summary>
  public string StartTime { get; set; } = string.Empty;

  /// <summary>
  /// Selectable end days.
  /// </summary>
  public List<FormSelectValue> EndDay { get; set; } = [];

  /// <summary>
  /// Time when last event is expected before an error/warning will be raised.
  /// </summary>
  public string EndTime { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the numeric identifier of the interval type.
  /// </summary>
  public int TypeId { get; set; }

  /// <summary>
  /// Gets or sets the type of the interval.
  /// </summary>
  public string Type { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets a value indicating whether a [show floating time span] should be shown.
  /// </summary>
  /// <value>
  ///   <c>true</c> if [show floating time span]; otherwise, <c>false</c>.
  /// </value>
  public bool ShowSlidingIntervalTimeSpan { get; set; }

  /// <summary>
  /// Shows end and start days.
  /// </summary>
  public bool ShowDays { get; set; }

  /// <summary>
  /// WarningLogText written to Event Log.
  /// </summary>
  public string WarningLogText { get; set; } = string.Empty;

  /// <summary>
  /// Maximum number of events in this interval before an warning event is logged.
  /// </summary>
  public int WarningMax { get; set; }

  /// <summary>
  /// Minimum number of events in this interval before an warning event is logged.
  /// </summary>
  public int WarningMin { get; set; }
}

/// <summary>
/// Represents the selected days of the week within a specified range or interval, typically used
/// to determine whether a given day falls within a scheduled period (e.g. expected message arrival days).
/// </summary>
public class DaysOfWeekChecked
{
  /// <summary>
  /// Gets or sets the state of the Monday day-of-week checkbox.
  /// </summary>
  public string Monday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Tuesday day-of-week checkbox.
  /// </summary>
  public string Tuesday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Wednesday day-of-week checkbox.
  /// </summary>
  public string Wednesday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Thursday day-of-week checkbox.
  /// </summary>
  public string Thursday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Friday day-of-week checkbox.
  /// </summary>
  public string Friday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Saturday day-of-week checkbox.
  /// </summary>
  public string Saturday { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the state of the Sunday day-of-week checkbox.
  /// </summary>
  public string Sunday { get; set; } = string.Empty;
}
