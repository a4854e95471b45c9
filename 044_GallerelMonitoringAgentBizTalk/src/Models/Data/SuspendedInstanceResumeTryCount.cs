/*
 * Counts how many times resuming a given suspended instance has been tried.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    public class SuspendedInstanceResumeTryCount
    {
        public Guid SuspendedInstanceId { get; set; }
        public int ResumeTryCount { get; set; }
    }
}
