/*
 * Reads and writes resource groups through SQL Server stored procedures called with Dapper, with a
 * read-through cache in front of every select. Each read first asks ICacheService for a key built
 * from a CacheKeys prefix and the lookup values, and returns any non-null hit without touching the
 * database. On a miss, MultiMappingQueryAsync runs the procedure and attaches the subscription to
 * each group. A found group is then cached under three keys: its id, subscription plus name, and
 * azure id plus name. Insert and update refresh those three keys and remove the cached lists.
 * Every query opens its own connection from DapperContext.
 */
using Dapper;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// Data Access Layer for ResourceGroups. Can use caching using distributed IDistributedCache against database.
/// </summary>
/// <seealso cref="IResourceGroupsDataAccess" />
public class ResourceGroupsDataAccess : IResourceGroupsDataAccess
{
    /// <summary>
    /// The Dapper database context
    /// </summary>
    private readonly DapperContext _context;

    /// <summary>
    /// The application cache (distributed)
    /// </summary>
    private readonly ICacheService _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceGroupsDataAccess"/> class.
    /// </summary>
    /// <param name="context">The dapper context.</param>
    /// <param name="cache">The cache that is distributed.</param>
    public ResourceGroupsDataAccess(DapperContext context, ICacheService cache)
    {
        this._context = context;
        this._cache = cache;
    }

    /// <summary>
    /// Insert resourcegroup item asynchronous.
    /// </summary>
    /// <param name="item">The resourcegroup item.</param>
    /// <returns>Task.</returns>
    public async Task<DbResourceGroup> InsertAsync(DbResourceGroup item)
    {
        // The shared parameters come first; the insert then adds the subscription id and the two
        // names the insert procedure needs.
        var p = GetDefaultParameters(item);

        p.Add("@subscriptionId", item.Subscription.SubscriptionId);
        p.Add("@name", item.Name);
        p.Add("@azureName", item.AzureName);

        // Single throws when the procedure returns no group or more than one, so a successful
        // insert must yield exactly one row group.
        var result = (await MultiMappingQueryAsync("ResourceGroups_Insert", p)).Single();

        // The saved row is written under all three item keys, so the lookups by subscription and
        // name, by id, and by azure id and name all hit the cache with the values from the
        // database, not the caller's item. Each key is the CacheKeys tuple's first element
        // followed by underscore-joined values, and its second element is passed to SetAsync with
        // it.
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result, CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        // The per-subscription list and the all-groups list would no longer contain the new group,
        // so they are removed and the next list read reloads them from the database.
        await _cache.RemoveAsync<List<DbResourceGroup>>($"{CacheKeys.ResourceGroups.Item1}_{result.Subscription.SubscriptionId}");
        await _cache.RemoveAsync<List<DbResourceGroup>>(CacheKeys.ResourceGroupsAll.Item1 ?? "");

        return result;
    }

    /// <summary>
    /// Update resourcegroup item asynchronous.
    /// </summary>
    /// <param name="item">The resourcegroup item.</param>
    /// <returns>Task.</returns>
    public async Task<DbResourceGroup> UpdateAsync(DbResourceGroup item)
    {
        // Unlike insert, only the id is added to the shared parameters, which the update procedure
        // uses to locate the row.
        var p = GetDefaultParameters(item);

        p.Add("@resourceGroupId", item.ResourceGroupId);

        // The updated row returned by the procedure replaces the three item entries, and both list
        // entries are dropped as with insert.
        var result = (await MultiMappingQueryAsync("ResourceGroups_Update", p)).Single();

        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result, CacheKeys.ResourceGroup.Item2);
        await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        await _cache.RemoveAsync<List<DbResourceGroup>>($"{CacheKeys.ResourceGroups.Item1}_{result.Subscription.SubscriptionId}");
        await _cache.RemoveAsync<List<DbResourceGroup>>(CacheKeys.ResourceGroupsAll.Item1 ?? "");

