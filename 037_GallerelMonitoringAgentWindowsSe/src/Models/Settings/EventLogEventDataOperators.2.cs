/*
 * Chooses between exact-match and regex comparison of event data.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public enum EventLogEventDataOperators
    {
        Equals,
        RegEx
    }
}
