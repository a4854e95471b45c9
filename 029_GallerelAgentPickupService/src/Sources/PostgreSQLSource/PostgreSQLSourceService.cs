using Microsoft.Extensions.Options;

using Npgsql;

using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Sources.Base;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource;

/// <summary>
/// Reads log events from configured PostgreSQL database.
/// </summary>
public class PostgreSQLSourceService : ISourceService, IAsyncDisposable
{
    private readonly ILogger<PostgreSQLSourceService> _logger;

    private readonly ISequenceNumberGenerator _seq;

    /// <summary>
    /// Enabled configs ordered by SourceConfigId. Reload replaces the whole list instead of
    /// changing it, so a poll already running keeps the list it started with.
    /// </summary>
    private ImmutableList<PostgreSQLSourceConfiguration> _enabledPostgreSqlConfiguration;

    // key by SourceConfiguration.id
    private readonly ConcurrentDictionary<Guid, (DateTime LastCreated, long LastId)> _watermarks = new();
    /// <summary>
    /// One NpgsqlDataSource (connection pool) per SourceConfigId. Reload disposes the entry when
    /// its config goes away, and DisposeAsync disposes them all.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, NpgsqlDataSource> _dataSources;
    /// <summary>
    /// Hash of the last enabled-config list that was applied. Reload does nothing while the hash
    /// still matches.
    /// </summary>
    private string _prevHash;
    private ILogApiService _logApiService;

    public PostgreSQLSourceService(
        ILogger<PostgreSQLSourceService> logger,
        IOptionsMonitor<SettingsModel> settings,
        ISequenceNumberGenerator seq,
        ILogApiService logApiService)
    {
        _logger = logger;
        _seq = seq;
        _logApiService = logApiService;

        // Reload orders the list by SourceConfigId in the same way, so the two hashes compare the
        // same set in the same order. ToDictionary below throws on a duplicate SourceConfigId, so
        // two enabled configs with one id make construction fail.
        _enabledPostgreSqlConfiguration = settings
            .CurrentValue
            .PostgreSQLs
            .Where(c => c.Enabled)
            .OrderBy(c => c.SourceConfigId)
            .ToImmutableList();

        // Pre‑build one pool per conn‑string
        _dataSources = new ConcurrentDictionary<Guid, NpgsqlDataSource>(
            _enabledPostgreSqlConfiguration.ToDictionary(
                cfg => cfg.SourceConfigId,
                cfg =>
                {
                    var builder = new NpgsqlDataSourceBuilder(cfg.ConnectionString);
                    return builder.Build();               // AsyncDisposable
                }));
        _prevHash = _enabledPostgreSqlConfiguration.ComputeHash();
    }

    /// <summary>
    /// Gets the name of the source service.
    /// </summary>
    public string SourceName => "PostgreSQL";

    /// <remarks>
    /// Listens for changes in the settings and updates the PostgreSQL configurations accordingly.
    /// This allows for dynamic reloading of configurations without restarting the service.
    /// </remarks>
    public async Task Reload(SettingsModel settings, CancellationToken stoppingToken)
    {
        var enabled = settings.PostgreSQLs
                                      .Where(c => c.Enabled)
                                      .OrderBy(c => c.SourceConfigId);
        var hash = enabled.ComputeHash();
        if (hash == _prevHash)
        {
            return; // No change in configuration
        }
        _prevHash = hash;
        // Dispose and remove data sources for removed configs
        var removedIds = _dataSources.Keys
            .Except(enabled.Select(c => c.SourceConfigId))
            .ToList();

        foreach (var id in removedIds)
        {
            // The pool is disposed before it is removed. Its watermark is dropped too, so a config
            // that comes back later starts again from the initial watermark.
            await _dataSources[id].DisposeAsync();
            _dataSources.TryRemove(id, out _);
            _watermarks.TryRemove(id, out _);
        }

        // Add new data sources
        foreach (var cfg in enabled)
        {
            // Ids without a pool get a new one. An id that already has a pool keeps its current
            // data source unless its connection string changed, in which case the pool is rebuilt.
            if (!_dataSources.ContainsKey(cfg.SourceConfigId))
            {
                _dataSources[cfg.SourceConfigId] = new NpgsqlDataSourceBuilder(cfg.ConnectionString).Build();
            }
            else if (_enabledPostgreSqlConfiguration.Any(c => c.SourceConfigId == cfg.SourceConfigId && c.ConnectionString != cfg.ConnectionString))
            {
                var previous = _dataSources[cfg.SourceConfigId];
                _dataSources[cfg.SourceConfigId] = new NpgsqlDataSourceBuilder(cfg.ConnectionString).Build();
                await previous.DisposeAsync();
            }
        }

        // The list is swapped last, after every enabled id has a pool, so the lookup in
        // ProcessOneConfigAsync finds a pool for each id in the new list.
        _enabledPostgreSqlConfiguration = [.. enabled];
    }

