/*
 * One event-data filter: a data element name, a comparison operator and the value to compare
 * against.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class EventLogEventData
{
    #region Constructors

    #endregion

    #region Public Properties

    public string Name { get; set; }

    public EventLogEventDataOperators Operator { get; set; }

    public string Value { get; set; }

    /// <summary>
    /// Each call returns a new instance with an empty name and value and the Equals operator.
    /// </summary>
    public static EventLogEventData DefaultSettings()
    {
        EventLogEventData _EventLogFilter = new()
        {
            Name = string.Empty,
            Operator = EventLogEventDataOperators.Equals,
            Value = string.Empty
        };

        return _EventLogFilter;
    }

    #endregion
}
