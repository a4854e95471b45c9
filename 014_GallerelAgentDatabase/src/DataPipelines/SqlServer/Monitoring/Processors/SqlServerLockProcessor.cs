/*
 * Maintains one SQL blocking resource per monitored SQL Server connection, built from full-state
 * messages and kept in Resources. ProcessAsync routes each message by its flags: the
 * end-of-initial-collection marker only sets InitialProsessingComplete, a delete message goes to
 * HandleDeletion, and anything else goes to ProcessLocks. ProcessLocks reads the connection's
 * settings from the current options and picks a status from connection availability, lock errors
 * or the helper's wait-time evaluation. It hands the result to AddOrUpdate, which replaces the
 * entry with the same Name, CategoryId and Application. Each stage catches and logs its own
 * exceptions instead of passing them to the caller.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

public class SqlServerLockProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Ordinal ignore-case comparison used for connection-name lookup and deletion matching, so
    /// "Prod" and "PROD" name the same connection there; AddOrUpdate instead compares with ==,
    /// which is case-sensitive.
    /// </summary>
    private static readonly StringComparer _stringComparer = StringComparer.OrdinalIgnoreCase;

    private readonly ILogger<SqlServerLockProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
    private readonly SqlServerHelperService _sqlServerHelper;
    /// <summary>
    /// Category of the blocking resources, read once at construction; every resource built here
    /// carries it, and deletion only removes entries that have it.
    /// </summary>
    private readonly int _categoryId;

    public SourceType HandledType => SourceType.SqlServerLock;
    /// <summary>
    /// This class only ever sets it to true, when a message reports that initial collection is
    /// complete; the resource count at that moment is logged.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    
    // Defenitions to store in Agent State
    public ResourceCollection Resources { get; } = [];
    public SqlServerLockProcessor(
        IOptionsMonitor<AgentSettingsModel> options,
        ILogger<SqlServerLockProcessor> logger,
        SqlServerHelperService sqlServerHelper)
    {
        _logger = logger;
        _agentSettings = options;
        _sqlServerHelper = sqlServerHelper;
        _categoryId = CategoryTypeService.SqlServerBlocking.CategoryId;
    }

    /// <summary>
    /// Runs synchronously, does not use the token and returns a completed task. Messages without
    /// SqlServerFullStateData are only logged. The initial-completion check runs first, so a marker
    /// message is never treated as a deletion or as lock data, even if it carries them.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            _logger.LogTrace("SqlServerLockProcessor: Processing message of type {Type}", message.Type);

            if (message.SqlServerFullStateData is { } stateData)
            {
                if (stateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("SqlServerLockProcessor: Initial collection complete - {ResourceCount} resources",
                        Resources.Count);
                    InitialProsessingComplete = true;
                }
                else if (message.SqlServerFullStateData.Delete)
                {
                    _logger.LogTrace("SqlServerLockProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'",
                        message.SqlServerFullStateData.ResourceName,
                        message.SqlServerFullStateData.ApplicationName);
                    HandleDeletion(message.SqlServerFullStateData);
                }
                else
                {
                    _logger.LogTrace("SqlServerLockProcessor: Processing lock data for application '{ApplicationName}'",
                        message.SqlServerFullStateData.ApplicationName);
                    ProcessLocks(message.SqlServerFullStateData);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerLockProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Status precedence: missing settings store nothing; an unavailable connection gives
    /// UNAVAILABLE without reading lock data; missing lock data stores nothing, so any earlier
    /// entry stays as it was; lock errors give UNAVAILABLE; a wait time is graded by the helper;
    /// otherwise the resource is OK with empty log text.
    /// </summary>
    private void ProcessLocks(SqlServerFullStateData fullStateData)
    {
        try
        {
            var connectionName = fullStateData.ApplicationName;

            _logger.LogTrace("SqlServerLockProcessor: Processing locks for connection '{ConnectionName}'", connectionName);

            // Settings supply the Lock thresholds passed to the helper; because this check comes
            // first, a connection with no configured settings produces no resource even when it is
            // unavailable.
            var connectionSettings = GetConnectionSettings(connectionName);
            if (connectionSettings is null)
            {
                _logger.LogWarning("SqlServerLockProcessor: Connection settings not found for: {ConnectionName}", connectionName);
                return;
            }

            // A null SqlServerInstance is treated as available, so only an explicit false
            // IsConnectionAvailable takes this branch.
            if (fullStateData.SqlServerInstance is not null && !fullStateData.SqlServerInstance.IsConnectionAvailable)
            {
                _logger.LogWarning("SqlServerLockProcessor: Connection '{ConnectionName}' is unavailable - creating UNAVAILABLE resource", connectionName);

                var unavailableResource = new Resource
                {
                    Application = connectionName,
                    ApplicationDescription = fullStateData.Description,
                    CategoryId = _categoryId,
                    Name = Gallerel.Agent.Database.Models.Constants.SqlBlocking,
                    LogText = "Failed to evaluate SQL Locks because there is no connection to the SQL Server",
                    StatusCode = ResourceStatusCodeDto.UNAVAILABLE,
                    ErrorCode = 0
                };

                AddOrUpdate(unavailableResource);
                return;
            }

            var lockData = fullStateData.SqlServerLock;
            if (lockData is null)
            {
                _logger.LogTrace("SqlServerLockProcessor: No lock data present for connection '{ConnectionName}'", connectionName);
                return;
            }

            // Starts as OK with empty text; the branches below overwrite status and text, and when
            // no wait time is reported it is stored unchanged as OK.
            var resource = new Resource
            {
                Application = connectionName,
                ApplicationDescription = fullStateData.Description,
                CategoryId = _categoryId,
                Name = Gallerel.Agent.Database.Models.Constants.SqlBlocking,
                LogText = string.Empty,
                StatusCode = ResourceStatusCodeDto.OK,
                ErrorCode = 0
            };

            // Skip lock evaluation if we couldn't retrieve lock data (connection error)
            if (lockData.HasBlockingErrors)
            {
                _logger.LogWarning("SqlServerLockProcessor: Lock data has errors for connection '{ConnectionName}'", connectionName);

                resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
                resource.LogText = "Failed to evaluate SQL Locks since there is no connection to the SQL Server";
            }
            else if (lockData.MaxLockWaitTime.HasValue)
            {
                _logger.LogTrace("SqlServerLockProcessor: Evaluating lock wait time {WaitTime}ms for connection '{ConnectionName}'",
                    lockData.MaxLockWaitTime.Value, connectionName);

                // The helper grades the maximum lock wait time (logged as milliseconds) against
                // the connection's Lock settings and returns both the status and the log text
                // shown for the resource.
                resource.StatusCode = _sqlServerHelper.EvaluateMaxLockWaitTime(
                    connectionSettings.Lock,
                    lockData.MaxLockWaitTime.Value,
                    out var logText);

                resource.LogText = logText;
            }
            else
            {
                _logger.LogTrace("SqlServerLockProcessor: No lock wait time data for connection '{ConnectionName}'", connectionName);
            }

            AddOrUpdate(resource);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerLockProcessor: Error processing locks for connection '{ConnectionName}'", fullStateData.ApplicationName);
        }
    }

    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            // Matches Name and Application ignoring case and the category exactly, so a delete
            // naming the connection "prod" removes an entry stored under "Prod"; removing nothing
            // is only logged at debug level.
            var removed = Resources.RemoveAll(r =>
            {
                return
                    _stringComparer.Equals(r.Name, message.ResourceName) &&
                    _stringComparer.Equals(r.Application, message.ApplicationName) &&
                    r.CategoryId == _categoryId;
            });

            if (removed > 0)
            {
                _logger.LogInformation("SqlServerLockProcessor: Removed lock resource '{ResourceName}' for '{ConnectionName}'",
                    message.ResourceName, message.ApplicationName);
            }
            else
            {
                _logger.LogDebug("SqlServerLockProcessor: No resource found to delete for '{ResourceName}' in '{ApplicationName}'",
                    message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerLockProcessor: Error deleting resource '{ResourceName}' for '{ApplicationName}'",
                message.ResourceName, message.ApplicationName);
        }
    }

    /// <summary>
    /// Reads CurrentValue on every call, so settings changed at runtime apply to the next message;
    /// returns null when Monitoring or Connections is null or no name matches.
    /// </summary>
    private SqlServerSettings? GetConnectionSettings(string connectionName)
    {
        return _agentSettings.CurrentValue.Monitoring?.Connections?
            .FirstOrDefault(c => _stringComparer.Equals(c.Name, connectionName));
    }

    /// <summary>
    /// The key is Name, CategoryId and Application compared with ==; the previous entry is fetched
    /// before the replace so its status can be compared with the new one for logging.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            var existingResource = Resources.FirstOrDefault(r => r.Name == resource.Name && r.CategoryId == resource.CategoryId && r.Application == resource.Application);

            // Given the new resource and the same key predicate used above to find the previous
            // entry.
            Resources.AddOrReplace(
                resource,
                r => r.Name == resource.Name && r.CategoryId == resource.CategoryId && r.Application == resource.Application);

            if (existingResource is not null)
            {
                if (existingResource.StatusCode != resource.StatusCode)
                {
                    _logger.LogDebug("SqlServerLockProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}",
                        resource.Name, existingResource.StatusCode, resource.StatusCode);
                }
                else
                {
                    _logger.LogTrace("SqlServerLockProcessor: Resource '{Name}' updated with same status {StatusCode}",
                        resource.Name, resource.StatusCode);
                }
            }
            else
            {
                _logger.LogInformation("SqlServerLockProcessor: Added new resource '{Name}' - Status: {StatusCode}",
                    resource.Name, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerLockProcessor: Error adding or updating resource '{Name}' in application '{Application}'",
                resource.Name, resource.Application);
        }
    }
}
