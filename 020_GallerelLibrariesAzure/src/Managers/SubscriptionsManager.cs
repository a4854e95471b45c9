using System;
using System.Collections.Generic;
using System.Linq;
using Flurl;

using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Libraries.Azure.Managers
{
    /// <summary>
    /// Azure Management API Version 2020-01-01
    /// </summary>
    public class SubscriptionsManager : _BaseManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionsManager" /> class.
        /// </summary>
        /// <param name="azureApiConnection">The azure API connection.</param>
        public SubscriptionsManager(IAzureApiConnection azureApiConnection) : base(azureApiConnection)
        {

        }

        /// <summary>
        /// Fetch a list of subscriptions from Azure portal
        /// </summary>
        /// <returns></returns>
        public List<Subscription> GetSubscriptions()
        {
            // Lists every subscription the connection's credentials can see, not only one; the
            // path has no subscription segment, so it needs no identifier.
            return GetList<Subscription>("subscriptions", apiVersion: ApiVersion.V_2020_01_01);
        }

        /// <summary>
        /// Gets the Azure subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <returns>Subscription</returns>
        public Subscription GetSubscription(string subscriptionId)
        {
            // The identifier goes into the path unescaped, so a value holding a slash or query
            // character would change which resource is requested.
            return Get<Subscription>($"subscriptions/{subscriptionId}", apiVersion: ApiVersion.V_2020_01_01);
        }

        /// <summary>
        /// Gets all resource groups for a specific subscription id.
        /// </summary>
        /// <remarks>
        /// Also includes the created and changed date for resource group.
        /// </remarks>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <returns>List of resource groups</returns>
        public List<ResourceGroup> GetResourceGroups(string subscriptionId)
        {
            // The $expand value asks the service to add creation time, change time and
            // provisioning state to each group; without it those fields come back unset.
            var queryParams =
                new QueryParamCollection { { "$expand", "createdTime,changedTime,provisioningState" } };

            // Resource groups use a newer API version than the subscription reads in this class,
            // so the version is set per call rather than once for the manager.
            return GetList<ResourceGroup>($"subscriptions/{subscriptionId}/resourceGroups", queryParams, apiVersion: ApiVersion.V_2020_06_01);
        }

        /// <summary>
        /// Gets the specific resource group.
        /// </summary>
        /// <remarks>
        /// Also includes the created and changed date for resource group.
        /// </remarks>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <returns></returns>
        public ResourceGroup GetResourceGroup(string subscriptionId, string resourceGroupName)
        {
            var queryParams =
                new QueryParamCollection { { "$expand", "createdTime,changedTime,provisioningState" } };

            // Same expansion and version as the list call, so a single group carries the same
            // fields as one read from the list.
            return Get<ResourceGroup>($"subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}", queryParams, apiVersion: ApiVersion.V_2020_06_01);
        }

        /// <summary>
        /// Gets the resource groups.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        /// <returns>List resource groups</returns>
        public List<ResourceGroup> GetResourceGroups(Subscription subscription)
        {
            return GetResourceGroups(subscription.SubscriptionId);
        }

        /// <summary>
        /// Gets the resource groups.
        /// </summary>
        /// <param name="subscriptions">The subscriptions.</param>
        /// <returns>List resource groups</returns>
        public List<ResourceGroup> GetResourceGroups(List<Subscription> subscriptions)
        {
            // One request per subscription, made in sequence; an empty list gives an empty result,
            // and a failing call stops the loop and discards the groups gathered so far.
            var myList = new List<ResourceGroup>();
            foreach (var subscription in subscriptions)
            {
                // Groups from different subscriptions are simply appended, so two groups with the
                // same name can both appear, told apart only by their subscription.
                myList.AddRange(GetResourceGroups(subscription));
            }

            return myList;
        }

        /// <summary>
        /// Gets resources in a specific resource group.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <returns></returns>
        public List<AzureResourceReference> GetResourcesInResourceGroup(string subscriptionId, string resourceGroupName)
        {
            // Returns lightweight references for every resource type in the group, read with the
            // 2021-08-01 version that this call alone uses.
            return GetList<AzureResourceReference>($"subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/resources", apiVersion: ApiVersion.V_2021_08_01);
        }

        /// <summary>
        /// List locations in a specific subscription.
        /// English-only API Calls.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <returns>List of locations</returns>
        public List<Location> ListLocations(string subscriptionId)
        {
            return GetList<Location>($"subscriptions/{subscriptionId}/locations", apiVersion: ApiVersion.V_2020_01_01);
        }

        /// <summary>
        /// List locations in a specific subscription.
        /// English-only API Calls.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        /// <returns></returns>
        public List<Location> ListLocations(Subscription subscription)
        {
            return ListLocations(subscription.SubscriptionId);
        }

        /// <summary>
        /// List locations in subscriptions
        /// English-only API Calls.
        /// </summary>
        /// <param name="subscriptions">The subscriptions.</param>
        /// <returns></returns>
        public List<Location> ListLocations(List<Subscription> subscriptions)
        {
            // Makes one call per subscription; locations shared by several subscriptions are not
            // merged, so the same region can appear more than once.
            var myList = new List<Location>();
            foreach (var subscription in subscriptions)
            {
                myList.AddRange(ListLocations(subscription));
            }

            return myList;
        }
    }
}
