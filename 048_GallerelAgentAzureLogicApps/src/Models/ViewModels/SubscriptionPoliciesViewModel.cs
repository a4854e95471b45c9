/*
 * Holds three subscription policy values as optional strings, with no checks or conversion: a
 * location placement id, a quota id and a spending limit.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model for local policie
/// </summary>
public class SubscriptionPoliciesViewModel
{
    /// <summary>
    /// Gets or sets the location placement identifier.
    /// </summary>
    /// <value>The location placement identifier.</value>
    public string? LocationPlacementId
    {
        get; set;
    }
    /// <summary>
    /// Gets or sets the quota identifier.
    /// </summary>
    /// <value>The quota identifier.</value>
    public string? QuotaId
    {
        get; set;
    }


    /// <summary>
    /// Gets or sets the spending limit.
    /// </summary>
    /// <value>The spending limit.</value>
    public string? SpendingLimit
    {
        // The spending limit is kept as text, not as a number.
        get; set;
    }
}
