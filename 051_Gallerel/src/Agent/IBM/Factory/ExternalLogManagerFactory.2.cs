/*
 * Keeps one ExternalLogManager per pair of connection string and domain user in a concurrent
 * dictionary, so repeated requests for the same pair share one instance.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Libraries.Core;

using System.Collections.Concurrent;

namespace Gallerel.Agent.IBM.Factory;

public class ExternalLogManagerFactory : IExternalLogManagerFactory, IDisposable
{
    /// <summary>
    /// With the ordinal comparer, keys that differ only in case get separate managers.
    /// </summary>
    private readonly ConcurrentDictionary<string, ExternalLogManager> _cache = new(StringComparer.Ordinal);
    private readonly IDisposable _onChangeToken;
    private readonly ILogger<ExternalLogManagerFactory> _logger;

    public ExternalLogManagerFactory(ILogger<ExternalLogManagerFactory> logger)
    {
        _logger = logger;
        _logger.LogDebug("ExternalLogManagerFactory initialized");
    }

    public ExternalLogManager Get(string connectionString, string domainUser)
    {
        // The two parts are joined with a pipe, e.g. "cs1" and "u1" give "cs1|u1".
        var key = $"{connectionString}|{domainUser}";

        _logger.LogDebug("Getting ExternalLogManager for key: {Key}", key);

        // Under contention GetOrAdd may run the factory more than once, but only one manager is
        // stored and returned to every caller.
        return _cache.GetOrAdd(key, _ =>
        {
            _logger.LogDebug("Creating new ExternalLogManager for {Key}", key);
            // Create new manager for this connection+identity.
            return new ExternalLogManager(connectionString, domainUser);
        });
    }

    public void Dispose()
    {
        _logger.LogDebug("Disposing ExternalLogManagerFactory");

        _onChangeToken?.Dispose();
    }
}
