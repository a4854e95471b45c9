using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class ResourceGroupViewModel
{
    public ResourceGroupViewModel()
    {
        this.ResourceGroups = new List<MonitoredResourceGroup>();
    }

    public string SubscriptionName { get; set; }

    public string DisplayName { get; set; }

    public string LinkToAzurePortal { get; set; }

    public string State { get; set; }

    public string TenantId { get; set; }

    public string SubscriptionId { get; set; }

    public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }

    public string AuthorizationSource { get; set; }

    /// <summary>
    /// The constructor starts ResourceGroups empty. Setting it to null makes this count throw.
    /// </summary>
    public int ResourceGroupCount => this.ResourceGroups.Count;

    public List<MonitoredResourceGroup> ResourceGroups { get; set; }

    public Order Sort { get; set; }
    /// <summary>
    /// Any Sort value other than Order.ASC gives the descending icon.
    /// </summary>
    public string OrderIcon
    {
        get
        {
            if (this.Sort == Order.ASC)
                return "fa-sort-up";

            return "fa-sort-down";
        }
    }
}

// This file's copy of ResourceGroupViewModelBase repeats the one built once, in the library both agents
// share (ResourceGroupViewModelBase.cs), so it stays out of the build.
#if AZURE_LOGIC_APPS_OWN_RESOURCE_GROUP_VIEW_MODEL_BASE
public class ResourceGroupViewModelBase
{
    public string Name { get; set; }

    public string LinkToAzurePortal { get; set; }

    public string TenantId { get; set; }

    public Guid SubscriptionId { get; set; }

    public string SubscriptionName { get; set; }

    public string ResourceGroupLocation { get; set; }

    public string? CreatedTimeFormatted { get; set; }

    public string? ChangedTimeFormatted { get; set; }

    public bool ShowDisableInConfig { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// These two setters are internal, so only code in this assembly can set them.
    /// </summary>
    public bool EnableLogging { get; internal set; }

    public bool UseGlobalLogging { get; internal set; }
}
#endif

public class ResourceGroupViewModelDetails : ResourceGroupViewModelBase
{
    public bool HasWebSiteName { get; set; } = false;

    /// <summary>
    /// Starts true, while HasWebSiteName starts false; callers set the values they need.
    /// </summary>
    public bool HasConsumption { get; set; } = true;

    public ResourceGroupViewModelDetails()
    {
        ChangedViewModel = new List<DateTimeCreatedChangedViewModel>();
    }

    public string WebSiteName { get; set; }
    public ErrorDto Error { get; set; }
    public bool HasError => this.Error != null;
    public List<DateTimeCreatedChangedViewModel> ChangedViewModel { get; set; }
    /// <summary>
    /// Unlike the other WorkflowCount-style properties, this one returns 0 when the list is null
    /// instead of throwing.
    /// </summary>
    public int LogicAppsCount { get => this.ChangedViewModel == null ? 0 : this.ChangedViewModel.Count; }

    public bool HasStoppedWebSites { get; set; }

    public ResourceGroupSettingsViewModel ResourceGroupSettings { get; set; }
}

/// <summary>
/// The parameterless constructor lets serializers and model binders create the object and fill the
/// properties afterwards.
/// </summary>
public class ResubmitWorkflowRun
{
    public string Id { get; set; }
    public string Trigger { get; set; }

    public ResubmitWorkflowRun()
    { }

    public ResubmitWorkflowRun(string id, string trigger)
    {
        Id = id;
        Trigger = trigger;
    }
}

public class ResubmitWorkflowRunResult
{
    public string Id { get; set; }
    public bool Resubmitted { get; set; }
    public Contracts.Agent.Actions.ApiResponseDto ApiResponse { get; set; }

    public ResubmitWorkflowRunResult()
    { }

    public ResubmitWorkflowRunResult(string id, bool resubmitted, Contracts.Agent.Actions.ApiResponseDto apiResponse) : this()
    {
        Id = id;
        Resubmitted = resubmitted;
        ApiResponse = apiResponse;
    }
}

public class SubscriptionPoliciesViewModel
{
    public string LocationPlacementId { get; set; }

    public string QuotaId { get; set; }

    public string SpendingLimit { get; set; }
}
