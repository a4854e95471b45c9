/*
 * Adds an error count limit to the inherited warning count limit.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;

public class CountThreshold : WarningCountThreshold, ICountThreshold
{
    public int ErrorThreshold { get; set; }
}
