namespace Gallerel.Libraries.Azure.Managers;

using System.Collections.Generic;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ServiceBus.AuthorizationRules;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.ServiceBus.Queues;
using Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies;
using Gallerel.Libraries.Azure.Models.ServiceBus.Topics;

/// <summary>
/// Manager for Azure Service Bus.
/// </summary>
public class ServiceBusManager : _BaseResourceManager
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBusManager" /> class.
    /// </summary>
    /// <param name="azureConnectionManager">The azure connection manager.</param>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="resourceGroup">The resource group.</param>
    public ServiceBusManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup)
        : base(azureConnectionManager, subscriptionId, resourceGroup)
    {
    }

    /// <summary>
    /// Gets Service Bus Authorization Rules.
    /// </summary>
    /// <param name="namespaceName">Namespace name - instance name of ServiceBus.</param>
    /// <returns>AuthorizationRule.</returns>
    public List<AuthorizationRule> GetAuthorizationRules(string namespaceName)
    {
        // Paths are relative to the management endpoint held by the base class, with the
        // subscription and resource group fixed at construction, so one manager only sees
        // namespaces in that resource group.
        return GetList<AuthorizationRule>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/authorizationRules",
            ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the access keys of a Service Bus Authorization Rule.
    /// </summary>
    /// <param name="namespaceName">Namespace name - instance name of ServiceBus.</param>
    /// <param name="authorizationRule">The authorization rule.</param>
    /// <returns>AccessKeys.</returns>
    public AccessKeys GetAccessKeys(string namespaceName, AuthorizationRule authorizationRule)
    {
        // listKeys is a POST action, not a GET, because the response carries secrets; the returned
        // AccessKeys should not be logged or cached.
        return Post<AccessKeys>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/AuthorizationRules/{authorizationRule.Name}/listKeys",
             ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets all namespaces.
    /// </summary>
    /// <returns>List&lt;Namespace&gt;.</returns>
    public List<Namespace> GetAllNamespaces()
    {
        // Only namespaces in the resource group given at construction are listed, not every
        // namespace in the subscription.
        return GetList<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces",
           ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the namespace.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns>Namespace.</returns>
    public Namespace GetNamespace(string @namespace)
    {
        // The namespace name is inserted into the path unescaped, so it must be a plain resource
        // name without slashes or query characters.
        return Get<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}",
           ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the service bus policy key list.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="policyName">Name of the policy.</param>
    /// <returns>ServiceBusPolicy.</returns>
    public ServiceBusPolicy GetServiceBusPolicyKeyList(string @namespace, string policyName)
    {
        // This uses the same listKeys endpoint as GetAccessKeys but takes the rule name as a
        // string and maps the response to ServiceBusPolicy instead of AccessKeys.
        return Post<ServiceBusPolicy>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/AuthorizationRules/{policyName}/listKeys",
             ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the service bus authorization rules.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns>List&lt;AuthorizationRule&gt;.</returns>
    public List<AuthorizationRule> GetServiceBusAuthorizationRules(string @namespace)
    {
        // This path uses "resourcegroups" in lower case and an older API version than the rest of
        // the class, so the shape of the returned AuthorizationRule objects may differ from
        // GetAuthorizationRules.
        return GetList<AuthorizationRule>($"subscriptions/{_subscriptionId}/resourcegroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/AuthorizationRules",
            ApiVersion.V_2017_04_01);
    }

    /// <summary>
    /// Gets the queues.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns>List&lt;Queue&gt;.</returns>
    public List<Queue> GetQueues(string @namespace)
    {
        // The queue list comes back as one list, so any paging of large results is left to GetList
        // in the base class.
        return GetList<Queue>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/queues",
           ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the queue.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="queueName">Name of the queue.</param>
    /// <returns>Queue.</returns>
    public Queue GetQueue(string @namespace, string queueName)
    {
        return Get<Queue>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/queues/{queueName}",
           ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the topics.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <returns>List&lt;Topic&gt;.</returns>
    public List<Topic> GetTopics(string @namespace)
    {
        // "Topics" is capitalised here, unlike "queues"; the management API treats these path
        // segments case-insensitively, so both forms resolve.
        return GetList<Topic>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/Topics",
           ApiVersion.V_2021_11_01);
    }

    /// <summary>
    /// Gets the topic.
    /// </summary>
    /// <param name="namespace">The namespace.</param>
    /// <param name="topicName">Name of the topic.</param>
    /// <returns>Topic.</returns>
    public Topic GetTopic(string @namespace, string topicName)
    {
        return Get<Topic>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/Topics/{topicName}",
           ApiVersion.V_2021_11_01);
    }
}
