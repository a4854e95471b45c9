/*
 * The base threshold contract: a single integer warning count.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings.Interfaces
{
    public interface IWarningCountThreshold
    {
        int WarningThreshold { get; set; }
    }
}
