/*
 * Describes one Key Vault certificate, identified by its name, vault and resource group, with its
 * validity window, issuer, key, renewal policy and recovery settings. The validity members compare
 * ExpiresOn and NotBefore with the current UTC time on every read. IsValid combines the enabled
 * state with IsExpired and IsNotYetActive. IsExpiringSoon takes a day threshold instead of a fixed
 * window.
 */
namespace Gallerel.Agent.Azure.Models.Data;

public class KeyVaultCertificateModel
{
    public required string Name { get; set; }
    public required string VaultName { get; set; }
    public required string ResourceGroupName { get; set; }
    public string? SubscriptionId { get; set; }
    public bool? Enabled { get; set; }
    public DateTimeOffset? ExpiresOn { get; set; }
    public DateTimeOffset? NotBefore { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }
    public DateTimeOffset? UpdatedOn { get; set; }
    public string? RecoveryLevel { get; set; }
    public int? RecoverableDays { get; set; }
    public string? Subject { get; set; }
    public string? IssuerName { get; set; }
    public string? Thumbprint { get; set; }
    public string? KeyType { get; set; }
    public int? KeySize { get; set; }
    public bool? AutoRenew { get; set; }
    public int? RenewalDaysBeforeExpiry { get; set; }
    public int? RenewalLifetimePercentage { get; set; }
    public int? ValidityInMonths { get; set; }
    public string? Version { get; set; }
    public string? CertificateIdentifier { get; set; }

    /// <summary>
    /// A missing NotBefore counts as already started. Unlike IsValid, this ignores expiry, so an
    /// expired but enabled certificate still reads as active here.
    /// </summary>
    public bool IsActive => Enabled == true && (!NotBefore.HasValue || NotBefore.Value <= DateTimeOffset.UtcNow);
    public bool IsExpired => ExpiresOn.HasValue && ExpiresOn.Value < DateTimeOffset.UtcNow;
    public bool IsNotYetActive => NotBefore.HasValue && NotBefore.Value > DateTimeOffset.UtcNow;
    public bool IsValid => Enabled == true && !IsExpired && !IsNotYetActive;
    /// <summary>
    /// Truncated toward zero, so 30.7 days give 30; null when no expiry is known.
    /// </summary>
    public int? DaysUntilExpiration => ExpiresOn.HasValue ? (int)(ExpiresOn.Value - DateTimeOffset.UtcNow).TotalDays : null;
    /// <summary>
    /// The default window is 30 days. Expiry 20 days out gives true and 45 days out gives false;
    /// IsExpiringSoon(60) would make the second one true.
    /// </summary>
    public bool IsExpiringSoon(int daysThreshold = 30) => ExpiresOn.HasValue && !IsExpired && ExpiresOn.Value < DateTimeOffset.UtcNow.AddDays(daysThreshold);
    /// <summary>
    /// Both Subject and IssuerName must be non-blank, and the issuer must be Self or equal the
    /// subject, ignoring case.
    /// </summary>
    public bool IsSelfSigned => !string.IsNullOrWhiteSpace(Subject) && !string.IsNullOrWhiteSpace(IssuerName) && (string.Equals(IssuerName, "Self", StringComparison.OrdinalIgnoreCase) || string.Equals(IssuerName, Subject, StringComparison.OrdinalIgnoreCase));
    public bool IsRsaKey => !string.IsNullOrWhiteSpace(KeyType) && KeyType.Contains("RSA", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Substring match on EC, so a type such as EC-HSM also counts.
    /// </summary>
    public bool IsEcKey => !string.IsNullOrWhiteSpace(KeyType) && KeyType.Contains("EC", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// AutoRenew alone is not enough; a renewal trigger must also be set, either days before expiry
    /// or a lifetime percentage.
    /// </summary>
    public bool HasAutoRenewal => AutoRenew == true && (RenewalDaysBeforeExpiry.HasValue || RenewalLifetimePercentage.HasValue);
    /// <summary>
    /// Levels containing "Recoverable" count as recoverable, including "Recoverable+Purgeable"; plain "Purgeable" does not.
    /// </summary>
    public bool IsRecoverable => !string.IsNullOrWhiteSpace(RecoveryLevel) && RecoveryLevel.Contains("Recoverable", StringComparison.OrdinalIgnoreCase);

    public List<string> SubjectAlternativeNames { get; set; } = new();
    public bool HasSubjectAlternativeNames => SubjectAlternativeNames.Count > 0;

    public List<string> KeyUsages { get; set; } = new();
    public List<string> EnhancedKeyUsages { get; set; } = new();

    /// <summary>
    /// Counts a month as 30 days, so 12 months give 360 days and 24 give 720.
    /// </summary>
    public TimeSpan? ValidityPeriod => ValidityInMonths.HasValue ? TimeSpan.FromDays(ValidityInMonths.Value * 30) : null;
}
