/*
 * Keeps one SQL Server Agent resource per monitored connection, built from full-state messages and
 * kept in Resources. ProcessAsync routes messages as SqlServerLockProcessor does: the
 * initial-collection marker sets InitialProsessingComplete, delete messages go to HandleDeletion,
 * and the rest go to ProcessServices. ProcessServices names the resource after the first service
 * whose name begins with "SQL Server Agent (" or falls back to a constant, then sets the status
 * from connection availability, the service's running state and a service-error flag. AddOrUpdate
 * and HandleDeletion treat every entry in the same category and application whose name is the
 * category name or starts with that prefix as one resource, so a changed service name leaves one
 * entry rather than two.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

public class SqlServerServiceProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private static readonly StringComparer _stringComparer = StringComparer.OrdinalIgnoreCase;

    private readonly ILogger<SqlServerServiceProcessor> _logger;
    /// <summary>
    /// Monitoring settings are captured once from IOptions at construction and are not re-read per
    /// message.
    /// </summary>
    private readonly Settings.Monitoring _monitoringConfig;
    private readonly int _categoryId;

    public SourceType HandledType => SourceType.SqlServerService;
    public bool InitialProsessingComplete { get; set; }
    
    // Defenitions to store in Agent State
    public ResourceCollection Resources { get; } = [];
    public SqlServerServiceProcessor(
        IOptions<AgentSettingsModel> options,
        ILogger<SqlServerServiceProcessor> logger)
    {
        _logger = logger;
        _monitoringConfig = options.Value.Monitoring;
        _categoryId = CategoryTypeService.SqlServerAgent.CategoryId;
    }

    /// <summary>
    /// Synchronous, ignores the token and logs exceptions instead of throwing them. A message
    /// without SqlServerFullStateData is ignored; the initial-completion check runs first, so a
    /// marker is never handled as a deletion or as service data.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            _logger.LogTrace("SqlServerServiceProcessor: Processing message of type {Type}", message.Type);

            if (message.SqlServerFullStateData is { } stateData)
            {
                if (stateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("SqlServerServiceProcessor: Initial collection complete - {ResourceCount} resources",
                        Resources.Count);
                    InitialProsessingComplete = true;
                }
                else if (message.SqlServerFullStateData.Delete)
                {
                    _logger.LogTrace("SqlServerServiceProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'",
                        message.SqlServerFullStateData.ResourceName,
                        message.SqlServerFullStateData.ApplicationName);
                    HandleDeletion(message.SqlServerFullStateData);
                }
                else
                {
                    _logger.LogTrace("SqlServerServiceProcessor: Processing service data for application '{ApplicationName}'",
                        message.SqlServerFullStateData.ApplicationName);
                    ProcessServices(message.SqlServerFullStateData);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerServiceProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Precedence: an unavailable connection gives UNAVAILABLE; missing service data stores nothing
    /// and leaves any earlier entry untouched; a found agent that is not Running gives NOT_OK; a
    /// missing agent leaves the status OK; and HasServiceErrors overrides all of these with
    /// UNAVAILABLE.
    /// </summary>
    private void ProcessServices(SqlServerFullStateData fullStateData)
    {
        try
        {
            var connectionName = fullStateData.ApplicationName;

            // The prefix match uses the default StartsWith, which is case-sensitive and
            // culture-aware, unlike IsSqlServerAgentResourceName. With services "SQL Server Agent
            // (INST1)" and "SQL Server Agent (INST2)", only the first one listed is used.
            var sqlServerAgentService = fullStateData?.SqlServerService?.Services
                .FirstOrDefault(s => s.Name.StartsWith("SQL Server Agent ("));
            // Resolved before the availability check, so the UNAVAILABLE entry below carries the
            // same name as a normal one: "SQL Server Agent (INST1)" when that service is listed,
            // otherwise the constant.
            var resourceName = sqlServerAgentService?.Name ?? Gallerel.Agent.Database.Models.Constants.SqlServerAgent;

            _logger.LogTrace("SqlServerServiceProcessor: Processing services for connection '{ConnectionName}'", connectionName);

            // A null SqlServerInstance counts as available; only an explicit false takes this
            // branch, which does not need SqlServerService to be present.
            if (fullStateData.SqlServerInstance is not null && !fullStateData.SqlServerInstance.IsConnectionAvailable)
            {
                _logger.LogWarning("SqlServerServiceProcessor: Connection '{ConnectionName}' is unavailable - creating UNAVAILABLE resource", connectionName);

                var unavailableResource = new Resource
                {
                    Application = connectionName,
                    ApplicationDescription = fullStateData.Description,
                    Name = resourceName,
                    CategoryId = _categoryId,
                    StatusCode = ResourceStatusCodeDto.UNAVAILABLE,
                    LogText = "Failed to evaluate SQL Server Agent because there is no connection to the SQL Server"
                };

                AddOrUpdate(unavailableResource);
                return;
            }

            var serviceData = fullStateData.SqlServerService;
            if (serviceData is null)
            {
                _logger.LogTrace("SqlServerServiceProcessor: No service data present for connection '{ConnectionName}'", connectionName);
                return;
            }

            // Starts as OK with empty text; a missing agent service is only logged and leaves this
            // status in place.
            var resource = new Resource
            {
                Application = connectionName,
                ApplicationDescription = fullStateData.Description,
                Name = resourceName,
                CategoryId = _categoryId,
                StatusCode = ResourceStatusCodeDto.OK,
                LogText = string.Empty
            };

            // Look for SQL Server Agent service
            if (sqlServerAgentService is not null)
            {
                _logger.LogTrace("SqlServerServiceProcessor: Found SQL Server Agent service '{ServiceName}' with status {Status} for connection '{ConnectionName}'",
                    sqlServerAgentService.Name,
                    sqlServerAgentService.Status,
                    connectionName);

                // Any status other than Running marks the resource NOT_OK.
                if (sqlServerAgentService.Status != ServiceStatus.Running)
                {
                    _logger.LogWarning("SqlServerServiceProcessor: SQL Server Agent '{ServiceName}' is not running (Status: {Status}) for connection '{ConnectionName}'",
                        sqlServerAgentService.Name,
                        sqlServerAgentService.Status,
                        connectionName);
                    
                    resource.LogText = "Stopped; SQL Server Agent is not running";
                    resource.StatusCode = ResourceStatusCodeDto.NOT_OK;
                }
            }
            else
            {
                _logger.LogWarning("SqlServerServiceProcessor: SQL Server Agent service not found for connection '{ConnectionName}'", connectionName);
            }

            // Checked after the agent status, so errors replace a NOT_OK result too: a stopped
            // agent plus service errors ends as UNAVAILABLE with the diagnostics text.
            if (serviceData.HasServiceErrors)
            {
                _logger.LogWarning("SqlServerServiceProcessor: Service data has errors for connection '{ConnectionName}'", connectionName);

                resource.LogText = "Unknown state, please review the diagnostics file for additional information.";
                resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
            }

            AddOrUpdate(resource);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerServiceProcessor: Error processing services for connection '{ConnectionName}'", fullStateData.ApplicationName);
        }
    }

    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            // Within the message's application and this category, removes the entry with the
            // requested name and any agent-style name. Example: a delete for "SQL Server Agent
            // (INST1)" also removes an entry left as "SQL Server Agent (OLD)" or as the category
            // name in the same application.
            var removed = Resources.RemoveAll(r =>
            {
                var isSameApplicationAndCategory =
                    r.CategoryId == _categoryId &&
                    _stringComparer.Equals(r.Application, message.ApplicationName);

                if (!isSameApplicationAndCategory)
                {
                    return false;
                }

                // Catch both exact-name resources and legacy/variant service names from the same category.
                return _stringComparer.Equals(r.Name, message.ResourceName) ||
                       IsSqlServerAgentResourceName(r.Name);
            });

            if (removed > 0)
            {
                _logger.LogInformation("SqlServerServiceProcessor: Removed service resource '{ResourceName}' for '{ConnectionName}'",
                    message.ResourceName, message.ApplicationName);
            }
            else
            {
                _logger.LogDebug("SqlServerServiceProcessor: No resource found to delete for '{ResourceName}' in '{ApplicationName}'",
                    message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerServiceProcessor: Error deleting resource '{ResourceName}' for '{ApplicationName}'",
                message.ResourceName, message.ApplicationName);
        }
    }

    private Settings.Database.SqlServer.SqlServerSettings? GetConnectionSettings(string connectionName)
    {
        return _monitoringConfig?.Connections?
            .FirstOrDefault(c => _stringComparer.Equals(c.Name, connectionName));
    }

    private void AddOrUpdate(Resource resource)
    {
        try
        {
            // Collects every entry treated as this connection's agent resource: same category,
            // same application ignoring case, and either the same name or an agent-style name.
            var existingResources = Resources
                .Where(r => r.CategoryId == resource.CategoryId &&
                           (_stringComparer.Equals(r.Application, resource.Application) &&
                            (_stringComparer.Equals(r.Name, resource.Name) || IsSqlServerAgentResourceName(r.Name))))
                .ToList();

            // Prefers an exact name match, otherwise the first candidate. Example: stored "SQL
            // Server Agent (OLD)" as OK and incoming "SQL Server Agent (NEW)" as NOT_OK give no
            // exact match, so OLD is picked; the status change is logged because it is tested
            // before the name change, and OLD is then replaced.
            var existingResource = existingResources.FirstOrDefault(r => _stringComparer.Equals(r.Name, resource.Name))
                ?? existingResources.FirstOrDefault();

            if (existingResource is not null)
            {
                var statusChanged = existingResource.StatusCode != resource.StatusCode;
                var nameChanged = !_stringComparer.Equals(existingResource.Name, resource.Name);

                if (statusChanged)
                {
                    _logger.LogDebug("SqlServerServiceProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}",
                        resource.Name, existingResource.StatusCode, resource.StatusCode);
                }
                else if (nameChanged)
                {
                    _logger.LogDebug("SqlServerServiceProcessor: Resource name changed from '{OldName}' to '{NewName}'",
                        existingResource.Name, resource.Name);
                }
                else
                {
                    _logger.LogTrace("SqlServerServiceProcessor: Resource '{Name}' updated with same status {StatusCode}",
                        resource.Name, resource.StatusCode);
                }

                // Targets the chosen entry by reference, so only that object is matched even when
                // several candidates share its name and application.
                Resources.AddOrReplace(
                    resource,
                    r => ReferenceEquals(r, existingResource));

                // Remove any additional stale service resource for the same application/category.
                var removedDuplicates = Resources.RemoveAll(r => !ReferenceEquals(r, resource) &&
                    r.CategoryId == resource.CategoryId &&
                    _stringComparer.Equals(r.Application, resource.Application) &&
                    (_stringComparer.Equals(r.Name, resource.Name) || IsSqlServerAgentResourceName(r.Name)));

                if (removedDuplicates > 0)
                {
                    _logger.LogInformation("SqlServerServiceProcessor: Removed {Count} duplicate service resource(s) for '{ConnectionName}'",
                        removedDuplicates, resource.Application);
                }
            }
            else
            {
                // No candidate exists, so the resource is appended directly rather than through
                // AddOrReplace.
                Resources.Add(resource);

                _logger.LogInformation("SqlServerServiceProcessor: Added new resource '{Name}' - Status: {StatusCode}",
                    resource.Name, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerServiceProcessor: Error updating resource '{ResourceName}' for application '{ApplicationName}'",
                resource.Name, resource.Application);
        }
    }

    /// <summary>
    /// True when the name equals the category's own name or starts with "SQL Server Agent ("
    /// ignoring case; "sql server agent (INST1)" qualifies, while a bare "SQL Server Agent"
    /// qualifies only if it equals the category name.
    /// </summary>
    private static bool IsSqlServerAgentResourceName(string resourceName)
    {
        return _stringComparer.Equals(resourceName, CategoryTypeService.SqlServerAgent.Name) ||
               resourceName.StartsWith("SQL Server Agent (", StringComparison.OrdinalIgnoreCase);
    }
}
