/*
 * Drains the delete channel that PostgreSqlServerQueueHandler fills with acknowledged rows, and
 * removes those rows from their source tables in bulk. ExecuteAsync waits for items, takes up to
 * 5000 without waiting again, and passes the batch to ProcessBatchAsync, which issues one DELETE
 * per connection string under a static retry pipeline. Failures are logged per batch or per group
 * and the loop carries on; failed ids are not re-queued. The loop ends when the channel is
 * completed and empty, or when the stopping token cancels the wait.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Npgsql;
using NpgsqlTypes;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Services;

public class PostgreSqlDeleteBackgroundService : BackgroundService
{
    private readonly ChannelReader<DeletePostgreSqlRow> _reader;
    private readonly ILogger<PostgreSqlDeleteBackgroundService> _logger;
    /// <summary>
    /// Upper bound on rows taken per pass; a backlog of 12000 ids is handled as passes of 5000,
    /// 5000 and 2000.
    /// </summary>
    private readonly int _batchSize = 5000;
    private static readonly ResiliencePipeline Pipeline;

    public PostgreSqlDeleteBackgroundService(ChannelReader<DeletePostgreSqlRow> deleteChannelReader, ILogger<PostgreSqlDeleteBackgroundService> logger)
    {
        _reader = deleteChannelReader;
        _logger = logger;
        _logger.LogDebug("PostgreSqlDeleteBackgroundService initialized with batch size {BatchSize}", _batchSize);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogDebug("PostgreSqlDeleteBackgroundService started");
        
        // The wait is outside both try blocks, so cancellation ends ExecuteAsync instead of being
        // logged as an error.
        while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
        {
            try
            {
                var batch = new List<DeletePostgreSqlRow>(_batchSize);
                // TryRead never blocks, so a batch holds only what is already queued, up to
                // _batchSize items.
                while (batch.Count < _batchSize && _reader.TryRead(out var item))
                    batch.Add(item);
                
                _logger.LogDebug("Collected batch of {BatchCount} rows for deletion", batch.Count);

                if (batch.Count > 0)
                {
                    try
                    {
                        await ProcessBatchAsync(batch, stoppingToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error during batch delete");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in delete background service. Continue on the next WaitToReadAsync");
            }
        }
    }

    private async Task ProcessBatchAsync(IEnumerable<DeletePostgreSqlRow> batch, CancellationToken token)
    {
        // Grouping lets rows of the same database share one connection and one statement; when two
        // configs share a connection string, their rows fall into one group.
        var groups = batch.GroupBy(m => m.PostgreSqlServerType.ConnectionString);
        _logger.LogDebug("Processing batch with {GroupCount} connection groups", groups.Count());

        foreach (var group in groups)
        {
            var connectionString = group.Key;
            // The config id only labels the log entries; for a mixed group it is the first item's.
            var sourceConfigId = group.First().SourceConfigId;
            var ids = group.Select(m => m.PostgreSqlServerType.Id).ToList();
            
            _logger.LogDebug("Deleting {IdCount} rows for config {ConfigId}", ids.Count, sourceConfigId);

            async ValueTask ExecuteDeleteForGroup(CancellationToken ct)
            {
                _logger.LogDebug("Opening PostgreSQL connection for config {ConfigId}", sourceConfigId);
                
                await using var conn = new NpgsqlConnection(connectionString);
                await conn.OpenAsync(ct);

                await using var cmd = new NpgsqlCommand(PostgreSqlQueries.DeleteLogEventsBatch, conn);
                // All ids go as one bigint array bound to @ids, so the statement text does not
                // grow with the batch, and duplicate ids are harmless under ANY.
                cmd.Parameters.AddWithValue("ids", NpgsqlDbType.Array | NpgsqlDbType.Bigint, ids);
                // Sixty seconds, above Npgsql's 30-second default, to give large id lists more
                // time.
                cmd.CommandTimeout = 60;

                var rowsDeleted = await cmd.ExecuteNonQueryAsync(ct);
                _logger.LogDebug("Deleted {RowsDeleted} rows for config {ConfigId}", rowsDeleted, sourceConfigId);
            }

            try
            {
                // Each retry runs ExecuteDeleteForGroup again from the start, with a fresh
                // connection and command.
                await Pipeline.ExecuteAsync(
                            ct => ExecuteDeleteForGroup(ct),
                            token)
                            .AsTask()
                            .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // After the last attempt fails the ids are only logged, and the remaining groups
                // are still processed.
                _logger.LogError(ex, "Batch ACK failed for config {ConfigId} IDs {Ids}.",
                    sourceConfigId, string.Join(',', ids));
            }
        }
    }

    /// <summary>
    /// Built once and shared by every instance: any exception is retried twice after a constant 250
    /// ms, so a failing group costs three attempts and about 500 ms of waiting.
    /// </summary>
    static PostgreSqlDeleteBackgroundService()
    {
        Pipeline = new ResiliencePipelineBuilder()
            .AddRetry(new Polly.Retry.RetryStrategyOptions
            {
                // Initial attempt + 2 retries (total 3)
                MaxRetryAttempts = 2,
                Delay = TimeSpan.FromMilliseconds(250),
                BackoffType = DelayBackoffType.Constant,
                ShouldHandle = new Polly.PredicateBuilder().Handle<Exception>()
            })
            .Build();
    }
}
