/*
 * Drains DeleteSqlServerRow items from the shared channel in batches and deletes the matching rows
 * in each source database. It runs one table-valued-parameter DELETE per distinct connection
 * string. ExecuteAsync waits for data, takes whatever is queued up to 5000 items, and hands them
 * to ProcessBatchAsync. Each group's delete runs inside a static retry pipeline, and failures are
 * logged and counted but not rethrown, so the loop keeps serving later items.
 */
using System.Data;
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Data.SqlClient;
using Polly;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.Base;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.Metrics;
using static Gallerel.Agent.PickupService.Sources.SqlServerSource.Extensions.SqlServerExtensions;

namespace Gallerel.Agent.PickupService.Sources.SqlServerSource.Services
{
    public class SqlServerDeleteBackgroundService : BackgroundService
    {
        /// <summary>
        /// Static, so it is shared across instances. MaxRetryAttempts 2 on any exception means a
        /// failing group runs at most three times, with a constant 250 ms pause between tries.
        /// </summary>
        private static readonly ResiliencePipeline Pipeline =
            new ResiliencePipelineBuilder()
                .AddRetry(new()
                {
                    MaxRetryAttempts = 2,
                    Delay = TimeSpan.FromMilliseconds(250),
                    BackoffType = DelayBackoffType.Constant,
                    ShouldHandle = new PredicateBuilder().Handle<Exception>()
                })
                .Build();

        private readonly ChannelReader<DeleteSqlServerRow> _reader;
        private readonly ILogger<SqlServerDeleteBackgroundService> _logger;
        /// <summary>
        /// Matches the 5000 capacity set at registration, so one drain can empty a full channel.
        /// </summary>
        private readonly int _batchSize = 5000;

        public SqlServerDeleteBackgroundService(
            Channel<DeleteSqlServerRow> deleteChannel,
            ILogger<SqlServerDeleteBackgroundService> logger)
        {
            _reader = deleteChannel.Reader;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // WaitToReadAsync returns false only once the channel is completed and empty, which
            // ends the loop. A cancelled stoppingToken throws here, outside the try, and so stops
            // the service.
            while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
            {
                try
                {

                    // 1) Drain up to _batchSize messages (or fewer if channel empties).
                    var batch = new List<DeleteSqlServerRow>(_batchSize);
                    // TryRead never waits, so the batch holds only what is queued right now. For
                    // example, 120 waiting items give a batch of 120, while 7000 give 5000 and
                    // leave 2000 for the next pass.
                    while (batch.Count < _batchSize &&
                           _reader.TryRead(out var msg))
                        batch.Add(msg);

                    if (batch.Count > 0)
                    {
                        // 2) Process that batch (group by connection string, run a SET-based DELETE)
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

        private async Task ProcessBatchAsync(
            IEnumerable<DeleteSqlServerRow> batch,
            CancellationToken token)
        {
            // Group rows by ConnectionString so each distinct database gets exactly one DELETE
            var grouped = batch.GroupBy(m => m.SqlServerType.ConnectionString);

            // Each group gets its own connection, retry run and catch, so one unreachable database
            // does not block deletes on the others.
            foreach (var grp in grouped)
            {
                var connectionString = grp.Key;
                // Only the first item's SourceConfigId is kept, and it is used only in the failure
                // log. Items from different configs that share a connection string fall into the
                // same group.
                var sourceConfigId = grp.First().SourceConfigId;
                // Build a List<long> of all Ids in this group
                var ids = grp.Select(m => m.SqlServerType.Id).ToList();

                try
                {
                    // The timer is disposed after the pipeline finishes, so the recorded ack time
                    // includes retry pauses and failed attempts.
                    using (SqlProcessingMetrics.StartAckTimer())
                    {
                        await Pipeline.ExecuteAsync(async ct =>
                        {
                            // 1) Open a fresh connection for this batch
                            await using var conn = new SqlConnection(connectionString);
                            // Everything inside this lambda repeats on each retry: a new
                            // connection is opened and the table is rebuilt.
                            await conn.OpenAsync(ct);

                            // 2) Build a DataTable for the TVP with column "Id BIGINT"
                            var table = new DataTable();
                            // The single long column must line up with the dbo.IdList table type
                            // named on the @Ids parameter.
                            table.Columns.Add("Id", typeof(long));
                            foreach (var key in ids)
                            {
                                table.Rows.Add(key);
                            }

                            // 3) Execute the SET-based DELETE, passing the table as a TVP
                            await using var cmd = new SqlCommand(Core.Models.Constants.Sql.DeleteLogEventsBatch, conn);
                            // This timeout is per attempt, so a group that keeps timing out can
                            // take about three minutes plus pauses before it fails.
                            cmd.CommandTimeout = 60; // seconds; adjust if batch is very large
                                                     // The TVP parameter name must be "@Ids"
                            var parameter = cmd.Parameters.AddWithValue("@Ids", table);
                            // Structured marks @Ids as a table-valued parameter, and TypeName must
                            // name the server-side table type.
                            parameter.SqlDbType = SqlDbType.Structured;
                            parameter.TypeName = "dbo.IdList"; // matches the TVP definition

                            // ExecuteNonQueryAsync returns the total affected row count
                            var affected = await cmd.ExecuteNonQueryAsync(ct);

                            // Counted only once the DELETE has completed.
                            foreach (var _ in ids)
                                SqlProcessingMetrics.IncrementRowsAcknowledged();

                        }, token).AsTask().ConfigureAwait(false);
                    }
                }
                catch (Exception exBatch)
                {
                    // Logged once retries are exhausted. The rows stay in the source table, their
                    // Ids are not requeued, and the error counter rises once per group, not once
                    // per row.
                    _logger.LogError(
                        exBatch,
                        "Batch ACK failed for config {ConfigId} IDs {Ids}.",
                        sourceConfigId,
                        string.Join(',', ids));
                    SqlProcessingMetrics.IncrementErrors();
                }
            }
        }
    }
}
