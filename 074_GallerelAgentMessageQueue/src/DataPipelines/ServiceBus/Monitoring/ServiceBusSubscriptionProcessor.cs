/*
 * Turns Service Bus topic-subscription monitoring messages into Resource entries kept in the
 * in-memory Resources list. ProcessAsync checks each payload in a fixed order: initial-collection
 * marker, then delete, then the missing flag, and only after that normal evaluation. Normal
 * evaluation hands limits, timespans, the oldest message time and the active count to
 * ServiceBusEvaluationHelper, which returns the status and log text. Entries are keyed by Name
 * (EntityName) plus an Application path built from subscription, resource group, namespace and
 * topic. Every path that builds, merges or deletes must form that path the same way, or lookups
 * miss.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
///     Processor for Azure Service Bus subscription monitoring.
///     Monitors subscription depth and message aging.
/// </summary>
public class ServiceBusSubscriptionProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Two-placeholder templates passed to the evaluation helper along with the thresholds, for the
    /// age and depth cases respectively.
    /// </summary>
    private const string TimeText = "{0} the message is older than the threshold of {1}";
    private const string DeepText = "{0} the subscription depth is above the threshold value for {1} messages";
    /// <summary>
    /// Fixed log text for a subscription reported as missing. It is always paired with Error
    /// status.
    /// </summary>
    private const string SpecificSubscriptionMissingLogText = "This specifically monitored subscription was not found in the list of subscriptions to monitor";

    private readonly CategoryTypeService _categoryTypes;
    private readonly ServiceBusEvaluationHelper _evaluationHelper;
    private readonly ILogger<ServiceBusSubscriptionProcessor> _logger;

    public ServiceBusSubscriptionProcessor(
        CategoryTypeService categoryTypes,
        ServiceBusEvaluationHelper evaluationHelper,
        ILogger<ServiceBusSubscriptionProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _evaluationHelper = evaluationHelper;
        _logger = logger;
    }

    public SourceType HandledType => SourceType.MonitoringServiceBusSubscription;
    /// <summary>
    /// Set by the initial-collection marker and never cleared here.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    public List<Resource> Resources { get; } = [];

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var subscriptionData = message.MonitoringServiceBusSubscriptionType;

        if (subscriptionData is not null)
        {
            if (subscriptionData.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for ServiceBusSubscription");
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            if (subscriptionData.Delete)
            {
                HandleResourceDeletion(message.MonitoringServiceBusSubscriptionType!);
                return Task.CompletedTask;
            }
            
            // A missing subscription gets an Error entry under its usual key, so it replaces any
            // earlier evaluated status for that subscription instead of adding a second entry.
            if (subscriptionData.IsMissing)
            {
                var missingSubscriptionResource = GetMissingSubscriptionResource(message.MonitoringServiceBusSubscriptionType!);
                AddOrUpdate(missingSubscriptionResource);
                return Task.CompletedTask;
            }
        }
        else
        {
            _logger.LogWarning("Received message with null MonitoringServiceBusSubscriptionType");
            return Task.CompletedTask;
        }

        // Only present, non-deleted, non-missing subscriptions reach the threshold evaluation.
        var resource = GetSubscriptionResource(message.MonitoringServiceBusSubscriptionType!);
        AddOrUpdate(resource);
        return Task.CompletedTask;
    }

    private Resource GetSubscriptionResource(ServiceBusSubscriptionMonitoringUnionType data)
    {
        // For example, SubscriptionName "s1", ResourceGroupName "rg", NamespaceName "ns" and
        // TopicName "t" give "s1/rg/ns/t". This string serves as both Application and
        // ApplicationDescription.
        var subscriptionApp = $"{data.SubscriptionName}/{data.ResourceGroupName}/{data.NamespaceName}/{data.TopicName}";

        // Use extracted service for common evaluation logic
        var (statusCode, logText) = _evaluationHelper.EvaluateQueueOrSubscription(
            data.ErrorLimit,
            data.WarningLimit,
            data.ErrorTimeSpan,
            data.WarningTimeSpan,
            data.OldestMessageTimestampUtc,
            data.ActiveMessageCount,
            TimeText,
            DeepText
        );

        // Status and log text come from the helper, and ErrorCode is always 0 here.
        var resource = new Resource
        {
            Name = data.EntityName,
            Description = string.Empty,
            CategoryId = _categoryTypes.ServiceBusTopicSubscription.CategoryId,
            Application = subscriptionApp,
            ApplicationDescription = subscriptionApp,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = 0
        };

        return resource;
    }

    /// <summary>
    /// Builds the same key as GetSubscriptionResource but skips the helper entirely, since the
    /// counts and times of a missing subscription are not used.
    /// </summary>
    private Resource GetMissingSubscriptionResource(ServiceBusSubscriptionMonitoringUnionType data)
    {
        var subscriptionApp = $"{data.SubscriptionName}/{data.ResourceGroupName}/{data.NamespaceName}/{data.TopicName}";

        var resource = new Resource
        {
            Name = data.EntityName,
            Description = string.Empty,
            CategoryId = _categoryTypes.ServiceBusTopicSubscription.CategoryId,
            Application = subscriptionApp,
            ApplicationDescription = subscriptionApp,
            StatusCode = ResourceStatusCodeDto.Error,
            LogText = SpecificSubscriptionMissingLogText,
            ErrorCode = 0
        };

        return resource;
    }

    /// <summary>
    /// Takes the first entry with equal Application and Name. Only StatusCode, LogText and
    /// ErrorCode are refreshed, so Description and the identity fields of an existing entry stay as
    /// first stored. Without a match, the new resource is appended.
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
            return;
        }

        Resources.Add(resource);
    }

    private void HandleResourceDeletion(ServiceBusSubscriptionMonitoringUnionType data)
    {
        // Must match the format in GetSubscriptionResource character for character, otherwise the
        // entry is never found and stays in the list.
        var appName = $"{data.SubscriptionName}/{data.ResourceGroupName}/{data.NamespaceName}/{data.TopicName}";

        var resourceToRemove = Resources.FirstOrDefault(r =>
            r.Name == data.EntityName &&
            r.Application == appName &&
            r.CategoryId == _categoryTypes.ServiceBusTopicSubscription.CategoryId);

        // An unknown entry leaves the list unchanged and only produces a warning.
        if (resourceToRemove is null)
        {
            _logger.LogWarning("ServiceBusSubscription: Deletion requested, but resource was not found in the list");
            return;
        }

        Resources.Remove(resourceToRemove);

        _logger.LogDebug("ServiceBusSubscription: Removed '{SubscriptionName}' from '{Application}' (resource no longer exists)",
            resourceToRemove.Name, resourceToRemove.Application);
    }
}
