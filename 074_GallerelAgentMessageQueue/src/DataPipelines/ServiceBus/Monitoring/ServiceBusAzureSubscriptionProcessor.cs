using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
/// Processor for Azure subscription monitoring data.
/// </summary>
public class ServiceBusAzureSubscriptionProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<ServiceBusAzureSubscriptionProcessor> _logger;

    /// <summary>
    /// Indicates whether the initial processing of configuration data is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;
    /// <summary>
    /// The resources collected by this processor.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBusAzureSubscriptionProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes">The category type service.</param>
    /// <param name="logger">Logger instance for logging.</param>
    public ServiceBusAzureSubscriptionProcessor(
        CategoryTypeService categoryTypes,
        ILogger<ServiceBusAzureSubscriptionProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Gets the request type handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringServiceBusConfiguration;

    /// <summary>
    /// Processes the incoming monitoring message asynchronously.
    /// Creates resources from Service Bus subscription monitoring data.
    /// </summary>
    /// <param name="message">The union of monitor request types.</param>
    /// <param name="token">Cancellation token.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // A null property means the message is not for this processor, so it is skipped.
        var data = message.MonitoringServiceBusAzureSubscriptionType;
        if (data == null)
            return Task.CompletedTask;

        // The completion marker is checked first and carries no resource, so it never reaches
        // deletion or creation. InitialProsessingComplete is only ever set to true in this class.
        if (data.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            _logger.LogInformation("Initial collection complete for Service Bus Configuration");
            return Task.CompletedTask;
        }

        // Handle deletion requests
        if (data.Delete)
        {
            // A deletion returns before creation, so the removed resource is not added back.
            HandleResourceDeletion(data);
            return Task.CompletedTask;
        }

        // ErrorCode is always 0. Status depends only on IsAvailable until the Disabled check
        // below.
        var resource = CreateResource(
            data.ConfigurationName,
            data.SubscriptionDisplayName,
            errorCode: 0,
            categoryId: _categoryTypes.AzureSubscription.CategoryId,
            statusCode: data.IsAvailable ? ResourceStatusCodeDto.OK : ResourceStatusCodeDto.UNAVAILABLE,
            logText: data.LogText,
            description: data.Description
        );

        // Override status if subscription is disabled
        if (data.SubscriptionState == "Disabled")
        {
            // Applied after creation so that Disabled overrides both OK and MissingResource and
            // replaces the incoming LogText. The state comparison is ordinal and case-sensitive.
            resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
            resource.LogText = "The Subscription is Disabled";
        }

        // Replacement matches on Name and Application only, while deletion also requires the
        // AzureSubscription CategoryId.
        AddOrUpdate(resource);
        _logger.LogDebug("Processed Azure subscription '{SubscriptionDisplayName}' config '{ConfigurationName}' with status {StatusCode}: '{LogText}'",
            data.SubscriptionDisplayName, data.ConfigurationName, resource.StatusCode, resource.LogText);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles deletion of Azure subscription.
    /// </summary>
    private void HandleResourceDeletion(ServiceBusAzureSubscriptionUnionType data)
    {
        // Remove the specific resource
        var removedCount = Resources.RemoveAll(r =>
            r.Name == data.ConfigurationName &&
            r.Application == data.SubscriptionDisplayName &&
            r.CategoryId == _categoryTypes.AzureSubscription.CategoryId);

        // A missing resource only logs a warning; nothing is thrown.
        if (removedCount == 0)
        {
            _logger.LogWarning("ServiceBusAzureSubscription: Deletion requested, but resource was not found in the list");
            return;
        }

        _logger.LogDebug("ServiceBusAzureSubscription: Removed '{ConfigurationName}/{SubscriptionName}' (resource no longer exists)", 
            data.ConfigurationName, data.SubscriptionDisplayName);
    }

    /// <summary>
    /// Creates a resource instance.
    /// </summary>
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
    /// Adds or updates a resource in the collection.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r =>
            r.Name == resource.Name &&
            r.Application == resource.Application);
    }
}
