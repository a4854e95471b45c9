namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying details of a specific Boomi certificate.
/// </summary>
public class CertificateDetailsViewModel
{
    /// <summary>
    /// Gets or sets the certificate name.
    /// </summary>
    public string CertificateName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the certificate ID.
    /// </summary>
    public string CertificateId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the certificate type (PUBLIC_CERT, PRIVATE_CERT, or KEYSTORE).
    /// </summary>
    public string CertificateType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment name where the certificate is deployed.
    /// </summary>
    public string EnvironmentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the file location path.
    /// </summary>
    public string Location { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the expiration date in local time (formatted as local date string).
    /// </summary>
    public string ExpirationDateLocal { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the expiration date in UTC (ISO 8601 format).
    /// </summary>
    public string ExpirationDateUtc { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the days until expiration (for display).
    /// </summary>
    public int DaysUntilExpiration { get; set; }

    /// <summary>
    /// Gets or sets the days until expiration formatted for display.
    /// </summary>
    public string DaysUntilExpirationDisplay { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the status icon CSS class.
    /// </summary>
    public string StatusIcon { get; set; } = "far fa-fw fa-check-circle text-success";

    /// <summary>
    /// Gets or sets the status text (Valid, Warning, or Error).
    /// </summary>
    public string StatusText { get; set; } = "Valid";

    /// <summary>
    /// Gets or sets the list of deployed containers.
    /// </summary>
    public List<DeployedContainerItem> DeployedContainers { get; set; } = [];

    /// <summary>
    /// Gets or sets the description of the certificate.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the warning threshold days.
    /// </summary>
    public int WarningDays { get; set; }

    /// <summary>
    /// Gets or sets the error threshold days.
    /// </summary>
    public int ErrorDays { get; set; }

    /// <summary>
    /// Gets the count of deployed containers (for display in badge).
    /// </summary>
    public int DeployedContainersCount => DeployedContainers.Count;

    /// <summary>
    /// Gets whether description exists (for conditional display).
    /// </summary>
    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
}

/// <summary>
/// Represents a deployed container where the certificate is installed.
/// </summary>
public class DeployedContainerItem
{
    /// <summary>
    /// Gets or sets the container name.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}
