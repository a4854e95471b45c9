/*
 * Holds a single warning count limit, which CountThreshold extends with an error limit.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base
{
    using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Interfaces;

    public class WarningCountThreshold : IWarningCountThreshold
    {
        public int WarningThreshold { get; set; }
    }
}
