/*
 * Evaluation modes numbered 0 to 2, so default(FreeEvaluationType) is None.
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
