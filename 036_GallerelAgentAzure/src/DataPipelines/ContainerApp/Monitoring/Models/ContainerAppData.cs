/*
 * Carries the data gathered for one Container App and for each custom domain bound to it. From
 * ContainerAppData the processor reads the name, resource group, subscription display name,
 * running state, delete flag and certificate limits. From each CustomDomainData it reads the bound
 * expiry, thumbprint and newer-copy details. The limits default to 30 and 7 days unless the sender
 * sets others, and an app whose domains all lack a bound expiry gets no certificate statuses.
 */
namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;

/// <summary>
/// Normalised representation of an Azure Container App. Compute fields (CPU, memory)
/// are nullable and are <c>null</c> when no value is available.
/// </summary>
public class ContainerAppData
{
  /// <summary>
  /// Becomes Resource.Name. Together with the Application string it picks the entry to replace, and
  /// together with category 29 it picks the entry to remove.
  /// </summary>
  public required string Name { get; set; }

  /// <summary>
  /// Raw Azure resource ID (e.g. /subscriptions/{sub}/resourceGroups/{rg}/providers/Microsoft.App/containerApps/{name}).
  /// </summary>
  public required string ResourceId { get; set; }

  /// <summary>
  /// Forms the second half of the Application value and appears in the description, for example
  /// "Container App in rg-web".
  /// </summary>
  public required string ResourceGroup { get; set; }

  /// <summary>
  /// The processor builds Application from SubscriptionDisplayName, not from this id.
  /// </summary>
  public string? SubscriptionId { get; set; }

  /// <summary>
  /// Friendly subscription display name, used in the Resource Application value.
  /// </summary>
  public string? SubscriptionDisplayName { get; set; }

  public string? Location { get; set; }

  /// <summary>
  /// Friendly Container App Environment name.
  /// </summary>
  public string? EnvironmentName { get; set; }

  /// <summary>
  /// Raw Azure resource ID of the parent Container App Environment.
  /// </summary>
  public string? EnvironmentId { get; set; }

  /// <summary>
  /// Provisioning state from <c>properties.provisioningState</c>; e.g. <c>Succeeded</c>, <c>Failed</c>, <c>InProgress</c>.
  /// </summary>
  public string? ProvisioningState { get; set; }

  /// <summary>
  /// Running state from <c>properties.runningState</c>; e.g. <c>Running</c>, <c>Stopped</c>, <c>Suspended</c>, <c>Failed</c>.
  /// </summary>
  public string? RunningState { get; set; }

  /// <summary>
  /// Replica counts and bounds are nullable, and the processor derives no status from them.
  /// </summary>
  public int? CurrentReplicaCount { get; set; }

  public int? ExpectedReplicaCount { get; set; }

  public int? MinReplicas { get; set; }

  public int? MaxReplicas { get; set; }

  /// <summary>
  /// Revision mode: <c>Single</c> (one active revision at a time) or <c>Multiple</c> (revision-based traffic shifting).
  /// </summary>
  public string? ActiveRevisionsMode { get; set; }

  /// <summary>
  /// Latest revision name from <c>properties.latestRevisionName</c>.
  /// </summary>
  public string? LatestRevisionName { get; set; }

  /// <summary>
  /// Latest revision FQDN from <c>properties.latestRevisionFqdn</c>.
  /// </summary>
  public string? LatestRevisionFqdn { get; set; }

  public bool? IngressEnabled { get; set; }

  public int? IngressTargetPort { get; set; }

  /// <summary>
  /// True = ingress is exposed externally; False = internal-only ingress.
  /// </summary>
  public bool? IngressExternal { get; set; }

  /// <summary>
  /// Transport protocol declared on ingress: <c>auto</c>, <c>http</c>, <c>http2</c>, <c>tcp</c>.
  /// </summary>
  public string? IngressTransport { get; set; }

  /// <summary>
  /// Public FQDN from <c>properties.configuration.ingress.fqdn</c>; null when ingress is disabled.
  /// </summary>
  public string? Fqdn { get; set; }

  /// <summary>
  /// CPU cores assigned per replica.
  /// </summary>
  public double? CpuCores { get; set; }

  /// <summary>
  /// Memory assigned per replica, in gibibytes.
  /// </summary>
  public double? MemoryGi { get; set; }

  /// <summary>
  /// Workload profile the Container App runs on (for example <c>Consumption</c>).
  /// </summary>
  public string? WorkloadProfileName { get; set; }

  /// <summary>
  /// System-assigned / user-assigned identity type from <c>identity.type</c>; null when no managed identity is configured.
  /// </summary>
  public string? IdentityType { get; set; }

  public DateTimeOffset? CreatedAtUtc { get; set; }

  public DateTimeOffset? LastModifiedAtUtc { get; set; }

  /// <summary>
  /// When this is true for any app in a batch, the processor handles that batch only as a removal
  /// and evaluates none of its entries.
  /// </summary>
  public bool Delete { get; set; } = false;

  /// <summary>
  /// Custom domains bound to this Container App, each with the expiry of the TLS
  /// certificate currently serving the domain. Empty when no custom domain is bound.
  /// </summary>
  public List<CustomDomainData> CustomDomains { get; set; } = [];

  /// <summary>
  /// Warning threshold, in days, for the expiry of a bound certificate.
  /// </summary>
  public int CertificateWarningLimitDays { get; set; } = 30;

  /// <summary>
  /// Error threshold, in days, for the expiry of a bound certificate.
  /// </summary>
  public int CertificateErrorLimitDays { get; set; } = 7;

  /// <summary>
  /// Full container image references declared by this Container App's containers.
  /// Empty when the image metadata could not be resolved.
  /// </summary>
  public List<string> ContainerImages { get; set; } = [];
}

/// <summary>
/// A single custom domain bound to a Container App.
/// </summary>
public class CustomDomainData
{
  /// <summary>
  /// Appears in each certificate child status and in the log entries for this domain.
  /// </summary>
  public required string Name { get; set; }

  /// <summary>
  /// Raw configured binding type: <c>SniEnabled</c>, <c>Disabled</c> or null.
  /// </summary>
  public string? BindingType { get; set; }

  /// <summary>
  /// Resource ID of the certificate currently bound to the domain.
  /// </summary>
  public string? CertificateId { get; set; }

  /// <summary>
  /// Thumbprint of the TLS certificate bound to the custom domain.
  /// </summary>
  public string? BoundThumbprint { get; set; }

  /// <summary>
  /// Expiry (not-after) of the certificate bound to the custom domain.
  /// </summary>
  public DateTimeOffset? BoundExpireOn { get; set; }

  /// <summary>
  /// Subject name (certificate domain) of the bound certificate.
  /// </summary>
  public string? BoundSubjectName { get; set; }

  /// <summary>
  /// Name of another Container App that holds a newer copy of the same certificate
  /// (same subject) - set when this domain is bound to an older copy.
  /// </summary>
  public string? NewerCopyContainerAppName { get; set; }

  /// <summary>
  /// Shown only in the older-copy warning, as "(unknown)" when null.
  /// </summary>
  public string? NewerCopyThumbprint { get; set; }

  /// <summary>
  /// Formatted yyyy-MM-dd in that warning, or "(unknown)" when null. The warning itself depends
  /// only on NewerCopyContainerAppName.
  /// </summary>
  public DateTimeOffset? NewerCopyExpireOn { get; set; }
}
