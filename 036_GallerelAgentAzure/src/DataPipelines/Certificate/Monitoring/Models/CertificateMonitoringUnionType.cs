/*
 * Message shapes that the certificate collector writes to the channel and the processor reads. The
 * collector sends three kinds of message: a one-time marker with an empty list, a delete whose
 * entries carry only name, resource group and display name, and a data message holding one fully
 * filled certificate.
 */
namespace Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models;

public class CertificateMonitoringUnionType
{
    /// <summary>
    /// The processor checks this flag before Delete, so a message carrying both is treated as the
    /// marker.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Indicates whether this message represents a deletion event for a certificate resource.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// Starts as an empty list, so consumers can iterate it without a null check.
    /// </summary>
    public List<CertificateData> Certificates { get; set; } = new List<CertificateData>();
}

public class CertificateData
{
    /// <summary>
    /// Name, ResourceId and ResourceGroup must be set in every initializer. Delete messages set
    /// ResourceId to an empty string.
    /// </summary>
    public required string Name { get; set; }
    public required string ResourceId { get; set; }
    public required string ResourceGroup { get; set; }
    public string SubscriptionId { get; set; }
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public string Location { get; set; }
    public string Subject { get; set; }
    public List<string> SubjectAlternativeNames { get; set; } = new List<string>();
    public string Issuer { get; set; }
    public string Thumbprint { get; set; }
    public string SerialNumber { get; set; }
    public DateTimeOffset? ValidFrom { get; set; }
    public DateTimeOffset? ExpirationDate { get; set; }
    public string FriendlyName { get; set; }
    public bool? IsValid { get; set; }
    public string KeyVaultId { get; set; }
    public string KeyVaultSecretName { get; set; }
    public string CertificateType { get; set; }
    public string CertificateStatus { get; set; }
    public bool? AutoRenew { get; set; }
    public int? RenewalDaysBeforeExpiry { get; set; }
    public DateTimeOffset? CreatedAtUtc { get; set; }
    public DateTimeOffset? LastModifiedAtUtc { get; set; }
    public bool? HasPrivateKey { get; set; }
    public string SignatureAlgorithm { get; set; }
    public string PublicKeyAlgorithm { get; set; }
    public int? PublicKeySize { get; set; }
    public List<string> HostNames { get; set; } = new List<string>();
    /// <summary>
    /// When a threshold is zero or less, the processor falls back to 30 days for the warning and 7
    /// days for the error.
    /// </summary>
    public int WarningThresholdDays { get; set; }
    public int ErrorThresholdDays { get; set; }
}
