/*
 * Serves as the service layer for monitored resources on top of two data contexts, one for
 * resources and one for auto-healing, both built once in the constructor from the inherited
 * connection string and user. Most methods hand their arguments straight to the resource context,
 * and every correlation id goes through GetGuid first. A few methods do work of their own. GetById
 * decompresses custom metadata after reading, while Save and Update handle tags and compress
 * attachments before writing. The auto-healing refresh updates states and then reads resources in
 * one transaction. The KeepHidden methods merge an editor's submitted list with the links that
 * editor cannot see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Resources = Gallerel.Libraries.DAL.Config.Resources;

namespace Gallerel.Libraries.Core;

public class ResourceManager : BaseManager, IResourceManager
{
	/// <summary>
	/// Built from the same connection string and user as the resource context, so both contexts act
	/// on behalf of one caller.
	/// </summary>
	private readonly AutoHealings _autoHealingContext;
	private readonly Resources _resourceContext;

	/// <summary>
	/// The contexts read the inherited _connectionString and _currentUser rather than the
	/// parameters, so they depend on the base constructor having set those fields first.
	/// </summary>
	public ResourceManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
	{
		_resourceContext = new Resources(_connectionString, _currentUser);
		_autoHealingContext = new AutoHealings(_connectionString, _currentUser);
	}

	/// <summary>
	/// Passes true where the wide overload below passes includeDeleted, so deleted resources are
	/// returned too; GetAllActive differs only by passing false.
	/// </summary>
	public List<Resource> GetAll()
	{
		return _resourceContext.SelectAll(true);
	}

	public List<Resource> GetAllActive()
	{
		return _resourceContext.SelectAll(false);
	}

	/// <summary>
	/// Forwards every argument unchanged in the same order, including the -1 paging values and null
	/// lists when the caller gives nothing.
	/// </summary>
	public List<Resource> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
		List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, string orderBy = "", bool andOperator = true, List<int> tagIds = null)
	{
		return _resourceContext.SelectAll(includeDeleted, numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, resourceIds, includedNames, includedApplicationNames, excludedResourceIds, orderBy, andOperator, tagIds);
	}

	/// <summary>
	/// Takes the same filters as the wide GetAll but no paging or ordering, so a page and its total
	/// can be built from one set of filter values.
	/// </summary>
	public int CountAll(bool includeDeleted = false, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, bool andOperator = true, List<int> tagIds = null)
	{
		return _resourceContext.CountAll(includeDeleted, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, resourceIds, includedNames, includedApplicationNames, excludedResourceIds, andOperator, tagIds);
	}

	/// <summary>
	/// The true flag is the only difference from the paged GetActiveByMonitorAgentId below, which
	/// passes false.
	/// </summary>
	public List<Resource> GetByMonitorAgentId(int sourceId, int numberOfItems, int page, string s = "")
	{
		return _resourceContext.SelectByMonitorAgentId(sourceId, true, numberOfItems, page, s);
	}

	public int CountByMonitorAgentId(int sourceId)
	{
		return _resourceContext.CountByMonitorAgentId(sourceId, true);
	}

	/// <summary>
	/// Makes the same call as GetAllByMonitorAgentId further down.
	/// </summary>
	public List<Resource> GetByMonitorAgentId(int sourceId)
	{
		return _resourceContext.SelectByMonitorAgentId(sourceId, true);
	}

	public List<Resource> GetActiveByMonitorAgentId(int sourceId)
	{
		return _resourceContext.SelectByMonitorAgentId(sourceId, false);
	}

	public List<Resource> GetActiveByMonitorAgentId(int sourceId, int numberOfItems, int page, string filter = "")
	{
		return _resourceContext.SelectByMonitorAgentId(sourceId, false, numberOfItems, page, filter);
	}

	public int CountActiveByMonitorAgentId(int sourceId)
	{
		return _resourceContext.CountByMonitorAgentId(sourceId, false);
	}

	// **************************************************************************
	// Method:		GetByKey
	// Description: Returns a Resouce object for given id
	// Parameters:	int resourceId
	// Returns:     Resource Object
	// **************************************************************************
	[Obsolete("Use GetById")]
	public Resource GetByKey(int resourceId)
	{
		return GetById(resourceId);
	}

	public Resource GetById(int resourceId)
	{
		// SelectById's result is dereferenced without a null check, so a null result throws
		// NullReferenceException on the next line.
		var item = _resourceContext.SelectById(resourceId);
		// Metadata is decompressed here and compressed again in Save, so Restore can load through
		// this method and save the same object back.
		item.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(item.CustomMetaDatas);

		return item;
	}

	public virtual List<Resource> GetAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "", int? sourceId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1, string orderBy = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
	{
		return _resourceContext.SelectAllByMessageViewId(messageViewId, numberOfItems, page, filter, sourceId, categoryId, applicationId, statusCode, orderBy, autoHealingStates, customMetaDataFilters);
	}

	/// <summary>
	/// Returns lists of resources grouped under int keys; null id lists are passed through as
	/// given.
	/// </summary>
	public Dictionary<int, List<Resource>> GetAllIdsByMonitorViews(List<int> monitorViewIds = null, List<int> resourceIds = null, bool includeDeleted = false)
	{
		return _resourceContext.SelectAllIdsByMonitorViewIds(monitorViewIds, resourceIds, includeDeleted);
	}

	public int CountAllByMessageViewId(int messageViewId, string filter = "", int? sourceId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
	{
		return _resourceContext.CountAllByMessageViewId(messageViewId, filter, sourceId, categoryId, applicationId, statusCode, autoHealingStates, customMetaDataFilters);
	}

	public List<Resource> GetAllByMonitorAgentId(int sourceId)
	{
		return _resourceContext.SelectByMonitorAgentId(sourceId, true);
	}

	public List<Resource> GetAllWhereAutoHealingHasOccurred()
	{
		return _resourceContext.SelectAllWithAutoHealingOccurred();
	}

	public List<Resource> GetByArticleId(int articleId)
	{
		return _resourceContext.SelectAllByArticleId(articleId);
	}
	/// <summary>
	/// Executed after monitor poll, this method updates auto healing and returns Resources where Auto Healing has been applied (or attmepted) in given correlation.
	/// </summary>
	/// <param name="correlationId"></param>
	/// <returns></returns>
	public List<Resource> GetAllWhereAutoHealingHasOccurred(Guid correlationId)
	{
		// UpdateStates and the select run inside one delegate handed to
		// InReadCommittedTransaction, and the update comes first so the select reads the states it
		// has just written.
		return TransactionScopeFactory.InReadCommittedTransaction(() =>
		{
			_autoHealingContext.UpdateStates(correlationId);
			// Only UpdateStates receives the correlation id; this select takes no argument.
			return _resourceContext.SelectAllWithAutoHealingOccurred();
		});
	}

	public virtual void Delete(int resourceId, Guid correlationId)
	{
		_resourceContext.Delete(resourceId, GetGuid(correlationId));
	}

	public virtual void Delete(Resource resource, Guid correlationId)
	{
		// ResourceId is read with .Value, so a resource that has no id throws
		// InvalidOperationException before the context is called.
		_resourceContext.Delete(resource.ResourceId.Value, GetGuid(correlationId));
	}

	public virtual Resource Restore(int resourceId, Guid correlationId)
	{
		// Loading through GetById gives the decompressed metadata that Save expects to compress
		// again.
		var resource = GetById(resourceId);
		resource.IsDeleted = false;
		// Goes through Save rather than straight to the context, so tags and attachment
		// compression are handled as for any other save.
		return Save(resource, GetGuid(correlationId));
	}

	public virtual Resource Save(Resource resource, Guid correlationId)
	{
		// Tags are handled before the resource row is written, so the write never runs ahead of
		// its tags.
		EnsureTagsExist(resource, correlationId);
		// The call's result is not used, so any compression has to happen in the passed
		// CustomMetaDatas itself before Update sends it.
		CustomValuesExtension.CompressUploadedAttachmentFiles(resource.CustomMetaDatas);
		return _resourceContext.Update(resource, GetGuid(correlationId));
	}

	/// <summary>
	/// Runs the same three steps as Save, and both end in the context's Update.
	/// </summary>
	public virtual Resource Update(Resource resource, Guid correlationId)
	{
		EnsureTagsExist(resource, correlationId);
		CustomValuesExtension.CompressUploadedAttachmentFiles(resource.CustomMetaDatas);
		return _resourceContext.Update(resource, GetGuid(correlationId));
	}

	/// <summary>
	/// A monitor view id is passed where the context expects a message view id.
	/// </summary>
	public List<ResourceStatus> GetAllStatusByMonitorViewId(int messageViewId)
	{
		return _resourceContext.SelectAllStatusByMessageViewId(messageViewId);
	}

	public void BulkUpdate(List<Resource> resources, Guid correlationId)
	{
		_resourceContext.BulkUpdate(resources, GetGuid(correlationId));
	}

	public List<Resource> MonitorViewsCount(List<Resource> resources)
	{
		return _resourceContext.MonitorViewsCount(resources);
	}

	public void BulkDelete(List<Resource> resources, Guid correlationId)
	{
		_resourceContext.BulkDelete(resources, GetGuid(correlationId));
	}

	/// <summary>
	/// Returns the refusals the context reports for ids it would not remove, so a caller can see
	/// which ones remain.
	/// </summary>
	public List<HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId)
	{
		return _resourceContext.HardDelete(resourceIds, GetGuid(correlationId));
	}

	/// <summary>
	/// The day count goes to the context as given; this method does not check its range.
	/// </summary>
	public void PurgeStaleDeleted(int days, Guid correlationId)
	{
		_resourceContext.PurgeStaleDeleted(days, GetGuid(correlationId));
	}

	public void BulkInsert(List<Resource> resources, Guid correlationId)
	{
		_resourceContext.BulkInsert(resources, GetGuid(correlationId));
	}

	/// <summary>
	/// The last argument, true, keeps deleted resources; GetActiveResourcesByServiceId passes false
	/// in the same place.
	/// </summary>
	public List<Resource> GetAllResourcesByServiceId(ResourceAccess access, int serviceId, int numberOfItems = -1, int page = -1)
	{
		return _resourceContext.SelectByServiceId(access, serviceId, numberOfItems, page, true);
	}

	public List<Resource> GetActiveResourcesByServiceId(ResourceAccess access, int serviceId, int numberOfItems = -1, int page = -1)
	{
		return _resourceContext.SelectByServiceId(access, serviceId, numberOfItems, page, false);
	}

	public Dictionary<int, MonitorStatusCode> StatusByServiceIds(ResourceAccess access, List<int> serviceIds)
	{
		return _resourceContext.StatusByServiceIds(access, serviceIds);
	}

	public List<Resource> GetAllResourcesByContractId(ResourceAccess access, int contractId, int numberOfItems = -1, int page = -1)
	{
		return _resourceContext.SelectByContractId(access, contractId, numberOfItems, page, includeDeleted: true);
	}

	public List<Resource> GetActiveResourcesByContractId(ResourceAccess access, int contractId, int numberOfItems = -1, int page = -1)
	{
		return _resourceContext.SelectByContractId(access, contractId, numberOfItems, page, includeDeleted: false);
	}

	public Dictionary<int, MonitorStatusCode> StatusByContractIds(ResourceAccess access, List<int> contractIds)
	{
		return _resourceContext.StatusByContractIds(access, contractIds);
	}

	/// <summary>
	/// A null list or an unrestricted editor returns submitted as it is, because there is nothing
	/// the editor could have missed.
	/// </summary>
	public List<Resource> KeepHiddenServiceResources(ResourceAccess editor, int serviceId, List<Resource> submitted)
	{
		if (submitted == null || editor.Unrestricted)
		{
			return submitted;
		}

		// Loads the service's links twice: once with ResourceAccess.All and once as the editor
		// sees them. The difference between the two is what must survive the save.
		var linked = GetAllResourcesByServiceId(ResourceAccess.All, serviceId);
		var visible = GetAllResourcesByServiceId(editor, serviceId);
		return MergeHiddenResources(submitted, linked, visible);
	}

	/// <summary>
	/// Same steps as KeepHiddenServiceResources, using the contract queries instead.
	/// </summary>
	public List<Resource> KeepHiddenContractResources(ResourceAccess editor, int contractId, List<Resource> submitted)
	{
		if (submitted == null || editor.Unrestricted)
		{
			return submitted;
		}

		var linked = GetAllResourcesByContractId(ResourceAccess.All, contractId);
		var visible = GetAllResourcesByContractId(editor, contractId);
		return MergeHiddenResources(submitted, linked, visible);
	}

	/// <summary>
	/// Removes the editor's visible links from all links to get the hidden ones, appends those to
	/// submitted, and drops duplicates, with Resource_Id_Comparer deciding equality throughout. For
	/// example, if the comparer matches on ResourceId, with linked {1,2,3}, visible {1,2} and
	/// submitted {2,4}, hidden is {3} and the result is {2,4,3}. Resource 1 stays removed because
	/// the editor could see it. Distinct keeps the first occurrence, so a submitted object wins
	/// over a hidden one with the same id.
	/// </summary>
	public static List<Resource> MergeHiddenResources(IEnumerable<Resource> submitted, IEnumerable<Resource> linked, IEnumerable<Resource> visible)
	{
		var comparer = new Resource_Id_Comparer();
		var hidden = linked.Except<Resource>(visible, comparer);
		return submitted.Concat(hidden).Distinct<Resource>(comparer).ToList();
	}

	/// <summary>
	/// Unless the caller overrides it, results are ordered by the "StatusCode DESC" default.
	/// </summary>
	public List<Resource> GetAllByServiceIdsOrContractIds(ResourceAccess access, List<int> serviceIds, List<int> contractIds, int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC")
	{
		return _resourceContext.SelectByServiceIdsOrContractIds(access, serviceIds, contractIds, monitorAgentId, categoryId, applicationId, numberOfItems, page, filter, orderBy);
	}

    public List<Resources.ChangedResource> GetChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
	{
		return _resourceContext.SelectChangedBetweenTimes(from, to, includeDeleted);
    }

    public List<Resource> GetByIds(List<int> resourceIds)
    {
		return _resourceContext.SelectByIds(resourceIds);
    }

    public List<ResourceExcluded> GetAllExcludedByMessageViewId(int messageViewId)
    {
		return _resourceContext.SelectExcludedByMessageViewId(messageViewId);
    }

    public List<Resource> GetAllIncludedByMessageViewId(int messageViewId)
    {
		// Calls GetSpecificallyIncludedResourcesByMonitorViewId on the context and passes the
		// message view id in as the monitor view id.
		return _resourceContext.GetSpecificallyIncludedResourcesByMonitorViewId(messageViewId);
    }

    /// <summary>
    /// Takes the same filters as GetPreviewForMonitorView, so a preview page and its total come
    /// from one set of values.
    /// </summary>
    public int CountPreviewForMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
		return _resourceContext.CountPreviewForMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);
    }

    /// <summary>
    /// Unlike the count, this adds paging and an orderBy that defaults to "Name DESC".
    /// </summary>
    public List<Resource> GetPreviewForMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, int numberOfItems = -1, int page = -1, string orderBy = "Name DESC")
    {
		return _resourceContext.GetPreviewForMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters, numberOfItems, page, orderBy);
    }

    public int CountAutoHealingsForPreviewMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
		return _resourceContext.CountAutoHealingsForPreviewMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);
    }

    /// <summary>
    /// The status, log text and error code are set for all resources of one monitor agent in a
    /// single context call.
    /// </summary>
    public void SetStatusCodeAndLogTextByMonitorAgentId(int monitorAgentId, MonitorStatusCode statusCode, string logText, int errorCode, Guid correlationId)
    {
		_resourceContext.SetStatusCodeAndLogTextByMonitorAgentId(monitorAgentId, statusCode, logText, errorCode, GetGuid(correlationId));
    }

    /// <summary>
    /// One page of the wide list and its filtered total, plus the unfiltered total as the
    /// X-Unfiltered-Number-Of-Items header. Excluded resource ids arrive as text and are read as ids.
    /// </summary>
    public (Collection collection, Dictionary<string, string> headers) GetListItemsCount(bool includeDeleted, string filter, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds, List<int> resourceIds,
        List<MonitorStatusCode> statusCodes, List<string> includedNames, List<string> includedApplicationNames, List<string> excludedResourceIds, List<AutoHealingState> autoHealingStates,
        List<CustomMetaDataFilter> customMetaDataFilters, int numberOfItems, int page, string orderBy, bool andOperator, List<int> tagIds)
    {
        var excludedIds = ParseIdList(string.Join(",", excludedResourceIds ?? []));
        var resources = GetAll(includeDeleted, numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, resourceIds, includedNames, includedApplicationNames, excludedIds, orderBy ?? "", andOperator, tagIds);
        var total = CountAll(includeDeleted, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, resourceIds, includedNames, includedApplicationNames, excludedIds, andOperator, tagIds);
        var collection = new Collection
        {
            Items = resources.Select(r => new Item { Data = r }).ToList(),
            Pagination = new Pagination(total, page, numberOfItems)
        };
        var headers = new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", CountAll(includeDeleted).ToString() } };
        return (collection, headers);
    }

    /// <summary>The monitor agent ids of a list query; paging applies to the resources, not to these ids.</summary>
    public List<int> GetMonitorAgents(int numberOfItems, int page, string monitorAgentIds) => ParseIdList(monitorAgentIds);

    public List<int> GetCategories(string categoryIds) => ParseIdList(categoryIds);

    public List<int> GetApplications(string applicationIds) => ParseIdList(applicationIds);

    public List<int> GetResources(string resourceIds) => ParseIdList(resourceIds);

    /// <summary>The status code filter: one code, or none when not given.</summary>
    public List<MonitorStatusCode> GetMonitorStatusCodes(int? statusCode) => statusCode.HasValue ? [(MonitorStatusCode)statusCode.Value] : [];

    /// <summary>The entries of a comma-separated list query value (names or ids), trimmed, empty ones left out.</summary>
    public List<string> GetMonitorStatusCodes(string values)
        => (values ?? string.Empty).Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();

    /// <summary>
    /// Resources of the given services or contracts; the single-id filters take the first id of
    /// their list, none gives -1 (no filter).
    /// </summary>
    public List<Resource> GetResourcesByServiceIdsOrContractIds(ResourceAccess access, List<int> serviceIds, List<int> contractIds, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds, bool includeDeleted, int numberOfItems, string filter, int page, string orderBy)
    {
        static int First(List<int> ids) => ids is { Count: > 0 } ? ids[0] : -1;
        return _resourceContext.SelectByServiceIdsOrContractIds(access, serviceIds, contractIds, First(monitorAgentIds), First(categoryIds), First(applicationIds), numberOfItems, page, filter, orderBy, includeDeleted);
    }
}
