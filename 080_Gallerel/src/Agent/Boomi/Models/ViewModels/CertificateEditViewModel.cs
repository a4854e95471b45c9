namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for adding or editing a certificate threshold configuration.
/// </summary>
public class CertificateEditViewModel
{
    /// <summary>
    /// Gets or sets the certificate name (display only).
    /// </summary>
    public string CertificateName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the certificate ID (for identification).
    /// </summary>
    public string CertificateId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the certificate type (PUBLIC_CERT, PRIVATE_CERT, or KEYSTORE).
    /// </summary>
    public string CertificateType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment name (display only).
    /// </summary>
    public string EnvironmentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the warning threshold in days.
    /// </summary>
    public int WarningDays { get; set; }

    /// <summary>
    /// Gets or sets the error threshold in days.
    /// </summary>
    public int ErrorDays { get; set; }

    /// <summary>
    /// Gets or sets whether this is a new certificate (not yet saved).
    /// </summary>
    public bool IsNew { get; set; }

    /// <summary>
    /// Gets or sets the expiration date in local time (for display, read-only).
    /// </summary>
    public string ExpirationDateLocal { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the expiration date in UTC (for API calls, read-only).
    /// </summary>
    public string ExpirationDateUtc { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the certificate description (read-only).
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets the IsNew as JavaScript boolean string (for form submission).
    /// </summary>
    public string IsNewJs => IsNew.ToString().ToLower();
}
