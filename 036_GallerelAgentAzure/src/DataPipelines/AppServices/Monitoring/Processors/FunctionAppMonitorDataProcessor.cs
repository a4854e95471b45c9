using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;

/// <summary>
/// Processes Azure Function App monitoring data from messages.
/// Evaluates Function App health and status and aggregates into Gallerel resources.
/// </summary>
public class FunctionAppMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<FunctionAppMonitorDataProcessor> _logger;

    /// <summary>
    /// Gets resources evaluated from messages.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Gets a value indicating whether the initial processing is complete.
    /// Set to true when the initial collection of the Function App inventory is done.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    /// <summary>
    /// Gets the handled data type.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringFunctionApp;

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionAppMonitorDataProcessor"/> class.
    /// </summary>
    public FunctionAppMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<FunctionAppMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <inheritdoc/>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            switch (message.AppServicesMonitoringType)
            {
                // The switch takes the first matching case, so a message that flags the inventory
                // as complete only sets the flag and none of its FunctionApps are evaluated.
                case { InitialCollectionComplete: true }:
                    InitialProsessingComplete = true;
                    break;
                // Any non-null payload lands here. A null payload falls through to the default
                // case.
                case { } monitoringData:
                    foreach (var functionApp in monitoringData.FunctionApps)
                    {
                        if (functionApp.Delete)
                        {
                            HandleResourceDeletion(functionApp);
                        }
                        else
                        {
                            var resource = EvaluateFunctionApp(functionApp);
                            AddOrUpdate(resource);
                        }
                    }
                    break;
                default:
                    _logger.LogWarning("Received message with null AppServicesMonitoringType");
                    break;
            }
        }
        catch (Exception ex)
        {
            // An exception partway through the loop leaves the apps already handled in Resources
            // and skips the rest of the batch.
            _logger.LogError(ex, "Error processing Function App data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates Function App monitoring data to determine status.
    /// </summary>
    private Resource EvaluateFunctionApp(FunctionAppMonitoringData functionAppData)
    {
        // This must equal the category passed in HandleResourceDeletion, because removal also
        // matches on CategoryId.
        var categoryId = 12;

        var resource = new Resource
        {
            Name = functionAppData.FunctionAppName,
            Description = $"Function App in {functionAppData.ResourceGroup}",
            CategoryId = categoryId,
            Application = $"{functionAppData.SubscriptionDisplayName}/{functionAppData.ResourceGroup}",
            ApplicationDescription = $"{functionAppData.SubscriptionDisplayName}/{functionAppData.ResourceGroup}",
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate Function App state
        var state = functionAppData.State?.ToLowerInvariant() ?? string.Empty;

        // Check if the state is in running state
        if (state != "running")
        {
            // State is compared case-insensitively, and a null State becomes empty, so it counts
            // as not running. This check runs before the FunctionsEnabled check, so a stopped app
            // still gets a warning when monitoring is disabled.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"The site is not in the running state. Current state is: {functionAppData.State ?? string.Empty}";
            // Only the not-running case sets a nonzero ErrorCode. Every other outcome keeps 0.
            resource.ErrorCode = 1;

            // The log shows "(null)" for a missing state, while LogText shows an empty value.
            _logger.LogWarning(
                "Function App '{FunctionAppName}' is not running. Current state: '{State}'",
                functionAppData.FunctionAppName,
                functionAppData.State ?? "(null)");

            return resource;
        }

        // Check if Azure Function monitoring is disabled in subscription configuration
        // This check comes first because if Function monitoring is explicitly disabled in the subscription config,
        // we should skip further checks even if Function App Insights isn't enabled or accessible
        if (!functionAppData.FunctionsEnabled)
        {
            resource.StatusCode = ResourceStatusCodeDto.Unknown;
            resource.LogText = "Azure function monitoring is disabled in this subscription configuration";

            _logger.LogDebug(
                "Function App '{FunctionAppName}' has monitoring disabled in subscription configuration",
                functionAppData.FunctionAppName);

            return resource;
        }

        // Check if Azure Function monitoring is enabled
        if (functionAppData.AzureMonitoringIsEnabled)
        {
            // Check for app settings exception
            if (functionAppData.AppSettingsAvailable == false)
            {
                resource.StatusCode = ResourceStatusCodeDto.Unknown;
                resource.LogText = "There is a problem to get the configuration for this web site, please review access rights";

                _logger.LogDebug(
                    "Function App '{FunctionAppName}' cannot access app settings configuration",
                    functionAppData.FunctionAppName);

                return resource;
            }

            // Check if Application Insights is enabled
            if (string.IsNullOrEmpty(functionAppData.AppInsightsInstrumentationKey))
            {
                resource.StatusCode = ResourceStatusCodeDto.Unknown;
                resource.LogText = "The site does not seem to have Application Insights enabled. Azure function monitoring is currently limited";

                _logger.LogDebug(
                    "Function App '{FunctionAppName}' does not have Application Insights enabled",
                    functionAppData.FunctionAppName);

                return resource;
            }
        }

        // Default OK status
        _logger.LogDebug(
            "Function App '{FunctionAppName}' evaluated as OK",
            functionAppData.FunctionAppName);

        return resource;
    }

    /// <summary>
    /// Adds or updates a resource in the collection.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // A match needs both Name and Application, but not CategoryId. RemoveResource matches on
        // all three.
        var existingResource = Resources.FirstOrDefault(r =>
            r.Name == resource.Name && r.Application == resource.Application);

        if (existingResource != null)
        {
            // Update existing resource
            existingResource.Description = resource.Description;
            // The existing instance is updated in place, and every field except the Name and
            // Application key is overwritten.
            existingResource.CategoryId = resource.CategoryId;
            existingResource.ApplicationDescription = resource.ApplicationDescription;
            existingResource.StatusCode = resource.StatusCode;
            existingResource.LogText = resource.LogText;
            existingResource.ErrorCode = resource.ErrorCode;
        }
        else
        {
            // Add new resource
            Resources.Add(resource);
        }
    }

    /// <summary>
    /// Handles resource deletion from Azure - removes corresponding Gallerel resources.
    /// </summary>
    private void HandleResourceDeletion(FunctionAppMonitoringData functionAppData)
    {
        // This must build Application the same way EvaluateFunctionApp does, or the delete will
        // not find the resource.
        var application = $"{functionAppData.SubscriptionDisplayName}/{functionAppData.ResourceGroup}";

        RemoveResource(functionAppData.FunctionAppName, application, 12);
    }

    /// <summary>
    /// Removes a resource from the collection by matching name, application, and category.
    /// </summary>
    private void RemoveResource(string name, string application, int categoryId)
    {
        var resource = Resources.FirstOrDefault(r =>
            r.Name == name && r.Application == application && r.CategoryId == categoryId);

        if (resource != null)
        {
            Resources.Remove(resource);
            _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
        else
        {
            // Deleting a resource that is not in the list only logs a warning. Nothing is thrown
            // and the list is left unchanged.
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
        }
    }
}
