/*
 * Describes a Data Factory's child counts, managed identity, Git repository and network settings,
 * alongside inherited resource fields, and computes flags and totals on read. The counts are plain
 * integers that default to 0, so totals and summaries still work when nothing was filled in.
 */
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class DataFactoryModel : AzureResourceModel
{
    public string? Version { get; set; }
    public int PipelineCount { get; set; }
    public int IntegrationRuntimeCount { get; set; }
    public int LinkedServiceCount { get; set; }
    public int DatasetCount { get; set; }
    public int TriggerCount { get; set; }
    public int DataFlowCount { get; set; }
    public string? IdentityType { get; set; }
    public string? IdentityPrincipalId { get; set; }
    public string? IdentityTenantId { get; set; }
    public string? RepoType { get; set; }
    public string? RepoName { get; set; }
    public string? RepoBranch { get; set; }
    public string? RepoRootFolder { get; set; }
    public string? RepoAccountName { get; set; }
    public string? RepoProjectName { get; set; }
    public string? PublicNetworkAccess { get; set; }
    public string? EncryptionStatus { get; set; }
    public Dictionary<string, object?>? GlobalParameters { get; set; }

    /// <summary>
    /// Only RepoType is checked, so the repository name or branch may still be null when this is
    /// true.
    /// </summary>
    public bool HasGitIntegration => !string.IsNullOrWhiteSpace(RepoType);
    /// <summary>
    /// Both this and HasUserAssignedIdentity use substring checks, so a combined identity type
    /// makes both true.
    /// </summary>
    public bool HasSystemAssignedIdentity => !string.IsNullOrWhiteSpace(IdentityType) && IdentityType.Contains("SystemAssigned", StringComparison.OrdinalIgnoreCase);
    public bool HasUserAssignedIdentity => !string.IsNullOrWhiteSpace(IdentityType) && IdentityType.Contains("UserAssigned", StringComparison.OrdinalIgnoreCase);
    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    public bool IsPrivateNetworkOnly => string.Equals(PublicNetworkAccess, "Disabled", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Sums five counts and leaves out IntegrationRuntimeCount. Example: 4 pipelines, 6 datasets, 3
    /// linked services, 2 triggers and 1 data flow give 16.
    /// </summary>
    public int TotalResourceCount => PipelineCount + DatasetCount + LinkedServiceCount + TriggerCount + DataFlowCount;

    /// <summary>
    /// Shows only four of the counts, without data flows, so the numbers shown need not add up to
    /// TotalResourceCount.
    /// </summary>
    public string ResourceSummary => $"{PipelineCount} pipelines, {DatasetCount} datasets, {LinkedServiceCount} linked services, {TriggerCount} triggers";
}
