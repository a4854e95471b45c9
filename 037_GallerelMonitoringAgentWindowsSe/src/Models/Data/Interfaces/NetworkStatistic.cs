/*
 * Abstract IStatistic base that supplies the LogDateTime timestamp for network statistics.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

public abstract class NetworkStatistic : IStatistic
{
    public DateTime LogDateTime { get; set; }
}
