/*
 * Marks a record that carries the date and time it was logged.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces
{
    public interface IStatistic
    {
        DateTime LogDateTime { get; set; }
    }
}
