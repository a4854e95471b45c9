/*
 * Reads and writes services and their links to integrations, other services, transport contracts,
 * custom fields, custom meta data and resources, all through stored procedures fed with Dapper
 * DynamicParameters. Reads take one of two paths. One is the base class's QueryMultiSelect, using
 * reader lists that are built on first use and cached in the instance fields. The other is the two
 * local multi-map helpers, which fold joined rows into one Service per run of equal ServiceId.
 * Insert and Update do every write inside one TransactionScope: Update reads the stored state,
 * deletes links the incoming service no longer has, updates the service row and then inserts only
 * links not already stored. Both methods reread the service by id after the scope ends, and
 * relation writes throw on any pair whose send and receive directions do not fit.
 */
namespace Gallerel.Libraries.DAL.Config
{
    using global::Dapper;
    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.DAL.TableTypes;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Transactions;

    /// <summary>
    /// Class Services.
    /// </summary>
    public class Services : DataAccess
    {

        #region Fields

        /// <summary>
        /// The data to fetch
        /// </summary>
        private List<QueryMultiSelectData<Service>> _dataToFetch;

        /// <summary>
        /// The data to fetch_with custom meta data
        /// </summary>
        private List<QueryMultiSelectData<Service>> _dataToFetch_withCustomMetaData;

        /// <summary>
        /// The data to fetch_for resources
        /// </summary>
        private List<QueryMultiSelectData<Service>> _dataToFetch_forResources;

        #endregion

        #region Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="Services"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public Services(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }


        #endregion

        #region CRUD Methods

        #region SelectAll

        /// <summary>
        /// Selects all services from DB
        /// </summary>
        /// <param name="includeDeleted">flag if we should include deleted items or not</param>
        /// <returns>List of Services</returns>
        public IEnumerable<Service> SelectAll(bool includeDeleted)
        {
            // Passes -1 for numberOfItems and page and empty strings for filter and orderBy to the
            // full overload, and leaves every optional filter at its default, so only the
            // parameters that overload always adds are sent beyond the defaults.
            return SelectAll(includeDeleted: includeDeleted, numberOfItems: -1, page: -1, filter: "", orderBy: "");
        }

        /// <summary>
        /// Selects all services with paging and filtering
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>IEnumerable&lt;Service&gt;.</returns>
        public IEnumerable<Service> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<Direction> directions = null, int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            // GetDefaultParameters carries paging, text filter and ordering, and the lines below
            // add the extra filters. CountAll builds the same filter set on top of
            // GetDefaultCountParameters, so a filter added here needs the same addition there for
            // the count to describe the same rows.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            if (directions != null)
            {
                // Each Direction value is sent as its integer in a table parameter named
                // directions. A null list skips the call entirely, while an empty list still
                // reaches AddIntTable.
                p.AddIntTable(directions.Select(d => (int)d).ToList(), "directions");
            }

            if (systemId.HasValue)
            {
                // @systemId is added only when a value is given, unlike @componentTypeId below,
                // which is always added and may be null.
                p.Add("@systemId", systemId.Value);
            }

            // Custom meta data filters and tag ids are turned into parameters by their own
            // helpers, which are called even when the lists are null.
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.Add("@matchNameOnly", matchNameOnly);
            p.Add("@componentTypeCategory", componentTypeCategory);
            p.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(p, tagIds);

            // This is the only read here that asks for the reader list that includes the custom
            // meta data filter result reader. SelectById, SelectByName, Insert and Update use the
            // shorter list without it, and every list merges rows per ServiceId.
            return QueryMultiSelect<Service>(p, "cnfg_Services_SelectAll", this.GetDataToFetch(withCustomMetaData: true), s => s.ServiceId.Value);
        }


        /// <summary>
        /// Counts all Services
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <returns>Number of services.</returns>
        public int CountAll(bool includeDeleted, string filter = "", List<Direction> directions = null, int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            // Sends the same filter parameters as SelectAll, but GetDefaultCountParameters takes
            // only includeDeleted and filter, so no paging or ordering reaches the count
            // procedure.
            var p = GetDefaultCountParameters(includeDeleted, filter);

            if (directions != null)
            {
                p.AddIntTable(directions.Select(d => (int)d).ToList(), "directions");
            }

            if (systemId.HasValue)
            {
                p.Add("@systemId", systemId.Value);
            }

            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.Add("@matchNameOnly", matchNameOnly);
            p.Add("@componentTypeCategory", componentTypeCategory);
            p.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(p, tagIds);

            return Count(p, "cnfg_Services_CountAll");
        }


        /// <summary>
        /// Counts all services by contracts.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountByContracts(bool includeDeleted, string filter)
        {
            // Pairs with SelectByContracts below: the same includeDeleted and filter reach the
            // count procedure, without paging or ordering.
            var p = GetDefaultCountParameters(includeDeleted, filter);

            return Count(p, "cnfg_Services_CountByContracts");
        }


        /// <summary>
        /// Selects all services by contracts, light version
        /// </summary>
        /// <param name="includeDeletedContracts">flag if we should include deleted contracts or not</param>
        /// <param name="numberOfItems">Amount of items to fetch</param>
        /// <param name="page">Paging number</param>
        /// <param name="filter">Filter value</param>
        /// <param name="orderBy">Flag to sort output</param>
        /// <returns>List of Services</returns>
        public List<Service> SelectByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
        {
            // includeDeletedContracts is passed where the other selects pass includeDeleted. The
            // rows come back through the base class's generic QueryLight, not the local
            // non-generic one.
            var p = GetDefaultParameters(includeDeletedContracts, numberOfItems, page, filter, orderBy);

            return QueryLight<Service>(p, "cnfg_Services_SelectByContracts");
        }

        #endregion

        #region SelectByMessageViewId

