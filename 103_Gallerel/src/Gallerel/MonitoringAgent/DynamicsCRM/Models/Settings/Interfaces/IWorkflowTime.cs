using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces
{
    /// <summary>
    /// The timing WorkflowHelper.Evaluate rates a run with: which waiting states are timed and
    /// after how long they give a warning or an error.
    /// </summary>
    public interface IWorkflowTime
    {
        bool TimeEvaluateReadyWaitingForResources { get; }
        bool TimeEvaluateSuspendedWaiting { get; }
        TimeSpan WarningTimeSpan { get; }
        TimeSpan ErrorTimeSpan { get; }
    }
}
