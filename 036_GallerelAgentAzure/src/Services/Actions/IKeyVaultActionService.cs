using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Key Vault action operations with clean typed parameters
/// following ADR-005 pattern.
/// </summary>
public interface IKeyVaultActionService
{
    /// <summary>
    /// Gets detailed information for a Key Vault including certificates and keys.
    /// </summary>
    Task<KeyVaultDetailsResult> GetDetailsAsync(
        string vaultName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for a Key Vault resource.
    /// </summary>
    Task<object> GetDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the edit view model for a Key Vault resource.
    /// </summary>
    Task<object> GetEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Edits Key Vault threshold settings.
    /// </summary>
    Task<KeyVaultEditResult> EditThresholdsAsync(
        string vaultName,
        string subscriptionId,
        string resourceGroupName,
        int warningDaysThreshold,
        int errorDaysThreshold,
        string? description = null,
        CancellationToken cancellationToken = default);
}
