using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IBM.WMQ;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Services.Utilities;

namespace Gallerel.Agent.IBM.Services.Connection;

/// <summary>
/// Manages a pool of persistent IBM MQ connections, keyed by queue manager endpoint configuration.
/// </summary>
public class IBMMQConnectionService : IDisposable
{
    private readonly ILogger<IBMMQConnectionService> _logger;
    private readonly MQConnectionPool _pool;

    public IBMMQConnectionService(ILogger<IBMMQConnectionService> logger)
    {
        _logger = logger;
        _pool = new MQConnectionPool(logger);
    }

    /// <summary>Current number of pooled connections (for diagnostics/tests).</summary>
    public int PooledConnectionCount => _pool.Count;

    /// <summary>
    /// Gets or creates a persistent connection to the specified Queue Manager.
    /// Reuses an existing connection while it is still connected, creates a new one otherwise.
    /// </summary>
    /// <param name="config">Queue manager connection configuration</param>
    /// <param name="ct">Cancellation token</param>
    /// <param name="connectionScope">Optional pool isolation scope (e.g., MessageBox name) to prevent cross-box connection reuse</param>
    /// <returns>Connected MQQueueManager instance</returns>
    public Task<MQQueueManager> ConnectAsync(
        Models.Settings.QueueManager config,
        CancellationToken ct,
        string? connectionScope = null)
    {
        // The scope becomes part of the pool key, so the same endpoint under two scopes gets two
        // separate connections.
        return _pool.GetOrCreateAsync(config, CreateConnectionSync, ct, connectionScope);
    }

    /// <summary>
    /// Synchronous connection creation called by the pool factory.
    /// </summary>
    public MQQueueManager CreateConnectionSync(Models.Settings.QueueManager config)
    {
        try
        {
            // Build connection properties as Hashtable for IBMMQ API
            var connectionProperties = new Hashtable
            {
                { MQC.HOST_NAME_PROPERTY, config.Server },
                { MQC.PORT_PROPERTY, config.Port },
                { MQC.CHANNEL_PROPERTY, config.Channel }
            };

            // SSL/TLS configuration when UseSSL is enabled
            if (config.UseSSL)
            {
                _logger.LogInformation("Configuring SSL for {Manager} CipherSpec={CipherSpec}",
                    config.Manager, config.SSLCipherSpec);

                // These string keys are passed as-is in the property table alongside the MQC
                // constants.
                connectionProperties.Add("SSL Cipher Spec", config.SSLCipherSpec);
                connectionProperties.Add("SSL CertStores", config.SSLKeyRepository);

                if (!string.IsNullOrEmpty(config.SSLPeerNameProperty))
                    connectionProperties.Add("SSL Peer Name", config.SSLPeerNameProperty);

                if (!string.IsNullOrEmpty(config.SSLCertificateLabel))
                    connectionProperties.Add("CertificateLabel", config.SSLCertificateLabel);
            }

            // Authentication when enabled
            if (config.AuthenticationEnabled)
            {
                _logger.LogInformation("Configuring auth for {Manager} Username={Username}",
                    config.Manager, config.Username);

                connectionProperties.Add(MQC.USER_ID_PROPERTY, config.Username);
                connectionProperties.Add(MQC.PASSWORD_PROPERTY, config.Password);
                // Sends the user and password in an MQCSP structure rather than the older
                // user-id-only flow.
                connectionProperties.Add("Use MQCSP authentication", true);
            }

            // Connect to the IBM MQ queue manager
            var qm = new MQQueueManager(config.Manager, connectionProperties);

            _logger.LogInformation(
                "Connected to {Manager} on {Server}:{Port} (Channel={Channel}, SSL={UseSSL})",
                config.Manager, config.Server, config.Port, config.Channel, config.UseSSL);

            return qm;
        }
        catch (MQException mqEx)
        {
            LogConnectionError(config, mqEx);
            // Wraps the MQException so the message carries the manager name and reason code; the
            // original stays as InnerException.
            throw new Exception(
                $"Failed to connect to '{config.Manager}': {mqEx.Message} (Reason {mqEx.ReasonCode})",
                mqEx);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected connection failure to {Manager}", config.Manager);
            throw;
        }
    }

    /// <summary>Invalidates the cached connection when the error is a known poison code.</summary>
    public void InvalidatePooledConnectionIfNeeded(Models.Settings.QueueManager config, MQException mqEx, string? connectionScope = null)
    {
        _pool.InvalidateIfNeeded(config, mqEx, connectionScope);
    }

