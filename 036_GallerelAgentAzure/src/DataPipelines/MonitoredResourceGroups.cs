using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines;

/// <summary>
/// The resource groups a collector reads per group: the subscription's enabled groups, or every
/// group of the subscription (read from Azure) when it lists none.
/// </summary>
internal static class MonitoredResourceGroups
{
    public static List<string> Get(IAzureApiConnection connection, SubscriptionSettings subscription) =>
        subscription.ResourceGroups.Count > 0
            ? subscription.GetEnabledResourceGroupNames().ToList()
            : (new SubscriptionsManager(connection).GetResourceGroups(subscription.SubscriptionId) ?? []).Select(group => group.Name).ToList();
}
