#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Gallerel.Libraries.Azure.Models.EventGrids.Topics;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.Azure.Helpers
{
    /// <summary>
    /// Builds monitored resources for an event topic and its subscribers: category 13 for topics,
    /// 14 for subscribers.
    /// </summary>
    public static class EventGridHelper
    {
        /// <summary>
        /// Creates the resources that are true representation of all Event Grid Topic programmatic components.
        /// </summary>
        /// <param name="eventSubscriptions">All Event Grid Event Subscriptions.</param>
        /// <param name="source">Source entity.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="subscription">The subscription.</param>
        /// <param name="eventGridTopic">The event grid topic.</param>
        /// <param name="rgName">Name of the resource group.</param>
        /// <returns>List of Resources representing Event Grid Topic programmatic components.</returns>
        internal static List<Resource> CreateEventGridResources(List<EventSubscription> eventSubscriptions, Source source, int applicationId, SubscriptionSettings subscription, EventGridTopic eventGridTopic, string rgName)
        {
            var resources = new List<Resource>();

            // Get correct Event Grid subscribers for "this" Event Grid Topic on "this" subscription
            var eventGridSubscribersForEventGridTopic =
                eventSubscriptions.Where(e => Strings.Compare(e.Properties.Topic, eventGridTopic.Id, true) &&
                                              e.Id.ToLower().Contains(subscription.SubscriptionId.ToLower()) &&
                                              Strings.Compare(e.ResourceGroupName, eventGridTopic.ResourceGroupName, true)).ToList();

            // Topic status is computed before the subscriber check so a provisioning Error keeps
            // its own text and is never downgraded to Warning below.
            var eventGridTopicResource = CreateEventGridTopicResource(applicationId, eventGridTopic);

            // The check relies on Error ranking above Warning and Ok in the enum order; a topic
            // that provisioned but has no matching subscribers is flagged as not operational.
            if (eventGridTopicResource.StatusCode < ResourceStatusCode.Error
                && eventGridSubscribersForEventGridTopic.Count == 0)
            {
                eventGridTopicResource.LogText =
                    "Bad configuration - Not operational. There are no Event Subscriptions configured for this Event Grid Topic";
                eventGridTopicResource.StatusCode = ResourceStatusCode.Warning;
            }

            resources.Add(eventGridTopicResource);

            // The topic resource keeps the caller's application id, while its subscribers go into
            // a per-topic application looked up or created by subscription, resource group and
            // topic name.
            applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, rgName, eventGridTopic.Name);

            resources.AddRange(CreateEventGridTopicSubscriptionResources(applicationId, eventGridSubscribersForEventGridTopic, eventGridTopic));
            return resources;
        }


        /// <summary>
        /// Creates the event grid topic subscription resources.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="eventGridTopicSubscribers">The event grid topic subscribers.</param>
        /// <param name="eventGridTopic">The event grid topic.</param>
        /// <returns>List of Resources representing Event Grid Topic Subscribers.</returns>
        private static List<Resource> CreateEventGridTopicSubscriptionResources(int applicationId,
            List<EventSubscription> eventGridTopicSubscribers, EventGridTopic eventGridTopic)
        {
            var resources = new List<Resource>();

            foreach (var eventGridTopicSubscriber in eventGridTopicSubscribers)
            {
                var logText = string.Empty;
                var statusCode = ResourceStatusCode.Ok;

                // Subscribers with null Properties stay Ok; only a present Properties block with
                // no dead-letter destination yields a Warning.
                if (eventGridTopicSubscriber.Properties != null && eventGridTopicSubscriber.Properties.DeadLetterDestination == null)
                {
                    logText = "Bad configuration - No Dead letter destination set for this subscription. Either because the DEAD-LETTERING destination has been removed or it's not even set initially.";
                    statusCode = ResourceStatusCode.Warning;
                }

                resources.Add(
                    new Resource
                    {
                        ApplicationId = applicationId,
                        CategoryId = 14,
                        Name = eventGridTopicSubscriber.Name,
                        StatusCode = statusCode,
                        LogText = logText
                    });
            }

            return resources;
        }

        private static Resource CreateEventGridTopicResource(int applicationId, EventGridTopic eventGridTopic)
        {
            var logText = string.Empty;
            var statusCode = ResourceStatusCode.Ok;

            // Any provisioning state other than exactly "Succeeded" (case-sensitive) is an Error,
            // and the raw state becomes the log text.
            if (eventGridTopic.Properties.ProvisioningState != "Succeeded")
            {
                logText = eventGridTopic.Properties.ProvisioningState;
                statusCode = ResourceStatusCode.Error;
            }

            return new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 13,
                Name = eventGridTopic.Name,
                StatusCode = statusCode,
                LogText = logText
            };
        }
    }
}