    /// <summary>Invalidates all pooled connections for a specific scope (e.g., MessageBox name).</summary>
    /// <param name="connectionScope">Connection scope to invalidate</param>
    public void ClearConnectionByScope(string connectionScope)
    {
        _pool.ClearByScope(connectionScope);
    }

    /// <summary>Removes and disposes a cached connection by composite key.</summary>
    public void ClearConnection(QmConnectionKey key) => _pool.Clear(key);

    /// <summary>Removes and disposes cached connections for a given endpoint - all configs with matching identity.</summary>
    public void ClearConnection(string server, int port, string manager, string channel = null, string sslPeer = null, string certLabel = null)
        => _pool.Clear(server, port, manager, channel, sslPeer, certLabel);

    /// <summary>Computes a SHA256 hash of the configuration values that affect IBM MQ connection behavior beyond the primary key.</summary>
    public static string ComputeConfigurationHash(Models.Settings.QueueManager config) =>
        MQConnectionPool.ComputeConfigurationHash(config);

    private void LogConnectionError(Models.Settings.QueueManager config, MQException mqEx)
    {
        // 2035 gets a separate block with remediation steps because it points at credentials or
        // channel authorisation, not reachability.
        if (mqEx.ReasonCode == 2035) // MQRC_NOT_AUTHORIZED
        {
            _logger.LogError("╔═══ ERROR: Authentication Failed (2035) ═══");
            _logger.LogError("║ Manager: {Manager}", config.Manager);
            _logger.LogError("║ Server: {Server}:{Port}", config.Server, config.Port);
            _logger.LogError("║ Channel: {Channel}", config.Channel);
            _logger.LogError("║ User: {User}", config.Username);
            _logger.LogError("║");
            _logger.LogError("║ FIX:");
            var steps = MQErrorHelper.GetRemediationSteps(2035, config.Manager, config.Username);
            foreach (var step in steps) _logger.LogError("║   {Line}", step);
            _logger.LogError("╚═════════════════════════════════════════════");
        }
        else
        {
            _logger.LogError("╔═══ ERROR: Connection Failed ({Reason}) ═══", mqEx.ReasonCode);
            _logger.LogError("║ Manager: {Manager}", config.Manager);
            _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
            _logger.LogError("║ Details: {Details}", MQErrorHelper.GetErrorDetails(mqEx.ReasonCode));
            _logger.LogError("╚═════════════════════════════════════════════");
        }
    }

    /// <summary>
    /// Disposes all cached connections in the connection pool.
    /// Closes all active IBM MQ queue manager connections and releases resources.
    /// </summary>
    public void Dispose() => _pool.Dispose();
}

/// <summary>
/// Connection pool for IBM MQ queue manager connections.
/// Encapsulates IBMMQConnectionService connection lifecycle logic.
/// </summary>
public class MQConnectionPool : IDisposable
{
    /// <summary>
    /// Lazy ensures the factory runs at most once per key even when several callers hit GetOrAdd
    /// concurrently; a losing Lazy created by GetOrAdd is discarded unevaluated.
    /// </summary>
    private readonly ConcurrentDictionary<QmConnectionKey, Lazy<MQQueueManager>> _connections = new();
    private readonly ILogger _logger;
    private bool _disposed = false;

    public MQConnectionPool(ILogger logger)
    {
        _logger = logger;
    }

    public int Count => _connections.Count;

