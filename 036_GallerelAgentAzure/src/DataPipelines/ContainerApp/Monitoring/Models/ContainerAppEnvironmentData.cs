/*
 * Carries one Container App Environment and its workload profiles. The processor reads only the
 * name, resource group, subscription display name, hosted-app count and delete flag. A deleted
 * environment also removes every Container App resource filed under the same subscription display
 * name and resource group.
 */
namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;

/// <summary>
/// Normalised representation of an Azure Container App Environment.
/// Every Container App lives inside an Environment.
/// </summary>
public class ContainerAppEnvironmentData
{
  public required string Name { get; set; }

  public required string ResourceId { get; set; }

  /// <summary>
  /// Combined with SubscriptionDisplayName into the Application value, for example "Prod/rg-apps",
  /// which is how Container App entries are matched to this environment on deletion.
  /// </summary>
  public required string ResourceGroup { get; set; }

  public string? SubscriptionId { get; set; }

  /// <summary>
  /// Friendly subscription display name, used in the Resource Application value.
  /// </summary>
  public string? SubscriptionDisplayName { get; set; }

  public string? Location { get; set; }

  public string? ProvisioningState { get; set; }

  /// <summary>
  /// Default public domain suffix of the Environment.
  /// </summary>
  public string? DefaultDomain { get; set; }

  public string? StaticIp { get; set; }

  public string? InfrastructureSubnetId { get; set; }

  public bool? InternalOnly { get; set; }

  /// <summary>
  /// Zone-redundant flag on the underlying managed environment.
  /// </summary>
  public bool? ZoneRedundant { get; set; }

  public string? LogAnalyticsWorkspaceId { get; set; }

  public string? AppInsightsInstrumentationKey { get; set; }

  /// <summary>
  /// Number of Container Apps currently hosted in this Environment. Used to drive
  /// Resource.StatusCode - an Environment with zero Container Apps is reported as a warning.
  /// </summary>
  public int ContainerAppCount { get; set; } = 0;

  public System.Collections.Generic.List<WorkloadProfileData> WorkloadProfiles { get; set; } = [];

  public DateTimeOffset? CreatedAtUtc { get; set; }

  public DateTimeOffset? LastModifiedAtUtc { get; set; }

  /// <summary>
  /// Removes this environment's category 30 entry and the matching category 29 entries; no other
  /// item in the same batch is evaluated.
  /// </summary>
  public bool Delete { get; set; } = false;
}

/// <summary>
/// A single Workload Profile registered against a Container App Environment.
/// </summary>
public class WorkloadProfileData
{
  public required string Name { get; set; }

  public string? WorkloadProfileType { get; set; }

  public int? MinimumCount { get; set; }

  public int? MaximumCount { get; set; }
}
