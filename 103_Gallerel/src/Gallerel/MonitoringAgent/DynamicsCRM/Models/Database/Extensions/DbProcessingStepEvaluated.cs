/*
 * Adds three evaluation results to a stored processing step. Nothing here sets them, so the dates
 * start null and HasFailed false until a caller fills them.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Extensions
{
    public class DbProcessingStepEvaluated : DbProcessingStep
    {
        public DateTimeOffset? MinWaitingCreatedOn { get; set; }
        public bool HasFailed { get; set; }
        public DateTimeOffset? ErrorCompletedOn { get; set; }
    }
}
