/*
 * Turns Azure SQL full-state messages into one availability resource per application and keeps
 * them in the public Resources collection. ProcessAsync routes each message. A completion marker
 * sets InitialProsessingComplete, and a delete message removes matching resources. Any other
 * message with full-state data is built into a resource by ProcessInstance and upserted by
 * AddOrUpdate. Messages without full-state data are only logged, and each step catches and logs
 * exceptions from its own work.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Processors;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

/// <summary>
/// Handles Azure SQL instance/connection availability messages.
/// </summary>
public class AzureSqlInstanceProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<AzureSqlInstanceProcessor> _logger;
    private readonly Monitoring _monitoringConfig;

    public SourceType HandledType => SourceType.AzureSqlInstance;
    /// <summary>
    /// Starts false and is only ever set to true, when a message flagged InitialCollectionComplete
    /// arrives; nothing in this class resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// Only AddOrUpdate adds to this collection and only HandleDeletion removes from it, both
    /// matching on Name, CategoryId and Application.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    // No external deps needed for creating per-connection availability resources

    public AzureSqlInstanceProcessor(IOptions<AgentSettingsModel> options, ILogger<AzureSqlInstanceProcessor> logger)
    {
        this._logger = logger;
        this._monitoringConfig = options.Value.Monitoring;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            _logger.LogDebug("AzureSqlInstanceProcessor: Processing message of type {Type}", message.Type);

            // A message without AzureSqlFullStateData goes straight to the trace log and changes
            // nothing.
            if (message.AzureSqlFullStateData is not null)
            {
                // The completion flag is checked first, so a message marked both complete and
                // delete only sets the flag and deletes nothing.
                if (message.AzureSqlFullStateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("AzureSqlInstanceProcessor: Initial collection complete. Total resources: {ResourceCount}", this.Resources.Count);
                    this.InitialProsessingComplete = true;
                }
                else if (message.AzureSqlFullStateData.Delete)
                {
                    _logger.LogInformation("AzureSqlInstanceProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", message.AzureSqlFullStateData.ResourceName, message.AzureSqlFullStateData.ApplicationName);
                    this.HandleDeletion(message.AzureSqlFullStateData);
                }
                else
                {
                    // Anything that is neither a completion marker nor a delete is treated as an
                    // instance report; a missing AzureSqlInstance then throws inside
                    // ProcessInstance and is caught there.
                    _logger.LogDebug("AzureSqlInstanceProcessor: Processing instance for application '{ApplicationName}'", message.AzureSqlFullStateData.ApplicationName);
                    this.ProcessInstance(message.AzureSqlFullStateData);
                }
            }
            else
            {
                _logger.LogTrace("AzureSqlInstanceProcessor: Ignoring message of type {Type}", message.Type);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlInstanceProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    private void ProcessInstance(DataPipelines.AzureSqlFullStateData data)
    {
        try
        {
            var appName = data.ApplicationName;
            var appDescription = data.Description;
            // Creation and deletion both use the AzureSqlDatabase category, so they address the
            // same group of resources.
            var categoryId = CategoryTypeService.AzureSqlDatabase.CategoryId;

            // If AzureSqlInstance is null this throws; the catch below logs it, and no resource is
            // added or changed.
            var isAvailable = data.AzureSqlInstance.IsConnectionAvailable;

            _logger.LogDebug("AzureSqlInstanceProcessor: Creating resource for application '{ApplicationName}', CategoryId: {CategoryId}", appName, categoryId);

            // Name and Application are both the application name, so each application has one
            // resource in this category and a repeat report replaces it. The null-forgiving
            // operator does not stop a null name at runtime.
            var resource = new Resource
            {
                Name = appName!,
                CategoryId = categoryId,
                Application = appName!,
                ApplicationDescription = appDescription,
                StatusCode = ResourceStatusCodeDto.OK,
                LogText = string.Empty,
                ErrorCode = 0
            };

            // Resources start as OK with empty log text; only an unavailable connection switches
            // them to FAIL and copies that connection's log text, e.g. unavailable with text
            // "timeout" gives FAIL with "timeout".
            if (!isAvailable)
            {
                var logText = data.AzureSqlInstance.IsConnectionAvailableLogText;
                resource.StatusCode = ResourceStatusCodeDto.FAIL;
                resource.LogText = logText;

                _logger.LogWarning("AzureSqlInstanceProcessor: Connection '{ConnectionName}' unavailable. Status: {StatusCode}, LogText: {LogText}", appName, resource.StatusCode, logText);
            }
            else
            {
                _logger.LogDebug("AzureSqlInstanceProcessor: Connection '{ConnectionName}' is available. Status: {StatusCode}", appName, resource.StatusCode);
            }

            // Upsert per connection resource
            this.AddOrUpdate(resource);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlInstanceProcessor: Error processing instance for application '{ApplicationName}'", data?.ApplicationName ?? "Unknown");
        }
    }

    private void HandleDeletion(DataPipelines.AzureSqlFullStateData message)
    {
        try
        {
            var resourceName = message.ResourceName;
            var applicationName = message.ApplicationName;
            var categoryId = CategoryTypeService.AzureSqlDatabase.CategoryId;

            _logger.LogDebug("AzureSqlInstanceProcessor: Searching for resource to delete. ResourceName: '{ResourceName}', Application: '{ApplicationName}', CategoryId: {CategoryId}", resourceName, applicationName, categoryId);

            // Name and application match ignoring case, and the category must match exactly.
            // ProcessInstance sets Name to the application name, so a delete only finds a resource
            // when ResourceName equals ApplicationName ignoring case; e.g. "orders" in application
            // "Orders" removes the "Orders" resource.
            var removedCount = this.Resources.RemoveAll(r =>
                string.Compare(r.Name, resourceName, StringComparison.OrdinalIgnoreCase) == 0 &&
                string.Compare(r.Application, applicationName, StringComparison.OrdinalIgnoreCase) == 0 &&
                r.CategoryId == categoryId);

            // Zero removals is logged as a warning only; the collection is left unchanged.
            if (removedCount > 0)
            {
                _logger.LogInformation("AzureSqlInstanceProcessor: Successfully deleted resource '{ResourceName}' for application '{ApplicationName}'. Remaining resources: {ResourceCount}", resourceName, applicationName, this.Resources.Count);
            }
            else
            {
                _logger.LogWarning("AzureSqlInstanceProcessor: Resource '{ResourceName}' for application '{ApplicationName}' not found for deletion", resourceName, applicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlInstanceProcessor: Error handling deletion for resource '{ResourceName}', application '{ApplicationName}'", message?.ResourceName ?? "Unknown", message?.ApplicationName ?? "Unknown");
        }
    }

    private void AddOrUpdate(Resource resource)
    {
        try
        {
            var resourceName = resource.Name;
            var resourceCategoryId = resource.CategoryId;
            var resourceApplication = resource.Application;

            // Find existing before AddOrReplace to detect status transitions
            var existing = this.Resources.FirstOrDefault(r =>
                r.Name == resourceName &&
                r.CategoryId == resourceCategoryId &&
                r.Application == resourceApplication);

            // This predicate uses exact, case-sensitive equality on all three fields to pick the
            // entry that AddOrReplace swaps for the new resource.
            this.Resources.AddOrReplace(resource, r =>
                r.Name == resourceName &&
                r.CategoryId == resourceCategoryId &&
                r.Application == resourceApplication);

            if (existing != null)
            {
                // A change in either status or log text counts as a transition: OK with empty text
                // to FAIL with "timeout" is logged, while two identical FAIL reports reach trace
                // only. A log-text-only change logs the same status on both sides.
                if (existing.StatusCode != resource.StatusCode || existing.LogText != resource.LogText)
                {
                    _logger.LogInformation("AzureSqlInstanceProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}. Application: '{Application}', CategoryId: {CategoryId}", resourceName, existing.StatusCode, resource.StatusCode, resourceApplication, resourceCategoryId);
                }
                else
                {
                    _logger.LogTrace("AzureSqlInstanceProcessor: Resource '{Name}' unchanged. Status: {StatusCode}", resourceName, resource.StatusCode);
                }
            }
            else
            {
                // With no earlier entry this is a first sighting; the total is read after
                // AddOrReplace, so it includes the new resource.
                _logger.LogInformation("AzureSqlInstanceProcessor: Added new resource '{Name}'. Status: {StatusCode}, Application: '{Application}', CategoryId: {CategoryId}. Total resources: {ResourceCount}", resourceName, resource.StatusCode, resourceApplication, resourceCategoryId, this.Resources.Count);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlInstanceProcessor: Error adding/updating resource '{Name}', application '{Application}'", resource?.Name ?? "Unknown", resource?.Application ?? "Unknown");
        }
    }
}
