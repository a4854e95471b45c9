/*
 * Hands out one shared ExternalLogManager per connection-string and domain-user pair. It creates
 * the manager on first request and reuses it from a thread-safe in-memory cache afterwards.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Libraries.Core;
using System.Collections.Concurrent;

namespace Gallerel.Agent.PickupService.Factory;

public class ExternalLogManagerFactory : IExternalLogManagerFactory, IDisposable
{
    private readonly IDisposable? _onChangeToken;
    /// <summary>
    /// Ordinal comparison means keys differing only in letter case map to separate managers.
    /// </summary>
    private readonly ConcurrentDictionary<string, ExternalLogManager> _cache =
       new(StringComparer.Ordinal);
    private readonly ILogger<ExternalLogManagerFactory> _logger;

    public ExternalLogManagerFactory(ILogger<ExternalLogManagerFactory> logger)
    {
        _logger = logger;
        _logger.LogDebug("ExternalLogManagerFactory initialized");
    }

    // Key by (conn, user).
    public ExternalLogManager Get(string connectionString, string domainUser)
    {
        var key = connectionString + "|" + domainUser; // avoid tuple allocations
        _logger.LogDebug("Getting ExternalLogManager for user: {DomainUser}", domainUser);

        // On a hit, GetOrAdd returns the stored instance. If several calls miss the same key at
        // once, the factory lambda may run more than once, but only one manager is kept and
        // returned to every caller.
        return _cache.GetOrAdd(key, _ =>
        {
            _logger.LogDebug("Creating new ExternalLogManager for user: {DomainUser}", domainUser);
            return new ExternalLogManager(connectionString, domainUser);
        });
    }

    public void Dispose()
    {
        _logger.LogDebug("Disposing ExternalLogManagerFactory");
        _onChangeToken?.Dispose();
    }
}
