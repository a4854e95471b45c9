namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Factory interface for creating and managing Azure service connections.
/// </summary>
public interface IAzureConnectionFactory
{
    /// <summary>
    /// Gets the default Azure credential using DefaultAzureCredential.
    /// </summary>
    /// <returns>Azure token credential for authentication.</returns>
    global::Azure.Core.TokenCredential GetDefaultCredential();

    /// <summary>
    /// Gets credential for a specific tenant ID.
    /// </summary>
    /// <param name="tenantId">Azure tenant ID.</param>
    /// <returns>Azure token credential for specified tenant.</returns>
    global::Azure.Core.TokenCredential GetCredentialForTenant(string tenantId);

    /// <summary>
    /// Validates Azure connection settings.
    /// </summary>
    /// <param name="subscriptionId">Azure subscription ID.</param>
    /// <param name="tenantId">Azure tenant ID.</param>
    /// <returns>Validation result.</returns>
    AzureConnectionValidationResult ValidateConnectionSettings(string subscriptionId, string tenantId);

    /// <summary>
    /// Tests connectivity to Azure management endpoint.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if connection is successful, false otherwise.</returns>
    System.Threading.Tasks.Task<bool> CanConnectAsync(System.Threading.CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the Azure management endpoint URL.
    /// </summary>
    /// <returns>Azure management endpoint URL.</returns>
    System.Uri GetArmEndpoint();
}
