using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;

/// <summary>
/// IWebSitesDataAccess - Create/Update operations for Azure WebSites (Logic Apps).
/// </summary>
public interface IWebSitesDataAccess
{
    /// <summary>
    /// Task UpdateAsync
    /// </summary>
    public Task<DbWebSite> UpdateAsync(DbWebSite item);

    /// <summary>
    /// Task InsertAsync
    /// </summary>
    public Task<DbWebSite> InsertAsync(DbWebSite item);

    /// <summary>
    /// Task SelectByResourceGroupIdAsync
    /// </summary>
    public Task<List<DbWebSite>> SelectByResourceGroupIdAsync(Guid resourceGroupId);
}
