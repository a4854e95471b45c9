/*
 * Declares the two evaluation modes that settings quota validation checks.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public enum EvaluationType
    {
        ComesFirst,
        Percent
    }
}
