/*
 * Hands out one shared ExternalLogManager for each pair of connection string and domain user. The
 * manager is created on the first request and cached for the lifetime of the factory, so later
 * calls with the same pair return the same instance.
 */
using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Libraries.Core;

using System.Collections.Concurrent;

namespace Gallerel.Agent.IBM.Factory
{
    /// <summary>
    /// Factory for creating and caching ExternalLogManager instances.
    /// </summary>
    public class ExternalLogManagerFactory : IExternalLogManagerFactory, IDisposable
    {
        private readonly System.IDisposable _onChangeToken;
        /// <summary>
        /// Keys are compared ordinally, so connection strings that differ only in case get separate
        /// managers.
        /// </summary>
        private readonly ConcurrentDictionary<string, ExternalLogManager> _cache = new(StringComparer.Ordinal);
        private readonly ILogger<ExternalLogManagerFactory> _logger;

        public ExternalLogManagerFactory(ILogger<ExternalLogManagerFactory> logger)
        {
            _logger = logger;
            _logger.LogDebug("ExternalLogManagerFactory initialized");
        }

        /// <inheritdoc />
        public ExternalLogManager Get(string connectionString, string domainUser)
        {
            // The composite key makes the connection string and the user together identify one
            // cached manager.
            var key = $"{connectionString}|{domainUser}";
            _logger.LogDebug("Getting ExternalLogManager for user: {DomainUser}", domainUser);
            // Under a race, GetOrAdd may run the creation delegate more than once, but only one
            // result is stored and returned to every caller. A duplicate creation is also logged
            // twice.
            return _cache.GetOrAdd(key, _ =>
            {
                _logger.LogDebug("Creating new ExternalLogManager for user: {DomainUser}", domainUser);
                return new ExternalLogManager(connectionString, domainUser);
            });
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _logger.LogDebug("Disposing ExternalLogManagerFactory");
            // The null-conditional call lets Dispose complete without error when no token is held.
            _onChangeToken?.Dispose();
        }
    }
}
