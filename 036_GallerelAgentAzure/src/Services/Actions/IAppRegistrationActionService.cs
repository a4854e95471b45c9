namespace Gallerel.Agent.Azure.Services.Actions;

using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Service for App Registration action logic (details view). Use from widget routes when invoking UI actions.
/// </summary>
public interface IAppRegistrationActionService
{
    /// <summary>
    /// Gets the App Registration details view model for the details (singular) page.
    /// </summary>
    Task<object> GetDetailsAsync(string applicationId, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the App Registration edit view model for modifying App Registration settings.
    /// </summary>
    Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Edits thresholds and description for an App Registration, persisting to widget state.
    /// </summary>
    Task<AppRegistrationEditResult> EditThresholdsAsync(
        string applicationId,
        string tenantId,
        int warningLimitThreshold,
        int errorLimitThreshold,
        string? description = null,
        string? subscriptionId = null,
        string? subscriptionDisplayName = null,
        int? certificateWarningLimit = null,
        int? certificateErrorLimit = null,
        CancellationToken cancellationToken = default);
}
