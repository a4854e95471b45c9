/*
 * An internal four-level scale, numbered implicitly from 0 (Ok) to 3 (Error).
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    internal enum SqlAgentJobHealth
    {
        Ok,
        Info,
        Warning,
        Error
    }
}
