using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Agent.Abstractions;

using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring;

/// <summary>
/// Data collector for Azure SQL Database monitoring.
/// Polls Azure SQL Database connections for availability, size, and SQL statement monitoring.
/// </summary>
/// <remarks>
/// Monitoring Types:
/// - Instance: Connection availability checks for Azure SQL Database
/// - SizeCheck: Database size monitoring
/// - Statement: SQL statement execution monitoring
/// </remarks>
public class AzureSqlMonitorDataCollector : IDataCollector<MonitorUnionType, Settings.AgentSettingsModel>
{
    private readonly AzureSqlDatabaseHelperService _azureSqlHelper;
    private readonly ILogger<AzureSqlMonitorDataCollector> _logger;
    private Settings.Monitoring _databaseConfig;
    private const int DELETION_THRESHOLD = 3;
    private bool _initialCollectionComplete;
    private TimeSpan _globalIntervalTimeSpan;
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureSqlMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="options">Configuration options for the agent.</param>
    /// <param name="azureSqlHelper">Helper service for Azure SQL Database operations.</param>
    /// <param name="logger">Logger instance for diagnostics.</param>
    public AzureSqlMonitorDataCollector(
        IOptions<AgentSettingsModel> options,
        AzureSqlDatabaseHelperService azureSqlHelper,
        ILogger<AzureSqlMonitorDataCollector> logger)
    {
        // The Monitoring section is required; without it construction fails and polling never
        // starts.
        _databaseConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));
        _azureSqlHelper = azureSqlHelper;
        _logger = logger;
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_databaseConfig.IntervalInSeconds);
        AgentHelper.MergeDuplicateDescriptions(_databaseConfig);
    }

    /// <summary>
    /// Polls configured Azure SQL Database connections and sends monitoring data for all enabled types.
    /// </summary>
    /// <param name="writer">Channel writer for sending monitoring data.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("AzureSqlMonitorDataCollector: Starting data collection cycle");

        try
        {
            // Errors inside CollectConnectionsAsync are logged there, so false is returned mainly
            // when the finally block throws, for example when a write is canceled.
            await CollectConnectionsAsync(writer, stoppingToken);
            _logger.LogDebug("AzureSqlMonitorDataCollector: Data collection cycle completed successfully");

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlMonitorDataCollector: Critical error during data collection cycle");

            return false;
        }
    }

    /// <summary>
    /// Coordinates polling of all configured Azure SQL Database connections.
    /// </summary>
    /// <param name="writer">Channel writer for sending monitoring data.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task CollectConnectionsAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // A concurrent collection because the key set is passed into PollConnectionAsync, which is
        // public.
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
        // Remembers the last connection started so the outer catch can name it in the log.
        var connectionName = string.Empty;

        try
        {
            // With no connections configured the method returns here; the finally block still
            // sends the first-round signal, or from the second round on counts every tracked
            // resource as missed.
            if (_databaseConfig.AzureSqlDatabases == null || !_databaseConfig.AzureSqlDatabases.Any())
            {
                _logger.LogWarning("AzureSqlMonitorDataCollector: No Azure SQL Database connections configured");
                return;
            }

            foreach (var connection in _databaseConfig.AzureSqlDatabases)
            {
                if (!connection.Enabled) continue;

                // Checked between connections only. A poll already in progress is not stopped
                // here; it relies on the token passed to the channel writes.
                if (stoppingToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Operation was canceled while processing Azure SQL Database '{Name}'", connection.Name);
                    return;
                }

                connectionName = connection.Name;

                var startTs = DateTime.UtcNow;

                // A connection with no recorded time, such as a new one or one after Reload
                // cleared the times, is polled at once.
                if (_lastProcessedTime.TryGetValue(connection.ConfigurationId, out var lastProcessedTime))
                {
                    var processableTime = startTs - lastProcessedTime;

                    // With a 60-second interval, a connection last polled at 10:00:00 is skipped
                    // at 10:00:45 and polled at 10:01:00 or later.
                    if (processableTime < _globalIntervalTimeSpan)
                    {
                        _logger.LogTrace("AzureSqlMonitorDataCollector: Skipping '{ConnectionName}' - interval not elapsed (last processed {LastProcessed})", connection.Name, lastProcessedTime);
                        foreach (var trackedKey in _lastSeenResources.Keys.Where(k => k.ApplicationName == connection.Name))
                        {
                            seenThisCycle.Add(trackedKey);
                        }
                        continue;
                    }
                }

                await PollConnectionAsync(connection, writer, stoppingToken, seenThisCycle);

                // The start time is stored rather than the end time, so the interval is measured
                // from the start of the poll. It is recorded only when PollConnectionAsync
                // returns; if it throws, the connection is tried again next round.
                _lastProcessedTime[connection.ConfigurationId] = startTs;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Azure SQL Database '{Name}'", connectionName);
        }
        finally
        {
            // Runs whether the loop returned early, threw or finished, so the first round always
            // ends with the completion signal even when no database is configured or polling
            // failed.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;
                _logger.LogInformation("AzureSqlMonitorDataCollector: Initial collection complete for all Azure SQL databases");

                // One completion message goes to each of the three source types, so every
                // downstream processor learns that the first full round is done, whether or not
                // any data of that type was collected.
                foreach (var type in new[] { SourceType.AzureSqlInstance, SourceType.AzureSqlSizeCheck, SourceType.AzureSqlStatement })
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = type,
                        ResourceUpdateInterval = _globalIntervalTimeSpan,
                        AzureSqlFullStateData = new AzureSqlFullStateData { InitialCollectionComplete = true }
                    }, stoppingToken);
                }
            }
            else
            {
                // Missing-resource detection runs only from the second round on. A round cut short
                // by cancellation or an exception still gets here, so items it never reached are
                // counted as missed for that round.
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Sends unavailability messages to all enabled processors when Azure SQL Database connection fails.
    /// </summary>
    /// <param name="connection">Azure SQL Database connection configuration.</param>
    /// <param name="stateData">State data for the connection.</param>
    /// <param name="globalInterval">Polling interval.</param>
    /// <param name="writer">Channel writer for sending data.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task SendUnavailableMessagesToProcessorsAsync(
        Settings.Database.AzureSqlDatabase.AzureSqlDatabaseSettings connection,
        AzureSqlFullStateData stateData,
        TimeSpan globalInterval,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken)
    {
        if (connection.SizeCheck.Enabled)
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.AzureSqlSizeCheck,
                ResourceUpdateInterval = globalInterval,
                AzureSqlFullStateData = stateData
            }, stoppingToken);
        }

        // Sent only if at least one statement is enabled, so processors do not get messages for a
        // category that has no statements.
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.AzureSqlStatement,
                ResourceUpdateInterval = globalInterval,
                AzureSqlFullStateData = stateData
            }, stoppingToken);
        }
    }

    /// <summary>
    /// Polls a single Azure SQL Database connection and collects monitoring data for all enabled categories.
    /// </summary>
    /// <param name="connection">Azure SQL Database connection configuration.</param>
    /// <param name="writer">Channel writer for sending monitoring data.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <param name="seenThisCycle">Thread-safe collection tracking resources found in this cycle.</param>
    public async Task PollConnectionAsync(
        Settings.Database.AzureSqlDatabase.AzureSqlDatabaseSettings connection,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        var sendData = new MonitorUnionType
        {
            AzureSqlFullStateData = new AzureSqlFullStateData
            {
                ApplicationName = connection.Name,
                ConnectionString = connection.ConnectionString,
                Description = connection.Description
            }
        };

        _logger.LogDebug("AzureSqlMonitorDataCollector: Polling Azure SQL Database '{ConnectionName}'", connection.Name);

        AzureSqlDatabaseState state;

        try
        {
            // If state collection throws, nothing is sent for this connection and nothing is
            // marked as seen, so each of its resources moves one round closer to a deletion
            // notice.
            state = await _azureSqlHelper.CollectStateAsync(connection);
            _logger.LogTrace("AzureSqlMonitorDataCollector: State collected for '{ConnectionName}' - Connection available: {IsAvailable}",
                connection.Name, state.IsConnectionAvailable);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlMonitorDataCollector: Error collecting state for Azure SQL Database '{ConnectionName}'", connection.Name);

            return;
        }

        try
        {
            sendData.AzureSqlFullStateData.AzureSqlInstance = new AzureSqlInstanceData
            {
                IsConnectionAvailable = state.IsConnectionAvailable,
                IsConnectionAvailableLogText = state.IsConnectionAvailableLogText
            };

            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.AzureSqlInstance,
                AzureSqlFullStateData = sendData.AzureSqlFullStateData,
                ResourceUpdateInterval = _globalIntervalTimeSpan
            }, stoppingToken);

            // The instance key uses the connection name both as the resource name and as the
            // application name.
            MarkResourceAsSeen(
                new ResourceKeyForDeletion(
                    connection.Name,
                    CategoryTypeService.AzureSqlDatabase.Name,
                    connection.Name),
                seenThisCycle);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlMonitorDataCollector: Error writing instance data for '{ConnectionName}'", connection.Name);
        }

        // An unavailable database still sends messages for size checks and statements, using the
        // same state object without their readings. Their tracked resources are kept out of the
        // miss count, so an outage alone sends no deletion notices for them.
        if (!state.IsConnectionAvailable)
        {
            _logger.LogWarning("AzureSqlMonitorDataCollector: Azure SQL Database connection unavailable for '{ConnectionName}' - {LogText}",
                connection.Name, state.IsConnectionAvailableLogText);

            await SendUnavailableMessagesToProcessorsAsync(
                connection,
                sendData.AzureSqlFullStateData,
                _globalIntervalTimeSpan,
                writer,
                stoppingToken);

            foreach (var trackedKey in _lastSeenResources.Keys.Where(k => k.ApplicationName == connection.Name))
            {
                seenThisCycle.Add(trackedKey);
            }

            return;
        }

        // Reached only when the connection is available, so size readings come from a live
        // connection.
        if (connection.SizeCheck.Enabled)
        {
            try
            {
                _logger.LogTrace("AzureSqlMonitorDataCollector: Collecting size check data for '{ConnectionName}'", connection.Name);

                var serverInfo = _azureSqlHelper.GetServerInfo(connection);

                sendData.AzureSqlFullStateData.AzureSqlSizeCheck = new AzureSqlSizeCheckData
                {
                    DatabaseSize = state.DatabaseSize,
                    DatabaseSizeErrorText = state.DatabaseSizeErrorText,
                    Settings = connection,
                    ServerInfo = serverInfo
                };

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.AzureSqlSizeCheck,
                    AzureSqlFullStateData = sendData.AzureSqlFullStateData,
                    ResourceUpdateInterval = _globalIntervalTimeSpan
                }, stoppingToken);

                // Size checks are keyed by the database name from the server info, not by the
                // connection name.
                MarkResourceAsSeen(
                    new ResourceKeyForDeletion(
                        serverInfo.Database,
                        CategoryTypeService.AzureSqlSizeChecks.Name,
                        connection.Name),
                    seenThisCycle);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AzureSqlMonitorDataCollector: Error collecting size check data for '{ConnectionName}'", connection.Name);
            }
        }

        // The gate is any enabled statement in the configuration, while the loop runs over the
        // statements returned in the collected state.
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            try
            {
                _logger.LogTrace("AzureSqlMonitorDataCollector: Collecting SQL statement data for '{ConnectionName}' ({StatementCount} statements)",
                    connection.Name, state.SqlStatements.Count);

                sendData.AzureSqlFullStateData.AzureSqlStatement = new AzureSqlStatementData
                {
                    SqlStatements = state.SqlStatements
                };

                // If one write fails, the statements after it in this round are neither sent nor
                // marked as seen.
                foreach (var sqlStatement in state.SqlStatements)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.AzureSqlStatement,
                        AzureSqlFullStateData = sendData.AzureSqlFullStateData,
                        ResourceUpdateInterval = _globalIntervalTimeSpan
                    }, stoppingToken);

                    // Statements are keyed by display name within a connection, so two statements
                    // with the same display name share one key.
                    MarkResourceAsSeen(
                        new ResourceKeyForDeletion(
                            sqlStatement.Statement.DisplayName,
                            CategoryTypeService.AzureSqlStatements.Name,
                            connection.Name),
                        seenThisCycle);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AzureSqlMonitorDataCollector: Error collecting SQL statement data for '{ConnectionName}'", connection.Name);
            }
        }

        _logger.LogDebug("AzureSqlMonitorDataCollector: Completed polling Azure SQL Database '{ConnectionName}'", connection.Name);
    }


    /// <summary>
    /// Marks a resource as seen in the current cycle by updating its tracking state.
    /// </summary>
    /// <param name="resourceKey">The resource key to mark as seen.</param>
    /// <param name="seenThisCycle">Thread-safe collection tracking resources found in this cycle.</param>
    private void MarkResourceAsSeen(ResourceKeyForDeletion resourceKey, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        seenThisCycle.Add(resourceKey);
        // Resetting the miss count to zero on every sighting means a resource is only deleted
        // after DELETION_THRESHOLD consecutive rounds without a sighting; one sighting in between
        // starts the count again.
        _lastSeenResources.AddOrUpdate(resourceKey, 0, (_, _) => 0);
    }

    /// <summary>
    /// Detects resources that have been removed from configuration and sends deletion messages after the deletion threshold.
    /// </summary>
    /// <param name="writer">Channel writer for sending deletion commands.</param>
    /// <param name="seenThisCycle">Thread-safe collection containing resources found in this polling cycle.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        var deletedResources = new List<ResourceKeyForDeletion>();

        // Iterates a snapshot so the dictionary can be updated inside the loop without changing
        // what is being enumerated.
        foreach (var (resourceKey, _) in _lastSeenResources.ToArray())
        {
            // ConcurrentBag.Contains is a linear scan, so this check grows with the number of
            // resources seen in the round.
            if (!seenThisCycle.Contains(resourceKey))
            {
                // The add value 1 is used only if the key was removed in the meantime; normally
                // the stored count goes up by one. With DELETION_THRESHOLD 3, a key last seen in
                // round N is reported as deleted at the end of round N+3.
                var missedCount = _lastSeenResources.AddOrUpdate(
                    resourceKey,
                    1,
                    (_, oldCount) => oldCount + 1);

                if (missedCount >= DELETION_THRESHOLD)
                {
                    deletedResources.Add(resourceKey);
                    _logger.LogInformation("AzureSqlMonitorDataCollector: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        resourceKey, missedCount);
                }
                else
                {
                    _logger.LogDebug("AzureSqlMonitorDataCollector: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        resourceKey, missedCount, DELETION_THRESHOLD);
                }
            }
        }

        foreach (var key in deletedResources)
        {
            try
            {
                _logger.LogInformation("AzureSqlMonitorDataCollector: Sending deletion message for '{ResourceName}' in category '{CategoryType}' for '{ApplicationName}'",
                    key.ResourceName, key.CategoryType, key.ApplicationName);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = GetSourceTypeFromCategory(key.CategoryType),
                    ResourceUpdateInterval = _globalIntervalTimeSpan,
                    AzureSqlFullStateData = new AzureSqlFullStateData
                    {
                        Delete = true,
                        ApplicationName = key.ApplicationName,
                        ResourceName = key.ResourceName,
                    }
                }, ct);

                // The key is dropped only after the deletion message has been written. If the
                // write throws, the key stays tracked with its count at or above the threshold and
                // is reported again next round.
                _lastSeenResources.TryRemove(key, out _);
                _logger.LogDebug("AzureSqlMonitorDataCollector: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AzureSqlMonitorDataCollector: Error sending deletion message for resource '{Key}'", key);
            }
        }
    }

    /// <summary>
    /// Reloads configuration settings for Azure SQL Database connections.
    /// </summary>
    /// <param name="settings">New agent settings to use for polling.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    public void Reload(Settings.AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _databaseConfig = settings.Monitoring;
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_databaseConfig.IntervalInSeconds);
        // Clearing the times makes every connection due at once under the new settings and
        // interval.
        _lastProcessedTime.Clear();
        AgentHelper.MergeDuplicateDescriptions(settings.Monitoring);

        // A null connection list counts as zero enabled connections.
        var enabledCount = _databaseConfig.AzureSqlDatabases?.Count(c => c.Enabled) ?? 0;
        _logger.LogInformation("AzureSqlMonitorDataCollector: Reloaded configuration with {EnabledCount} enabled Azure SQL Database connections", enabledCount);
    }

    /// <summary>
    /// Resets the last processed time for a specific connection configuration.
    /// </summary>
    /// <param name="Id">Configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // DateTime.MinValue makes the elapsed time larger than any interval, so this connection is
        // polled in the next round no matter when it last ran.
        _lastProcessedTime[Id] = DateTime.MinValue;
    }

    /// <summary>
    /// Gets the SourceType from a category type string.
    /// </summary>
    /// <param name="categoryType">Category type name.</param>
    /// <returns>Corresponding SourceType enum value.</returns>
    /// <exception cref="ArgumentException">Thrown when category type is unknown.</exception>
    public SourceType GetSourceTypeFromCategory(string categoryType)
    {
        // Category names are compared with guard clauses rather than constant patterns. Any other
        // name throws, and in ProcessMissingResourcesAsync that is caught per key, which leaves
        // the key tracked.
        return categoryType switch
        {
            var v when v == CategoryTypeService.AzureSqlDatabase.Name => SourceType.AzureSqlInstance,
            var v when v == CategoryTypeService.AzureSqlSizeChecks.Name => SourceType.AzureSqlSizeCheck,
            var v when v == CategoryTypeService.AzureSqlStatements.Name => SourceType.AzureSqlStatement,
            _ => throw new ArgumentException($"Unknown category type: {categoryType}")
        };
    }
}
