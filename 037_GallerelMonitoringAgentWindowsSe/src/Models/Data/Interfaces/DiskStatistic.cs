/*
 * Abstract IStatistic base that supplies the LogDateTime timestamp for disk statistics.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

public abstract class DiskStatistic : IStatistic
{
    public DateTime LogDateTime { get; set; }
}
