/*
 * Turns Azure SQL statement results carried in MonitorUnionType messages into Resource entries
 * with a status, log text and error code, and keeps them in Resources. ProcessAsync sends each
 * message down one path: a collection-complete marker sets InitialProsessingComplete, a delete
 * marker removes one resource, and statement data is evaluated one statement at a time. A
 * ConcurrentDictionary keyed by upper-cased name, application and category id mirrors Resources,
 * so updates and deletions can find the exact stored object to replace or remove. Every level
 * catches and logs its own exceptions, so a bad message or statement is not passed back to the
 * caller.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Processors;

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

public class AzureSqlStatementProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<AzureSqlStatementProcessor> _logger;
    private readonly Settings.Monitoring _monitoringConfig;

    public SourceType HandledType => SourceType.AzureSqlStatement;

    /// <summary>
    /// Starts false and is set to true only by the collection-complete marker; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// Maps each resource key to the same Resource instance held in Resources. Both must change
    /// together, because replacement and removal in Resources match by reference to the object
    /// stored here.
    /// </summary>
    private readonly ConcurrentDictionary<string, Resource> _resourcesDict = new();

    public ResourceCollection Resources { get; } = new();

    public AzureSqlStatementProcessor(IOptions<AgentSettingsModel> options, ILogger<AzureSqlStatementProcessor> logger)
    {
        _logger = logger;
        _monitoringConfig = options.Value.Monitoring;
    }

    /// <summary>
    /// Works synchronously and always returns a completed task; the token is not consulted. The
    /// checks run in a fixed order: the completion marker wins over Delete, and Delete wins over
    /// statement data. Messages without full state data, or with none of these set, are only logged
    /// at trace level.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            _logger.LogDebug("AzureSqlStatementProcessor: Processing message of type {Type}", message.Type);

            if (message.AzureSqlFullStateData is { } fullStateData)
            {
                // A marker message carries no statements, so it returns before reaching the
                // deletion or statement branches.
                if (fullStateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("AzureSqlStatementProcessor: Initial collection complete. Total resources: {ResourceCount}", _resourcesDict.Count);
                    this.InitialProsessingComplete = true;
                    return Task.CompletedTask;
                }

                if (fullStateData.Delete)
                {
                    _logger.LogInformation("AzureSqlStatementProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'",
                        fullStateData.ResourceName, fullStateData.ApplicationName);
                    HandleDeletion(message.AzureSqlFullStateData);
                    return Task.CompletedTask;
                }

                if (message.AzureSqlFullStateData.AzureSqlStatement != null)
                {
                    _logger.LogDebug("AzureSqlStatementProcessor: Processing statements for application '{ApplicationName}'", message.AzureSqlFullStateData.ApplicationName);
                    ProcessStatements(message.AzureSqlFullStateData);
                    return Task.CompletedTask;
                }
            }

            _logger.LogTrace("AzureSqlStatementProcessor: Ignoring message of type {Type}", message.Type);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlStatementProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds one resource per statement result. The status is chosen in this order: no connection,
    /// then an empty command, then a clean run graded by the sign of ReturnValue, then a
    /// SqlException mapped by the helper, and finally any other exception.
    /// </summary>
    private void ProcessStatements(AzureSqlFullStateData data)
    {
        try
        {
            if (data?.AzureSqlStatement == null)
            {
                _logger.LogError("AzureSqlStatementProcessor: ProcessStatements called with null data or missing AzureSqlStatement");
                return;
            }

            var statementData = data.AzureSqlStatement;
            // Missing instance data counts as no connection, so every statement in that batch is
            // reported as UNAVAILABLE.
            var isConnectionAvailable = data.AzureSqlInstance?.IsConnectionAvailable ?? false;

            _logger.LogDebug("AzureSqlStatementProcessor: Processing {StatementCount} SQL statements for application '{ApplicationName}', Connection Available: {IsConnectionAvailable}",
                statementData.SqlStatements?.Count ?? 0, data.ApplicationName, isConnectionAvailable);

            // An empty or null list returns without touching stored resources, so statements seen
            // earlier keep their last status.
            if (statementData.SqlStatements == null || statementData.SqlStatements.Count == 0)
            {
                _logger.LogWarning("AzureSqlStatementProcessor: No SQL statements to process for application '{ApplicationName}'", data.ApplicationName);
                return;
            }

            foreach (var sqlResult in statementData.SqlStatements)
            {
                // Each statement has its own try block, so one failure is logged and the remaining
                // statements are still evaluated.
                try
                {
                    if (sqlResult?.Statement == null)
                    {
                        _logger.LogWarning("AzureSqlStatementProcessor: Skipping null SQL statement result for application '{ApplicationName}'", data.ApplicationName);
                        continue;
                    }

                    // Name and Application fall back to "Unknown"; statements without a
                    // DisplayName therefore share one key and overwrite each other's resource.
                    var resource = new Resource
                    {
                        Name = sqlResult.Statement.DisplayName ?? "Unknown",
                        CategoryId = CategoryTypeService.AzureSqlStatements.CategoryId,
                        Application = data.ApplicationName ?? "Unknown",
                        ApplicationDescription = data.Description,
                        StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
                        LogText = string.Empty
                    };

                    _logger.LogDebug("AzureSqlStatementProcessor: Evaluating statement '{StatementName}' for application '{ApplicationName}'",
                        sqlResult.Statement.DisplayName, data.ApplicationName);

                    // Check for connection availability
                    if (!isConnectionAvailable)
                    {
                        resource.LogText = "Failed to evaluate SQL Statement since there is no connection to the Azure SQL Database";
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.UNAVAILABLE;
                        resource.ErrorCode = 3;
                        _logger.LogWarning("AzureSqlStatementProcessor: Statement '{StatementName}' unavailable - No database connection for application '{ApplicationName}'",
                            resource.Name, data.ApplicationName);
                    }
                    else if (string.IsNullOrWhiteSpace(sqlResult.Statement.ExecuteCommand))
                    {
                        resource.LogText = Constants.STATEMENT_IS_EMPTY;
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.UNAVAILABLE;
                        resource.ErrorCode = 3;
                        _logger.LogWarning("AzureSqlStatementProcessor: Statement '{StatementName}' unavailable - Empty SQL command for application '{ApplicationName}'",
                            resource.Name, data.ApplicationName);
                    }
                    else if (sqlResult.Exception == null)
                    {
                        // Successful execution - set result text
                        resource.LogText = sqlResult.Result ?? string.Empty;

                        // Check return value for warnings/errors
                        if (sqlResult.ReturnValue > 0)
                        {
                            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.WARNING;
                            resource.ErrorCode = 1;
                            _logger.LogWarning("AzureSqlStatementProcessor: Statement '{StatementName}' returned WARNING status. ReturnValue: {ReturnValue}, Result: {Result}",
                                resource.Name, sqlResult.ReturnValue, sqlResult.Result);
                        }
                        else if (sqlResult.ReturnValue < 0)
                        {
                            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.ERROR;
                            resource.ErrorCode = 2;
                            _logger.LogError("AzureSqlStatementProcessor: Statement '{StatementName}' returned ERROR status. ReturnValue: {ReturnValue}, Result: {Result}",
                                resource.Name, sqlResult.ReturnValue, sqlResult.Result);
                        }
                        else
                        {
                            _logger.LogDebug("AzureSqlStatementProcessor: Statement '{StatementName}' executed successfully. ReturnValue: {ReturnValue}",
                                resource.Name, sqlResult.ReturnValue);
                        }
                    }
                    else
                    {
                        // Exception handling
                        if (sqlResult.Exception is SqlException sqlException)
                        {
                            // Here the status and text come from the helper, and ErrorCode is the
                            // numeric value of that status rather than a fixed 1, 2 or 3 as in the
                            // other branches.
                            resource.StatusCode = AzureSqlDatabaseHelperService.GetSQLExceptionResourceStatus(sqlException, out string? sqlExceptionLogText);
                            resource.LogText = sqlExceptionLogText;
                            resource.ErrorCode = (int)resource.StatusCode;
                            _logger.LogWarning("AzureSqlStatementProcessor: SQL Exception for statement '{StatementName}'. Status: {StatusCode}, Error: {ErrorMessage}",
                                resource.Name, resource.StatusCode, sqlExceptionLogText);
                        }
                        else
                        {
                            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.UNAVAILABLE;
                            resource.LogText = sqlResult.Exception.Message;
                            resource.ErrorCode = 3;
                            _logger.LogError(sqlResult.Exception, "AzureSqlStatementProcessor: Exception evaluating statement '{StatementName}'. Status: UNAVAILABLE",
                                resource.Name);
                        }
                    }

                    // Stored whatever the branch, so unavailable and failed statements still
                    // appear as resources.
                    AddOrUpdate(resource);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "AzureSqlStatementProcessor: Error processing individual SQL statement '{StatementName}' for application '{ApplicationName}'",
                        sqlResult?.Statement?.DisplayName ?? "Unknown", data.ApplicationName);
                }
            }

            _logger.LogDebug("AzureSqlStatementProcessor: Completed processing {StatementCount} statements for application '{ApplicationName}'",
                statementData.SqlStatements.Count, data.ApplicationName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlStatementProcessor: Error in ProcessStatements for application '{ApplicationName}'",
                data?.ApplicationName ?? "Unknown");
        }
    }

    /// <summary>
    /// Deletion finds the entry with the same key formula used by AddOrUpdate, so a null
    /// application name is treated as "Unknown", as in ProcessStatements.
    /// </summary>
    private void HandleDeletion(AzureSqlFullStateData message)
    {
        try
        {
            if (message == null)
            {
                _logger.LogError("AzureSqlStatementProcessor: HandleDeletion called with null message");
                return;
            }

            if (string.IsNullOrWhiteSpace(message.ResourceName))
            {
                _logger.LogError("AzureSqlStatementProcessor: HandleDeletion called with null or empty ResourceName for application '{ApplicationName}'",
                    message.ApplicationName ?? "Unknown");
                return;
            }

            _logger.LogDebug("AzureSqlStatementProcessor: Searching for resource to delete. ResourceName: '{ResourceName}', Application: '{ApplicationName}', CategoryId: {CategoryId}",
                message.ResourceName, message.ApplicationName ?? "Unknown", CategoryTypeService.AzureSqlStatements.CategoryId);

            // Built with the same key formula as AddOrUpdate; upper-casing means a delete request
            // matches regardless of letter case.
            var key = GetResourceKey(message.ResourceName, message.ApplicationName ?? "Unknown", CategoryTypeService.AzureSqlStatements.CategoryId);
            // TryRemove returns the stored instance, which is then used to find the matching entry
            // in Resources.
            if (_resourcesDict.TryRemove(key, out var removedResource))
            {
                // Remove from ResourceCollection
                Resources.RemoveAll(r => ReferenceEquals(r, removedResource));

                _logger.LogInformation("AzureSqlStatementProcessor: Successfully deleted resource '{ResourceName}' for application '{ApplicationName}'. Remaining resources: {ResourceCount}",
                    message.ResourceName, message.ApplicationName, _resourcesDict.Count);
            }
            else
            {
                _logger.LogWarning("AzureSqlStatementProcessor: Resource '{ResourceName}' for application '{ApplicationName}' not found for deletion",
                    message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlStatementProcessor: Error handling deletion for resource '{ResourceName}', application '{ApplicationName}'",
                message?.ResourceName ?? "Unknown", message?.ApplicationName ?? "Unknown");
        }
    }

    private static string GetResourceKey(string name, string application, int categoryId)
    {
        // Example: name "Blocking", application "Sales" and category 7 give "BLOCKING|SALES|7". A
        // null name or application gives an empty segment, and names that differ only in case map
        // to the same key.
        return $"{name?.ToUpperInvariant()}|{application?.ToUpperInvariant()}|{categoryId}";
    }

    /// <summary>
    ///     Adds or updates a resource in the resource collection and manages resource state.
    /// </summary>
    /// <param name="resource">The resource to add or update</param>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            if (resource == null)
            {
                _logger.LogError("AzureSqlStatementProcessor: AddOrUpdate called with null resource");
                return;
            }

            // Resources with an empty or whitespace name are dropped here, so they never reach
            // Resources or the dictionary.
            if (string.IsNullOrWhiteSpace(resource.Name))
            {
                _logger.LogError("AzureSqlStatementProcessor: AddOrUpdate called with null or empty resource Name");
                return;
            }

            // A null application becomes empty.
            var key = GetResourceKey(resource.Name, resource.Application ?? string.Empty, resource.CategoryId);
            // When the key already exists, the new instance takes over the old one's place rather
            // than being appended beside it.
            if (_resourcesDict.TryGetValue(key, out var existingResource))
            {
                // Check for status changes
                bool statusChanged = existingResource.StatusCode != resource.StatusCode || !string.Equals(existingResource.LogText, resource.LogText, StringComparison.Ordinal);

                // The collection is updated before the dictionary, so the old instance is still
                // the one matched by reference when it is swapped out.
                Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
                _resourcesDict[key] = resource;

                if (statusChanged)
                {
                    _logger.LogInformation("AzureSqlStatementProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}. Application: '{Application}', CategoryId: {CategoryId}",
                        resource.Name, existingResource.StatusCode, resource.StatusCode, resource.Application, resource.CategoryId);
                }
                else
                {
                    _logger.LogTrace("AzureSqlStatementProcessor: Resource '{Name}' unchanged. Status: {StatusCode}",
                        resource.Name, resource.StatusCode);
                }
            }
            else
            {
                // A key not seen before is appended to Resources and recorded in the dictionary,
                // which keeps the two in step.
                Resources.Add(resource);
                _resourcesDict[key] = resource;

                _logger.LogInformation("AzureSqlStatementProcessor: Added new resource '{Name}'. Status: {StatusCode}, Application: '{Application}', CategoryId: {CategoryId}. Total resources: {ResourceCount}",
                    resource.Name, resource.StatusCode, resource.Application, resource.CategoryId, _resourcesDict.Count);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlStatementProcessor: Error in AddOrUpdate for resource '{Name}', application '{Application}'",
                resource?.Name ?? "Unknown", resource?.Application ?? "Unknown");
        }
    }
}
