/*
 * View model for a workflow's details page, holding its identity, times and a list of diagnostic
 * settings. Both classes turn state into ready-made HTML icon markup and tooltip text, so a view
 * only has to print strings. Diagnostics starts as an empty list rather than null.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class WorkflowDetailsViewModel
{
    public WorkflowDetailsViewModel()
    {
        Diagnostics = new List<Diagnostic>();
    }

    public string Kind { get; set; }

    public string SubscriptionName { get; set; }

    public string SubscriptionId { get; set; }

    public string Name { get; set; }

    public string LinkToAzure { get; set; }

    public string ResourceGroupName { get; set; }

    public string WorkflowLocation { get; set; }

    public string CreatedTimeFormatted { get; set; }

    public string ChangedTimeFormatted { get; set; }

    public bool ShowDisableInConfig { get; set; }

    public string WebSiteName { get; set; }

    public List<Diagnostic> Diagnostics { get; set; }

    public string MonitoringText { get; set; }

    public string MonitoringTitle { get; set; }

    /// <summary>
    /// Only this assembly can set State. StateIcon shows the green play icon only when
    /// Strings.Compare matches State against "Enabled"; every other result shows the red stop icon.
    /// </summary>
    internal string State { get; set; }
    public string StateIcon
    {
        get { return Strings.Compare(State, "Enabled", true) ? "<i class=\"far fa-fw fa-play-circle text-success\"></i>" : "<i class=\"far fa-fw fa-stop-circle text-danger\"></i>"; }
    }
    /// <summary>
    /// State is concatenated as it is, so a null State yields "This workflow is " with nothing
    /// after it.
    /// </summary>
    public string StateTitleText { get { return "This workflow is " + State; } }

    /// <summary>
    /// Views can read ClearTime, but only this assembly can assign it.
    /// </summary>
    public string ClearTime { get; internal set; }
}

public class Diagnostic
{
    public string EventHubName { get; set; }

    public bool EventHubNameFound { get; set; }

    /// <summary>
    /// Both the tooltip and the icon depend only on EventHubNameFound; EventHubName itself is not
    /// inspected here.
    /// </summary>
    public string EventHubNameNotFoundTitleText
    {
        get
        {
            if (!EventHubNameFound)
                return "There is no Event Hub configuration for this Event Hub. This is probably an invalid configuration. Please review the diagnostic settings in Azure and the Agent Logging configuration for this Subscription";

            return "An Event Hub configuration exists for this Event Hub";
        }
    }
    public string EventHubNameNotFoundIcon
    {
        get { return EventHubNameFound ? "<i class=\"fal fa-fw fa-check-circle text-success\"> </i>" : "<i class=\"fal fa-fw fa-exclamation-triangle text-warning\"> </i>"; }
    }
    public string Name { get; set; }

    public bool WorkflowRuntimeEnabled { get; set; }

    public string WorkflowRuntimeEnabledIcon
    {
        get { return WorkflowRuntimeEnabled ? "<i class=\"fal fa-fw fa-square-check text-success\"></i>" : "<i class=\"fal fa-fw fa-times-circle text-danger\"></i>"; }
    }
    public string WorkflowRuntimeTitleText
    {
        get { return WorkflowRuntimeEnabled ? "The workflow run-time is enabled for this diagnostics setting" : "The workflow run-time is not enabled for this diagnostics setting"; }
    }
}
