namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a certificate details operation.
/// </summary>
public class CertificateDetailsResult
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
    /// Gets or sets the certificate ID (for tracking the request).
    /// </summary>
    public required string CertificateId { get; set; }

    /// <summary>
    /// Gets or sets the certificate subject.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Gets or sets the certificate issuer.
    /// </summary>
    public string? Issuer { get; set; }

    /// <summary>
    /// Gets or sets the certificate thumbprint.
    /// </summary>
    public string? Thumbprint { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the certificate.
    /// </summary>
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the resource group name.
    /// </summary>
    public string? ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the Key Vault name.
    /// </summary>
    public string? KeyVaultName { get; set; }

    /// <summary>
    /// Gets or sets the certificate name in the Key Vault.
    /// </summary>
    public string? CertificateName { get; set; }

    /// <summary>
    /// Gets or sets the certificate version.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// Gets or sets the certificate validity start date (UTC).
    /// </summary>
    public DateTimeOffset? NotBefore { get; set; }

    /// <summary>
    /// Gets or sets the certificate expiration date (UTC).
    /// </summary>
    public DateTimeOffset? ExpirationDate { get; set; }

    /// <summary>
    /// Gets or sets the certificate creation date (UTC).
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the certificate last updated date (UTC).
    /// </summary>
    public DateTimeOffset? UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets whether the certificate is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets the content type of the certificate.
    /// </summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets the Tags for Certificate.
    /// </summary>
    public Dictionary<string, string> Tags { get; set; } = [];

    /// <summary>
    /// Gets or sets the Amber (warning) threshold in days.
    /// </summary>
    public int? WarningDaysThreshold { get; set; }

    /// <summary>
    /// Gets or sets the Red (error) threshold in days.
    /// </summary>
    public int? ErrorDaysThreshold { get; set; }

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
    public static CertificateDetailsResult Succeeded(
        string certificateId,
        string message,
        string? subject = null,
        string? issuer = null,
        string? thumbprint = null,
        string? serialNumber = null,
        string? subscriptionId = null,
        string? resourceGroup = null,
        string? keyVaultName = null,
        string? certificateName = null,
        string? version = null,
        DateTimeOffset? notBefore = null,
        DateTimeOffset? expirationDate = null,
        DateTimeOffset? createdOn = null,
        DateTimeOffset? updatedOn = null,
        bool? enabled = null,
        string? contentType = null,
        Dictionary<string, string>? tags = null,
        int? warningDaysThreshold = null,
        int? errorDaysThreshold = null)
    {
        // Success sets Success to true and copies every optional argument as given. A null tags
        // argument becomes an empty dictionary, so Tags is never null on a success result.
        return new CertificateDetailsResult
        {
            Success = true,
            CertificateId = certificateId,
            Message = message,
            Subject = subject,
            Issuer = issuer,
            Thumbprint = thumbprint,
            SerialNumber = serialNumber,
            SubscriptionId = subscriptionId,
            ResourceGroup = resourceGroup,
            KeyVaultName = keyVaultName,
            CertificateName = certificateName,
            Version = version,
            NotBefore = notBefore,
            ExpirationDate = expirationDate,
            CreatedOn = createdOn,
            UpdatedOn = updatedOn,
            Enabled = enabled,
            ContentType = contentType,
            Tags = tags ?? [],
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static CertificateDetailsResult Failed(
        string certificateId,
        string message,
        string? errorMessage = null)
    {
        // Only the identity, message and error text are set here. Dates, thresholds and Enabled
        // stay null, so IsValid is true and IsExpired is false for a failed result; check Success
        // before reading the derived values.
        return new CertificateDetailsResult
        {
             Success = false,
             CertificateId = certificateId,
             Message = message,
             ErrorMessage = errorMessage
         };
     }

    // ==================== Derived Metrics ====================

    /// <summary>
    /// Gets whether the certificate is currently valid (between NotBefore and ExpirationDate).
    /// </summary>
    public bool IsValid
    {
        // A missing bound counts as satisfied. With both dates null the certificate reports as
        // valid.
        get
        {
            // UtcNow is read once so that both bounds are compared against the same instant.
            // Because of this, IsValid can change from one read to the next without any field
            // changing.
            var now = DateTimeOffset.UtcNow;
            // The expiry test uses a strict greater-than and the start test uses
            // less-than-or-equal. At the exact expiry instant the certificate is invalid and also
            // IsExpired, so the two properties never both claim validity at that moment.
            return (!ExpirationDate.HasValue || ExpirationDate.Value > now) &&
                   (!NotBefore.HasValue || NotBefore.Value <= now);
        }
    }

    /// <summary>
    /// Gets whether the certificate has expired.
    /// </summary>
    public bool IsExpired => ExpirationDate.HasValue && ExpirationDate.Value <= DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets the number of days until expiration.
    /// </summary>
    public int? DaysUntilExpiration => ExpirationDate.HasValue
        ? (int)(ExpirationDate.Value - DateTimeOffset.UtcNow).TotalDays
        : null;

    /// <summary>
    /// Gets whether the certificate is enabled and active.
    /// </summary>
    public bool IsActive => Enabled == true && IsValid;

    /// <summary>
    /// Gets whether thresholds are configured.
    /// </summary>
    public bool HasThresholdsConfigured => WarningDaysThreshold.HasValue && ErrorDaysThreshold.HasValue;
}
