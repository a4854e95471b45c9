using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Handles all communication with the underlying datastore.
    /// Calls appropriate stored procedures with all necessary parameters.
    /// </summary>
    public class Systems : DataAccess
    {

        private List<QueryMultiSelectData<Model.Config.System>> _dataToFetch;
        private List<QueryMultiSelectData<Model.Config.System>> _dataToFetch_WithCustomMetaData;


        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">The Connection String for Gallerel.</param>
        /// <param name="currentUser">The current user Active Directory identity.</param>
        public Systems(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #endregion


        /// <summary>
        /// Get Systems matching criteria
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <returns>Systems matching criteria.</returns>
        public List<Model.Config.System> SelectAll(bool includeDeleted)
        {
            // Passing -1 for the item count and page means the same as the defaults of the full
            // overload, which sends no paging values of its own.
            return SelectAll(includeDeleted, -1, -1, "", "", null, false);
        }

        /// <summary>
        /// Get Systems matching criteria
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The current page.</param>
        /// <param name="filter">Free text searchparameter.</param>
        /// <param name="orderBy">What to sort by. Possible values: Name" | "Created" | "LastUpdated" | "VendorName" | "DateName" | "QUEUE" | "ADAPTER" | "DIRECTION" | "CLASS"</param>
        /// <param name="customMetaDataFilters">The Custom Meta Data filters.</param>
        /// <param name="matchNameOnly">If True, only match <paramref name="filter"/> query against Name.</param>
        /// <param name="componentTypeCategory">Component Type Category filter. Example Options "Unknown" | "TransformService" | "Queueing" | "EndpointCommunication" | "OrchestrationProxy" | "NishangoServer" | "EDI" | "EDIPartner" | "B2B" | "B2BPartner" | "BAMTracking" | "MessageFlow".</param>
        /// <param name="componentTypeId">Component Type Id filter. Example: 0-35.</param>
        /// <param name="c4Type">The C4 diagram element type filter (Person, Software System, Container). See <see cref="C4TypeHelper.C4TypeFilterAll"/>, <see cref="C4TypeHelper.C4TypeFilterSoftwareSystem"/>, <see cref="C4TypeHelper.C4TypeFilterContainer"/>.</param>
        /// <returns>Systems matching criteria.</returns>
        public List<Model.Config.System> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null,
            int? c4Type = null, List<int> tagIds = null)
        {
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // Add Custom Meta Data Filters
            TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters);

            // Custom filters
            p.Add("@matchNameOnly", matchNameOnly);
            p.Add("@componentTypeCategory", componentTypeCategory);
            p.Add("@componentTypeId", componentTypeId);
            p.Add("@c4Type", c4Type);
            AddTagIdsFilter(p, tagIds);

            // Only this query asks for the custom-metadata reader, matching the metadata filter
            // parameters added above.
            return QueryMultiSelect(p, "cnfg_Systems_SelectAll", GetDataToFetch(true), system => system.SystemId.Value);
        }


        /// <summary>
        /// Count all Systems.
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <param name="filter">Free text filter.</param>
        /// <returns>The number of Systems.</returns>
        public int CountByContracts(bool includeDeleted, string filter)
        {
            var p = GetDefaultCountParameters(includeDeleted,
                filter);
            return Count(p, "cnfg_Systems_CountByContracts");
        }

        /// <summary>
        /// Get Systems matching criteria
        /// </summary>
        /// <param name="includeDeletedContracts">True = also select Systems marked as deleted else false.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The current page.</param>
        /// <param name="filter">Free text searchparameter.</param>
        /// <param name="orderBy">What to sort by. Possible values: "Name" | "Created" | "LastUpdated" | "VendorName" | "DateName" | "QUEUE" | "ADAPTER" | "DIRECTION" | "CLASS"</param>
        /// <returns>Systems matching criteria.</returns>
        public List<Model.Config.System> SelectByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1,
            string filter = "", string orderBy = "")
        {
            var p = GetDefaultParameters(includeDeletedContracts, numberOfItems, page, filter, orderBy);

            // The light query returns the systems without the nested services, contracts and
            // endpoints that the multi-select variants load.
            return QueryLight<Model.Config.System>(p, "cnfg_Systems_SelectByContracts");
        }

        /// <summary>
        /// Count all Systems.
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <param name="filter">Free text filter.</param>
        /// <returns>The number of Systems.</returns>
        public int CountByServices(bool includeDeleted, string filter)
        {
            var p = GetDefaultCountParameters(includeDeleted,
                filter);
            return Count(p, "cnfg_Systems_CountByServices");
        }

        /// <summary>
        /// Get Systems and Services matching criteria
        /// </summary>
        /// <param name="includeDeletedServices">True = also select Systems marked as deleted else false.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The current page.</param>
        /// <param name="filter">Free text searchparameter.</param>
        /// <param name="orderBy">What to sort by. Possible values: "Name ASC" | "Name DESC" | "LastUpdated ASC" | "LastUpdated DESC" | "Direction ASC" | "Direction DESC" | "VendorName ASC" | "VendorName DESC" | "DateName ASC" | "DateName DESC" | "Queue ASC" | "Queue DESC" | "QUEUE DESC"</param>
        /// <returns>Systems matching criteria.</returns>
        public List<Model.Config.System> SelectByServices(bool includeDeletedServices, int numberOfItems = -1, int page = -1,
            string filter = "", string orderBy = "")
        {
            var p = GetDefaultParameters(includeDeletedServices, numberOfItems, page, filter, orderBy);

            return QueryLight<Model.Config.System>(p, "cnfg_Systems_SelectByServices");
        }

        /// <summary>
        /// Get Systems matching MessageView
        /// </summary>
        /// <param name="messageViewId">Value of MessageView.</param>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The current page.</param>
        /// <param name="filter">Free text searchparameter.</param>
        /// <param name="orderBy">What to sort by. Possible values: Name" | "Created" | "LastUpdated" | "VendorName" | "DateName" | "QUEUE" | "ADAPTER" | "DIRECTION" | "CLASS"</param>
        /// <returns>Systems matching criteria.</returns>
        public List<Model.Config.System> SelectByMessageViewId(int messageViewId, bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
        {
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            p.Add("@messageViewId", messageViewId);

            return QueryLight<Model.Config.System>(p, "cnfg_Systems_SelectByMessageViewId");
        }

        /// <summary>
        /// Count how many Systems correspond to MessageView.
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <param name="messageViewId">Correct MessageView value.</param>
        /// <param name="filter">Free text filter.</param>
        /// <returns>The number of Systems.</returns>
        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
        {
            var p = GetDefaultCountParameters(includeDeleted, filter);
            p.Add("@messageViewId", messageViewId);

            return Count(p, "cnfg_Systems_CountByMessageViewId");
        }

        /// <summary>
        /// Gets the System that corresponds to correct ServiceId.
        /// </summary>
        /// <param name="serviceId">The Id of the Service.</param>
        /// <returns>The System. Null if not matching.</returns>
        public Model.Config.System SelectByServiceId(int serviceId)
        {
            var p = new DynamicParameters();
            p.Add("@serviceId", serviceId);

            // This returns null when the service has no matching system.
            return Query(p, "cnfg_Systems_SelectByServiceId").FirstOrDefault();
        }

        /// <summary>
        /// Get Systems by Integration
        /// </summary>
        /// <param name="integrationId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<Model.Config.System> SelectByIntegrationId(int integrationId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@integrationId", integrationId);
            p.Add("@includeDeleted", includeDeleted);
            // The joined-row mapper is used here, so the procedure must return rows sorted as
            // Query expects.
            return Query(p, "cnfg_Systems_SelectByIntegrationId");
        }

        /// <summary>
        /// Saves a System.
        /// </summary>
        /// <param name="system">The System to save.</param>
        /// <param name="correlationId">To be able to group multiple actions as 1 serie.</param>
        /// <returns>Updated System.</returns>
        /// <remarks>Automatically sets the <see cref="IRepositoryItem.LastUpdatedBy" /> property.</remarks>
        public Model.Config.System Insert(Model.Config.System system, Guid correlationId)
        {
            var customFieldsDAL = new CustomFields(this.connectionString, this.currentUser);
            var customMetaDatasDAL = new CustomMetaDatas(this.connectionString, this.currentUser);

            var p = GetDefaultInsertUpdateParameters(system, correlationId);
            p.Add("@c4Type", system.C4Type);
            p.Add("@c4PersonRole", system.C4PersonRole);
            p.Add("@c4PositionHint", system.C4PositionHint);
            p.Add("@componentTypeId", system.ComponentTypeId);

            Model.Config.System newItem;

            // Custom fields and metadata are written in the same ambient transaction as the system
            // row, so a failure in either rolls back the new system too. The WithoutTransaction_
            // helpers are used because this scope already provides the transaction.
            using (var t = new TransactionScope(TransactionScopeOption.Required))
            {
                // Update Servicebus Central
                newItem = QueryMultiSelect(p, "cnfg_Systems_Insert", GetDataToFetch(), s => s.SystemId.Value).Single();

                // Update system SystemId
                system.SystemId = newItem.SystemId;

                // Insert CustomFields
                customFieldsDAL.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(system, null, correlationId);

                // Insert CustomMetaDatas
                customMetaDatasDAL.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(system, null, correlationId);

                t.Complete();
            }

            // The reload happens after the scope is disposed, so it reads the committed row,
            // including any values the procedure filled in, on its own connection.
            return SelectById(newItem.SystemId.Value);
        }

        /// <summary>
        /// Updates a System.
        /// </summary>
        /// <param name="system">The System to update.</param>
        /// <param name="correlationId">To be able to group multiple actions as 1 serie.</param>
        /// <returns>Updated System.</returns>
        /// <remarks>Automatically sets the <see cref="IRepositoryItem.LastUpdatedBy" /> property.</remarks>
        public Model.Config.System Update(Model.Config.System system, Guid correlationId)
        {
            var customFieldsDAL = new CustomFields(this.connectionString, this.currentUser);
            var customMetaDatasDAL = new CustomMetaDatas(this.connectionString, this.currentUser);

            var p = GetDefaultInsertUpdateParameters(system, correlationId, true);
            p.Add("@systemId", system.SystemId);
            p.Add("@c4Type", system.C4Type);
            p.Add("@c4PersonRole", system.C4PersonRole);
            p.Add("@c4PositionHint", system.C4PositionHint);
            p.Add("@componentTypeId", system.ComponentTypeId);

            using (var t = new TransactionScope(TransactionScopeOption.Required))
            {
                // Select CustomFields
                var serverCustomFields = customFieldsDAL.SelectBySystemId(system.SystemId.Value);

                // Select CustomMetaDatas
                var serverCustomMetaDatas = customMetaDatasDAL.SelectBySystemId(system.SystemId.Value);

                // Delete CustomFields
                customFieldsDAL.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(system, serverCustomFields, correlationId);

                // Delete CustomMetaDatas
                customMetaDatasDAL.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(system, serverCustomMetaDatas, correlationId);

                // Update Servicebus Central
                QueryMultiSelect(p, "cnfg_Systems_Update", GetDataToFetch(), s => s.SystemId.Value).Single();

                // Insert CustomFields
                customFieldsDAL.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(system, serverCustomFields, correlationId);

                // Insert CustomMetaDatas
                customMetaDatasDAL.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(system, serverCustomMetaDatas, correlationId);

                t.Complete();
            }

            // The reload is outside the transaction, so the caller gets the committed state rather
            // than the object that was passed in.
            return SelectById(system.SystemId.Value);
        }

        /// <summary>
        /// Count all Systems matching criteria.
        /// </summary>
        /// <param name="includeDeleted">True = also select Systems marked as deleted else false.</param>
        /// <returns>The number of Systems.</returns>
        public int CountAll(bool includeDeleted, string filter = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null,
            int? c4Type = null, List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);

            // Add Custom Meta Data Filters
            TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters);

            // These filters mirror SelectAll, so a count taken with the same arguments matches the
            // rows that SelectAll pages through.
            p.Add("@matchNameOnly", matchNameOnly);
            p.Add("@componentTypeCategory", componentTypeCategory);
            p.Add("@componentTypeId", componentTypeId);
            p.Add("@c4Type", c4Type);
            AddTagIdsFilter(p, tagIds);

            return Count(p, "cnfg_Systems_CountAll");
        }

        /// <summary>
        /// Deletes a System.
        /// </summary>
        /// <param name="system">The System to delete.</param>
        /// <param name="correlationId">To be able to group multiple actions as 1 serie.</param>
        public void Delete(Model.Config.System system, Guid correlationId)
        {
            var p = new DynamicParameters();
            // Delete and Restore only pass the id, the acting user and the correlation id. What
            // "deleted" means is decided by the procedure, and the includeDeleted flags elsewhere
            // indicate that deleted rows can still be selected.
            p.Add("@systemId", system.SystemId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Systems_Delete");
        }

        /// <summary>
        /// Restores a System.
        /// </summary>
        /// <param name="system">The System to restore.</param>
        /// <param name="correlationId">To be able to group multiple actions as 1 serie.</param>
        public void Restore(Model.Config.System system, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@systemId", system.SystemId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Systems_Restore");
        }

        /// <summary>
        /// Get system by Id
        /// </summary>
        /// <param name="systemId">SystemId value</param>
        /// <returns>The system</returns>
        [Obsolete("Use SelectById", true)]
        public Model.Config.System SelectByKey(int systemId)
        {
            return SelectById(systemId);
        }


        /// <summary>
        /// Get item by Id.
        /// </summary>
        /// <param name="systemId"></param>
        /// <returns>Filled item.</returns>
        public virtual Model.Config.System SelectById(int systemId)
        {
            var p = new DynamicParameters();
            p.Add("@systemId", systemId);

            // FirstOrDefault gives null when no system has this id.
            return QueryMultiSelect(p, "cnfg_Systems_SelectByKey", GetDataToFetch(), s => s.SystemId.Value).FirstOrDefault();
        }

        /// <summary>
         /// Get Systems matching criteria
         /// </summary>
         /// <param name="name">The Systems name.</param>
         /// <returns>Systems matching criteria.</returns>
        public Model.Config.System SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);

            // This returns the first system returned for the name, or null when none matches.
            return QueryMultiSelect(p, "cnfg_Systems_SelectByName", GetDataToFetch(), s => s.SystemId.Value).FirstOrDefault();
        }


        private List<Model.Config.System> Query(DynamicParameters p, string procedureName)
        {
            Model.Config.System current = null;
            var systems = new List<Model.Config.System>();
            Model.Config.Service currentService = null;
            Model.Config.TransportContract currentTransportContract = null;

            using (var conn = CreateConnection())
            {
                // Dapper splits each joined row at the column names given in splitOn, in order.
                // The procedure's column order must therefore be System, ServiceId,
                // TransportContractId, MessageTypeId, EndPointId.
                conn.Query<Model.Config.System, Model.Config.Service, Model.Config.TransportContract,
                    Model.Config.MessageType, Model.Config.EndPoint, Model.Config.System>(procedureName,
                    (sy, s, tc, mt, e) =>
                    {
                        // Grouping only compares against the previous row's system. Rows must
                        // arrive sorted by SystemId, or one system would be added to the list once
                        // for each separate run of its rows.
                        if (current == null || current.SystemId != sy.SystemId)
                        {
                            sy.CustomFields = new List<CustomField>();

                            sy.Services = new List<Model.Config.Service>();

                            systems.Add(sy);
                            current = sy;
                        }

                        // Services are checked against every service already on the current
                        // system, so repeated service rows are dropped. currentService only
                        // changes when a new service first appears.
                        if (s != null && current.Services.All(s2 => s2.ServiceId != s.ServiceId))
                        {
                            s.TransportContracts = new List<TransportContract>();

                            currentService = s;
                            current.Services.Add(currentService);
                        }

                        if (tc != null)
                        {
                            // Transport contracts are compared only with the previous contract, so
                            // their rows must be contiguous. A contract is added to the most
                            // recently added service, not looked up by the row's ServiceId.
                            if (currentTransportContract == null ||
                                currentTransportContract.TransportContractId != tc.TransportContractId)
                            {
                                tc.MessageTypes = new List<MessageType>();
                                tc.EndPoints = new List<EndPoint>();

                                currentTransportContract = tc;
                                currentService.TransportContracts.Add(currentTransportContract);
                            }
                        }

                        // Message types and endpoints attach to the last seen contract and are
                        // de-duplicated by id. The join repeats them once for every combination
                        // with the other child rows.
                        if (mt != null)
                            if (
                                !currentTransportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                                currentTransportContract.MessageTypes.Add(mt);

                        if (e != null)
                            if (!currentTransportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                                currentTransportContract.EndPoints.Add(e);

                        // The mapped return value is not used. The result is the systems list
                        // built up in the closure.
                        return current;
                    }, p, splitOn: "ServiceId,TransportContractId,MessageTypeId,EndPointId",
                        commandType: CommandType.StoredProcedure);
            }

            return systems;
        }

        /// <summary>
        /// Both lists are built once per instance on first use and then reused. The full list ends
        /// with the custom-metadata filter reader, which only SelectAll asks for. Its procedure
        /// takes the metadata filter parameters and returns that extra result set.
        /// </summary>
        private List<QueryMultiSelectData<Model.Config.System>> GetDataToFetch(bool includeCustomMetaData = false)
        {
            if (_dataToFetch == null)
            {
                // The reader order must match the order of the result sets the procedures return:
                // transport contracts, then message types, then endpoints, then custom metadata.
                _dataToFetch_WithCustomMetaData = 
                    MakeReadMethods<Model.Config.System, Model.Config.Service, Model.Config.TransportContract, Model.Config.MessageType, Model.Config.EndPoint, CustomMetaData>(
                    null,
                    TransportContractReader,
                    MessageTypeReader,
                    EndPointReader,
                    // Custom Meta Data Filters Sorting
                    DefaultReadMethod_CustomMetaDataFilterResult<Model.Config.System>
                        );

                // The first four readers are kept, so the custom-metadata reader is left out for
                // procedures that do not return that result set. This count must follow the order
                // of the readers passed above.
                _dataToFetch = _dataToFetch_WithCustomMetaData
                    .Take(4).ToList();

            }

            if (includeCustomMetaData) return _dataToFetch_WithCustomMetaData;

            return _dataToFetch;
        }

    

        /// <summary>
        /// This reads a result set in which each row starts with the owning ServiceId. Every loaded
        /// system is scanned, so a service id that appears under several systems gets the contract
        /// added to each of them.
        /// </summary>
        private void TransportContractReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, SqlMapper.GridReader g)
        {
            // COLUMN 2 - Select TransportContracts
            g.Read<int, Model.Config.TransportContract, int>(
                (serviceId, tc) =>
                {
                    foreach (var system in iD.Values)
                    {
                        var serv = system.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);

                        if (serv != null)
                        {
                            if (serv.TransportContracts == null)
                            {
                                serv.TransportContracts = new List<TransportContract>();
                            }

                            serv.TransportContracts.Add(tc);
                        }
                    }
                    // A dummy value is returned because only the side effect of attaching the
                    // contract matters. ToList() forces every row to be read before the next
                    // result set is requested.
                    return 1;
                }, "TransportContractId", true).ToList();
        }

        /// <summary>
        /// Rows are keyed by TransportContractId, and all services of all loaded systems are
        /// searched. Lists that are null are created on first use.
        /// </summary>
        private void MessageTypeReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, SqlMapper.GridReader g)
        {
            // COLUMN 3 - Select MessageTypes
            g.Read<int, Model.Config.MessageType, int>(
                (transportContractId, mt) =>
                {
                    foreach (var system in iD.Values)
                    {
                        if (system.Services != null)
                        {
                            foreach (var service in system.Services)
                            {
                                if (service.TransportContracts != null)
                                {
                                    var tc =
                                        service.TransportContracts.FirstOrDefault(
                                            t => t.TransportContractId == transportContractId);

                                    if (tc != null)
                                    {
                                        if (tc.MessageTypes == null)
                                        {
                                            tc.MessageTypes = new List<MessageType>();
                                        }

                                        tc.MessageTypes.Add(mt);
                                    }
                                }
                            }
                        }
                    }
                    return 1;
                }, "MessageTypeId", true).ToList();
        }

        /// <summary>
        /// This works the same way as MessageTypeReader but for endpoints. Null services are also
        /// skipped here.
        /// </summary>
        private void EndPointReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, SqlMapper.GridReader g)
        {
            // COLUMN 4 - Select EndPoints
            g.Read<int, Model.Config.EndPoint, int>(
                (transportContractId, ep) =>
                {
                    foreach (var system in iD.Values)
                    {
                        if (system.Services != null)
                        {
                            foreach (var service in system.Services.Where(service => service != null))
                            {
                                if (service.TransportContracts != null)
                                {
                                    var tc =
                                        service.TransportContracts.FirstOrDefault(
                                            t => t.TransportContractId == transportContractId);

                                    if (tc != null)
                                    {
                                        if (tc.EndPoints == null)
                                        {
                                            tc.EndPoints = new List<EndPoint>();
                                        }

                                        tc.EndPoints.Add(ep);
                                    }
                                }
                            }
                        }
                    }
                    return 1;
                }, "EndPointId", true).ToList();
        }

        public List<Model.Config.System> SelectLightByArticleId(int articleId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);

            return QueryLight<Model.Config.System>(p, "cnfg_Systems_SelectLightByArticleId");
        }
    }
}
