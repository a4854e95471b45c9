/*
 * Ties the RelayProxy listener to the host's lifetime. StartAsync opens the listener under a token
 * linked to the host's start token and rethrows any failure, so the host's start fails too.
 * StopAsync cancels that token, closes the listener and only logs errors, so a failed close never
 * stops shutdown. DisposeAsync disposes the proxy and then the token source.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.Agent.Relay;

/// <summary>
/// Hosted service that manages the lifecycle of the Azure Relay proxy.
/// Starts the relay listener when the host starts and stops it when the host stops.
/// </summary>
public sealed class RelayProxyHostedService : IHostedService, IAsyncDisposable
{
    private readonly ILogger<RelayProxyHostedService> _logger;
    private readonly IOptionsMonitor<RelaySettings> _settingsMonitor;
    private readonly RelayProxy _relayProxy;
    private CancellationTokenSource? _cts;

    public RelayProxyHostedService(
        ILogger<RelayProxyHostedService> logger,
        IOptionsMonitor<RelaySettings> settingsMonitor,
        RelayProxy relayProxy)
    {
        _logger = logger;
        _settingsMonitor = settingsMonitor;
        _relayProxy = relayProxy;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting Azure Relay proxy...");

        try
        {
            // Linking to the host's token lets the host cancel a slow OpenAsync, and StopAsync can
            // also cancel it through this source.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            await _relayProxy.OpenAsync(_cts.Token).ConfigureAwait(false);
            _logger.LogInformation(
                "Azure Relay proxy started successfully. Listening on Hybrid Connection: {HybridConnection}",
                 _settingsMonitor.CurrentValue.HybridConnectionName ?? "(from connection string)");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start Azure Relay proxy");
            throw;
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Stopping Azure Relay proxy...");

        try
        {
            _cts?.Cancel();
            // RelayProxy.CloseAsync closes the listener only once; a second call returns at once.
            // Because of that guard, RelayProxy.DisposeAsync skips its own close once this call
            // has run.
            await _relayProxy.CloseAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Azure Relay proxy stopped");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error while stopping Azure Relay proxy");
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _relayProxy.DisposeAsync().ConfigureAwait(false);
        _cts?.Dispose();
    }
}
