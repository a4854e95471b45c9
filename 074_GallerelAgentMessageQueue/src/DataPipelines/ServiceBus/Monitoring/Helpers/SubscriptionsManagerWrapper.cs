/*
 * Adapts the concrete SubscriptionsManager to the ISubscriptionsManager interface by forwarding
 * each call unchanged, so callers depend on the interface instead of the concrete class. It adds
 * no caching, checks or error handling, and results and exceptions come straight from the wrapped
 * manager.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public class SubscriptionsManagerWrapper : ISubscriptionsManager
{
    private readonly SubscriptionsManager _manager;

    public SubscriptionsManagerWrapper(SubscriptionsManager manager)
    {
        // The manager is stored as given, so a null one shows up only when a method is first
        // called.
        _manager = manager;
    }

    public ResourceGroup GetResourceGroup(string subscriptionId, string resourceGroupName)
    {
        return _manager.GetResourceGroup(subscriptionId, resourceGroupName);
    }

    public List<ResourceGroup> GetResourceGroups(string subscriptionId)
    {
        return _manager.GetResourceGroups(subscriptionId);
    }

    public List<Subscription> GetSubscriptions()
    {
        return _manager.GetSubscriptions();
    }

    public List<Location> ListLocations(string subscriptionId)
    {
        return _manager.ListLocations(subscriptionId);
    }
}
