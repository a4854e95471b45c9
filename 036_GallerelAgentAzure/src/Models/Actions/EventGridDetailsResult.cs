namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Azure Event Grid Topic details operation.
/// </summary>
public class EventGridDetailsResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the Event Grid Topic name.
    /// </summary>
    public required string TopicName { get; set; }

    /// <summary>
    /// Gets or sets the Event Grid Topic endpoint URL.
    /// </summary>
    public string? Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the event schema used by the topic (cloudeventschemav1_0, customeventschema, eventgridschema).
    /// </summary>
    public string? InputSchema { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state (Succeeded, Failed, Canceled, etc.).
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets the public network access setting (Enabled or Disabled).
    /// </summary>
    public string? PublicNetworkAccess { get; set; }

    /// <summary>
    /// Gets or sets whether shared access key authentication is disabled.
    /// </summary>
    public bool? DisableLocalAuth { get; set; }

    /// <summary>
    /// Gets or sets the Event Grid Topic location.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the resource tags.
    /// </summary>
    public Dictionary<string, string> Tags { get; set; } = [];

    /// <summary>
    /// Gets or sets the managed identity type (None, SystemAssigned, UserAssigned, SystemAssigned, UserAssigned).
    /// </summary>
    public string? IdentityType { get; set; }

    /// <summary>
    /// Gets or sets the managed identity principal ID.
    /// </summary>
    public string? IdentityPrincipalId { get; set; }

    /// <summary>
    /// Gets or sets the managed identity tenant ID.
    /// </summary>
    public string? IdentityTenantId { get; set; }

    /// <summary>
    /// Gets or sets the IP firewall rules.
    /// </summary>
    public List<string> InboundIpRules { get; set; } = [];

    /// <summary>
    /// Gets or sets the minimal TLS version allowed.
    /// </summary>
    public string? MinimumTlsVersionAllowed { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp (UTC).
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last modification timestamp (UTC).
    /// </summary>
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the full Azure resource ID of the Event Grid Topic.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static EventGridDetailsResult Succeeded(
        string topicName,
        string message,
        string? endpoint = null,
        string? inputSchema = null,
        string? provisioningState = null,
        string? publicNetworkAccess = null,
        bool? disableLocalAuth = null,
        string? location = null,
        Dictionary<string, string>? tags = null,
        string? identityType = null,
        string? identityPrincipalId = null,
        string? identityTenantId = null,
        List<string>? inboundIpRules = null,
        string? minimumTlsVersionAllowed = null,
        DateTimeOffset? createdAtUtc = null,
        DateTimeOffset? updatedAtUtc = null,
        string? resourceId = null)
    {
        // Null tags and null inboundIpRules become empty collections, so Tags and InboundIpRules
        // are never null on a success result. The remaining values, including ProvisioningState,
        // are stored as given; IsProvisioned matches ProvisioningState against "Succeeded" without
        // regard to case.
        return new EventGridDetailsResult
        {
            Success = true,
            TopicName = topicName,
            Message = message,
            Endpoint = endpoint,
            InputSchema = inputSchema,
            ProvisioningState = provisioningState,
            PublicNetworkAccess = publicNetworkAccess,
            DisableLocalAuth = disableLocalAuth,
            Location = location,
            Tags = tags ?? [],
            IdentityType = identityType,
            IdentityPrincipalId = identityPrincipalId,
            IdentityTenantId = identityTenantId,
            InboundIpRules = inboundIpRules ?? [],
            MinimumTlsVersionAllowed = minimumTlsVersionAllowed,
            CreatedAtUtc = createdAtUtc,
            UpdatedAtUtc = updatedAtUtc,
            ResourceId = resourceId
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static EventGridDetailsResult Failed(
        string topicName,
        string message,
        string? errorMessage = null)
    {
        // ProvisioningState stays null, so IsProvisioned is false for a failed lookup.
        return new EventGridDetailsResult
        {
            Success = false,
            TopicName = topicName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    // ==================== Derived Metrics ====================

    /// <summary>
    /// Gets whether the topic is provisioned (not in a failed or canceled state).
    /// </summary>
    public bool IsProvisioned => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
}
