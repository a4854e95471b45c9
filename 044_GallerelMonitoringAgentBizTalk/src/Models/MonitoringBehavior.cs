/*
 * Seven internal monitoring behaviors, numbered implicitly from 0 (Scheduled) to 6
 * (HealthScanner).
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    internal enum MonitoringBehavior
    {
        Scheduled,
        ScheduledCritical,
        ScheduledLongRunning,
        Continuous,
        Triggered,
        Conditional,
        HealthScanner
    }
}
