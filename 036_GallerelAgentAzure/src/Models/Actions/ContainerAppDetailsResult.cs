namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Azure Container App details operation.
/// </summary>
public class ContainerAppDetailsResult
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
    /// Gets or sets the container app ID (for tracking the request).
    /// </summary>
    public required string ContainerAppId { get; set; }

    /// <summary>
    /// Gets or sets the container app name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the resource group name.
    /// </summary>
    public string? ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the Azure region where the container app is deployed.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the Container Apps environment name.
    /// </summary>
    public string? EnvironmentName { get; set; }

    /// <summary>
    /// Gets or sets the Container Apps environment resource ID.
    /// </summary>
    public string? EnvironmentId { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state (Succeeded, Failed, Canceled, etc.).
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets the operational (running) state (Running, Stopped, Degraded, Failed, etc.).
    /// </summary>
    public string? RunningState { get; set; }

    /// <summary>
    /// Gets or sets the current number of running replicas.
    /// </summary>
    public int? CurrentReplicaCount { get; set; }

    /// <summary>
    /// Gets or sets the expected (desired) number of replicas based on scale rules.
    /// </summary>
    public int? ExpectedReplicaCount { get; set; }

    /// <summary>
    /// Gets or sets the minimum number of replicas configured.
    /// </summary>
    public int? MinReplicas { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of replicas configured.
    /// </summary>
    public int? MaxReplicas { get; set; }

    /// <summary>
    /// Gets or sets the revision mode (Single or Multiple).
    /// </summary>
    public string? ActiveRevisionsMode { get; set; }

    /// <summary>
    /// Gets or sets the latest revision name.
    /// </summary>
    public string? LatestRevisionName { get; set; }

    /// <summary>
    /// Gets or sets the latest revision FQDN.
    /// </summary>
    public string? LatestRevisionFqdn { get; set; }

    /// <summary>
    /// Gets or sets whether ingress is enabled.
    /// </summary>
    public bool? IngressEnabled { get; set; }

    /// <summary>
    /// Gets or sets the ingress target port.
    /// </summary>
    public int? IngressTargetPort { get; set; }

    /// <summary>
    /// Gets or sets whether ingress traffic is allowed from external (public internet).
    /// </summary>
    public bool? IngressExternal { get; set; }

    /// <summary>
    /// Gets or sets the ingress transport protocol (auto, http, http2, tcp).
    /// </summary>
    public string? IngressTransport { get; set; }

    /// <summary>
    /// Gets or sets the container image references from the latest revision.
    /// </summary>
    public List<string> ContainerImages { get; set; } = [];

    /// <summary>
    /// Gets or sets the fully qualified domain name for the container app.
    /// </summary>
    public string? Fqdn { get; set; }

    /// <summary>
    /// Gets or sets the CPU cores allocated per container.
    /// </summary>
    public double? CpuCores { get; set; }

    /// <summary>
    /// Gets or sets the memory in GiB allocated per container.
    /// </summary>
    public double? MemoryGi { get; set; }

    /// <summary>
    /// Gets or sets the workload profile name.
    /// </summary>
    public string? WorkloadProfileName { get; set; }

    /// <summary>
    /// Gets or sets the managed identity type (None, SystemAssigned, UserAssigned, SystemAssigned, UserAssigned).
    /// </summary>
    public string? IdentityType { get; set; }

    /// <summary>
    /// Gets or sets the resource tags.
    /// </summary>
    public Dictionary<string, string> Tags { get; set; } = [];

    /// <summary>
    /// Gets or sets the creation timestamp (UTC).
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the last modification timestamp (UTC).
    /// </summary>
    public DateTimeOffset? LastModifiedOn { get; set; }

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
    public static ContainerAppDetailsResult Succeeded(
        string containerAppId,
        string message,
        string? name = null,
        string? resourceGroup = null,
        string? subscriptionId = null,
        string? location = null,
        string? environmentName = null,
        string? environmentId = null,
        string? provisioningState = null,
        string? runningState = null,
        int? currentReplicaCount = null,
        int? expectedReplicaCount = null,
        int? minReplicas = null,
        int? maxReplicas = null,
        string? activeRevisionsMode = null,
        string? latestRevisionName = null,
        string? latestRevisionFqdn = null,
        bool? ingressEnabled = null,
        int? ingressTargetPort = null,
        bool? ingressExternal = null,
        string? ingressTransport = null,
        string? fqdn = null,
        List<string>? containerImages = null,
        double? cpuCores = null,
        double? memoryGi = null,
        string? workloadProfileName = null,
        string? identityType = null,
        Dictionary<string, string>? tags = null,
        DateTimeOffset? createdOn = null,
        DateTimeOffset? lastModifiedOn = null)
    {
        // Null containerImages and null tags become empty collections. Every other field is copied
        // unchanged, including nulls. The derived checks below treat those nulls as "not running",
        // "no ingress" and similar rather than as unknown.
        return new ContainerAppDetailsResult
        {
            Success = true,
            ContainerAppId = containerAppId,
            Message = message,
            Name = name,
            ResourceGroup = resourceGroup,
            SubscriptionId = subscriptionId,
            Location = location,
            EnvironmentName = environmentName,
            EnvironmentId = environmentId,
            ProvisioningState = provisioningState,
            RunningState = runningState,
            CurrentReplicaCount = currentReplicaCount,
            ExpectedReplicaCount = expectedReplicaCount,
            MinReplicas = minReplicas,
            MaxReplicas = maxReplicas,
            ActiveRevisionsMode = activeRevisionsMode,
            LatestRevisionName = latestRevisionName,
            LatestRevisionFqdn = latestRevisionFqdn,
            IngressEnabled = ingressEnabled,
            IngressTargetPort = ingressTargetPort,
            IngressExternal = ingressExternal,
            IngressTransport = ingressTransport,
            Fqdn = fqdn,
            ContainerImages = containerImages ?? [],
            CpuCores = cpuCores,
            MemoryGi = memoryGi,
            WorkloadProfileName = workloadProfileName,
            IdentityType = identityType,
            Tags = tags ?? [],
            CreatedOn = createdOn,
            LastModifiedOn = lastModifiedOn
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static ContainerAppDetailsResult Failed(
        string containerAppId,
        string message,
        string? errorMessage = null)
    {
        // Only the identity, message and error text are populated. IsHealthy, HasIngress,
        // HasExpectedReplicas and HasManagedIdentity all read false on a failed result.
        return new ContainerAppDetailsResult
        {
            Success = false,
            ContainerAppId = containerAppId,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    // ==================== Derived Metrics ====================

    /// <summary>
    /// Gets whether the container app is in a running state.
    /// </summary>
    public bool IsRunning => string.Equals(RunningState, "Running", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether the container app provisioning succeeded.
    /// </summary>
    public bool IsProvisioned => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether the container app is healthy (provisioned and running).
    /// </summary>
    public bool IsHealthy => IsProvisioned && IsRunning;

    /// <summary>
    /// Gets whether ingress is configured and enabled.
    /// </summary>
    public bool HasIngress => IngressEnabled == true;

    /// <summary>
    /// Gets whether the app is accessible externally (public internet).
    /// </summary>
    public bool IsExternallyAccessible => HasIngress && IngressExternal == true;

    /// <summary>
    /// Gets whether the current replica count matches the expected count.
    /// </summary>
    public bool HasExpectedReplicas => CurrentReplicaCount.HasValue && ExpectedReplicaCount.HasValue &&
        CurrentReplicaCount.Value >= ExpectedReplicaCount.Value;

    /// <summary>
    /// Gets whether the container app has a managed identity assigned.
    /// </summary>
    public bool HasManagedIdentity => !string.IsNullOrEmpty(IdentityType) && !string.Equals(IdentityType, "None", StringComparison.OrdinalIgnoreCase);
}
