/*
 * Free-space evaluation: none, a fixed amount or a percentage.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public enum FreeEvaluationType
    {
        None,
        Fixed,
        Percent
    }
}
