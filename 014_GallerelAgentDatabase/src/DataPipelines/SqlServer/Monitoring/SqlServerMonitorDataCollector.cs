/*
 * Polls each enabled SQL Server connection in the monitoring settings and writes typed
 * MonitorUnionType messages into a channel, covering instance availability, database sizes,
 * backups, the agent service, lock waits, jobs, custom statements and SSIS catalogs. GetDataAsync
 * runs one cycle through CollectConnectionsAsync, which skips connections polled too recently and
 * hands the rest to PollConnectionAsync. PollConnectionAsync either sends placeholder
 * "unavailable" data when the server cannot be reached or runs each enabled check against it.
 * Every resource reported is recorded in a per-cycle bag and has its missed-cycle counter in
 * _lastSeenResources reset. The first cycle ends by sending completion signals; every later cycle
 * ends by counting unseen resources as missed and sending delete messages once a count reaches
 * DELETION_THRESHOLD.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring;

/// <summary>
/// Keeps state across cycles: per-connection poll times, per-resource missed counters, the
/// first-cycle flag and the interval. Reload replaces the settings between cycles without
/// discarding the missed counters.
/// </summary>
public class SqlServerMonitorDataCollector : IDataCollector<MonitorUnionType, Settings.AgentSettingsModel>
{
    readonly SqlServerHelperService _sqlServerHelper;
    readonly ILogger<SqlServerMonitorDataCollector> _logger;
    /// <summary>
    /// Not readonly because Reload swaps in new monitoring settings; each cycle reads whatever is
    /// current when it starts iterating.
    /// </summary>
    Settings.Monitoring _databaseConfig;

    /// <summary>
    /// Keyed by ConfigurationId and holding the UTC start time of that connection's last poll. A
    /// missing entry means the connection is polled on the next cycle.
    /// </summary>
    readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new ConcurrentDictionary<Guid, DateTime>();
    /// <summary>
    /// Value is the number of consecutive cycles the resource has gone unseen; 0 means it was
    /// reported in the latest poll. The case-insensitive comparer makes keys differing only in
    /// letter case count as the same resource.
    /// </summary>
    ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new ConcurrentDictionary<ResourceKeyForDeletion, int>(ResourceKeyForDeletionIgnoreCaseComparer.Instance);
    private const int DELETION_THRESHOLD = 3; // Number of cycles an entity must be missing before deletion
    /// <summary>
    /// False until the first CollectConnectionsAsync call finishes. That call sends completion
    /// signals instead of processing missing resources. Reload does not reset it, so the signals go
    /// out once per instance.
    /// </summary>
    bool _initialCollectionComplete;
    /// <summary>
    /// Serves both as the minimum gap between polls of one connection and as the
    /// ResourceUpdateInterval stamped on every outgoing message.
    /// </summary>
    TimeSpan _globalIntervalTimeSpan;

    public SqlServerMonitorDataCollector(
        IOptions<Settings.AgentSettingsModel> options, 
        SqlServerHelperService sqlServerHelper,
        ILogger<SqlServerMonitorDataCollector> logger)
    {
        // Missing monitoring settings fail construction here, so every later member can assume
        // _databaseConfig was set at least once.
        _databaseConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));

        _sqlServerHelper = sqlServerHelper;
        _logger = logger;

        // For example, an IntervalInSeconds of 60 gives one minute, so each connection is polled
        // at most once per minute no matter how often GetDataAsync is called.
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(this._databaseConfig.IntervalInSeconds);
        // Applied to the settings before any cycle runs; Reload repeats the call for replacement
        // settings.
        AgentHelper.MergeDuplicateDescriptions(_databaseConfig);
    }
    
    /// <summary>
    /// Returns true when the cycle ran to the end. Errors inside the connection loop are caught in
    /// CollectConnectionsAsync. False therefore comes only from exceptions escaping its finally
    /// block, such as a failed or cancelled WriteAsync of completion or deletion messages.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("SqlServerMonitorDataCollector: Starting data collection cycle");

        try
        {
            await CollectConnectionsAsync(writer, stoppingToken);
            _logger.LogDebug("SqlServerMonitorDataCollector: Data collection cycle completed successfully");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerMonitorDataCollector: Critical error during data collection cycle");
            return false;
        }
    }

    /// <summary>
    /// Walks the configured connections in order, sharing one seenThisCycle bag across all of them.
    /// That bag decides in the finally block which tracked resources count as missed in this cycle.
    /// </summary>
    private async Task CollectConnectionsAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // A concurrent bag lets the marking helpers add keys freely. Duplicates are harmless
        // because ProcessMissingResourcesAsync turns the bag into a set.
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
        // Holds the name of the connection being processed, so the catch block can report which
        // connection the failure came from.
        var connectionName = string.Empty;
        try
        {
            // Returning here still runs the finally block. With nothing polled, the first call
            // still sends completion signals, and later calls count every tracked resource as
            // missed.
            if ((this._databaseConfig.Connections is null) || (!this._databaseConfig.Connections.Any()))
            {
                this._logger.LogWarning("SqlServerMonitorDataCollector: No SQL Server connections configured");
                return;
            }

            foreach (var connection in this._databaseConfig.Connections)
            {
                // A disabled connection is neither polled nor marked. Its previously tracked
                // resources therefore accumulate missed cycles and are eventually deleted.
                if (!connection.Enabled)
                {
                    continue;
                }

                connectionName = connection.Name;

                // Stop if cancelled
                if (stoppingToken.IsCancellationRequested)
                {
                    this._logger.LogWarning("Operation was canceled while processing SQL Server '{Name}'", connection.Name);
                    return;
                }

                // Taken before polling, so cadence is measured from poll start. With a 60 s
                // interval and a poll starting at t=0 that takes 5 s, a cycle at t=59 skips the
                // connection (59 < 60) and one at t=60 polls it.
                var startTs = DateTime.UtcNow;

                // Skip connections whose polling interval has not elapsed yet.
                if (this._lastProcessedTime.TryGetValue(connection.ConfigurationId, out var lastProcessed) && (startTs - lastProcessed) < this._globalIntervalTimeSpan)
                {
                    this._logger.LogTrace("SqlServerMonitorDataCollector: Skipping '{ConnectionName}' - interval not elapsed (last processed {LastProcessed})", connection.Name, lastProcessed);
                    // Resources of a skipped connection (SSIS ones carry "connection/folder/project")
                    // are not counted as missed this cycle.
                    foreach (var trackedKey in this._lastSeenResources.Keys.Where(k => string.Equals(k.ApplicationName, connection.Name, StringComparison.OrdinalIgnoreCase) || k.ApplicationName.StartsWith(connection.Name + "/", StringComparison.OrdinalIgnoreCase)))
                    {
                        // The key goes only into the bag, not through MarkResourceAsSeen, so its
                        // missed counter keeps its value and is simply not incremented this cycle.
                        // Matching is by name: an exact match, or a "name/" prefix for SSIS
                        // correlation ids.
                        seenThisCycle.Add(trackedKey);
                    }
                    continue;
                }
                else
                {
                    // If this throws, the timestamp below is not written and control jumps to the
                    // catch. That ends the loop, so later connections are not polled this cycle,
                    // but the finally block still runs.
                    await this.PollConnectionAsync(connection, writer, stoppingToken, seenThisCycle);

                    // Remember processing start time to maintain per-connection cadence.
                    this._lastProcessedTime[connection.ConfigurationId] = startTs;
                }
            }
        }
        catch (Exception ex)
        {
            // A single catch around the whole loop, so one connection's escaping exception stops
            // iteration for the rest of this cycle.
            this._logger.LogError(ex, "SqlServerMonitorDataCollector: Error processing SQL Server '{ConnectionName}'", connectionName);
        }
        finally
        {
            // The first completed cycle only announces that initial collection is done; it never
            // runs missing-resource processing. From the second cycle onward, missed counters
            // start moving.
            if (!this._initialCollectionComplete)
            {
                this._logger.LogInformation("SqlServerMonitorDataCollector: Initial collection complete, sending completion messages");
                this._initialCollectionComplete = true;

                // Send completion signal to all processors
                var completionTypes = new[]
                {
                    SourceType.SqlServerInstance,
                    SourceType.SqlServerSizeCheck,
                    SourceType.SqlServerBackup,
                    SourceType.SqlServerService,
                    SourceType.SqlServerLock,
                    SourceType.SqlServerJob,
                    SourceType.SqlServerStatement,
                    SourceType.SqlServerSSIS
                };

                foreach (var sourceType in completionTypes)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = sourceType,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = new SqlServerFullStateData 
                        { 
                            InitialCollectionComplete = true 
                        }
                    }, stoppingToken);
                }
            } 
            else
            {
                // Runs even when the loop returned early on cancellation or failed, using whatever
                // keys were gathered before that point.
                await this.ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Used when the instance is unreachable. It fills placeholder data for configured specific
    /// items and marks both those placeholders and the connection's already tracked resources as
    /// seen, so an outage does not push them toward deletion. It then writes one message per
    /// enabled check, all sharing the same stateData object that already holds the instance
    /// section.
    /// </summary>
    async Task SendUnavailableMessagesToProcessorsAsync(
        SqlServerSettings connection,
        SqlServerFullStateData stateData,
        TimeSpan resourceUpdateInterval,
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken stoppingToken)
    {
        if (connection.SizeCheck.Enabled)
        {
            // Passing null as discovered names turns every named configured size check into an
            // unavailable entry, because nothing can be confirmed without a connection.
            stateData.SqlServerSizeCheck =  new SqlServerSizeCheckData
            {
                UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.SizeCheck.SpecificSizeChecks?.Select(s => (s?.DatabaseName, s?.Description)),
                        null,
                    "Failed to evaluate SQL Size Check because there is no connection to the SQL Server")
            };

            // Placeholders are marked first, then every existing key of this category for the
            // connection. This keeps both configured names and previously discovered databases
            // alive during the outage.
            MarkPlaceholdersAsSeen(stateData.SqlServerSizeCheck.UnavailableSpecificResources, CategoryTypeService.SqlServerSizeChecks.Name, connection.Name, seenThisCycle);
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerSizeChecks.Name, connection.Name, seenThisCycle);
        }

        if (connection.Backup.Enabled)
        {
            stateData.SqlServerBackup = new SqlServerBackupData
            {
                UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.Backup.SpecificBackups?.Select(s => (s?.DatabaseName, s?.Description)),
                    null,
                    "Failed to evaluate SQL Backup because there is no connection to the SQL Server")
            };

            MarkPlaceholdersAsSeen(stateData.SqlServerBackup.UnavailableSpecificResources, CategoryTypeService.SqlServerBackups.Name, connection.Name, seenThisCycle);
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerBackups.Name, connection.Name, seenThisCycle);
        }

        if (connection.Job.Enabled)
        {
            stateData.SqlServerJob = new SqlServerJobData
            {
                UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.Job.SpecificJobs?.Select(s => (s?.JobName, s?.Description)),
                    null,
                    "Failed to evaluate SQL Job because there is no connection to the SQL Server")
            };

            MarkPlaceholdersAsSeen(stateData.SqlServerJob.UnavailableSpecificResources, CategoryTypeService.SqlServerJobs.Name, connection.Name, seenThisCycle);
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerJobs.Name, connection.Name, seenThisCycle);
        }

        if (connection.SSIS.Enabled)
        {
            // Only the SSIS instance key is marked here. Project and package keys use a
            // "connection/folder/project" application name, so the name-based helper would not
            // match them.
            MarkResourceAsSeen(new ResourceKeyForDeletion(Constants.SSISInstance, CategoryTypeService.SsisInstance.Name, connection.Name), seenThisCycle);
        }

        // Writes start only after all marking for the three specific-item categories and SSIS is
        // done. Agent, lock and statement keys are marked just before their own writes below.
        if (connection.SizeCheck.Enabled)
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerSizeCheck,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        if (connection.Backup.Enabled)
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerBackup,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        if (connection.Job.Enabled)
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerJob,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        // The agent, lock and statement sections of stateData stay unset here, so these messages
        // carry the instance data plus whatever placeholder sections were filled above.
        if (connection.Agent.Enabled)
        {
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerAgent.Name, connection.Name, seenThisCycle);
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerService,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        if (connection.Lock.Enabled)
        {
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerLocks.Name, connection.Name, seenThisCycle);
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerLock,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        // Statements are treated as enabled when at least one configured statement is enabled,
        // matching the condition PollConnectionAsync uses.
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            MarkTrackedResourcesAsSeen(CategoryTypeService.SqlServerStatements.Name, connection.Name, seenThisCycle);
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerStatement,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }

        if (connection.SSIS.Enabled)
        {
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.SqlServerSSIS,
                ResourceUpdateInterval = resourceUpdateInterval,
                SqlServerFullStateData = stateData
            }, stoppingToken);
        }
    }

    /// <summary>
    /// Polls a specific SQL Server connection for health checks (instance, size check, backup, agent, locks, jobs, statements, SSIS)
    /// </summary>
    public async Task PollConnectionAsync(
        SqlServerSettings connection,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // Every message written by this method references this same SqlServerFullStateData object,
        // whose sections are filled in as the checks run. Later messages therefore also carry the
        // sections of earlier checks.
        var sqlFullStateData = new MonitorUnionType
        {
            SqlServerFullStateData = new SqlServerFullStateData
            {
                ApplicationName = connection.Name,
                ConnectionString = connection.ConnectionString,
                Description = connection.Description
            }
        };

        _logger.LogDebug("SqlServerMonitorDataCollector: Polling SQL Server '{ConnectionName}'", connection.Name);

        // Health check - IsConnectionAvailable
        bool isAvailable;
        string? logText;
        // A thrown availability check is turned into an unavailable result whose log text carries
        // the exception message, so the instance message below is always written.
        try
        {
            (isAvailable, logText) = await _sqlServerHelper.CheckAvailabilityAsync(connection);
            _logger.LogDebug("SqlServerMonitorDataCollector: Connection '{ConnectionName}' availability: {IsAvailable}", 
                connection.Name, isAvailable);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerMonitorDataCollector: Error checking availability for '{ConnectionName}'", connection.Name);
            isAvailable = false;
            logText = "Error checking availability: " + ex.Message;
        }

        // The connection's configured Error value is passed through unchanged alongside the
        // availability result.
        sqlFullStateData.SqlServerFullStateData.SqlServerInstance = new SqlServerInstanceData
        {
            IsConnectionAvailable = isAvailable,
            IsConnectionAvailableLogText = logText,
            Error = connection.Error
        };

        // Written whether or not the server is reachable, so the instance resource is reported on
        // every poll.
        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.SqlServerInstance,
            ResourceUpdateInterval = this._globalIntervalTimeSpan,
            SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
        }, stoppingToken);

        // The instance key uses the connection name as both resource name and application name.
        MarkResourceAsSeen(new ResourceKeyForDeletion(connection.Name, CategoryTypeService.SqlServerInstance.Name, connection.Name), seenThisCycle);

        // There is no point in performing other actions unless we have an instance
        if (!isAvailable)
        {
            _logger.LogWarning("SqlServerMonitorDataCollector: SQL Server '{ConnectionName}' connection unavailable - {LogText}", 
                connection.Name, logText);

            // Send "unavailable" messages to all processors so they can mark entities as unavailable
            await SendUnavailableMessagesToProcessorsAsync(connection, sqlFullStateData.SqlServerFullStateData, this._globalIntervalTimeSpan, writer, seenThisCycle, stoppingToken);

            return; // Don't check other services if instance is unavailable
        }

        // SizeCheck - List database sizes and growth
        if (connection.SizeCheck.Enabled)
        {
            try
            {
                _logger.LogDebug("SqlServerMonitorDataCollector: Collecting size check data for '{ConnectionName}'", connection.Name);

                // Each check has its own try/catch. A failure here logs and continues with the
                // next check, and any resources of this check not yet marked count as missed this
                // cycle.
                var databases = _sqlServerHelper.ListDatabases(connection.ConnectionString);
                _logger.LogDebug("SqlServerMonitorDataCollector: Found {DatabaseCount} databases on '{ConnectionName}'", 
                    databases.Count, connection.Name);

                sqlFullStateData.SqlServerFullStateData.SqlServerSizeCheck = new SqlServerSizeCheckData
                {
                    Databases = databases,
                    HasDatabaseErrors = false
                };

                var sizeCheckData = sqlFullStateData.SqlServerFullStateData.SqlServerSizeCheck;

                // Only configured names absent from the discovered set become placeholders. For
                // example, configured "Sales" and "HR" against discovered "sales" and "Stock"
                // yields only "HR", because the set ignores case.
                sizeCheckData.UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.SizeCheck.SpecificSizeChecks?.Select(s => (s?.DatabaseName, s?.Description)),
                    databases.Where(d => !string.IsNullOrWhiteSpace(d?.Name)).Select(d => d.Name!).ToHashSet(StringComparer.OrdinalIgnoreCase),
                    "This specifically monitored database was not found in the list of currently available databases on the target SQL instance. Check spelling and access rights.");

                MarkPlaceholdersAsSeen(sizeCheckData.UnavailableSpecificResources, CategoryTypeService.SqlServerSizeChecks.Name, connection.Name, seenThisCycle);

                // Send one message per database (database-level resources with full context)
                foreach (var db in databases)
                {
                    // Each of the N databases produces one write, and every write carries the
                    // whole shared state rather than a single database.
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerSizeCheck,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                    
                    // Track for deletion - name only
                    MarkResourceAsSeen(new ResourceKeyForDeletion(db.Name, CategoryTypeService.SqlServerSizeChecks.Name, connection.Name), seenThisCycle);
                }

                // When no database was found but placeholders exist, one message is still sent so
                // the placeholders reach the processor. If neither exists, nothing is written for
                // size checks.
                if (databases.Count == 0 && sizeCheckData.UnavailableSpecificResources.Count > 0)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerSizeCheck,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting size check data for '{ConnectionName}'", connection.Name);
            }
        }

        // Backup - List recent backup history
        if (connection.Backup.Enabled)
        {
            try
            {
                _logger.LogDebug("SqlServerMonitorDataCollector: Collecting backup data for '{ConnectionName}'", connection.Name);

                // Same pattern as size checks: placeholders for configured backups that were not
                // listed, one message per backup, and a lone message if only placeholders exist.
                var backups = _sqlServerHelper.ListBackups(connection.ConnectionString);

                _logger.LogDebug("SqlServerMonitorDataCollector: Found {BackupCount} backups on '{ConnectionName}'", 
                    backups.Count, connection.Name);

                sqlFullStateData.SqlServerFullStateData.SqlServerBackup = new SqlServerBackupData
                {
                    Backups = backups
                };

                var backupData = sqlFullStateData.SqlServerFullStateData.SqlServerBackup;

                backupData.UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.Backup.SpecificBackups?.Select(s => (s?.DatabaseName, s?.Description)),
                    backups.Where(b => !string.IsNullOrWhiteSpace(b?.Name)).Select(b => b.Name!).ToHashSet(StringComparer.OrdinalIgnoreCase),
                    "This specifically monitored backup was not found in the list of currently available backups on the target SQL instance. Check spelling and access rights.");

                MarkPlaceholdersAsSeen(backupData.UnavailableSpecificResources, CategoryTypeService.SqlServerBackups.Name, connection.Name, seenThisCycle);

                // Send one message per backup (backup-level resources with full context)
                foreach (var backup in backups)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerBackup,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                    
                    // Track for deletion - name only
                    MarkResourceAsSeen(new ResourceKeyForDeletion(backup.Name, CategoryTypeService.SqlServerBackups.Name, connection.Name), seenThisCycle);
                }

                if (backups.Count == 0 && backupData.UnavailableSpecificResources.Count > 0)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerBackup,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting backup data for '{ConnectionName}'", connection.Name);
            }
        }

        // SQL Server Agent Service
        if (connection.Agent.Enabled)
        {
            try
            {
                // No specific-item placeholders exist for the agent service; exactly one message
                // is written when listing succeeds.
                var services = _sqlServerHelper.ListServices(connection.ConnectionString);

                sqlFullStateData.SqlServerFullStateData.SqlServerService = new SqlServerServiceData
                {
                    Services = services,
                    HasServiceErrors = false
                };

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.SqlServerService,
                    ResourceUpdateInterval = this._globalIntervalTimeSpan,
                    SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                }, stoppingToken);

                // Track Agent for deletion - name only
                var agentService = services.FirstOrDefault(s => s.Name.StartsWith("SQL Server Agent ("));
                var agentName = agentService?.Name ?? Constants.SqlServerAgent;
                MarkResourceAsSeen(new ResourceKeyForDeletion(agentName, CategoryTypeService.SqlServerAgent.Name, connection.Name), seenThisCycle);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting service data for '{ConnectionName}'", connection.Name);
            }
        }

        // Lock activity - Max lock wait time
        if (connection.Lock.Enabled)
        {
            try
            {
                // Lock monitoring reports one value per connection, tracked under the single
                // Constants.SqlBlocking key.
                var maxLockMs = _sqlServerHelper.GetMaxLockWaitTime(connection.ConnectionString);

                sqlFullStateData.SqlServerFullStateData.SqlServerLock = new SqlServerLockData
                {
                    MaxLockWaitTime = maxLockMs,
                    HasBlockingErrors = false
                };

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.SqlServerLock,
                    ResourceUpdateInterval = this._globalIntervalTimeSpan,
                    SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                }, stoppingToken);

                // Track for deletion - name only
                MarkResourceAsSeen(new ResourceKeyForDeletion(Constants.SqlBlocking, CategoryTypeService.SqlServerLocks.Name, connection.Name), seenThisCycle);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting lock data for '{ConnectionName}'", connection.Name);
            }
        }

        // SQL Server Agent Jobs
        if (connection.Job.Enabled)
        {
            try
            {
                _logger.LogDebug("SqlServerMonitorDataCollector: Collecting job data for '{ConnectionName}'", connection.Name);

                // The error flag from the helper is stored as-is in HasJobErrors, while size-check
                // and service data always set their error flags to false.
                var (jobs, hasJobErrors) = _sqlServerHelper.GetJobs(connection);

                _logger.LogDebug("SqlServerMonitorDataCollector: Found {JobCount} jobs on '{ConnectionName}' (HasErrors: {HasErrors})", 
                    jobs.Count, connection.Name, hasJobErrors);

                sqlFullStateData.SqlServerFullStateData.SqlServerJob = new SqlServerJobData
                {
                    Jobs = jobs,
                    HasJobErrors = hasJobErrors
                };

                var jobData = sqlFullStateData.SqlServerFullStateData.SqlServerJob;

                // Matching against job names ignores case, like the database and backup checks.
                jobData.UnavailableSpecificResources = BuildUnavailableSpecifics(
                    connection.Job.SpecificJobs?.Select(s => (s?.JobName, s?.Description)),
                    jobs.Where(j => !string.IsNullOrWhiteSpace(j?.Name)).Select(j => j.Name!).ToHashSet(StringComparer.OrdinalIgnoreCase),
                    "This specifically monitored job was not found in the list of currently available jobs on the target SQL instance. Check spelling and access rights.");

                MarkPlaceholdersAsSeen(jobData.UnavailableSpecificResources, CategoryTypeService.SqlServerJobs.Name, connection.Name, seenThisCycle);

                // Send one message per job (job-level resources with full context)
                foreach (var job in jobs)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerJob,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                    
                    // Track for deletion - name only
                    MarkResourceAsSeen(new ResourceKeyForDeletion(job.Name, CategoryTypeService.SqlServerJobs.Name, connection.Name), seenThisCycle);
                }

                if (jobs.Count == 0 && jobData.UnavailableSpecificResources.Count > 0)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerJob,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting job data for '{ConnectionName}'", connection.Name);
            }
        }

        // SQL Statements
        if (connection.SqlStatements.Any(s => s.Enabled))
        {
            try
            {
                _logger.LogDebug("SqlServerMonitorDataCollector: Executing SQL statements for '{ConnectionName}'", connection.Name);

                // Statements get no placeholders. Each result is tracked under its statement's
                // DisplayName, so renaming a statement leaves the old key to be deleted after the
                // threshold.
                var sqlStatementResults = await _sqlServerHelper.ExecuteSqlStatementsAsync(connection);

                _logger.LogDebug("SqlServerMonitorDataCollector: Executed {StatementCount} SQL statements on '{ConnectionName}'", 
                    sqlStatementResults.Count, connection.Name);

                sqlFullStateData.SqlServerFullStateData.SqlServerStatement = new SqlServerStatementData
                {
                    SqlStatements = sqlStatementResults
                };

                // Send one message per SQL statement (statement-level resources with full context)
                foreach (var sqlStatement in sqlStatementResults)
                {
                    await writer.WriteAsync(new MonitorUnionType
                    {
                        Type = SourceType.SqlServerStatement,
                        ResourceUpdateInterval = this._globalIntervalTimeSpan,
                        SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                    }, stoppingToken);
                    
                    // Track for deletion - name only
                    MarkResourceAsSeen(new ResourceKeyForDeletion(sqlStatement.Statement.DisplayName, CategoryTypeService.SqlServerStatements.Name, connection.Name), seenThisCycle);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error executing SQL statements for '{ConnectionName}'", connection.Name);
            }
        }

        // SSIS - collect catalog folders, projects and packages
        if (connection.SSIS.Enabled)
        {
            try
            {
                _logger.LogDebug("SqlServerMonitorDataCollector: Collecting SSIS data for '{ConnectionName}'", connection.Name);

                // The SSIS instance key is marked below even when the catalog itself reports no
                // connection, so the instance resource survives an SSIS-only outage.
                var ssisState = await _sqlServerHelper.GetSSISStateAsync(connection);

                var folderCount = ssisState.Folders?.Count ?? 0;
                // Counts are only for logging; a null folder list gives 0 folders and 0 projects.
                var projectCount = ssisState.Folders?.Sum(f => f.Projects.Count) ?? 0;
                _logger.LogDebug("SqlServerMonitorDataCollector: Found {FolderCount} SSIS folders with {ProjectCount} projects on '{ConnectionName}'",
                    folderCount, projectCount, connection.Name);

                sqlFullStateData.SqlServerFullStateData.SqlServerSSIS = new SqlServerSSISData
                {
                    SSIS = ssisState
                };

                // Track SSIS instance-level resource for deletion
                MarkResourceAsSeen(new ResourceKeyForDeletion(Constants.SSISInstance, CategoryTypeService.SsisInstance.Name, connection.Name), seenThisCycle);

                // Track SSIS project-level and package-level resources for deletion (only when connected and folders found)
                if (ssisState.IsConnectionAvailable && ssisState.Folders != null)
                {
                    foreach (var folder in ssisState.Folders)
                    {
                        foreach (var project in folder.Projects)
                        {
                            // Project and package keys use this id as their application name. For
                            // connection "Prod", folder "ETL" and project "Load", it is
                            // "Prod/ETL/Load", which the skip logic in CollectConnectionsAsync
                            // matches by the "Prod/" prefix.
                            string ssisCorrelationId = $"{connection.Name}/{folder.Name}/{project.Name}";

                            // Track project-level resource for deletion - name only
                            MarkResourceAsSeen(new ResourceKeyForDeletion(project.Name, CategoryTypeService.SsisProject.Name, ssisCorrelationId), seenThisCycle);

                            foreach (var package in project.Packages)
                            {
                                // Track package-level resource for deletion - name only
                                string categoryType = package.EntryPoint ? CategoryTypeService.SsisEntryPointPackage.Name : CategoryTypeService.SsisPackage.Name;
                                MarkResourceAsSeen(new ResourceKeyForDeletion(package.Name, categoryType, ssisCorrelationId), seenThisCycle);
                            }
                        }
                    }
                }

                // Track configured SSIS projects or packages not found in the catalog - project and package correlation ids
                if (ssisState.IsConnectionAvailable)
                {
                    var unavailableSsisResources = BuildSsisUnavailableSpecifics(connection, ssisState);

                    sqlFullStateData.SqlServerFullStateData.SqlServerSSIS.UnavailableSpecificResources = unavailableSsisResources;

                    foreach (var unavailableResource in unavailableSsisResources)
                    {
                        string ssisCorrelationId = $"{connection.Name}/{unavailableResource.FolderName}/{unavailableResource.ProjectName}";
                        // A missing configured package is always keyed as SsisPackage, never as
                        // SsisEntryPointPackage, because the configuration does not say which kind
                        // it is.
                        string categoryType = unavailableResource.IsProject
                            ? CategoryTypeService.SsisProject.Name
                            : CategoryTypeService.SsisPackage.Name;

                        MarkResourceAsSeen(new ResourceKeyForDeletion(unavailableResource.Name, categoryType, ssisCorrelationId), seenThisCycle);
                    }
                }

                // Unlike the other checks, SSIS sends exactly one message per connection, after
                // all of its keys are marked.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.SqlServerSSIS,
                    ResourceUpdateInterval = this._globalIntervalTimeSpan,
                    SqlServerFullStateData = sqlFullStateData.SqlServerFullStateData
                }, stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerMonitorDataCollector: Error collecting SSIS data for '{ConnectionName}'", connection.Name);
            }
        }

        _logger.LogDebug("SqlServerMonitorDataCollector: Completed polling SQL Server '{ConnectionName}'", connection.Name);
    }

    /// <summary>
    /// Adds the key to this cycle's bag and sets its missed counter to 0, inserting it if absent.
    /// This is how a resource enters deletion tracking and how a returning resource stops being
    /// counted down.
    /// </summary>
    void MarkResourceAsSeen(ResourceKeyForDeletion resourceKey, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // Track this resource as seen this cycle (resource deletion detection)
        seenThisCycle.Add(resourceKey);

        // Update tracking
        _lastSeenResources.AddOrUpdate(resourceKey, 0, (_, _) => 0);     // Reset missing counter
    }

    /// <summary>
    /// Returns one entry per configured name not found in discoveredNames. A null configuration
    /// gives an empty list, and blank names are skipped. A null discovered set makes every named
    /// entry unavailable. A name configured twice and not found yields two entries. Case handling
    /// comes from the comparer of the set the caller passes.
    /// </summary>
    static List<UnavailableResourceData> BuildUnavailableSpecifics(IEnumerable<(string? Name, string? Description)>? configuredEntries, HashSet<string>? discoveredNames, string logText)
    {
        var specifics = new List<UnavailableResourceData>();

        if (configuredEntries is null)
        {
            return specifics;
        }

        foreach (var (name, description) in configuredEntries)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            if (discoveredNames is not null && discoveredNames.Contains(name))
            {
                continue;
            }

            specifics.Add(new UnavailableResourceData
            {
                Name = name,
                LogText = logText,
                Description = description
            });
        }

        return specifics;
    }

    /// <summary>
    /// Keys each placeholder under the connection name and category. A configured item that does
    /// not exist therefore stays tracked and is not deleted while it remains configured.
    /// </summary>
    void MarkPlaceholdersAsSeen(IEnumerable<UnavailableResourceData> placeholders, string categoryTypeName, string connectionName, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        foreach (var placeholder in placeholders)
        {
            _logger.LogTrace("SqlServerMonitorDataCollector: Tracking placeholder '{ResourceName}' ({CategoryType}) for '{ConnectionName}'", placeholder.Name, categoryTypeName, connectionName);
            MarkResourceAsSeen(new ResourceKeyForDeletion(placeholder.Name, categoryTypeName, connectionName), seenThisCycle);
        }
    }

    /// <summary>
    /// Resets every tracked key of one category whose application name equals the connection name,
    /// ignoring case. The Keys property returns a snapshot, so updating entries during the loop is
    /// allowed.
    /// </summary>
    void MarkTrackedResourcesAsSeen(string categoryTypeName, string connectionName, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        foreach (var trackedKey in _lastSeenResources.Keys)
        {
            if (string.Equals(trackedKey.CategoryType, categoryTypeName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(trackedKey.ApplicationName, connectionName, StringComparison.OrdinalIgnoreCase))
            {
                MarkResourceAsSeen(trackedKey, seenThisCycle);
            }
        }
    }

    /// <summary>
    /// Builds unavailable SSIS resources by comparing configured projects/packages against what was found in the SSIS catalog.
    /// </summary>
    public static List<UnavailableSsisResourceData> BuildSsisUnavailableSpecifics(Settings.Database.SqlServer.SqlServerSettings connection, SSISState ssisState)
    {
        var unavailable = new List<UnavailableSsisResourceData>();
        var configuredProjects = connection.SSIS?.SSISProjects;

        if (configuredProjects is null)
        {
            return unavailable;
        }

        foreach (var projectSettings in configuredProjects)
        {
            if (projectSettings is null || projectSettings.Enabled == false || string.IsNullOrWhiteSpace(projectSettings.ProjectName) || string.IsNullOrWhiteSpace(projectSettings.FolderName))
            {
                continue;
            }

            // Packages that are null, disabled or unnamed are dropped before comparison, so they
            // never produce placeholders.
            var configuredPackages = (projectSettings.Packages ?? []).Where(p => p is not null && p.Enabled && !string.IsNullOrWhiteSpace(p.PackageName)).ToList();

            var foundProject = (ssisState.Folders ?? [])
                .Where(f => string.Equals(f.Name, projectSettings.FolderName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(f => f.Projects)
                .FirstOrDefault(p => string.Equals(p.Name, projectSettings.ProjectName, StringComparison.OrdinalIgnoreCase));

            if (foundProject is null)
            {
                // Only the project entry carries the configured description; package entries leave
                // Description unset.
                unavailable.Add(new UnavailableSsisResourceData
                {
                    FolderName = projectSettings.FolderName,
                    ProjectName = projectSettings.ProjectName,
                    Name = projectSettings.ProjectName,
                    IsProject = true,
                    Description = projectSettings.Description,
                    LogText = "This specifically monitored SSIS project was not found in the SSIS catalog on the target SQL instance. Check spelling and access rights."
                });

                foreach (var packageSettings in configuredPackages)
                {
                    unavailable.Add(new UnavailableSsisResourceData
                    {
                        FolderName = projectSettings.FolderName,
                        ProjectName = projectSettings.ProjectName,
                        Name = packageSettings.PackageName,
                        IsProject = false,
                        LogText = "This specifically monitored SSIS package was not found in the SSIS catalog on the target SQL instance. Check spelling and access rights."
                    });
                }

                continue;
            }

            foreach (var packageSettings in configuredPackages)
            {
                var foundPackageExists = foundProject.Packages.Any(p => string.Equals(p.Name, packageSettings.PackageName, StringComparison.OrdinalIgnoreCase));

                if (!foundPackageExists)
                {
                    unavailable.Add(new UnavailableSsisResourceData
                    {
                        FolderName = projectSettings.FolderName,
                        ProjectName = projectSettings.ProjectName,
                        Name = packageSettings.PackageName,
                        IsProject = false,
                        LogText = "This specifically monitored SSIS package was not found in the SSIS catalog on the target SQL instance. Check spelling and access rights."
                    });
                }
            }
        }

        return unavailable;
    }

    /// <summary>
    /// Processes resources that have not been seen this cycle. After the threshold is reached
    /// (DELETION_THRESHOLD cycles), sends a MonitorUnionType message with Delete=true and removes the resource from tracking.
    /// </summary>
    /// <param name="writer">Channel writer for sending data</param>
    /// <param name="seenThisCycle">Resources seen in current collection cycle</param>
    /// <param name="ct">Cancellation token</param>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle, CancellationToken ct)
    {
        var missingResources = new List<ResourceKeyForDeletion>();
        // Built with the same case-insensitive comparer as the dictionary, so a key differing only
        // in letter case counts as seen.
        var seenThisCycleSet = new HashSet<ResourceKeyForDeletion>(seenThisCycle, ResourceKeyForDeletionIgnoreCaseComparer.Instance);

        // Find resources that were seen before but not this cycle
        foreach (var (trackedResource, missingCount) in _lastSeenResources.ToArray())
        {
            if (!seenThisCycleSet.Contains(trackedResource))
            {
                // Increment missing counter
                var newCount = _lastSeenResources.AddOrUpdate(
                    trackedResource,
                    1,
                    (_, oldCount) => oldCount + 1);

                // A key at or above the threshold is added again on every later miss. That matters
                // only if its deletion message failed, in which case it is retried each cycle.
                if (newCount >= DELETION_THRESHOLD)
                {
                    // Threshold reached, mark for deletion
                    missingResources.Add(trackedResource);
                    _logger.LogInformation(
                        "SqlServer: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        trackedResource, newCount);
                }
                else
                {
                    // Not yet at threshold, just log
                    _logger.LogDebug(
                        "SqlServer: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        trackedResource, newCount, DELETION_THRESHOLD);
                }
            }
        }

        // Process deletions: send a single MonitorUnionType with Delete=true per missing resource
        foreach (var key in missingResources)
        {
            // Each deletion has its own try/catch. A failed write, or an unknown category throwing
            // from GetSourceTypeFromCategory, leaves the key tracked, and the other deletions
            // still go out.
            try
            {
                _logger.LogInformation(
                    "SQL Server: Sending deletion message for '{ResourceName}','{CategoryType}','{ApplicationName}' ",
                    key.ResourceName, key.CategoryType, key.ApplicationName);

                // Determine the correct SourceType from the resource category
                var sourceType = GetSourceTypeFromCategory(key.CategoryType);

                // The delete message carries only the key fields and Delete=true. Processors must
                // identify the entity from ApplicationName, ResourceName and ResourceCategoryType
                // alone.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = sourceType,
                    ResourceUpdateInterval = this._globalIntervalTimeSpan,
                    SqlServerFullStateData = new SqlServerFullStateData
                    {
                        Delete = true,
                        ApplicationName = key.ApplicationName,
                        ResourceName = key.ResourceName,
                        ResourceCategoryType = key.CategoryType
                    }
                }, ct);

                // Removed only after the write succeeded. If the resource shows up again,
                // MarkResourceAsSeen re-adds it with a count of 0.
                _lastSeenResources.TryRemove(key, out _);

                _logger.LogDebug(
                    "SQL Server: Removed '{Key}' from tracking dictionary after deletion",
                    key);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "SQL Server: Error sending deletion message for resource '{Key}'",
                    key);
            }
        }
    }

    /// <summary>
    /// Replaces the settings used by the next cycle. Clearing the poll times makes every enabled
    /// connection poll on that cycle. The first-cycle flag and the missed counters are kept.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("SqlServerMonitorDataCollector: Reloading configuration");

        _databaseConfig = settings.Monitoring!;
        AgentHelper.MergeDuplicateDescriptions(settings.Monitoring!);

        // Reset tracking dictionaries on config reload
        _lastProcessedTime.Clear();

        // Reset the interval from the reloaded configuration
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(this._databaseConfig.IntervalInSeconds);

        // Don't clear _lastSeenResources - we want to preserve deletion tracking
        // Resources that are removed from config will be treated as "not seen" and deleted after threshold

        var connectionCount = this._databaseConfig?.Connections?.Count(c => c.Enabled) ?? 0;
        _logger.LogInformation("SqlServerMonitorDataCollector: Configuration reloaded - {ConnectionCount} enabled connections",
            connectionCount);
    }

    /// <summary>
    /// DateTime.MinValue makes the elapsed time exceed any interval, so the connection with this
    /// ConfigurationId is polled on the next cycle.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        _lastProcessedTime[Id] = DateTime.MinValue;
    }

    /// <summary>
    /// Maps a CategoryTypeService category name back to the corresponding SourceType enum for resource deletion.
    /// </summary>
    /// <param name="categoryType">The CategoryType string (from ResourceKeyForDeletion.CategoryType)</param>
    /// <returns>The SourceType enum value that corresponds to this CategoryType</returns>
    /// <exception cref="ArgumentException">Thrown when CategoryType is not recognized</exception>
    public SourceType GetSourceTypeFromCategory(string categoryType)
    {
        // Translates a tracked key's category back to the processor type for its delete message.
        // All four SSIS categories map to SqlServerSSIS, and the agent category maps to
        // SqlServerService. The comparisons are exact and case-sensitive. Anything unmatched
        // throws ArgumentException, which ProcessMissingResourcesAsync catches per key.
        return categoryType switch
        {
            var type when type == CategoryTypeService.SqlServerInstance.Name => SourceType.SqlServerInstance,
            var type when type == CategoryTypeService.SqlServerSizeChecks.Name => SourceType.SqlServerSizeCheck,
            var type when type == CategoryTypeService.SqlServerBackups.Name => SourceType.SqlServerBackup,
            var type when type == CategoryTypeService.SqlServerAgent.Name => SourceType.SqlServerService,
            var type when type == CategoryTypeService.SqlServerLocks.Name => SourceType.SqlServerLock,
            var type when type == CategoryTypeService.SqlServerJobs.Name => SourceType.SqlServerJob,
            var type when type == CategoryTypeService.SqlServerStatements.Name => SourceType.SqlServerStatement,
            var type when type == CategoryTypeService.SsisInstance.Name => SourceType.SqlServerSSIS,
            var type when type == CategoryTypeService.SsisProject.Name => SourceType.SqlServerSSIS,
            var type when type == CategoryTypeService.SsisPackage.Name => SourceType.SqlServerSSIS,
            var type when type == CategoryTypeService.SsisEntryPointPackage.Name => SourceType.SqlServerSSIS,
            _ => throw new ArgumentException($"Unknown category type: {categoryType}")
        };
    }
}
