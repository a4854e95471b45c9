/*
 * Record of one audited operation: what was done, to which named item of which type and
 * application, by whom and when.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    public class Audit
    {
        public string ApplicationName { get; set; }
        public DateTimeOffset Created { get; set; }
        public string CreatedBy { get; set; }
        public string Name { get; set; }
        public string Operation { get; set; }
        public string Type { get; set; }
    }
}
