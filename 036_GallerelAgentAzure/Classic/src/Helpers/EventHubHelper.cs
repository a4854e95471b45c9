/*
 * Turns Event Hubs into monitoring resources appended to source.Resources. Hubs are first narrowed
 * to the given subscription and resource group. Then one resource is added per distinct namespace
 * name, followed by one per hub whose status comes from the hub's Status property. Applications
 * are resolved through SourceHelper.GetOrAddApplication: namespace resources use a group-level
 * call with a null name, and hub resources use their namespace name. The last application id
 * resolved is returned to the caller.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.Agent.Azure.Helpers
{
    public static class EventHubHelper
    {
        /// <summary>
        /// Creates the event hub resource with namespace.
        /// </summary>
        /// <param name="eventHubs">The event hubs.</param>
        /// <param name="source">The source.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="subscription">The subscription.</param>
        /// <param name="rg">The resource group.</param>
        /// <returns></returns>
        internal static int CreateEventHubResourceWithNamespace(List<EventHub>? eventHubs, Source source, int applicationId, SubscriptionSettings subscription, ResourceGroupSettings rg)
        {
            if (eventHubs != null && eventHubs.Count > 0)
            {
                // Both tests are substring checks on the Id, but the subscription id is matched
                // case-sensitively while the resource group name is lowercased on both sides.
                var eventHubsFilteredBySubscription = eventHubs.Where(e => e.Id.Contains(subscription.SubscriptionId) && e.Id.ToLower().Contains(rg.Name.ToLower())).ToList();

                // Distinct uses default string equality. For example, hubs a and b in "ns1" and
                // hub c in "ns2" yield two namespace resources, while "NS1" and "ns1" would yield
                // two separate ones.
                var eventHubNamespaces = eventHubsFilteredBySubscription.Select(e => e.NamespaceName).Distinct().ToList();

                if (eventHubNamespaces != null && eventHubNamespaces.Count > 0)
                {
                    foreach (var ns in eventHubNamespaces)
                    {
                        // The arguments do not change between iterations, so every namespace is
                        // attached to the same group-level application.
                        applicationId = SourceHelper.GetOrAddApplication(
                            source,
                            subscription.DisplayName,
                            rg.Name,
                            null);

                        var nsResource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 16,
                            Name = ns,
                            StatusCode = ResourceStatusCode.Ok,
                            LogText = string.Empty
                        };

                        source.Resources.Add(nsResource);
                    }
                }

                foreach (var eventHub in eventHubsFilteredBySubscription)
                {
                    // Each hub is attached to the application keyed by its own namespace name.
                    applicationId = SourceHelper.GetOrAddApplication(
                        source,
                        subscription.DisplayName,
                        rg.Name,
                        eventHub.NamespaceName);

                    source.Resources.Add(CreateEventHubResource(applicationId, eventHub));
                }
            }

            // If the list is null or empty, or no hub matches, the incoming applicationId is
            // returned unchanged.
            return applicationId;
        }

        /// <summary>
        /// Creates the event hub resource.
        /// </summary>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="eventHub">The event hub.</param>
        /// <returns></returns>
        private static Resource CreateEventHubResource(int applicationId, EventHub eventHub)
        {
            string logText;
            ResourceStatusCode statusCode;

            // Matching is exact and case-sensitive. "Disabled" gives Error with the status as log
            // text, "SendDisabled" gives Warning, and any other value, including null, gives Ok.
            switch (eventHub.Properties.Status)
            {
                case "Disabled":
                    logText = eventHub.Properties.Status;
                    statusCode = ResourceStatusCode.Error;
                    break;

                case "SendDisabled":
                    logText = "The Event Hub may not function properly because send operations are not permitted";
                    statusCode = ResourceStatusCode.Warning;
                    break;

                default:
                    logText = string.Empty;
                    statusCode = ResourceStatusCode.Ok;
                    break;
            }

            return new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 15,
                Name = eventHub.Name,
                StatusCode = statusCode,
                LogText = logText
            };
        }
    }
}
