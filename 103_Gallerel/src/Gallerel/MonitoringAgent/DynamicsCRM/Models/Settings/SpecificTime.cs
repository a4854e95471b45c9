using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
    /// <summary>
    /// Timing that replaces the instance's workflow options for the workflow or processing step
    /// of this name.
    /// </summary>
    public class SpecificTime : IWorkflowTime
    {
        public string Name { get; set; }
        public bool TimeEvaluateReadyWaitingForResources { get; set; }
        public bool TimeEvaluateSuspendedWaiting { get; set; }
        public TimeSpan WarningTimeSpan { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
    }
}
