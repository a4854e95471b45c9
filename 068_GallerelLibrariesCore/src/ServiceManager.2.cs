using LazyCache;
using Gallerel;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    public class ServiceManager : BaseManager
    {
        /// <summary>
        /// The id and name keys share the "Service_" prefix; a name that looks like "Name_5" would
        /// give "Service_Name_5" under either template.
        /// </summary>
        private const string cacheKeyId = "Service_{0}";
        private const string cacheKeyName = "Service_Name_{0}";

        private readonly Services servicesContext;

        public ServiceManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            this.servicesContext = new Services(databaseConnectionString, currentUser);
        }

        /// <summary>
        /// Gets a IList{Service} containing all services, not marked as deleted.
        /// </summary>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllActive()
        {
            return this.servicesContext.SelectAll(false).ToList();
        }

        /// <summary>
        /// Gets a IList{Service} containing any active services. A Common Integration Framework development aspect
        /// </summary>
        /// <param name="directions"></param>
        /// <param name="systemId"></param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllActive(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<Direction> directions = null,
            int? systemId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null)
        {
            // Named arguments keep the values in the right parameters even though some optional
            // parameters in the context call are skipped.
            return this.servicesContext.SelectAll(false, numberOfItems, page, filter, orderBy: orderBy, directions: directions, systemId: systemId, customMetaDataFilters: customMetaDataFilters, matchNameOnly: matchNameOnly, componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId).ToList();
        }

        /// <summary>
        /// Gets a List{Service} containing all services.
        /// </summary>
        /// <remarks>
        /// Do NOT rename this method - used as extension in Gallerel.Libraries.Core.Extensions..ServicesManagerExtension.
        /// Also exist in Framework Base 3
        /// </remarks>
        /// <param name="directions"></param>
        /// <param name="systemId"></param>
        /// <returns>A IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAll(
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<Direction> directions = null,
            int? systemId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null)
        {
            // Passed positionally up to matchNameOnly, so the parameter order of the context's
            // SelectAll must match this call.
            return this.servicesContext.SelectAll(true, numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId).ToList();
        }

        /// <summary>
        /// Gets a IList{Service} containing any active services.
        /// </summary>
        /// <param name="directions"></param>
        /// <param name="systemId"></param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public int CountAllActive(
            string filter = "",
            List<Direction> directions = null,
            int? systemId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null)
        {
            return this.servicesContext.CountAll(false, filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId);
        }

        /// <summary>
        /// Count the number of contracts locked by a subscription.
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int CountByContracts(bool includeDeleted, string filter = "")
        {
            return servicesContext.CountByContracts(includeDeleted, filter);
        }

        /// <summary>
        /// Gets a List{Service} containing any services locked by a subscription
        /// </summary>
        /// <remarks>NOT UNIT TESTED nor used</remarks>
        /// <param name="includeDeletedContracts"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Service> GetByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
        {
            return servicesContext.SelectByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
        }

        /// <summary>
        /// Gets a IList{Service} containing all services.  A Common Integration Framework development aspect
        /// </summary>
        /// <param name="directions"></param>
        /// <param name="systemId"></param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public int CountAll(string filter = "", List<Direction> directions = null, int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null)
        {
            return servicesContext.CountAll(true, filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId);
        }

        /// <summary>
        /// Gets a IList{Service} containing all services that is registered on the specified messageview.
        /// </summary>
        /// <param name="messageViewId">The message view identifier.</param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllByMessageViewId(int messageViewId)
        {
            // The true argument includes deleted services; GetAllActiveByMessageViewId passes
            // false.
            return this.servicesContext.SelectByMessageViewId(messageViewId, true).ToList();
        }

        /// <summary>
        /// Gets the service count matching input criteria
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="messageViewId"></param>
        /// <param name="filter"></param>
        /// <param name="direction"></param>
        /// <param name="systemId"></param>
        /// <returns>service count matching input criteria</returns>
        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? systemId)
        {
            return this.servicesContext.CountByMessageViewId(includeDeleted, messageViewId, filter, direction, systemId);
        }

        /// <summary>
        /// Gets a IList{Service} containing any active services that is registered on the specified messageview.
        /// </summary>
        /// <param name="messageViewId"></param>
        /// <param name="direction"></param>
        /// <param name="systemId"></param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllActiveByMessageViewId(
            int messageViewId,
            int numberOfItems = -1,
            int page = -1,
            string filter = null,
            string orderBy = null,
            Direction? direction = null,
            int? systemId = null)
        {
            // A null filter and orderBy are the defaults here, while other list methods default to
            // empty strings.
            return this.servicesContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy, direction, systemId).ToList();
        }

        /// <summary>
        /// Gets a IList{Service} containing any services bounded to the specified IntegrationId
        /// </summary>
        /// <param name="integrationId">A SourceSystem identifier</param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllByIntegrationId(int integrationId)
        {
            return this.servicesContext.SelectByIntegrationId(integrationId, true).ToList();
        }

        /// <summary>
        /// Gets a IList{Service} containing active services associated with the specified IntegrationId
        /// </summary>
        /// <param name="integrationId">The SourceSystem Identifier</param>
        /// <returns>An IList{Service} with all service instances from the repository</returns>
        public IList<Service> GetAllActiveByIntegrationId(int integrationId)
        {
            return this.servicesContext.SelectByIntegrationId(integrationId, false).ToList();
        }

        /// <summary>
        /// Gets a list of services that have a direct connection to or from a service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns>
        ///   A List{Service} containing any active services that have a direct connection to or from a service.
        /// </returns>
        public List<Service> GetAllServiceRelations(Service service, bool? withinSystem)
        {
            return servicesContext.SelectServiceRelations(service, withinSystem, true);
        }

        /// <summary>
        /// Gets a list of services that have a direct connection to or from a service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns>
        ///   A List{Service} containing any active services that have a direct connection to or from a service.
        /// </returns>
        public List<Service> GetAllActiveServiceRelations(Service service, bool? withinSystem)
        {
            return servicesContext.SelectServiceRelations(service, withinSystem, false);
        }

        /// <summary>
        /// Returns all Services by ResourceId
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public List<Service> GetAllByResourceId(int resourceId, bool includeDeleted = false)
        {
            return servicesContext.SelectByResourceId(resourceId, includeDeleted);
        }

        /// <summary>
        /// Returns all Services by ServiceIds.
        ///
        /// NOTE!! This is a light-weight version of the full service. Due to weigt - use with care!
        /// </summary>
        /// <param name="serviceIds"></param>
        /// <returns></returns>
        public List<Service> GetLightByServiceIds(List<int> serviceIds, bool includeDeleted = false)
        {
            // Returns reduced service objects, so fields outside the light projection must not be
            // relied on.
            return servicesContext.SelectLightByServiceIds(serviceIds, includeDeleted);
        }

        /// <summary>
        /// Saves the service object, a new instance is created if it's new.
        /// </summary>
        /// <param name="service">The Service instance that is to be saved</param>
        /// <returns>The saved service instance</returns>
        public virtual Service Save(Service service, Guid correlationId)
        {
            Service retVal;

            // A service id means an update, otherwise an insert; both run through the base policy
            // so transient database failures are retried.
            if (service.ServiceId.HasValue)
            {
                // The custom-values file is compressed inside the retried delegate, so each retry
                // compresses and sends the data again.
                var previousName = this.servicesContext.SelectById(service.ServiceId.Value)?.Name;
                retVal = policy.Execute(() => this.servicesContext.Update((Service)service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
                _cache.Remove(string.Format(cacheKeyName, previousName));
            }
            else
            {
                retVal = policy.Execute(() => this.servicesContext.Insert((Service)service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }

            // Both the id key and the name key are refreshed, so a lookup by either one gets the
            // saved instance straight away.
            this.UpdateCache(retVal, cacheKeyId, $"{retVal.ServiceId}");
            this.UpdateCache(retVal, cacheKeyName, retVal.Name);

            return retVal;
        }

        /// <summary>
        /// Fetches a service by its identifier.
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public Service GetById(int serviceId)
        {
            // Cached for 5 minutes, while UpdateCache stores entries for 15, so the lifetime
            // depends on which path filled the entry.
            var loaded = false;
            var retVal = _cache.GetOrAdd(string.Format(cacheKeyId, serviceId), () => { loaded = true; return servicesContext.SelectById(serviceId); }, DateTimeOffset.Now.AddMinutes(5));

            // When freshly loaded, fills the name key too, so a later GetByName for the same
            // service skips the database; a null result is not written.
            if (loaded)
                this.UpdateCache(retVal, cacheKeyName, retVal?.Name ?? "");

            return retVal;
        }

        /// <summary>
        /// Gets a Service by its name.
        /// </summary>
        /// <param name="name">The service instance name to fetch</param>
        /// <returns>The service instance; otherwise null</returns>
        public Service GetByName(string name)
        {
            var loaded = false;
            var retVal = _cache.GetOrAdd(string.Format(cacheKeyName, name), () => { loaded = true; return this.servicesContext.SelectByName(name); }, DateTimeOffset.Now.AddMinutes(5));

            // Mirrors GetById: a fresh lookup by name also fills the id key.
            if (loaded)
                this.UpdateCache(retVal, cacheKeyId, $"{retVal?.ServiceId}");

            return retVal;
        }

        /// <summary>
        /// Deletes the specified Service.
        /// </summary>
        /// <param name="service">The Service</param>
        public void Delete(Service service, Guid correlationId)
        {
            this.servicesContext.Delete(service, GetGuid(correlationId));
            // Clear Cache
            _cache.Remove(string.Format(cacheKeyId, service.ServiceId));
            // Both keys are removed because a service can be cached under its id and under its
            // name; a rename saved earlier has already removed any old-name entry.
            _cache.Remove(string.Format(cacheKeyName, service.Name));
        }

        /// <summary>
        /// Restores the specified Service.
        /// </summary>
        /// <param name="service">The Service</param>
        public void Restore(Service service, Guid correlationId)
        {
            this.servicesContext.Restore(service, GetGuid(correlationId));
            // A service without an id has no cached entries to refresh.
            if (service.ServiceId != null)
            {
                // Re-read from the database rather than reusing the argument, so the cache holds
                // the restored state; a null result throws on the next line.
                var retVal = this.servicesContext.SelectById(service.ServiceId.Value);
                this.UpdateCache(retVal, cacheKeyId, $"{retVal.ServiceId}");
                this.UpdateCache(retVal, cacheKeyName, retVal.Name);
            }
        }

        /// <summary>
        /// Determines whether the service name is available for use.
        /// </summary>
        /// <param name="serviceName">The name proposed.</param>
        /// <returns>
        ///   <c>true</c> if name is available; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNameAvailable(string serviceName)
        {
            return this.servicesContext.SelectByName(serviceName) == null;
        }

        /// <summary>
        /// Update the cache entry for the apecified service
        /// </summary>
        /// <param name="service"></param>
        /// <param name="cacheKey"></param>
        /// <param name="id"></param>
        private void UpdateCache(Service service, string cacheKey, string id)
        {
            // Null results are never cached here, so a missing service is looked up again on the
            // next call instead of being remembered.
            if (service != null)
            {
                // Removed before adding so the new instance replaces any earlier entry and gets a
                // fresh 15-minute expiry, for example one that expires 15 minutes after this save.
                _cache.Remove(string.Format(cacheKey, id));
                _cache.Add(string.Format(cacheKey, id), service, DateTimeOffset.Now.AddMinutes(15));
            }
        }
    }
}
