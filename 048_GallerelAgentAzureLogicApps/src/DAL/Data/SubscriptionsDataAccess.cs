/*
 * Reads and writes subscription rows through stored procedures, checking a cache before every
 * read. Each single subscription is cached twice under the same prefix, once keyed by
 * SubscriptionId and once by AzureId. A row stored by either lookup method, or by a write, can
 * therefore be found by the other lookup method. InsertAsync and UpdateAsync refresh both
 * single-item entries and drop the cached full list, so the next SelectAllAsync reloads it from
 * the database. Statistics are cached separately, one entry per subscription.
 */
using Dapper;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using System.Data.SqlClient;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data;

public partial class SubscriptionsDataAccess : ISubscriptionsDataAccess
{
    private readonly DapperContext _context;
    private readonly ICache _cache;

    public SubscriptionsDataAccess(DapperContext context, ICache cache)
    {
        _context = context;
        _cache = cache;
    }

    public async Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId)
    {
        // The key is the statistics prefix, an underscore, then the subscription Guid, giving one
        // entry per subscription.
        string cacheKey = $"{CacheKeys.SubscriptionStatistics.Item1}_{subscriptionId}";

        List<DbWorkflowStatistic>? cached = await this._cache.GetAsync<List<DbWorkflowStatistic>>(cacheKey);

        // A cached empty list is not null and is returned without a query; only a missing entry
        // reaches the database.
        if (cached != null)
        {
            return cached;
        }

        var parameters = new DynamicParameters();

        parameters.Add("@subscriptionId", subscriptionId);

        using var connection = this._context.CreateConnection();

        var query = await connection.QueryAsync<DbWorkflowStatistic>("Subscriptions_SelectStatistics",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure);

        var result = query.ToList();

        // An empty result is cached too, with Item2 of the key tuple passed as the third argument
        // to SetAsync.
        await this._cache.SetAsync(cacheKey, result, CacheKeys.SubscriptionStatistics.Item2);

        return result;
    }

    public async Task<DbSubscription> InsertAsync(DbSubscription item)
    {
        var parameters = GetDefaultParameters(item);

        parameters.Add("@azureId", item.AzureId);

        // Single throws unless the procedure returns exactly one row, so a failed insert raises an
        // exception before any cache entry is written or removed.
        var result = (await QueryAsync("Subscriptions_Insert", parameters))
            .Single();

        // Both ids share one prefix, so either SelectByIdAsync or SelectByUniqueKeyAsync can find
        // this row in the cache.
        await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.SubscriptionId}", result, CacheKeys.Subscription.Item2);
        await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.AzureId}", result, CacheKeys.Subscription.Item2);

        // Removing the list instead of patching it makes SelectAllAsync reload it with the new row
        // included.
        await _cache.RemoveAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Item1);

        return result;
    }

    public async Task<DbSubscription> UpdateAsync(DbSubscription item)
    {
        var parameters = GetDefaultParameters(item);
        // The row is located by SubscriptionId, and AzureId is not passed, so only the fields from
        // GetDefaultParameters are sent as values.
        parameters.Add("@subscriptionId", item.SubscriptionId);
        var result = (await QueryAsync("Subscriptions_Update", parameters))
            .Single();

        await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.SubscriptionId}", result, CacheKeys.Subscription.Item2);
        await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.AzureId}", result, CacheKeys.Subscription.Item2);

        await _cache.RemoveAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Item1);

        return result;
    }

    /// <summary>
    /// Builds the parameters shared by insert and update; InternalStatus is sent as its underlying
    /// int.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbSubscription item)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@azureName", item.AzureName);
        parameters.Add("@displayName", item.DisplayName);
        parameters.Add("@internalStatus", (int)item.InternalStatus);
        return parameters;
    }

    public async Task<DbSubscription?> SelectByIdAsync(Guid subscriptionId)
    {
        var cached = await _cache.GetAsync<DbSubscription>($"{CacheKeys.Subscription.Item1}_{subscriptionId}");

        if (cached != null)
        {
            return cached;
        }

        var parameters = new DynamicParameters();

        parameters.Add("@subscriptionId", subscriptionId);

        var query = await QueryAsync("Subscriptions_SelectById", parameters);

        // SingleOrDefault gives null when no row comes back and throws if the procedure returns
        // more than one.
        var result = query.SingleOrDefault();

        // A missing subscription is not cached, so each lookup of an unknown id queries the
        // database again.
        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.SubscriptionId}", result, CacheKeys.Subscription.Item2);
            await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.AzureId}", result, CacheKeys.Subscription.Item2);
        }

        return result;
    }

    public async Task<DbSubscription?> SelectByUniqueKeyAsync(Guid azureId)
    {
        var cached = await _cache.GetAsync<DbSubscription>($"{CacheKeys.Subscription.Item1}_{azureId}");

        if (cached != null)
        {
            return cached;
        }

        var parameters = new DynamicParameters();

        parameters.Add("@azureId", azureId);

        var query = await QueryAsync("Subscriptions_SelectByUniqueKey", parameters);

        var result = query.SingleOrDefault();

        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.SubscriptionId}", result, CacheKeys.Subscription.Item2);
            await _cache.SetAsync($"{CacheKeys.Subscription.Item1}_{result.AzureId}", result, CacheKeys.Subscription.Item2);
        }

        return result;
    }

    /// <summary>
    /// Opens a new connection for each call and disposes it when the method returns.
    /// </summary>
    private async Task<IEnumerable<DbSubscription>> QueryAsync(string storedProcedure, DynamicParameters p)
    {
        using var connection = _context.CreateConnection();

        var result = await connection.QueryAsync<DbSubscription>(storedProcedure,
            p,
            commandType: System.Data.CommandType.StoredProcedure);
        return result;
    }

    public async Task<List<DbSubscription>> SelectAllAsync()
    {
        var cached = await _cache.GetAsync<List<DbSubscription>>(CacheKeys.Subscriptions.Item1);

        if (cached != null)
        {
            return cached;
        }

        using var connection = _context.CreateConnection();

        var query = await connection.QueryAsync<DbSubscription>("Subscriptions_SelectAll",
            commandType: System.Data.CommandType.StoredProcedure);

        var result = query.ToList();

        // The list is cached under a fixed key with no id suffix, which is the key InsertAsync and
        // UpdateAsync remove.
        await _cache.SetAsync(CacheKeys.Subscriptions.Item1, result, CacheKeys.Subscriptions.Item2);

        return result;
    }
}
