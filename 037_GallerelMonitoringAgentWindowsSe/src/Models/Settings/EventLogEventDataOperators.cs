/*
 * Event data match operators. Equals is 0, so it is the enum's default value.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public enum EventLogEventDataOperators
    {
        Equals = 0,
        RegEx = 1
    }
}
