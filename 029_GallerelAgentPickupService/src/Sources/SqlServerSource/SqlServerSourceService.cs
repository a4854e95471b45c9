using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Data;
using System.Threading.Channels;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Sources.Base;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.SqlServerSource
{
    /// <summary>
    /// Reads each enabled SQL source in batches, keyed by a (Created, Id) watermark held in memory,
    /// so a restart or reload starts again from the beginning of every table.
    /// </summary>
    public class SqlServerSourceService : ISourceService, IAsyncDisposable
    {
        // Mutable so it can be swapped on settings reload
        private ImmutableList<SqlServerSourceConfiguration> _enabledSqlServerConfigs;
        private readonly ILogger<SqlServerSourceService> _logger;
        private readonly ISequenceNumberGenerator _seq;
        private string _prevHash;
        private ILogApiService _logApiService;
        /// <summary>
        /// Per SourceConfigId read position; the Id breaks ties between rows sharing the same
        /// Created value so none is skipped or reread.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, (DateTimeOffset LastCreated, long LastId)> _watermarks = new();

        // Accept initial settings so we populate the atomic list once
        public SqlServerSourceService(
            IOptionsMonitor<SettingsModel> settings,
            ILogger<SqlServerSourceService> logger,
            ISequenceNumberGenerator seq,
            ILogApiService logApiService)
        {
            _logger = logger;
            _seq = seq;
            _logApiService = logApiService;

            // 1) Build the first snapshot immediately:
            _enabledSqlServerConfigs = settings.CurrentValue
                                               .SqlServers
                                               .Where(c => c.Enabled)
                                               .OrderBy(c => c.SourceConfigId)
                                               .ToImmutableList();
            // Hash of the sorted enabled list; Reload compares against it to ignore settings
            // changes that leave the SQL sources unchanged.
            _prevHash = SettingsHasher.ComputeHash(_enabledSqlServerConfigs);
        }

        public string SourceName => "SqlServer";

        /// <summary>
        /// Called once when SourceOrchestratorService detects any new SettingsModel.
        /// We only swap out the list of SQL configs here.
        /// </summary>
        public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken)
        {
            // Build the new immutable list (filtering out disabled ones)
            var newList = newSettings.SqlServers
                                      .Where(c => c.Enabled)
                                      .OrderBy(c => c.SourceConfigId)
                                      .ToImmutableList();

            // Ordering by SourceConfigId before hashing keeps the hash independent of the order
            // sources appear in settings.
            var newHash = SettingsHasher.ComputeHash(newList);
            if (newHash == _prevHash)
            {
                return;
            } // no real change – skip

            _prevHash = newHash;

            _logger.LogInformation("SqlServer settings changed, resetting watermarks and configs");
            // Clearing means every source rereads from MinValue/-1, so rows not yet deleted are
            // enqueued again.
            _watermarks.Clear();
            // Swapped as a whole reference; a GetDataAsync already running keeps using the list it
            // captured.
            _enabledSqlServerConfigs = newList;
        }

        public async Task<bool> GetDataAsync(
            ChannelWriter<UnionType> writer,
            CancellationToken stoppingToken)
        {
            // Only sources that pass the health check are read this round; none healthy returns
            // false.
            var toProcess = await _enabledSqlServerConfigs
                .GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

            if (toProcess.Count == 0)
            {
                return false;
            }

            // One connection and query per source, run concurrently into the same channel writer.
            var tasks = toProcess // is immutable.
            .Select(cfg => ProcessOneConfigAsync(cfg, writer, stoppingToken))
            .ToArray();

            var results = await Task.WhenAll(tasks)
                                    .ConfigureAwait(false);
            // True if any source produced at least one row, so the caller can tell whether this
            // pass found work.
            return results.Any(r => r);
        }

        private async Task<bool> ProcessOneConfigAsync(
            SqlServerSourceConfiguration cfg,
            ChannelWriter<UnionType> writer,
            CancellationToken stoppingToken)
        {

            bool wroteAny = false;
            // Times the whole batch for this source, including opening the connection, not a
            // single row.
            using var process = SqlProcessingMetrics.StartReadTimer();

            try
            {
                // 1) Retrieve last watermark for this SourceConfigId
                var (lastCreated, lastId) = _watermarks.GetOrAdd(
                    cfg.SourceConfigId,
                    _ => (DateTimeOffset.MinValue, -1L)
                );

                // 2) Open a dedicated connection for this one SQL source
                await using var conn = new SqlConnection(cfg.ConnectionString);
                await conn.OpenAsync(stoppingToken);

                // 3) Set up command to read the next batch
                await using var cmd = new SqlCommand(Core.Models.Constants.Sql.GetLogEvents, conn);
                cmd.Parameters.AddWithValue("@limit", cfg.MaxRowsLimit);
                cmd.Parameters.AddWithValue("@lastCreated", lastCreated);
                cmd.Parameters.AddWithValue("@lastId", lastId);
                // Timeout grows with the batch size requested by MaxRowsLimit.
                cmd.CommandTimeout = SourceHelper.CalculateTimeoutBasedOnRowNumbersToFetch(cfg.MaxRowsLimit);

                // 4) Track max (Created, Id) in this batch so we can update watermark
                var maxCreated = lastCreated;
                var maxId = lastId;

                // 5) Execute and stream rows one at a time
                await using var rdr = await cmd.ExecuteReaderAsync(stoppingToken);
                while (await rdr.ReadAsync(stoppingToken))
                {
                    var id = rdr.GetInt64(0);
                    var created = rdr.GetDateTimeOffset(1);
                    var raw = rdr.GetString(2);

                    // skip empty payloads
                    if (string.IsNullOrWhiteSpace(raw))
                    {
                        _logger.LogWarning("Empty JSON for row {Id}, skipping", id);
                        // Blank rows are skipped without enqueueing, but the watermark still
                        // moves past them, so they are not read again next pass.
                        if (created > maxCreated || (created == maxCreated && id > maxId))
                        {
                            maxCreated = created;
                            maxId = id;
                        }
                        continue;
                    }

                    // 6) Build a UnionType for downstream
                    var item = new UnionType
                    {
                        Type = SourceType.Sql,
                        SourceConfigId = cfg.SourceConfigId,
                        EventNumber = _seq.GetNext(),
                        SqlServerType = new SqlServerType
                        {
                            Id = id,
                            Created = created,
                            LogEventJson = raw,
                            ConnectionString = cfg.ConnectionString
                        }
                    };

                    // 7) Enqueue it for SqlProcessorBackgroundService
                    await writer.WriteAsync(item, stoppingToken);
                    wroteAny = true;
                    SqlProcessingMetrics.IncrementRowsRead();

                    // 8) Track forward‐most watermark in this batch
                    if (created > maxCreated || (created == maxCreated && id > maxId))
                    {
                        maxCreated = created;
                        maxId = id;
                    }
                }

                // 9) If we advanced, update the in‐memory watermark
                if (maxCreated != lastCreated || maxId != lastId)
                {
                    // Reached only after the reader is fully drained; an exception midway leaves
                    // the old watermark, so already enqueued rows are read again.
                    _watermarks[cfg.SourceConfigId] = (maxCreated, maxId);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and counted per source so one failing database does not stop
                // the others.
                _logger.LogError(ex, "Error reading SQL source {ConfigId}", cfg.SourceConfigId);
                SqlProcessingMetrics.IncrementErrors();
            }

            return wroteAny;
        }

        public ValueTask DisposeAsync()
        {
            // 1) Clear out our “empty” immutable list (optional, because once we drop this
            //    reference, the old list would become eligible for GC anyway).
            _enabledSqlServerConfigs = ImmutableList<SqlServerSourceConfiguration>.Empty;

            // 2) Clear per‐source watermarks.
            _watermarks.Clear();

            // Return a completed ValueTask (no additional I/O cleanup needed).
            return ValueTask.CompletedTask;
        }
    }
}
