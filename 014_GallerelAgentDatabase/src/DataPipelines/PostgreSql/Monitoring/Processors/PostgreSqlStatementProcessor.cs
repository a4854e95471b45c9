/*
 * Turns the results of configured SQL statements, carried in PostgreSqlFullStateData, into one
 * monitoring resource per statement, named by the statement's display name. ProcessAsync sends a
 * message down one of three paths. An initial-collection-complete marker sets a flag. A delete
 * message removes one resource. A message with a statement payload goes to ProcessStatements,
 * which gives each statement a status in this order of precedence: no connection, empty command,
 * success, PostgreSQL error, other error. Resources live both in a dictionary keyed by
 * case-insensitive name|application|category and in the exposed ResourceCollection, and
 * AddOrUpdate and HandleDeletion keep the two in step. Errors are logged and never rethrown.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Options;

using Npgsql;

using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Processors
{
    public class PostgreSqlStatementProcessor : IMonitorProcessor<MonitorUnionType, SourceType>, IDataProcessor<MonitorUnionType, SourceType>
    {
        private readonly ILogger<PostgreSqlStatementProcessor> _logger;
        private readonly Gallerel.Agent.Database.Settings.Monitoring _monitoringConfig;

        public SourceType HandledType => SourceType.PostgreSqlStatement;

        /// <summary>
        /// Stays false until the marker message arrives, and nothing in this class resets it.
        /// </summary>
        public bool InitialProsessingComplete { get; set; } = false;

        public ResourceCollection Resources { get; } = new ResourceCollection();

        /// <summary>
        /// Mirrors Resources instance for instance; only AddOrUpdate and HandleDeletion change
        /// either store, and each changes both.
        /// </summary>
        private readonly ConcurrentDictionary<string, Resource> _resourcesDict = new();

        public PostgreSqlStatementProcessor(IOptions<AgentSettingsModel> options, ILogger<PostgreSqlStatementProcessor> logger)
        {
            _logger = logger;
            _monitoringConfig = options.Value.Monitoring;
        }

        /// <summary>
        /// The marker is checked before the delete flag, and the delete flag before the payload. A
        /// message that has state data but no PostgreSqlStatement falls through to the trace-level
        /// ignore branch.
        /// </summary>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                _logger.LogDebug("PostgreSqlStatementProcessor: Processing message of type {Type}", message.Type);
                
                if (message.PostgreSqlFullStateData is { InitialCollectionComplete: true })
                {
                    _logger.LogInformation("PostgreSqlStatementProcessor: Initial collection complete. Total resources: {ResourceCount}", Resources.Count);
                    InitialProsessingComplete = true;
                    return Task.CompletedTask;
                }

                if (message.PostgreSqlFullStateData is { Delete: true })
                {
                    _logger.LogInformation("PostgreSqlStatementProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", 
                        message.PostgreSqlFullStateData.ResourceName, message.PostgreSqlFullStateData.ApplicationName);
                    HandleDeletion(message.PostgreSqlFullStateData);
                }
                else if (message.PostgreSqlFullStateData?.PostgreSqlStatement != null)
                {
                    _logger.LogDebug("PostgreSqlStatementProcessor: Processing statements for application '{ApplicationName}'", message.PostgreSqlFullStateData.ApplicationName);
                    ProcessStatements(message.PostgreSqlFullStateData);
                }
                else
                {
                    _logger.LogTrace("PostgreSqlStatementProcessor: Ignoring message of type {Type}", message.Type);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlStatementProcessor: Error processing message of type {Type}", message.Type);
            }

            return Task.CompletedTask;
        }

        private void ProcessStatements(PostgreSqlFullStateData data)
        {
            try
            {
                if (data == null)
                {
                    _logger.LogError("PostgreSqlStatementProcessor: ProcessStatements called with null data");
                    return;
                }

                // Repeats the caller's payload check so that the method is also guarded when
                // called on its own.
                if (data.PostgreSqlStatement == null)
                {
                    _logger.LogError("PostgreSqlStatementProcessor: PostgreSqlStatement is null for application '{ApplicationName}'", data.ApplicationName);
                    return;
                }

                var statementData = data.PostgreSqlStatement;
                // Connection state comes from the instance part of the same message; if that part
                // is missing, the connection counts as unavailable and every statement becomes
                // Degraded.
                var isConnectionAvailable = data.PostgreSqlInstance?.IsConnectionAvailable ?? false;

                _logger.LogDebug("PostgreSqlStatementProcessor: Processing {StatementCount} statements for application '{ApplicationName}'. Connection available: {IsConnectionAvailable}", 
                    statementData.SqlStatements.Count, data.ApplicationName, isConnectionAvailable);

                // Each statement has its own try/catch, so a failure on one statement is logged
                // and the loop goes on with the rest.
                foreach (var statementResult in statementData.SqlStatements)
                {
                    try
                    {
                        // Entries that are null or have no Statement are skipped and create no
                        // resource.
                        if (statementResult?.Statement == null)
                        {
                            _logger.LogWarning("PostgreSqlStatementProcessor: Skipping null statement result for application '{ApplicationName}'", data.ApplicationName);
                            continue;
                        }

                        // A resource starts as Ok with empty LogText and error code 0, and the
                        // branches below only downgrade it or add text.
                        var resource = new Resource
                        {
                            Name = statementResult.Statement.DisplayName,
                            ApplicationDescription = data.Description,
                            CategoryId = CategoryTypeService.PostgreSqlStatements.CategoryId,
                            Application = data.ApplicationName,
                            StatusCode = ResourceStatusCodeDto.Ok,
                            LogText = string.Empty,
                            ErrorCode = 0
                        };

                        // The connection check comes before everything else: when the connection
                        // is down, a statement that has a Result is still reported as Degraded
                        // with the fixed message.
                        if (!isConnectionAvailable)
                        {
                            resource.LogText = "Failed to evaluate SQL Statement since there is no connection to the PostgreSQL server";
                            resource.StatusCode = ResourceStatusCodeDto.Degraded;
                            resource.ErrorCode = (int)ResourceStatusCodeDto.Degraded;
                        }
                        else if (string.IsNullOrWhiteSpace(statementResult.Statement.ExecuteCommand))
                        {
                            // A blank ExecuteCommand is reported as Degraded with the shared
                            // STATEMENT_IS_EMPTY text, even if a result or exception is present.
                            resource.LogText = Constants.STATEMENT_IS_EMPTY;
                            resource.StatusCode = ResourceStatusCodeDto.Degraded;
                            resource.ErrorCode = (int)ResourceStatusCodeDto.Degraded;
                        }
                        else if (statementResult.Exception == null)
                        {
                            // On success the status stays Ok, and the statement's Result becomes
                            // the LogText only when it is not blank; for example, a Result of "42"
                            // gives LogText "42".
                            if (!string.IsNullOrWhiteSpace(statementResult.Result))
                            {
                                resource.LogText = statementResult.Result;
                            }
                        }
                        else
                        {
                            if (statementResult.Exception is PostgresException pgEx)
                            {
                                // The status and log text of a PostgreSQL server error come from
                                // the helper, and ErrorCode is set to the integer value of the
                                // returned status.
                                var status = PostgreSqlDatabaseHelperService.GetExceptionResourceStatus(pgEx, out var logText);
                                resource.StatusCode = status;
                                resource.LogText = logText;
                                resource.ErrorCode = (int)status;

                                // A PostgresException is logged at error level only when the
                                // helper classes it as Degraded; other statuses are recorded on
                                // the resource without an error log.
                                if (status == ResourceStatusCodeDto.Degraded)
                                {
                                    _logger.LogError(pgEx, "Failed to evaluate PostgreSQL Database Resource '{DisplayName}' with description '{Description}'. Connection '{ApplicationName}'", 
                                        statementResult.Statement.DisplayName, statementResult.Statement.Description, data.ApplicationName);
                                }
                            }
                            else
                            {
                                // Any non-Postgres exception makes the resource Degraded, with the
                                // exception message as LogText.
                                _logger.LogError(statementResult.Exception, "Failed to evaluate PostgreSQL Database Resource '{DisplayName}' with description '{Description}'. Connection '{ApplicationName}'", 
                                    statementResult.Statement.DisplayName, statementResult.Statement.Description, data.ApplicationName);
                                resource.LogText = statementResult.Exception.Message;
                                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                                resource.ErrorCode = (int)ResourceStatusCodeDto.Degraded;
                            }
                        }

                        _logger.LogDebug("PostgreSqlStatementProcessor: Processed statement '{StatementName}' - Status: {StatusCode}, Application: '{ApplicationName}'", 
                            resource.Name, resource.StatusCode, data.ApplicationName);

                        AddOrUpdate(resource);
                    }
                    catch (Exception ex)
                    {
                        // Logs a failure for this single statement, using "Unknown" when the
                        // display name cannot be read.
                        _logger.LogError(ex, "PostgreSqlStatementProcessor: Error processing individual statement '{StatementName}' in application '{ApplicationName}'", 
                            statementResult?.Statement?.DisplayName ?? "Unknown", data.ApplicationName);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlStatementProcessor: Error processing statements for application '{ApplicationName}'", data?.ApplicationName ?? "Unknown");
            }
        }
        
        private void HandleDeletion(PostgreSqlFullStateData message)
        {
            try
            {
                if (message == null)
                {
                    _logger.LogError("PostgreSqlStatementProcessor: HandleDeletion called with null message");
                    return;
                }

                var resourceName = message.ResourceName;
                var applicationName = message.ApplicationName;

                // Whitespace-only names are rejected here, which is stricter than the empty check
                // in the instance processor; such a delete is logged as a warning and ignored.
                if (string.IsNullOrWhiteSpace(resourceName))
                {
                    _logger.LogWarning("PostgreSqlStatementProcessor: HandleDeletion called with empty ResourceName for application '{ApplicationName}'", applicationName);
                    return;
                }

                // Uses the statements category id, so a delete with the same name and application
                // cannot remove an instance resource.
                var key = GetResourceKey(resourceName, applicationName ?? string.Empty, CategoryTypeService.PostgreSqlStatements.CategoryId);

                if (_resourcesDict.TryRemove(key, out var removedResource))
                {
                    // Removes the entry from the collection by reference to the instance taken out
                    // of the dictionary, which keeps the two stores matched.
                    Resources.RemoveAll(r => ReferenceEquals(r, removedResource));
                    _logger.LogInformation("PostgreSqlStatementProcessor: Deleted resource '{ResourceName}' from application '{ApplicationName}'. Remaining resources: {ResourceCount}", 
                        resourceName, applicationName, _resourcesDict.Count);
                }
                else
                {
                    _logger.LogWarning("PostgreSqlStatementProcessor: Resource '{ResourceName}' not found for deletion in application '{ApplicationName}'", resourceName, applicationName);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlStatementProcessor: Error deleting resource '{ResourceName}' from application '{ApplicationName}'", 
                    message?.ResourceName ?? "Unknown", message?.ApplicationName ?? "Unknown");
            }
        }

        /// <summary>
        /// Builds the same case-insensitive key as the instance processor. For example, ("Row
        /// count", "Shop", 9) gives "ROW COUNT|SHOP|9", so statements whose names differ only in
        /// case share one entry.
        /// </summary>
        private static string GetResourceKey(string name, string application, int categoryId)
        {
            return $"{name?.ToUpperInvariant()}|{application?.ToUpperInvariant()}|{categoryId}";
        }

        private void AddOrUpdate(Resource resource)
        {
            try
            {
                if (resource == null)
                {
                    _logger.LogError("PostgreSqlStatementProcessor: AddOrUpdate called with null resource");
                    return;
                }

                // Blank display names are refused, because every statement with a blank name would
                // otherwise fall on the same key segment.
                if (string.IsNullOrWhiteSpace(resource.Name))
                {
                    _logger.LogWarning("PostgreSqlStatementProcessor: AddOrUpdate called with empty resource name for application '{ApplicationName}'", resource.Application);
                    return;
                }

                var key = GetResourceKey(resource.Name, resource.Application ?? string.Empty, resource.CategoryId);

                // A new key means the dictionary had no entry, in which case existingResource is
                // null.
                var isNew = !_resourcesDict.TryGetValue(key, out var existingResource);
                // previousStatus defaults to Ok when there is no existing entry; it is used only
                // in the update log line.
                var previousStatus = existingResource?.StatusCode ?? ResourceStatusCodeDto.Ok;
                // statusChanged is false for new entries and is true for existing ones only when
                // StatusCode or LogText differs; it decides the log level, not whether the
                // resource is stored.
                var statusChanged = existingResource != null && (existingResource.StatusCode != resource.StatusCode || existingResource.LogText != resource.LogText);

                // Both branches store the new instance, so an unchanged result still replaces the
                // old object in the collection and in the dictionary.
                if (isNew)
                {
                    // Add new resource
                    Resources.Add(resource);
                }
                else
                {
                    // Update existing
                    Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
                }
                // Always update dictionary (for both new and existing)
                _resourcesDict[key] = resource;
                
                // The logging comes after the stores are updated, so the counts and states it
                // reports already include this resource.
                if (isNew)
                {
                    _logger.LogInformation("PostgreSqlStatementProcessor: Added new resource '{ResourceName}' in application '{ApplicationName}' - Status: {StatusCode}", 
                        resource.Name, resource.Application, resource.StatusCode);
                }
                else if (statusChanged)
                {
                    _logger.LogInformation("PostgreSqlStatementProcessor: Updated resource '{ResourceName}' in application '{ApplicationName}' - Status: {StatusCode} (was {PreviousStatusCode})", 
                        resource.Name, resource.Application, resource.StatusCode, previousStatus);
                }
                else
                {
                    _logger.LogTrace("PostgreSqlStatementProcessor: Resource '{ResourceName}' unchanged - Status: {StatusCode}", resource.Name, resource.StatusCode);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlStatementProcessor: Error adding/updating resource '{ResourceName}' in application '{ApplicationName}'", 
                    resource?.Name ?? "Unknown", resource?.Application ?? "Unknown");
            }
        }
    }
}
