using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Resource Group action operations with clean typed parameters
/// following ADR-005 pattern. Controllers resolve ResourceId â†’ individual typed parameters
/// before calling these methods.
/// </summary>
public interface IResourceGroupActionService
{
    /// <summary>
    /// Gets detailed information for an Azure Resource Group including child resources.
    /// </summary>
    Task<ResourceGroupDetailsResult> GetDetailsAsync(
        string resourceGroupName,
        string subscriptionId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for a resource group.
    /// </summary>
    Task<object> GetDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves the description for a resource group.
    /// </summary>
    Task<ResourceGroupDetailsResult> SaveDescriptionAsync(
        string resourceName,
        string applicationName,
        string? formData = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves the monitored property for a resource group to Master Configuration.
    /// </summary>
    Task<ResourceGroupDetailsResult> SaveMonitoredAsync(
        string subscriptionId,
        CancellationToken cancellationToken = default);
}
