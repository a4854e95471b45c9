/*
 * Four assembly status values, numbered as powers of two from 1 to 8.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public enum AssemblyStatus
    {
        OK = 1,
        NewerVersion = 2,
        DifferentLocations = 4,
        Error = 8
    }
}