        return result;
    }

    /// <summary>
    /// Selects resourcegroup by id.
    /// </summary>
    /// <param name="resourceGroupId">The resourcegroup identifier.</param>
    /// <returns>Task.</returns>
    public async Task<DbResourceGroup?> SelectByIdAsync(Guid resourceGroupId)
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{resourceGroupId}");

        // A null from the cache is treated as a miss; any non-null object is returned as is.
        if (cachedResult is not null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@resourceGroupId", resourceGroupId);
        // SingleOrDefault gives null when the id is unknown and throws if the procedure returns
        // more than one group.
        var result = (await MultiMappingQueryAsync("ResourceGroups_SelectById", p)).SingleOrDefault();

        // Misses are not cached, so a repeated lookup of an unknown id queries the database each
        // time.
        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    /// <summary>
    /// Selects resourcegroups by subscription identifier.
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>Task.</returns>
    public async Task<List<DbResourceGroup>> SelectBySubscriptionIdAsync(Guid subscriptionId)
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<List<DbResourceGroup>>($"{CacheKeys.ResourceGroups.Item1}_{subscriptionId}");

        // An empty list cached earlier is non-null and is returned from here until it is removed
        // or the entry is dropped by the cache.
        if (cachedResult is not null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);
        var result = (await MultiMappingQueryAsync("ResourceGroups_SelectBySubscriptionId", p)).ToList();

        // The list is cached even when empty, keyed only by the subscription id.
        await _cache.SetAsync($"{CacheKeys.ResourceGroups.Item1}_{subscriptionId}", result, CacheKeys.ResourceGroups.Item2);

        return result;
    }

    /// <summary>
    /// Selects resourcegroup by subscriptionId and name.
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="name">The name.</param>
    /// <returns>Task.</returns>
    public async Task<DbResourceGroup?> SelectByUniqueKeyAsync(Guid subscriptionId, string name)
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{subscriptionId}_{name}");

        if (cachedResult is not null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);
        p.Add("@name", name);
        // This lookup reads the same key that insert, update and the other single-item selects
        // write, so a group cached by any of them is found here.
        var result = (await MultiMappingQueryAsync("ResourceGroups_SelectByUniqueKey", p)).SingleOrDefault();

        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    /// <summary>
    /// Selects workflow statistics by subscriptionId and resourceGroupId.
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>Task.</returns>
    public async Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId, Guid resourceGroupId)
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<List<DbWorkflowStatistic>>($"{CacheKeys.ResourceGroupStatistics.Item1}_{subscriptionId}_{resourceGroupId}");

        // Statistics use their own prefix and key on both ids; insert and update do not remove
        // these entries.
        if (cachedResult is not null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);
        p.Add("@resourceGroupId", resourceGroupId);

        using var connection = this._context.CreateConnection();
        // This procedure maps straight to DbWorkflowStatistic with no multi-mapping, so no
        // subscription is attached.
        var result = (await connection.QueryAsync<DbWorkflowStatistic>("ResourceGroups_SelectStatistics", p, commandType: CommandType.StoredProcedure)).ToList();
        await _cache.SetAsync($"{CacheKeys.ResourceGroupStatistics.Item1}_{subscriptionId}_{resourceGroupId}", result, CacheKeys.ResourceGroupStatistics.Item2);
        return result;
    }

    /// <summary>
    /// Selects resourcegroup by azureId and name.
    /// </summary>
    /// <param name="azureId">The azure resourcegroup identifier.</param>
    /// <param name="name">The name.</param>
    /// <returns>Task.</returns>
    public async Task<DbResourceGroup?> SelectByNameAsync(Guid azureId, string name)
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<DbResourceGroup>($"{CacheKeys.ResourceGroup.Item1}_{azureId}_{name}");

        // The azure id and name key is one of the three keys filled by every successful
        // single-item read or write.
        if (cachedResult is not null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@azureId", azureId);
        p.Add("@name", name);
        var result = (await MultiMappingQueryAsync("ResourceGroups_SelectByName", p)).SingleOrDefault();

        if (result is not null)
        {
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.Subscription.SubscriptionId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.ResourceGroupId}", result, CacheKeys.ResourceGroup.Item2);
            await _cache.SetAsync($"{CacheKeys.ResourceGroup.Item1}_{result.AzureId}_{result.Name}", result, CacheKeys.ResourceGroup.Item2);
        }

        return result;
    }

    /// <summary>
    /// Selects all resourcegroup items.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task<List<DbResourceGroup>> SelectAllAsync()
    {
        // Check if item is already cached
        var cachedResult = await _cache.GetAsync<List<DbResourceGroup>>(CacheKeys.ResourceGroupsAll.Item1);

        // The all-groups list has one fixed key, which insert and update remove.
        if (cachedResult is not null)
        {
            return cachedResult;
        }

        using var connection = this._context.CreateConnection();
        // The empty DynamicParameters is passed because the procedure takes no arguments.
        var result = (await this.MultiMappingQueryAsync("ResourceGroups_SelectAll", new DynamicParameters())).ToList();
        await _cache.SetAsync(CacheKeys.ResourceGroupsAll.Item1, result, CacheKeys.ResourceGroupsAll.Item2);

        return result;
    }

    /// <summary>
    /// Dapper splits each row at the column named SubscriptionId: the columns before it fill a
    /// DbResourceGroup and the rest fill a DbSubscription.
    /// </summary>
    private async Task<IEnumerable<DbResourceGroup>> MultiMappingQueryAsync(
       string storedProcedure,
       DynamicParameters p)
    {
        // The closure keeps the last group it added, so consecutive rows with the same
        // ResourceGroupId collapse into one entry.
        DbResourceGroup? current = null;
        var result = new List<DbResourceGroup>();
        using var connection = this._context.CreateConnection();

        await connection.QueryAsync<DbResourceGroup, DbSubscription, DbResourceGroup>(storedProcedure,
            (rg, s) =>
            {
                // Only adjacent rows are merged. For rows A, A, B the list is [A, B], but rows A,
                // B, A would give [A, B, A], so the procedures must return rows grouped by group
                // id.
                if (current == null || current.ResourceGroupId != rg.ResourceGroupId)
                {
                    // The subscription comes from the first row of a group; later rows for the
                    // same group keep it and their own subscription part is discarded.
                    rg.Subscription = s; // Set subscription (also as parent)
                    result.Add(rg); // Add new parent
                    current = rg;
                }

                // Return the current parent
                return current;
            },
        p,
        splitOn: "SubscriptionId",
        commandType: CommandType.StoredProcedure);

        // The list built inside the callback is returned, not Dapper's own result, so the
        // collapsed groups are what callers get.
        return result;
    }

    /// <summary>
    /// Builds the parameters that insert and update share. Callers add their key columns
    /// afterwards.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbResourceGroup item)
    {
        var p = new DynamicParameters();

        p.Add("@azureId", item.AzureId);
        p.Add("@location", item.Location);
        p.Add("@provisioningState", item.ProvisioningState);
        // The cast sends the enum's integer value to the procedure rather than its name.
        p.Add("@internalStatus", (int)item.InternalStatus);
        p.Add("@enableLogging", item.EnableLogging);
        p.Add("@name", item.Name);

        return p;
    }
}
