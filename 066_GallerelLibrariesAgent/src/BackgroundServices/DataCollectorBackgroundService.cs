/*
 * Runs one injected collector as a hosted worker and gives it the channel writer, so the items it
 * collects go into a channel that processor services read. DoWorkAsync and OnSettingsChange
 * override hooks of DataCollectorBackgroundServiceBase, which receives the logger and options
 * monitor. Both hooks forward to the same collector instance: one starts collection with the
 * current settings, the other passes new settings to it.
 */
using System.Threading;
using System.Threading.Channels;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.Agent.BackgroundServices;

public abstract class DataCollectorBackgroundService<T, UNIONTYPE, SETTINGS>(
    ILogger<DataCollectorBackgroundService<T, UNIONTYPE, SETTINGS>> logger,
    IOptionsMonitor<SETTINGS> optionsMonitor,
    T sourceServie,
    ChannelWriter<UNIONTYPE> channelWriter) :
    DataCollectorBackgroundServiceBase<SETTINGS>(logger, optionsMonitor)
    where T : IDataCollector<UNIONTYPE, SETTINGS>
{
    private readonly ILogger<DataCollectorBackgroundService<T, UNIONTYPE, SETTINGS>> _logger = logger;
    private readonly T _sourceServie = sourceServie;
    private readonly ChannelWriter<UNIONTYPE> _channelWriter = channelWriter;

    /// <summary>
    /// Awaits the collector's GetDataAsync with the writer and token. Cancellation is logged as a
    /// warning and any other exception as an error, so no exception leaves this method.
    /// </summary>
    protected override async Task DoWorkAsync(SETTINGS agentSettingsModel, CancellationToken stoppingToken)
    {
        try
        {
            _logger.LogDebug("DataCollectorBackgroundService: DoWorkAsync");

            var iDataCollector = _sourceServie;
            await iDataCollector.GetDataAsync(_channelWriter, stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Operation was canceled.");
            // Task was canceled, handle graceful shutdown if necessary
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing data in DataCollectorBackgroundService.");
        }
    }

    /// <summary>
    /// Passes the changed settings to the collector's Reload. Unlike DoWorkAsync, this method
    /// catches nothing, so an exception from Reload reaches the caller.
    /// </summary>
    protected override void OnSettingsChange(SETTINGS settings, CancellationToken stoppingToken)
    {
        var iDataCollector = _sourceServie;
        iDataCollector.Reload(settings, stoppingToken);
    }
}