    /// <summary>
    /// Gets or creates a persistent connection to the Queue Manager.
    /// Stale connections are removed and recreated transparently.
    /// Tries up to 3 times with 100/200 ms backoff between attempts on any error.
    /// </summary>
    /// <param name="config">Queue manager configuration</param>
    /// <param name="connectionFactory">Factory function that creates the connection (injected from service layer)</param>
    /// <param name="ct">Cancellation token</param>
    /// <param name="connectionScope">Pool isolation scope (e.g., MessageBox name). Null for agent/test connections.</param>
    /// <returns>Connected MQQueueManager instance</returns>
    public async Task<MQQueueManager> GetOrCreateAsync(
        Models.Settings.QueueManager config,
        Func<Models.Settings.QueueManager, MQQueueManager> connectionFactory,
        CancellationToken ct,
        string? connectionScope = null)
    {
        // The key is built from the config plus scope; fields outside QmConnectionKey, such as
        // password, do not distinguish pool entries.
        var key = QmConnectionKey.FromConfig(config) with { ConnectionScope = connectionScope };
        _logger.LogDebug("Attempting to get connection for: {Manager} at {Server}:{Port}",
            config.Manager, config.Server, config.Port);

        const int maxAttempts = 3;
        Exception lastException = null;

        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            // On a retry this creates a fresh Lazy, because a faulted or stale one was removed in
            // the previous attempt.
            var lazy = _connections.GetOrAdd(key, _ => new Lazy<MQQueueManager>(() =>
            {
                _logger.LogInformation(
                    "Creating new connection to Queue Manager: {Manager} via {Channel}",
                    config.Manager, config.Channel);
                return connectionFactory(config);
            }));

            MQQueueManager connection;
            try
            {
                // A Lazy caches its exception, so a failed entry must be removed or every later
                // caller would get the same failure.
                connection = lazy.Value;
            }
            catch (Exception ex)
            {
                lastException = ex;
                _logger.LogWarning(
                    "Connection attempt {Attempt}/{Max} to Queue Manager '{Manager}' failed: {Message}",
                    attempt + 1, maxAttempts, config.Manager, ex.Message);
                // Removes only if the entry is still this exact Lazy, so a replacement added by
                // another caller is not discarded.
                _connections.TryRemove(new(key, lazy));
                if (attempt < maxAttempts - 1)
                    await Task.Delay(100 * (attempt + 1), ct);
                continue;
            }

            // A disconnected instance is not reused; it is evicted and the next iteration creates
            // a new one.
            if (connection.IsConnected)
            {
                _logger.LogDebug(
                    "Reusing connection to Queue Manager: {Manager} via {Channel}",
                    config.Manager, config.Channel);
                return connection;
            }

            _logger.LogWarning(
                "Removing stale connection to Queue Manager: {Manager} (attempt {Attempt}/{Max})",
                config.Manager, attempt + 1, maxAttempts);
            // Only the caller that wins the removal disconnects, so a stale connection is not
            // disconnected twice by racing callers.
            if (_connections.TryRemove(new(key, lazy)))
            {
                try { connection.Disconnect(); }
                catch (Exception ex) { _logger.LogWarning(ex, "Failed to disconnect stale connection"); }
            }

            if (attempt < maxAttempts - 1)
                await Task.Delay(100 * (attempt + 1), ct);
        }

