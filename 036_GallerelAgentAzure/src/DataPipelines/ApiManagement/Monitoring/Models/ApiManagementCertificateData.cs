namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Collected data for a TLS/SSL certificate in Azure API Management.
/// </summary>
public class ApiManagementCertificateData
{
    /// <summary>
    ///     When true, the subscription owning this certificate was unchecked in the admin UI and the resource
    ///     should be removed from Gallerel. No other fields are populated in this case.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    ///     The certificate id.
    /// </summary>
    public required string CertificateId { get; set; }

    /// <summary>
    ///     The service name.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    ///     The resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    ///     The subscription display name.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    ///     Expiration date of the certificate.
    /// </summary>
    public DateTimeOffset? ExpirationDate { get; set; }

    /// <summary>
    ///     Number of days before expiry to trigger a Warning status. Sourced from global remote configuration.
    /// </summary>
    public int WarningThresholdDays { get; set; }

    /// <summary>
    ///     Number of days before expiry to trigger an Error status. Sourced from global remote configuration.
    /// </summary>
    public int ErrorThresholdDays { get; set; }
}
