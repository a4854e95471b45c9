using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Application Insights action logic (details, queries, save). Use from widget routes.
/// </summary>
public interface IApplicationInsightsActionService
{
    /// <summary>Gets the Application Insights details view model for the Details action.</summary>
    Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Gets the Application Insights edit view model for modifying application settings.</summary>
    Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Gets the Application Insights queries view model for managing queries.</summary>
    Task<object> GetQueriesViewModelAsync(string resourceName, string applicationName, string? queryScope = null, CancellationToken cancellationToken = default);
    /// <summary>Gets Application Insights details from widget state; on exception returns a result with the error message.</summary>
    Task<ApplicationInsightsDetailsResult> GetDetailsAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default);

    /// <summary>Runs a KQL query via Azure Monitor Query SDK.</summary>
    Task<ApplicationInsightsQueryResult> QueryAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, string query, string? timespan = null, string? queryScope = null, CancellationToken cancellationToken = default);

    /// <summary>Saves monitoring config (different names, critical terms). Returns 202 Accepted semantics.</summary>
    Task<ApplicationInsightsDetailsResult> SaveConfigAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, string? formData = null, CancellationToken cancellationToken = default);
}
