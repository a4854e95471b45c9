namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents a view model for managing acknowledgment and NAK (negative acknowledgment) configuration settings in the Gallerel agent.
/// </summary>
public class AckNackView : BaseView
{
  /// <summary>
  /// Gets or sets the date and time (UTC) when alerts for any event type are cleared.
  /// </summary>
  [System.Text.Json.Serialization.JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
  public DateTimeOffset? ClearDateTimeUTC { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether delayed warning notifications are enabled.
  /// </summary>
  public bool DelayedWarningEnabled { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the message endpoint will be matched with the events SourceInstanceName or DestinationInstanceName.
  /// Match both to filter on the endpoint.
  /// </summary>
  public bool EndPointMatching { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the maximum number of events per group threshold check is enabled.
  /// When enabled, the system monitors the number of events in a group against the configured warning and error thresholds.
  /// </summary>
  public bool MaxEventsInGroupEnabled { get; set; }

  /// <summary>
  /// Gets or sets the error threshold for the maximum number of events allowed in a group.
  /// This value must be greater than the <see cref="MaxEventsInGroupWarningThreshold"/> when your are configuring numeric values.
  /// Null when using Zero Setup for Active Alerts and the warning threshold is given a value.
  /// </summary>
  public int? MaxEventsInGroupErrorThreshold { get; set; }

  /// <summary>
  /// Gets or sets the warning threshold for the maximum number of events allowed in a group before an warning event is logged.
  /// This value must be less than the <see cref="MaxEventsInGroupErrorThreshold"/> when your are configuring numeric values, differentiated from 0.
  /// Null when using Zero Setup for Active Alerts and the error threshold is given a value.
  /// </summary>
  public int? MaxEventsInGroupWarningThreshold { get; set; }

  /// <summary>
  /// Gets or sets the list of expected events associated with the current message exchange pattern.
  /// </summary>
  public List<ExpectedEvent> MatchingEvents { get; set; } = [];

  /// <summary>
  /// Gets or sets the maximum number of groups (search result rows) the Ack/Nak search queries may return. When a search matches
  /// more groups than this limit the result is reported as a searchable result with an explanatory message instead of a
  /// raw group listing. Must be a positive integer. Used together with <see cref="SearchTimeSpan"/> to describe the search.
  /// </summary>
  public int SearchMaxNumberOfGroups { get; set; }

  /// <summary>
  /// Gets or sets the time span value that defines the duration for searching Ack/Nak messages.
  /// Must be greater than zero. Together with <see cref="SearchMaxNumberOfGroups"/> it describes the search time span
  /// and the maximum number of groups returned by the Ack/Nak search.
  /// </summary>
  public TimeSpan SearchTimeSpan { get; set; }
}
