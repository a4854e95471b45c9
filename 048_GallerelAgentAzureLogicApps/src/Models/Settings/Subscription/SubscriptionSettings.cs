using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

/// <summary>Represents an Azure Logic Apps monitoring subscription configuration.</summary>
public class SubscriptionSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether this subscription is enabled for monitoring.
    /// Default is <c>false</c> — must be explicitly set to <c>true</c> to start streaming from that Azure subscription.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the Azure Subscription Name (human-readable, e.g. "Integrations-Shared").
    /// Selectable from <c>GET /api/test/subscriptions</c>.
    /// Unique per monitoring agent.
    /// </summary>
    /// <example>Integrations-Shared</example>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets the Azure resource GUID for this subscription, parsed from <see cref="SubscriptionId"/>.
    /// This property is for internal use only and should not be exposed in configuration APIs or UI fields.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Guid GetAzureId => Guid.Parse(this.SubscriptionId);

    /// <summary>
    /// Gets or sets the Azure Subscription GUID (technical identifier, auto-populated).
    /// Not shown in the UI — treat as read-only after wizard fetches it.
    /// Example: <c>00000000-0000-0000-0000-000000000000</c>
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000000</example>
    public string SubscriptionId { get; set; } = Guid.Empty.ToString();

    /// <summary>
    /// Gets or sets the Azure AD Tenant Id.
    /// </summary>
    public string TenantId { get; set; }

    /// <summary>
    /// Gets or sets the Azure AD Client Id (Application Id).
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000000</example>
    public string ClientId { get; set; }

    /// <summary>
    /// Gets or sets the Azure AD Client Secret Value (not the Secret Id).
    /// Create in Entra ID → App registrations → Certificates &amp; secrets → New client secret.
    /// Must have the <c>Reader</c> role assigned at subscription level to read Logic Apps and Event Hubs.
    /// Marked with <see cref="ProtectAttribute"/> so it is masked in logs and the management UI.
    /// </summary>
    /// <example>your-client-secret</example>
    [Protect]
    public string ClientSecret { get; set; }

    /// <summary>
    /// Gets or sets the list of Event Hub configurations for this subscription (multi-region support).
    /// At least one enabled entry is required when <see cref="Enabled"/> is <c>true</c>.
    /// </summary>
    public List<EventHubSettings> EventHubs { get; set; } = [];

    /// <summary>
    /// Gets or sets the Resource groups belonging to this subscription.
    /// The wizard auto-populates all existing resource groups; at minimum one must be enabled.
    /// </summary>
    public List<ResourceGroup.ResourceGroupSettings> ResourceGroups { get; set; } = [];

    /// <summary>Log configuration for this subscription (collection frequency, level filters).</summary>
    public LogSettings Log { get; set; } = new() { Repetitions1stLevel = true };

    /// <summary>
    /// Gets or sets the shared Workflow configuration for this subscription.
    /// </summary>
    public WorkflowConfiguration Workflows { get; set; } = new();
}