        /// <summary>
        /// Selects services that has messages in a specific message view
        /// </summary>
        /// <param name="messageViewId">Id of the message view which holds the shared services, best practice is to name Shared view with SERVICE.</param>
        /// <param name="includeDeleted">Flag to include deleted items</param>
        /// <param name="numberOfItems">Number of services that should be fetched, is mostly used together with paging (page parameter)</param>
        /// <param name="page">So you can fetch services in pages.</param>
        /// <param name="filter">Just to find what you're looking for</param>
        /// <param name="orderBy">So you can order the output</param>
        /// <param name="direction">Direction for all returned services</param>
        /// <param name="systemId">If you want to select services that belong to a specific System</param>
        /// <returns>List of services</returns>
        public IEnumerable<Service> SelectByMessageViewId(int messageViewId, bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null, Direction? direction = null, int? systemId = null)
        {
            // messageViewId is always sent; direction and systemId are sent only when they hold a
            // value.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            p.Add("@messageViewId", messageViewId);


            if (direction != null)
            {
                p.Add("@direction", direction);
            }

            if (systemId != null)
            {
                p.Add("@systemId", systemId);
            }

            // Without a type argument, C# overload rules bind this call to the local non-generic
            // QueryLight, which maps each row to a Service and its System split at SystemId.
            return QueryLight(p, "cnfg_Services_SelectByMessageViewId");
        }

