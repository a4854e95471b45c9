namespace Gallerel.Agent.IBM.Models;

using Gallerel.Agent.IBM.Models.Settings;

/// <summary>
/// Immutable key used to identify a queue manager connection configuration.
/// Used for reserving connections from the pool.
/// </summary>
/// <param name="Server">The hostname or IP address of the queue manager server.</param>
/// <param name="Port">The TCP/IP listener port of the queue manager.</param>
/// <param name="Manager">The name of the queue manager.</param>
/// <param name="Channel">The MQ channel name (defaults to SYSTEM.DEF.SVRCONN if not specified).</param>
/// <param name="SslPeer">The SSL peer name (optional, for mutual TLS authentication).</param>
/// <param name="CertLabel">The certificate label from the queue manager's key repository (optional).</param>
/// <param name="ConnectionScope">Optional scope that isolates this connection/stats entry (for example, a per-entity label).</param>
public readonly record struct QmConnectionKey(
    string Server,
    int Port,
    string Manager,
    string Channel,
    string? SslPeer = null,
    string? CertLabel = null,
    string? ConnectionScope = null)
{
    /// <summary>
    /// Creates a QmConnectionKey from a QueueManager configuration.
    /// </summary>
    /// <param name="config">The queue manager configuration.</param>
    /// <returns>A new QmConnectionKey instance.</returns>
    /// <exception cref="ArgumentNullException">Thrown when config is null.</exception>
    /// <exception cref="ArgumentException">Thrown when required configuration fields are missing.</exception>
    public static QmConnectionKey FromConfig(QueueManager config)
    {
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        // Whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(config.Server))
        {
            throw new ArgumentException("Server cannot be null or empty", nameof(config));
        }

        if (string.IsNullOrWhiteSpace(config.Manager))
        {
            throw new ArgumentException("Manager cannot be null or empty", nameof(config));
        }

        // A blank channel becomes SYSTEM.DEF.SVRCONN, so a blank channel and that name give equal
        // keys and share pooled connections.
        var channel = string.IsNullOrWhiteSpace(config.Channel) ? "SYSTEM.DEF.SVRCONN" : config.Channel;

        // The scope is always null here, so keys built from configuration never isolate a
        // connection.
        return new QmConnectionKey(
            config.Server,
            config.Port,
            config.Manager,
            channel,
            config.SSLPeerNameProperty,
            config.SSLCertificateLabel,
            null);
    }

    /// <summary>
    /// Returns a string representation of the connection key.
    /// </summary>
    /// <returns>A string in the format "Server:Port:Manager:Channel:SslPeer:CertLabel[:Scope]".</returns>
    public override string ToString()
    {
        // Null SslPeer and CertLabel print as empty, e.g. "mq1:1414:QM1:SYSTEM.DEF.SVRCONN::".
        // Null and "" give the same text, but record equality still tells them apart.
        var baseKey = $"{Server}:{Port}:{Manager}:{Channel}:{SslPeer ?? string.Empty}:{CertLabel ?? string.Empty}";
        // Only a null scope omits the suffix; an empty scope still adds a trailing colon.
        return ConnectionScope == null ? baseKey : baseKey + ":" + ConnectionScope;
    }
}
