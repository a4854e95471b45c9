/*
 * Port kinds with explicit values 0, 1 and 4; casting 2 or 3 yields unnamed values.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    public enum SuspendedInstansesPortType
    {
        Receive = 0,
        Send = 1,
        Orchestration = 4,
    }
}
