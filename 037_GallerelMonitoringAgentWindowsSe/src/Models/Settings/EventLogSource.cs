/*
 * Holds one event source name filter. DefaultSettings returns a new instance whose name is an
 * empty string rather than null.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class EventLogSource
{
    #region Constructors

    #endregion

    #region Public Properties

    public string Name { get; set; }

    public static EventLogSource DefaultSettings()
    {
        EventLogSource _EventLogFilter = new()
        {
            Name = string.Empty
        };

        return _EventLogFilter;
    }

    #endregion
}
