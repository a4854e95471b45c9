/*
 * Reads and writes resource groups through stored procedures with Dapper, putting a cache in front
 * of every read. A single group, whether read or written, is cached under three keys with the
 * ResourceGroup lifetime: its id, its subscription id plus name, and its azure id plus name. List
 * reads cache the whole list, either per subscription or under one key for all groups. Insert and
 * update refresh the three item keys and remove both list keys, so the next list read goes back to
 * the database. Statistics have their own key, which no write here removes.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data;

public partial class ResourceGroupsDataAccess : IResourceGroupsDataAccess
{
    /// <summary>
    /// Supplies a new connection for each query, and each one is disposed when its method ends.
    /// </summary>
    private readonly DapperContext _context;
    private readonly ICache _cache;

    public ResourceGroupsDataAccess(DapperContext context, ICache cache)
    {
        this._context = context;
        _cache = cache;
    }

    public async Task<DbResourceGroup> InsertAsync(DbResourceGroup item)
    {
        // Azure id, location, state, status and logging flag are shared with UpdateAsync; an
        // insert also sends subscription id, name and azure name.
        var p = GetDefaultParameters(item);
        p.Add("@subscriptionId", item.Subscription.SubscriptionId);
        p.Add("@name", item.Name);
        p.Add("@azureName", item.AzureName);

        // Single throws if the procedure returns no group or more than one, so the result is never
        // null past this point.
        DbResourceGroup? result = (await MultiMappingQueryAsync("ResourceGroups_Insert", p)).Single();

        // Writing all three keys lets SelectByIdAsync, SelectByUniqueKeyAsync and
        // SelectByNameAsync hit the cache right after an insert.
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result,
            CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result,
            CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result,
            CacheKeys.ResourceGroup.Item2);

        // Expire CacheKeys 
        await _cache.RemoveAsync<List<DbResourceGroup>?>($"{CacheKeys.ResourceGroups.Item1}_{result.Subscription.SubscriptionId}");
        // Cached lists would not contain the new row, so they are dropped rather than patched.
        await _cache.RemoveAsync<List<DbResourceGroup>?>(CacheKeys.ResourceGroupsAll.Item1);

        return result;
    }

    public async Task<DbResourceGroup> UpdateAsync(DbResourceGroup item)
    {
        var p = GetDefaultParameters(item);

        // Only the id and the default parameters are sent, so subscription, name and azure name
        // are not changed by an update; the cache keys are built from what the procedure returns.
        p.Add("@resourceGroupId", item.ResourceGroupId);

        // As in InsertAsync, Single throws unless exactly one group comes back.
        DbResourceGroup? result = (await MultiMappingQueryAsync("ResourceGroups_Update", p)).Single();

        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result,
            CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result,
            CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result,
            CacheKeys.ResourceGroup.Item2);

        // Expire CacheKeys 
        await _cache.RemoveAsync<List<DbResourceGroup>?>($"{CacheKeys.ResourceGroups.Item1}_{result.Subscription.SubscriptionId}");
        await _cache.RemoveAsync<List<DbResourceGroup>?>(CacheKeys.ResourceGroupsAll.Item1);

        return result;
    }

    public async Task<DbResourceGroup?> SelectByIdAsync(Guid resourceGroupId)
    {
        // Get from Cache
        var result = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{resourceGroupId}");

        // A cache hit is returned without checking the database, so a row changed outside this
        // class stays stale until the entry expires.
        if (result is not null)
        {
            return result;
        }

        var p = new DynamicParameters();

        p.Add("@resourceGroupId", resourceGroupId);

        // SingleOrDefault gives null when no row matches and throws if several do.
        result = (await MultiMappingQueryAsync("ResourceGroups_SelectById", p)).SingleOrDefault();

        // Misses are not cached, so each lookup of an absent id reaches the database.
        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    public async Task<List<DbResourceGroup>?> SelectBySubscriptionIdAsync(Guid subscriptionId)
    {
        // Get from Cache
        var result =
            await _cache.GetAsync<List<DbResourceGroup>>($"{CacheKeys.ResourceGroups.Item1}_{subscriptionId}");

        if (result is not null)
        {
            return result;
        }

        var p = new DynamicParameters();

        p.Add("@subscriptionId", subscriptionId);

        // Unlike single lookups, an empty list is cached too, so a subscription with no groups is
        // also served from the cache.
        result = (await MultiMappingQueryAsync("ResourceGroups_SelectBySubscriptionId", p)).ToList();

        // This entry is removed by InsertAsync and UpdateAsync for the same subscription id.
        await _cache.SetAsync($"{CacheKeys.ResourceGroups.Item1}_{subscriptionId}", result,
            CacheKeys.ResourceGroups.Item2);

        return result;
    }

    public async Task<DbResourceGroup?> SelectByUniqueKeyAsync(Guid subscriptionId, string name)
    {
        // Get from Cache
        var result = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{subscriptionId}_{name}");

        if (result is not null)
        {
            return result;
        }

        var p = new DynamicParameters();

        p.Add("@subscriptionId", subscriptionId);
        p.Add("@name", name);

        // Both keys use the ResourceGroup prefix; this subscription id plus name key is the first
        // of the three item keys the writes set.
        result = (await MultiMappingQueryAsync("ResourceGroups_SelectByUniqueKey", p)).SingleOrDefault();

        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    public async Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId, Guid resourceGroupId)
    {
        // Get from Cache
        var result =
            await _cache.GetAsync<List<DbWorkflowStatistic>>(
                $"{CacheKeys.ResourceGroupStatistics.Item1}_{subscriptionId}_{resourceGroupId}");

        if (result is not null)
        {
            return result;
        }

        var p = new DynamicParameters();

        p.Add("@subscriptionId", subscriptionId);
        p.Add("@resourceGroupId", resourceGroupId);

        using IDbConnection connection = _context.CreateConnection();

        // Statistic rows have no subscription columns, so they are mapped straight to
        // DbWorkflowStatistic without MultiMappingQueryAsync.
        result = (await connection.QueryAsync<DbWorkflowStatistic>("ResourceGroups_SelectStatistics", p,
            commandType: CommandType.StoredProcedure)).ToList();

        // Neither InsertAsync nor UpdateAsync removes this key, so statistics refresh only when
        // the entry expires.
        await _cache.SetAsync($"{CacheKeys.ResourceGroupStatistics.Item1}_{subscriptionId}_{resourceGroupId}", result,
            CacheKeys.ResourceGroupStatistics.Item2);

        return result;
    }

    public async Task<DbResourceGroup?> SelectByNameAsync(Guid azureId, string name)
    {
        // Get from Cache
        var result = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{azureId}_{name}");

        if (result is not null)
        {
            return result;
        }

        var p = new DynamicParameters();

        p.Add("@azureId", azureId);
        p.Add("@name", name);

        // Looks up by azure id instead of subscription id; the result is then cached under all
        // three item keys like the other single lookups.
        result = (await MultiMappingQueryAsync("ResourceGroups_SelectByName", p)).SingleOrDefault();

        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result,
                CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result,
                CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    public async Task<List<DbResourceGroup>?> SelectAllAsync()
    {
        // Get from Cache
        var result =
            await _cache.GetAsync<List<DbResourceGroup>>(CacheKeys.ResourceGroupsAll.Item1);

        if (result is not null)
        {
            return result;
        }

        using IDbConnection connection = _context.CreateConnection();

        // Passes empty parameters because the procedure takes none; the list is cached even when
        // empty.
        result = (await MultiMappingQueryAsync("ResourceGroups_SelectAll", new DynamicParameters())).ToList();

        await _cache.SetAsync(CacheKeys.ResourceGroupsAll.Item1, result, CacheKeys.ResourceGroupsAll.Item2);

        return result;
    }

    #region Private Methods

    /// <summary>
    /// Each row is split at the SubscriptionId column: the columns before it map to DbResourceGroup
    /// and the rest to DbSubscription. The list that Dapper returns is discarded, and the result is
    /// built by the closure. Collapsing works only if rows of one group come back next to each
    /// other: rows A, A, B give [A, B], but A, B, A give [A, B, A].
    /// </summary>
    private async Task<IEnumerable<DbResourceGroup>> MultiMappingQueryAsync(string storedProcedure, DynamicParameters p)
    {
        DbResourceGroup? current = null;

        var result = new List<DbResourceGroup>();
        using IDbConnection connection = _context.CreateConnection();
        await connection.QueryAsync<DbResourceGroup, DbSubscription, DbResourceGroup>(
            storedProcedure,
            (rg, s) =>
            {
                // dedupe on the thing you see in the results
                if (current == null || current.ResourceGroupId != rg.ResourceGroupId)
                {
                    // The subscription is attached only from the first row of each group; later
                    // rows with the same id are dropped.
                    rg.Subscription = s;
                    result.Add(current = rg);
                }

                // On a repeated id the earlier instance is returned, so the mapped objects are
                // never new duplicates.
                return current;
            }, p, splitOn: "SubscriptionId", commandType: CommandType.StoredProcedure);
        return result;
    }

    /// <summary>
    /// Builds the parameters common to insert and update; callers then add their key columns.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbResourceGroup item)
    {
        var p = new DynamicParameters();

        p.Add("@azureId", item.AzureId);
        p.Add("@location", item.Location);
        p.Add("@provisioningState", item.ProvisioningState);
        // The enum is sent as its underlying integer value.
        p.Add("@internalStatus", (int) item.InternalStatus);
        p.Add("@enableLogging", item.EnableLogging);
        return p;
    }

    #endregion
}
