/*
 * Turns Service Bus namespace monitoring messages into Resource entries kept in this processor's
 * own Resources collection. ProcessAsync reads only the namespace part of the union message and
 * ignores the message when that part is absent. It records the end-of-initial-collection marker
 * and removes the resource on a delete message. Otherwise it builds a resource whose status
 * follows the message's availability flag and stores it over any earlier entry for the same
 * namespace. All work is done synchronously, and a completed task is returned.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

public class ServiceBusNamespaceProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<ServiceBusNamespaceProcessor> _logger;

    /// <summary>
    /// Set once the collector reports that its initial pass is finished; nothing here resets it to
    /// false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new ResourceCollection();

    public ServiceBusNamespaceProcessor(
        CategoryTypeService categoryTypes,
        ILogger<ServiceBusNamespaceProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public SourceType HandledType => SourceType.MonitoringServiceBusNamespace;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var data = message.MonitoringServiceBusNamespaceType;

        if (data == null)
        {
            return Task.CompletedTask;
        }

        // The completion marker carries no namespace data, so it is handled before the delete
        // check and never creates a resource.
        if (data.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            _logger.LogDebug("Initial collection complete for Service Bus Namespace");
            return Task.CompletedTask;
        }

        if (data.Delete)
        {
            HandleResourceDeletion(data);
            return Task.CompletedTask;
        }

        // The application key joins the subscription display name, the resource group and the
        // namespace, for example "Prod/rg-app/sb-orders". Namespaces with the same name in
        // different groups therefore stay separate entries, and HandleResourceDeletion rebuilds
        // the same string to find them.
        var application = $"{data.SubscriptionDisplayName}/{data.ResourceGroupName}/{data.NamespaceName}";
        var resource = CreateResource(
            data.NamespaceName,
            application,
            0,
            _categoryTypes.ServiceBus.CategoryId,
            data.IsAvailable ? ResourceStatusCodeDto.OK : ResourceStatusCodeDto.Unavailable,
            data.LogText,
            data.Description);

        AddOrUpdate(resource);

        _logger.LogDebug(
            "Processed namespace '{NamespaceName}' in {ConfigurationName}/{ResourceGroupName} with status {StatusCode}: '{LogText}'",
            data.NamespaceName,
            data.ConfigurationName,
            data.ResourceGroupName,
            resource.StatusCode,
            resource.LogText);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes entries that match the namespace name, the rebuilt application key and the Service
    /// Bus category. When nothing matches, a warning is logged and the collection is left
    /// unchanged.
    /// </summary>
    private void HandleResourceDeletion(ServiceBusNamespaceMonitoringUnionType data)
    {
        var subscriptionName = data.SubscriptionDisplayName;
        var application = $"{data.SubscriptionDisplayName}/{data.ResourceGroupName}/{data.NamespaceName}";
        var removed = Resources.RemoveAll(r =>
            r.Name == data.NamespaceName &&
            r.Application == application &&
            r.CategoryId == _categoryTypes.ServiceBus.CategoryId);

        if (removed == 0)
        {
            _logger.LogWarning("ServiceBusNamespace: Deletion requested, but resource was not found in the list");
        }
        else
        {
            _logger.LogDebug(
                "ServiceBusNamespace: Removed '{SubscriptionName}/{ServiceBusNamespace}' (resource no longer exists)",
                subscriptionName,
                data.NamespaceName);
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
    /// Replacement matches on name and application only, so a later message for the same namespace
    /// overwrites its earlier status and text.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }
}
