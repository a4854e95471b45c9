/*
 * Settings for one endpoint: the message types expected on it, and how long a gap without them may
 * last before a warning or an error.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.Settings
{
  /// <summary>
  /// Describes a message type that we expect to get on a specific endpoint within a specific time span.
  /// </summary>
  public class ExpectedEvent
  {
    public ExpectedEvent()
    {
      // Set in the constructor so that an entry deserialized without these spans still gets 15
      // minutes for a warning and 30 for an error.
      WarningTimeSpan = new TimeSpan(0, 15, 0);
      ErrorTimeSpan = new TimeSpan(0, 30, 0);
    }

    /// <summary>
    /// Id of the endpoint.
    /// </summary>
    public string EndPointId { get; set; }

    /// <summary>
    /// Time span after which Gallerel will generate an error if no event has been recieved.
    /// </summary>
    public TimeSpan ErrorTimeSpan { get; set; }

    /// <summary>
    /// The order in the list.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// List of expected message types related to the endpoint Id.
    /// </summary>
    public List<ExpectedMessageType> MessageTypes { get; set; } = [];

    /// <summary>
    /// Time span after which Gallerel will generate a warning if no event has been recieved.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; }

    // How a log event is recognised as this event: by its Message Type only, also by its
    // endpoint, or by the value of a Search Field.
    public EventIdentificationType IdentificationType { get; set; }

    public string? SearchFieldName { get; set; }

    public string? ValueSought { get; set; }

    // How many matching events one segment instance may hold; null leaves that side open.
    public int? OccurrencesWarningMin { get; set; }

    public int? OccurrencesWarningMax { get; set; }

    public int? OccurrencesErrorMin { get; set; }

    public int? OccurrencesErrorMax { get; set; }

    // The single Message Type of a schema-9.0.0 file; only the settings migration reads it (by
    // name), and it is never written back.
    [System.Text.Json.Serialization.JsonIgnore]
    public string? MessageType { get; set; }
  }
}
