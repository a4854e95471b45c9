namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Base class for the Subscription View Model
/// </summary>
public class SubscriptionViewModelBase
{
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
}
