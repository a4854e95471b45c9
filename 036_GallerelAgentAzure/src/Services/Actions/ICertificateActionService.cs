using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Certificate action logic (details view). Use from widget routes when invoking UI actions.
/// </summary>
public interface ICertificateActionService
{
    /// <summary>Gets certificate details from widget state via <see cref="IAzureCertificateMonitoringService"/>.</summary>
    Task<CertificateDetailsResult> GetDetailsAsync(string certificateId, string subscriptionId, CancellationToken cancellationToken = default);

    /// <summary>Gets the certificate details view model for the details (singular) page.</summary>
    Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Gets the certificate edit view model for modifying certificate thresholds and description.</summary>
    Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Edits thresholds and description for a Certificate, persisting to widget state.</summary>
    Task<CertificateEditResult> EditThresholdsAsync(string certificateId, string subscriptionId, int warningDaysThreshold, int errorDaysThreshold, string? description = null, CancellationToken cancellationToken = default);
}
