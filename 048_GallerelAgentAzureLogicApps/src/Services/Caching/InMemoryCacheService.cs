/*
 * Caches objects as JSON strings in whatever IDistributedCache is registered, each with an
 * absolute expiry in minutes. Every method builds the stored key from the type's namespace, the
 * type name and the caller's key, so the same caller key under two types never collides. For
 * example, SetAsync<Foo>("7", ...) and GetAsync<Foo>("7") share one entry. Written keys are
 * tracked in a set so that a settings change can remove them all.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Caching;

namespace Gallerel.Agent.AzureLogicApps.Services.Caching;

public class InMemoryCacheService : ICacheService, ICache
{
    /// <summary>
    /// The lock is static, so all instances share it, while each instance has its own key set.
    /// </summary>
    private static readonly object _lock = new();
    private HashSet<string> _cacheKeys;
    private readonly IDistributedCache _distributedCache;
    private readonly ILogger<InMemoryCacheService> _logger;

    public InMemoryCacheService(IDistributedCache distributedCache, ILogger<InMemoryCacheService> logger, IOptionsMonitor<SettingsModel> optionsMonitor)
    {
        _cacheKeys = new HashSet<string>();
        _distributedCache = distributedCache;
        _logger = logger;

        optionsMonitor.OnChange((options =>
        {
            _logger.LogInformation("SettingsModel has changed, clearing cache");

            // Only keys this instance recorded since the last clear are removed; any other entries
            // stay until they expire.
            lock (_lock)
            {
                foreach (var cacheKey in _cacheKeys)
                {
                    _distributedCache.Remove(cacheKey);
                }

                _cacheKeys.Clear();
            }
        }));
    }

    public async Task<T> GetAsync<T>(string key)
    {
        var cacheKey = $"{typeof(T).Namespace}_{TypeKeyName(typeof(T))}_{key}";

        var cachedResult = await _distributedCache.GetStringAsync(cacheKey);

        // A miss and an empty string both return default(T). For a value type a miss therefore
        // looks the same as a cached default, such as 0.
        if (string.IsNullOrEmpty(cachedResult))
        {
            _logger.LogTrace("Cache miss for type '{Type}'", typeof(T).FullName);
            return default(T);
        }

        return DeserializeFromString<T>(cachedResult);
    }

    public async Task SetAsync<T>(string key, T item, int minutesToCache)
    {
        var cacheKey = $"{typeof(T).Namespace}_{TypeKeyName(typeof(T))}_{key}";
        // The key is recorded before the write, even when the item is null or the write fails, so
        // a later settings change also tries to remove it.
        lock (_lock)
        {
            _cacheKeys.Add(cacheKey);
        }

        // The expiry is absolute: the entry is gone that many minutes after being set, however
        // often it is read.
        var cacheEntryOptions = new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(minutesToCache) };

        try
        {
            if (item is not null)
            {
                var serializedItemToCache = JsonSerializer.Serialize(item);

                if (!string.IsNullOrEmpty(serializedItemToCache))
                {
                    await _distributedCache.SetStringAsync(cacheKey, serializedItemToCache, cacheEntryOptions);
                    _logger.LogTrace("Successfully cached type '{Type}' for {Minutes} minutes", typeof(T).FullName, minutesToCache);

                    var cachedResult = await _distributedCache.GetStringAsync(cacheKey);
                    var readTest = DeserializeFromString<T>(cachedResult);
                }
                else
                {
                    _logger.LogError("Failed to serialize type '{Type}' for caching", typeof(T).FullName);
                }
            }
            else
            {
                _logger.LogWarning("Can not cache null value.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to serialize type '{Type}' for caching", typeof(T).FullName);
            return;
        }
    }

    public Task RemoveAsync<T>(string key)
    {
        var cacheKey = $"{typeof(T).Namespace}_{TypeKeyName(typeof(T))}_{key}";

        try
        {
            lock (_lock)
            {
                _cacheKeys.Remove(cacheKey);
            }
            return _distributedCache.RemoveAsync(cacheKey);
        }
        catch (Exception)
        {
            _logger.LogDebug("Failed to remove {cacheKey}", cacheKey);
        }

        return Task.CompletedTask;
    }

    private static string TypeKeyName(Type type)
    {
        var name = type.ToString();
        return name.Contains('`') ? name : type.Name;
    }

    private T DeserializeFromString<T>(string cachedResult)
    {
        try
        {
            // JSON nested more than 10 levels deep throws here, and the catch turns it into a miss
            // by returning default(T).
            return JsonSerializer.Deserialize<T>(cachedResult, new JsonSerializerOptions() { MaxDepth = 10 });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to deserialize from cached string");
            return default(T);
        }
    }
}
