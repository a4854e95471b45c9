/*
 * Abstract IStatistic base that supplies the LogDateTime timestamp for ping statistics.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

public abstract class PingStatistic : IStatistic
{
    public DateTime LogDateTime { get; set; }
}
