/*
 * Ways a setting can be evaluated; None is the default value.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public enum EvaluationType
    {
        None,
        Fixed,
        Percent,
        ComesFirst
    }
}
