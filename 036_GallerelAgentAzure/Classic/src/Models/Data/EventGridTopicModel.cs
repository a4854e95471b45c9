/*
 * Describes an Event Grid custom topic's endpoint, input schema, network, authentication and
 * identity settings, with flags derived on read from these and from inherited fields.
 */
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class EventGridTopicModel : AzureResourceModel
{
    public string? Endpoint { get; set; }
    public string? InputSchema { get; set; }
    public string? PublicNetworkAccess { get; set; }
    public bool? DisableLocalAuth { get; set; }
    public int SubscriptionCount { get; set; }
    public string? IdentityType { get; set; }
    public string? IdentityPrincipalId { get; set; }
    public string? MinimumTlsVersion { get; set; }
    public string? DataResidencyBoundary { get; set; }

    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    public bool IsPrivateNetworkOnly => string.Equals(PublicNetworkAccess, "Disabled", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Only an explicit true counts, so a null value reads as local authentication allowed.
    /// </summary>
    public bool RequiresAadAuthentication => DisableLocalAuth == true;
    /// <summary>
    /// Each of the three schema flags compares one exact literal, ignoring case; any other or null
    /// InputSchema makes all three false.
    /// </summary>
    public bool UsesEventGridSchema => string.Equals(InputSchema, "EventGridSchema", StringComparison.OrdinalIgnoreCase);
    public bool UsesCloudEventsSchema => string.Equals(InputSchema, "CloudEventSchemaV1_0", StringComparison.OrdinalIgnoreCase);
    public bool UsesCustomSchema => string.Equals(InputSchema, "CustomEventSchema", StringComparison.OrdinalIgnoreCase);
    public bool HasSystemAssignedIdentity => !string.IsNullOrWhiteSpace(IdentityType) && IdentityType.Contains("SystemAssigned", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Relies on the stored count rather than a list, so it is only as current as the value last
    /// put in SubscriptionCount.
    /// </summary>
    public bool HasSubscriptions => SubscriptionCount > 0;
}
