/*
 * Removes processed rows from PostgreSQL. Items from the delete channel are drained into batches
 * of up to 5000 and grouped by connection string, and each group's ids are deleted with one
 * array-parameter command under a retry pipeline. ExecuteAsync owns the read loop and
 * ProcessBatchAsync does the per-database work. Failures are logged per batch or per group, so the
 * loop keeps running.
 */
using Microsoft.Extensions.Hosting;

using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Extensions;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Metrics;

using Npgsql;

using NpgsqlTypes;

using Polly;
using Polly.Retry;

using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Services;

/// <summary>
/// A background service that deletes rows from PostgreSQL databases 
/// after they have been successfully processed by the PostgreSql source service.
/// </summary>
public class PostgreSqlDeleteBackgroundService : BackgroundService
{
    /// <summary>
    /// Shared by every group: a failing delete is tried up to three times in all (one call plus two
    /// retries), 250 ms apart, whatever the exception type.
    /// </summary>
    private static readonly ResiliencePipeline Pipeline = new ResiliencePipelineBuilder()
        .AddRetry(new RetryStrategyOptions
        {
            MaxRetryAttempts = 2,
            Delay = TimeSpan.FromMilliseconds(250),
            BackoffType = DelayBackoffType.Constant,
            ShouldHandle = new PredicateBuilder().Handle<Exception>()
        })
        .Build();

    private readonly ChannelReader<DeletePostgreSqlRow> _reader;
    private readonly ILogger<PostgreSqlDeleteBackgroundService> _logger;
    /// <summary>
    /// Upper bound per drain: with 12000 items queued the loop handles 5000, then 5000, then 2000,
    /// because WaitToReadAsync returns at once while items remain.
    /// </summary>
    private readonly int _batchSize = 5000;

    public PostgreSqlDeleteBackgroundService(Channel<DeletePostgreSqlRow> deleteChannel, ILogger<PostgreSqlDeleteBackgroundService> logger)
    {
        _reader = deleteChannel.Reader;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Ends when the channel is completed and empty; a cancelled token throws here, outside
        // both try blocks, which ends ExecuteAsync.
        while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
        {
            try
            {
                var buffer = new List<DeletePostgreSqlRow>(_batchSize);

                // Drain channel into buffer
                while (buffer.Count < _batchSize && _reader.TryRead(out var item))
                {
                    buffer.Add(item);
                }

                if (buffer.Count > 0)
                {
                    try
                    {
                        await ProcessBatchAsync(buffer, stoppingToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error during batch delete");
                    }
                }
            }
            catch (Exception ex)
            {
                // Log any errors that occur during batch processing, but don't stop the service.
                _logger.LogError(ex, "Error in delete background service. Continue on the next WaitToReadAsync");
            }
        }
    }

    private async Task ProcessBatchAsync(IEnumerable<DeletePostgreSqlRow> batch, CancellationToken token)
    {
        // Group by ConnectionString
        var groups = batch.GroupBy(m => m.SqlServerType.ConnectionString);

        foreach (var group in groups)
        {
            var connectionString = group.Key;
            // Used only for logging, and taken from the first item, so items sharing a connection
            // string count as one database.
            var sourceConfigId = group.First().SourceConfigId;

            var ids = group
                .Select(m => m.SqlServerType.Id)
                .ToList();

            try
            {
                // Retry transient DB errors automatically
                await Pipeline.ExecuteAsync(async ct =>
                {
                    await using var conn = new NpgsqlConnection(connectionString);
                    await conn.OpenAsync(ct);

                    await using var cmd = new NpgsqlCommand(Constants.PostgreSQL.DeleteLogEventsBatch, conn);
                    // All of the group's ids go in one bigint array parameter, so each database
                    // gets one delete per batch rather than one per row.
                    cmd.Parameters.AddWithValue("ids", NpgsqlDbType.Array | NpgsqlDbType.Bigint, ids);

                    cmd.CommandTimeout = 60; // fixed hard timeout

                    var rowsCommittedDeleted = await cmd.ExecuteNonQueryAsync(ct);
                    _logger.LogDebug("Deleted {RowsDeleted} rows for config {ConfigId}", rowsCommittedDeleted, sourceConfigId);
                    // Counts the ids sent rather than rowsCommittedDeleted, and runs only after
                    // the command succeeds inside the retried call.
                    PostgreSQLProcessingMetrics.MessagesAcknowledged.Add(ids.Count);
                }, token).AsTask().ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                // Once retries are exhausted these ids are logged and dropped, while the remaining
                // groups still run.
                _logger.LogError(ex, "Batch ACK failed for config {ConfigId} IDs {Ids}.", sourceConfigId, string.Join(',', ids));
            }
        }
    }
}
