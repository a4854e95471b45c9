/*
 * Synchronous contract for monitored resources: bulk and single writes, a reversible Delete with
 * Restore beside the separate irreversible HardDelete, counts paired with filtered page listings,
 * lookups by monitor agent, message view, service or contract, and status maps. Reads scoped to a
 * service or contract take a ResourceAccess that the caller supplies. Every write takes a
 * correlation Guid.
 */
using Gallerel.Libraries.Model.Config;
using static Gallerel.Libraries.DAL.Config.Resources;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IResourceManager
{
	/// <summary>
	/// BulkDelete takes full Resource objects and returns nothing, while HardDelete takes ids and
	/// returns refusals, so only HardDelete reports per-item outcomes.
	/// </summary>
	void BulkDelete(List<Resource> resources, Guid correlationId);
	/// <summary>
	/// P-HD (ADR 021 / 056): the single irreversible helpdesk lifecycle statement. Removes each
	/// Resource from the Information Layer GRAPH and from the SQL side (Resource + reference tables;
	/// InformationLog removed — no longer <c>NO ACTION</c>-blocked; MetricValues keep their historical
	/// values with the Resource label stripped). Refused (returned, nothing touched) if any Resource is
	/// gone/tenant-mismatched, not <see cref="Libraries.Model.Config.Types.ResourceState.Deleted"/>, still
	/// AutoHealing-armed, or still carries Metric beats (A3).
	/// </summary>
	List<HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId);
	/// <summary>
	/// BulkInsert and BulkUpdate return nothing, unlike Save, Update and Restore, which return a
	/// Resource.
	/// </summary>
	void BulkInsert(List<Resource> resources, Guid correlationId);
	void BulkUpdate(List<Resource> resources, Guid correlationId);
	int CountActiveByMonitorAgentId(int sourceId);
	/// <summary>
	/// CountAll takes the same filters as the filtered GetAll overload, minus paging and orderBy,
	/// so a pager can pass identical filter values to both; andOperator defaults to true in each,
	/// and a new filter must be added to both to keep totals matching pages.
	/// </summary>
	int CountAll(bool includeDeleted = false, string filter = "", List<MonitorStatusCode> statusCodes = null,List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, bool andOperator = true, List<int> tagIds = null);

	/// <summary>
	/// The message-view count takes single nullable ids and an int statusCode defaulting to -1
	/// rather than lists, matching the filters of GetAllByMessageViewId.
	/// </summary>
	int CountAllByMessageViewId(int messageViewId, string filter = "", int? sourceId = null, int? categoryId = null,
		int? applicationId = null, int statusCode = -1, List<AutoHealingState> autoHealingStates = null,
		List<CustomMetaDataFilter> customMetaDataFilters = null);
	int CountByMonitorAgentId(int sourceId);
	/// <summary>
	/// Delete has an id overload and a Resource overload, and Restore takes the id back.
	/// </summary>
	void Delete(int resourceId, Guid correlationId);
	void Delete(Resource resource, Guid correlationId);
	List<Resource> GetActiveByMonitorAgentId(int sourceId);
	List<Resource> GetActiveByMonitorAgentId(int sourceId, int numberOfItems, int page, string filter = "");
	List<Resource> GetActiveResourcesByContractId(ResourceAccess access, int contractId, int numberOfItems = -1, int page = -1);
	List<Resource> GetActiveResourcesByServiceId(ResourceAccess access, int serviceId, int numberOfItems = -1, int page = -1);
	List<Resource> GetAll();
	List<Resource> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", List<MonitorStatusCode> statusCodes = null,List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null,List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, string orderBy = "", bool andOperator = true, List<int> tagIds = null);
	List<Resource> GetAllActive();
	List<Resource> GetAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1,	string filter = "", int? sourceId = null, int? categoryId = null, int? applicationId = null,
		int statusCode = -1, string orderBy = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null);
	List<Resource> GetAllByMonitorAgentId(int sourceId);
	/// <summary>
	/// Here orderBy defaults to StatusCode DESC, while the filtered GetAll defaults to an empty
	/// orderBy; the agent, category and application ids default to -1.
	/// </summary>
	List<Resource> GetAllByServiceIdsOrContractIds(ResourceAccess access, List<int> serviceIds, List<int> contractIds, int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC");
	List<Resource> GetAllResourcesByContractId(ResourceAccess access, int contractId, int numberOfItems = -1, int page = -1);
	List<Resource> GetAllResourcesByServiceId(ResourceAccess access, int serviceId, int numberOfItems = -1, int page = -1);
	List<ResourceExcluded> GetAllExcludedByMessageViewId(int messageViewId);
	List<Resource> GetAllIncludedByMessageViewId(int messageViewId);
	List<ResourceStatus> GetAllStatusByMonitorViewId(int messageViewId);
	List<Resource> GetAllWhereAutoHealingHasOccurred(Guid correlationId);
	List<Resource> GetByArticleId(int articleId);
	Resource GetById(int resourceId);
	List<Resource> GetByIds(List<int> resourceIds);
	Resource GetByKey(int resourceId);
	List<Resource> GetByMonitorAgentId(int sourceId);
	List<Resource> GetByMonitorAgentId(int sourceId, int numberOfItems, int page, string s = "");
	/// <summary>
	/// from and to bound the change window, and includeDeleted defaults to false.
	/// </summary>
	List<ChangedResource> GetChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false);
	/// <summary>
	/// MonitorViewsCount takes and returns a list of resources, not a number.
	/// </summary>
	List<Resource> MonitorViewsCount(List<Resource> resources);
	Resource Restore(int resourceId, Guid correlationId);
	Resource Save(Resource resource, Guid correlationId);
	/// <summary>
	/// Both status lookups return one MonitorStatusCode per int key and are bounded by the caller's
	/// ResourceAccess.
	/// </summary>
	Dictionary<int, MonitorStatusCode> StatusByContractIds(ResourceAccess access, List<int> contractIds);
	Dictionary<int, MonitorStatusCode> StatusByServiceIds(ResourceAccess access, List<int> serviceIds);
	Resource Update(Resource resource, Guid correlationId);
}
