using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Processors;

/// <summary>
/// Data processor that maps subscription monitoring data (Source: Monitoring.Subscription) to Gallerel Resources.<br/>
/// </summary>
/// <remarks>Processes <see cref="MonitorUnionType"/> messages with
/// SourceType 'Monitoring.Subscription' for Azure Subscriptions and Resource Groups</remarks>
public class SubscriptionMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ISubscriptionEvaluationService _subscriptionEvaluationService;
    private readonly ILogger<SubscriptionMonitorDataProcessor> _logger;

    /// <summary>
    /// Indicates whether the initial processing of all data is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Gets the source type that this processor handles.
    /// </summary>
    /// <value>Always returns 'Monitoring.Subscription'</value>
    public SourceType HandledType => SourceType.MonitoringSubscription;

    /// <summary>
    /// Gets the collection of resources produced by the processor.
    /// </summary>
    /// <value>List of <see cref="Resource"/> objects representing Azure Subscriptions and Resource Groups</value>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Creates an instance of the processor.
    /// </summary>
    /// <param name="categoryTypes">Category type service for loading categories.</param>
    /// <param name="subscriptionEvaluationService">Evaluation service for subscriptions and resource groups.</param>
    /// <param name="logger">Logger for diagnostics.</param>
    public SubscriptionMonitorDataProcessor(ICategoryTypeService categoryTypes, ISubscriptionEvaluationService subscriptionEvaluationService, ILogger<SubscriptionMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _subscriptionEvaluationService = subscriptionEvaluationService;
        _logger = logger;
    }

    /// <summary>
    /// Processes <see cref="MonitorUnionType"/> messages with SourceType 'Monitoring.Subscription'
    /// for Azure Subscriptions and Resource Groups.<br/>
    /// And maps them to Gallerel <see cref="Resources"/>.
    /// </summary>
    /// <param name="message">Monitoring message to process.</param>
    /// <param name="token">A <see cref="CancellationToken"/> to observe while waiting for the task to complete.</param>
    /// <returns>Returns a <see cref="Task"/> representing the asynchronous operation.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            // Messages without subscription data are ignored with a warning. Resources stays
            // unchanged.
            if (message.SubscriptionMonitoringType == null)
            {
                _logger.LogWarning("Received message with null SubscriptionMonitoringType");
                return Task.CompletedTask;
            }

            // Check if this is an initial collection complete message
            if (message.SubscriptionMonitoringType is { InitialCollectionComplete: true })
            {
                InitialProsessingComplete = true;

                return Task.CompletedTask;
            }

            var monitoringData = message.SubscriptionMonitoringType;

            // Process subscriptions
            foreach (var subscription in monitoringData.Subscriptions)
            {
                if (subscription.Delete)
                {
                    HandleResourceDeletion(subscription);
                    continue;
                }

                var resource = EvaluateSubscription(subscription);
                AddOrUpdate(resource);
            }

            // Process resource groups
            foreach (var resourceGroup in monitoringData.ResourceGroups)
            {
                if (resourceGroup.Delete)
                {
                    HandleResourceDeletion(resourceGroup);
                    continue;
                }

                var resource = EvaluateResourceGroup(resourceGroup);
                AddOrUpdate(resource);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Azure Subscription and Resource Group data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    #region Evaluation

    private Resource EvaluateSubscription(SubscriptionData subscriptionData)
    {
        // Category 7 marks subscriptions. Deletion in HandleResourceDeletion and RemoveResource
        // uses the same literal, so the two must stay in step.
        var resourceCategoryId = 7;

        var result = _subscriptionEvaluationService.EvaluateSubscription(
            subscriptionData.SubscriptionId,
            subscriptionData.SubscriptionName,
            subscriptionData.State,
            subscriptionData.HasException,
            subscriptionData.ExceptionMessage);

        var resourceName = subscriptionData.SubscriptionName;
        var application = subscriptionData.SettingsDisplayName;
        var resource = new Resource
        {
            Name = resourceName,
            Description = $"Azure Subscription ({subscriptionData.SubscriptionId})",
            CategoryId = resourceCategoryId,
            Application = application,
            ApplicationDescription = application,
            StatusCode = result.StatusCode,
            LogText = result.StatusReason,
            ErrorCode = result.StatusCode == ResourceStatusCodeDto.ERROR ? 1 : 0
        };

        if (result.StatusCode != ResourceStatusCodeDto.OK)
        {
            _logger.LogDebug("Subscription '{SubscriptionName}' evaluated with status {StatusCode}: {StatusReason}", resourceName, result.StatusCode, result.StatusReason);
        }

        return resource;
    }

    private Resource EvaluateResourceGroup(ResourceGroupData resourceGroupData)
    {
        // Category 8 marks resource groups. The subscription deletion cascade finds children by
        // this value, so it must match the value used there.
        var resourceCategoryId = 8;

        var result = _subscriptionEvaluationService.EvaluateResourceGroup(
            resourceGroupData.ResourceGroupName,
            resourceGroupData.SubscriptionId,
            resourceGroupData.Exists,
            resourceGroupData.ProvisioningState,
            resourceGroupData.HasException,
            resourceGroupData.ExceptionMessage,
            resourceGroupData.ClientId);

        // The subscription display name becomes Application. It links the group to its parent,
        // whose Application is SettingsDisplayName, so the cascade delete only finds the group if
        // both names are equal.
        var application = resourceGroupData.SubscriptionDisplayName;

        var resource = new Resource
        {
            Name = resourceGroupData.ResourceGroupName,
            Description = $"Resource Group in subscription {resourceGroupData.SubscriptionId}",
            CategoryId = resourceCategoryId,
            Application = application,
            ApplicationDescription = application,
            StatusCode = result.StatusCode,
            LogText = result.StatusReason,
            ErrorCode = result.StatusCode == ResourceStatusCodeDto.ERROR ? 1 : 0
        };

        if (result.StatusCode != ResourceStatusCodeDto.OK)
        {
            _logger.LogDebug("Resource Group '{ResourceGroupName}' evaluated with status {StatusCode}: {StatusReason}", resourceGroupData.ResourceGroupName, result.StatusCode, result.StatusReason);
        }

        return resource;
    }

    #endregion Evaluation

    #region Delete Handling

    private void HandleResourceDeletion(SubscriptionData subscription)
    {
        var resourceName = subscription.SubscriptionName;
        var applicationName = subscription.SettingsDisplayName;

        // Only the subscription itself is removed by name. Its resource groups are then matched on
        // Application and category 8 alone, because they carry no subscription name.
        RemoveResource(resourceName, applicationName, 7);

        // Also remove child resource groups that belong to this subscription
        var childResourceGroups = Resources
            .Where(r => r.Application == applicationName && r.CategoryId == 8)
            .ToList();

        foreach (var childResource in childResourceGroups)
        {
            Resources.Remove(childResource);
            _logger.LogDebug("Removed child resource group '{Name}' for deleted subscription '{SubscriptionId}'", childResource.Name, subscription.SubscriptionId);
        }
    }

    private void HandleResourceDeletion(ResourceGroupData resourceGroup)
    {
        var applicationName = resourceGroup.SubscriptionDisplayName;

        // Only this resource group is removed. Its parent subscription resource is left as it is.
        RemoveResource(resourceGroup.ResourceGroupName, applicationName, 8);
    }

    #endregion Delete Handling

    #region Helper Methods

    /// <summary>
    /// Adds a resource to the collection or updates it if a resource with the same Name, Application and CategoryId already exists.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource) =>
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);

    /// <summary>
    /// Removes a resource from the collection by Name, Application, and CategoryId if it exists.
    /// </summary>
    /// <param name="name">The name of the resource to remove.</param>
    /// <param name="application">The application of the resource to remove.</param>
    /// <param name="categoryId">The category ID of the resource to remove.</param>
    private void RemoveResource(string? name, string? application, int categoryId)
    {
        var removed = Resources.RemoveAll(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);

        // Deleting something never added, or already removed by a parent subscription deletion,
        // only logs a warning. It is not treated as an error.
        if (removed == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
        }
        else
        {
            _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
    }

    #endregion Helper Methods
}
