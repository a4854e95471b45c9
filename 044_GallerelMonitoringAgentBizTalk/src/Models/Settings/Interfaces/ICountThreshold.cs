/*
 * Extends the warning count threshold with an error count threshold.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings.Interfaces
{
    public interface ICountThreshold: IWarningCountThreshold
    {
        int ErrorThreshold { get; set; } 
    }
}
