/*
 * Keeps one dashboard resource per SQL Server connection showing whether the instance could be
 * reached, stored in Resources. ProcessAsync routes each message: an initial-collection marker
 * sets the completion flag, a delete message removes that connection's resource, and other state
 * data goes to ProcessInstance. ProcessInstance builds a resource whose name and application are
 * both the connection's ApplicationName, and grades it from the instance's error text and
 * availability flag. AddOrUpdate passes each resource to Resources.AddOrReplace, keyed on name,
 * category and application, so a new message for a connection replaces its earlier entry.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

/// <summary>
/// Processor for SQL Server instance monitoring data from SqlServerFullStateData.
/// Converts instance connectivity information to Resources for dashboard display.
/// Monitors whether SQL Server instance is available and accessible.
/// </summary>
public class SqlServerInstanceProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    #region Fields

    /// <summary>
    /// Case-insensitive ordinal comparison used for all resource key matches in this class.
    /// </summary>
    private static readonly StringComparer _stringComparer = StringComparer.OrdinalIgnoreCase;

    private readonly ILogger<SqlServerInstanceProcessor> _logger;
    private readonly Gallerel.Agent.Database.Settings.Monitoring _monitoringConfig;
    private readonly int _categoryId;

    public SourceType HandledType => SourceType.SqlServerInstance;
    /// <summary>
    /// Set to true only by the initial-collection marker in ProcessAsync; nothing in this class
    /// resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; set; } = false;

    /// <summary>
    /// Gets the resource collection containing processed instance monitoring data.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerInstanceProcessor"/> class.
    /// </summary>
    /// <param name="options">Agent settings containing monitoring configuration.</param>
    /// <param name="logger">Logger instance for diagnostic information.</param>
    public SqlServerInstanceProcessor(
        IOptions<AgentSettingsModel> options,
        ILogger<SqlServerInstanceProcessor> logger)
    {
        _logger = logger;
        _monitoringConfig = options.Value.Monitoring;
        // Fixed at construction and used both when building resources and when matching them for
        // deletion.
        _categoryId = CategoryTypeService.SqlServerInstance.CategoryId;
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Processes SQL Server instance monitoring messages and converts them to resources.
    /// </summary>
    /// <param name="message">The monitoring message containing SQL Server instance data.</param>
    /// <param name="token">Cancellation token for the processing operation.</param>
    /// <returns>A completed task.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        _logger.LogTrace("SqlServerInstanceProcessor: Processing message of type {Type}", message.Type);

        // Exceptions are logged and swallowed and a completed task is always returned; the token
        // is not read.
        try
        {
            // Case order matters: the initial-collection marker wins over Delete, and a null
            // SqlServerFullStateData reaches default.
            switch (message.SqlServerFullStateData)
            {
                case { InitialCollectionComplete: true }:
                    _logger.LogInformation("SqlServerInstanceProcessor: Initial collection complete. Total resources: {ResourceCount}", Resources.Count);
                    InitialProsessingComplete = true;
                    break;

                case { Delete: true }:
                    _logger.LogDebug("SqlServerInstanceProcessor: Deleting resource for application '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);
                    HandleDeletion(message.SqlServerFullStateData);
                    break;

                case var fullStateData when fullStateData != null:
                    _logger.LogTrace("SqlServerInstanceProcessor: Processing instance data for '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);
                    ProcessInstance(message.SqlServerFullStateData);
                    break;

                default:
                    _logger.LogTrace("SqlServerInstanceProcessor: Ignoring message type {Type}", message.Type);
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerInstanceProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Processes instance data from SqlServerFullStateData.
    /// </summary>
    private void ProcessInstance(SqlServerFullStateData data)
    {
        try
        {
            _logger.LogTrace("SqlServerInstanceProcessor: Creating resource for '{ApplicationName}'", data.ApplicationName);

            // Create instance resource
            var instanceData = data.SqlServerInstance;
            // Name and Application are both the connection name, so each connection maps to one
            // key in this category. The resource starts as Ok with empty text and error code 0.
            var instanceResource = new Resource
            {
                Name = data.ApplicationName,
                CategoryId = _categoryId,
                Application = data.ApplicationName,
                ApplicationDescription = data.Description,
                StatusCode = ResourceStatusCodeDto.Ok,
                LogText = string.Empty,
                ErrorCode = 0
            };

            // Check for connection errors
            if (!string.IsNullOrEmpty(instanceData?.Error))
            {
                // Non-empty Error text takes precedence over the availability flag and becomes the
                // LogText.
                instanceResource.StatusCode = ResourceStatusCodeDto.Unavailable;
                instanceResource.LogText = instanceData.Error;
                _logger.LogWarning("SqlServerInstanceProcessor: Connection '{ConnectionName}' has error: {Error}",
                    data.ApplicationName, instanceData.Error);
            }
            // Check connection availability
            else if (instanceData is { IsConnectionAvailable: false })
            {
                // Only an explicit false flag reaches here; the reason text comes from
                // IsConnectionAvailableLogText.
                instanceResource.StatusCode = ResourceStatusCodeDto.Unavailable;
                instanceResource.LogText = instanceData.IsConnectionAvailableLogText;
                _logger.LogWarning("SqlServerInstanceProcessor: Connection '{ConnectionName}' unavailable: {LogText}",
                    data.ApplicationName, instanceData.IsConnectionAvailableLogText);
            }
            else
            {
                // Reached when there is no error text and the flag is not false, including when
                // SqlServerInstance is null, so the resource stays Ok.
                _logger.LogDebug("SqlServerInstanceProcessor: Connection '{ConnectionName}' is available",
                    data.ApplicationName);
            }

            // Every outcome is stored, so an instance that recovers overwrites its earlier
            // Unavailable entry with Ok.
            AddOrUpdate(instanceResource);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerInstanceProcessor: Error processing instance data for '{ApplicationName}'",
                data?.ApplicationName ?? "unknown");
        }
    }

    /// <summary>
    /// Handles resource deletion for instance monitors.
    /// </summary>
    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            // Both Name and Application are matched to the message's ApplicationName, mirroring
            // how ProcessInstance builds the key; the message's ResourceName plays no part here.
            var removedCount = Resources.RemoveAll(r =>
                _stringComparer.Equals(r.Name, message.ApplicationName) &&
                _stringComparer.Equals(r.Application, message.ApplicationName) &&
                r.CategoryId == _categoryId);

            if (removedCount > 0)
            {
                // The count is read after removal, so it shows what remains.
                _logger.LogInformation("SqlServerInstanceProcessor: Removed resource '{Name}'. Remaining resources: {ResourceCount}",
                    message.ApplicationName, Resources.Count);
            }
            else
            {
                _logger.LogDebug("SqlServerInstanceProcessor: Resource '{Name}' not found for deletion", message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerInstanceProcessor: Error deleting resource '{ApplicationName}'",
                message?.ApplicationName ?? "unknown");
        }
    }

    /// <summary>
    /// Adds a new resource or updates an existing one.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            // Looked up before the replace so the old status and text can be compared below.
            var existingResource = Resources
                .FirstOrDefault(r =>
                _stringComparer.Equals(r.Name, resource.Name) &&
                r.CategoryId == resource.CategoryId &&
                _stringComparer.Equals(r.Application, resource.Application));

            Resources.AddOrReplace(resource, r =>
                _stringComparer.Equals(r.Name, resource.Name) &&
                r.CategoryId == resource.CategoryId &&
                _stringComparer.Equals(r.Application, resource.Application));

            // Unlike the backup processor, a change in LogText alone also counts as a change, so a
            // new error message under the same Unavailable status is logged at Information.
            if (existingResource is not null && (existingResource.StatusCode != resource.StatusCode ||
                existingResource.LogText != resource.LogText))
            {
                _logger.LogInformation("SqlServerInstanceProcessor: Resource '{Name}' status changed: {OldStatus} -> {NewStatus}",
                    resource.Name, existingResource.StatusCode, resource.StatusCode);
            }
            else if (existingResource is not null)
            {
                _logger.LogTrace("SqlServerInstanceProcessor: Resource '{Name}' unchanged - Status: {StatusCode}",
                    resource.Name, resource.StatusCode);
            }
            else
            {
                // Resources.Count here already includes the resource just added.
                _logger.LogInformation("SqlServerInstanceProcessor: Added new resource '{Name}' - Status: {StatusCode}. Total resources: {ResourceCount}",
                    resource.Name, resource.StatusCode, Resources.Count);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerInstanceProcessor: Error adding/updating resource '{ResourceName}'",
                resource?.Name ?? "unknown");
        }
    }

    #endregion Private Methods
}
