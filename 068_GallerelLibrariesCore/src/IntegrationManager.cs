/*
 * Wraps two data contexts, one for integrations and one for their landscape views, both opened
 * with the same connection string and user. Most reads pass their filters straight through, and
 * paired methods differ only by a boolean that the "All" variants set to true and the "Active"
 * variants set to false. Role-based reads first turn the role list into ids with GetUniqueItemIds.
 * Integration writes call DropRepositoryLists for the integrations list once the write returns.
 * Save also ensures tags exist and compresses custom values before it inserts or updates, while
 * landscape saves choose insert or update the same way but drop no list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

using ConfigItemExtension = Gallerel.Libraries.Model.Config.Extensions.ConfigItemExtension;

namespace Gallerel.Libraries.Core;

public class IntegrationManager : BaseManager
{
    private readonly Integrations integrationContext;
    private readonly IntegrationLandscapes integrationLandscapesContext;

    /// <summary>
    /// Context for usage against Integration Repository.
    /// </summary>
    /// <param name="databaseConnectionString">Database Connection String.</param>
    /// <param name="currentUser"></param>
    public IntegrationManager(string databaseConnectionString, string currentUser)
        : base(databaseConnectionString, currentUser)
    {
        // Both contexts get the same connection string and user as the base manager.
        integrationContext = new(databaseConnectionString, currentUser);
        integrationLandscapesContext = new(databaseConnectionString, currentUser);
    }

    /// <summary>
    /// Gets all Integrations
    /// </summary>
    /// <returns></returns>
    public IList<Integration> GetAll()
    {
        // The flag is the includeDeleted argument of the wider overload below, so true returns
        // deleted rows too. GetAllActive passes false, which returns only rows that are not
        // deleted.
        return integrationContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// Gets active Integrations
    /// </summary>
    /// <returns></returns>
    public IList<Integration> GetAllActive()
    {
        return integrationContext.SelectAll(false);
    }

    /// <summary>
    /// Gets Integrations based on parameters.
    /// </summary>
    /// <param name="includeDeleted">Indicates if deleted items should be included.</param>
    /// <param name="numberOfItems">Items pr page.</param>
    /// <param name="page">Page number.</param>
    /// <param name="filter">Filter as substring over all string proerties.</param>
    /// <param name="orderBy">Name of property to order by.</param>
    /// <param name="customMetaDataFilter">List of custom metadata filters.</param>
    /// <param name="lightModel">A light model object is returned.</param>
    /// <param name="componentTypeCategory">C4 model element type (ElementType) to filter by.</param>
    /// <param name="componentTypeId">Component Type to filter by.</param>
    /// <param name="tagIds">Filters integrations that have any of these assigned tags.</param>
    /// <returns></returns>
    public IList<Integration> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter>? customMetaDataFilter = default, bool lightModel = false, string? componentTypeCategory = default, int? componentTypeId = default, List<int>? tagIds = default)
    {
        // Every argument goes to the context unchanged, so paging, ordering and filter semantics
        // belong to SelectAll.
        return integrationContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilter, lightModel, componentTypeCategory, componentTypeId, tagIds).ToList();
    }

    public int CountAll(bool includeDeleted = false, string filter = "", List<CustomMetaDataFilter>? customMetaDataFilter = default, string? componentTypeCategory = default, int? componentTypeId = default, List<int>? tagIds = default)
    {
        // This takes the same filters as the paged GetAll, minus page, ordering and light model,
        // so a caller can pair it with matching arguments to get a total page count.
        return integrationContext.CountAll(includeDeleted, filter, customMetaDataFilter, componentTypeCategory, componentTypeId, tagIds);
    }

    public List<Integration> GetLightInMonitorViewsByRoles(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
    {
        // Roles are reduced to ids before the query, and the "Active" twin differs only by the
        // false flag passed below.
        var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
        return [.. integrationContext.SelectLightInMonitorViewsByRoles(uniqueRoleIds, true, numberOfItems, page, filter, orderBy)];
    }

    public List<Integration> GetLightInMonitorViewsByRolesActive(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
    {
        var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
        return [.. integrationContext.SelectLightInMonitorViewsByRoles(uniqueRoleIds, false, numberOfItems, page, filter, orderBy)];
    }

    public int CountInMonitorViewsByRoles(List<Role> roles, string filter = "")
    {
        var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
        // This count uses true, the same flag as GetLightInMonitorViewsByRoles, so the two agree
        // on which rows they cover.
        return integrationContext.CountInMonitorViewsByRoles(uniqueRoleIds, true, filter);
    }

    public int CountInMonitorViewsByRolesActive(List<Role> roles, string filter = "")
    {
        var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
        // The false flag matches GetLightInMonitorViewsByRolesActive.
        return integrationContext.CountInMonitorViewsByRoles(uniqueRoleIds, false, filter);
    }

    public Integration GetIntegrationLightByIntegrationIdAndRolesInMonitorViews(int integrationId, List<Role> roles)
    {
        var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
        // The lookup is limited to integrations that the given roles reach through monitor views.
        return integrationContext.SelectLightByIntegrationIdAndRolesInMonitorViews(integrationId, uniqueRoleIds);
    }

    /// <summary>
    /// Gets all Integrations by MessageView Id
    /// </summary>
    /// <returns></returns>
    public IList<Integration> GetAllByMessageViewId(int messageViewId)
    {
        // Passes true; GetAllActiveByMessageViewId below passes false and adds paging.
        return integrationContext.SelectByMessageViewId(messageViewId, true).ToList();
    }

    public IList<Integration> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string? filter = default, string? orderBy = default, bool lightModel = false)
    {
        // Unlike most overloads here, filter and orderBy default to null rather than an empty
        // string.
        return integrationContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy, lightModel).ToList();
    }

    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
    {
        // Here the caller supplies includeDeleted directly instead of picking a named variant.
        return integrationContext.CountByMessageViewId(includeDeleted, messageViewId, filter);
    }

    /// <summary>
    /// Gets all Integrations by Service Id
    /// </summary>
    /// <returns></returns>
    public IList<Integration> GetAllByServiceId(int serviceId)
    {
        // Passes true with no paging. GetByServiceId below passes the same flag but pages its
        // results.
        return integrationContext.SelectByServiceId(serviceId, true);
    }

    /// <summary>
    /// Saves an <see cref="Integration"/>
    /// </summary>
    /// <param name="integration"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public virtual Integration Save(Integration integration, Guid correlationId)
    {
        // Ensure all tags exist before proceeding
        EnsureTagsExist(integration, GetGuid(correlationId));

        // A missing IntegrationId marks a new integration, which is inserted; otherwise the
        // existing row is updated.
        if (integration.IntegrationId.HasValue)
        {
            // The whole call, compression included, runs inside the inherited policy's Execute.
            var result = policy.Execute(() => integrationContext.Update(CustomValuesExtension.CompressNewCustomValuesFileBase64(integration), GetGuid(correlationId)));
            // The list is dropped only after Execute returns, so if the write throws, this line is
            // not reached.
            DropRepositoryLists(RepositoryLists.Integrations);
            return result;
        }
        else
        {
            var result = policy.Execute(() => integrationContext.Insert(CustomValuesExtension.CompressNewCustomValuesFileBase64(integration), GetGuid(correlationId)));
            DropRepositoryLists(RepositoryLists.Integrations);
            return result;
        }
    }

    /// <summary>
    /// Restores Integration
    /// </summary>
    public void Restore(Integration integration, Guid correlationId)
    {
        // Unlike Save, this call does not run through the policy. The integrations list is dropped
        // afterwards, just as after a save.
        integrationContext.Restore(integration, GetGuid(correlationId));
        DropRepositoryLists(RepositoryLists.Integrations);
    }

    /// <summary>
    /// Deletes a Integration
    /// </summary>
    public void Delete(Integration integration, Guid correlationId)
    {
        // Also called directly, without the policy, and followed by the same list drop.
        integrationContext.Delete(integration, GetGuid(correlationId));
        DropRepositoryLists(RepositoryLists.Integrations);
    }

    /// <summary>
    /// Gets Integration instance by key.
    /// </summary>
    [Obsolete("Use GetById")]
    public Integration GetByKey(int integrationId)
    {
        // Delegates with includeMonitorAndLogViews left false.
        return GetById(integrationId);
    }

    /// <summary>
    /// Gets Integration instance by integrationId.
    /// </summary>
    /// <param name="integrationId">Integration identifier</param>
    /// <param name="includeMonitorAndLogViews">Include related Monitor and Log Views.</param>
    public Integration GetById(int integrationId, bool includeMonitorAndLogViews = false)
    {
        return integrationContext.SelectById(integrationId, includeMonitorAndLogViews);
    }

    /// <summary>
    /// Gets Integration instance by name.
    /// </summary>
    /// <param name="name">Integration name</param>
    /// <returns>Integration Instance</returns>
    public Integration GetByName(string name)
    {
        return integrationContext.SelectByName(name);
    }

    /// <summary>
    /// Gets Integration by Service Id.
    /// </summary>
    public IList<Integration> GetByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
    {
        // An empty orderBy is always passed, so callers cannot choose an ordering here.
        return integrationContext.SelectByServiceId(serviceId, true, numberOfItems, page, filter, "");
    }

    /// <summary>
    /// Get total number of Integration
    /// </summary>
    public int CountAllByServiceId(int serviceId, string filter = "")
    {
        // Passes true, the same flag as GetByServiceId, so the two counts line up.
        return integrationContext.CountByServiceId(serviceId, true, filter);
    }

    /// <summary>
    /// Gets active Integration by Service Id.
    /// </summary>
    public IList<Integration> GetActiveByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
    {
        // The false flag pairs this with CountActiveByServiceId.
        return integrationContext.SelectByServiceId(serviceId, false, numberOfItems, page, filter, "");
    }

    /// <summary>
    /// Get total number of Integration
    /// </summary>
    public int CountActiveByServiceId(int serviceId, string filter)
    {
        return integrationContext.CountByServiceId(serviceId, false, filter);
    }

    /// <summary>
    /// Gets Integrations by System Id, using a light weight model.
    /// </summary>
    /// <param name="systemId">System identifier</param>
    /// <param name="numberOfItems">Number of items to return.</param>
    /// <param name="page">The page for integrations to fetch.</param>
    /// <param name="filter">Filter against specified properties.</param>
    public List<Integration> GetLightBySystemId(int systemId, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        // The "All" variant passes true; GetActiveLightBySystemId passes false.
        return integrationContext.SelectLightBySystemId(systemId, true, numberOfItems, page, filter, orderBy);
    }

    public List<Integration> GetActiveLightBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return integrationContext.SelectLightBySystemId(systemId, false, numberOfItems, page, filter, orderBy);
    }

    /// <summary>
    /// Get total number of Integration
    /// </summary>
    public int CountAllBySystemId(int systemId, string filter = "")
    {
        // Passes true to match GetLightBySystemId.
        return integrationContext.CountBySystemId(systemId, true, filter);
    }

    /// <summary>
    /// Get total number of Integration
    /// </summary>
    public int CountActiveBySystemId(int systemId, string filter = "")
    {
        // Passes false to match GetActiveLightBySystemId.
        return integrationContext.CountBySystemId(systemId, false, filter);
    }

    /// <summary>
    /// Gets Integrations by Contract Id
    /// </summary>
    public List<Integration> GetByContract(int contractId)
    {
        // Passes true, which is the flag the "All" variants here use.
        return integrationContext.SelectByContractId(contractId, true);
    }

    public List<IntegrationMonitorStatus> GetIntegrationMonitorStatus(List<Role> roles, List<int>? integrationIds = default)
    {
        var integrationMonitorStatus = new List<IntegrationMonitorStatus>();

        // An empty role list skips the query entirely and yields an empty list. integrationIds is
        // passed on unchanged, including when it is null.
        if (roles.Count > 0)
        {
            var uniqueRoleIds = ConfigItemExtension.GetUniqueItemIds(roles);
            integrationMonitorStatus = integrationContext.SelectStatusByRoles(uniqueRoleIds, integrationIds);
        }

        // The spread builds a new list from the result.
        return [.. integrationMonitorStatus];
    }

    /// <summary>
    /// Saves IntegrationLandscape and returns it.
    /// </summary>
    /// <param name="integrationLandscapes"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public IntegrationLandscape Landscape_Save(IntegrationLandscape integrationLandscapes, Guid correlationId)
    {
        // As with Save, the presence of an id chooses update over insert, but this path uses no
        // policy and drops no repository list.
        if (integrationLandscapes.IntegrationLandscapeId.HasValue)
        {
            return integrationLandscapesContext.Update(integrationLandscapes, GetGuid(correlationId));
        }
        else
        {
            return integrationLandscapesContext.Insert(integrationLandscapes, GetGuid(correlationId));
        }
    }

    /// <summary>
    /// Gets an IntegrationLandscape for a specific Integration and DisplayMode.
    /// </summary>
    /// <param name="integrationId"></param>
    /// <param name="displayMode"></param>
    /// <returns></returns> 
    public IntegrationLandscape Landscape_GetByIntegrationAndDisplayMode(int integrationId, IntegrationLandscapeDisplayMode displayMode)
    {
        return integrationLandscapesContext.SelectByIntegrationIdAndDisplayMode(integrationId, displayMode);
    }

    public bool IsNameAvailable(string name)
    {
        // A name is available only when SelectByName finds nothing. How names are matched is
        // decided by that query.
        var integration = integrationContext.SelectByName(name);
        return integration is null;
    }
}
