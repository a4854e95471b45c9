/*
 * Reads log event rows from each enabled PostgreSQL configuration and writes them as LogUnionType
 * messages to a channel. Each configuration has one NpgsqlDataSource, a settings hash and a
 * watermark, all stored in dictionaries keyed by ConfigurationId. GetDataAsync reads the
 * configurations that pass a health check, concurrently, each from its own watermark onward.
 * Reload compares the new settings under a lock, disposes data sources that were removed or
 * changed, and clears their watermarks so they are read from the start. Dispose releases every
 * data source.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Data.Common;
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Npgsql;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Helpers;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging;

public class PostgreSqlServerDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    private readonly ILogger<PostgreSqlServerDataCollector> _logger;
    private readonly ISequenceNumberGeneratorService _seqGen;
    private readonly ISettingsHashService _settingsHashService;
    private ILogApiService _logApiService;
    /// <summary>
    /// Lets only one Reload change the dictionaries at a time; GetDataAsync does not take this
    /// lock.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);

    /// <summary>
    /// Sorted by ConfigurationId so the list hash does not depend on the order of the settings.
    /// Reload replaces the whole list, so a reader sees either the old list or the new one.
    /// </summary>
    private ImmutableList<PostgreSqlConfiguration> _enabledPostgreSqlConfigs;
    /// <summary>
    /// Hash of the whole enabled list, used by Reload to skip a reload when nothing changed.
    /// </summary>
    private string _prevHash;
    public string SourceName => "PostgreSQL";

    private readonly ConcurrentDictionary<Guid, NpgsqlDataSource> _dataSources;
    /// <summary>
    /// Per-configuration hash of only the connection string and row limit, used to decide whether a
    /// data source must be rebuilt.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> _configHashes;
    /// <summary>
    /// Greatest (created, id) pair already read per configuration. A missing entry means reading
    /// starts from (DateTimeOffset.MinValue, -1).
    /// </summary>
    private readonly ConcurrentDictionary<Guid, (DateTimeOffset createdAt, long id)> _watermarks = new();

    public PostgreSqlServerDataCollector(IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<PostgreSqlServerDataCollector> logger, ISequenceNumberGeneratorService seq,
        ISettingsHashService settingsHashService, ILogApiService logApiService)
    {
        _logger = logger;
        _seqGen = seq;
        _logApiService = logApiService;
        _settingsHashService = settingsHashService;
        // ToDictionary below throws if two enabled configurations share a ConfigurationId.
        _enabledPostgreSqlConfigs = settings.CurrentValue.Logging.PostgreSqlServers.Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId).ToImmutableList();

        _prevHash = _settingsHashService.ComputeHash(_enabledPostgreSqlConfigs);

        _dataSources = new ConcurrentDictionary<Guid, NpgsqlDataSource>(_enabledPostgreSqlConfigs.ToDictionary(
            cfg => cfg.ConfigurationId,
            cfg => new NpgsqlDataSourceBuilder(cfg.ConnectionString)
                .Build()));
        _configHashes = new ConcurrentDictionary<Guid, string>(
            _enabledPostgreSqlConfigs.ToDictionary(cfg => cfg.ConfigurationId, ComputeConfigurationHash));

        this._logger.LogDebug(
            "PostgreSqlServerDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _enabledPostgreSqlConfigs.Count, _prevHash);
    }

    /// <summary>
    /// Changes to any property other than these two leave an existing data source and its watermark
    /// in place.
    /// </summary>
    private string ComputeConfigurationHash(PostgreSqlConfiguration cfg)
    {
        return _settingsHashService.ComputeHash(new
        {
            cfg.ConnectionString,
            cfg.MaxRowsLimit
        });
    }

    /// <summary>
    /// Returns true only when at least one configuration wrote a row in this call.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        this._logger.LogDebug("GetDataAsync called for PostgreSQL with {ConfigCount} configurations",
            _enabledPostgreSqlConfigs.Count);

        // Only the configurations returned here are read in this cycle. The rest keep their
        // watermarks for later cycles.
        var healthyConfigs = await GlobalExtensions.GetHealthyConfigurationAsync(_enabledPostgreSqlConfigs,
            _logApiService,
            this._logger,
            SourceName,
            stoppingToken);

        if (healthyConfigs.Count == 0)
        {
            this._logger.LogDebug("No {SourceName} sources configured or Enabled. Skipping.", SourceName);
            return false;
        }

        this._logger.LogDebug("Found {HealthyCount} healthy PostgreSQL configurations", healthyConfigs.Count);

        // ProcessOneConfigAsync catches its own exceptions, so one failing server yields false and
        // does not fault Task.WhenAll.
        var tasks = healthyConfigs.Select(cfg => ProcessOneConfigAsync(cfg, writer, stoppingToken)).ToArray();
        var results = await Task.WhenAll(tasks).ConfigureAwait(false);
        var anyWritten = results.Any(r => r);

        this._logger.LogDebug("GetDataAsync completed for PostgreSQL, anyWritten: {AnyWritten}", anyWritten);

        return anyWritten;
    }

    public async void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Reload called for PostgreSQL");

        // Filters and sorts the same way as the constructor, so the new hash is comparable to
        // _prevHash.
        var enabled = settings.Logging.PostgreSqlServers.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId)
            .ToList();
        var newHash = _settingsHashService.ComputeHash(enabled);

        this._logger.LogDebug("Comparing hash {NewHash} with {OldHash}", newHash, _prevHash);

        if (newHash == _prevHash)
        {
            this._logger.LogDebug("PostgreSQL configuration unchanged, skipping reload");
            return;
        }

        // The unchanged-hash check above runs without the lock. Only the actual change happens
        // under it.
        await _reloadLock.WaitAsync(stoppingToken);
        try
        {
            this._logger.LogInformation("PostgreSQL configuration changed, reloading data sources");

            // Keys that are in the data sources but not in the new enabled list, whether disabled
            // or deleted.
            var removed = _dataSources.Keys.Except(enabled.Select(c => c.ConfigurationId)).ToList();

            this._logger.LogDebug("Removing {RemovedCount} data sources", removed.Count);

            foreach (var k in removed)
            {
                if (_dataSources.TryRemove(k, out var ds))
                {
                    this._logger.LogDebug("Disposing data source for config {ConfigId}", k);
                    await ds.DisposeAsync();
                }

                // The watermark is dropped too, so a configuration that is enabled again is read
                // from the start.
                _watermarks.TryRemove(k, out _);
                _configHashes.TryRemove(k, out _);
            }

            var addedCount = 0;
            var replacedCount = 0;

            foreach (var cfg in enabled)
            {
                var newConfigHash = ComputeConfigurationHash(cfg);

                // A known configuration with the same hash keeps its data source and its watermark
                // unchanged.
                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var oldConfigHash))
                {
                    if (oldConfigHash != newConfigHash)
                    {
                        this._logger.LogInformation("Configuration changed for {ConfigId}, recreating data source",
                            cfg.ConfigurationId);

                        if (_dataSources.TryRemove(cfg.ConfigurationId, out var oldDataSource))
                        {
                            await oldDataSource.DisposeAsync();
                        }

                        _dataSources[cfg.ConfigurationId] =
                            new NpgsqlDataSourceBuilder(cfg.ConnectionString).Build();
                        _configHashes[cfg.ConfigurationId] = newConfigHash;
                        // Clearing the watermark makes the next poll read the rebuilt source from
                        // (MinValue, -1).
                        _watermarks.TryRemove(cfg.ConfigurationId, out _);

                        replacedCount++;
                    }
                }
                else
                {
                    // A new configuration has no watermark yet, so its first read starts from the
                    // beginning.
                    this._logger.LogDebug("Adding new data source for config {ConfigId}", cfg.ConfigurationId);
                    _dataSources[cfg.ConfigurationId] =
                        new NpgsqlDataSourceBuilder(cfg.ConnectionString).Build();
                    _configHashes[cfg.ConfigurationId] = newConfigHash;
                    addedCount++;
                }
            }

            // Published only after the data sources for every listed configuration exist.
            _enabledPostgreSqlConfigs = enabled.ToImmutableList();

            // Set last, so an exception earlier in the reload leaves the old hash, and the next
            // call tries again.
            _prevHash = newHash;

            this._logger.LogDebug(
                "Reload completed: {AddedCount} added, {RemovedCount} removed, {ReplacedCount} replaced, total: {TotalCount}",
                addedCount, removed.Count, replacedCount, _enabledPostgreSqlConfigs.Count);
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }

    public void Dispose()
    {
        this._logger.LogDebug("Disposing PostgreSqlServerDataCollector, disposing {DataSourceCount} data sources",
            _dataSources?.Count ?? 0);

        // Each DisposeAsync is waited on synchronously, because Dispose is not async.
        if (_dataSources?.Values is not null)
        {
            foreach (var ds in _dataSources.Values)
            {
                ds.DisposeAsync().GetAwaiter().GetResult();
            }
        }

        _dataSources?.Clear();
        _watermarks.Clear();
        _enabledPostgreSqlConfigs = ImmutableList.Create<PostgreSqlConfiguration>();
        _reloadLock?.Dispose();
        this._logger.LogDebug("PostgreSqlServerDataCollector disposed");
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Reads up to MaxRowsLimit rows past the stored watermark, writes each one to the channel,
    /// then advances the watermark. Returns whether any message was written.
    /// </summary>
    private async Task<bool> ProcessOneConfigAsync(PostgreSqlConfiguration cfg, ChannelWriter<LogUnionType> writer,
        CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Processing PostgreSQL config {ConfigId}, max rows: {MaxRows}",
            cfg.ConfigurationId, cfg.MaxRowsLimit);

        var wroteAny = false;
        try
        {
            var (lastCreated, lastId) = _watermarks.GetOrAdd(cfg.ConfigurationId,
                _ => (DateTimeOffset.MinValue, -1));

            this._logger.LogDebug("Watermark for config {ConfigId}: lastCreated={LastCreated}, lastId={LastId}",
                cfg.ConfigurationId, lastCreated, lastId);

            // If a Reload removed this configuration after the health check, the indexer throws.
            // The catch below logs it.
            var ds = _dataSources[cfg.ConfigurationId];
            this._logger.LogDebug("Opening PostgreSQL connection for config {ConfigId}", cfg.ConfigurationId);

            await using var conn = await ds.OpenConnectionAsync(stoppingToken);

            var sql = PostgreSqlQueries.GetLogEvents;

            await using var cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@limit", cfg.MaxRowsLimit);
            cmd.Parameters.AddWithValue("@lastCreated", lastCreated);
            cmd.Parameters.AddWithValue("@lastId", lastId);
            // The command timeout grows with the number of rows asked for.
            cmd.CommandTimeout = SourceHelper.CalculateTimeoutBasedOnRowNumbersToFetch(cfg.MaxRowsLimit);

            this._logger.LogDebug("Executing query for config {ConfigId} with timeout {Timeout}s",
                cfg.ConfigurationId, cmd.CommandTimeout);

            // Tracks the greatest (created, id) pair seen, comparing time first and id only on
            // equal times. Example: from (10:00, 5), rows (10:00, 7) then (10:01, 3) end at
            // (10:01, 3).
            var maxCreated = lastCreated;
            var maxId = lastId;
            var rowCount = 0;

            await using var rdr = await cmd.ExecuteReaderAsync(stoppingToken);
            while (await rdr.ReadAsync(stoppingToken))
            {
                // The result columns are read by position: 0 is id, 1 is creation time, 2 is the
                // event JSON.
                var id = rdr.GetInt64(0);
                var created = rdr.GetDateTime(1);
                var logEventJson = rdr.GetString(2);

                // A row with empty or blank JSON is not written, but it still moves the watermark.
                if (string.IsNullOrWhiteSpace(logEventJson))
                {
                    this._logger.LogWarning("Empty JSON for row {Id}, skipping", id);
                    if (created > maxCreated || (created == maxCreated && id > maxId))
                    {
                        maxCreated = created;
                        maxId = id;
                    }

                    continue;
                }

                var logunionType = new LogUnionType
                {
                    Type = SourceType.PostgreSql,
                    SourceConfigId = cfg.ConfigurationId,
                    EventNumber = _seqGen.GetNext(),
                    PostgreSqlServerMessageType = new PostgreSqlServerMessageType
                    {
                        Id = id,
                        Created = created,
                        LogEventJson = logEventJson,
                        ConnectionString = cfg.ConnectionString
                    }
                };

                // Size counts the characters of the JSON string.
                logunionType.Size = logunionType.PostgreSqlServerMessageType.LogEventJson.Length;

                // If the channel is bounded and full, this waits until there is room or the token
                // is cancelled.
                await writer.WriteAsync(logunionType, stoppingToken);

                wroteAny = true;
                rowCount++;

                if (created > maxCreated || (created == maxCreated && id > maxId))
                {
                    maxCreated = created;
                    maxId = id;
                }
            }

            this._logger.LogDebug("Read {RowCount} rows from PostgreSQL config {ConfigId}",
                rowCount, cfg.ConfigurationId);

            // TryUpdate succeeds only if the stored watermark still equals the one read at the
            // start. If a Reload cleared or replaced it in the meantime, this result is discarded.
            if ((maxCreated != lastCreated || maxId != lastId) &&
                _watermarks.TryUpdate(cfg.ConfigurationId, (maxCreated, maxId), (lastCreated, lastId)))
            {
                this._logger.LogDebug(
                    "Updated watermark for config {ConfigId}: maxCreated={MaxCreated}, maxId={MaxId}",
                    cfg.ConfigurationId, maxCreated, maxId);
            }
        }
        catch (Exception ex)
        {
            // The watermark is not advanced after a failure. Rows already written before the error
            // are read again next cycle, and true may still be returned.
            this._logger.LogError(ex, "Error reading PostgreSql source {ConfigId}", cfg.ConfigurationId);
        }

        return wroteAny;
    }
}
