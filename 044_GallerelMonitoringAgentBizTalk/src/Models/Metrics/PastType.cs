/*
 * Three look-back spans; Hour is zero, so an unset value means Hour.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Metrics
{
    public enum PastType
    {
        Hour = 0,
        Day = 1,
        Week = 2
    }
}
