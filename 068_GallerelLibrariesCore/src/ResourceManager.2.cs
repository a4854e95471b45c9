using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Every write passes GetGuid(correlationId) to the context, and custom metadata is compressed on
/// save and decompressed on read by id or name.
/// </summary>
public class ResourceManager : BaseManager, IResourceManager
{
    private readonly Resources _resourceContext;

    public ResourceManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        // Reads the connection string and user from the BaseManager fields set by the base
        // constructor.
        _resourceContext = new Resources(_connectionString, _currentUser);
    }

    /// <summary>
    /// No paging or stuff like that. Everything...
    /// </summary>
    public List<Resource> GetAll()
    {
        // Unlike the paged GetAll overload below, this one includes deleted rows by default.
        return _resourceContext.SelectAll(includeDeleted: true);
    }

    public List<Resource> GetAllActive()
    {
        return _resourceContext.SelectAll(includeDeleted: false);
    }

    /// <summary>
    /// Main method for getting <see cref="Resources"/>.
    /// </summary>
    public List<Resource> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", 
        List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null,
        List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null,
        List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null,
        List<int> excludedResourceIds = null, string orderBy = "", bool andOperator = true)
    {
        // The arguments are passed in the context's order. Adding a parameter means changing both
        // this method and CountAll.
        return _resourceContext.SelectAll(includeDeleted, numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds,
            applicationIds, autoHealingStates, customMetaDataFilters, resourceIds, includedNames, includedApplicationNames,
            excludedResourceIds, orderBy, andOperator);
    }

    /// <summary>
    /// Count items based on filter in query.
    /// </summary>
    public int CountAll(bool includeDeleted = false, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null,
        List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null,
        List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, bool andOperator = true)
    {
        // Uses the same filters as GetAll but has no paging or ordering, so the two should stay in
        // step for correct totals.
        return _resourceContext.CountAll(includeDeleted, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, resourceIds,
            includedNames, includedApplicationNames, excludedResourceIds, andOperator);
    }

    /// <summary>
    /// Gets all the monitored <see cref="Resource"/>s, paging and number of items to retrieve.
    /// </summary>
    public List<Resource> GetByMonitorAgentId(int sourceId, int numberOfItems, int page, string s = "")
    {
        // Includes deleted resources, unlike GetActiveByMonitorAgentId.
        return _resourceContext.SelectByMonitorAgentId(sourceId, includeDeleted: true, numberOfItems, page, filter: s);
    }

    /// <summary>
    /// Gets number of monitored <see cref="Resource"/>s related to a monitor.
    /// </summary>
    public int CountByMonitorAgentId(int sourceId)
    {
        // Includes deleted rows, so it matches GetByMonitorAgentId but not the active variant.
        return _resourceContext.CountByMonitorAgentId(sourceId, includeDeleted: true);
    }

    /// <summary>
    /// Gets all the monitored <see cref="Resource"/>s.
    /// </summary>
    public List<Resource> GetByMonitorAgentId(int sourceId)
    {
        // The -1, -1 and empty filter mean no paging and no filter, the same as the paged
        // overload's defaults.
        return _resourceContext.SelectByMonitorAgentId(sourceId, includeDeleted: true, -1, -1, "");
    }

    /// <summary>
    /// Gets all the monitored <see cref="Resource"/>s.
    /// </summary>
    public List<Resource> GetActiveByMonitorAgentId(int sourceId)
    {
        return _resourceContext.SelectByMonitorAgentId(sourceId, includeDeleted: false, -1, -1, "");
    }

    /// <summary>
    /// Gets active <see cref="Resource"/>s related to a monitor.
    /// </summary>
    public List<Resource> GetActiveByMonitorAgentId(int sourceId, int numberOfItems, int page, string filter = "")
    {
        return _resourceContext.SelectByMonitorAgentId(sourceId, includeDeleted: false, numberOfItems, page, filter);
    }

    /// <summary>
    /// Gets all active <see cref="Resource"/>s related to a monitor.
    /// </summary>
    public int CountActiveByMonitorAgentId(int sourceId)
    {
        return _resourceContext.CountByMonitorAgentId(sourceId, includeDeleted: false);
    }

    #region GetById/GetByName

    [Obsolete("Use GetById")]
    public Resource GetByKey(int resourceId)
    {
        return GetById(resourceId);
    }

    public Resource GetById(int resourceId)
    {
        // SelectById's result is used without a null check, so an unknown id fails on the next
        // line.
        var resource = _resourceContext.SelectById(resourceId);

        // Stored metadata is compressed, so it is expanded here before the caller sees it.
        resource.CustomMetaDatas = resource.CustomMetaDatas.DecompressCustomMetaDatas();

        return resource;
    }

    public Resource GetByName(string name)
    {
        var resource = _resourceContext.SelectByName(name);

        // Like GetById, this expands the stored metadata; lookups by list do not.
        resource.CustomMetaDatas = resource.CustomMetaDatas.DecompressCustomMetaDatas();

        return resource;
    }
    #endregion

    /// <summary>
    /// Preview resources before inserting a monitor view.
    /// </summary>
    public List<Resource> GetAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "", int? sourceId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1, string orderBy = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
        return _resourceContext.SelectAllByMessageViewId(messageViewId, numberOfItems, page, filter, sourceId, categoryId, applicationId, statusCode, orderBy, autoHealingStates, customMetaDataFilters);
    }

    /// <summary>
    /// Retrieves the resource IDs used by all Monitor Views for faster filtering.
    /// </summary>
    public Dictionary<int, List<Resource>> GetAllIdsByMonitorViews(List<int> monitorViewIds = null, List<int> resourceIds = null, bool includeDeleted = false)
    {
        return _resourceContext.SelectAllIdsByMonitorViewIds(monitorViewIds, resourceIds, includeDeleted);
    }

    /// <summary>
    /// Counts resources for the specified monitor view ID.
    /// </summary>
    public int CountAllByMessageViewId(int messageViewId, string filter = "", int? sourceId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
        return _resourceContext.CountAllByMessageViewId(messageViewId, filter, sourceId, categoryId, applicationId, statusCode, autoHealingStates, customMetaDataFilters);
    }

    public List<Resource> GetAllByMonitorAgentId(int sourceId)
    {
        // Does the same as GetByMonitorAgentId(int), including deleted rows.
        return _resourceContext.SelectByMonitorAgentId(sourceId, includeDeleted: true, -1, -1, "");
    }

    public List<Resource> GetByArticleId(int articleId)
    {
        return _resourceContext.SelectAllByArticleId(articleId);
    }

    #region Delete/Save

    public virtual void Delete(int resourceId, Guid correlationId)
    {
        // Only the id is passed, so deletion is decided by the context.
        _resourceContext.Delete(resourceId, GetGuid(correlationId));
    }

    public virtual void Delete(Resource resource, Guid correlationId)
    {
        // ResourceId.Value throws when the resource has no id.
        _resourceContext.Delete(resource.ResourceId.Value, GetGuid(correlationId));
    }

    public virtual Resource Restore(int resourceId, Guid correlationId)
    {
        // GetById decompresses metadata, and Save compresses it again before writing.
        var resource = GetById(resourceId);
        ((ConfigDeletedItem)resource).IsDeleted = false;
        // The correlation id is passed through GetGuid here and again inside Save.
        return Save(resource, GetGuid(correlationId));
    }

    public virtual Resource Save(Resource resource, Guid correlationId)
    {
        // Compression happens before the insert or update check, so both paths store compressed
        // attachments. It also changes the caller's object.
        resource.CustomMetaDatas.CompressUploadedAttachmentFiles();

        // A resource with no id is inserted, the same rule PortManager uses.
        if (resource.ResourceId.HasValue)
        {
            return _resourceContext.Update(resource, GetGuid(correlationId));
        }

        return _resourceContext.Insert(resource, GetGuid(correlationId));
    }

    public virtual Resource Insert(Resource resource, Guid correlationId)
    {
        // Insert and Update compress the same way Save does, but they skip the check for an id.
        resource.CustomMetaDatas.CompressUploadedAttachmentFiles();

        return _resourceContext.Insert(resource, GetGuid(correlationId));
    }

    public virtual Resource Update(Resource resource, Guid correlationId)
    {
        resource.CustomMetaDatas.CompressUploadedAttachmentFiles();

        return _resourceContext.Update(resource, GetGuid(correlationId));
    }
    #endregion

    /// <summary>
    /// Gets the resource status by Monitor View Id.
    /// </summary>
    public List<ResourceStatus> GetAllStatusByMonitorViewId(int messageViewId)
    {
        return _resourceContext.SelectAllStatusByMessageViewId(messageViewId);
    }

    /// <summary>
    /// Bulk updates resources.
    /// </summary>
    public void BulkUpdate(List<Resource> resources, Guid correlationId)
    {
        // Bulk methods skip CompressUploadedAttachmentFiles, so callers must pass data already in
        // stored form.
        _resourceContext.BulkUpdate(resources, GetGuid(correlationId));
    }

    /// <summary>
    /// Counts the number of MonitorViewResourceIncludeExcludes for the list of resources.
    /// </summary>
    public List<Resource> MonitorViewsCount(List<Resource> resources)
    {
        return _resourceContext.MonitorViewsCount(resources);
    }

    /// <summary>
    /// Bulk deletes resources.
    /// </summary>
    public void BulkDelete(List<Resource> resources, Guid correlationId)
    {
        _resourceContext.BulkDelete(resources, GetGuid(correlationId));
    }

    /// <summary>
    /// Hard deletes the supplied resources and returns the refusals for those that could not be deleted.
    /// </summary>
    public System.Collections.Generic.List<Gallerel.Libraries.Model.Config.HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId)
    {
        // Returns refusals for resources that could not be deleted instead of throwing.
        return _resourceContext.HardDelete(resourceIds, GetGuid(correlationId));
    }

    /// <summary>
    /// Bulk inserts resources.
    /// </summary>
    public void BulkInsert(List<Resource> resources, Guid correlationId)
    {
        _resourceContext.BulkInsert(resources, GetGuid(correlationId));
    }

    public List<Resource> GetAllResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1)
    {
        // Includes deleted rows; the active variant differs only in includeDeleted.
        return _resourceContext.SelectByServiceId(roleIds, serviceId, numberOfItems, page, includeDeleted: true);
    }

    /// <summary>
    /// Gets all active <see cref="Resource"/>s related to a logical service.
    /// </summary>
    public List<Resource> GetActiveResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1)
    {
        return _resourceContext.SelectByServiceId(roleIds, serviceId, numberOfItems, page, includeDeleted: false);
    }

    /// <summary>
    /// Reactive statuses for services.
    /// </summary>
    public Dictionary<int, MonitorStatusCode> StatusByServiceIds(List<int> roleIds, List<int> serviceIds)
    {
        return _resourceContext.StatusByServiceIds(roleIds, serviceIds);
    }

    public List<Resource> GetAllResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1)
    {
        // Includes deleted rows; the active variant differs only in includeDeleted.
        return _resourceContext.SelectByContractId(roleIds, contractId, numberOfItems, page, includeDeleted: true);
    }

    /// <summary>
    /// Gets all active <see cref="Resource"/>s related to a contract.
    /// </summary>
    public List<Resource> GetActiveResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1)
    {
        return _resourceContext.SelectByContractId(roleIds, contractId, numberOfItems, page, includeDeleted: false);
    }

    /// <summary>
    /// Reactive statuses for contracts.
    /// </summary>
    public Dictionary<int, MonitorStatusCode> StatusByContractIds(List<int> roleIds, List<int> contractIds)
    {
        return _resourceContext.StatusByContractIds(roleIds, contractIds);
    }

    /// <summary>
    /// Retrieves all <see cref="Resource"/> related to <see cref="Service"/> and <see cref="Contract"/>. Also can filter on <see cref="Monitor"/>, <see cref="Category"/> and <see cref="Application"/>.
    /// </summary>
    public List<Resource> GetAllByServiceIdsOrContractIds(List<int> roleIds, List<int> serviceIds, List<int> contractIds, int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC")
    {
        // By default the results are ordered "StatusCode DESC" and -1 means the filter or paging
        // is not applied.
        return _resourceContext.SelectByServiceIdsOrContractIds(roleIds, serviceIds, contractIds, monitorAgentId, categoryId, applicationId, numberOfItems, page, filter, orderBy);
    }

    /// <summary>
    /// Retrieves all <see cref="Resource"/> that are changed between two timestamps.
    /// </summary>
    public List<Resources.ChangedResource> GetChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
    {
        return _resourceContext.SelectChangedBetweenTimes(from, to, includeDeleted);
    }

    /// <summary>
    /// Retrieves all <see cref="Resource"/> for supplied resourceIds.
    /// </summary>
    public List<Resource> GetByIds(List<int> resourceIds)
    {
        return _resourceContext.SelectByIds(resourceIds);
    }

    /// <summary>
    /// Retrieves all <see cref="ResourceExcluded"/>s for a Monitor View.
    /// </summary>
    public List<ResourceExcluded> GetAllExcludedByMessageViewId(int messageViewId)
    {
        return _resourceContext.SelectExcludedByMessageViewId(messageViewId);
    }

    /// <summary>
    /// Retrieves all <see cref="Resource"/>s for a Monitor View.
    /// </summary>
    public List<Resource> GetAllIncludedByMessageViewId(int messageViewId)
    {
        return _resourceContext.GetSpecificallyIncludedResourcesByMonitorViewId(messageViewId);
    }


    /// <summary>
    /// Count preview resources of a Monitor View.
    /// </summary>
    public int CountPreviewForMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
        return _resourceContext.CountPreviewForMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);
    }

    /// <summary>
    /// Preview resources of a Monitor View.
    /// </summary>
    public List<Resource> GetPreviewForMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null, int numberOfItems = -1, int page = -1, string orderBy = "Name DESC")
    {
        return _resourceContext.GetPreviewForMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters, numberOfItems, page, orderBy);
    }

    /// <summary>
    /// Count Auto-Healing events for a Monitor View.
    /// </summary>
    public int CountAutoHealingsForPreviewMonitorView(MonitorView monitorView, bool includeDeleted = false, string filter = null, List<MonitorStatusCode> statusCodes = null, List<AutoHealingState> autoHealingStates = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
        return _resourceContext.CountAutoHealingsForPreviewMonitorView(monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);
    }

    /// <summary>
    /// Sets the status code and log info for <see cref="Resource"/>s based on monitorAgentId.
    /// </summary>
    public void SetStatusCodeAndLogTextByMonitorAgentId(int monitorAgentId, MonitorStatusCode statusCode, string logText, int errorCode, Guid correlationId)
    {
        // Applies the status to every resource of the monitor agent in one call to the context.
        _resourceContext.SetStatusCodeAndLogTextByMonitorAgentId(monitorAgentId, statusCode, logText, errorCode, GetGuid(correlationId));
    }
}
