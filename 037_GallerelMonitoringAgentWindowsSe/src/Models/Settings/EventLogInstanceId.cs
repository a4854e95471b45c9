/*
 * Wraps one numeric event instance id. DefaultSettings returns a new instance whose value is zero.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class EventLogInstanceId
{
    #region Constructors

    #endregion

    #region Public Properties

    public long Value { get; set; }
    public static EventLogInstanceId DefaultSettings()
    {
        EventLogInstanceId _EventLogInstanceId = new()
        {
            Value = 0
        };

        return _EventLogInstanceId;
    }

    #endregion
}
