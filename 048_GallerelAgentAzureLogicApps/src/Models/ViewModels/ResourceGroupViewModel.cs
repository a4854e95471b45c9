/*
 * Models a resource group for display at two levels, on ResourceGroupViewModelBase (its own file,
 * built in the library both agents share). A details model adds web site
 * state, an error, a list of created and changed entries and the group's settings view. A
 * subscription-level list model holds monitored resource groups with a sort order. Counts and
 * flags such as HasError and ResourceGroupCount are computed from the current data on each read.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Details of one resource group. Unlike the statistics model, HasWebSiteName here is a plain
/// stored flag and is not derived from WebSiteName, so setting WebSiteName alone leaves it false.
/// HasConsumption starts as true and HasWebSiteName as false until a caller sets them.
/// </summary>
public class ResourceGroupViewModelDetails : ResourceGroupViewModelBase
{
    /// <summary>
    /// Gets a value indicating whether this instance has web site iName.
    /// </summary>
    /// <value><c>true</c> if this instance has web site name; otherwise, <c>false</c>.</value>
    public bool HasWebSiteName { get; set; } = false;

    /// <summary>
    /// Gets a value indicating whether this instance has Consumption.
    /// </summary>
    /// <value><c>true</c> if this instance has Consumption; otherwise, <c>false</c>.</value>
    public bool HasConsumption { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceGroupViewModelDetails"/> class.
    /// </summary>
    public ResourceGroupViewModelDetails()
    {
        // The list starts empty, but the property is nullable and may still be set to null, which
        // LogicAppsCount treats as 0.
        ChangedViewModel = [];
    }

    /// <summary>
    /// Gets or sets the name of the web site.
    /// </summary>
    /// <value>The name of the web site.</value>
    public string? WebSiteName { get; set; }

    /// <summary>
    /// Gets or sets the error.
    /// </summary>
    /// <value>The error.</value>
    public Gallerel.Contracts.Agent.ApiCollection.ErrorDto? Error { get; set; }

    /// <summary>
    /// TRUE if an ERRORis present.
    /// </summary>
    /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
    public bool HasError
    {
        // True whenever an ErrorDto is attached, whatever its content.
        get { return Error != null; }
    }

    /// <summary>
    /// Gets or sets the RE list.
    /// </summary>
    /// <value>The RE list.</value>
    public List<DateTimeCreatedChangedViewModel>? ChangedViewModel { get; set; }

    /// <summary>
    /// Gets the count of logic apps.
    /// </summary>
    /// <value>The logic apps count.</value>
    public int LogicAppsCount
    {
        get
        {
            // The number of created/changed entries serves as the logic app count. A null list
            // gives 0 rather than an exception, and an empty list also gives 0.
            return ChangedViewModel == null
                ? 0
                : ChangedViewModel.Count;
        }
    }

    /// <summary>
    /// TRUE if web site has been stopped.
    /// </summary>
    public bool HasStoppedWebSites { get; set;}

    /// <summary>
    /// Settings and configuration for this resource groyp.
    /// </summary>
    public ResourceGroupSettingsViewModel? ResourceGroupSettings { get; set; }
}

/// <summary>
/// ResourceGroup view models
/// </summary>
public class ResourceGroupViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceGroupViewModel"/> class.
    /// </summary>
    public ResourceGroupViewModel()
    {
        // Starts empty so ResourceGroupCount is 0 and views can loop over the list before any
        // group is added.
        ResourceGroups = [];
    }

    /// <summary>
    /// Gets or sets the name of the subscription.
    /// </summary>
    /// <value>The name of the subscription.</value>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the link to azure portal.
    /// </summary>
    /// <value>The link to azure portal.</value>
    public string? LinkToAzurePortal { get; set; }

    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    /// <value>The state.</value>
    public string? State { get; set; }

    /// <summary>
    /// Gets or sets the tenant identifier.
    /// </summary>
    /// <value>The tenant identifier.</value>
    public string? TenantId { get; set; }

    /// <summary>
    /// Gets or sets the subscription identifier.
    /// </summary>
    /// <value>The subscription identifier.</value>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the subscription policies.
    /// </summary>
    /// <value>The subscription policies.</value>
    public SubscriptionPoliciesViewModel? SubscriptionPolicies { get; set; }
    /// <summary>
    /// The authorization source
    /// </summary>
    /// <value>The local authorization source.</value>
    public string? AuthorizationSource { get; set; }

    /// <summary>
    /// Gets the resource group count.
    /// </summary>
    /// <value>The resource group count.</value>
    public int ResourceGroupCount
    {
        get
        {
            // Reads the list directly, so assigning null to ResourceGroups would make this throw.
            return ResourceGroups.Count;
        }
    }

    /// <summary>
    /// Gets or sets the resource groups.
    /// </summary>
    /// <value>The resource groups.</value>
    public List<MonitoredResourceGroup> ResourceGroups { get; set; }

    /// <summary>
    /// Current sort order
    /// </summary>
    public Order Sort { get; set; }

    /// <summary>
    /// Gets the icon to use for the current sorting order.
    /// </summary>
    public string OrderIcon
    {
        get
        {
            // Only ascending order shows the up icon; any other Order value shows the down icon.
            if (Sort == Order.ASC)
            {
                return "fa-sort-up";
            }

            return "fa-sort-down";
        }
    }
}
