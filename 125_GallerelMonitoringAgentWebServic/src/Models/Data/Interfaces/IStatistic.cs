/*
 * Gives each sample the timestamp that ValueMetrics uses to place it in time windows.
 */
using System;

namespace Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces
{
    public interface IStatistic
    {
        DateTime LogDateTime { get; set; }
    }
}
