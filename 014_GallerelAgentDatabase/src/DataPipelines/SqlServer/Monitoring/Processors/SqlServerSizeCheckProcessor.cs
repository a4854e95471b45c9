using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.Base;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

/// <summary>
/// Processes <see cref="SqlServerFullStateData"/> messages to evaluate database size across monitored instances.
/// Raises resource status codes based on configured thresholds and aggregates per connection (application) context.
/// </summary>
public class SqlServerSizeCheckProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private static readonly StringComparer _stringComparer = StringComparer.OrdinalIgnoreCase;

    private readonly ILogger<SqlServerSizeCheckProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
    private readonly int _categoryId;

    /// <summary>
    /// Specifies the source type that this processor handles.
    /// </summary>
    public SourceType HandledType => SourceType.SqlServerSizeCheck;

    /// <summary>
    /// Gets a value indicating whether the processor has completed its initial processing.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// Gets the collection of resources that have been processed by this monitor.
    /// </summary>
    public Gallerel.Libraries.Agent.Models.ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerSizeCheckProcessor"/> class.
    /// </summary>
    /// <param name="options">The options monitor for agent settings.</param>
    /// <param name="logger">The logger instance.</param>
    public SqlServerSizeCheckProcessor(IOptionsMonitor<AgentSettingsModel> options, ILogger<SqlServerSizeCheckProcessor> logger)
    {
        _logger = logger;
        _agentSettings = options;

        this._categoryId = Services.CategoryTypeService.SqlServerSizeChecks.CategoryId;
    }

    /// <summary>
    /// Processes the monitor message and updates the resource status accordingly.
    /// </summary>
    /// <param name="message">The message to process.</param>
    /// <param name="token">The cancellation token.</param>
    public Task ProcessAsync(MonitorUnionType message, System.Threading.CancellationToken token)
    {
        // All exceptions are logged and swallowed so that one bad message does not stop the
        // pipeline. The returned task is always already completed.
        try
        {
            _logger.LogTrace("SqlServerSizeCheckProcessor: Processing message of type {Type}", message.Type);

            // Check if this is a SqlServerFullStateData message
            if (message.SqlServerFullStateData is SqlServerFullStateData fullStateData)
            {
                // The completion marker is handled before any delete or size data on the same
                // message. Its other fields are ignored, and the completion flag is never reset to
                // false here.
                if (fullStateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("SqlServerSizeCheckProcessor: Initial collection complete - {ResourceCount} resources", this.Resources.Count);
                    this.InitialProsessingComplete = true;
                }
                else if (fullStateData.Delete)
                {
                    // Handle deletion
                    _logger.LogTrace("SqlServerSizeCheckProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", message.SqlServerFullStateData.ResourceName, message.SqlServerFullStateData.ApplicationName);
                    HandleDeletion(message.SqlServerFullStateData);
                }
                else
                {
                    _logger.LogTrace("SqlServerSizeCheckProcessor: Processing size check for application '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);

                    // Process size check data
                    ProcessSizeCheck(message.SqlServerFullStateData);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerSizeCheckProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Processes size check data from the consolidated instance pipeline.
    /// <para>Each resource telemetry (unavailable, success, errors) is logged separately for individual tracking and debugging.</para>
    /// </summary>
    private void ProcessSizeCheck(SqlServerFullStateData fullStateData)
    {
        try
        {
            string connectionName = fullStateData.ApplicationName;
            this._logger.LogTrace("SqlServerSizeCheckProcessor: Processing size check for connection '{ConnectionName}'", connectionName);

            SqlServerSettings? connectionSettings = this.GetConnectionSettings(connectionName);
            if (connectionSettings == null)
            {
                this._logger.LogWarning("SqlServerSizeCheckProcessor: Connection settings not found for: {ConnectionName}", connectionName);
                return;
            }

            // Check if SQL instance connection is unavailable
            // When unavailable, render unavailable placeholders for configured specific size checks
            if (fullStateData.SqlServerInstance is { IsConnectionAvailable: false })
            {
                System.Collections.Generic.List<UnavailableResourceData> unavailableResources = fullStateData.SqlServerSizeCheck?.UnavailableSpecificResources ?? [];
                this._logger.LogWarning("SqlServerSizeCheckProcessor: Connection '{ConnectionName}' is unavailable - rendering {Count} specific size check placeholders", connectionName, unavailableResources.Count);

                foreach (UnavailableResourceData placeholder in unavailableResources)
                {
                    this.AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
                }

                // Skip processing when instance connection is unavailable
                // The unavailable placeholder resources are already rendered above
                return;
            }

            SqlServerSizeCheckData? sizeCheckData = fullStateData.SqlServerSizeCheck;
            if (sizeCheckData == null)
            {
                this._logger.LogTrace("SqlServerSizeCheckProcessor: No size check data present for connection '{ConnectionName}'", connectionName);
                return;
            }

            // A fetch error raises one Unavailable resource under the shared size-check name and
            // skips every database. The per-database resources from the last good run stay
            // unchanged until data arrives again.
            if (sizeCheckData.HasDatabaseErrors)
            {
                this._logger.LogWarning("SqlServerSizeCheckProcessor: Database errors detected for connection '{ConnectionName}'", connectionName);

                this.AddOrUpdate(new Gallerel.Libraries.Agent.Models.Resource
                {
                    Name = Constants.SqlSizeCheck,
                    Application = connectionName,
                    ApplicationDescription = fullStateData.Description,
                    LogText = "There was a problem fetching information about databases. Please review the diagnostics file",
                    CategoryId = this._categoryId,
                    StatusCode = ResourceStatusCodeDto.Unavailable
                });

                return;
            }

            // The connection-level error resource is removed only after the fetch succeeds. This
            // way it clears on the first good run even if every database entry is skipped later.
            this.RemoveResource(Constants.SqlSizeCheck, connectionName);

            this._logger.LogTrace("SqlServerSizeCheckProcessor: Processing {DatabaseCount} databases for connection '{ConnectionName}'", sizeCheckData.Databases.Count, connectionName);

            foreach (SqlDatabaseState database in sizeCheckData.Databases)
            {
                try
                {
                    // Each database has its own try block, so a bad entry skips only that database
                    // and not the rest of the connection.
                    if (database == null)
                    {
                        this._logger.LogWarning("SqlServerSizeCheckProcessor: Null database entry encountered for connection '{ConnectionName}'", connectionName);
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(database.Name))
                    {
                        this._logger.LogWarning("SqlServerSizeCheckProcessor: Database with null or empty name encountered for connection '{ConnectionName}'", connectionName);
                        continue;
                    }

                    // Initialize a resource for this database with defaults
                    Gallerel.Libraries.Agent.Models.Resource resource = new()
                    {
                        Name = database.Name,
                        CategoryId = this._categoryId,
                        Application = connectionName,
                        ApplicationDescription = fullStateData.Description,
                        StatusCode = ResourceStatusCodeDto.Ok,
                        LogText = string.Empty
                    };

                    // Specific size checks settings have predence
                    SizeBase? sizeCheckSettings = (SizeBase?)connectionSettings.SizeCheck?.SpecificSizeChecks?.FirstOrDefault(t => _stringComparer.Equals(t.DatabaseName, database.Name)) ?? connectionSettings.SizeCheck;

                    // This is reached only when the connection has no SizeCheck section at all.
                    // The database then gets no resource, and any resource it had earlier is left
                    // unchanged.
                    if (sizeCheckSettings == null)
                    {
                        this._logger.LogWarning("SqlServerSizeCheckProcessor: No size check settings found for database '{DatabaseName}' on connection '{ConnectionName}'", database.Name, connectionName);
                        continue;
                    }

                    // Determine data size from files of type Rows
                    IEnumerable<DatabaseFileSize>? dataFiles = database.Files?.Where(f => f.Type == DatabaseFileType.Rows);
                    if (dataFiles?.Any() == true)
                    {
                        // Pages are summed across all files first, and the total is then rounded
                        // down to whole MB by integer division.
                        long toMbFrom8KPages = 128; // (8 * 1,024) / 8
                        // Two data files of 1,000 and 300 pages give 1,300 / 128 = 10 MB.
                        long dataSizeMb = dataFiles.Sum(f => (long)f.SizeInPages) / toMbFrom8KPages;

                        // A threshold of zero or less turns that check off. The comparison is
                        // strict, so a size equal to the threshold raises nothing. The error check
                        // comes first, so one database gets either the error text or the warning
                        // text, never both.
                        if (sizeCheckSettings.ErrorSizeMB > 0 && dataSizeMb > sizeCheckSettings.ErrorSizeMB)
                        {
                            this._logger.LogWarning("SqlServerSizeCheckProcessor: Database '{DatabaseName}' exceeds error threshold: {SizeInMb}MB > {ErrorThreshold}MB for connection '{ConnectionName}'", database.Name, dataSizeMb, sizeCheckSettings.ErrorSizeMB, connectionName);

                            // The status is set directly here rather than through RaiseStatusCode.
                            // That works only because this is the first check on a fresh resource
                            // that starts at Ok.
                            resource.StatusCode = ResourceStatusCodeDto.Error;
                            resource.LogText = $"Size Error: The database exceeds the Error threshold of {sizeCheckSettings.ErrorSizeMB} MB";
                        }
                        else if (sizeCheckSettings.WarningSizeMB > 0 && dataSizeMb > sizeCheckSettings.WarningSizeMB)
                        {
                            this._logger.LogWarning("SqlServerSizeCheckProcessor: Database '{DatabaseName}' exceeds warning threshold: {SizeInMb}MB > {WarningThreshold}MB for connection '{ConnectionName}'", database.Name, dataSizeMb, sizeCheckSettings.WarningSizeMB, connectionName);

                            RaiseStatusCode(resource, ResourceStatusCodeDto.Warning);
                            resource.LogText = $"Size Warning: The database exceeds the Warning threshold of {sizeCheckSettings.WarningSizeMB} MB";
                        }
                    }

                    // Determine log size from files of type Log
                    IEnumerable<DatabaseFileSize>? logFiles = database.Files?.Where(f => f.Type == DatabaseFileType.Log);
                    if (logFiles?.Any() == true)
                    {
                        long toMbFrom8KPages = 128; // (8 * 1,024) / 8
                        // As for the data size, pages are summed across all log files before the
                        // total is rounded down to whole MB.
                        long logSizeMb = logFiles.Sum(f => (long)f.SizeInPages) / toMbFrom8KPages;

                        if (sizeCheckSettings.TransactionLogErrorSizeMB > 0 && logSizeMb > sizeCheckSettings.TransactionLogErrorSizeMB)
                        {
                            this._logger.LogWarning("SqlServerSizeCheckProcessor: Transaction log for '{DatabaseName}' exceeds error threshold: {SizeInMb}MB > {ErrorThreshold}MB for connection '{ConnectionName}'", database.Name, logSizeMb, sizeCheckSettings.TransactionLogErrorSizeMB, connectionName);

                            // RaiseStatusCode never lowers a status. A log warning therefore
                            // leaves a data-size Error in place, while its text is still appended.
                            RaiseStatusCode(resource, ResourceStatusCodeDto.Error);
                            // The log text is appended rather than replaced, so a database over
                            // both a data limit and a log limit reports both messages on separate
                            // lines.
                            resource.LogText = AppendLineIfNotEmpty(resource.LogText,
                                $"Size Error: The transaction log exceeds the Error threshold of {sizeCheckSettings.TransactionLogErrorSizeMB} MB");
                        }
                        else if (sizeCheckSettings.TransactionLogWarningSizeMB > 0 && logSizeMb > sizeCheckSettings.TransactionLogWarningSizeMB)
                        {
                            this._logger.LogWarning("SqlServerSizeCheckProcessor: Transaction log for '{DatabaseName}' exceeds warning threshold: {SizeInMb}MB > {WarningThreshold}MB for connection '{ConnectionName}'", database.Name, logSizeMb, sizeCheckSettings.TransactionLogWarningSizeMB, connectionName);

                            RaiseStatusCode(resource, ResourceStatusCodeDto.Warning);
                            resource.LogText = AppendLineIfNotEmpty(resource.LogText,
                                $"Size Warning: The transaction log exceeds the Warning threshold of {sizeCheckSettings.TransactionLogWarningSizeMB} MB");
                        }
                    }

                    // Always update or insert the resource for this database
                    // (Names are not unique across connections or categories)
                    this.AddOrUpdate(resource);
                }
                catch (Exception exDb)
                {
                    this._logger.LogError(exDb, "SqlServerSizeCheckProcessor: Error processing database '{DatabaseName}' for connection '{ConnectionName}'", database?.Name ?? "Unknown", connectionName);
                }
            }

            // Placeholders for configured databases that were not found are written after the real
            // databases, in their own try block. A failure here does not undo the database results
            // already stored.
            try
            {
                System.Collections.Generic.List<UnavailableResourceData> unavailableSizeChecks = sizeCheckData.UnavailableSpecificResources;
                if (unavailableSizeChecks.Count > 0)
                {
                    this._logger.LogWarning("SqlServerSizeCheckProcessor: Rendering {MissingCount} placeholders for specifically monitored databases not found on '{ConnectionName}'", unavailableSizeChecks.Count, connectionName);
                }

                foreach (UnavailableResourceData placeholder in unavailableSizeChecks)
                {
                    this.AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
                }
            }
            catch (Exception missingEx)
            {
                this._logger.LogError(missingEx, "SqlServerSizeCheckProcessor: Error handling missing size checks for connection '{ConnectionName}'", connectionName);
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "SqlServerSizeCheckProcessor: Error processing size check for connection '{ConnectionName}'", fullStateData.ApplicationName);
        }
    }

    /// <summary>
    /// Helper method to add an unavailable size check resource (shared logic for connection and database failures).
    /// </summary>
    /// <param name="placeholder">The unavailable resource data containing name and reason.</param>
    /// <param name="connectionName">The SQL Server connection name.</param>
    /// <param name="description">The application description.</param>
    private void AddUnavailableSpecificResource(UnavailableResourceData placeholder, string connectionName, string description)
    {
        this.AddOrUpdate(new Gallerel.Libraries.Agent.Models.Resource
        {
            Name = placeholder.Name,
            Application = connectionName,
            ApplicationDescription = description,
            Description = placeholder.Description ?? string.Empty,
            CategoryId = this._categoryId,
            LogText = placeholder.LogText,
            StatusCode = ResourceStatusCodeDto.Unavailable
        });
    }

    /// <summary>
    /// Handles deletion of a specific size check resource.
    /// </summary>
    /// <param name="message">The full state data containing deletion information.</param>
    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            // Deletion matches on the same case-insensitive name, connection and category key as
            // AddOrUpdate. This ensures a resource added under different casing is still removed.
            System.Int32 removed = this.Resources.RemoveAll(r => _stringComparer.Equals(r.Name, message.ResourceName) && _stringComparer.Equals(r.Application, message.ApplicationName) && r.CategoryId == this._categoryId);

            if (removed > 0)
            {
                this._logger.LogInformation("SqlServerSizeCheckProcessor: Removed size check resource '{ResourceName}' for '{ConnectionName}'", message.ResourceName, message.ApplicationName);
            }
            else
            {
                this._logger.LogDebug("SqlServerSizeCheckProcessor: No resource found to delete for '{ResourceName}' in '{ApplicationName}'", message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "SqlServerSizeCheckProcessor: Error deleting resource '{ResourceName}' for '{ApplicationName}'", message.ResourceName, message.ApplicationName);
        }
    }

    /// <summary>
    /// Retrieves SQL Server connection settings by connection name.
    /// </summary>
    /// <param name="connectionName">The SQL Server connection name.</param>
    /// <returns>The connection settings if found; otherwise, null.</returns>
    private SqlServerSettings? GetConnectionSettings(string connectionName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(connectionName))
            {
                this._logger.LogWarning("SqlServerSizeCheckProcessor: GetConnectionSettings called with null or empty connection name");
                return null;
            }

            // The current options value is read on every call, so connection changes made at
            // runtime take effect on the next message without a restart.
            if (this._agentSettings?.CurrentValue.Monitoring?.Connections is null)
            {
                this._logger.LogWarning("SqlServerSizeCheckProcessor: Monitoring config or connections list is null");
                return null;
            }

            // Matching is case-insensitive and the first match wins, so duplicate connection names
            // that differ only in case resolve to the earlier entry.
            return this._agentSettings?.CurrentValue.Monitoring?.Connections?.FirstOrDefault(c => _stringComparer.Equals(c.Name, connectionName));
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "SqlServerSizeCheckProcessor: Error getting connection settings for '{ConnectionName}'", connectionName);
            return null;
        }
    }

    /// <summary>
    /// Removes resources matching the specified resource name and application name.
    /// </summary>
    /// <param name="resourceName">The name of the resource to remove.</param>
    /// <param name="applicationName">The name of the application the resource belongs to.</param>
    private void RemoveResource(System.String resourceName, System.String applicationName)
    {
        System.Int32 removed = this.Resources.RemoveAll(r => _stringComparer.Equals(r.Name, resourceName) && _stringComparer.Equals(r.Application, applicationName) && r.CategoryId == this._categoryId);

        if (removed > 0)
        {
            this._logger.LogInformation("SqlServerSizeCheckProcessor: Removed stale size check resource '{ResourceName}' for '{ConnectionName}'", resourceName, applicationName);
        }
    }

    /// <summary>
    /// Adds or updates a resource in the Resources collection based on Name, CategoryId, and Application match.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Gallerel.Libraries.Agent.Models.Resource resource)
    {
        try
        {
            // The existing entry is read before the replace so its old status can be logged. The
            // key of name, category and connection is checked case-insensitively, because the same
            // database name can appear on several connections.
            Gallerel.Libraries.Agent.Models.Resource? existingResource = this.Resources.FirstOrDefault(r =>
                _stringComparer.Equals(r.Name, resource.Name) &&
                r.CategoryId == resource.CategoryId &&
                _stringComparer.Equals(r.Application, resource.Application));

            this.Resources.AddOrReplace(resource, r =>
                _stringComparer.Equals(r.Name, resource.Name) &&
                r.CategoryId == resource.CategoryId &&
                _stringComparer.Equals(r.Application, resource.Application));

            if (existingResource is not null)
            {
                if (existingResource.StatusCode != resource.StatusCode)
                {
                    this._logger.LogDebug("SqlServerSizeCheckProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}", resource.Name, existingResource.StatusCode, resource.StatusCode);
                }
                else
                {
                    this._logger.LogTrace("SqlServerSizeCheckProcessor: Resource '{Name}' updated with same status {StatusCode}", resource.Name, resource.StatusCode);
                }
            }
            else
            {
                this._logger.LogInformation("SqlServerSizeCheckProcessor: Added new resource '{Name}' - Status: {StatusCode}", resource.Name, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "SqlServerSizeCheckProcessor: Error updating resource '{ResourceName}' for application '{ApplicationName}'", resource.Name, resource.Application);
        }
    }

    /// <summary>
    /// Helper to raise the status code of a resource (controlled escalation) and optionally append log text.
    /// </summary>
    /// <param name="resource">The resource to update.</param>
    /// <param name="newStatus">The new status code to set.</param>
    /// <param name="logText">Optional log text to append when escalating.</param>
    private static void RaiseStatusCode(Gallerel.Libraries.Agent.Models.Resource resource, ResourceStatusCodeDto newStatus, string? logText = null)
    {
        // This relies on the status enum ordering severity, with higher values being worse. Text
        // is appended only when the status actually rises, so a lower or equal status changes
        // nothing.
        if (newStatus > resource.StatusCode)
        {
            resource.StatusCode = newStatus;

            if (!string.IsNullOrEmpty(logText))
            {
                resource.LogText = AppendLineIfNotEmpty(resource.LogText, logText);
            }
        }
    }

    /// <summary>
    /// Appends a line to the original string if the original is not empty.
    /// </summary>
    /// <param name="original">The original string.</param>
    /// <param name="toAppend">The string to append.</param>
    /// <returns>The combined string with a newline separator if there was an original value.</returns>
    private static string AppendLineIfNotEmpty(string original, string toAppend)
    {
        // Whitespace-only text counts as empty and is discarded instead of being kept in front of
        // the new line.
        if (string.IsNullOrWhiteSpace(original))
        {
            return toAppend;
        }

        return original + Environment.NewLine + toAppend;
    }
}
