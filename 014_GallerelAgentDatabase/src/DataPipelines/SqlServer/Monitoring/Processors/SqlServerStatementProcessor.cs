/*
 * Turns SQL statement monitoring messages into Resource entries kept in Resources. ProcessAsync
 * routes each message that carries full state data: a completion marker sets
 * InitialProsessingComplete, a delete request goes to HandleDeletion, and anything else goes to
 * ProcessStatements. ProcessStatements looks up the connection's settings, then derives one
 * resource per statement from the connection state, the statement text, any captured exception
 * (interpreted by GetSQLExceptionResourceStatus) or the return value, and stores it with
 * AddOrUpdate. Resources lives across calls, so entries stay until the same key replaces them or a
 * deletion removes them.
 */
namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Models.Generic;

public class SqlServerStatementProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<SqlServerStatementProcessor> _logger;
    /// <summary>
    /// Read through CurrentValue on each lookup, so connection settings changed at runtime are seen
    /// on the next message.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;

    public SqlServerStatementProcessor(IOptionsMonitor<AgentSettingsModel> options,
        ILogger<SqlServerStatementProcessor> logger)
    {
        _logger = logger;
        _agentSettings = options;
    }

    /// <summary>
    /// Identifies this processor as the handler for SourceType.SqlServerStatement messages.
    /// </summary>
    public SourceType HandledType => SourceType.SqlServerStatement;

    /// <summary>
    /// Work runs synchronously and a completed task is returned. Any exception is logged and
    /// swallowed, so one bad message does not fault the caller. Messages without
    /// SqlServerFullStateData are ignored.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var fullStateData = message.SqlServerFullStateData;

            if (fullStateData is not null)
            {
                // Checked first, so a message flagged both as complete and as a delete is treated
                // only as the completion marker.
                if (fullStateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("Initial collection complete for SQL statement processor");
                    InitialProsessingComplete = true;
                }
                else if (fullStateData.Delete)
                {
                    _logger.LogInformation("Processing deletion request for resource: {ResourceName}, application: {ApplicationName}",
                        message.SqlServerFullStateData.ResourceName,
                        message.SqlServerFullStateData.ApplicationName);
                    this.HandleDeletion(message.SqlServerFullStateData);
                }
                else
                {
                    ProcessStatements(message.SqlServerFullStateData);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing SQL statement message of type: {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Set to true by the first completion marker and never reset in this class.
    /// </summary>
    public bool InitialProsessingComplete { get; set; } = false;

    /// <summary>
    /// Shared by all messages; AddOrUpdate keys entries by Name, CategoryId and Application.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// If no settings exist for the application, nothing is recorded. Otherwise each statement
    /// yields one resource, and every step catches and logs its own failures, so a fault leaves the
    /// resources already stored in place.
    /// </summary>
    private void ProcessStatements(SqlServerFullStateData fullStateData)
    {
        try
        {
            var applicationName = fullStateData.ApplicationName;

            var applicationDescription = fullStateData.Description;

            var categoryId = CategoryTypeService.SqlServerStatements.CategoryId;

            _logger.LogDebug("Processing SQL statements for connection: {ConnectionName}", applicationName);

            // Statements are matched to the connection whose Name equals the message's
            // ApplicationName.
            var connectionSettings = this.GetConnectionSettings(applicationName);

            if (connectionSettings == null)
            {
                _logger.LogWarning("Connection settings not found for connection: {ConnectionName}", applicationName);
                return;
            }

            // A null SqlServerInstance does not count as unavailable; only an explicit false takes
            // this branch.
            if (fullStateData.SqlServerInstance != null && fullStateData.SqlServerInstance.IsConnectionAvailable == false)
            {
                _logger.LogWarning("SQL Server connection unavailable for: {ConnectionName}, marking all SQL statements as unavailable", applicationName);

                // Configured enabled statements are used because no results exist without a
                // connection. Disabled statements get no resource, and any stored resource for
                // them is left as it was.
                var enabledStatements = connectionSettings.SqlStatements.Where(s => s.Enabled).ToList();
                var statementCount = enabledStatements.Count;

                _logger.LogDebug("Creating {StatementCount} unavailable SQL statement resources for connection: {ConnectionName}", statementCount, applicationName);

                foreach (var statement in enabledStatements)
                {
                    var resource = new Resource()
                    {
                        CategoryId = categoryId,
                        Application = applicationName,
                        ApplicationDescription = applicationDescription,
                        Name = statement.DisplayName,
                        Description = statement.Description ?? string.Empty,
                        StatusCode = ResourceStatusCodeDto.Unavailable,
                        LogText = "Failed to evaluate SQL Statement since there is no connection to the SQL Server"
                    };

                    this.AddOrUpdate(resource);
                }

                // Returning here skips the result list even if one is present.
                return;
            }

            var model = fullStateData.SqlServerStatement;

            // No results means no change: stored resources keep their last status.
            if (model == null)
            {
                _logger.LogDebug("No SQL statement data available for connection: {ConnectionName}", applicationName);
                return;
            }

            var processedCount = model.SqlStatements.Count;

            _logger.LogDebug("Processing {StatementCount} SQL statements for connection: {ConnectionName}",
               processedCount, applicationName);

            foreach (var sqlStatement in model.SqlStatements)
            {
                var statementName = sqlStatement.Statement.DisplayName;
                var statementDescription = sqlStatement.Statement.Description ?? string.Empty;

                // Starts as Ok. The checks below may change it in the order empty command,
                // exception, return value, so an empty command wins even if an exception was also
                // captured.
                var resource = new Resource()
                {
                    CategoryId = categoryId,
                    Application = applicationName,
                    ApplicationDescription = applicationDescription,
                    Name = statementName,
                    Description = statementDescription,
                    StatusCode = ResourceStatusCodeDto.Ok
                };

                // Commands that contain only whitespace also count as empty.
                if (string.IsNullOrWhiteSpace(sqlStatement.Statement.ExecuteCommand))
                {
                    _logger.LogWarning("SQL statement is empty for statement: {StatementName} in connection: {ConnectionName}",
                        statementName, applicationName);

                    resource.LogText = Constants.STATEMENT_IS_EMPTY;
                    resource.StatusCode = ResourceStatusCodeDto.Unavailable;
                }
                else if (sqlStatement.Exception != null)
                {
                    // Exception occurred during execution
                    if (sqlStatement.Exception is SqlException sqlEx)
                    {
                        _logger.LogError(sqlEx, "SQL exception occurred for statement: {StatementName} in connection: {ConnectionName}",
                            statementName, applicationName);

                        // Both the status and the text come from the exception's error numbers and
                        // State.
                        resource.StatusCode = GetSQLExceptionResourceStatus(sqlEx, out var sqlLogText);
                        resource.LogText = sqlLogText;
                    }
                    else
                    {
                        _logger.LogError(sqlStatement.Exception, "Exception occurred for statement: {StatementName} in connection: {ConnectionName}",
                            statementName, applicationName);

                        resource.StatusCode = ResourceStatusCodeDto.Unavailable;
                        resource.LogText = sqlStatement.Exception.Message;
                    }
                }
                else
                {
                    // The statement's Result becomes LogText in every case that has no exception,
                    // including Ok.
                    resource.LogText = sqlStatement.Result;

                    // The sign of ReturnValue picks the status: for example 2 gives Warning, -1
                    // gives Error and 0 keeps Ok.
                    if (sqlStatement.ReturnValue > 0)
                    {
                        _logger.LogWarning("SQL statement returned warning status for statement: {StatementName}, returnValue: {ReturnValue} in connection: {ConnectionName}",
                            statementName, sqlStatement.ReturnValue, applicationName);

                        resource.StatusCode = ResourceStatusCodeDto.Warning;
                    }
                    else if (sqlStatement.ReturnValue < 0)
                    {
                        _logger.LogError("SQL statement returned error status for statement: {StatementName}, returnValue: {ReturnValue} in connection: {ConnectionName}",
                            statementName, sqlStatement.ReturnValue, applicationName);

                        resource.StatusCode = ResourceStatusCodeDto.Error;
                    }
                    else
                    {
                        _logger.LogDebug("SQL statement executed successfully for statement: {StatementName} in connection: {ConnectionName}",
                            statementName, applicationName);
                    }
                }

                // Each result replaces any earlier resource with the same name for this connection
                // and category.
                this.AddOrUpdate(resource);
            }

            _logger.LogInformation("Completed processing {StatementCount} SQL statements for connection: {ConnectionName}",
                processedCount, applicationName);
        }
        catch (Exception ex)
        {
            // The ?. guard keeps this log call from throwing a second time.
            _logger.LogError(ex, "Error processing SQL statements for connection: {ConnectionName}", fullStateData?.ApplicationName ?? "unknown");
        }
    }

    /// <summary>
    /// Handle deletion of SQL statement resources
    /// </summary>
    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            string resourceName = message.ResourceName;
            string applicationName = message.ApplicationName;
            int categoryId = CategoryTypeService.SqlServerStatements.CategoryId;

            // Name and application compare case-insensitively and category compares exactly. Every
            // matching entry is removed, and the returned value is logged as the count, which is 0
            // when nothing matched.
            var removed = this.Resources.RemoveAll(r =>
                string.Compare(r.Name, resourceName, StringComparison.OrdinalIgnoreCase) == 0 &&
                string.Compare(r.Application, applicationName, StringComparison.OrdinalIgnoreCase) == 0 &&
                r.CategoryId == categoryId);

            _logger.LogDebug("Removed {ResourceCount} SQL statement resources for resource: {ResourceName}, application: {ApplicationName}",
                removed, resourceName, applicationName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling deletion for resource: {ResourceName}, application: {ApplicationName}",
                message?.ResourceName ?? "unknown", message?.ApplicationName ?? "unknown");
        }
    }

    /// <summary>
    /// Get connection settings from SqlServerSettings based on connection name
    /// </summary>
    private SqlServerSettings GetConnectionSettings(string connectionName)
    {
        try
        {
            // A null at any level of settings, Monitoring or Connections yields null instead of
            // throwing. Names compare case-insensitively, and when names repeat the first
            // connection wins.
            var settings = this._agentSettings?.CurrentValue?.Monitoring?.Connections?.FirstOrDefault(c => string.Equals(c.Name, connectionName, StringComparison.OrdinalIgnoreCase));

            return settings;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving connection settings for connection: {ConnectionName}", connectionName);
            // Callers treat null the same as an unknown connection.
            return null;
        }
    }

    /// <summary>
    /// Add or update resource in the collection
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            // Looked up before the replace so the previous status can still be compared
            // afterwards. The keys here use ordinal, case-sensitive string equality.
            var existing = this.Resources.FirstOrDefault(r => r.Name == resource.Name &&
                                                              r.CategoryId == resource.CategoryId &&
                                                              r.Application == resource.Application);

            // Uses the same key as the lookup above, so the new resource takes the old one's place
            // or is added as new.
            this.Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.CategoryId == resource.CategoryId && r.Application == resource.Application);

            if (existing != null)
            {
                // Only status changes are logged. A repeat with the same status, even with a new
                // LogText, is replaced silently.
                if (existing.StatusCode != resource.StatusCode)
                {
                    _logger.LogInformation("Updated SQL statement resource: {Name} for application: {Application} - Status changed to: {StatusCode}",
                        resource.Name, resource.Application, resource.StatusCode);
                }
            }
            else
            {
                _logger.LogInformation("Added new SQL statement resource: {Name} for application: {Application} - Status: {StatusCode}",
                    resource.Name, resource.Application, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding or updating SQL statement resource: {Name} for application: {Application}",
                resource.Name, resource.Application);
        }
    }

    /// <summary>
    /// Interprets SQL exceptions and returns appropriate status with error message
    /// </summary>
    private ResourceStatusCodeDto GetSQLExceptionResourceStatus(SqlException sqlEx, out string logText)
    {
        // Assigned first because an out parameter must be set on every path, including the catch.
        logText = string.Empty;
        try
        {
            _logger.LogDebug("Processing SQL exception with {ErrorCount} errors, State: {State}",
                sqlEx.Errors.Count, sqlEx.State);

            // Base status before any error number is examined: State 1 gives Error, and any other
            // State gives Warning.
            var status = sqlEx.State == 1 ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.Warning;

            StringBuilder errorMessages = new();

            foreach (SqlError error in sqlEx.Errors)
            {
                // A newline goes before every message except the first, so messages A and B become
                // A, a line break, then B.
                if (errorMessages.Length > 0)
                    errorMessages.AppendLine(); // Line break between messages

                // Check for specific error codes and adjust status accordingly
                if (error.Number == 229) // Access denied
                {
                    _logger.LogWarning("SQL Error 229 (access denied) encountered, marking as unavailable");

                    status = ResourceStatusCodeDto.Unavailable;
                    logText = "Cannot evaluate the resource as access is denied.";

                    // Returns at once with fixed text and ignores the messages of earlier or later
                    // errors in the list.
                    return status;
                }
                else if (error.Number == 53) // A network related or instance-specific error occurred
                {
                    _logger.LogWarning("SQL Error 53 (connection error) encountered, marking as unavailable");
                    status = ResourceStatusCodeDto.Unavailable;
                    logText = "The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + error.Message;

                    return status;
                }

                // Only messages from errors reached before an early return are collected.
                errorMessages.Append(error.Message);

                if (error.Number == 2812 ||  // Could not find stored procedure
                    error.Number == 4060 ||  // Cannot open database
                    error.Number == 18456 || // Login failed
                    error.Number == -1 ||    // Communication errors
                    error.Number == 53)      // Connection error details
                {
                    _logger.LogWarning("SQL Error {ErrorNumber} encountered, marking as unavailable", error.Number);
                    // No later error in the loop resets Unavailable, so one listed number among
                    // several errors decides the result.
                    status = ResourceStatusCodeDto.Unavailable;
                }
                else if (error.Number == 8115) // Arithmetic overflow
                {
                    _logger.LogWarning("SQL Error 8115 (arithmetic overflow) encountered, marking as unavailable");
                    status = ResourceStatusCodeDto.Unavailable;
                }
            }

            // Unavailable reports the gathered messages, while Error or Warning reports the
            // exception's Message. For example, errors 4060 then 18456 give Unavailable with both
            // messages on two lines. One unlisted error with State 1 gives Error with
            // sqlEx.Message.
            if (status != ResourceStatusCodeDto.Unavailable)
            {
                logText = sqlEx.Message;
            }
            else
            {
                logText = errorMessages.ToString();
            }

            return status;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing SQL exception details");

            // If reading the errors fails, the result falls back to Error with the exception's own
            // message.
            logText = sqlEx?.Message ?? "Unknown SQL error occurred";

            return ResourceStatusCodeDto.Error;
        }
    }
}
