/*
 * Gives a statistic record its log timestamp.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces
{
    public interface IStatistic
    {
        DateTime LogDateTime { get; set; }
    }
}