        // lastException stays null if every attempt found a stale connection rather than a factory
        // failure.
        throw new Exception(
            $"Failed to establish connection to '{config.Manager}' after {maxAttempts} attempts",
            lastException);
    }

    /// <summary>Invalidates the cached connection when mqEx.ReasonCode is a known poison code.</summary>
    public void InvalidateIfNeeded(Models.Settings.QueueManager config, MQException mqEx, string? connectionScope = null)
    {
        var poisonCodes = new HashSet<int>
        {
            MQC.MQRC_CONNECTION_BROKEN,
            MQC.MQRC_CONNECTION_QUIESCING,
            MQC.MQRC_Q_MGR_NOT_AVAILABLE,
            MQC.MQRC_Q_MGR_STOPPING
        };
        // Only a failed completion with one of these reasons evicts; warnings or other reason
        // codes leave the connection pooled.
        if (mqEx.CompCode == MQC.MQCC_FAILED && poisonCodes.Contains(mqEx.ReasonCode))
        {
            var key = QmConnectionKey.FromConfig(config) with { ConnectionScope = connectionScope };
            // Removes the Lazy under the key only while it does not hold a live connection, so a
            // connected replacement pooled by another caller is kept.
            if (_connections.TryGetValue(key, out var removedLazy)
                && !(removedLazy.IsValueCreated && removedLazy.Value.IsConnected)
                && _connections.TryRemove(new(key, removedLazy)))
            {
                // Checking IsValueCreated avoids opening a connection just to close it.
                if (removedLazy.IsValueCreated)
                {
                    try { removedLazy.Value.Disconnect(); }
                    catch { /* Ignore disconnect errors during cleanup */ }
                }
                _logger.LogWarning(
                    "Invalidated poisoned connection (Reason {Reason}) for {Manager}",
                    mqEx.ReasonCode, config.Manager);
            }
        }
    }

    /// <summary>Removes and disposes a cached connection by composite key.</summary>
    public void Clear(QmConnectionKey key)
    {
        if (_connections.TryRemove(key, out var lazy))
        {
            try
            {
                // An entry whose Value faulted rethrows here; the catch logs it and the entry is
                // already removed.
                if (lazy.IsValueCreated && lazy.Value.IsConnected)
                    lazy.Value.Disconnect();
                _logger.LogDebug("Cleared connection cache for: {Key}", key);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error disconnecting during cache clear");
            }
        }
    }

    /// <summary>Removes and disposes cached connections for a given endpoint regardless of channel or security identity. When channel is supplied, delegates to the exact-key overload.</summary>
    public void Clear(string server, int port, string manager, string channel = null, string sslPeer = null, string certLabel = null)
    {
        // With a channel given only the exact key is cleared, and that key carries no scope, so
        // scoped entries are not matched.
        if (channel != null) { Clear(new QmConnectionKey(server, port, manager, channel, sslPeer, certLabel)); return; }
        // Keys are copied into a list first so removal does not act on a live enumeration; this
        // match ignores channel, security identity and scope.
        var keysToRemove = _connections.Keys.Where(k => k.Server == server && k.Port == port && k.Manager == manager).ToList();
        int removedCount = 0;
        foreach (var removeKey in keysToRemove)
        {
            if (_connections.TryRemove(removeKey, out var lazy))
            {
                try
                {
                    if (lazy.IsValueCreated && lazy.Value.IsConnected) lazy.Value.Disconnect();
                    // A disconnect failure leaves the entry removed but uncounted, so the logged
                    // count can be lower than the entries dropped.
                    removedCount++;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disconnecting during cache clear");
                }
            }
        }
        if (removedCount > 0)
            _logger.LogDebug(
                "Cleared {Count} connection(s) for {Server}:{Port}:{Manager}",
                removedCount, server, port, manager);
    }

    /// <summary>Invalidates all pooled connections for a specific scope (e.g., MessageBox name).</summary>
    /// <param name="connectionScope">Connection scope to invalidate</param>
    public void ClearByScope(string connectionScope)
    {
        // A null scope matches the unscoped agent and test connections.
        var keysToRemove = _connections.Keys.Where(k => k.ConnectionScope == connectionScope).ToList();
        foreach (var key in keysToRemove)
        {
            Clear(key);
        }
    }

    /// <summary>Computes SHA256 hash of configuration values that affect IBM MQ connection behavior beyond the primary key.</summary>
    public static string ComputeConfigurationHash(Models.Settings.QueueManager config)
    {
        // Property order fixes the JSON layout, so reordering or renaming members changes every
        // hash.
        var configData = new
        {
            Server = config.Server,
            Port = config.Port,
            Manager = config.Manager,
            Channel = config.Channel,
            UseSSL = config.UseSSL,
            SSLCipherSpec = config.SSLCipherSpec,
            SSLKeyRepository = config.SSLKeyRepository,
            SSLPeerNameProperty = config.SSLPeerNameProperty,
            SSLCertificateLabel = config.SSLCertificateLabel,
            AuthenticationEnabled = config.AuthenticationEnabled,
            Username = config.Username,
            Password = config.Password,
            PollTimeout = config.PollTimeout
        };

        // The password is part of the hashed input, so a credential change yields a different
        // hash.
        var configJson = JsonSerializer.Serialize(configData);
        var configBytes = Encoding.UTF8.GetBytes(configJson);
        var hashBytes = SHA256.HashData(configBytes);
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>Disposes all cached connections.</summary>
    public void Dispose()
    {
        if (_disposed) return;

        var connectionCount = _connections.Count;
        if (connectionCount > 0)
        {
            _logger.LogDebug("Disposing {Count} IBM MQ connections", connectionCount);

            // Connections are disconnected before the map is cleared; an entry added during
            // disposal may be cleared without a disconnect.
            foreach (var lazy in _connections.Values)
            {
                try
                {
                    if (lazy.IsValueCreated && lazy.Value.IsConnected)
                        lazy.Value.Disconnect();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disconnecting during disposal");
                }
            }

            _connections.Clear();
            _logger.LogInformation("Disposed all IBM MQ connections ({Count} total)", connectionCount);
        }

        // Set only at the end, so a second Dispose after an exception would repeat the work; later
        // GetOrCreateAsync calls are not blocked by this flag.
        _disposed = true;
    }
}
