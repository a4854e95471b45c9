/*
 * Hands out ExternalLogManager instances and reuses one per connection-string and user pair from a
 * thread-safe cache. Any change to the monitored SettingsModel clears the whole cache, so later
 * Get calls build fresh managers. Dispose stops listening for those changes.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Libraries.Core;

using System.Collections.Concurrent;

namespace Gallerel.Agent.PickupService.Core.Factory;

public class ExternalLogManagerFactory : IExternalLogManagerFactory, IDisposable
{
    /// <summary>
    /// Ordinal keys make pairs that differ only in letter case get separate managers.
    /// </summary>
    private readonly ConcurrentDictionary<string, ExternalLogManager> _cache
         = new(StringComparer.Ordinal);
    private readonly IDisposable _onChangeToken;
    private readonly ILogger<ExternalLogManagerFactory> _logger;

    public ExternalLogManagerFactory(
        IOptionsMonitor<SettingsModel> csMonitor,
        ILogger<ExternalLogManagerFactory> logger)
    {
        _logger = logger;
        _onChangeToken = csMonitor.OnChange(_ =>
        {
            _cache.Clear();
            _logger.LogInformation(
                "ExternalLogManager cache cleared due to connection‐string change");
        });
    }

    public ExternalLogManager Get(string connectionString,
                                  string domainUser)
    {
        // Cache key includes both connection string and user
        var key = $"{connectionString}|{domainUser}";

        // If two threads ask for a new key at once, the factory lambda may run more than once, but
        // only one instance is stored and returned to every caller.
        return _cache.GetOrAdd(key, _ =>
        {
            _logger.LogDebug(
                "Creating new ExternalLogManager for {Key}", key);
            return new ExternalLogManager(connectionString, domainUser!);
        });
    }

    public void Dispose() => _onChangeToken?.Dispose();
}
