/*
 * Adds the Service Bus part of the category catalogue to a Source. AddCategories builds six
 * Category records (Service Bus, queue, topic, resource group, Azure subscription configuration
 * and topic subscription) and appends them to source.Categories. Each factory returns a new
 * instance that ties a MessageQueueCategories identifier to a display name and a description.
 * Calling AddCategories twice on the same Source therefore appends a second set of six records
 * rather than replacing the first.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers
{
    public static class CategoriesSBHelper
    {
        /// <summary>
        /// Adds the categories.
        /// </summary>
        /// <param name="source">The source.</param>
        public static void AddCategories(Source source)
        {
            // A null source or a null Categories collection throws NullReferenceException here,
            // before any category is added.
            source.Categories.Add(CreateServiceBusCategory());
            source.Categories.Add(CreateServiceBusQueuesCategory());
            source.Categories.Add(CreateServiceBusTopicsCategory());
            source.Categories.Add(CreateResourceGroupCategory());
            source.Categories.Add(CreateServiceBusConfigurationCategory());
            // Categories are appended in call order, so the topic subscription entry comes last,
            // after the configuration entry rather than next to the topic entry. Reordering these
            // lines changes the order only if Categories keeps insertion order.
            source.Categories.Add(CreateServiceBusTopicSubscriptionCategory());
        }

        /// <summary>
        /// Creates the ASB category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateServiceBusCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ServiceBus,
                Name = "Service Bus",
                Description = "Service Bus Subscription related information."
            };
        }

        /// <summary>
        /// Creates the ASB queues category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateServiceBusQueuesCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ServiceBusQueue,
                Name = "Service Bus Queue",
                Description = "Service Bus queues are part of a broader Azure messaging infrastructure that supports queuing as well as publish/subscribe, Web service remoting, and integration patterns."
            };
        }

        /// <summary>
        /// Creates the ASB topics category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateServiceBusTopicsCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ServiceBusTopic,
                Name = "Service Bus Topic",
                Description = "Azure Service Bus Topics allow the delivery of messages, one-to-many using one or more Subscriptions ."
            };
        }

        /// <summary>
        /// Creates the ASB topic subscription category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateServiceBusTopicSubscriptionCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ServiceBusTopicSubscription,
                Name = "Service Bus Topic Subscription",
                Description = "Azure Service Bus Topic subscriptions, resembles a virtual queue that receives copies of the messages that are sent to the topic."
            };
        }

        /// <summary>
        /// Creates the resource group category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateResourceGroupCategory()
        {
            // The resource group category is built with the Service Bus categories and has no
            // counterpart in the MSMQ helper.
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ResourceGroup,
                Name = "Resource Group",
                Description = "Resource group included for monitoring."
            };
        }

        /// <summary>
        /// Creates the asb configuration category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateServiceBusConfigurationCategory()
        {
            // The ServiceBusConfiguration identifier is paired with the display name "Azure
            // Subscription", so the identifier and the name do not match.
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.ServiceBusConfiguration,
                Name = "Azure Subscription",
                Description = "Manage Azure Subscription"
            };
        }
    }
}
