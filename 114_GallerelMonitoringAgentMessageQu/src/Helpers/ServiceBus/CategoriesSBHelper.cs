/*
 * Builds the Category records for Azure Service Bus monitoring, namely the namespace, queues,
 * topics, topic subscriptions, resource groups and the Azure subscription configuration, each
 * tagged with its MessageQueueCategories id. AddCategories is the public entry point: it appends
 * all six categories to a Source's category list. The individual builders are internal and return
 * a new instance on each call.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus
{
    public static class CategoriesSBHelper
    {
        /// <summary>
        /// Appends six categories in a fixed order, starting with Service Bus, then Queue, Topic,
        /// Resource Group, Configuration and finally Topic Subscription. The list must not be null.
        /// </summary>
        public static void AddCategories(Source source)
        {
            source.Categories.Add(CreateServiceBusCategory());
            source.Categories.Add(CreateServiceBusQueuesCategory());
            source.Categories.Add(CreateServiceBusTopicsCategory());
            source.Categories.Add(CreateResourceGroupCategory());
            source.Categories.Add(CreateServiceBusConfigurationCategory());
            source.Categories.Add(CreateServiceBusTopicSubscriptionCategory());
        }

        /// <summary>
        /// Top-level Service Bus category.
        /// </summary>
        internal static Category CreateServiceBusCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ServiceBus,
                Name = "Service Bus",
                Description = "Service Bus Subscription related information."
            };
        }

        /// <summary>
        /// Category for Service Bus queues.
        /// </summary>
        internal static Category CreateServiceBusQueuesCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ServiceBusQueue,
                Name = "Service Bus Queue",
                Description =
                    "Service Bus queues are part of a broader Azure messaging infrastructure that supports queuing as well as publish/subscribe, Web service remoting, and integration patterns."
            };
        }

        /// <summary>
        /// Category for topics, which fan messages out to their subscriptions.
        /// </summary>
        internal static Category CreateServiceBusTopicsCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ServiceBusTopic,
                Name = "Service Bus Topic",
                Description =
                    "Azure Service Bus Topics allow the delivery of messages, one-to-many using one or more Subscriptions ."
            };
        }

        /// <summary>
        /// Category for topic subscriptions, each receiving copies of the messages sent to its
        /// topic.
        /// </summary>
        internal static Category CreateServiceBusTopicSubscriptionCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ServiceBusTopicSubscription,
                Name = "Service Bus Topic Subscription",
                Description =
                    "Azure Service Bus Topic subscriptions, resembles a virtual queue that receives copies of the messages that are sent to the topic."
            };
        }

        /// <summary>
        /// Category for Azure resource groups chosen for monitoring.
        /// </summary>
        internal static Category CreateResourceGroupCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ResourceGroup,
                Name = "Resource Group",
                Description =
                    "Resource group included for monitoring."
            };
        }

        /// <summary>
        /// Tagged ServiceBusConfiguration but displayed as "Azure Subscription", because it holds
        /// the Azure subscription settings.
        /// </summary>
        internal static Category CreateServiceBusConfigurationCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.ServiceBusConfiguration,
                Name = "Azure Subscription",
                Description = "Manage Azure Subscription"
            };
        }
    }
}
