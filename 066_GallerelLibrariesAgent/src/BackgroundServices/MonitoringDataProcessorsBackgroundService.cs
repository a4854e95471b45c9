/*
 * Reads union-typed monitoring items from a channel and hands each one to a processor chosen by
 * its Type from the factory. A single sequential loop does this, without batching or concurrent
 * workers.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Factories;

using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Agent.BackgroundServices;

public class MonitoringDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>(
        ILogger<MonitoringDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>> logger,
        ChannelReader<UNIONTYPE> channel,
        DataProcessorFactory<UNIONTYPE, SOURCETYPE> monitorProcessorFactory)
        : BackgroundService
        where UNIONTYPE : UnionTypeBase<SOURCETYPE>
        where SOURCETYPE : Enum
{
    private readonly ILogger<MonitoringDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>> _logger = logger;
    private readonly ChannelReader<UNIONTYPE> _channel = channel;
    private readonly DataProcessorFactory<UNIONTYPE, SOURCETYPE> _monitorProcessorFactory = monitorProcessorFactory;

    /// <summary>
    /// The outer wait throws OperationCanceledException on stop. That exception is not caught here
    /// and ends ExecuteAsync, leaving any buffered items unprocessed. An error while processing one
    /// item is logged and the loop goes back to waiting, so later items are still handled.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (await _channel.WaitToReadAsync(stoppingToken).ConfigureAwait(false) && !stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Drains every item currently buffered before waiting again, and checks the token
                // between items.
                while (_channel.TryRead(out var data) && !stoppingToken.IsCancellationRequested)
                {
                    var processor = _monitorProcessorFactory.GetProcessor(data.Type);
                    await processor.ProcessAsync(data, stoppingToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Handle or log cancellation if necessary
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while processing data in MonitoringDataProcessorsBackgroundService.");
            }
        }
    }
}
