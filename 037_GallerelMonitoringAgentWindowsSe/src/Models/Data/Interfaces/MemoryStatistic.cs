/*
 * Abstract IStatistic base that supplies the LogDateTime timestamp for memory statistics.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

public abstract class MemoryStatistic : IStatistic
{
    public DateTime LogDateTime { get; set; }
}
