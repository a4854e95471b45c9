/*
 * Caches subscription display names in a HybridCache under up to three normalized keys: the
 * settings name, the subscription id, and the two combined. A lookup tries the combined key first,
 * then the id key, then the settings-name key. Both the store and the lookup block on the cache's
 * async calls, so callers stay synchronous.
 */
using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Agent.Azure.Services
{
	/// <summary>
	/// Default hybrid-cache-backed implementation of <see cref="ISubscriptionDisplayNameCache"/>.
	/// </summary>
	public class SubscriptionDisplayNameCache : ISubscriptionDisplayNameCache
	{
		private readonly HybridCache _hybridCache;

		public SubscriptionDisplayNameCache(HybridCache hybridCache)
		{
			_hybridCache = hybridCache;
		}

		/// <summary>
		/// A blank display name stores nothing. Otherwise a key is written for each non-blank
		/// input, and the combined key is written only when both inputs are present.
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
		/// A key whose result equals the settings name is treated as a miss, because a miss returns
		/// that fallback. If settingsDisplayName is blank and both earlier keys miss, the result is
		/// string.Empty.
		/// </summary>
		public string GetCachedSubscriptionName(string settingsDisplayName, string subscriptionId)
		{
			if (!string.IsNullOrWhiteSpace(settingsDisplayName) && !string.IsNullOrWhiteSpace(subscriptionId))
			{
				string compositeCachedName = GetCachedSubscriptionNameByKey(
					BuildSubscriptionNameCompositeKey(settingsDisplayName, subscriptionId),
					settingsDisplayName);

				if (!string.IsNullOrWhiteSpace(compositeCachedName) &&
					!string.Equals(compositeCachedName, settingsDisplayName, StringComparison.Ordinal))
				{
					return compositeCachedName;
				}
			}

			if (!string.IsNullOrWhiteSpace(subscriptionId))
			{
				string subscriptionIdCachedName = GetCachedSubscriptionNameByKey(
					BuildSubscriptionNameSubscriptionIdKey(subscriptionId),
					string.Empty);

				if (!string.IsNullOrWhiteSpace(subscriptionIdCachedName) &&
					!string.Equals(subscriptionIdCachedName, settingsDisplayName, StringComparison.Ordinal))
				{
					return subscriptionIdCachedName;
				}
			}

			if (string.IsNullOrWhiteSpace(settingsDisplayName))
			{
				return string.Empty;
			}

			return GetCachedSubscriptionNameByKey(
				BuildSubscriptionNameSettingsDisplayNameKey(settingsDisplayName),
				settingsDisplayName);
		}

		private void SetCachedSubscriptionName(string key, string azureDisplayName)
		{
			// Blocks until the write completes.
			_hybridCache.SetAsync(key, azureDisplayName).AsTask().GetAwaiter().GetResult();
		}

		private string GetCachedSubscriptionNameByKey(string key, string fallbackDisplayName)
		{
			// On a miss, GetOrCreateAsync stores the fallback under the key as well as returning
			// it. A later read of that key therefore also returns the fallback until a real name
			// overwrites it.
			return _hybridCache.GetOrCreateAsync(key, _ => ValueTask.FromResult(fallbackDisplayName)).AsTask().GetAwaiter().GetResult();
		}

		private static string BuildSubscriptionNameSettingsDisplayNameKey(string settingsDisplayName)
		{
			return $"subscription-name:settings:{NormalizeSubscriptionNameKeyPart(settingsDisplayName)}";
		}

		private static string BuildSubscriptionNameSubscriptionIdKey(string subscriptionId)
		{
			return $"subscription-name:id:{NormalizeSubscriptionNameKeyPart(subscriptionId)}";
		}

		private static string BuildSubscriptionNameCompositeKey(string settingsDisplayName, string subscriptionId)
		{
			return $"subscription-name:settings-id:{NormalizeSubscriptionNameKeyPart(settingsDisplayName)}|{NormalizeSubscriptionNameKeyPart(subscriptionId)}";
		}

		private static string NormalizeSubscriptionNameKeyPart(string value)
		{
			// Trimming and upper-casing make " Prod " and "prod" produce the same key part,
			// "PROD".
			return value.Trim().ToUpperInvariant();
		}
	}
}
