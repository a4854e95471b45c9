/*
 * Declares the contract for finding Azure Service Bus resources and reading their state for
 * monitoring. Calls step from subscriptions to resource groups, then namespaces, then one admin
 * client per namespace, which is passed into the queue and topic reads. GetSubscriptions and
 * GetResourceGroupNameSpace take no arguments, so their results rest on state the implementation
 * holds from earlier calls such as LoadAzureConnectionManagerAndSubscriptionManager and
 * CreateServiceBusManager. EvaluateTimeLimits leaves the per-threshold change to the caller's
 * apply delegate.
 */
using Azure.Messaging.ServiceBus.Administration;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public interface IServiceBusHelper
{
    ISubscriptionsManager SubscriptionsManager { get; }
    void LoadAzureConnectionManagerAndSubscriptionManager(ServiceBusOption sbOption);

    List<Subscription> GetSubscriptions();

    void CreateServiceBusManager(ServiceBusOption sbOption, string resourceGroupName);

    List<Namespace> GetResourceGroupNameSpace();

    /// <summary>
    /// The returned client is bound to one namespace. Pass it to the list and runtime-property
    /// methods below, so several reads share one client.
    /// </summary>
    ServiceBusAdministrationClient CreateServiceBusAdminClient(
        ServiceBusOption sbOption,
        string namespaceName);

    Task<List<QueueProperties>> GetQueuesAsync(
        ServiceBusOption sbOption,
        ServiceBusAdministrationClient adminClient);

    Task<List<TopicProperties>> GetTopicsAsync(
        ServiceBusOption sbOption,
        ServiceBusAdministrationClient adminClient);

    Task<List<TopicRuntimeProperties>> GetTopicsPropertiesAsync(
        ServiceBusOption sbOption,
        ServiceBusAdministrationClient adminClient);

    /// <summary>
    /// This takes a namespace name instead of a client, so it builds or finds its own access to the
    /// namespace.
    /// </summary>
    Task<List<SubscriptionDescription>> GetTopicSubscriptionsModelAsync(
        ServiceBusOption sbOption,
        string namespaceName,
        string topicName,
        bool includeRules);

    /// <summary>
    /// Gets queue runtime properties for all queues in the namespace that match the name pattern.
    /// Used for counting messages in Queue-to-Queue scenarios.
    /// </summary>
    Task<List<QueueRuntimeProperties>> GetQueuesPropertiesAsync(
        ServiceBusOption sbOption,
        ServiceBusAdministrationClient adminClient);

    bool CheckIfTargetExists(string target, string name);

    Task<ServiceBusReceivedMessageDao> PeekAsync(
        ServiceBusOption sbOption, 
        string namespacename, 
        string entityName,
        string? topicSubscriptionName = null);
    /// <summary>
    /// Indicates that are new dead lettered messages that exist
    /// </summary>
    /// <returns></returns>
    Task<bool> NewDeadLetteredMessagesExist(
        ServiceBusOption sbOption, 
        DateTimeOffset until, 
        string namespacename, 
        string entityName,
        string? topicSubscriptionName = null);

    /// <summary>
    /// Evaluates quota limits and returns thresholds to apply.
    /// </summary>
    QuotaTimeLimit EvaluateTimeLimits(
        SpecificEntityWithIgnoreDateTimeUtc specificEntity,
        QuotaTimeLimit defaultThresholds,
        Func<QuotaTimeLimit, string, QuotaTimeLimit> apply);
}
