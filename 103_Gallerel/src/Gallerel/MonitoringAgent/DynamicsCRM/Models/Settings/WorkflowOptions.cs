/*
 * Holds one instance's settings for rating workflows and processing steps, plus limits on run
 * history. The four IWorkflowTime members are the timing fields that a SpecificTime can replace
 * for a named item. The other fields apply to the whole instance.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
    /// <summary>
    /// How an instance's workflows and processing steps are rated, and how much of their run
    /// history is read and kept.
    /// </summary>
    public class WorkflowOptions : IWorkflowTime
    {
        public bool Enabled { get; set; }
        public bool IncludeDraft { get; set; }
        public bool TimeEvaluateReadyWaitingForResources { get; set; }
        public bool TimeEvaluateSuspendedWaiting { get; set; }
        public bool ErrorFailedWorkflow { get; set; }
        public bool ErrorFailedProcessingStep { get; set; }
        public TimeSpan WarningTimeSpan { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
        public TimeSpan HistoryTimeSpan { get; set; }
        public int HistorySize { get; set; }

        /// <summary>
        /// Unset fields keep their C# defaults, so IncludeDraft, TimeEvaluateSuspendedWaiting and
        /// ErrorFailedProcessingStep are false. A run gives a warning after 8 hours and an error
        /// after 16. History covers 30 days and 100 runs.
        /// </summary>
        public static WorkflowOptions GetDefaults()
        {
            return new WorkflowOptions
            {
                Enabled = true,
                TimeEvaluateReadyWaitingForResources = true,
                ErrorFailedWorkflow = true,
                WarningTimeSpan = new TimeSpan(8, 0, 0),
                ErrorTimeSpan = new TimeSpan(16, 0, 0),
                HistoryTimeSpan = new TimeSpan(30, 0, 0, 0),
                HistorySize = 100
            };
        }
    }
}
