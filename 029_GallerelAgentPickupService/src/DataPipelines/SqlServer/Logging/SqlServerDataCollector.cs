using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Helpers;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Microsoft.Data.SqlClient;
using SqlServerMessageType = Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models.SqlServerMessageType;

namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging;

/// <summary>
/// Reads new rows from each enabled SQL Server source past a per-configuration (Created, Id)
/// watermark and writes each row with a JSON payload to the pipeline channel as a LogUnionType.
/// </summary>
public class SqlServerDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    private readonly ILogger<SqlServerDataCollector> _logger;
    private readonly ISequenceNumberGeneratorService _seqGen;
    private readonly ISettingsHashService _settingsHashService;
    /// <summary>
    /// Hash of the whole enabled configuration list. Reload compares against it to skip the
    /// per-configuration diff when nothing changed.
    /// </summary>
    private string _prevHash = string.Empty;

    public string SourceName => "SqlServers";

    #region Fields & Properties

    private ILogApiService _logApiService;

    /// <summary>
    /// Active SQL Server configurations. Writes are guarded by <see cref="_reloadLock"/>.
    /// </summary>
    private ImmutableList<SqlServerConfiguration> _enabledSqlServerConfigs;

    /// <summary>
    /// Guards writes to <see cref="_watermarks"/>, <see cref="_configHashes"/>, and <see cref="_enabledSqlServerConfigs"/>
    /// during a reload.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);

    /// <summary>
    /// Per-configuration watermarks keyed by ConfigurationId.
    /// Stores the high watermark as (CreateDate, Id) for each source.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, (DateTimeOffset lastCreated, long lastId)> _watermarks = new();

    /// <summary>
    /// Per-configuration settings hashes keyed by ConfigurationId.
    /// Used for detecting individual configuration changes.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> _configHashes = new();

    #endregion

    /// <summary>
    /// Configurations are ordered by ConfigurationId so the list hash stays the same when the
    /// settings list the same sources in a different order.
    /// </summary>
    public SqlServerDataCollector(IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<SqlServerDataCollector> logger, ISequenceNumberGeneratorService seq,
        ISettingsHashService settingsHashService,
        ILogApiService logApiService)
    {
        _logger = logger;
        _seqGen = seq;
        _logApiService = logApiService;
        _settingsHashService = settingsHashService;

        // Initialize configurations from settings
        _enabledSqlServerConfigs = settings.CurrentValue.Logging.SqlServers
            .Where(c => c.Enabled).OrderBy(c => c.ConfigurationId).ToImmutableList();

        _prevHash = _settingsHashService.ComputeHash(_enabledSqlServerConfigs);

        _logger.LogDebug("SqlServerDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _enabledSqlServerConfigs.Count, _prevHash);

        // Initialize per-configuration hashes from startup configurations
        // This prevents un-notified configurations from
        // starting from Min value during the first reload.
        foreach (var cfg in _enabledSqlServerConfigs)
        {
            // Seeding the hashes here means a source that is already running is treated as
            // existing on the first Reload. Its watermark is kept instead of being cleared.
            var cfgHash = ComputeConfigurationHash(cfg);
            _configHashes[cfg.ConfigurationId] = cfgHash;
        }
    }

    /// <summary>
    /// Returns true only if at least one source wrote a row. It returns false both when no source
    /// is healthy and when every source returned nothing or failed.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for SqlServer with {ConfigCount} configurations",
            _enabledSqlServerConfigs.Count);

        var healthySqlServerConfigs =
            await _enabledSqlServerConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName,
                stoppingToken);

        if (healthySqlServerConfigs.Count == 0)
        {
            _logger.LogDebug("No {SourceName} sources configured or Enabled. Skipping.", SourceName);
            return false;
        }

        _logger.LogDebug("Found {HealthyCount} healthy SqlServer configurations", healthySqlServerConfigs.Count);

        // Sources are queried concurrently. A failure in one source is caught inside
        // ProcessOneConfigAsync, so it cannot fault WhenAll or hold back the other sources.
        var tasks = healthySqlServerConfigs
            .Select(cfg => ProcessOneConfigAsync(cfg, writer, stoppingToken))
            .ToArray();

        var results = await Task.WhenAll(tasks).ConfigureAwait(false);
        var anyWritten = results.Any(w => w);

        _logger.LogDebug("GetDataAsync completed for SqlServer, anyWritten: {AnyWritten}", anyWritten);
        return anyWritten;
    }

    /// <inheritdoc/>
    public async void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Reload called for SqlServer");

        var enabled = settings.Logging.SqlServers.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId)
            .ToImmutableList();
        var newHash = _settingsHashService.ComputeHash(enabled);

        _logger.LogDebug("Comparing hash {NewHash} with {OldHash}", newHash, _prevHash);

        if (newHash == _prevHash)
        {
            _logger.LogDebug("SqlServer configuration unchanged, skipping reload");
            return;
        }

        // The unchanged-hash check runs before the lock. If the wait is cancelled, the exception
        // escapes this async void method rather than returning to a caller.
        await _reloadLock.WaitAsync(stoppingToken);
        try
        {
            // Settings have changed, we need to reload and compare individual configurations.
            _logger.LogInformation("SqlServer settings changed, evaluating configuration differences");

            var newConfigIds = enabled.Select(c => c.ConfigurationId).ToHashSet();

            // Remove deleted configurations
            var deletedIds = _configHashes.Keys.Except(newConfigIds).ToList();
            // A removed or disabled source loses its hash and watermark. If it is enabled again
            // later, it is treated as new and reads from the beginning.
            foreach (var deletedId in deletedIds)
            {
                _configHashes.TryRemove(deletedId, out _);
                _watermarks.TryRemove(deletedId, out _);
                _logger.LogInformation("Removed configuration {ConfigId} due to deletion", deletedId);
            }

            // Process new and changed configurations individually
            foreach (var cfg in enabled)
            {
                var cfgHash = ComputeConfigurationHash(cfg);

                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var existingHash))
                {
                    // Only a change to the connection string or the row limit clears the
                    // watermark. Edits to other fields keep the current read position.
                    if (existingHash != cfgHash)
                    {
                        // Configuration changed - reset its watermark and update hash
                        _watermarks.TryRemove(cfg.ConfigurationId, out _);
                        _configHashes[cfg.ConfigurationId] = cfgHash;
                        _logger.LogInformation(
                            "Configuration {ConfigId} changed, cleared watermark and updated hash",
                            cfg.ConfigurationId);
                    }
                }
                else
                {
                    // Configuration initialized in dictionaries to capture latest changes during next cycle.
                    _watermarks.TryRemove(cfg.ConfigurationId, out _);
                    // When a source is new, the watermark is cleared and the next GetOrAdd starts
                    // it at (MinValue, -1), so every existing row is read.
                    _configHashes[cfg.ConfigurationId] = cfgHash;
                    _logger.LogInformation(
                        "New configuration {ConfigId} added, initializing hash and watermark",
                        cfg.ConfigurationId);
                }
            }

            // The list is replaced as one reference swap. A GetDataAsync already running keeps
            // working with the list it read before the swap.
            _enabledSqlServerConfigs = enabled;
            // _prevHash is updated only after the per-configuration diff finishes, so a cancelled
            // wait leaves the next Reload to try the diff again.
            _prevHash = newHash;

            _logger.LogDebug("Reload completed: {ConfigCount} configurations, per-config watermarks updated",
                enabled.Count);
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    /// <inheritdoc/>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Not applicable for watermark-based approach.
        // Watermarks are now managed per-configuration in the _watermarks dictionary.
    }

    public void Dispose()
    {
        _logger.LogDebug("Disposing SqlServerDataCollector, clearing {WatermarkCount} watermarks",
            _watermarks.Count);
        _enabledSqlServerConfigs = ImmutableList<SqlServerConfiguration>.Empty;
        _watermarks.Clear();
        _configHashes.Clear();
        _reloadLock?.Dispose();
        _logger.LogDebug("SqlServerDataCollector disposed");
    }

    /// <summary>
    /// Computes a hash for the configuration values that affect per-config watermark semantics.
    /// If any of these change, the watermark for that configuration must be reset. Other fields
    /// deliberately do not contribute.
    /// </summary>
    private string ComputeConfigurationHash(SqlServerConfiguration cfg) =>
        _settingsHashService.ComputeHash(new { cfg.ConnectionString, cfg.MaxRowsLimit });

    /// <summary>
    /// Returns true if at least one row was written. Any exception is logged and swallowed. The
    /// watermark advances only after the reader finishes without error, so a failure partway
    /// through leaves it unchanged and those rows are read again on the next cycle.
    /// </summary>
    private async Task<bool> ProcessOneConfigAsync(SqlServerConfiguration cfg,
        ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Processing SqlServer config {ConfigId}, max rows: {MaxRows}",
            cfg.ConfigurationId, cfg.MaxRowsLimit);
        var wroteAny = false;

        try
        {
            // Get or initialize watermark for this configuration
            var (lastCreated, lastId) = _watermarks.GetOrAdd(cfg.ConfigurationId, _ => (DateTimeOffset.MinValue, -1L));

            _logger.LogDebug("Watermark for config {ConfigId}: lastCreated={LastCreated}, lastId={LastId}",
                cfg.ConfigurationId, lastCreated, lastId);

            // A new connection is opened and disposed for each poll, so no connection state
            // carries over between cycles.
            await using var conn = new SqlConnection(cfg.ConnectionString);
            await conn.OpenAsync(stoppingToken);

            await using var cmd = new SqlCommand(SqlQueries.GetLogEvents, conn);
            cmd.Parameters.AddWithValue("@limit", cfg.MaxRowsLimit);
            cmd.Parameters.AddWithValue("@lastCreated", lastCreated);
            cmd.Parameters.AddWithValue("@lastId", lastId);
            // The command timeout grows with MaxRowsLimit, which is another reason a change to the
            // row limit counts as a configuration change.
            cmd.CommandTimeout = SqlHelper.CalculateTimeoutBasedOnRowNumbersToFetch(cfg.MaxRowsLimit);

            _logger.LogDebug("Executing query for config {ConfigId} with timeout {Timeout}s",
                cfg.ConfigurationId, cmd.CommandTimeout);

            // Track max values (we never trust SQL to return rows in the right order)
            var maxCreated = lastCreated;
            // Starting from the current watermark means an empty result set leaves both values
            // unchanged, so nothing is written back.
            var maxId = lastId;
            int rowCount = 0;

            await using SqlDataReader rdr = await cmd.ExecuteReaderAsync(stoppingToken);
            while (await rdr.ReadAsync(stoppingToken))
            {
                var id = rdr.GetInt64(0);
                var created = rdr.GetDateTimeOffset(1);
                var json = rdr.GetString(2);

                // Update max (lexicographic compare on (Created,Id))
                if (created > maxCreated ||
                    (created == maxCreated && id > maxId))
                {
                    maxCreated = created;
                    maxId = id;
                }

                // Rows with blank JSON are skipped without being written. Because the max update
                // comes first in the loop, a skipped row still moves the watermark, so it is not
                // read again.
                if (string.IsNullOrWhiteSpace(json))
                {
                    _logger.LogWarning("Empty JSON for row {Id}, skipping", id);
                    continue;
                }

                var union = new LogUnionType
                {
                    Type = SourceType.Sql,
                    SourceConfigId = cfg.ConfigurationId,
                    EventNumber = _seqGen.GetNext(),
                    SqlServerType = new SqlServerMessageType
                    {
                        Id = id,
                        Created = created,
                        LogEventJson = json,
                        ConnectionString = cfg.ConnectionString,
                    }
                };

                // Add size (required by pipeline)
                union.Size = union.SqlServerType.LogEventJson.Length;

                // WriteAsync waits while a bounded channel is full, so a slow pipeline slows the
                // reading of rows.
                await writer.WriteAsync(union, stoppingToken);
                wroteAny = true;
                rowCount++;
            }

            _logger.LogDebug("Read {RowCount} rows from SqlServer config {ConfigId}",
                rowCount, cfg.ConfigurationId);

            // Advance watermark if we saw any rows
            if ((maxCreated != lastCreated || maxId != lastId) &&
                _watermarks.TryUpdate(cfg.ConfigurationId, (maxCreated, maxId), (lastCreated, lastId)))
            {
                _logger.LogDebug("Updated watermark for config {ConfigId}: maxCreated={MaxCreated}, maxId={MaxId}",
                    cfg.ConfigurationId, maxCreated, maxId);
            }
        }
        catch (Exception xcp)
        {
            _logger.LogError(xcp, "Error reading SQL source {ConfigId}", cfg.ConfigurationId);
        }

        return wroteAny;
    }
}
