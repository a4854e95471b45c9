/*
 * Turns Service Bus resource group monitoring messages into Resource entries held in this
 * processor's Resources collection. ProcessAsync picks the resource group part of the union
 * message and skips the message when that part is absent. It flags the end of the initial
 * collection and deletes on a delete message. Otherwise it stores a resource named after the group
 * under the subscription display name, with status OK or Unavailable taken from the availability
 * flag. Work is synchronous, and a completed task is returned.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

public class ServiceBusResourceGroupProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<ServiceBusResourceGroupProcessor> _logger;

    /// <summary>
    /// Becomes true at the first completion marker and stays true for the life of the instance.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new ResourceCollection();

    public ServiceBusResourceGroupProcessor(
        CategoryTypeService categoryTypes,
        ILogger<ServiceBusResourceGroupProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public SourceType HandledType => SourceType.MonitoringServiceBusResourceGroup;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var data = message.MonitoringServiceBusResourceGroupType;

        if (data == null)
        {
            return Task.CompletedTask;
        }

        // The completion marker carries no group data, so it ends processing before the delete and
        // store steps.
        if (data.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            _logger.LogDebug("Initial collection complete for Service Bus Resource Group");
            return Task.CompletedTask;
        }

        if (data.Delete)
        {
            HandleResourceDeletion(data);
            return Task.CompletedTask;
        }

        // The group name is the resource name and the subscription display name is its
        // application, so groups with the same name under different subscriptions stay separate
        // entries. The error code is always 0 here.
        var resource = CreateResource(
            data.ResourceGroupName,
            data.SubscriptionDisplayName,
            0,
            _categoryTypes.ResourceGroup.CategoryId,
            data.IsAvailable ? ResourceStatusCodeDto.OK : ResourceStatusCodeDto.Unavailable,
            data.LogText,
            data.Description);

        AddOrUpdate(resource);

        _logger.LogDebug(
            "Processed resource group '{ResourceGroupName}' in config '{ConfigurationName}' with status {StatusCode}: '{LogText}'",
            data.ResourceGroupName,
            data.ConfigurationName,
            resource.StatusCode,
            resource.LogText);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletion matches the group name, the subscription display name and the resource group
    /// category. When nothing is removed, a warning is logged and the collection is left as it was.
    /// </summary>
    private void HandleResourceDeletion(ServiceBusResourceGroupMonitoringUnionType data)
    {
        var removed = Resources.RemoveAll(r =>
            r.Name == data.ResourceGroupName &&
            r.Application == data.SubscriptionDisplayName &&
            r.CategoryId == _categoryTypes.ResourceGroup.CategoryId);

        if (removed == 0)
        {
            _logger.LogWarning("ServiceBusResourceGroup: Deletion requested, but resource was not found in the list");
        }
        else
        {
            _logger.LogDebug(
                "ServiceBusResourceGroup: Removed '{SubscriptionName}/{ResourceGroupName}' (resource no longer exists)",
                data.SubscriptionDisplayName,
                data.ResourceGroupName);
        }
    }

    private Resource CreateResource(
        string name,
        string application,
        int errorCode,
        int categoryId,
        ResourceStatusCodeDto statusCode = ResourceStatusCodeDto.OK,
        string logText = "",
        string description = "")
    {
        return new Resource
        {
            Name = name,
            CategoryId = categoryId,
            Application = application,
            ApplicationDescription = description,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = errorCode
        };
    }

    /// <summary>
    /// Stores the resource and replaces any existing entry with the same name and subscription, so
    /// the newest message decides the status.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }
}
