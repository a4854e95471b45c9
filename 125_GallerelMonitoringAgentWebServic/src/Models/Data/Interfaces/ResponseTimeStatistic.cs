/*
 * Abstract base that only stores the LogDateTime that IStatistic requires.
 */
using System;

namespace Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces
{
    public abstract class ResponseTimeStatistic : IStatistic
    {
        public DateTime LogDateTime { get; set; }
    }
}
