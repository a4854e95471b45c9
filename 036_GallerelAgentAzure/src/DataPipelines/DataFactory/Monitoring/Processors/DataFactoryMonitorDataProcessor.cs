using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Processors;

/// <summary>
/// Processes Azure Data Factory monitoring messages and evaluates health for all Data Factories.
/// </summary>
public class DataFactoryMonitorDataProcessor(

  ICategoryTypeService categoryTypes,
  ILogger<DataFactoryMonitorDataProcessor> logger)
  : IMonitorProcessor<MonitorUnionType, SourceType>
{
  /// <summary>
  /// Gets the resource collection.
  /// </summary>
  public ResourceCollection Resources { get; } = [];

  /// <summary>
  /// Gets a value indicating whether initial processing is complete.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; }

  /// <summary>
  /// Gets the source type handled by this processor.
  /// </summary>
  public SourceType HandledType => SourceType.MonitoringDataFactoryPipeline;

  /// <summary>
  /// Processes the data factory message and evaluates health.
  /// </summary>
  /// <param name="message">The monitor data.</param>
  /// <param name="token">The cancellation token.</param>
  /// <returns>A completed task.</returns>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Any exception thrown while handling the batch is logged and swallowed, so one bad item never
    // stops the processor. Items already applied before the failure stay applied, and the rest of
    // that batch are dropped.
    try
    {
      var monitoringMessage = message.DataFactoryMonitoringType;

      if (monitoringMessage is null)
      {
        logger.LogWarning("Received message with null DataFactoryMonitoringType");
        return Task.CompletedTask;
      }

      // A message that carries the completion flag only sets the flag. Any data factories in that
      // same message are not processed.
      if (monitoringMessage.InitialCollectionComplete)
      {
        InitialProsessingComplete = true;
      }
      else
      {
        foreach (var factoryData in monitoringMessage.DataFactories)
        {
          // A deletion removes the stored entry and never re-evaluates it. Items that are not
          // deleted replace any entry with the same name and application.
          if (factoryData.Delete)
          {
            HandleResourceDeletion(factoryData);
          }
          else
          {
            var resource = EvaluateDataFactory(factoryData);
            AddOrUpdate(resource);
          }
        }
      }
    }
    catch (Exception ex)
    {
      logger.LogError(ex, "Error processing Azure Data Factory data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Evaluates the health of a Data Factory and creates a resource.
  /// </summary>
  /// <param name="factoryData">The Data Factory data to evaluate.</param>
  /// <returns>The evaluated resource.</returns>
  private Resource EvaluateDataFactory(DataFactoryData factoryData)
  {
    // The category id here must match the id used in HandleResourceDeletion. If the two differ,
    // deleted factories would never be found and removed.
    var dataFactoryCategoryId = 23;

    var resource = new Resource
    {
      Name = factoryData.DataFactoryName,
      Description = $"Data Factory in {factoryData.ResourceGroup}",
      CategoryId = dataFactoryCategoryId,
      Application = $"{factoryData.SubscriptionDisplayName}/{factoryData.ResourceGroup}",
      ApplicationDescription = $"{factoryData.SubscriptionDisplayName}/{factoryData.ResourceGroup}",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = 0
    };

    // Evaluate provisioning state
    if (factoryData.ProvisioningState != null && string.Equals(factoryData.ProvisioningState, "Failed", StringComparison.OrdinalIgnoreCase))
    {
      resource.StatusCode = ResourceStatusCodeDto.Error;
      resource.LogText = $"Data Factory Failed. Provisioning state is '{factoryData.ProvisioningState}'";
      resource.ErrorCode = 1;
      logger.LogWarning("Data Factory '{DataFactoryName}' has failed provisioning state", factoryData.DataFactoryName);
    }
    else if (factoryData.ProvisioningState != null && !string.Equals(factoryData.ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase))
    {
      resource.StatusCode = ResourceStatusCodeDto.Warning;
      resource.LogText = $"Data Factory provisioning state is '{factoryData.ProvisioningState}'";
      logger.LogDebug("Data Factory '{DataFactoryName}' provisioning state is '{State}'", factoryData.DataFactoryName, factoryData.ProvisioningState);
    }
    else if (factoryData.ProvisioningState == null)
    {
      resource.StatusCode = ResourceStatusCodeDto.Warning;
      resource.LogText = "Invalid Data Factory properties or Provisioning State. For more details please investigate the Diagnostics files";
      logger.LogWarning("Invalid Data Factory properties or Provisioning State for '{DataFactoryName}'", factoryData.DataFactoryName);
    }

    // Evaluate pipeline count - only flag as warning if we haven't already identified a more serious issue
    if (resource.StatusCode == ResourceStatusCodeDto.Ok && factoryData.PipelineCount == 0)
    {
      resource.StatusCode = ResourceStatusCodeDto.Warning;
      resource.LogText = "Bad Configuration - Not operational. There are no Pipelines configured for this Data Factory";
      logger.LogDebug("Data Factory '{DataFactoryName}' has no pipelines configured", factoryData.DataFactoryName);
    }

    return resource;
  }

  /// <summary>
  /// Adds or updates a resource in the collection.
  /// </summary>
  /// <param name="resource">The resource to add or update.</param>
  private void AddOrUpdate(Resource resource)
  {
    // The match ignores CategoryId, unlike RemoveResource. Any entry with the same name and
    // application is replaced, whatever its category.
    Predicate<Resource> match = r => r.Name == resource.Name && r.Application == resource.Application;
    Resources.AddOrReplace(resource, match);
  }

  /// <summary>
  /// Handles deletion of a Data Factory.
  /// </summary>
  /// <param name="factoryData">The Data Factory data for deletion.</param>
  private void HandleResourceDeletion(DataFactoryData factoryData)
  {
    // This must build the same application string as EvaluateDataFactory, or the RemoveAll match
    // finds nothing.
    var application = $"{factoryData.SubscriptionDisplayName}/{factoryData.ResourceGroup}";

    // Remove Data Factory resource (CategoryId = 23)
    RemoveResource(factoryData.DataFactoryName, application, 23);
  }

  /// <summary>
  /// Removes a resource from the collection by name and category.
  /// </summary>
  /// <param name="name">The resource name.</param>
  /// <param name="application">The application context.</param>
  /// <param name="categoryId">The category ID.</param>
  private void RemoveResource(string name, string application, int categoryId)
  {
    var removed = Resources.RemoveAll(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);

    // Deleting an item that was never added is not an error. It only logs a warning.
    if (removed == 0)
    {
      logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
    }
    else
    {
      logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }
  }

  /// <summary>
  /// Removes a resource from the collection by name only (for bulk cleanup).
  /// </summary>
  /// <param name="name">The resource name.</param>
  /// <param name="application">The application context.</param>
  private void RemoveResource(string name, string application)
  {
    var removed = Resources.RemoveAll(r => r.Name == name && r.Application == application);
    if (removed > 0)
    {
      logger.LogDebug("Removed deleted Data Factory '{Name}' from resources", name);
    }
  }
}
