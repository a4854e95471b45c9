using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using ServiceBusEntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Azure Service Bus meta data for a Azure Subscription, Resource Group and Namespace
/// </summary>
public class AzureServiceBusMetaData
{
    /// <summary>
    /// Subscription meta data
    /// </summary>
    public SubscriptionDetails SubscriptionDetails { get; set; } = new SubscriptionDetails();

    /// <summary>
    /// Configuration 
    /// </summary>
    public ServiceBusOption sbOption { get; set; } = new ServiceBusOption();
}

/// <summary>
/// ResourceAttributes
/// </summary>
public class SubscriptionDetails : ResourceAttributes
{
    /// <summary>
    /// Subscription
    /// </summary>
    public Subscription Subscription { get; set; } = new Subscription();

    /// <summary>
    /// Resource Groups
    /// </summary>
    public List<ResourceGroupDetails> ResourceGroups { get; set; } = [];
}

/// <summary>
/// ResourceGroupDetails
/// </summary>
/// <seealso cref="ResourceAttributes" />
public class ResourceGroupDetails : ResourceAttributes
{
    /// <summary>
    /// Resource group
    /// </summary>
    public ResourceGroup resourceGroup { get; set; } = new ResourceGroup();

    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Namespaces within the resource group
    /// </summary>
    public List<ServiceBusNamespaceDetails> Namespaces { get; set; } = [];
}

/// <summary>
/// Service Bus Namespace Details
/// </summary>
public class ServiceBusNamespaceDetails : ResourceAttributes
{
    /// <summary>
    /// Display name for the namespace
    /// </summary>
    public Namespace NameSpace { get; set; }

    /// <summary>
    /// Queues
    /// </summary>
    public List<QueueProperties> Queues { get; set; } = [];

    /// <summary>
    /// Queue Runtime
    /// </summary>
    public List<QueueRuntimeProperties> QueuesRuntimeProps { get; set; } = [];

    /// <summary>
    /// Topic
    /// </summary>
    public List<TopicProperties> Topics { get; set; } = [];

    /// <summary>
    /// Topic Runtime
    /// </summary>
    public List<TopicRuntimeProperties> TopicsRuntimeProps { get; set; } = [];
}


/// <summary>
/// ResourceAttributes
/// </summary>
public class ResourceAttributes
{
    /// <summary>
    /// A boolean to indicate if the resource is available or not
    /// </summary>
    public bool IsAvailable { get; set; } = false;

    /// <summary>
    /// Log text containing information about specific resource.
    /// </summary>
    public string LogText { get; set; } = string.Empty;
}

/// <summary>
/// Local view of a Service Bus entity's status, kept apart from the SDK type, which is reached
/// through the ServiceBusEntityStatus alias.
/// </summary>
public class EntityDescription
{

    /// <summary>
    /// Leaves EntityStatus at the enum's default value.
    /// </summary>
    public EntityDescription() { }

    /// <summary>
    /// Any SDK status other than the four known ones maps to Unknown. The local enum is fully
    /// qualified because the property shares its name.
    /// </summary>
    public EntityDescription(ServiceBusEntityStatus status)
    {
        // The SDK status is a struct rather than a C# enum, so it cannot be switched on; Equals
        // compares it by value.
        if (status.Equals(ServiceBusEntityStatus.Active))
        {
            this.EntityStatus = Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Active;
        }
        else if (status.Equals(ServiceBusEntityStatus.Disabled))
        {
            this.EntityStatus = Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled;
        }
        else if (status.Equals(ServiceBusEntityStatus.SendDisabled))
        {
            this.EntityStatus = Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.SendDisabled;
        }
        else if (status.Equals(ServiceBusEntityStatus.ReceiveDisabled))
        {
            this.EntityStatus = Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.ReceiveDisabled;
        }
        else
        {
            this.EntityStatus = Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Unknown;
        }
    }

    public string Name { get; set; }

    public EntityStatus EntityStatus { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// SendDisabled and ReceiveDisabled get spaced labels. Unknown and any undefined enum value
    /// read "Unknown".
    /// </summary>
    public string Status
    {
        get
        {
            switch (this.EntityStatus)
            {
                case EntityStatus.Active:
                    return "Active";
                case EntityStatus.Disabled:
                    return "Disabled";
                case EntityStatus.SendDisabled:
                    return "Send Disabled";
                case EntityStatus.ReceiveDisabled:
                    return "Receive Disabled";
                default:
                    return "Unknown";
            }
        }
    }

    /// <summary>
    /// Only Disabled is red and only Active is green. SendDisabled, ReceiveDisabled and Unknown all
    /// show the warning triangle. These are Font Awesome class strings, like Icon on the queue row.
    /// </summary>
    public string StatusIcon
    {
        get
        {
            if (this.EntityStatus == EntityStatus.Disabled)
            {
                return "far fa-times-circle text-danger";
            }
            else if (this.EntityStatus == EntityStatus.Active)
            {
                return "far fa-check-circle text-success";
            }

            return "far fa-exclamation-triangle text-warning";
        }
    }
}
