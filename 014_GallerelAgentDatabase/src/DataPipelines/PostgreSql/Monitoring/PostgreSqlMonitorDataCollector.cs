/*
 * Polls each enabled PostgreSQL connection in the monitoring settings and writes instance and SQL
 * statement messages to a channel, at most once per configured interval for each connection. Every
 * call to GetDataAsync is one cycle. It builds a set of resource keys seen in that cycle, and the
 * miss counters in _lastSeenResources persist across cycles. The first cycle ends by sending one
 * "initial collection complete" marker per source type. Each later cycle ends by counting a miss
 * for every tracked resource not seen, and sends a delete message once a resource reaches the
 * threshold. Reload swaps the settings and clears the per-connection timestamps, but keeps the
 * miss counters.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Agent.Abstractions;

using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring;

public class PostgreSqlMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Supplies CollectStateAsync, which reports whether the connection is available and returns
    /// the statement results.
    /// </summary>
    private readonly PostgreSqlDatabaseHelperService _postgreSqlHelper;
    private readonly ILogger<PostgreSqlMonitorDataCollector> _logger;
    private Settings.Monitoring _databaseConfig;
    /// <summary>
    /// Start time of the last poll for each connection, keyed by ConfigurationId. The skip check
    /// compares against it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();

    /// <summary>
    /// A resource is deleted after this many consecutive cycles in which it was not seen.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// False until the first cycle finishes. That first cycle sends the completion markers instead
    /// of counting misses.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// Consecutive missed cycles per tracked resource. MarkResourceAsSeen sets the count to 0, and
    /// ProcessMissingResourcesAsync adds 1 for each unseen cycle.
    /// </summary>
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    private TimeSpan _globalIntervalTimeSpan;

    public PostgreSqlMonitorDataCollector(IOptions<AgentSettingsModel> options, PostgreSqlDatabaseHelperService postgreSqlHelper, ILogger<PostgreSqlMonitorDataCollector> logger)
    {
        // A null Monitoring section throws here, so the other members can assume _databaseConfig
        // was set at construction.
        _databaseConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));
        _postgreSqlHelper = postgreSqlHelper;
        _logger = logger;
        // IntervalInSeconds applies to every connection, and every message written carries it as
        // ResourceUpdateInterval.
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_databaseConfig.IntervalInSeconds);
        AgentHelper.MergeDuplicateDescriptions(_databaseConfig);
    }

    /// <summary>
    /// Returns false only when an exception escapes CollectConnectionsAsync, such as a canceled
    /// WriteAsync in its finally block. Errors while polling are logged inside and still return
    /// true.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        try
        {
            _logger.LogDebug("PostgreSqlMonitorDataCollector: Starting data collection");

            await CollectConnectionsAsync(writer, stoppingToken);

            _logger.LogDebug("PostgreSqlMonitorDataCollector: Data collection complete");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlMonitorDataCollector: Error in GetDataAsync()");
            return false;
        }
    }

    private async Task CollectConnectionsAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Keys seen during this cycle. Contains on a ConcurrentBag is the LINQ extension, which
        // scans the bag item by item.
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();

        // Holds the name of the connection currently being polled, so the outer catch can log
        // which connection failed.
        var connectionName = string.Empty;

        try
        {
            // This early return still runs the finally block. With no databases configured, a
            // later cycle counts a miss for every tracked resource.
            if (_databaseConfig?.PostgreSqlDatabases == null || !_databaseConfig.PostgreSqlDatabases.Any())
            {
                _logger.LogWarning("PostgreSqlMonitorDataCollector: No PostgreSQL databases configured");
                return;
            }

            _logger.LogDebug("PostgreSqlMonitorDataCollector: Processing {Count} enabled connections",
                _databaseConfig.PostgreSqlDatabases.Count(c => c.Enabled));

            foreach (var connection in _databaseConfig.PostgreSqlDatabases)
            {
                if (connection.Enabled)
                {
                    if (stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogWarning("PostgreSqlMonitorDataCollector: Operation was canceled while processing '{ConnectionName}'", connection.Name);
                        break;
                    }

                    connectionName = connection.Name;
                    // Taken before polling starts, so the interval runs from the start of one poll
                    // to the start of the next.
                    var startTs = DateTime.UtcNow;

                    // With a 60 s interval, a poll started at 10:00:00 means a cycle at 10:00:45
                    // skips this connection and one at 10:01:00 polls it. Skipped connections keep
                    // their tracked resources out of the miss count for this cycle.
                    if (_lastProcessedTime.TryGetValue(connection.ConfigurationId, out var lastTime) &&
                        (startTs - lastTime) < _globalIntervalTimeSpan)
                    {
                        _logger.LogTrace("PostgreSqlMonitorDataCollector: Skipping '{ConnectionName}' - interval not elapsed", connection.Name);
                        // Adding keys only to the bag stops them counting a miss this cycle. Their
                        // stored counts are left unchanged, so earlier misses still count toward
                        // the threshold.
                        foreach (var trackedKey in _lastSeenResources.Keys.Where(k => k.ApplicationName == connection.Name))
                        {
                            seenThisCycle.Add(trackedKey);
                        }
                        continue;
                    }

                    _logger.LogDebug("PostgreSqlMonitorDataCollector: Polling connection '{ConnectionName}'", connection.Name);

                    await PollConnectionAsync(connection, writer, stoppingToken, seenThisCycle);

                    // Recorded even when PollConnectionAsync returned early after a
                    // state-collection error. A failing connection is therefore retried only after
                    // the interval.
                    _lastProcessedTime[connection.ConfigurationId] = startTs;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlMonitorDataCollector: Error processing PostgreSQL Database '{ConnectionName}'", connectionName);
        }
        finally
        {
            // On the first cycle no miss counting runs, so misses start on the second call.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;
                _logger.LogInformation("PostgreSqlMonitorDataCollector: Initial collection complete");

                // One marker for each of the two source types, with no application or resource
                // data attached.
                foreach (var sourceType in new[] { SourceType.PostgreSqlInstance, SourceType.PostgreSqlStatement })
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = sourceType,
                        ResourceUpdateInterval = _globalIntervalTimeSpan,
                        PostgreSqlFullStateData = new PostgreSqlFullStateData { InitialCollectionComplete = true }
                    }, stoppingToken);
                }
            }
            else
            {
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Runs only when the connection is unavailable. If any statement is enabled, the statement
    /// side gets the shared state, which at that point has instance data but no statement data.
    /// </summary>
    private async Task SendUnavailableMessagesToProcessorsAsync(
        PostgreSqlSettings connection,
        PostgreSqlFullStateData stateData,
        TimeSpan resourceUpdateInterval,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken)
    {
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.PostgreSqlStatement,
                ResourceUpdateInterval = resourceUpdateInterval,
                PostgreSqlFullStateData = stateData
            }, stoppingToken);
        }
    }

    /// <summary>
    /// Writes the instance message first, then one statement message per collected statement. Every
    /// message carries the same PostgreSqlFullStateData object, so a field assigned later can also
    /// be seen through a message written earlier.
    /// </summary>
    public async Task PollConnectionAsync(
        PostgreSqlSettings connection,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        var fullStateData = new MonitorUnionType
        {
            PostgreSqlFullStateData = new PostgreSqlFullStateData
            {
                ApplicationName = connection.Name,
                ConnectionString = connection.ConnectionString,
                Description = connection.Description
            }
        };

        _logger.LogDebug("PostgreSqlMonitorDataCollector: Polling PostgreSQL Database '{ConnectionName}'", connection.Name);

        _logger.LogTrace("PostgreSqlMonitorDataCollector: Collecting state for '{ConnectionName}'", connection.Name);
        PostgreSqlDatabaseState state;
        try
        {
            // If collection throws, the method returns before anything is marked seen. All tracked
            // resources of this connection then count a miss this cycle.
            state = await _postgreSqlHelper.CollectStateAsync(connection);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlMonitorDataCollector: Error collecting state for '{ConnectionName}'", connection.Name);
            return;
        }

        fullStateData.PostgreSqlFullStateData.PostgreSqlInstance = new PostgreSqlInstanceData
        {
            IsConnectionAvailable = state.IsConnectionAvailable,
            IsConnectionAvailableLogText = state.IsConnectionAvailableLogText
        };

        // The instance message is sent whether or not the connection is available. Consumers read
        // IsConnectionAvailable from it.
        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.PostgreSqlInstance,
            ResourceUpdateInterval = _globalIntervalTimeSpan,
            PostgreSqlFullStateData = fullStateData.PostgreSqlFullStateData
        }, stoppingToken);

        // The server resource is marked seen even when the connection is unavailable. Statement
        // resources are then kept out of the miss count, so an outage alone deletes nothing.
        MarkResourceAsSeen(new ResourceKeyForDeletion(connection.Name, CategoryTypeService.PostgreSqlServer.Name, connection.Name), seenThisCycle);

        if (!state.IsConnectionAvailable)
        {
            _logger.LogWarning("PostgreSqlMonitorDataCollector: PostgreSQL connection unavailable for '{ConnectionName}' - {LogText}",
                connection.Name, state.IsConnectionAvailableLogText);

            await SendUnavailableMessagesToProcessorsAsync(connection, fullStateData.PostgreSqlFullStateData, _globalIntervalTimeSpan, writer, stoppingToken);
            // Same bag-only marking as for skipped connections. The stored counts freeze, with no
            // increase and no reset.
            foreach (var trackedKey in _lastSeenResources.Keys.Where(k => k.ApplicationName == connection.Name))
            {
                seenThisCycle.Add(trackedKey);
            }
            return;
        }

        // When no statement is enabled, no statement messages are written and statement keys are
        // not refreshed.
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            try
            {
                _logger.LogTrace("PostgreSqlMonitorDataCollector: Collecting {Count} SQL statements for '{ConnectionName}'",
                    connection.SqlStatements.Count(s => s.Enabled), connection.Name);

                fullStateData.PostgreSqlFullStateData.PostgreSqlStatement = new PostgreSqlStatementData
                {
                    SqlStatements = state.SqlStatements
                };

                // Each message carries the whole statement list. Three statements give three
                // messages, each pointing at the same state object.
                foreach (var sqlStatement in state.SqlStatements)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.PostgreSqlStatement,
                        ResourceUpdateInterval = _globalIntervalTimeSpan,
                        PostgreSqlFullStateData = fullStateData.PostgreSqlFullStateData
                    }, stoppingToken);

                    // Statements are keyed by DisplayName under their connection. If a write
                    // throws, the statements after it go unmarked and count a miss.
                    MarkResourceAsSeen(new ResourceKeyForDeletion(sqlStatement.Statement.DisplayName, CategoryTypeService.PostgreSqlStatements.Name, connection.Name), seenThisCycle);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PostgreSqlMonitorDataCollector: Error collecting SQL statements for '{ConnectionName}'", connection.Name);
            }
        }

        _logger.LogDebug("PostgreSqlMonitorDataCollector: Completed polling PostgreSQL Database '{ConnectionName}'", connection.Name);
    }

    private void MarkResourceAsSeen(ResourceKeyForDeletion resourceKey, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        seenThisCycle.Add(resourceKey);
        // A new key starts at 0. An existing key is reset to 0, which ends its run of misses.
        _lastSeenResources.AddOrUpdate(resourceKey, 0, (_, _) => 0);
    }

    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        var keysToDelete = new List<ResourceKeyForDeletion>();

        // Iterates a snapshot, so the counter updates below do not change the sequence being
        // enumerated.
        foreach (var (key, _) in _lastSeenResources.ToArray())
        {
            if (!seenThisCycle.Contains(key))
            {
                // Example: a resource seen in cycle 1 stays at 0. If it is missed in cycles 2, 3
                // and 4, its count becomes 1, 2 and then 3, and it is deleted in cycle 4.
                var missedCycles = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                if (missedCycles >= DELETION_THRESHOLD)
                {
                    keysToDelete.Add(key);
                    _logger.LogInformation("PostgreSQL: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key, missedCycles);
                }
                else
                {
                    _logger.LogDebug("PostgreSQL: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        key, missedCycles, DELETION_THRESHOLD);
                }
            }
        }

        foreach (var key in keysToDelete)
        {
            try
            {
                _logger.LogInformation("PostgreSQL: Sending deletion message for '{ResourceName}','{CategoryType}','{ApplicationName}' ",
                    key.ResourceName, key.CategoryType,key.ApplicationName);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = GetSourceTypeFromCategory(key.CategoryType),
                    ResourceUpdateInterval = _globalIntervalTimeSpan,
                    PostgreSqlFullStateData = new PostgreSqlFullStateData
                    {
                        Delete = true,
                        ApplicationName = key.ApplicationName,
                        ResourceName = key.ResourceName,                        
                    }
                }, ct);

                // Tracking is removed only after the write succeeds. A failed delete keeps the
                // key, whose count stays at or above the threshold, so the delete is retried next
                // cycle.
                _lastSeenResources.TryRemove(key, out _);
                _logger.LogDebug("PostgreSQL: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PostgreSQL: Error sending deletion message for resource '{Key}'", key);
            }
        }
    }

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _databaseConfig = settings.Monitoring;
        // Clearing the timestamps makes every enabled connection due on the next cycle. Resources
        // of connections removed from the settings stay tracked and are deleted after three missed
        // cycles.
        _lastProcessedTime.Clear();

        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_databaseConfig.IntervalInSeconds);
        AgentHelper.MergeDuplicateDescriptions(settings.Monitoring);

        // Counts zero when the database list is null.
        var enabledCount = _databaseConfig.PostgreSqlDatabases?.Count(c => c.Enabled) ?? 0;

        _logger.LogInformation("PostgreSqlMonitorDataCollector: Reloaded configuration - {EnabledCount} enabled connections",
            enabledCount);
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // DateTime.MinValue makes the elapsed time larger than any interval, so this configuration
        // is polled on the next cycle. An Id not yet tracked is added.
        _lastProcessedTime[Id] = DateTime.MinValue;
    }

    /// <summary>
    /// Maps a category name stored in a deletion key back to the source type its delete message
    /// must use. It throws ArgumentException for any other name.
    /// </summary>
    public SourceType GetSourceTypeFromCategory(string categoryType)
    {
        return categoryType switch
        {
            var t when t == CategoryTypeService.PostgreSqlServer.Name => SourceType.PostgreSqlInstance,
            var t when t == CategoryTypeService.PostgreSqlStatements.Name => SourceType.PostgreSqlStatement,
            _ => throw new ArgumentException("Unknown category type: " + categoryType)
        };
    }
}