        /// <summary>
        /// Mirrors the filters of SelectByMessageViewId without paging or ordering, so the count
        /// and the pages cover the same set of services.
        /// </summary>
        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? systemId)
        {
            var p = GetDefaultCountParameters(includeDeleted, filter);
            p.Add("@messageViewId", messageViewId);


            if (direction != null)
            {
                p.Add("@direction", direction);
            }

            if (systemId != null)
            {
                p.Add("@systemId", systemId);
            }

            return Count(p, "cnfg_Services_CountByMessageViewId");
        }

        #endregion

        #region SelectByIntegrationId

        /// <summary>
        ///  Selects all Services that uses this integration.
        /// </summary>
        /// <returns>Will be empty if nothing is found</returns>
        public List<Service> SelectByIntegrationId(int integrationId, bool includeDeleted = false)
        {
            // Goes through the local Query helper, so each service comes back with its System and
            // transport contracts, each with its end points and message types, all from one joined
            // row set.
            var p = new DynamicParameters();

            p.Add("@integrationId", integrationId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_Services_SelectByIntegrationId");
        }

        #endregion

        #region SelectByResourceId

        /// <summary>
        /// Selects all Services that uses this Resource.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns>A List of the Services. Will be null if nothing is found</returns>
        public List<Service> SelectByResourceId(int resourceId, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            p.Add("@resourceId", resourceId);
            p.Add("@includeDeleted", includeDeleted);

            // Uses the resource reader list. Its custom third reader attaches transport contracts
            // by service id, and then end points and message types by contract id, instead of
            // scanning every service.
            return QueryMultiSelect<Service>(p, "cnfg_Services_SelectByResourceId", GetDataToFetch_ForResources(), s => s.ServiceId.Value);
        }

        #endregion

        #region SelectLightByServiceIds

        /// <summary>
        /// Selects lightweight services by their IDs with bulk loading for performance.
        /// </summary>
        /// <param name="serviceIds">List of service IDs to fetch.</param>
        /// <param name="includeDeleted">Whether to include deleted services.</param>
        /// <returns>List of services with minimal metadata (Name, Direction, System only).</returns>
        /// <remarks>
        /// This method is optimized for bulk operations, avoiding N+1 queries.
        /// Uses table-valued parameters to pass multiple IDs in a single call.
        /// </remarks>
        public List<Service> SelectLightByServiceIds(List<int> serviceIds, bool includeDeleted = false)
        {
            // AddIdTable sends all ids in one table parameter, so a single procedure call serves
            // any number of ids.
            var p = new DynamicParameters();

            p.AddIdTable(serviceIds, "serviceIds");
            p.Add("@includeDeleted", includeDeleted);

            return QueryLight<Service>(p, "cnfg_Services_SelectLightByServiceIds");
        }

        #endregion

        #region Insert

        /// <summary>
        /// Inserts the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>Service.</returns>
        public Service Insert(Service service, Guid correlationId)
        {
            // The custom field and custom meta data repositories use this instance's connection
            // string and user, and their WithoutTransaction writes are called inside the scope
            // opened below.
            var c = new CustomFields(base.connectionString, base.currentUser);
            var m = new CustomMetaDatas(base.connectionString, base.currentUser);
            var p = CreateDefaultParameters(service, correlationId);

            Service newService;
            // All writes for the new service happen inside this TransactionScope. If any step
            // throws, Complete is never reached, and disposing the scope rolls the ambient
            // transaction back.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                //Get the service.ServiceId from db
                newService = QueryMultiSelect<Service>(p, "cnfg_Services_Insert", this.GetDataToFetch(), s => s.ServiceId.Value).Single();

                // Copies the generated id onto the caller's object because every helper below
                // reads service.ServiceId: transport contracts without an id are inserted under
                // it, and integration, relation and resource rows use it as their service key.
                // Single() above throws if the insert procedure returns no service or more than
                // one.
                service.ServiceId = newService.ServiceId;

                //Iterate Integrations
                this.InsertIntegrationsInService(service, null, correlationId);
                //Iterate ServiceRelations
                this.InsertServicesRelations(service, null, null, correlationId);
                //Iterate TransportContractsInService
                this.InsertOrUpdateTransportContractsInService(service, correlationId);
                //Iterate Custom fields
                c.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(service, null, correlationId);
                //Iterate CustomMetaData
                m.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(service, null, correlationId);
                //Resources
                this.InsertResourcesInService(service, null, correlationId);


                // Complete only marks the scope for commit; the commit itself happens when the
                // using block disposes the scope, which is before the reread below.
                ts.Complete();
            }

            // The reread runs after the scope has ended, so the caller gets the stored rows,
            // including anything the procedures filled in, rather than its own input object.
            return this.SelectById(newService.ServiceId.Value);
        }

        /// <summary>
        /// Updates the specified Service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>Service.</returns>
        public Service Update(Service service, Guid correlationId)
        {
            // These helper repositories read the stored state, and for custom fields and meta data
            // they also write the changes. They use the same connection string and user as this
            // instance.
            var i = new Integrations(base.connectionString, base.currentUser);
            var c = new CustomFields(base.connectionString, base.currentUser);
            var m = new CustomMetaDatas(base.connectionString, base.currentUser);
            var r = new Resources(base.connectionString, base.currentUser);

            var p = CreateDefaultParameters(service, correlationId);
            // The update reuses the insert parameters and adds the id and the deleted and active
            // flags, which the insert procedure never receives.
            p.Add("@serviceId", service.ServiceId);
            p.Add("@isDeleted", service.IsDeleted);
            p.Add("@isActive", service.IsActive);

            // The update works as a diff against the stored state: it reads the old links, removes
            // those the incoming service lacks, updates the service row, then adds those it newly
            // has. All of the reads happen inside the scope before any write.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                //Reread this to check timestamp
                var oldService = this.SelectById(service.ServiceId.Value);

                //Read current tables for data
                var oldIntegrations = i.SelectByServiceId(service.ServiceId.Value, true);
                // Relations are read twice, including deleted ones: once outside the service's
                // system (withinSystem false) and once within it. The delete and insert steps
                // compare against each list separately.
                var oldServiceRelations = this.SelectServiceRelations(service, false, true);
                var oldServiceRelationsWithinSystem = this.SelectServiceRelations(service, true, true);
                var oldCustomFields = c.SelectByServiceId(service.ServiceId.Value);
                var oldCustomMetaData = m.SelectByServiceId(service.ServiceId.Value);

                // oldResources stays null when the incoming service has no Resources list; both
                // resource steps are then skipped and the stored resource links are left
                // untouched. An empty list, by contrast, removes them all.
                List<Resource> oldResources = null;
                if (service.Resources != null)
                {
                    oldResources = r.SelectByServiceId(ResourceAccess.All, service.ServiceId.Value, -1, -1, true);
                }

                //Remove Integrations
                this.DeleteIntegrationsInService(service, oldIntegrations, correlationId);
                //Remove ServiceRelations
                this.DeleteServicesRelations(service, oldServiceRelations, oldServiceRelationsWithinSystem, correlationId);
                // Unlike the other old lists, the stored transport contracts come from oldService,
                // the reread at the top of the scope.
                this.DeleteTransportContractsInService(service, oldService.TransportContracts, correlationId);
                //Remove Custom fields
                c.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(service, oldCustomFields, correlationId);
                //Remove Custom meta data
                m.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(service, oldCustomMetaData, correlationId);
                // With stored resources 1, 2, 3 and incoming 2, 4, this step deletes the links to
                // 1 and 3, and the insert step below adds only 4.
                if (service.Resources != null)
                {
                    this.DeleteResourcesInService(service, oldResources, correlationId);
                }

                // The returned service is discarded, but Single() still throws if the procedure
                // yields no row or several. That exception leaves the scope incomplete before any
                // insert runs.
                QueryMultiSelect<Service>(p, "cnfg_Services_Update", this.GetDataToFetch(), s => s.ServiceId.Value).Single();

                //Iterate Integrations
                this.InsertIntegrationsInService(service, oldIntegrations, correlationId);
                //Iterate ServiceRelations
                this.InsertServicesRelations(service, oldServiceRelations, oldServiceRelationsWithinSystem, correlationId);
                //Iterate TransportContractsInService
                this.InsertOrUpdateTransportContractsInService(service, correlationId);
                //Iterate Custom fields
                c.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(service, oldCustomFields, correlationId);
                //Iterate CustomMetaData
                m.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(service, oldCustomMetaData, correlationId);
                //Resources
                if (service.Resources != null)
                {
                    this.InsertResourcesInService(service, oldResources, correlationId);
                }

                ts.Complete();
            }

            //Make new reread to get latest updated timestamp
            return this.SelectById(service.ServiceId.Value);
        }

        #region DefaultParameters

        /// <summary>
        /// Creates the default parameters.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>DynamicParameters.</returns>
        private DynamicParameters CreateDefaultParameters(Service service, Guid correlationId)
        {
            // Parameters shared by Insert and Update. A service without a System sends a null
            // @systemId, and Direction is sent as its integer value.
            var p = new DynamicParameters();

            p.Add("@name", service.Name);
            p.Add("@description", service.Description);
            p.Add("@webSite", service.WebSite);
            p.Add("@direction", (int)service.Direction);
            p.Add("@systemId", service.System?.SystemId);
            // @domainUser is the user given to the constructor; every write procedure this class
            // calls directly receives it together with the correlation id.
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            p.Add("@c4ContainerType", service.C4ContainerType);
            p.Add("@c4Technology", service.C4Technology);
            p.Add("@componentTypeId", service.ComponentTypeId);

            return p;
        }

        #endregion

        /// <summary>
        /// Selects the service relations.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="withinSystem">Relations within or outside System</param>
        /// <returns>List&lt;Service&gt;.</returns>
        public List<Service> SelectServiceRelations(Service service, bool? withinSystem, bool includeDeleted = true)
        {
            // Returns an empty list without querying when withinSystem is null, and also when the
            // direction is neither a send nor a receive kind.
            if (withinSystem == null)
            {
                return new List<Service>();
            }

            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@withinSystem", withinSystem);

            // The service's direction decides which parameter carries its id: a Receive or
            // TwoWayReceive service with id 7 sends @receiveServiceId 7, while Send or TwoWaySend
            // sends @sendServiceId instead.
            if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
            {
                p.Add("@receiveServiceId", service.ServiceId);
            }
            else if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
            {
                p.Add("@sendServiceId", service.ServiceId);
            }
            else
            {
                return new List<Service>();
            }

            // Query builds each related service with its System and transport contracts from the
            // joined rows.
            return Query(p, "cnfg_ServicesRelations_Select").ToList();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the specified Service.
        /// </summary>
        /// <param name="service">The Service.</param>
        public void Delete(Service service, Guid correlationId)
        {
            // Only the id, user and correlation id are sent, so what happens to the row and its
            // links is decided by the procedure. Restore below sends the same three values to its
            // own procedure.
            var p = new DynamicParameters();

            p.Add("@serviceId", service.ServiceId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Services_Delete");
        }

        #endregion

        #region Restore

        /// <summary>
        /// Restore the Service.
        /// </summary>
        /// <param name="service">The Service.</param>
        public void Restore(Service service, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@serviceId", service.ServiceId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Services_Restore");
        }

        #endregion

        #region SelectByKey

        /// <summary>
        /// Selects the by key.
        /// </summary>
        /// <param name="serviceId">The Service identifier.</param>
        /// <returns>Service.</returns>
        [Obsolete("Use SelectById", true)]
        public Service SelectByKey(int? serviceId)
        {
            // The Obsolete attribute with error set to true turns any call into a compile error.
            // If the method is reached anyway, a null serviceId throws InvalidOperationException
            // from Value.
            return this.SelectById(serviceId.Value);
        }

        /// <summary>
        /// Selects the by id.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <returns>Service DTO.</returns>
        public Service SelectById(int serviceId)
        {
            var p = new DynamicParameters();

            p.Add("@serviceId", serviceId);

            // FirstOrDefault gives null when the id is not found; the hydration step then returns
            // at once and null is passed back.
            var service = QueryMultiSelect<Service>(p, "cnfg_Services_SelectByKey", this.GetDataToFetch(), s => s.ServiceId.Value).FirstOrDefault();
            HydrateSystemComponentTypeIfMissing(service);

            return service;
        }

        /// <summary>
        /// Selects a Service by its unique name.
        /// </summary>
        /// <param name="name">Name of the Service.</param>
        /// <returns>Service if found; otherwise, null.</returns>
        /// <remarks>
        /// This method is primarily used when deserializing diagrams to resolve Service names
        /// back to their database IDs.
        /// </remarks>
        public Service SelectByName(string name)
        {
            var p = new DynamicParameters();

            p.Add("@name", name);

            // Same shape as SelectById but keyed by name; if several services were returned, only
            // the first merged one is kept.
            var service = QueryMultiSelect<Service>(p, "cnfg_Services_SelectByName", this.GetDataToFetch(), s => s.ServiceId.Value).FirstOrDefault();
            HydrateSystemComponentTypeIfMissing(service);

            return service;
        }

        /// <summary>
        /// Fills the System's component type fields when the read left its component type id, icon
        /// source and icon reference all empty. It loads the full System through the Systems
        /// repository and copies six fields from it. Each hydration costs one extra query, and a
        /// service with no System or no SystemId is returned untouched.
        /// </summary>
        private void HydrateSystemComponentTypeIfMissing(Service service)
        {
            if (service == null || service.System?.SystemId == null)
            {
                return;
            }

            // Hydration happens only when all three fields are empty; if any one is set, the
            // System counts as loaded and its other fields are left exactly as read.
            var needsHydration = service.System.ComponentTypeId == null
                && service.System.ComponentTypeIconSource == null
                && string.IsNullOrWhiteSpace(service.System.ComponentTypeIconReference);
            if (!needsHydration)
            {
                return;
            }

            // A new Systems repository is created for each hydration, using the same connection
            // string and user.
            var fullSystem = new Systems(base.connectionString, base.currentUser).SelectById(service.System.SystemId.Value);
            if (fullSystem == null)
            {
                // If the System cannot be found, the service keeps its partial System rather than
                // failing.
                return;
            }

            service.System.ComponentTypeId = fullSystem.ComponentTypeId;
            service.System.ComponentTypeName = fullSystem.ComponentTypeName;
            service.System.ComponentTypeIconSource = fullSystem.ComponentTypeIconSource;
            service.System.ComponentTypeIconReference = fullSystem.ComponentTypeIconReference;
            service.System.ComponentTypeDescription = fullSystem.ComponentTypeDescription;
            service.System.ComponentTypeCategory = fullSystem.ComponentTypeCategory;
        }

        #endregion

        #region SelectAllLight

        #region QueryData

        /// <summary>
        /// Messages the type reader.
        /// </summary>
        /// <param name="tpl">The template.</param>
        /// <param name="iD">The item dictionary.</param>
        /// <param name="g">The grid.</param>
        private void MessageTypeReader(QueryMultiSelectData<Service> tpl, Dictionary<int, Service> iD, Dapper.SqlMapper.GridReader g)
        {
            // Each row of this grid starts with a transport contract id, followed by a MessageType
            // split at MessageTypeId. Every row scans all loaded services and their contracts, and
            // the message type is added to each contract whose id matches. A contract's
            // MessageTypes list is created on first use.
            g.Read<int, MessageType, int>((transportContractId, mt) =>
            {
                foreach (var service in iD.Values)
                {
                    if (service.TransportContracts != null)
                    {
                        var transportContract = service.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);

                        if (transportContract != null)
                        {
                            if (transportContract.MessageTypes == null)
                            {
                                transportContract.MessageTypes = new List<MessageType>();
                            }

                            transportContract.MessageTypes.Add(mt);
                        }
                    }
                }

                // The mapper's return value is thrown away; Read needs a result type, and ToList
                // drives every row through the callback.
                return 1;
            }, "MessageTypeId", true).ToList();
        }

        /// <summary>
        /// Endpoints the reader.
        /// </summary>
        /// <param name="tpl">The template.</param>
        /// <param name="iD">The item dictionary.</param>
        /// <param name="g">The grid.</param>
        private void EndPointReader(QueryMultiSelectData<Service> tpl, Dictionary<int, Service> iD, Dapper.SqlMapper.GridReader g)
        {
            // Same pattern as MessageTypeReader, but for end points. Each row carries a contract
            // id, then the end point, its type and its log agent split at their id columns; the
            // type and agent are set on the end point before it is attached to each matching
            // contract.
            g.Read<int, EndPoint, EndPointType, LogAgent, int>((transportContractId, ep, ept, la) =>
                {
                    ep.EndPointType = ept;
                    ep.LogAgent = la;

                    foreach (var service in iD.Values)
                    {
                        if (service != null && service.TransportContracts != null)
                        {
                            var transportContract = service.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);

                            if (transportContract != null)
                            {
                                if (transportContract.EndPoints == null)
                                {
                                    transportContract.EndPoints = new List<EndPoint>();
                                }

                                transportContract.EndPoints.Add(ep);
                            }
                        }
                    }

                    return 1;
                }, "EndPointId,EndPointTypeId,LogAgentId", true).ToList();
        }

        #endregion

        /// <summary>
        /// Gets the data to fetch.
        /// </summary>
        /// <returns></returns>
        private List<QueryMultiSelectData<Service>> GetDataToFetch(bool withCustomMetaData = false)
        {
            // Both reader lists are built together on the first call and cached for the life of
            // this instance, so the null check on one field covers both. Dapper's GridReader hands
            // out result sets strictly in sequence, so the reader order must follow the order of
            // the procedures' result sets.
            if (_dataToFetch_withCustomMetaData == null)
            {
                this._dataToFetch_withCustomMetaData = this.MakeReadMethods<Service, Model.Config.System, TransportContract, EndPoint, MessageType, CustomMetaData>(
                    null, null, this.EndPointReader, this.MessageTypeReader, DefaultReadMethod_CustomMetaDataFilterResult<Service>).ToList();

                // Create a copy without CustomMetaDataFilterResult (last item)
                this._dataToFetch = this._dataToFetch_withCustomMetaData.Take(4).ToList();
            }

            // Take(4) keeps only the first four readers, so the custom meta data filter reader has
            // to stay last for the shorter list to drop it and nothing else.
            if (withCustomMetaData)
            {
                return _dataToFetch_withCustomMetaData;
            }
            else
            {
                return _dataToFetch;
            }
        }

        /// <summary>
        /// Gets the data to fetch_ for resources.
        /// </summary>
        /// <returns></returns>
        private List<QueryMultiSelectData<Service>> GetDataToFetch_ForResources()
        {
            // Cached once per instance like the other lists. Here the third reader replaces
            // EndPointReader and MessageTypeReader with one callback that reads three grids in a
            // fixed order.
            if (_dataToFetch_forResources != null)
            {
                return _dataToFetch_forResources;
            }

            // Inside the custom reader, contracts are read first and indexed by id in tcDict, so
            // the end point and message type grids can attach by lookup. tcDict is local to the
            // callback, so it starts empty on every query.
            this._dataToFetch_forResources = this.MakeReadMethods<Service, Model.Config.System, Integration, TransportContract>(
                                                    null,
                                                    null,
                                                    (tpl, itemDictionary, grid) =>
                                                    {
                                                        // Track TransportContracts for child lookups
                                                        var tcDict = new Dictionary<int, TransportContract>();

                                                        // Read TransportContracts and relate to Service
                                                        grid.Read<int, TransportContract, int>((serviceId, obj) =>
                                                        {
                                                            // The first column of each contract row is the
                                                            // owning service id. It must be a key of
                                                            // itemDictionary or the indexer throws
                                                            // KeyNotFoundException; the contract is then added
                                                            // to that service's TransportContracts.
                                                            itemDictionary[serviceId].TransportContracts.Add(obj);
                                                            // A later row with the same contract id overwrites
                                                            // this entry, so that last instance is the one that
                                                            // receives the end points and message types.
                                                            tcDict[obj.TransportContractId.Value] = obj;
                                                            return 1;
                                                        }, tpl.SplitOn).ToList();

                                                        // Read EndPoints and relate to TransportContract
                                                        grid.Read<int, EndPoint, EndPointType, LogAgent, int>((tcId, ep, ept, las) =>
                                                        {
                                                            // An end point row whose contract id was not in the
                                                            // contract grid throws KeyNotFoundException.
                                                            // EndPoints is created on the first end point of
                                                            // each contract.
                                                            var tc = tcDict[tcId];
                                                            if (tc.EndPoints == null) tc.EndPoints = new List<EndPoint>();
                                                            tc.EndPoints.Add(ep);
                                                            ep.EndPointType = ept;
                                                            ep.LogAgent = las;
                                                            return 1;
                                                        }, "EndPointId,EndPointTypeId,LogAgentId", true).ToList();

                                                        // Read MessageTypes and relate to TransportContract
                                                        grid.Read<int, MessageType, int>((tcId, mt) =>
                                                        {
                                                            // Message types attach through the same lookup, to
                                                            // the contract instance that was added to the
                                                            // service.
                                                            var tc = tcDict[tcId];
                                                            if (tc.MessageTypes == null) tc.MessageTypes = new List<MessageType>();
                                                            tc.MessageTypes.Add(mt);
                                                            return 1;
                                                        }, "MessageTypeId", true).ToList();
                                                    }
                                                    ).ToList();

            return _dataToFetch_forResources;
        }

        /// <summary>
        /// Queries the light.
        /// </summary>
        /// <param name="p">The parameters.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <returns>List&lt;Service&gt;.</returns>
        private List<Service> QueryLight(DynamicParameters p, string procedureName)
        {
            // Collapses the joined rows into one Service per run of equal ServiceId, keeping the
            // System from the first row of each run. Rows must be grouped by service: for ids 5,
            // 5, 8, 5 the result holds three services, 5, 8 and a second 5.
            Service current = null;
            var services = new List<Service>();

            using (var c = base.CreateConnection())
            {
                // splitOn SystemId starts the System object at that column; every column before it
                // maps to the Service.
                c.Query<Service, Model.Config.System, Service>(procedureName,
                        (s, sy) =>
                        {
                            if (current == null || current.ServiceId != s.ServiceId)
                            {
                                s.System = sy;
                                services.Add(s);
                                current = s;
                            }

                            return s;
                        },
                    param: p,
                    commandType: CommandType.StoredProcedure,
                    buffered: true,
                    splitOn: "SystemId");
            }

            return services;
        }

        /// <summary>
        /// Queries the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <returns>List&lt;Service&gt;.</returns>
        private List<Service> Query(DynamicParameters p, string procedureName)
        {
            // current and currentTransportContract carry state from row to row, and a new service
            // resets the contract pointer so a contract of the previous service is never reused.
            Service current = null;
            TransportContract currentTransportContract = null;
            var services = new List<Service>();

            using (var c = CreateConnection())
            {
                // Each row maps to seven objects split at the six id columns in order. When a row
                // has no contract, end point or message type, Dapper yields null for that part,
                // which the checks below rely on.
                c.Query<Service, Model.Config.System, TransportContract, EndPoint, EndPointType, LogAgent, MessageType, Service>(procedureName,
                        (s, sy, tc, e, ept, las, mt) =>
                        {
                            if (current == null || current.ServiceId != s.ServiceId)
                            {
                                // A new service gets a fresh contract list and takes its System
                                // from its first row; later rows of the same service only add
                                // children.
                                s.TransportContracts = new List<TransportContract>();
                                s.System = sy;
                                services.Add(s);
                                current = s;
                                currentTransportContract = null;
                            }

                            if (tc != null)
                            {
                                // A contract is added to the current service only when its id
                                // differs from the previous row's of that service, so contract rows
                                // must sit next to each other.
                                if (currentTransportContract == null || currentTransportContract.TransportContractId != tc.TransportContractId)
                                {
                                    // A new contract gets empty message type and end point lists,
                                    // replacing whatever the mapper left, so the duplicate checks
                                    // below start clean.
                                    tc.MessageTypes = new List<MessageType>();
                                    tc.EndPoints = new List<EndPoint>();
                                    currentTransportContract = tc;
                                    current.TransportContracts.Add(currentTransportContract);
                                }
                            }

                            // The join repeats rows, so duplicates are dropped by id: a contract
                            // with 2 end points and 3 message types arrives as 6 rows and ends
                            // with 2 end points and 3 message types. The checks rely on
                            // currentTransportContract being the contract of this row.
                            if (mt != null && !currentTransportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                            {
                                currentTransportContract.MessageTypes.Add(mt);
                            }

                            if (e != null && !currentTransportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                            {
                                // Type and log agent are attached only the first time an end point
                                // is seen; later rows for the same end point are ignored.
                                e.EndPointType = ept;
                                e.LogAgent = las;
                                currentTransportContract.EndPoints.Add(e);
                            }

                            return s;
                        },
                    param: p,
                    commandType: CommandType.StoredProcedure,
                    buffered: true,
                    splitOn: "SystemId,TransportContractId,EndPointId,EndPointTypeId,LogAgentId,MessageTypeId");
            }

            return services;
        }

        /// <summary>
        /// Deletes the integrations in service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="oldIntegrations">The old integrations.</param>
        private void DeleteIntegrationsInService(Service service, List<Integration> oldIntegrations, Guid correlationId)
        {
            // A null Integrations list is replaced with an empty one on the caller's object, so
            // every stored integration link is then removed.
            if (service.Integrations == null)
            {
                service.Integrations = new List<Integration>();
            }

            // For stored links A, B, C and incoming B, C, D, as matched by IntegrationComparer,
            // only A is deleted, with one procedure call per link.
            var forDelete = oldIntegrations.Except(service.Integrations, new IntegrationComparer()).ToList();

            foreach (var integration in forDelete)
            {
                var p = new DynamicParameters();

                p.Add("@integrationId", integration.IntegrationId);
                p.Add("@serviceId", service.ServiceId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ServicesInIntegrations_Delete");
            }
        }

        /// <summary>
        /// Inserts the integrations in service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="oldIntegrations">The old integrations.</param>
        private void InsertIntegrationsInService(Service service, List<Integration> oldIntegrations, Guid correlationId)
        {
            // Nothing is inserted for a null or empty list. Insert passes null for
            // oldIntegrations, so every listed integration is linked; in the Update example above,
            // only D is inserted.
            if (service.Integrations == null || service.Integrations.Count == 0)
            {
                return;
            }

            //In case there are no old integration set it to an empty list so that all integrations passed as param will be inserted.
            if (oldIntegrations == null)
            {
                oldIntegrations = new List<Integration>();
            }

            foreach (var integration in service.Integrations)
            {
                var p = new DynamicParameters();

                p.Add("@integrationId", integration.IntegrationId);
                p.Add("@serviceId", service.ServiceId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                //Only insert the ones that does not excist in  oldIntegration.
                if (!oldIntegrations.Contains(integration, new IntegrationComparer()))
                {
                    Execute(p, "cnfg_ServicesInIntegrations_Insert");
                }
            }
        }

        /// <summary>
        /// Deletes, through the TransportContracts repository, each stored contract that
        /// TransportContract_Id_Comparer does not find in the incoming list. A null incoming list
        /// becomes an empty one on the service, so every stored contract is deleted.
        /// </summary>
        private void DeleteTransportContractsInService(Service service, List<TransportContract> oldTransportContracts, Guid correlationId)
        {
            if (service.TransportContracts == null)
            {
                service.TransportContracts = new List<TransportContract>();
            }

            var forDelete = oldTransportContracts.Except<TransportContract>(service.TransportContracts, new Model.Config.Comparers.TransportContract_Id_Comparer()).ToList();

            var repository = new TransportContracts(base.connectionString, base.currentUser);
            foreach (var itemToDelete in forDelete)
            {
                repository.WithoutTransaction_Delete(itemToDelete, correlationId);
            }
        }

        /// <summary>
        /// Contracts with an id are updated and those without are inserted under service.ServiceId,
        /// which Insert has already set from the new row. A null or empty list writes nothing.
        /// </summary>
        private void InsertOrUpdateTransportContractsInService(Service service, Guid correlationId)
        {
            if (service.TransportContracts == null || service.TransportContracts.Count == 0)
            {
                return;
            }

            var repository = new TransportContracts(base.connectionString, base.currentUser);

            foreach (var itemToInsertOrUpdate in service.TransportContracts)
            {
                if (itemToInsertOrUpdate.TransportContractId.HasValue)
                {
                    repository.WithoutTransaction_Update(itemToInsertOrUpdate, correlationId);
                }
                else
                {
                    repository.WithoutTransaction_Insert(itemToInsertOrUpdate, correlationId, service.ServiceId);
                }
            }
        }

        /// <summary>
        /// Deletes the ServicesRelations for service.
        /// </summary>
        /// <param name="service">The service.</param>
        private void DeleteServicesRelations(Service service, List<Service> oldServiceRelations, List<Service> oldServiceRelationsWithinSystem, Guid correlationId)
        {
            ICollection<Service> c1;
            ICollection<Service> c2;

            // The direction decides which incoming collection is checked against which stored
            // list. For a Receive or TwoWayReceive service, inbound relations are compared with
            // the stored relations outside the system and outbound ones with those within it; send
            // kinds swap the two.
            if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
            {
                c1 = service.ServiceRelationsInbound;
                c2 = service.ServiceRelationsOutbound;
            }
            else if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
            {
                c1 = service.ServiceRelationsOutbound;
                c2 = service.ServiceRelationsInbound;
            }
            else
            {
                // With any other direction both incoming collections count as empty, so every
                // stored relation goes to deletion. If there is any, DeleteServiceRelationsInList
                // then throws on the first one.
                c1 = new List<Service>();
                c2 = new List<Service>();
            }

            // Except with Service_Id_Comparer yields the stored relations no longer listed. Both
            // chosen collections must be non-null, since Except throws ArgumentNullException on a
            // null argument.
            var forDelete = oldServiceRelations.Except<Service>(c1, new Model.Config.Comparers.Service_Id_Comparer()).ToList();
            this.DeleteServiceRelationsInList(service, false, forDelete, correlationId);

            var forDelete2 = oldServiceRelationsWithinSystem.Except<Service>(c2, new Model.Config.Comparers.Service_Id_Comparer()).ToList();
            this.DeleteServiceRelationsInList(service, true, forDelete2, correlationId);
        }

        /// <summary>
        /// Deletes the service relations in list.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="withinSystem">Flag if serviceRelationsTo Delete should be outside or within System</param>
        /// <param name="serviceRelationsToDelete">The service relations to delete.</param>
        private void DeleteServiceRelationsInList(Service service, bool withinSystem, List<Service> serviceRelationsToDelete, Guid correlationId)
        {
            // Each relation row is keyed by its send and receive ids. A Send service 10 removes
            // the relation 10→20 to service 20, while a Receive service 10 removes 20→10; the flag
            // selects within or outside the system.
            foreach (var serviceRelation in serviceRelationsToDelete)
            {
                int? serviceIdSend;
                int? serviceIdReceive;

                if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
                {
                    serviceIdSend = service.ServiceId;
                    serviceIdReceive = serviceRelation.ServiceId;
                }
                else if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
                {
                    serviceIdSend = serviceRelation.ServiceId;
                    serviceIdReceive = service.ServiceId;
                }
                else
                {
                    throw new Exception("Direction must be send or receive to be able to connect services");
                }

                var p = new DynamicParameters();
                p.Add("@sendServiceId", serviceIdSend);
                p.Add("@receiveServiceId", serviceIdReceive);
                p.Add("@withinSystem", withinSystem);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ServicesRelations_Delete");
            }
        }

        /// <summary>
        /// Inserts the ServicesRelations for service.
        /// </summary>
        /// <param name="service">The service.</param>
        private void InsertServicesRelations(Service service, List<Service> oldServiceRelations, List<Service> oldServiceRelationsWithinSystem, Guid correlationId)
        {
            ICollection<Service> c1;
            ICollection<Service> c2;

            // Unlike the delete path, the collections are chosen by the within-system flags rather
            // than by Direction. A service that is outbound within its system has its inbound
            // relations treated as cross-system and its outbound ones as within-system; an
            // inbound-within service is the reverse.
            if (service.IsOutboundWithinSystem == true)
            {
                c1 = service.ServiceRelationsInbound;
                c2 = service.ServiceRelationsOutbound;
            }
            else if (service.IsInboundWithinSystem == true)
            {
                c1 = service.ServiceRelationsOutbound;
                c2 = service.ServiceRelationsInbound;
            }
            else
            {
                // A service with neither flag true may have no relations at all; when both
                // collections are null or empty it just returns.
                if ((service.ServiceRelationsInbound != null && service.ServiceRelationsInbound.Count > 0)
                    || (service.ServiceRelationsOutbound != null && service.ServiceRelationsOutbound.Count > 0))
                {
                    throw new Exception("A Service with direction Unknown or None can't have any relations to other services");
                }
                return;
            }

            // TestServiceRelations runs on the service before any relation row is written.
            service.TestServiceRelations();

            // The old lists are passed by ref so that a null list can be replaced with an empty
            // one inside; the replacement reaches only this method's parameters, not the locals in
            // Update.
            this.InsertServiceRelationsInList(service, false, c1, ref oldServiceRelations, correlationId);
            this.InsertServiceRelationsInList(service, true, c2, ref oldServiceRelationsWithinSystem, correlationId);
        }

        /// <summary>
        /// Inserts the service relations in list.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="withinSystem">Flag if serviceRelations should be outside or within System</param>
        /// <param name="serviceRelations">The service relations.</param>
        /// <param name="oldServiceRelations">The old service relations.</param>
        private void InsertServiceRelationsInList(Service service, bool withinSystem, ICollection<Service> serviceRelations, ref List<Service> oldServiceRelations, Guid correlationId)
        {
            // Each relation is first turned into a send id and a receive id by one of four
            // branches. Each branch checks the pair's directions and throws on a mismatch, and a
            // row is inserted only after that and only when the relation is not already stored.
            if (serviceRelations == null || serviceRelations.Count == 0)
            {
                return;
            }

            //In case there are no old serviceRelations set it to an empty list so that all serviceRelations passed as param will be inserted.
            if (oldServiceRelations == null)
            {
                oldServiceRelations = new List<Service>();
            }

            foreach (var serviceRelation in serviceRelations)
            {
                int? serviceIdSend = null;
                int? serviceIdReceive = null;

                // Cross-system relation of a service that is not outbound within its system, where
                // the service must be the sender. Service 10 Send with relation 20 Receive gives
                // send 10, receive 20. TwoWaySend pairs only with TwoWayReceive, so Send with
                // TwoWayReceive throws.
                if (!withinSystem && service.IsOutboundWithinSystem == false) //Within BusinessArea
                {
                    if (service.Direction == Direction.Send && serviceRelation.Direction == Direction.Receive ||
                        service.Direction == Direction.TwoWaySend && serviceRelation.Direction == Direction.TwoWayReceive)
                    {
                        serviceIdSend = service.ServiceId;
                        serviceIdReceive = serviceRelation.ServiceId;
                    }
                    else
                    {
                        throw new Exception($"Service relation can not be setup in this way. Should be (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {service.Name} has direction {service.Direction} and target Service {serviceRelation.Name} has direction {serviceRelation.Direction}");
                    }
                }
                else if (!withinSystem && service.IsInboundWithinSystem == false)
                {
                    // Cross-system relation of a service that is not inbound within its system,
                    // where the service must be the receiver: relation 20 Send with service 10
                    // Receive gives send 20, receive 10.
                    if (serviceRelation.Direction == Direction.Send && service.Direction == Direction.Receive ||
                        serviceRelation.Direction == Direction.TwoWaySend && service.Direction == Direction.TwoWayReceive)
                    {
                        serviceIdSend = serviceRelation.ServiceId;
                        serviceIdReceive = service.ServiceId;
                    }
                    else
                    {
                        throw new Exception($"Service relation can not be setup in this way. Should be (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {serviceRelation.Name} has direction {serviceRelation.Direction} and target Service {service.Name} has direction {service.Direction}");
                    }
                }
                else if (withinSystem && service.IsOutboundWithinSystem == true)
                {
                    // Within-system relation of an outbound-within service: the service must be a
                    // receive kind and the relation a send kind, and the relation is stored as the
                    // sender.
                    if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
                    {
                        if (serviceRelation.Direction == Direction.Send || serviceRelation.Direction == Direction.TwoWaySend)
                        {
                            serviceIdSend = serviceRelation.ServiceId;
                            serviceIdReceive = service.ServiceId;
                        }
                        else
                        {
                            throw new Exception($"Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {service.Name} has direction {service.Direction} and target Service {serviceRelation.Name} has direction {serviceRelation.Direction}");
                        }
                    }
                    else
                    {
                        throw new Exception($"Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {service.Name} has direction {service.Direction} and target Service {serviceRelation.Name} has direction {serviceRelation.Direction}");
                    }
                }
                else if (withinSystem && service.IsInboundWithinSystem == true)
                {
                    // Within-system relation of an inbound-within service: the service must be a
                    // send kind and the relation a receive kind, with the service stored as the
                    // sender.
                    if (serviceRelation.Direction == Direction.Receive || serviceRelation.Direction == Direction.TwoWayReceive)
                    {
                        if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
                        {
                            serviceIdSend = service.ServiceId;
                            serviceIdReceive = serviceRelation.ServiceId;
                        }
                        else
                        {
                            throw new Exception($"Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {serviceRelation.Name} has direction {serviceRelation.Direction} and target Service {service.Name} has direction {service.Direction}");
                        }
                    }
                    else
                    {
                        throw new Exception($"Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {serviceRelation.Name} has direction {serviceRelation.Direction} and target Service {service.Name} has direction {service.Direction}");
                    }
                }

                // Ids stay null when no branch matched. One case is a cross-system relation where
                // neither flag is false; another is a service or relation whose ServiceId is null.
                if (!serviceIdSend.HasValue || !serviceIdReceive.HasValue)
                {
                    throw new Exception("Direction for related services can not be setup in this way!");
                }

                var p = new DynamicParameters();
                p.Add("@sendServiceId", serviceIdSend);
                p.Add("@receiveServiceId", serviceIdReceive);
                p.Add("@withinSystem", withinSystem);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                //Only insert the ones that does not excist in oldServiceRelations.
                if (!oldServiceRelations.Contains<IConfigItem>(serviceRelation, new Model.Config.Comparers.Service_Id_Comparer()))
                {
                    // The checks above run for every listed relation, so an already stored
                    // relation with mismatched directions still throws, even though no row would
                    // be written for it.
                    Execute(p, "cnfg_ServicesRelations_Insert");
                }
            }
        }

        /// <summary>
        /// Runs the given procedure once per resource with the resource id and the service id. A
        /// null or empty list does nothing, and a resource without an id throws
        /// InvalidOperationException from Value.
        /// </summary>
        private void DeleteOrInsertResourcesInService(string procedure, int serviceId, List<Resource> diff, Guid correlationId)
        {
            if (diff == null || diff.Count == 0)
            {
                return;
            }

            foreach (var resourceToManipulate in diff)
            {
                var p = new DynamicParameters();

                p.Add("@resourceId", resourceToManipulate.ResourceId.Value);
                p.Add("@serviceId", serviceId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, procedure);
            }
        }

        /// <summary>
        /// Deletes the resources in service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="oldResources">The old resources.</param>
        private void DeleteResourcesInService(Service service, List<Resource> oldResources, Guid correlationId)
        {
            // When the incoming list is set, only stored links missing from it are deleted. Update
            // calls this only when service.Resources is not null.
            List<Resource> diff = oldResources;

            if (service.Resources != null)
            {
                // Except over IConfigItem returns that interface type, so each result is cast back
                // to Resource.
                diff = oldResources.Except<IConfigItem>(service.Resources, new Model.Config.Comparers.Resource_Id_Comparer()).Select(r => (Resource)r).ToList();
            }

            this.DeleteOrInsertResourcesInService("cnfg_ResourcesInServices_Delete", service.ServiceId.Value, diff, correlationId);
        }

        /// <summary>
        /// Inserts the resources into service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="oldResources">The old resources.</param>
        private void InsertResourcesInService(Service service, List<Resource> oldResources, Guid correlationId)
        {
            // Insert passes null for oldResources, so every listed resource is linked; in Update
            // only resources missing from the stored list are added.
            List<Resource> diff = service.Resources;

            if (oldResources != null)
            {
                diff = service.Resources.Except<IConfigItem>(oldResources, new Model.Config.Comparers.Resource_Id_Comparer()).Select(r => (Resource)r).ToList();
            }

            this.DeleteOrInsertResourcesInService("cnfg_ResourcesInServices_Insert", service.ServiceId.Value, diff, correlationId);
        }

        #endregion

        #endregion

        /// <summary>
        /// These light lookups each send one key to their procedure and read through the base
        /// class's generic QueryLight.
        /// </summary>
        public List<Service> SelectLightByArticleId(int articleId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);

            return QueryLight<Service>(p, "cnfg_Services_SelectLightByArticleId");
        }

        public List<Service> SelectLightByEndPointId(int endPointId)
        {
            var p = new DynamicParameters();
            p.Add("@endPointId", endPointId);

            return QueryLight<Service>(p, "cnfg_Services_SelectLightByEndPointId");
        }

        public List<Service> SelectLightByMessageTypeId(int messageTypeId)
        {
            var p = new DynamicParameters();
            p.Add("@messageTypeId", messageTypeId);

            return QueryLight<Service>(p, "cnfg_Services_SelectLightByMessageTypeId");
        }

        /// <summary>
        /// Unlike the other light lookups, this maps rows to ServiceEndPointMatch rather than
        /// Service; the prefix string is passed through unchanged.
        /// </summary>
        public List<ServiceEndPointMatch> SelectLightByEndPointUriPrefix(string uriPrefix)
        {
            var p = new DynamicParameters();
            p.Add("@uriPrefix", uriPrefix);

            return QueryLight<ServiceEndPointMatch>(p, "cnfg_Services_SelectLightByEndPointUriPrefix");
        }
    }
}
