/*
 * Describes one workflow for a details page, together with the diagnostic settings attached to it.
 * WorkflowDetailsViewModel stores names, subscription, resource group, location, formatted times
 * and monitoring texts. It also turns its internal State into a play or stop icon and a title
 * line. Each Diagnostic holds an event hub name, a diagnostic name and two flags. From those flags
 * it derives an icon and hover text showing whether the event hub appears in the agent's
 * configuration and whether the workflow run-time is enabled. All derived values are recomputed on
 * every read, so only the stored fields need setting.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Logic appp dashboard item
/// </summary>
public class WorkflowDetailsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowDetailsViewModel"/> class.
    /// </summary>
    public WorkflowDetailsViewModel()
    {
        // Starts empty, so a workflow without diagnostic settings renders an empty list instead of
        // failing on null.
        Diagnostics = [];
    }


    /// <summary>
    /// Only code in this assembly can set State, and both StateIcon and StateTitleText read it.
    /// StateIcon compares it to "Enabled" using the project's Compare extension with true as the
    /// flag; any other value, such as "Disabled", gets the red stop icon. StateTitleText appends
    /// the raw text, for example "This workflow is Disabled", and an unset State leaves just "This
    /// workflow is ".
    /// </summary>
    internal string State { get; set; } = null!;

    /// <summary>
    /// Indiccator used to verify Logic App Type (Consumption or Standard)
    /// </summary>
    public string Kind { get; set; } = null!;

    /// <summary>
    /// Logic App Subscription Name
    /// </summary>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// Logic App Subscription ID
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Logic App Name
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Link to Azure
    /// </summary>
    public string? LinkToAzure { get; set; }

    /// <summary>
    /// Logic App Resource Group Name
    /// </summary>
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Logic App Location
    /// </summary>
    public string? WorkflowLocation { get; set; }

    /// <summary>
    /// Create Date
    /// </summary>
    public string? CreatedTimeFormatted { get; set; }

    /// <summary>
    /// Modified date
    /// </summary>
    public string? ChangedTimeFormatted { get; set; }

    /// <summary>
    /// TRUE if the disable in configuration option is shown
    /// </summary>
    public bool ShowDisableInConfig { get; set; }

    /// <summary>
    /// The Web site connected to this Logic App
    /// </summary>
    public string? WebSiteName { get; set; }

    /// <summary>
    /// Diagnostics for this Workflow
    /// </summary>
    public List<Diagnostic> Diagnostics { get; set; }

    /// <summary>
    /// The Diagnostic informaiton
    /// </summary>
    public string? MonitoringText { get; set; }

    /// <summary>
    /// The Diagnostic informaiton
    /// </summary>
    public string? MonitoringTitle { get; set; }

    /// <summary>
    /// State ICON
    /// </summary>
    public string StateIcon => State.Compare("Enabled", true)
            ? @"<i class=""far fa-fw fa-play-circle text-success""></i>"
            : @"<i class=""far fa-fw fa-stop-circle text-danger""></i>";

    /// <summary>
    /// State title text
    /// </summary>
    public string StateTitleText => @"This workflow is " + State;

    /// <summary>
    /// Time of Last Message Received
    /// </summary>
    public string? ClearTime { get; internal set; }
}


/// <summary>
/// Diagnostics model
/// </summary>
public class Diagnostic()
{
    /// <summary>
    /// Event Hub Name
    /// </summary>
    public string EventHubName { get; set; } = null!;

    /// <summary>
    /// TRUE if Event Hub Name found in configuration
    /// </summary>
    public bool EventHubNameFound { get; set; }

    /// <summary>
    /// Event Hub not found ine configuration
    /// </summary>
    public string EventHubNameNotFoundTitleText => !EventHubNameFound
            ? @"There is no Event Hub configuration for this Event Hub. This is probably an invalid configuration. Please review the diagnostic settings in Azure and the Agent Logging configuration for this Subscription"
            : @"An Event Hub configuration exists for this Event Hub";

    /// <summary>
    /// Icon showing whether the Event Hub Name was found in configuration
    /// </summary>
    public string EventHubNameNotFoundIcon => EventHubNameFound
            ? @"<i class=""fal fa-fw fa-check-circle text-success""> </i>"
            : @"<i class=""fal fa-fw fa-exclamation-triangle text-warning""> </i>";

    /// <summary>
    /// Name of diagnostic
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// True if the workflow run-time is enabled
    /// </summary>
    public bool WorkflowRuntimeEnabled { get; set; }

    /// <summary>
    /// Icon showing whether the workflow run-time is enabled
    /// </summary>
    public string WorkflowRuntimeEnabledIcon => WorkflowRuntimeEnabled
            ? @"<i class=""fal fa-fw fa-square-check text-success""></i>"
            : @"<i class=""fal fa-fw fa-times-circle text-danger""></i>";

    /// <summary>
    /// Title text showing whether the workflow run-time is enabled
    /// </summary>
    public string WorkflowRuntimeTitleText => WorkflowRuntimeEnabled
            ? @"The workflow run-time is enabled for this diagnostics setting"
            : @"The workflow run-time is not enabled for this diagnostics setting";
}
