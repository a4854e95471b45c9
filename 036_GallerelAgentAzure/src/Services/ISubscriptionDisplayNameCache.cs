namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for caching Azure subscription display names.
/// </summary>
public interface ISubscriptionDisplayNameCache
{
    /// <summary>
    /// Caches the Azure subscription display name for use in log tags.
    /// </summary>
    /// <param name="settingsDisplayName">The display name from agent settings.</param>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="azureDisplayName">The Azure original display name from connection.</param>
    void CacheSubscriptionName(string settingsDisplayName, string subscriptionId, string azureDisplayName);

    /// <summary>
    /// Gets the cached Azure subscription display name.
    /// </summary>
    /// <param name="settingsDisplayName">The display name from agent settings.</param>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <returns>The cached Azure display name, or the settings display name if not cached.</returns>
    string GetCachedSubscriptionName(string settingsDisplayName, string subscriptionId);
}
