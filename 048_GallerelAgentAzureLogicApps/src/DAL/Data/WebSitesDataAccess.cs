/*
 * Reads and writes web-site rows through stored procedures. Reads go by resource group and are
 * cached as one list per group, keyed by the web-sites prefix plus the group id; single sites are
 * not cached. InsertAsync and UpdateAsync remove the list for the group named in the item passed
 * in, so the next read of that group reloads from the database.
 */
using Dapper;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data;

public partial class WebSitesDataAccess : IWebSitesDataAccess
{
    private readonly DapperContext _context;
    private readonly ICache _cache;

    public WebSitesDataAccess(DapperContext context, ICache cache)
    {
        _context = context;
        _cache = cache;
    }

    public async Task<List<DbWebSite>> SelectByResourceGroupIdAsync(Guid resourceGroupId)
    {
        var cached = await _cache.GetAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Item1}_{resourceGroupId}");

        if (cached != null)
        {
            return cached;
        }

        var parameters = new DynamicParameters();
        parameters.Add("@resourceGroupId", resourceGroupId);

        var query = await QueryWithSingleMapAsync("WebSites_SelectByResourceGroupId", parameters);

        var result = query.ToList();

        // Empty lists are cached too, so a group with no sites is served from the cache until a
        // write to that group removes the entry.
        await _cache.SetAsync($"{CacheKeys.WebSites.Item1}_{resourceGroupId}", result, CacheKeys.WebSites.Item2);

        return result;
    }

    public async Task<DbWebSite> InsertAsync(DbWebSite item)
    {
        // An insert sends every column: the shared state, location and status plus the parent ids,
        // names, Azure id and enabled flag.
        var parameters = GetDefaultParameters(item);

        parameters.Add("@subscriptionId", item.SubscriptionId);
        parameters.Add("@resourceGroupId", item.ResourceGroupId);
        parameters.Add("@name", item.Name);
        parameters.Add("@azureId", item.AzureId);
        parameters.Add("@azureName", item.AzureName);
        parameters.Add("@enabled", item.Enabled);

        var query = await QueryWithSingleMapAsync("WebSites_Insert", parameters);

        var result = query.Single();

        // The group whose list is dropped comes from item.ResourceGroupId on the input, not from
        // the returned row.
        await _cache.RemoveAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Item1}_{item.ResourceGroupId}");

        return result;
    }

    public async Task<DbWebSite> UpdateAsync(DbWebSite item)
    {
        var parameters = GetDefaultParameters(item);

        // An update sends only the site id, the enabled flag and the shared fields, so names, the
        // Azure id and parent ids are not passed.
        parameters.Add("@webSiteId", item.WebSiteId);
        parameters.Add("@enabled", item.Enabled);

        var query = await QueryWithSingleMapAsync("WebSites_Update", parameters);

        // Single throws unless exactly one row comes back, and in that case no cache entry is
        // removed.
        var result = query.Single();

        await _cache.RemoveAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Item1}_{item.ResourceGroupId}");

        return result;
    }

    /// <summary>
    /// Materialises the rows with ToList before the connection is disposed at the end of the
    /// method.
    /// </summary>
    private async Task<List<DbWebSite>> QueryWithSingleMapAsync(string storedProcedure, DynamicParameters p)
    {
        using var connection = _context.CreateConnection();

        var result = await connection.QueryAsync<DbWebSite>(storedProcedure,
            p,
            commandType: System.Data.CommandType.StoredProcedure);
        return result.ToList();
    }

    private static DynamicParameters GetDefaultParameters(DbWebSite item)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@state", item.State);
        parameters.Add("@location", item.Location);
        parameters.Add("@internalStatus", (int)item.InternalStatus);
        return parameters;
    }
}
