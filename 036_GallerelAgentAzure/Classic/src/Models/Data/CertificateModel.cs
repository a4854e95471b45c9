using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

/// <summary>
/// Represents an SSL/TLS certificate associated with an Azure App Service.
/// </summary>
/// <remarks>
/// <para>
/// Certificates enable HTTPS access to apps and services. They can be managed certificates
/// (App Service Managed), Azure Key Vault certificates, or custom uploaded certificates.
/// </para>
/// <para>
/// Discovered from Azure Resource Manager SDK certificate resources.
/// </para>
/// </remarks>
public class CertificateModel : AzureResourceModel
{
    /// <summary>
    /// Gets or sets the certificate subject (CN).
    /// </summary>
    /// <remarks>
    /// The distinguished name of the certificate owner.
    /// </remarks>
    public string? Subject { get; set; }

    /// <summary>
    /// Gets or sets the certificate issuer.
    /// </summary>
    /// <remarks>
    /// The authority that issued the certificate.
    /// </remarks>
    public string? Issuer { get; set; }

    /// <summary>
    /// Gets or sets the certificate thumbprint (SHA-1 hash).
    /// </summary>
    /// <remarks>
    /// Hexadecimal hash uniquely identifying the certificate.
    /// </remarks>
    public string? Thumbprint { get; set; }

    /// <summary>
    /// Gets or sets the certificate serial number.
    /// </summary>
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets when the certificate became valid.
    /// </summary>
    public DateTimeOffset? ValidFrom { get; set; }

    /// <summary>
    /// Gets or sets when the certificate expires.
    /// </summary>
    public DateTimeOffset? ExpirationDate { get; set; }

    /// <summary>
    /// Gets or sets the friendly name of the certificate.
    /// </summary>
    public string? FriendlyName { get; set; }

    /// <summary>
    /// Gets or sets the Key Vault ID if this is a Key Vault certificate.
    /// </summary>
    public string? KeyVaultId { get; set; }

    /// <summary>
    /// Gets or sets the Key Vault secret name.
    /// </summary>
    public string? KeyVaultSecretName { get; set; }

    /// <summary>
    /// Gets or sets the certificate type (e.g., "Shared", "Dedicated", "WildCard").
    /// </summary>
    public string? CertificateType { get; set; }

    /// <summary>
    /// Gets or sets the certificate status (e.g., "Active", "Expired", "Revoked").
    /// </summary>
    public string? CertificateStatus { get; set; }

    /// <summary>
    /// Gets or sets whether auto-renewal is enabled for App Service Managed Certificates.
    /// </summary>
    public bool? AutoRenew { get; set; }

    /// <summary>
    /// Gets or sets the renewal threshold in days before expiry.
    /// </summary>
    public int? RenewalDaysBeforeExpiry { get; set; }

    /// <summary>
    /// Gets or sets whether the certificate includes the private key.
    /// </summary>
    public bool? HasPrivateKey { get; set; }

    /// <summary>
    /// Gets or sets the certificate's signature algorithm (e.g., "RSA-SHA256").
    /// </summary>
    public string? SignatureAlgorithm { get; set; }

    /// <summary>
    /// Gets or sets the public key algorithm (e.g., "RSA", "ECDSA").
    /// </summary>
    public string? PublicKeyAlgorithm { get; set; }

    /// <summary>
    /// Gets or sets the public key size in bits.
    /// </summary>
    public int? PublicKeySize { get; set; }

    /// <summary>
    /// Gets the subject alternative names (SANs) in this certificate.
    /// </summary>
    public List<string> SubjectAlternativeNames { get; set; } = [];

    /// <summary>
    /// Gets the host names this certificate is bound to.
    /// </summary>
    public List<string> HostNames { get; set; } = [];

    /// <summary>
    /// Gets whether the certificate is currently valid (within validity period).
    /// </summary>
    public bool IsValid => ValidFrom.HasValue && ExpirationDate.HasValue &&
                            ValidFrom.Value <= DateTimeOffset.UtcNow &&
                            ExpirationDate.Value > DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets whether the certificate has expired.
    /// </summary>
    public bool IsExpired => ExpirationDate.HasValue && ExpirationDate.Value < DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets whether the certificate is not yet valid (validity period in future).
    /// </summary>
    public bool IsNotYetActive => ValidFrom.HasValue && ValidFrom.Value > DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets the number of days until the certificate expires (if expiration is set).
    /// </summary>
    public int? DaysUntilExpiration => ExpirationDate.HasValue
        ? (int)(ExpirationDate.Value - DateTimeOffset.UtcNow).TotalDays
        : null;

    /// <summary>
    /// Determines whether this certificate will expire soon (within the specified number of days).
    /// </summary>
    /// <param name="daysThreshold">The threshold in days to check.</param>
    /// <returns>True if the certificate expires within the threshold.</returns>
    public bool IsExpiringSoon(int daysThreshold = 30)
    {
        // This mirrors the key expiry check. The window excludes already expired certificates and
        // is exclusive at now plus the threshold. With the default of 30, a certificate expiring
        // in 10 days returns true, and one that expired yesterday returns false so it is not
        // double-reported alongside IsExpired. A certificate with no expiration date is never
        // reported as expiring.
        return ExpirationDate.HasValue && !IsExpired && ExpirationDate.Value < DateTimeOffset.UtcNow.AddDays(daysThreshold);
    }

    /// <summary>
    /// Gets the number of host names this certificate applies to.
    /// </summary>
    public int HostNameCount => HostNames.Count;

    /// <summary>
    /// Gets whether this certificate has subject alternative names (SANs).
    /// </summary>
    public bool HasSubjectAlternativeNames => SubjectAlternativeNames.Count > 0;

    /// <summary>
    /// Gets whether this is a wildcard certificate.
    /// </summary>
    public bool IsWildcard => string.Equals(CertificateType, "WildCard", StringComparison.OrdinalIgnoreCase) ||
                               (!string.IsNullOrWhiteSpace(Subject) && Subject.Contains("*"));

    /// <summary>
    /// Gets whether this certificate is from Azure Key Vault.
    /// </summary>
    public bool IsKeyVaultCertificate => !string.IsNullOrWhiteSpace(KeyVaultId) || !string.IsNullOrWhiteSpace(KeyVaultSecretName);

    /// <summary>
    /// Gets whether this certificate has auto-renewal enabled.
    /// </summary>
    public bool HasAutoRenewal => AutoRenew ?? false;

    /// <summary>
    /// Gets whether this certificate is self-signed (issuer equals subject).
    /// </summary>
    public bool IsSelfSigned => !string.IsNullOrWhiteSpace(Subject) &&
                                !string.IsNullOrWhiteSpace(Issuer) &&
                                Subject == Issuer;

    /// <summary>
    /// Gets whether this certificate uses RSA encryption.
    /// </summary>
    public bool IsRsaKey => !string.IsNullOrWhiteSpace(PublicKeyAlgorithm) &&
                             PublicKeyAlgorithm.Contains("RSA", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this certificate uses ECDSA encryption.
    /// </summary>
    public bool IsEcdsaKey => !string.IsNullOrWhiteSpace(PublicKeyAlgorithm) &&
                               (PublicKeyAlgorithm.Contains("ECDSA", StringComparison.OrdinalIgnoreCase) ||
                                PublicKeyAlgorithm.Contains("EC", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets the total validity period in days (if both validity dates are set).
    /// </summary>
    public TimeSpan? ValidityPeriod => ValidFrom.HasValue && ExpirationDate.HasValue
        ? ExpirationDate.Value - ValidFrom.Value
        : null;
}
