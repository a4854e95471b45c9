/*
 * Gives callers integration and integration landscape operations by forwarding to two data access
 * contexts built from the connection string and current user. Most methods are one-line reads that
 * fix a boolean flag: the plain or "All" forms pass true, the "Active" forms pass false, and -1
 * stands for item count and page where no paging is given. Writes pass the correlation id through
 * the inherited GetGuid. Save also compresses new custom values and runs through the inherited
 * policy, while Restore, Delete and Landscape_Save call their context directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;

namespace Gallerel.Libraries.Core;

public class IntegrationManager : BaseManager
{
    private readonly Integrations integrationContext;
    private readonly IntegrationLandscapes integrationLandscapesContext;

    public IntegrationManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        // Both contexts get the same connection string and user that the base class receives.
        integrationContext = new Integrations(databaseConnectionString, currentUser);
        integrationLandscapesContext = new IntegrationLandscapes(databaseConnectionString, currentUser);
    }

    public IList<Integration> GetAll()
    {
        // Passes true as the first SelectAll argument, which the overload below names
        // includeDeleted, so deleted integrations are included. A bare GetAll() call binds to this
        // method, not to that overload, whose includeDeleted defaults to false.
        return integrationContext.SelectAll(true, -1, -1, "").ToList();
    }

    public IList<Integration> GetAllActive()
    {
        return integrationContext.SelectAll(false, -1, -1, "");
    }

    public IList<Integration> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilter = null, bool lightModel = false,
        string componentTypeCategory = null, int? componentTypeId = null)
    {
        return integrationContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilter, lightModel, componentTypeCategory, componentTypeId).ToList();
    }

    public int CountAll(bool includeDeleted = false, string filter = "", List<CustomMetaDataFilter> customMetaDataFilter = null, string componentTypeCategory = null, int? componentTypeId = null)
    {
        // Takes the same filter arguments as the paged GetAll but no paging or ordering, so the
        // two can be paired to show a total beside a page.
        return integrationContext.CountAll(includeDeleted, filter, customMetaDataFilter, componentTypeCategory, componentTypeId);
    }

    public List<Integration> GetLightInMonitorViewsByRoles(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
    {
        // Roles are reduced to ids with GetUniqueItemIds before the query; the Active variant
        // below differs only by passing false for the flag set to true here.
        return integrationContext.SelectLightInMonitorViewsByRoles(roles.GetUniqueItemIds(), true, numberOfItems, page, filter, orderBy).ToList();
    }

    public List<Integration> GetLightInMonitorViewsByRolesActive(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
    {
        return integrationContext.SelectLightInMonitorViewsByRoles(roles.GetUniqueItemIds(), false, numberOfItems, page, filter, orderBy).ToList();
    }

    public int CountInMonitorViewsByRoles(List<Role> roles, string filter = "")
    {
        return integrationContext.CountInMonitorViewsByRoles(roles.GetUniqueItemIds(), true, filter);
    }

    public int CountInMonitorViewsByRolesActive(List<Role> roles, string filter = "")
    {
        return integrationContext.CountInMonitorViewsByRoles(roles.GetUniqueItemIds(), false, filter);
    }

    public Integration GetIntegrationLightByIntegrationIdAndRolesInMonitorViews(int integrationId, List<Role> roles)
    {
        return integrationContext.SelectLightByIntegrationIdAndRolesInMonitorViews(integrationId, roles.GetUniqueItemIds());
    }

    public IList<Integration> GetAllByMessageViewId(int messageViewId)
    {
        // Passes true for the flag and -1 for count and page; GetAllActiveByMessageViewId passes
        // false and accepts paging and ordering.
        return integrationContext.SelectByMessageViewId(messageViewId, true, -1, -1).ToList();
    }

    public IList<Integration> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null, bool lightModel = false)
    {
        return integrationContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy, lightModel).ToList();
    }

    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
    {
        return integrationContext.CountByMessageViewId(includeDeleted, messageViewId, filter);
    }

    public IList<Integration> GetAllByServiceId(int serviceId)
    {
        return integrationContext.SelectByServiceId(serviceId, true);
    }

    public virtual Integration Save(Integration integration, Guid correlationId)
    {
        // An integration that already has an IntegrationId is updated and one without is inserted,
        // so callers create by leaving IntegrationId null.
        if (integration.IntegrationId.HasValue)
        {
            // The object that CompressNewCustomValuesFileBase64 returns, cast back to Integration,
            // is what gets written, not the argument itself.
            return policy.Execute(() => integrationContext.Update((Integration)integration.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
        }

        return policy.Execute(() => integrationContext.Insert((Integration)integration.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
    }

    public void Restore(Integration integration, Guid correlationId)
    {
        integrationContext.Restore(integration, GetGuid(correlationId));
    }

    public void Delete(Integration integration, Guid correlationId)
    {
        integrationContext.Delete(integration, GetGuid(correlationId));
    }

    [Obsolete("Use GetById")]
    public Integration GetByKey(int integrationId)
    {
        // Forwards to GetById with includeMonitorAndLogViews false.
        return GetById(integrationId, false);
    }

    public Integration GetById(int integrationId, bool includeMonitorAndLogViews = false)
    {
        return integrationContext.SelectById(integrationId, includeMonitorAndLogViews);
    }

    public Integration GetByName(string name)
    {
        return integrationContext.SelectByName(name);
    }

    public IList<Integration> GetByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
    {
        // Passes true for the flag and an empty orderBy, so callers can't choose ordering here;
        // GetActiveByServiceId is the same call with false.
        return integrationContext.SelectByServiceId(serviceId, true, numberOfItems, page, filter, "");
    }

    public int CountAllByServiceId(int serviceId, string filter = "")
    {
        return integrationContext.CountByServiceId(serviceId, true, filter);
    }

    public IList<Integration> GetActiveByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
    {
        return integrationContext.SelectByServiceId(serviceId, false, numberOfItems, page, filter, "");
    }

    public int CountActiveByServiceId(int serviceId, string filter)
    {
        return integrationContext.CountByServiceId(serviceId, false, filter);
    }

    public List<Integration> GetBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        // System lookups come in full and light forms, each with a true form and an Active false
        // form and matching counts.
        return integrationContext.SelectBySystemId(systemId, true, numberOfItems, page, filter, orderBy);
    }

    public List<Integration> GetLightBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return integrationContext.SelectLightBySystemId(systemId, true, numberOfItems, page, filter, orderBy);
    }

    public IList<Integration> GetActiveBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return integrationContext.SelectBySystemId(systemId, false, numberOfItems, page, filter, orderBy);
    }

    public List<Integration> GetActiveLightBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return integrationContext.SelectLightBySystemId(systemId, false, numberOfItems, page, filter, orderBy);
    }

    public int CountAllBySystemId(int systemId, string filter = "")
    {
        return integrationContext.CountBySystemId(systemId, true, filter);
    }

    public int CountActiveBySystemId(int systemId, string filter)
    {
        return integrationContext.CountBySystemId(systemId, false, filter);
    }

    public List<Integration> GetByContract(int contractId)
    {
        return integrationContext.SelectByContractId(contractId, true);
    }

    public List<IntegrationMonitorStatus> GetIntegrationMonitorStatus(List<Role> roles, List<int> integrationIds = null)
    {
        var result = new List<IntegrationMonitorStatus>();

        // With an empty role list the context is not queried and an empty list comes back; a null
        // roles list throws when Count is read.
        if (roles.Count > 0)
        {
            result = integrationContext.SelectStatusByRoles(roles.GetUniqueItemIds(), integrationIds);
        }

        return result.ToList();
    }

    public IntegrationLandscape Landscape_Save(IntegrationLandscape integrationLandscapes, Guid correlationId)
    {
        // Makes the same insert-or-update choice as Save, keyed on IntegrationLandscapeId, but
        // with no compression or policy.
        if (integrationLandscapes.IntegrationLandscapeId.HasValue)
        {
            return integrationLandscapesContext.Update(integrationLandscapes, GetGuid(correlationId));
        }

        return integrationLandscapesContext.Insert(integrationLandscapes, GetGuid(correlationId));
    }

    public IntegrationLandscape Landscape_GetByIntegrationAndDisplayMode(int integrationId, IntegrationLandscapeDisplayMode displayMode)
    {
        return integrationLandscapesContext.SelectByIntegrationIdAndDisplayMode(integrationId, displayMode);
    }

    public bool IsNameAvailable(string name)
    {
        // A name counts as available when the context finds no integration by it; matching rules
        // such as letter case are left to the context.
        return integrationContext.SelectByName(name) == null;
    }
}
