/*
 * Wraps the Systems data context for system records. Most reads copy the context's result into a
 * new list with ToList. Save, Delete and Restore each write first and then drop the Integrations
 * repository lists, so cached lists pick up the change. Save also makes sure the system's tags
 * exist and runs its insert or update through the inherited policy.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System.Linq;

namespace Gallerel.Libraries.Core;

public class SystemManager : BaseManager
{
    private readonly Systems systemContext;

    public SystemManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        systemContext = new Systems(databaseConnectionString, currentUser);
    }

    /// <summary>
    /// A call with no arguments binds to this overload rather than to the next one, because C#
    /// prefers a candidate that fills no optional parameters.
    /// </summary>
    public IList<Model.Config.System> GetAll()
    {
        return systemContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// All filters are forwarded unchanged and in order; paging defaults to -1 and the optional
    /// filters to null.
    /// </summary>
    public IList<Model.Config.System> GetAll(int numberOfItems = -1, int page = -1, string s = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null, List<int> tagIds = null)
    {
        return systemContext.SelectAll(true, numberOfItems, page, s, orderBy, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIds).ToList();
    }

    public IList<Model.Config.System> GetAllActive()
    {
        return this.systemContext.SelectAll(false).ToList();
    }

    public IList<Model.Config.System> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null, List<int> tagIds = null)
    {
        return this.systemContext.SelectAll(false, numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIds).ToList();
    }

    /// <summary>
    /// Takes the same filters as the paged reads, minus paging, so one set of arguments can produce
    /// both a page and its total.
    /// </summary>
    public int CountAll(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null, List<int> tagIds = null)
    {
        return this.systemContext.CountAll(true, s, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIds);
    }

    public int CountAllActive(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null, List<int> tagIds = null)
    {
        return this.systemContext.CountAll(false, s, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIds);
    }

    public IList<Model.Config.System> GetAllByMessageViewId(int messageViewId)
    {
        // Always passes true with -1, -1 and null filter and order, unlike the active variant
        // below, which passes false and the caller's values.
        return this.systemContext.SelectByMessageViewId(messageViewId, true, -1, -1, null, null).ToList();
    }

    public IList<Model.Config.System> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
    {
        return this.systemContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy).ToList();
    }

    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
    {
        return this.systemContext.CountByMessageViewId(includeDeleted, messageViewId, filter);
    }

    public int CountByContracts(bool includeDeleted, string filter = "")
    {
        return this.systemContext.CountByContracts(includeDeleted, filter);
    }

    /// <summary>
    /// Returns the context's list as is, without the ToList copy used by GetAll; the same holds for
    /// GetByServices.
    /// </summary>
    public List<Model.Config.System> GetByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        return this.systemContext.SelectByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
    }

    public int CountByServices(bool includeDeleted, string filter = "")
    {
        return this.systemContext.CountByServices(includeDeleted, filter);
    }

    public List<Model.Config.System> GetByServices(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        return this.systemContext.SelectByServices(includeDeletedContracts, numberOfItems, page, filter, orderBy);
    }

    public virtual Model.Config.System GetById(int systemId)
    {
        return systemContext.SelectById(systemId);
    }

    public virtual Model.Config.System GetByName(string name)
    {
        return systemContext.SelectByName(name);
    }

    public virtual Model.Config.System Save(Model.Config.System system, Guid correlationId)
    {
        // Runs before the write and outside the policy, so a retry of the write does not repeat
        // it.
        EnsureTagsExist(system, GetGuid(correlationId));

        if (system.SystemId.HasValue)
        {
            // Each attempt the policy makes repeats both the CompressNewCustomValuesFileBase64
            // call and the update.
            Model.Config.System updateResult = this.policy.Execute(() =>
            {
                return this.systemContext.Update((Model.Config.System)system.CompressNewCustomValuesFileBase64(), GetGuid(correlationId));
            });

            // Reached only after a successful write; if the policy gives up and throws, the lists
            // are not dropped.
            DropRepositoryLists(RepositoryLists.Integrations);

            return updateResult;
        }
        else
        {
            Model.Config.System insertResult = this.policy.Execute(() =>
            {
                return this.systemContext.Insert((Model.Config.System)system.CompressNewCustomValuesFileBase64(), GetGuid(correlationId));
            });

            DropRepositoryLists(RepositoryLists.Integrations);

            return insertResult;
        }

    }

    public Model.Config.System GetSystemByServiceId(int serviceId)
    {
        return this.systemContext.SelectByServiceId(serviceId);
    }

    /// <summary>
    /// Returns the context's sequence without copying it, so when it is enumerated depends on
    /// SelectByIntegrationId.
    /// </summary>
    public IEnumerable<Model.Config.System> GetSystemByIntegrationId(int integrationId)
    {
        return this.systemContext.SelectByIntegrationId(integrationId, true);
    }

    public void Delete(Model.Config.System system, Guid correlationId)
    {
        // If Delete throws, the lists are not dropped; Restore below follows the same order.
        this.systemContext.Delete(system, GetGuid(correlationId));
        DropRepositoryLists(RepositoryLists.Integrations);
    }

    public void Restore(Model.Config.System system, Guid correlationId)
    {
        this.systemContext.Restore(system, GetGuid(correlationId));
        DropRepositoryLists(RepositoryLists.Integrations);
    }

    /// <summary>
    /// True only when the name lookup returns null.
    /// </summary>
    public bool IsNameAvailable(string systemName)
    {
        Model.Config.System systemFound = systemContext.SelectByName(systemName);

        return systemFound == null;
    }
}
