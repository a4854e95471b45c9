/*
 * Kinds of service behind a suspended instance; the default value, zero, is Unknown.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    public enum SuspendedInstanceServiceType
    {
        Unknown = 0,
        Orchestration = 1,
        ReceivePort = 2,
        SendPort = 3
    }
}
