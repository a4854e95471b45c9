/*
 * The base of the resource group view models (details, statistics): names, subscription, location,
 * timestamps and logging flags. EnableLogging and UseGlobalLogging have internal setters, so only
 * the agent's own assemblies fill them.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Base class for the ResourceGroup View Model
/// </summary>
public class ResourceGroupViewModelBase
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the link to azure portal.
    /// </summary>
    /// <value>The link to azure portal.</value>
    public string? LinkToAzurePortal { get; set; }

    /// <summary>
    /// Gets or sets the tenant identifier.
    /// </summary>
    /// <value>The tenant identifier.</value>
    public string? TenantId { get; set; }

    /// <summary>
    /// Gets or sets the subscription identifier.
    /// </summary>
    /// <value>The subscription identifier.</value>
    public Guid SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the name of the subscription.
    /// </summary>
    /// <value>The name of the subscription.</value>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// Gets or sets the resource group location.
    /// </summary>
    /// <value>The resource group location.</value>
    public string? ResourceGroupLocation { get; set; }

    /// <summary>
    /// Gets or sets the created time formatted.
    /// </summary>
    /// <value>The created time formatted.</value>
    public string CreatedTimeFormatted { get; set; }

    /// <summary>
    /// Gets or sets the changed time formatted.
    /// </summary>
    /// <value>The changed time formatted.</value>
    public string ChangedTimeFormatted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the disable in configuration option is shown.
    /// </summary>
    /// <value><c>true</c> if the option is shown; otherwise, <c>false</c>.</value>
    public bool ShowDisableInConfig { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string? Description { get; set; }

    /// <summary>
    /// Gets a value indicating whether [enable logging].
    /// </summary>
    /// <value><c>true</c> if [enable logging]; otherwise, <c>false</c>.</value>
    public bool EnableLogging { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether [use global logging].
    /// </summary>
    /// <value><c>true</c> if [use global logging]; otherwise, <c>false</c>.</value>
    public bool UseGlobalLogging { get; internal set; }
}
