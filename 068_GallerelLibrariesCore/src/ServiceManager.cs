/*
 * Wraps the service data context with a read-through cache for single-service lookups, keyed both
 * by id and by name, while list, count, relation and light lookups go straight to the context
 * uncached. GetById and GetByName each load through their own key and then seed the other key, so
 * one lookup warms both. Save, Delete and Restore write through the context first, then refresh or
 * remove both single-service entries. After any write they drop the integration and BPM repository
 * lists, which can show services. Every cache key starts with "Service_", which is the prefix
 * InvalidateCache clears in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using LazyCache;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Manager class of Services.
/// </summary>    
public class ServiceManager : BaseManager
{
    /// <summary>
    /// Both templates share the "Service_" prefix that InvalidateCache clears; service 7 named
    /// "Orders" is cached as "Service_7" and "Service_Name_Orders", so the two keys never collide.
    /// </summary>
    private const string cacheKeyId = "Service_{0}";
    private const string cacheKeyName = "Service_Name_{0}";

    /// <summary>
    /// One context per manager, built from the same connection string and user as the base; every
    /// query and write in this class goes through it.
    /// </summary>
    private readonly Services servicesContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ServiceManager" /> class.
    /// </summary>    
    public ServiceManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString,
        currentUser) => servicesContext = new Services(databaseConnectionString, currentUser);

    #region Get Service

    /// <summary>
    ///     Gets all active <see cref="Service" />.
    /// </summary>
    public IList<Service> GetAllActive() => servicesContext.SelectAll(false).ToList();

    /// <summary>
    ///     Gets all active <see cref="Service" />.
    /// </summary>
    public IList<Service> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "",
        string orderBy = "", List<Direction> directions = null,
        int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null) =>
        servicesContext.SelectAll(false, numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIds).ToList();

    /// <summary>
    ///     Gets all <see cref="Service" />, including deleted ones.
    /// </summary>
    public IList<Service> GetAll(int numberOfItems = -1, int page = -1, string filter = "",
        string orderBy = "", List<Direction> directions = null,
        int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null) =>
        servicesContext.SelectAll(true, numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIds).ToList();

    /// <summary>
    ///     Count all active services.
    /// </summary>
    public int CountAllActive(string filter = "", List<Direction> directions = null,
        int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null) =>
        servicesContext.CountAll(false, filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIds);

    /// <summary>
    ///     Counts services linked to contracts.
    /// </summary>
    public int CountByContracts(bool includeDeleted, string filter = "") => servicesContext.CountByContracts(includeDeleted, filter);
    
    /// <summary>
    ///     Gets services linked to contracts.
    /// </summary>
    public List<Service> GetByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "") =>
        servicesContext.SelectByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);


    /// <summary>
    ///     Count all services.
    /// </summary>
    public int CountAll(string filter = "", List<Direction> directions = null,
       int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null) =>
        servicesContext.CountAll(true, filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIds);

    /// <summary>
    /// Gets all services by id of a MessageView.
    /// </summary>
    /// <param name="messageViewId">
    /// The message view id.
    /// </param>
    /// <returns>
    /// The <see cref="IList{Service}" />.
    /// </returns>
    public IList<Service> GetAllByMessageViewId(int messageViewId) => servicesContext.SelectByMessageViewId(messageViewId).ToList();

    /// <summary>
    /// Takes a single optional direction, not the list CountAll takes; passing includeDeleted false
    /// with the same filter, direction and system id gives the total for
    /// GetAllActiveByMessageViewId's pages.
    /// </summary>
    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? systemId) =>
        servicesContext.CountByMessageViewId(includeDeleted, messageViewId, filter, direction, systemId);

    /// <summary>
    /// Always passes false for the include-deleted flag; the -1 defaults for size and page go to
    /// the context unchanged, as in the other list methods.
    /// </summary>
    public IList<Service> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null, Direction? direction = null, int? systemId = null) =>
        servicesContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy, direction, systemId).ToList();

    /// <summary>
    /// Calls the context without the include-deleted flag, so which rows come back depends on that
    /// parameter's default in the context, unlike GetAllActiveByIntegrationId which passes false.
    /// </summary>
    public IList<Service> GetAllByIntegrationId(int integrationId) =>
        servicesContext.SelectByIntegrationId(integrationId).ToList();

    /// <summary>
    /// The get all active by integration id.
    /// </summary>
    /// <param name="integrationId">
    /// The integration id.
    /// </param>
    /// <returns>
    /// The <see cref="IList{Service}" />.
    /// </returns>
    public IList<Service> GetAllActiveByIntegrationId(int integrationId) =>
        servicesContext.SelectByIntegrationId(integrationId, false).ToList();

    /// <summary>
    /// The get all service relations for the input service.
    /// </summary>
    /// <param name="service">
    /// The service.
    /// </param>
    /// <param name="withinSystem">
    /// The within system: TRUE = Only relations within same system. FALSE = Only relations to systems crossways boundary. null = return all matching relations.
    /// </param>
    /// <returns>
    /// The <see cref="List{Service}" />.
    /// </returns>
    public virtual List<Service> GetAllServiceRelations(Service service, bool? withinSystem) =>
        servicesContext.SelectServiceRelations(service, withinSystem);

    /// <summary>
    /// Gets all active service relations for the input service.
    /// </summary>
    /// <param name="service">
    /// The service.
    /// </param>
    /// <param name="withinSystem">
    /// The within system: TRUE = Only relations within same system. FALSE = Only relations to systems crossways boundary. null = return all matching relations.
    /// </param>
    /// <returns>
    /// The <see cref="List{Service}" />.
    /// </returns>
    public List<Service> GetAllActiveServiceRelations(Service service, bool? withinSystem) =>
        servicesContext.SelectServiceRelations(service, withinSystem, false);

    /// <summary>
    /// Gets all services which exists in a integration linked to the resource id.
    /// </summary>
    public List<Service> GetAllByResourceId(int resourceId, bool includeDeleted = false) =>
        servicesContext.SelectByResourceId(resourceId, includeDeleted);

    /// <summary>
    /// Light results like these, and the relation and resource queries above, are never cached, so
    /// each call reaches the database.
    /// </summary>
    public virtual List<ServiceEndPointMatch> GetByEndPointUriPrefix(string uriPrefix) => servicesContext.SelectLightByEndPointUriPrefix(uriPrefix);

    public virtual List<Service> GetLightByEndPointId(int endPointId) => servicesContext.SelectLightByEndPointId(endPointId);
    
    public virtual List<Service> GetLightByMessageTypeId(int messageTypeId) => servicesContext.SelectLightByMessageTypeId(messageTypeId);

    /// <summary>
    /// includeDeleted is forwarded as-is and defaults to false.
    /// </summary>
    public virtual List<Service> GetLightByServiceIds(List<int> serviceIds, bool includeDeleted = false) =>
        servicesContext.SelectLightByServiceIds(serviceIds, includeDeleted);

    /// <summary>
    /// ServiceId decides the path: a service with ServiceId 12 is updated, and one with no id is
    /// inserted. Tags are ensured before the write so it sees tags that already have ids. Each
    /// write runs through policy.Execute, with the custom values file compressed inside the
    /// delegate.
    /// </summary>
    public virtual Service Save(Service service, Guid correlationId)
    {
        // Auto-create any new tags that don't have IDs yet
        EnsureTagsExist(service, GetGuid(correlationId));

        // Read the stored name first so a rename can drop the entry cached under the previous name.
        var oldName = service.ServiceId.HasValue ? servicesContext.SelectById(service.ServiceId.Value)?.Name : null;
        
        // Compress any new CustomValues file before saving
        var newService = service.ServiceId.HasValue ? 
            policy.Execute(() => servicesContext.Update((Service)service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId))) : 
            policy.Execute(() => servicesContext.Insert((Service)service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));

        // The object returned by the context is cached, not the input, so the entries hold what
        // was written back, such as a newly assigned id.
        UpdateCache(newService, cacheKeyId, $"{newService.ServiceId}");
        UpdateCache(newService, cacheKeyName, newService.Name);
        if (oldName is not null && oldName != newService.Name)
        {
            _cache.Remove(string.Format(cacheKeyName, oldName));
        }
        // Runs after every successful write, because the integration and BPM lists may embed this
        // service.
        DropListsShowingServices();

        return newService;
    }

    private void DropListsShowingServices()
    {
        // The flags are OR-ed so one call drops both lists.
        DropRepositoryLists(RepositoryLists.Integrations |
                            RepositoryLists.BPMs
        );
    }

    /// <summary>
    /// On a miss under "Service_{id}", SelectById loads the service and it is stored with an
    /// absolute 5-minute expiry; a hit returns the cached object without touching the database.
    /// </summary>
    public virtual Service GetById(int serviceId)
    {
        // Using GetOrAdd with automatic expiration
        var loaded = false;
        var service = _cache.GetOrAdd(
                   string.Format(cacheKeyId, serviceId),
                   () => { loaded = true; return servicesContext.SelectById(serviceId); },
                   DateTimeOffset.Now.AddMinutes(5));

        // When freshly loaded, seeds the name key so a later GetByName is served from cache;
        // UpdateCache skips a null service, so the empty-name fallback only keeps a null out of
        // string.Format.
        if (loaded)
        {
            UpdateCache(service, cacheKeyName, service?.Name ?? "");
        }

        return service;
    }

    /// <summary>
    /// The get by name.
    /// </summary>
    /// <param name="name">
    /// The name.
    /// </param>
    /// <returns>
    /// The <see cref="Service"/>.
    /// </returns>
    public virtual Service GetByName(string name)
    {
        // Same read-through as GetById, keyed on the name as given, so names differing only in
        // case get separate entries.
        var loaded = false;
        var service = _cache.GetOrAdd(
                   string.Format(cacheKeyName, name),
                   () => { loaded = true; return servicesContext.SelectByName(name); },
                   DateTimeOffset.Now.AddMinutes(5));

        // When freshly loaded, also caches it under its id. For a null result the id string is
        // empty and UpdateCache returns without caching anything.
        if (loaded)
        {
            UpdateCache(service, cacheKeyId, $"{service?.ServiceId}");
        }

        return service;
    }

    /// <summary>
    /// Marks a <see cref="Service"/> as isDeleted (soft delete).
    /// </summary>
    public void Delete(Service service, Guid correlationId)
    {
        // The database delete comes first; if it throws, both cache entries and the lists are left
        // untouched.
        servicesContext.Delete(service, GetGuid(correlationId));

        // Keys are built from the passed object's id and name, so they only match cached entries
        // made under that same name.
        _cache.Remove(string.Format(cacheKeyId, service.ServiceId));
        _cache.Remove(string.Format(cacheKeyName, service.Name));
        DropListsShowingServices();
    }

    /// <summary>
    /// Restores a soft-deleted <see cref="Service"/> by setting IsDeleted = false.
    /// </summary>
    public void Restore(Service service, Guid correlationId)
    {
        // Like Delete, the context call comes first and nothing is cached if it fails.
        servicesContext.Restore(service, GetGuid(correlationId));

        // Repopulate cache with the freshly restored row (it may already be cached as a 
        // stale isDeleted snapshot from a prior GetById call).
        if (service.ServiceId.HasValue)
        {
            // Reads the row back instead of caching the input, so the cached copy reflects the
            // stored, no longer deleted state.
            var refreshed = servicesContext.SelectById(service.ServiceId.Value);
            UpdateCache(refreshed, cacheKeyId, $"{refreshed.ServiceId}");
            UpdateCache(refreshed, cacheKeyName, refreshed.Name);
        }

        // Restored services reappear in the integration and BPM lists only once those lists are
        // rebuilt.
        DropListsShowingServices();
    }

    #endregion

    /// <summary>
    /// Determines whether the specified service name is available (no existing service with that name).
    /// </summary>
    /// <param name="serviceName">Name to check.</param>
    /// <returns>True if available (no conflict); false if a service with that name already exists.</returns>
    public bool IsNameAvailable(string serviceName)
    {
        // Queries the context directly, bypassing the name cache, so the answer reflects current
        // rows rather than an entry up to 15 minutes old.
        var existing = servicesContext.SelectByName(serviceName);
        return existing == null;
    }

    /// <summary>
    /// Invalidates all cache entries related to this repository.
    /// </summary>
    public virtual void InvalidateCache() => _cache.Invalidate("Service_");

    /// <summary>
    /// Replaces the entry under the formatted key with a fresh 15-minute absolute expiry, longer
    /// than the 5 minutes GetOrAdd sets on a miss; a null service is ignored, so failed lookups
    /// never store anything here.
    /// </summary>
    private void UpdateCache(Service service, string cacheKey, string id)
    {
        if (service is not null)
        {
            _cache.Remove(string.Format(cacheKey, id));
            _cache.Add(
                string.Format(cacheKey, id),
                service,
                DateTimeOffset.Now.AddMinutes(15));
        }
    }
}
