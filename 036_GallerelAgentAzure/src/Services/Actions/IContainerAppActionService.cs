namespace Gallerel.Agent.Azure.Services.Actions;

using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;

/// <summary>
/// Service for Container App action logic (logs view). Use from widget routes when invoking UI actions.
/// </summary>
public interface IContainerAppActionService
{
/// <summary>
/// Gets the Container App details view model for the details (singular) page.
/// </summary>
Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

/// <summary>
/// Gets the Container App Environment details view model for the details (singular) page.
/// </summary>
Task<object> GetEnvironmentDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

/// <summary>
/// Gets the Container App logs view model for viewing container app logs with pagination support.
/// </summary>
Task<object> GetLogsViewModelAsync(string resourceName, string applicationName, ContainerAppLogsPaginationParameters? paginationParams = null, CancellationToken cancellationToken = default);

/// <summary>Gets Container App details from widget state; throws if not found or platform missing.</summary>
Task<ContainerAppDetailsResult> GetDetailsAsync(string containerAppId, string subscriptionId, CancellationToken cancellationToken = default);

/// <summary>Starts the Container App; throws on SDK/ARM failure.</summary>
Task<ContainerAppDetailsResult> StartAsync(string containerAppName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default);

/// <summary>Stops the Container App (scales min/max replicas to 0); throws on SDK/ARM failure.</summary>
Task<ContainerAppDetailsResult> StopAsync(string containerAppName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default);

}
