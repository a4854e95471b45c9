/*
 * Process-wide mutable switch, false until some code sets it.
 */
namespace Gallerel.MonitoringAgent.WindowsServer
{
    public static class DebugFlag
    {
        public static bool DebugMode { get; set; }
    }
}
