/*
 * Turns SQL Server state messages into one dashboard resource per database backup and keeps them
 * in Resources. Each resource is keyed by database name, connection name and the backup category.
 * ProcessAsync routes each message: an initial-collection marker sets the completion flag, a
 * delete message removes one named resource, and any other state data goes to ProcessBackups.
 * ProcessBackups looks up the connection's current settings on every call, grades each backup's
 * age against warning and error time spans, then adds Unavailable placeholders for configured
 * databases the scan did not return. All writes pass through AddOrUpdate, so a later message for
 * the same key replaces the earlier resource rather than adding another.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

/// <summary>
/// Processor for SQL Server backup monitoring data from SqlServerFullStateData.
/// Converts backup information to Resources for dashboard display based on configured thresholds.
/// </summary>
public class SqlServerBackupProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    #region Fields

    /// <summary>
    /// Case-insensitive ordinal comparison used for every name match in this class: connection
    /// lookup, specific-backup override, resource keys and deletion.
    /// </summary>
    private static readonly StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

    private readonly ILogger<SqlServerBackupProcessor> _logger;
    /// <summary>
    /// An options monitor rather than a snapshot, so ProcessBackups reads CurrentValue per message
    /// and settings edits take effect on the next message.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
    /// <summary>
    /// Fixed at construction; every resource this processor creates or deletes carries this
    /// category, which keeps its entries apart from other categories that reuse the same names.
    /// </summary>
    private readonly int _categoryId;

    public SourceType HandledType => SourceType.SqlServerBackup;
    /// <summary>
    /// Set to true only in ProcessAsync when the initial-collection marker arrives; this class
    /// never sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; } = false;

    /// <summary>
    /// Gets the resource collection containing processed backup monitoring data.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerBackupProcessor"/> class.
    /// </summary>
    /// <param name="options">Agent settings containing monitoring configuration.</param>
    /// <param name="logger">Logger instance for diagnostic information.</param>
    public SqlServerBackupProcessor(
        IOptionsMonitor<AgentSettingsModel> options,
        ILogger<SqlServerBackupProcessor> logger)
    {
        _logger = logger;
        _agentSettings = options;
        _categoryId = CategoryTypeService.SqlServerBackups.CategoryId;
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Processes SQL Server backup monitoring messages and converts them to resources.
    /// </summary>
    /// <param name="message">The monitoring message containing SQL Server backup data.</param>
    /// <param name="token">Cancellation token for the processing operation.</param>
    /// <returns>A completed task.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Every failure is logged and swallowed, and a completed task is returned either way; the
        // cancellation token is not read.
        try
        {
            _logger.LogTrace("SqlServerBackupProcessor: Processing message of type {Type}", message.Type);

            // Case order matters: a message flagged both InitialCollectionComplete and Delete is
            // treated only as the marker, and a Delete message never reaches ProcessBackups. A
            // null SqlServerFullStateData fails all three cases and falls to default.
            switch (message.SqlServerFullStateData)
            {
                case { InitialCollectionComplete: true }:
                    _logger.LogInformation("SqlServerBackupProcessor: Initial collection complete - {ResourceCount} backup resources", Resources.Count);
                    InitialProsessingComplete = true;
                    break;

                case { Delete: true }:
                    _logger.LogDebug("SqlServerBackupProcessor: Deleting backup resource for '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);
                    HandleDeletion(message.SqlServerFullStateData);
                    break;

                // Reaching here means neither flag is set; the null guard keeps messages without
                // state data out of ProcessBackups.
                case var fullStateData when fullStateData != null:
                    _logger.LogTrace("SqlServerBackupProcessor: Processing backup data for '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);

                    // Process at runtime to pick up configuration changes
                    ProcessBackups(message.SqlServerFullStateData);
                    break;

                default:
                    _logger.LogTrace("SqlServerBackupProcessor: Ignoring message type {Type}", message.Type);
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerBackupProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Processes backup data from SqlServerFullStateData.
    /// </summary>
    private void ProcessBackups(SqlServerFullStateData fullStateData)
    {
        try
        {
            if (fullStateData == null)
            {
                _logger.LogTrace("SqlServerBackupProcessor: fullStateData is null, skipping");
                return;
            }

            var connectionName = fullStateData.ApplicationName;
            _logger.LogTrace("SqlServerBackupProcessor: Processing backups for connection '{ConnectionName}'", connectionName);

            // Settings are matched by the message's ApplicationName; when no connection matches,
            // the message is dropped and resources from earlier messages stay as they were.
            var monitoringConfig = GetConnectionSettings(connectionName);
            if (monitoringConfig == null)
            {
                _logger.LogWarning("SqlServerBackupProcessor: Connection settings not found for: {ConnectionName}", connectionName);
                return;
            }

            // A null SqlServerInstance does not match this pattern, so grading goes ahead; only an
            // explicit false flag takes the placeholder path.
            if (fullStateData.SqlServerInstance is { IsConnectionAvailable: false })
            {
                // The connection was unavailable for this scan. Render one MonitorLibrary placeholder
                // (StatusCode=Unavailable, LogText=IsConnectionAvailableLogText) per SpecificBackup we
                // were asked to monitor. No "wildcard" placeholder is needed: when BackupFilter is null
                // the runner derives unavailable resources from Monitoring.Connections[].Backups.SpecificBackups.
                var unavailableResources = fullStateData.SqlServerBackup?.UnavailableSpecificResources ?? [];
                _logger.LogWarning("SqlServerBackupProcessor: Connection unavailable for '{ConnectionName}' - rendering {Count} specific backup placeholders", connectionName, unavailableResources.Count);

                // Graded resources from earlier scans are left in place here; only a placeholder
                // with the same name, category and application replaces an existing entry.
                foreach (var placeholder in unavailableResources)
                {
                    AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
                }

                // Returns before grading, so backup rows in this message are not read while the
                // connection is down.
                return;
            }

            var backupData = fullStateData.SqlServerBackup;
            if (backupData == null)
            {
                _logger.LogTrace("SqlServerBackupProcessor: No backup data available for '{ConnectionName}'", connectionName);
                return;
            }

            _logger.LogTrace("SqlServerBackupProcessor: Processing {BackupCount} backups for '{ConnectionName}'",
                backupData.Backups.Count, connectionName);

            // Captured once so every backup in the message is graded against the same local-time
            // instant.
            var timeNow = DateTime.Now;

            // Process each backup with specificBackups override logic (decoupling)
            foreach (var backup in backupData.Backups)
            {
                _logger.LogTrace("SqlServerBackupProcessor: Evaluating backup '{BackupName}' for '{ConnectionName}'", backup.Name, connectionName);

                // Override lookup by database name, case-insensitive; if the list names a database
                // twice, the first matching entry wins.
                var specificBackup = monitoringConfig.Backup.SpecificBackups.FirstOrDefault(t => _comparer.Equals(t.DatabaseName, backup.Name));
                // Each span falls back on its own: when there is no matching entry or that entry
                // leaves the value null, the connection-level span is used, so an entry may
                // override only the error span. Both are strings, parsed below.
                var warningTimeSpan = specificBackup?.WarningTimeSpan ?? monitoringConfig.Backup.WarningTimeSpan;
                var errorTimeSpan = specificBackup?.ErrorTimeSpan ?? monitoringConfig.Backup.ErrorTimeSpan;

                // Starts as Ok with empty text; a backup newer than both thresholds keeps this
                // unchanged.
                var resource = new Resource
                {
                    Name = backup.Name,
                    CategoryId = _categoryId,
                    Application = connectionName,
                    ApplicationDescription = fullStateData.Description,
                    LogText = string.Empty,
                    StatusCode = ResourceStatusCodeDto.Ok
                };

                if (backup.LastBackupDateTime.HasValue)
                {
                    _logger.LogTrace("SqlServerBackupProcessor: Backup '{BackupName}' last backup at {LastBackup}", backup.Name, backup.LastBackupDateTime.Value);

                    // Validate time spans before evaluation
                    if (!TimeSpan.TryParse(warningTimeSpan, out TimeSpan warningTimeSpanValue))
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Unavailable;
                        resource.LogText = "The Warning Time '" + warningTimeSpan + "' is not in a Time Span format. Outdated backup can not be evaluated";
                        _logger.LogWarning("SqlServerBackupProcessor: Invalid warning time span '{WarningTimeSpan}' for backup '{BackupName}'", warningTimeSpan, backup.Name);
                    }
                    else if (!TimeSpan.TryParse(errorTimeSpan, out TimeSpan errorTimeSpanValue))
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Unavailable;
                        resource.LogText = "The Error Time '" + errorTimeSpan + "' is not in a Time Span format. Outdated backup can not be evaluated";
                        _logger.LogWarning("SqlServerBackupProcessor: Invalid error time span '{ErrorTimeSpan}' for backup '{BackupName}'", errorTimeSpan, backup.Name);
                    }
                    else
                    {
                        var lastBackupDateTime = backup.LastBackupDateTime.Value;
                        // Error is tested before warning so the more severe status wins. Example:
                        // warning "1.00:00:00" (one day) and error "2.00:00:00"; a backup taken 36
                        // hours ago is older than now minus one day but not older than now minus
                        // two days, so it is graded Warning, while one taken 50 hours ago is
                        // Error.
                        if (lastBackupDateTime < timeNow.Subtract(errorTimeSpanValue))
                        {
                            resource.StatusCode = ResourceStatusCodeDto.Error;
                            resource.LogText = @$"Outdated backup error: The last full database backup was taken at '{lastBackupDateTime:yyyy-MM-dd HH:mm:ss}'";
                        }
                        else if (lastBackupDateTime < timeNow.Subtract(warningTimeSpanValue))
                        {
                            resource.StatusCode = ResourceStatusCodeDto.Warning;
                            resource.LogText = @$"Outdated backup warning: The last full database backup was taken at '{lastBackupDateTime:yyyy-MM-dd HH:mm:ss}'";
                        }
                    }
                }
                else
                {
                    _logger.LogTrace("SqlServerBackupProcessor: Backup '{BackupName}' has never been taken, created at {Created}", backup.Name, backup.Created);

                    // With no backup, age is measured from the database's creation time. Unlike
                    // the branch above, an unparsable span is not reported; its check is skipped,
                    // and if neither parses the resource stays Ok with the waiting text. Example:
                    // created three days ago with a two-day error span gives Error.
                    if (TimeSpan.TryParse(errorTimeSpan, out var errorTimeSpanValue) && backup.Created.Add(errorTimeSpanValue) < timeNow)
                    {
                        resource.LogText = $"A backup has never been taken. The database was created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                        resource.StatusCode = ResourceStatusCodeDto.Error;
                    }
                    else if (TimeSpan.TryParse(warningTimeSpan, out var warningTimeSpanValue) && backup.Created.Add(warningTimeSpanValue) < timeNow)
                    {
                        resource.LogText = $"A backup has never been taken. The database was created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                        resource.StatusCode = ResourceStatusCodeDto.Warning;
                    }
                    else
                    {
                        // Still within the warning span since creation, so the status stays Ok.
                        resource.LogText = $"Waiting for the first backup for the database created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                    }
                }

                // Reached on every grading outcome, so each backup in the message writes its
                // resource over any earlier one with the same key.
                AddOrUpdate(resource);
            }

            // Render placeholders for SpecificBackups entries that were not found on the server.
            // When the wildcard Agent.Backup.Backups collection isn't populated for a database,
            // but the user lists it under SpecificBackups, emit an Unavailable placeholder so the
            // dashboard does not drop the monitored database.
            var placeholders = backupData.UnavailableSpecificResources;
            // Placeholders share the key shape of graded resources, so one with the same name as a
            // backup graded above would replace that resource.
            if (placeholders.Count > 0)
            {
                _logger.LogWarning("SqlServerBackupProcessor: Rendering {Count} placeholders for specifically monitored backups not found on '{ConnectionName}'",
                    placeholders.Count, connectionName);
            }

            foreach (var placeholder in placeholders)
            {
                AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
            }
        }
        catch (Exception ex)
        {
            // The null-conditional keeps this log call from failing when the input itself was
            // null.
            _logger.LogError(ex, "SqlServerBackupProcessor: Error processing backups for connection '{ConnectionName}'",
                fullStateData?.ApplicationName ?? "unknown");
        }
    }

    /// <summary>
    /// Emits a Resource for an unavailable specific backup, using the placeholder build upstream
    /// (Connections[].Backups.SpecificBackups when BackupFilter is null, or BackupFilter.SpecificBackups
    /// when set). Description comes from the placeholder so the dashboard shows the user's
    /// free-text qualifier even when no real backup row exists.
    /// </summary>
    private void AddUnavailableSpecificResource(UnavailableResourceData placeholder, string connectionName, string description)
    {
        // The placeholder supplies its own LogText and Description, and a null description becomes
        // an empty string. The status is always Unavailable, and because the key matches graded
        // resources, a placeholder and a graded row for the same database overwrite each other.
        AddOrUpdate(new Resource
        {
            Name = placeholder.Name,
            Application = connectionName,
            ApplicationDescription = description,
            Description = placeholder.Description ?? string.Empty,
            CategoryId = _categoryId,
            LogText = placeholder.LogText,
            StatusCode = ResourceStatusCodeDto.Unavailable
        });
    }

    /// <summary>
    /// Handles resource deletion for backup monitors.
    /// </summary>
    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            // Removes by the message's ResourceName and ApplicationName within this category,
            // case-insensitively; other databases on the same connection remain. A count of zero
            // happens when the resource was never created.
            var removedCount = Resources.RemoveAll(r =>
                _comparer.Equals(r.Name, message.ResourceName) &&
                _comparer.Equals(r.Application, message.ApplicationName) &&
                r.CategoryId == _categoryId);

            if (removedCount == 0)
            {
                _logger.LogDebug("SqlServerBackupProcessor: No matching backup resources found to delete for '{ResourceName}' in '{ApplicationName}'",
                    message.ResourceName, message.ApplicationName);
            }
            else
            {
                _logger.LogInformation("SqlServerBackupProcessor: Deleted {Count} backup resource(s) '{ResourceName}' for '{ApplicationName}'",
                    removedCount, message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerBackupProcessor: Error deleting backup resource '{ResourceName}' for '{ApplicationName}'",
                message.ResourceName, message.ApplicationName);
        }
    }

    /// <summary>
    /// Gets settings for a specific connection.
    /// </summary>
    private SqlServerSettings? GetConnectionSettings(string connectionName)
    {
        // Read from CurrentValue on each call, so the lookup sees the latest settings.
        var monitoring = _agentSettings.CurrentValue.Monitoring;
        // Null Connections yields null, which ProcessBackups treats as an unknown connection.
        if (monitoring.Connections == null) return null;

        // With duplicate connection names, the first match is used.
        return monitoring.Connections.FirstOrDefault(c => _comparer.Equals(c.Name, connectionName));
    }

    /// <summary>
    /// Adds a new resource or updates an existing one.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            // Fetched before the replace so the old status can be compared in the log below.
            var existingResource = Resources
                .FirstOrDefault(r =>
                    _comparer.Equals(r.Name, resource.Name) && r.CategoryId == resource.CategoryId &&
                    _comparer.Equals(r.Application, resource.Application));

            // Uses the same key as the lookup above: name and application compared
            // case-insensitively, plus category id. If the two keys differed, the logged old
            // status could refer to a different entry.
            Resources.AddOrReplace(resource, r =>
                _comparer.Equals(r.Name, resource.Name) &&
                r.CategoryId == resource.CategoryId &&
                _comparer.Equals(r.Application, resource.Application));

            // Only a status change is logged at Debug; a changed LogText with the same status is
            // logged as unchanged.
            if (existingResource is not null && existingResource.StatusCode != resource.StatusCode)
            {
                _logger.LogDebug("SqlServerBackupProcessor: Updated resource '{Name}' for '{Application}' - Status: {OldStatus} → {NewStatus}",
                    resource.Name, resource.Application, existingResource.StatusCode, resource.StatusCode);
            }
            else if (existingResource is not null)
            {
                _logger.LogTrace("SqlServerBackupProcessor: Resource '{Name}' unchanged - Status: {Status}",
                    resource.Name, resource.StatusCode);
            }
            else
            {
                _logger.LogInformation("SqlServerBackupProcessor: Added new backup resource '{Name}' for '{Application}' - Status: {StatusCode}",
                    resource.Name, resource.Application, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerBackupProcessor: Error adding or updating backup resource '{Name}' for '{Application}'",
                resource.Name, resource.Application);
        }
    }

    #endregion Private Methods
}
