/*
 * Pairs each cached item kind with a key string and a time to live in minutes. Keeping them in one
 * place lets readers and writers of the same item use the same key and lifetime. Most keys come
 * from nameof, so renaming a field changes the key stored in the cache. Lists and "All" entries
 * live 15 minutes and subscriptions 60, longer than single items and statistics at 5.
 */
namespace Gallerel.Agent.AzureLogicApps.Services.Caching;

/// <summary>
/// Central definition of all cache keys and their corresponding duration in minutes.
/// </summary>
public static class CacheKeys
{
    public static readonly (string Key, int Duration) SubscriptionStatistics = (nameof(SubscriptionStatistics), 5);

    public static readonly (string Key, int Duration) Subscription = (nameof(Subscription), 5);

    public static readonly (string Key, int Duration) Subscriptions = (nameof(Subscriptions), 60);

    public static readonly (string Key, int Duration) ResourceGroup = (nameof(ResourceGroup), 5);

    public static readonly (string Key, int Duration) ResourceGroups = (nameof(ResourceGroups), 15);

    public static readonly (string Key, int Duration) ResourceGroupsAll = (nameof(ResourceGroupsAll), 15);
    public static readonly (string Key, int Duration) ResourceGroupStatistics = (nameof(ResourceGroupStatistics), 5);

    public static readonly (string Key, int Duration) Workflow = (nameof(Workflow), 5);

    public static readonly (string Key, int Duration) Workflows = (nameof(Workflows), 5);

    public static readonly (string Key, int Duration) WorkflowAll = (nameof(WorkflowAll), 15);

    public static readonly (string Key, int Duration) WorkflowCount = (nameof(WorkflowCount), 5);

    public static readonly (string Key, int Duration) WorkflowLight = (nameof(WorkflowLight), 5);

    public static readonly (string Key, int Duration) WorkflowRunsStatistics = (nameof(WorkflowRunsStatistics), 5);

    /// <summary>
    /// The key is the literal "WebSite", which differs from the field name, so renaming this field
    /// leaves the stored key unchanged.
    /// </summary>
    public static readonly (string Key, int Duration) WebSites = ("WebSite", 5);
    public static readonly (string Key, int Duration) LogApiIsAlive = (nameof(LogApiIsAlive), 5);
}
