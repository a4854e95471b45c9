namespace Gallerel.Agent.PickupService.Infrastructure.BackgroundServices;

using System.Threading;
using System.Threading.Channels;

using global::Microsoft.Extensions.Logging;
using global::Microsoft.Extensions.Options;
using global::Gallerel.Agent.Core;
using global::Gallerel.Agent.PickupService.Core.Interfaces;
using global::Gallerel.Agent.PickupService.Core.Models;

/// <summary>
///     Background service that uses a source to get and send data to EventIngest endpoint.
/// </summary>
/// <typeparam name="T">The source/channel.</typeparam>
public class
    SourceBackgroundService<T>(
        ILogger<SourceBackgroundService<T>> logger,
        IOptionsMonitor<SettingsModel> settings,
        T sourceService,
        ChannelWriter<UnionType> writer) : AgentBackgroundService<SettingsModel>(logger, settings, true) where T : ISourceService {
    private readonly T _sourceService = sourceService;
    private readonly ChannelWriter<UnionType> _writer = writer;

    /// <summary>
    ///     Called repeatedly according to what is returned by GetIntervalFromSettings.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken ct) {
        // Keeps calling the source while it reports continuous reading and cancellation has not
        // been requested. A false result ends this run until the next interval.
        try {
            var isContinuous = false;

            do {
                var readContinuosly = _sourceService.GetDataAsync(_writer, ct);
                isContinuous = await readContinuosly;
            } while (isContinuous && !ct.IsCancellationRequested);
        } catch (OperationCanceledException) {
        } catch (Exception e) {
            // Errors are logged and not rethrown, so one failed run does not stop the service.
            _logger.LogError(e, "Error in continuous processing");
        }
    }

    /// <summary>
    ///     Called after the monitor detects a config change (debounced).
    ///     Use to (re)initialize resources (restart listeners, refresh filters, etc.).
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="stoppingToken"></param>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken stoppingToken) {
        try {
            _logger.LogInformation("Settings updated, reloading your source…");
            // Only exceptions thrown while Reload is running are caught here. The settings change
            // is never passed back to the caller as an error.
            _sourceService?.Reload(settings, stoppingToken);
            return Task.CompletedTask;
        } catch (Exception e) {
            _logger.LogError(e, "Error reloading source: {name}", _sourceService?.SourceName);
            return Task.CompletedTask; // Don't crash the host for a transient error
        }
    }

    /// <summary>
    ///     Gets the interval for the background service.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns>TimeSpan.</returns>
    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings) {
        // The interval is fixed at 30 seconds. The settings passed in are not used.
        return TimeSpan.FromSeconds(30);
    }
}
