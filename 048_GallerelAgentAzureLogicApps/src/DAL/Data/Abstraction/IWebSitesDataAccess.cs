using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published IWebSitesDataAccess contract.
/// </summary>
public interface IWebSitesDataAccess
{
    /// <summary>
    /// Updates WebSite.
    /// </summary>
    /// <param name="item">The webSite item.</param>
    /// <returns>Task&lt;DbWebSite&gt;.</returns>
    Task<DbWebSite> UpdateAsync(DbWebSite item);

    /// <summary>
    /// Adds WebSite.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbWebSite&gt;.</returns>
    Task<DbWebSite> InsertAsync(DbWebSite item);

    /// <summary>
    /// Asynchronously selects the by resource group identifier.
    /// </summary>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>List&lt;DbWebSite&gt;.</returns>
    Task<List<DbWebSite>> SelectByResourceGroupIdAsync(Guid resourceGroupId);
}
