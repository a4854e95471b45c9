/*
 * Contract for reading Azure subscriptions and, per subscription id, their resource groups and
 * locations.
 */
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public interface ISubscriptionsManager
{
    ResourceGroup GetResourceGroup(string subscriptionId, string resourceGroupName);
    List<ResourceGroup> GetResourceGroups(string subscriptionId);
    List<Subscription> GetSubscriptions();
    List<Location> ListLocations(string subscriptionId);
}
