using Dapper;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// SQL data access implementation for <see cref="DbSubscription"/> entities.
/// </summary>
public class SubscriptionsDataAccess : ISubscriptionsDataAccess
{
    private readonly DapperContext _context;
    private readonly ICacheService _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionsDataAccess"/> class.
    /// </summary>
    /// <param name="context">The dapper database context used for connection creation.</param>
    /// <param name="cache">The cache service used for caching query results.</param>
    public SubscriptionsDataAccess(DapperContext context, ICacheService cache)
    {
        _context = context;
        _cache = cache;
    }

    /// <summary>
    /// Retrieves run duration statistics for workflows under the specified subscription.
    /// </summary>
    /// <param name="subscriptionId">The internal GallerelDB subscription identifier.</param>
    /// <returns>A list of workflow statistics.</returns>
    public async Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId)
    {
        // The key is per subscription, and InsertAsync and UpdateAsync never remove it, so changed
        // statistics can be served until CacheKeys.SubscriptionStatistics.Duration expires.
        string cacheKey = $"{CacheKeys.SubscriptionStatistics.Key}_{subscriptionId}";
        List<DbWorkflowStatistic>? cachedResult = await _cache.GetAsync<List<DbWorkflowStatistic>>(cacheKey);
        // Only null counts as a miss, so a cached empty list is returned without a database call.
        if (cachedResult != null)
        {
            return cachedResult;
        }

        DynamicParameters p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);

        using System.Data.IDbConnection connection = _context.CreateConnection();
        IEnumerable<DbWorkflowStatistic> statistics = await connection.QueryAsync<DbWorkflowStatistic>(
            "Subscriptions_SelectStatistics",
            p,
            commandType: System.Data.CommandType.StoredProcedure);

        // The result is turned into a List so the cached value has the same type that GetAsync
        // reads back above.
        List<DbWorkflowStatistic> result = statistics.ToList();

        await _cache.SetAsync(cacheKey, result, CacheKeys.SubscriptionStatistics.Duration);

        return result;
    }

    /// <summary>
    /// Inserts a new subscription record and returns the mapped object.
    /// </summary>
    /// <param name="item">The database subscription entity to insert.</param>
    /// <returns>The newly inserted subscription record.</returns>
    public async Task<DbSubscription> InsertAsync(DbSubscription item)
    {
        var p = GetDefaultParameters(item);
        p.Add("@azureId", item.AzureId);

        IEnumerable<DbSubscription> res = await QueryAsync(
            "Subscriptions_Insert",
            p);

        // Single throws unless the procedure returns exactly one row, and it does so before any
        // cache entry is touched.
        DbSubscription result = res.Single();

        // Update/refresh cache for the newly inserted subscription.
        await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.SubscriptionId}", result, CacheKeys.Subscription.Duration);
        // Both GUIDs share the CacheKeys.Subscription prefix, so internal ids and Azure ids use
        // one key space. Writing both keys lets SelectByIdAsync and SelectByUniqueKeyAsync each
        // find this entry.
        await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.AzureId}", result, CacheKeys.Subscription.Duration);

        // Invalidate the list cache since a new subscription was added.
        await _cache.RemoveAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Key);

        return result;
    }

    /// <summary>
    /// Updates an existing subscription record and returns the mapped object.
    /// </summary>
    /// <param name="item">The database subscription entity to update.</param>
    /// <returns>The updated subscription record.</returns>
    public async Task<DbSubscription> UpdateAsync(DbSubscription item)
    {
        var p = GetDefaultParameters(item);
        // Only @subscriptionId identifies the row, and AzureId is not sent here as it is on
        // insert. The AzureId key written below comes from the returned row.
        p.Add("@subscriptionId", item.SubscriptionId);

        IEnumerable<DbSubscription> res = await QueryAsync(
            "Subscriptions_Update",
            p);

        DbSubscription result = res.Single();

        // Update/refresh cache for the updated subscription.
        await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.SubscriptionId}", result, CacheKeys.Subscription.Duration);
        await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.AzureId}", result, CacheKeys.Subscription.Duration);

        // Invalidate the list cache since a subscription was modified.
        await _cache.RemoveAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Key);

        return result;
    }

    /// <summary>
    /// These are the fields shared by insert and update. InternalStatus is sent as its numeric enum
    /// value, so the procedures expect an int.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbSubscription item)
    {
        var p = new DynamicParameters();
        p.Add("@azureName", item.AzureName);
        p.Add("@displayName", item.DisplayName);
        p.Add("@internalStatus", (int)item.InternalStatus);
        return p;
    }

    /// <summary>
    /// Selects a single subscription record by its internal database identifier.
    /// </summary>
    /// <param name="subscriptionId">The database subscription identifier.</param>
    /// <returns>The matching subscription record or null if not found.</returns>
    public async Task<DbSubscription?> SelectByIdAsync(Guid subscriptionId)
    {
        // Attempt to retrieve the subscription from the individual entity cache.
        DbSubscription? cachedResult = await _cache.GetAsync<DbSubscription>($"{CacheKeys.Subscription.Key}_{subscriptionId}");
        // A hit may come from an entry written through either lookup path, because both paths
        // store under both keys.
        if (cachedResult != null)
        {
            return cachedResult;
        }

        DynamicParameters p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);

        IEnumerable<DbSubscription> res = await QueryAsync(
            "Subscriptions_SelectById",
            p);

        // SingleOrDefault gives null for zero rows but throws for more than one. A null result is
        // not cached, so every lookup of an unknown id reaches the database.
        DbSubscription? result = res.SingleOrDefault();

        // Populate cache with both internal ID and AzureId keys on a DB hit.
        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.SubscriptionId}", result, CacheKeys.Subscription.Duration);
            await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.AzureId}", result, CacheKeys.Subscription.Duration);
        }

        return result;
    }

    /// <summary>
    /// Selects a single subscription record by its unique Azure identifier key.
    /// </summary>
    /// <param name="azureId">The unique Azure subscription identifier (GUID).</param>
    /// <returns>The matching subscription record or null if not found.</returns>
    public async Task<DbSubscription?> SelectByUniqueKeyAsync(Guid azureId)
    {
        // Attempt to retrieve the subscription from the individual entity cache.
        DbSubscription? cachedResult = await _cache.GetAsync<DbSubscription>($"{CacheKeys.Subscription.Key}_{azureId}");
        if (cachedResult != null)
        {
            return cachedResult;
        }

        DynamicParameters p = new DynamicParameters();
        p.Add("@azureId", azureId);

        IEnumerable<DbSubscription> res = await QueryAsync(
            "Subscriptions_SelectByUniqueKey",
            p);

        DbSubscription? result = res.SingleOrDefault();

        // Populate cache with both internal ID and AzureId keys on a DB hit.
        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.SubscriptionId}", result, CacheKeys.Subscription.Duration);
            await _cache.SetAsync($"{CacheKeys.Subscription.Key}_{result.AzureId}", result, CacheKeys.Subscription.Duration);
        }

        return result;
    }

    /// <summary>
    /// The connection is disposed when this returns. Dapper buffers rows by default, so they are
    /// read before that happens.
    /// </summary>
    private async Task<IEnumerable<DbSubscription>> QueryAsync(string storedProcedure, DynamicParameters p)
    {
        using System.Data.IDbConnection connection = _context.CreateConnection();
        return await connection.QueryAsync<DbSubscription>(
            storedProcedure,
            p,
            commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// Selects all subscription records.
    /// </summary>
    /// <returns>A list of all subscription records.</returns>
    public async Task<List<DbSubscription>> SelectAllAsync()
    {
        // InsertAsync and UpdateAsync remove this list entry, and no other path in this class
        // refreshes it.
        List<DbSubscription>? cachedResult = await _cache.GetAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Key);
        if (cachedResult != null)
        {
            return cachedResult;
        }

        using System.Data.IDbConnection connection = _context.CreateConnection();
        IEnumerable<DbSubscription> dbSubscriptions = await connection.QueryAsync<DbSubscription>(
            "Subscriptions_SelectAll",
            commandType: System.Data.CommandType.StoredProcedure);

        List<DbSubscription> result = dbSubscriptions.ToList();

        await _cache.SetAsync(CacheKeys.Subscriptions.Key, result, CacheKeys.Subscriptions.Duration);

        return result;
    }
}
