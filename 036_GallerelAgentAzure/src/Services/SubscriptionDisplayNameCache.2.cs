/*
 * Keeps Azure subscription display names in a HybridCache under up to three normalized keys: by
 * settings display name, by subscription id, and by both together. CacheSubscriptionName writes
 * whichever keys its inputs allow, and GetCachedSubscriptionName reads them from most to least
 * specific, falling back from the composite key to the id key to the settings-name key. Both
 * methods block on the cache's async calls.
 */
using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Agent.Azure.Services;

public class SubscriptionDisplayNameCache : ISubscriptionDisplayNameCache
{
    private readonly HybridCache _hybridCache;

    public SubscriptionDisplayNameCache(HybridCache hybridCache)
    {
        _hybridCache = hybridCache;
    }

    /// <summary>
    /// Nothing is stored when the Azure name is blank; otherwise ("Prod", "abc", "Production")
    /// writes all three keys, while a blank id writes only the settings-name key.
    /// </summary>
    public void CacheSubscriptionName(string settingsDisplayName, string subscriptionId, string azureDisplayName)
    {
        if (string.IsNullOrWhiteSpace(azureDisplayName))
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(settingsDisplayName))
        {
            SetCachedSubscriptionName(BuildSubscriptionNameSettingsDisplayNameKey(settingsDisplayName), azureDisplayName);
        }

        if (!string.IsNullOrWhiteSpace(subscriptionId))
        {
            SetCachedSubscriptionName(BuildSubscriptionNameSubscriptionIdKey(subscriptionId), azureDisplayName);
        }

        if (!string.IsNullOrWhiteSpace(settingsDisplayName) && !string.IsNullOrWhiteSpace(subscriptionId))
        {
            SetCachedSubscriptionName(BuildSubscriptionNameCompositeKey(settingsDisplayName, subscriptionId), azureDisplayName);
        }
    }

    /// <summary>
    /// A cached value equal to settingsDisplayName is skipped at the first two steps, so they
    /// return only a name that differs from the settings one; if none differs, the last step
    /// returns the settings-name entry or, on a miss, settingsDisplayName itself.
    /// </summary>
    public string GetCachedSubscriptionName(string settingsDisplayName, string subscriptionId)
    {
        if (!string.IsNullOrWhiteSpace(settingsDisplayName) && !string.IsNullOrWhiteSpace(subscriptionId))
        {
            var compositeValue = GetCachedSubscriptionNameByKey(BuildSubscriptionNameCompositeKey(settingsDisplayName, subscriptionId), settingsDisplayName);
            if (!string.IsNullOrWhiteSpace(compositeValue) && compositeValue != settingsDisplayName)
            {
                return compositeValue;
            }
        }

        if (!string.IsNullOrWhiteSpace(subscriptionId))
        {
            var subscriptionIdValue = GetCachedSubscriptionNameByKey(BuildSubscriptionNameSubscriptionIdKey(subscriptionId), string.Empty);

            if (!string.IsNullOrWhiteSpace(subscriptionIdValue) && subscriptionIdValue != settingsDisplayName)
            {
                return subscriptionIdValue;
            }
        }

        if (string.IsNullOrWhiteSpace(settingsDisplayName))
        {
            return string.Empty;
        }

        return GetCachedSubscriptionNameByKey(BuildSubscriptionNameSettingsDisplayNameKey(settingsDisplayName), settingsDisplayName);
    }

    private void SetCachedSubscriptionName(string key, string azureDisplayName)
    {
        // Blocks the calling thread until the cache write completes.
        _hybridCache.SetAsync(key, azureDisplayName).AsTask().GetAwaiter().GetResult();
    }

    private string GetCachedSubscriptionNameByKey(string key, string fallbackDisplayName)
    {
        // On a miss GetOrCreateAsync runs the factory and stores its result, so a lookup also
        // writes the fallback value under that key.
        return _hybridCache.GetOrCreateAsync<string>(key, _ => ValueTask.FromResult(fallbackDisplayName)).AsTask().GetAwaiter().GetResult();
    }

    private static string BuildSubscriptionNameSettingsDisplayNameKey(string settingsDisplayName)
    {
        return "subscription-name:settings:" + NormalizeSubscriptionNameKeyPart(settingsDisplayName);
    }

    private static string BuildSubscriptionNameSubscriptionIdKey(string subscriptionId)
    {
        return "subscription-name:id:" + NormalizeSubscriptionNameKeyPart(subscriptionId);
    }

    private static string BuildSubscriptionNameCompositeKey(string settingsDisplayName, string subscriptionId)
    {
        return "subscription-name:settings-id:" + NormalizeSubscriptionNameKeyPart(settingsDisplayName) + "|" + NormalizeSubscriptionNameKeyPart(subscriptionId);
    }

    /// <summary>
    /// Trimming and upper-casing make " prod " and "PROD" share one key; every caller checks for
    /// blank values first, so this is reached only with non-blank input.
    /// </summary>
    private static string NormalizeSubscriptionNameKeyPart(string value)
    {
        return value.Trim().ToUpperInvariant();
    }
}
