/*
 * Declares the synchronous contract for reading and changing Resource records: single and bulk
 * writes, soft and hard deletes, restore, lookups by id, key, name, article, monitor agent,
 * message view, service or contract, and filtered counts, pages and status maps. Every member that
 * changes data takes a Guid correlationId, while reads take none.
 */
namespace Gallerel.Libraries.Core.Interfaces;

using System;
using System.Collections.Generic;

using DAL.Config.Resources;

using Model.Config;

/// <summary>
/// No member returns a Task, so every call completes its data access before returning to the
/// caller.
/// </summary>
public interface IResourceManager
{
    void BulkDelete(List<Resource> resources, Guid correlationId);
    /// <summary>
    /// Unlike BulkDelete, which takes Resource objects and returns nothing, HardDelete takes ids
    /// and returns a list of HardDeleteRefusal values, so callers must read the result to see
    /// refusals.
    /// </summary>
    List<HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId);
    void BulkInsert(List<Resource> resources, Guid correlationId);
    void BulkUpdate(List<Resource> resources, Guid correlationId);
    int CountActiveByMonitorAgentId(int sourceId);

    /// <summary>
    /// Takes the same filters in the same order as the filtered GetAll overload, minus paging and
    /// orderBy, so a total can be computed for the same filter as a page; keep both signatures
    /// aligned when adding a filter.
    /// </summary>
    int CountAll(bool includeDeleted = false, string filter = "", List<MonitorStatusCode> statusCodes = null,
        List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null,
        List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null,
        List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, bool andOperator = true);

    /// <summary>
    /// Mirrors the filters of GetAllByMessageViewId without paging or ordering; here the status is
    /// a single int defaulting to -1 rather than a list of MonitorStatusCode.
    /// </summary>
    int CountAllByMessageViewId(int messageViewId, string filter = "", int? sourceId = null, int? categoryId = null,
        int? applicationId = null, int statusCode = -1, List<AutoHealingState> autoHealingStates = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null);

    int CountByMonitorAgentId(int sourceId);
    /// <summary>
    /// Two Delete overloads exist, one taking an id and one taking the Resource itself.
    /// </summary>
    void Delete(int resourceId, Guid correlationId);
    void Delete(Resource resource, Guid correlationId);
    List<Resource> GetActiveByMonitorAgentId(int sourceId);
    List<Resource> GetActiveByMonitorAgentId(int sourceId, int numberOfItems, int page, string filter = "");
    List<Resource> GetActiveResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1);
    List<Resource> GetActiveResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1);
    List<Resource> GetAll();

    /// <summary>
    /// A call to GetAll with no arguments binds to the parameterless overload above, not this one,
    /// because C# prefers the candidate that needs no default values filled in.
    /// </summary>
    List<Resource> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "",
        List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null,
        List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null,
        string orderBy = "", bool andOperator = true);

    List<Resource> GetAllActive();

    List<Resource> GetAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "",
        int? sourceId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1,
        string orderBy = null, List<AutoHealingState> autoHealingStates = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null);

    List<Resource> GetAllByMonitorAgentId(int sourceId);

    /// <summary>
    /// The monitor agent, category and application filters are plain ints defaulting to -1, not
    /// nullable like the message view variant, and results default to ordering by StatusCode DESC.
    /// </summary>
    List<Resource> GetAllByServiceIdsOrContractIds(List<int> roleIds, List<int> serviceIds, List<int> contractIds,
        int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC");

    List<Resource> GetAllResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1);
    List<Resource> GetAllResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1);
    List<ResourceStatus> GetAllStatusByMonitorViewId(int messageViewId);
    List<Resource> GetAllWhereAutoHealingHasOccurred();
    List<Resource> GetByArticleId(int articleId);
    Resource GetById(int resourceId);
    List<Resource> GetByIds(List<int> resourceIds);
    Resource GetByKey(int resourceId);
    List<Resource> GetByMonitorAgentId(int sourceId);
    /// <summary>
    /// The parameter named s sits where the other overload pairs take a filter string.
    /// </summary>
    List<Resource> GetByMonitorAgentId(int sourceId, int numberOfItems, int page, string s = "");
    Resource GetByName(string name);

    List<ChangedResource> GetChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false);

    Resource Insert(Resource resource, Guid correlationId);
    List<Resource> MonitorViewsCount(List<Resource> resources);
    Resource Restore(int resourceId, Guid correlationId);
    Resource Save(Resource resource, Guid correlationId);
    /// <summary>
    /// Like the Get*ByServiceId and Get*ByContractId methods, these take the role ids first and
    /// return a dictionary keyed by int.
    /// </summary>
    Dictionary<int, MonitorStatusCode> StatusByContractIds(List<int> roleIds, List<int> contractIds);
    Dictionary<int, MonitorStatusCode> StatusByServiceIds(List<int> roleIds, List<int> serviceIds);
    Resource Update(Resource resource, Guid correlationId);
    /// <summary>
    /// The excluded lookup returns ResourceExcluded rows, while its included counterpart below
    /// returns full Resource objects.
    /// </summary>
    List<ResourceExcluded> GetAllExcludedByMessageViewId(int messageViewId);
    List<Resource> GetAllIncludedByMessageViewId(int messageViewId);
}
