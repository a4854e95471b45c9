/*
 * Turns Service Bus configuration-monitoring messages into Resource entries kept in the in-memory
 * Resources list. ProcessAsync reads the configuration payload of each message and handles it in
 * one of four ways: a null payload is logged and ignored, an initial-collection marker sets
 * InitialProsessingComplete, a delete removes the matching entry, and any other message is mapped
 * to a Resource and merged in. Entries are identified by Application (the subscription name) plus
 * Name (the configuration name). The list and the flag persist across calls, so each message
 * builds on what earlier ones left.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
///     Processor for Azure Service Bus configuration monitoring.
///     Monitors protocol bridge configurations in queues/subscriptions.
/// </summary>
public class ServiceBusConfigurationProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<ServiceBusConfigurationProcessor> _logger;

    public ServiceBusConfigurationProcessor(
        CategoryTypeService categoryTypes,
        ILogger<ServiceBusConfigurationProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public SourceType HandledType => SourceType.MonitoringServiceBusConfiguration;
    /// <summary>
    /// Set once the end-of-initial-collection marker arrives; this class never resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    /// <summary>
    /// Grows and shrinks only through AddOrUpdate and HandleResourceDeletion.
    /// </summary>
    public List<Resource> Resources { get; } = [];

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var configData = message.MonitoringServiceBusConfigurationType;

        // The payload checks are ordered: the initial-collection marker returns before Delete is
        // looked at, so a message with both set is never treated as a deletion.
        if (configData is not null)
        {
            if (configData.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for ServiceBusConfiguration");
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            if (configData.Delete)
            {
                HandleResourceDeletion(message.MonitoringServiceBusConfigurationType!);
                return Task.CompletedTask;
            }
        }
        else
        {
            _logger.LogWarning("Received message with null MonitoringServiceBusConfigurationType");
            return Task.CompletedTask;
        }

        // Reached only for a non-null payload that is neither a completion marker nor a delete.
        var resource = GetConfigurationResource(message.MonitoringServiceBusConfigurationType!);
        AddOrUpdate(resource);
        return Task.CompletedTask;
    }

    private Resource GetConfigurationResource(ServiceBusConfigurationMonitoringUnionType data)
    {
        ResourceStatusCodeDto statusCode;

        // Availability decides first. Available with state "Disabled" gives Watch, available with
        // any other state gives OK, and unavailable gives Error whatever the state.
        if (data.IsAvailable)
        {
            if (data.SubscriptionState == "Disabled")
            {
                statusCode = ResourceStatusCodeDto.Watch;
            }
            else
            {
                statusCode = ResourceStatusCodeDto.OK;
            }
        }
        else
        {
            statusCode = ResourceStatusCodeDto.Error;
        }

        // This check ignores IsAvailable. For example, IsAvailable false with state "Disabled"
        // gets Error status but the text "The Subscription is Disabled" instead of the incoming
        // LogText.
        var logText = data.SubscriptionState == "Disabled"
                          ? "The Subscription is Disabled"
                          : data.LogText;

        var resource = new Resource
        {
            Name = data.ConfigurationName,
            Description = data.Description,
            CategoryId = _categoryTypes.ServiceBusConfiguration.CategoryId,
            Application = data.SubscriptionName,
            ApplicationDescription = data.SubscriptionName,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = 0
        };

        return resource;
    }

    /// <summary>
    /// Matches on Application and Name only, and takes the first hit. A match keeps its Name,
    /// Application and CategoryId and takes the new status, log text, error code and description.
    /// With no match, the new resource is appended.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        var existingResource = Resources.FirstOrDefault(r =>
                                                            r.Application == resource.Application &&
                                                            r.Name == resource.Name);

        if (existingResource is not null)
        {
            existingResource.StatusCode = resource.StatusCode;
            existingResource.LogText = resource.LogText;
            existingResource.ErrorCode = resource.ErrorCode;
            existingResource.Description = resource.Description;
            return;
        }

        Resources.Add(resource);
    }

    private void HandleResourceDeletion(ServiceBusConfigurationMonitoringUnionType data)
    {
        // Unlike AddOrUpdate, this lookup also requires the configuration category id.
        var resourceToRemove = Resources.FirstOrDefault(r =>
            r.Name == data.ConfigurationName &&
            r.Application == data.SubscriptionName &&
            r.CategoryId == _categoryTypes.ServiceBusConfiguration.CategoryId);

        // A delete for an unknown entry changes nothing and only logs a warning.
        if (resourceToRemove is null)
        {
            _logger.LogWarning("ServiceBusConfiguration: Deletion requested, but resource was not found in the list");
            return;
        }

        Resources.Remove(resourceToRemove);

        _logger.LogDebug("ServiceBusConfiguration: Removed '{ConfigurationName}' (resource no longer exists)",
                         resourceToRemove.Name);
    }
}
