/*
 * Abstract IStatistic base that supplies the LogDateTime timestamp for CPU statistics.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

public abstract class CpuStatistic : IStatistic
{
    public DateTime LogDateTime { get; set; }
}
