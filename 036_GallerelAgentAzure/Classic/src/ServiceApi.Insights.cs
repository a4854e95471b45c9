/*
 * Serves the Event Hub and Application Insights actions of the agent's API. Each public method
 * first passes its three route values to ActionArguments and returns that response unchanged when
 * one is given. Otherwise it builds a manager from the subscription's Azure connection and id, and
 * any exception becomes a Failed answer that names what was attempted. Listing and running Kusto
 * queries share KustoQueries, where a null query name means list only. Saving queries replaces the
 * entry of the same name in the subscription's settings inside SaveSubscription.
 */
using Gallerel.Agent.Azure.Models.Data;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The routes of Event Hubs (post a message, partitions of a consumer group) and of
    /// Application Insights (its Kusto queries, running one, saving them). An event hub's
    /// application name is "subscription/resource group/namespace".
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// The form that posts a message to the event hub, with the hub as Azure has it.
        /// </summary>
        public ApiCollection PostToEventHubPage(string resourceName, string categoryName, string applicationName)
        {
            // The three ref arguments may be rewritten by ActionArguments, so every later line
            // uses the values it leaves; the last out value is used as the event hub's namespace.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var eventHubNamespace);
            if (response != null)
                return response;

            try
            {
                // A new EventHubManager is built for each request and scoped to the resource group
                // that ActionArguments resolved.
                var eventHub = new EventHubManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup).GetEventHub(eventHubNamespace, resourceName);
                return View(ResourceDetailsViewModel.From(eventHub, categoryName, subscription.DisplayName, resourceGroup), "EventHubPost");
            }
            catch (Exception ex)
            {
                return Failed($"present the Event Hub '{resourceName}' of '{eventHubNamespace}'", ex);
            }
        }

        /// <summary>
        /// Sends the data ({"message": text} or the text itself) to the event hub.
        /// </summary>
        public ApiCollection SendToEventHub(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var eventHubNamespace);
            if (response != null)
                return response;

            // A null or empty message is refused before any Azure call is made.
            var message = DataField(data, "message");
            if (string.IsNullOrEmpty(message))
                return Response_BadRequest("-1", "Argument for 'message' is missing.", "The message to send must be provided.");

            try
            {
                new EventHubManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup).SendToEventHub(eventHubNamespace, resourceName, message);
                return Executed("Success", $"The message was sent to the Event Hub '{resourceName}' of '{eventHubNamespace}'");
            }
            catch (Exception ex)
            {
                return Failed($"send to the Event Hub '{resourceName}' of '{eventHubNamespace}'", ex);
            }
        }

        /// <summary>
        /// The event hub's partitions as the consumer group reads them.
        /// </summary>
        public ApiCollection GetPartitionsRuntimeMetadata(string resourceName, string categoryName, string applicationName, string consumerGroupName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var eventHubNamespace);
            if (response != null)
                return response;

            try
            {
                // A blank consumer group falls back to "$Default", the group every Event Hub has.
                // A given name is URL-decoded with plus not read as a space, so "my%20group"
                // becomes "my group" while "a+b" stays "a+b".
                var group = string.IsNullOrWhiteSpace(consumerGroupName) ? "$Default" : Flurl.Url.Decode(consumerGroupName, false);
                var partitions = new EventHubManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup).GetPartitions(eventHubNamespace, resourceName, group);
                // Null entries are dropped before each partition is wrapped, with the agent
                // settings, in its view model.
                return View(new { Name = resourceName, Namespace = eventHubNamespace, ConsumerGroup = group, Partitions = partitions.Where(p => p != null).Select(p => new EventHubPartitionsRuntimeMetadataViewModel(p, _settings)).ToList() }, "EventHubPartitions");
            }
            catch (Exception ex)
            {
                return Failed($"present the partitions of the Event Hub '{resourceName}' of '{eventHubNamespace}'", ex);
            }
        }

        /// <summary>
        /// A null query name makes KustoQueries stop once the view of the available queries is
        /// built.
        /// </summary>
        public ApiCollection SelectAIQueryToExecute(string resourceName, string categoryName, string applicationName) =>
            KustoQueries(resourceName, categoryName, applicationName, null);

        /// <summary>
        /// Runs the named query (the subscription's or the Application Insights' own) on the
        /// Application Insights and shows its tables.
        /// </summary>
        public ApiCollection ExecuteKustoQuery(string resourceName, string categoryName, string applicationName, string queryName) =>
            string.IsNullOrWhiteSpace(queryName)
                ? Response_BadRequest("-1", "Argument for 'queryName' is missing.", "The name of the query must be provided.")
                : KustoQueries(resourceName, categoryName, applicationName, Flurl.Url.Decode(queryName, false));

        /// <summary>
        /// Builds one view for both routes. The listing returns it straight away, while the run
        /// fills in the query's name, command and result tables.
        /// </summary>
        private ApiCollection KustoQueries(string resourceName, string categoryName, string applicationName, string queryName)
        {
            // Application Insights is reached by resource group and name alone, so the third out
            // value is discarded.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out _);
            if (response != null)
                return response;

            try
            {
                // This is null when the Application Insights has no configuration of its own. The
                // ?. below then leave the key and description null and add no queries of its own.
                var specific = GetSpecificApplicationInsights(subscription, resourceName);
                // Subscription-wide queries come first, then the resource's own, and only those
                // marked Visible are kept.
                var view = new ExecuteKustoQueryViewModel
                {
                    Name = resourceName,
                    ResourceName = resourceName,
                    ApplicationName = applicationName,
                    CategoryName = categoryName,
                    SubscriptionName = subscription.DisplayName,
                    ResourceGroupName = resourceGroup,
                    InstrumentationKey = specific?.InstrumentationKey,
                    Description = specific?.Description,
                    Queries = subscription.ApplicationInsightsConfiguration.Queries.Concat(specific?.Queries ?? Enumerable.Empty<KustoQuery>()).Where(q => q.Visible).ToList()
                };

                if (queryName == null)
                    return View(view, "KustoQueries");

                // The first match wins, so a subscription-wide query hides an own query with the
                // same display name.
                var query = view.Queries.FirstOrDefault(q => Strings.Compare(q.DisplayName, queryName, true));
                if (query == null)
                    return Response_BadRequest("1", "Input data incorrect", $"The Application Insights '{resourceName}' has no query '{queryName}'");

                var manager = new ApplicationInsightsManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
                // A missing component or AppId throws here, and the catch below turns it into a
                // Failed answer.
                var appId = manager.GetComponent(resourceGroup, resourceName)?.Properties?.AppId
                    ?? throw new Exception($"Azure gave no application id for the Application Insights '{resourceName}'");

                view.KustoQueryName = query.DisplayName;
                view.LastCommand = query.ExecuteCommand;
                // Tables stays null if ExecuteQuery returns null, but the view is still marked as
                // a response.
                view.Tables = manager.ExecuteQuery(appId, query.ExecuteCommand)?.Tables;
                view.IsResponse = true;
                return View(view, "KustoQueries");
            }
            catch (Exception ex)
            {
                return Failed(queryName == null ? $"present the queries of '{resourceName}'" : $"run the query '{queryName}' on '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Saves the Application Insights' own description and queries (a
        /// SpecificApplicationInsightsConfiguration).
        /// </summary>
        public ApiCollection SaveApplicationInsightsConfiguration(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out _, out _);
            if (response != null)
                return response;

            try
            {
                // A blank body is read as "{}" instead of failing. The name is then forced to the
                // route's resource, so the body cannot save under another name.
                var given = JsonConvert.DeserializeObject<SpecificApplicationInsightsConfiguration>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                given.Name = resourceName;

                SaveSubscription(subscription, saved =>
                {
                    // Removing before adding replaces any earlier entry of the same name. This
                    // keeps at most one entry per name and works on the settings SaveSubscription
                    // hands to the callback.
                    saved.ApplicationInsightsConfiguration.SpecificApplicationInsights.RemoveAll(a => Strings.Compare(a.Name, resourceName, true));
                    saved.ApplicationInsightsConfiguration.SpecificApplicationInsights.Add(given);
                });

                return Executed("Success", $"The queries of the Application Insights '{resourceName}' were saved");
            }
            catch (JsonException ex)
            {
                // Malformed JSON is a 400 that carries the parser's message, not a Failed answer.
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the Application Insights '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Returns the first configuration whose name matches, or null when none does.
        /// </summary>
        private static SpecificApplicationInsightsConfiguration GetSpecificApplicationInsights(SubscriptionSettings subscription, string name) =>
            subscription.ApplicationInsightsConfiguration.SpecificApplicationInsights.FirstOrDefault(a => Strings.Compare(a.Name, name, true));
    }
}
