/*
 * Drains a channel of union-typed log items with several concurrent consumers. Each consumer reads
 * items into batches and routes each batch by item Type to a processor from the factory.
 * LogPipelinesConfiguration, read through the options monitor, sets the consumer count once at
 * start. MaxBatchSize and MaxRequestSize are read again on every step, so changes apply to later
 * batches. Once the workers stop, a final loop drains whatever is left in the channel.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Factories;
using Gallerel.Libraries.Agent.Settings;

using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Agent.BackgroundServices;

public class LoggingDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>(
        ILogger<LoggingDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>> logger,
        ChannelReader<UNIONTYPE> channel,
        BatchProcessorFactory<UNIONTYPE, SOURCETYPE> batchProcessorFactory,
        IOptionsMonitor<LogPipelinesConfiguration> pipelinesConfigurationOptionsSnapshot) :
        BackgroundService
        where UNIONTYPE : UnionTypeBase<SOURCETYPE>
        where SOURCETYPE : Enum
{
    private readonly ILogger<LoggingDataProcessorsBackgroundService<UNIONTYPE, SOURCETYPE>> _logger = logger;
    private readonly ChannelReader<UNIONTYPE> _channel = channel;
    private readonly BatchProcessorFactory<UNIONTYPE, SOURCETYPE> _batchProcessorFactory = batchProcessorFactory;
    private readonly IOptionsMonitor<LogPipelinesConfiguration> _logPipelinesConfigurationOptionsMonitor = pipelinesConfigurationOptionsSnapshot;

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Starts LogDataProcessingConsumers workers that all read the same channel. Each worker
        // loops until the channel completes or cancellation throws, which ends it quietly. With a
        // count of 0, no worker starts and only the final drain reads items.
        Task[] workers = Enumerable.Range(0, _logPipelinesConfigurationOptionsMonitor.CurrentValue.LogDataProcessingConsumers)
            .Select(_ => Task.Run(async () =>
            {
                try
                {
                    while (await _channel.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
                    {
                        await ProcessBatch(cancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    // normal during shutdown
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unhandled exception in LoggingDataProcessorsBackgroundService worker");
                }
            }, cancellationToken)).ToArray();

        try
        {
            try
            {
                await Task.WhenAll(workers).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // expected on shutdown
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception waiting for workers");
            }
        }
        finally
        {
            // final flush: process any messages written after stop request but before workers drained
            while (_channel.TryPeek(out var item) && item != null)
            {
                // Uses CancellationToken.None so the drain still runs after the stopping token has
                // fired. The loop ends once TryPeek finds no item.
                await ProcessBatch(CancellationToken.None);
            }
        }
    }

    /// <summary>
    /// Reads items until one of three things happens: MaxBatchSize items are held, the channel is
    /// empty, or the running Size total exceeds MaxRequestSize. The item that crosses the size
    /// limit is flushed alone, ahead of the batch gathered so far, and is never added to it.
    /// Example: with MaxRequestSize 100 and sizes 40, 50, 30, the third item brings the total to
    /// 120. That item is sent as a one-item batch, and then the batch of 40 and 50 is flushed.
    /// </summary>
    private async Task ProcessBatch(CancellationToken cancellationToken)
    {
        UNIONTYPE item = default;
        List<UNIONTYPE> batch = new(_logPipelinesConfigurationOptionsMonitor.CurrentValue.MaxBatchSize);
        long currentSize = 0;

        while (batch.Count < _logPipelinesConfigurationOptionsMonitor.CurrentValue.MaxBatchSize && _channel.TryRead(out item) && item != null)
        {
            currentSize += item.Size;
            if (currentSize > _logPipelinesConfigurationOptionsMonitor.CurrentValue.MaxRequestSize)
            {
                await FlushBatch(new List<UNIONTYPE>() { item }, cancellationToken).ConfigureAwait(false);
                break;
            }
            batch.Add(item);
        }

        if (batch.Count > 0)
        {
            await FlushBatch(batch, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Groups the items by Type and awaits each group's processor in turn. Any exception, including
    /// cancellation, is logged and swallowed. The groups after a failing one in that batch are
    /// skipped, but the calling worker keeps reading.
    /// </summary>
    private async Task FlushBatch(List<UNIONTYPE> batch, CancellationToken cancellationToken)
    {
        try
        {
            var groupedBatch = batch.GroupBy(item => item.Type);
            foreach (var group in groupedBatch)
            {
                var processor = _batchProcessorFactory.GetProcessor(group.Key);
                await processor.ProcessBatchAsync(group.ToList(), cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing batch in LoggingDataProcessorsBackgroundService.");
        }
    }
}
