/*
 * Holds a single process-wide, settable debug switch that starts as false.
 */
namespace Gallerel.MonitoringAgent.BizTalk
{
    public static class DebugFlag
    {
        public static bool DebugMode { get; set; } = false;
    }
}
