/*
 * Carries a Container App's runtime state, scaling limits, ingress, resources and identity, along
 * with inherited fields such as ProvisioningState. Status flags are computed from these on every
 * read. String states are compared case-insensitively with fixed literals, and a flag is false
 * when a value it needs is missing. The globalization import serves only the summary string, so
 * numbers in it print the same on every machine.
 */
using System.Globalization;
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class ContainerAppModel : AzureResourceModel
{
    public string? EnvironmentName { get; set; }
    public string? EnvironmentId { get; set; }
    public string? RunningState { get; set; }
    public int? CurrentReplicaCount { get; set; }
    public int? ExpectedReplicaCount { get; set; }
    public int? MinReplicas { get; set; }
    public int? MaxReplicas { get; set; }
    public string? ActiveRevisionsMode { get; set; }
    public string? LatestRevisionName { get; set; }
    public string? LatestRevisionFqdn { get; set; }
    public bool? IngressEnabled { get; set; }
    public int? IngressTargetPort { get; set; }
    public bool? IngressExternal { get; set; }
    public string? IngressTransport { get; set; }
    public string? Fqdn { get; set; }
    public double? CpuCores { get; set; }
    public double? MemoryGi { get; set; }
    public string? WorkloadProfileName { get; set; }
    public string? IdentityType { get; set; }
    public string? IdentityPrincipalId { get; set; }

    public bool IsRunning => string.Equals(RunningState, "Running", StringComparison.OrdinalIgnoreCase);
    public bool IsStopped => string.Equals(RunningState, "Stopped", StringComparison.OrdinalIgnoreCase);
    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// These three flags split on IngressEnabled. With ingress on but IngressExternal null, none of
    /// IsExternallyAccessible, IsInternalOnly or IsIngressDisabled is true.
    /// </summary>
    public bool IsExternallyAccessible => IngressEnabled == true && IngressExternal == true;
    public bool IsInternalOnly => IngressEnabled == true && IngressExternal == false;
    public bool IsIngressDisabled => IngressEnabled != true;
    public bool IsSingleRevisionMode => string.Equals(ActiveRevisionsMode, "Single", StringComparison.OrdinalIgnoreCase);
    public bool IsMultipleRevisionsMode => string.Equals(ActiveRevisionsMode, "Multiple", StringComparison.OrdinalIgnoreCase);
    public bool HasCustomDomains => CustomDomains.Count > 0;
    /// <summary>
    /// Needs MinReplicas set to exactly 0; a null minimum yields false.
    /// </summary>
    public bool CanScaleToZero => MinReplicas.HasValue && MinReplicas.Value == 0;
    /// <summary>
    /// Both counts must be known. With current 2 and minimum 2 this is true, and when minimum
    /// equals maximum both this and IsAtMaxReplicas can be true at once.
    /// </summary>
    public bool IsAtMinReplicas => CurrentReplicaCount.HasValue && MinReplicas.HasValue && CurrentReplicaCount.Value == MinReplicas.Value;
    public bool IsAtMaxReplicas => CurrentReplicaCount.HasValue && MaxReplicas.HasValue && CurrentReplicaCount.Value == MaxReplicas.Value;
    /// <summary>
    /// Substring match, so a combined type such as "SystemAssigned, UserAssigned" also counts.
    /// </summary>
    public bool HasSystemAssignedIdentity => !string.IsNullOrWhiteSpace(IdentityType) && IdentityType.Contains("SystemAssigned", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// A blank profile name or one equal to Consumption means no dedicated workload profile.
    /// </summary>
    public bool UsesWorkloadProfile => !string.IsNullOrWhiteSpace(WorkloadProfileName) && !string.Equals(WorkloadProfileName, "Consumption", StringComparison.OrdinalIgnoreCase);

    public List<string> CustomDomains { get; set; } = new();
    public List<string> ContainerImages { get; set; } = new();

    /// <summary>
    /// Invariant culture keeps "." as the decimal separator, and missing values print as 0.
    /// Example: CpuCores 0.5, MemoryGi 1, current null and max 10 give "0.5 cores, 1 Gi memory,
    /// 0/10 replicas".
    /// </summary>
    public string ResourceSummary => string.Format(CultureInfo.InvariantCulture, "{0} cores, {1} Gi memory, {2}/{3} replicas", CpuCores ?? 0, MemoryGi ?? 0, CurrentReplicaCount ?? 0, MaxReplicas ?? 0);
}
