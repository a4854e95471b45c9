/*
 * Exposes four upper-case server status strings as get-only properties, so every comparison uses
 * one spelling.
 */
namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Status strings the hybrid servers report.
    /// </summary>
    public static class ServerStates
    {
        public static string Created { get { return "CREATED"; } }
        public static string Connected { get { return "CONNECTED"; } }
        public static string Running { get { return "RUNNING"; } }
        public static string Disconnected { get { return "DISCONNECTED"; } }
    }
}
