/*
 * Plain data holder that pairs a log timestamp with a single response time and an average value;
 * it has no behaviour of its own.
 */
using System;

using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WebServices.WorkerItems
{
    public class ResponseAverageStatistic
    {
        public DateTime LogDateTime { get; set; }
        public long ResponseTime { get; set; }
        public long Average { get; set; }
    }
}
