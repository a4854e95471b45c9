using Dapper;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// SQL data access implementation for <see cref="DbWebSite"/> entities.
/// </summary>
public class WebSitesDataAccess : IWebSitesDataAccess
{
    private readonly DapperContext _context;
    private readonly ICacheService _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebSitesDataAccess"/> class.
    /// </summary>
    /// <param name="context">The dapper database context used for connection creation.</param>
    /// <param name="cache">The cache service used for caching query results.</param>
    public WebSitesDataAccess(DapperContext context, ICacheService cache)
    {
        _context = context;
        _cache = cache;
    }

    /// <summary>
    /// Selects all web site records belonging to a specific resource group.
    /// </summary>
    /// <param name="resourceGroupId">The database identifier of the parent resource group.</param>
    /// <returns>A list of web site records.</returns>
    public async Task<List<DbWebSite>> SelectByResourceGroupIdAsync(Guid resourceGroupId)
    {
        // There is one cached list per resource group, and it is removed only through the
        // ResourceGroupId of an inserted or updated item. No single-site entry is cached.
        List<DbWebSite>? cachedResult = await _cache.GetAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Key}_{resourceGroupId}");
        if (cachedResult != null)
        {
            return cachedResult;
        }

        DynamicParameters p = new DynamicParameters();
        p.Add("@resourceGroupId", resourceGroupId);

        List<DbWebSite> result = (await QueryWithSingleMapAsync(
            "WebSites_SelectByResourceGroupId",
            p)).ToList();

        await _cache.SetAsync($"{CacheKeys.WebSites.Key}_{resourceGroupId}", result, CacheKeys.WebSites.Duration);

        return result;
    }

    /// <summary>
    /// Inserts a new web site record and returns the mapped object.
    /// </summary>
    /// <param name="item">The database web site entity to insert.</param>
    /// <returns>The newly inserted web site record.</returns>
    public async Task<DbWebSite> InsertAsync(DbWebSite item)
    {
        var p = GetDefaultParameters(item);
        p.Add("@subscriptionId", item.SubscriptionId);
        p.Add("@resourceGroupId", item.ResourceGroupId);
        p.Add("@name", item.Name);
        p.Add("@azureId", item.AzureId);
        p.Add("@azureName", item.AzureName);
        p.Add("@enabled", item.Enabled);

        // Single throws unless the procedure returns exactly one row. In that case the cache entry
        // below is left as it was.
        DbWebSite result = (await QueryWithSingleMapAsync(
            "WebSites_Insert",
            p)).Single();

        // The caller's item.ResourceGroupId picks the key, not the returned row.
        await _cache.RemoveAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Key}_{item.ResourceGroupId}");

        return result;
    }

    /// <summary>
    /// Updates an existing web site record and returns the mapped object.
    /// </summary>
    /// <param name="item">The database web site entity to update.</param>
    /// <returns>The updated web site record.</returns>
    public async Task<DbWebSite> UpdateAsync(DbWebSite item)
    {
        var p = GetDefaultParameters(item);
        p.Add("@webSiteId", item.WebSiteId);
        p.Add("@enabled", item.Enabled);

        DbWebSite result = (await QueryWithSingleMapAsync(
            "WebSites_Update",
            p)).Single();

        // ResourceGroupId is not sent to the procedure. The caller must set it to the site's
        // group, or that group's cached list stays stale.
        await _cache.RemoveAsync<List<DbWebSite>>($"{CacheKeys.WebSites.Key}_{item.ResourceGroupId}");

        return result;
    }

    /// <summary>
    /// The results are read into a list before the connection is disposed.
    /// </summary>
    private async Task<List<DbWebSite>> QueryWithSingleMapAsync(string storedProcedure, DynamicParameters p)
    {
        using System.Data.IDbConnection connection = _context.CreateConnection();
        IEnumerable<DbWebSite> dbWebSites = await connection.QueryAsync<DbWebSite>(
            storedProcedure,
            p,
            commandType: System.Data.CommandType.StoredProcedure);

        return dbWebSites.ToList();
    }

    /// <summary>
    /// InternalStatus is sent as its numeric enum value.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbWebSite item)
    {
        var p = new DynamicParameters();
        p.Add("@state", item.State);
        p.Add("@location", item.Location);
        p.Add("@internalStatus", (int)item.InternalStatus);
        return p;
    }
}