    /// <summary>
    /// Orchestrates parallel polling of all PostgreSQL sources.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken stoppingToken)
    {
        // Make sure we use only configs that are enabled and healthy in this context
        var healthUnits = await _enabledPostgreSqlConfiguration.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

        var configs = healthUnits;

        // No healthy config: report no data without touching any database.
        if (configs.Count == 0)
        {
            return false;
        }

        // All configs are polled at the same time. Each one uses its own pool and its own
        // watermark entry, keyed by SourceConfigId.
        var tasks = configs
            .Select(cfg => ProcessOneConfigAsync(cfg, writer, stoppingToken))
            .ToArray();

        // “You only need one config to have data to return true.”
        var results = await Task.WhenAll(tasks)
                                .ConfigureAwait(false);

        // True if at least one config wrote a row. A failed config returns false because its
        // exception is caught inside.
        return results.Any(r => r);
    }

    /// <summary>
    /// Processes a single PostgreSQL configuration: fetches new rows and writes them.
    /// </summary>
    private async Task<bool> ProcessOneConfigAsync(
        PostgreSQLSourceConfiguration cfg,
        ChannelWriter<UnionType> writer,
        CancellationToken stoppingToken)
    {
        // True once any row reaches the channel, even if a later row fails. Exceptions are logged
        // and counted here, never rethrown.
        var wroteAny = false;

        try
        {
            // current watermark
            var (lastCreated, lastId) = _watermarks.GetOrAdd(
                cfg.SourceConfigId,
                _ => (DateTime.MinValue, -1L));

            // Get data source from pool
            var dataSource = _dataSources[cfg.SourceConfigId];
            await using var conn = await dataSource.OpenConnectionAsync(stoppingToken);  // Pooled Connection

            await using var cmd = new NpgsqlCommand(Constants.PostgreSQL.GetLogEvents, conn);
            cmd.Parameters.AddWithValue("@limit", cfg.MaxRowsLimit);
            // On the first poll these are DateTime.MinValue and -1, which order before any real
            // (Created, Id) pair.
            cmd.Parameters.AddWithValue("@lastCreated", lastCreated);
            cmd.Parameters.AddWithValue("@lastId", lastId);
            cmd.CommandTimeout = Base.SourceHelper.CalculateTimeoutBasedOnRowNumbersToFetch(cfg.MaxRowsLimit);

            // Track the highest watermark seen in this batch
            var maxCreated = lastCreated;
            // Starting from the current watermark means an empty batch leaves it unchanged.
            var maxId = lastId;

            await using var rdr = await cmd.ExecuteReaderAsync(stoppingToken);
            while (await rdr.ReadAsync(stoppingToken))
            {
                // Columns are read by position: 0 is a bigint id, 1 a timestamp, 2 the JSON text.
                var id = rdr.GetInt64(0);
                var created = rdr.GetDateTime(1);
                var json = rdr.GetString(2);

                // Skipped rows still move the watermark, so they are not read again next pass.
                if (string.IsNullOrWhiteSpace(json))
                {
                    _logger.LogWarning("Empty JSON for row {Id}, skipping", id);
                    if (created > maxCreated || (created == maxCreated && id > maxId))
                    {
                        maxCreated = created;
                        maxId = id;
                    }
                    continue;
                }

                // Wrap into UnionType
                var unionItem = new UnionType
                {
                    Type = SourceType.PostgreSql,
                    SourceConfigId = cfg.SourceConfigId,
                    EventNumber = _seq.GetNext(),
                    PostgreSQLMessageType = new PostgreSQLMessageType
                    {
                        Id = id,
                        Created = created,
                        LogEventJson = json,
                        ConnectionString = cfg.ConnectionString
                    }
                };

                // The timer also covers any time WriteAsync waits for room in the channel.
                using (PostgreSQLProcessingMetrics.StartProcessingTimer())
                    await writer.WriteAsync(unionItem, stoppingToken);

                PostgreSQLProcessingMetrics.MessagesRead.Add(1);
                wroteAny = true;

                // advance the watermark if this row is "greater" than the max so far
                if (created > maxCreated || (created == maxCreated && id > maxId))
                {
                    // Keep the largest (Created, Id) pair, comparing Created first and using Id to
                    // break ties. Example: rows (10:00, 5), (10:00, 7), (09:59, 9) leave (10:00,
                    // 7).
                    maxCreated = created;
                    maxId = id;
                }
            }

            // After the batch, if we actually moved forward, update
            if (maxCreated != lastCreated || maxId != lastId)
            {
                // Stored only after the whole batch is read. If reading fails partway, the old
                // watermark stays, so the next poll reads again rows already written to the
                // channel.
                _watermarks[cfg.SourceConfigId] = (maxCreated, maxId);
            }
        }
        catch (Exception ex)
        {
            PostgreSQLProcessingMetrics.Errors.Add(1);
            _logger.LogError(ex, "Error reading PostgreSql source {ConfigId}", cfg.SourceConfigId);
        }

        return wroteAny;
    }

    /// <summary>
    /// Disposes the PostgreSQL log processor service and its resources.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Dispose connections pool
        if (_dataSources?.Values != null)
        {
            // Each pool is disposed in turn. The Clear below then drops the references, so no
            // disposed pool stays reachable.
            foreach (var src in _dataSources.Values)
            {
                await src.DisposeAsync().ConfigureAwait(false);
            }
        }
        _dataSources?.Clear();

        _watermarks.Clear();

        _enabledPostgreSqlConfiguration = [];
    }
}
