/*
 * Reads and writes transport contracts through stored procedures, using Dapper on connections
 * supplied by the base DataAccess class. Every read goes through the private Query helper, which
 * folds joined rows into one contract object per contract id, carrying its service, contract, end
 * points and message types. Insert, Update and Delete each wrap a WithoutTransaction_ variant in a
 * TransactionScope, so the main row and its link rows commit or roll back together. Updates
 * compare the stored end points and message types with the ones passed in, delete the links that
 * were removed and insert the new ones, then reload the contract.
 */
using Dapper;
using Gallerel.Libraries.Common.Sql.DAL.Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using DC = Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Handle Transport Contract related information
    /// </summary>
    public class TransportContracts : DataAccess
    {
        public TransportContracts(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Get transport contract by contract ID.
        /// </summary>
        /// <param name="contractId">The contract identifier.</param>
        /// <returns>The Transport Contract</returns>
        public DC.TransportContract SelectByContractId(int contractId)
        {
            var p = new DynamicParameters();
            p.Add("@contractId", contractId);
            // Returns null when the procedure yields no row; with several rows only the first
            // merged contract is kept.
            return Query(p, "cnfg_TransportContracts_SelectByContractId").FirstOrDefault();
        }

        /// <summary>
        /// Select all Transport Contracts connected to Service
        /// </summary>
        /// <param name="serviceId">The Service id</param>
        /// <returns>List of Transport Contracts</returns>
        public List<DC.TransportContract> SelectByServiceId(int serviceId)
        {
            var p = new DynamicParameters();
            p.Add("@serviceId", serviceId);
            return Query(p, "cnfg_TransportContracts_SelectByServiceId");
        }

        /// <summary>
        /// Returns an empty list when nothing matches, since Query always returns a list.
        /// </summary>
        public List<DC.TransportContract> SelectByMessageTypeIdAndEndPointId(int messageTypeId, int endPointId)
        {
            var p = new DynamicParameters();
            p.Add("@messageTypeId", messageTypeId);
            p.Add("@endPointId", endPointId);
            return Query(p, "cnfg_TransportContracts_SelectByMessageTypeIdAndEndPointId");
        }

        /// <summary>
        /// Content rows of the transport contracts the given applications, services and channels own;
        /// each id list goes as a table-valued parameter.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<List<TransportContractContentRow>> SelectContentByOwnersAsync(List<int> applicationIds, List<int> serviceIds, List<int> channelIds)
        {
            // Each id list goes through the AddIdTable extension under the parameter names the
            // procedure expects, and rows map directly onto TransportContractContentRow without
            // the multi-mapping used by Query.
            var p = new DynamicParameters();
            p.AddIdTable(applicationIds, "applicationIds");
            p.AddIdTable(serviceIds, "serviceIds");
            p.AddIdTable(channelIds, "channelIds");
            return await QueryAsync<TransportContractContentRow>(p, "cnfg_TransportContracts_SelectContentByOwners");
        }

        /// <summary>
        /// Insert Transport Contract
        /// <para>This method will automatically load already inserted end points into transported end point.</para>
        /// </summary>
        /// <param name="transportContract">The Transport Contract.</param>
        /// <param name="correlationId">The correlation id used for tracking an auditing purpose.</param>
        public DC.TransportContract Insert(DC.TransportContract transportContract, Guid correlationId)
        {
            // Without Complete the scope is disposed uncommitted, so an exception in any procedure
            // call rolls back the contract row and every link inserted with it.
            using var transaction = new TransactionScope();
            var result = WithoutTransaction_Insert(transportContract, correlationId);
            transaction.Complete();
            return result;
        }

        /// <summary>
        /// Opens no scope of its own, so its calls join the ambient transaction of the caller; the
        /// optional serviceId lets a caller attach the contract to a service that is not set on the
        /// object.
        /// </summary>
        internal DC.TransportContract WithoutTransaction_Insert(DC.TransportContract transportContract, Guid correlationId, int? serviceId = null)
        {
            var p = CreateDefaultParameters(transportContract, correlationId);

            // An explicit serviceId wins over transportContract.Service; if both are missing the
            // procedure receives null.
            p.Add("@serviceId", serviceId ?? transportContract.Service?.ServiceId);
            var newTransportContract = Query(p, "cnfg_TransportContracts_Insert").FirstOrDefault();

            // The new id is copied onto the passed object because the link inserts read
            // transportContract.TransportContractId; passing null as the old lists makes every
            // listed end point and message type get inserted.
            if (newTransportContract != null)
            {
                transportContract.TransportContractId = newTransportContract.TransportContractId;

                InsertEndPointsInTransportContract(transportContract, null, correlationId);
                InsertMessageTypesInTransportContract(transportContract, null, correlationId);
            }

            // Reloads the contract so the caller gets the stored state with its joined service,
            // contract and links rather than the input object.
            return SelectById(newTransportContract.TransportContractId.Value);
        }

        public DC.TransportContract Update(DC.TransportContract transportContract, Guid correlationId)
        {
            // Same pattern as Insert: the scope commits only if the update and all link changes
            // finish.
            using var transaction = new TransactionScope();
            var result = WithoutTransaction_Update(transportContract, correlationId);
            transaction.Complete();
            return result;
        }

        /// <summary>
        /// Expects TransportContractId to have a value; .Value throws InvalidOperationException
        /// otherwise.
        /// </summary>
        internal DC.TransportContract WithoutTransaction_Update(DC.TransportContract transportContract, Guid correlationId)
        {
            var p = CreateDefaultParameters(transportContract, correlationId);
            p.Add("@transportContractId", transportContract.TransportContractId.Value);
            p.Add("@correlationId", correlationId);

            // The row returned by the update procedure is taken as the state before the change;
            // First throws if the procedure returns nothing.
            var oldTransportContract = Query(p, "cnfg_TransportContracts_Update").First();

            // In/Out endPoints and Message Types
            var oldEndPoints = oldTransportContract.EndPoints;
            // Deletes run before inserts for each link kind. Example: stored end points {1,2,3}
            // and passed {2,4} delete links 1 and 3, then insert only 4, because 2 already exists.
            DeleteEndPointsInTransportContract(transportContract, oldEndPoints, correlationId);
            InsertEndPointsInTransportContract(transportContract, oldEndPoints, correlationId);

            // Query always gives a loaded contract non-null lists, so these old lists are never
            // null here.
            var oldMessageTypes = oldTransportContract.MessageTypes;
            DeleteMessageTypesInTransportContract(transportContract, oldMessageTypes, correlationId);
            InsertMessageTypesInTransportContract(transportContract, oldMessageTypes, correlationId);

            return SelectById(transportContract.TransportContractId.Value);
        }

        /// <summary>
        /// Holds the parameters shared by the insert and update procedures; callers add the id
        /// parameters themselves.
        /// </summary>
        private DynamicParameters CreateDefaultParameters(DC.TransportContract transportContract, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", transportContract.Name);
            p.Add("@description", transportContract.Description);
            p.Add("@webSite", transportContract.WebSite);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            return p;
        }

        public void Delete(DC.TransportContract transportContract, Guid correlationId)
        {
            // Commits only when the delete procedure returns without an exception.
            using var transaction = new TransactionScope();
            WithoutTransaction_Delete(transportContract, correlationId);
            transaction.Complete();
        }

        /// <summary>
        /// Sends only the id, user and correlation id; removing any link rows is left to the
        /// procedure.
        /// </summary>
        internal void WithoutTransaction_Delete(DC.TransportContract transportContract, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@transportContractId", transportContract.TransportContractId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_TransportContracts_Delete");
        }

        /// <summary>
        /// Get transport contract by ID.
        /// </summary>
        /// <param name="transportContractId">The transport contract identifier.</param>
        /// <returns>The Transport Contract</returns>
        public DC.TransportContract SelectById(int transportContractId)
        {
            // Used by Insert and Update to return the stored state after a write.
            var p = new DynamicParameters();
            p.Add("@transportContractId", transportContractId);
            return Query(p, "cnfg_TransportContracts_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Get transport contract by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The Transport Contract</returns>
        public DC.TransportContract SelectByName(string name)
        {
            // Returns null when no contract has that name.
            var p = new DynamicParameters();
            p.Add("@name", name);
            return Query(p, "cnfg_TransportContracts_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// Run stored procedure with given parameters.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="procedureName"></param>
        /// <returns>List with config items</returns>
        private List<DC.TransportContract> Query(DynamicParameters p, string procedureName)
        {
            // Holds the contract being filled across callback calls; a new row only starts a new
            // contract when its id differs from this one.
            DC.TransportContract transportContract = null;

            var transportContracts = new List<DC.TransportContract>();

            using var connection = CreateConnection();
            var sqlConnection = AsSqlConnection(connection);
            // The callback runs once per result row. The splitOn columns mark where each of the
            // nine mapped types starts, and SystemId appears twice because the service and the
            // contract each carry their own system.
            sqlConnection.Query<
                DC.TransportContract,
                DC.Service,
                DC.System,
                DC.Contract,
                DC.System,
                DC.EndPoint,
                DC.EndPointType,
                DC.LogAgent,
                DC.MessageType,
                DC.TransportContract>
                (procedureName,
                (tc, s, ssy, c, csy, e, ept, las, mt) =>
                {
                    // Merging only compares with the previous row, so rows of one contract must
                    // come back next to each other; otherwise the same contract is added to the
                    // list more than once.
                    if (transportContract == null || transportContract.TransportContractId != tc.TransportContractId)
                    {
                        // Fresh lists are set before any end point or message type is added, so
                        // each contract in the result has non-null, possibly empty, lists.
                        tc.EndPoints = new List<DC.EndPoint>();
                        tc.MessageTypes = new List<DC.MessageType>();

                        // A null service or contract means the row joined none; the matching
                        // system is attached only when its owner exists.
                        if (s != null)
                        {
                            s.System = ssy;
                            tc.Service = s;
                        }

                        if (c != null)
                        {
                            c.System = csy;
                            tc.Contract = c;
                        }

                        transportContracts.Add(tc);
                        transportContract = tc;
                    }

                    // The join repeats each end point once per message type, and the reverse, so
                    // the id checks keep each end point and message type once per contract.
                    if (e != null && !transportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                    {
                        e.EndPointType = ept;
                        e.LogAgent = las;
                        transportContract.EndPoints.Add(e);
                    }

                    if (mt != null && !transportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                    {
                        transportContract.MessageTypes.Add(mt);
                    }

                    // The mapped return value is unused; the result is built in transportContracts
                    // instead.
                    return tc;
                },
                param: p,
                commandType: CommandType.StoredProcedure,
                splitOn: "ServiceId,SystemId,ContractId,SystemId,EndPointId,EndPointTypeId,LogAgentId,MessageTypeId"
            );

            // Empty when the procedure returns no rows.
            return transportContracts;
        }

        /// <summary>
        /// A null EndPoints on the passed contract is replaced by an empty list, so every stored
        /// end point link is then deleted.
        /// </summary>
        private void DeleteEndPointsInTransportContract(DC.TransportContract transportContract, List<DC.EndPoint> oldEndPoints, Guid correlationId)
        {
            if (transportContract.EndPoints == null)
            {
                transportContract.EndPoints = new List<DC.EndPoint>();
            }

            // Delete removed end points
            var deletedEndPoints = oldEndPoints.Except<EndPoint>(transportContract.EndPoints, new EndPoint_Id_Comparer()).ToList();

            // Except compares by id through EndPoint_Id_Comparer and yields distinct entries, so
            // each removed end point is deleted once.
            foreach (var endPoint in deletedEndPoints)
            {
                var p = new DynamicParameters();
                p.Add("@endPointId", endPoint.EndPointId);
                p.Add("@transportContractId", transportContract.TransportContractId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_EndPointsInTransportContracts_Delete");
            }
        }

        /// <summary>
        /// As with end points, a null MessageTypes list is replaced by an empty one, which removes
        /// every stored message type link.
        /// </summary>
        private void DeleteMessageTypesInTransportContract(DC.TransportContract transportContract, IList<DC.MessageType> oldMessageTypes, Guid correlationId)
        {
            if (transportContract.MessageTypes == null)
            {
                transportContract.MessageTypes = new List<DC.MessageType>();
            }


            // Delete removed message types
            var deletedMessageTypes = oldMessageTypes.Except<MessageType>(transportContract.MessageTypes, new MessageType_Id_Comparer()).ToList();

            // Except yields distinct ids, so each removed message type link is deleted once.
            foreach (var messageType in deletedMessageTypes)
            {
                var p = new DynamicParameters();
                p.Add("@messageTypeId", messageType.MessageTypeId);
                p.Add("@transportContractId", transportContract.TransportContractId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_MessageTypesInTransportContracts_Delete");
            }
        }

        /// <summary>
        /// A null or empty list inserts nothing, so on update these links are left as the delete
        /// step left them.
        /// </summary>
        private void InsertEndPointsInTransportContract(DC.TransportContract transportContract, List<DC.EndPoint> oldEndPoints, Guid correlationId)
        {
            if (transportContract.EndPoints == null || transportContract.EndPoints.Count == 0)
            {
                return;
            }

            // On the insert path no old list exists, so an empty one makes every end point count
            // as new.
            if (oldEndPoints == null)
            {
                oldEndPoints = new List<DC.EndPoint>();
            }

            // Insert new end points
            foreach (var endPoint in transportContract.EndPoints)
            {
                var p = new DynamicParameters();
                p.Add("@endPointId", endPoint.EndPointId);
                p.Add("@transportContractId", transportContract.TransportContractId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Only ids missing from the stored list get a link; a duplicate id in the passed
                // list is sent to the procedure twice.
                if (!oldEndPoints.Contains(endPoint, new EndPoint_Id_Comparer()))
                {
                    Execute(p, "cnfg_EndPointsInTransportContracts_Insert");
                }
            }
        }

        /// <summary>
        /// Returns early on a null or empty list, like the end point version.
        /// </summary>
        private void InsertMessageTypesInTransportContract(DC.TransportContract transportContract, List<DC.MessageType> oldMessageTypes, Guid correlationId)
        {
            if (transportContract.MessageTypes == null || transportContract.MessageTypes.Count == 0)
            {
                return;
            }

            if (oldMessageTypes == null)
            {
                oldMessageTypes = new List<DC.MessageType>();
            }

            // Insert new message types
            foreach (var messageType in transportContract.MessageTypes)
            {
                var p = new DynamicParameters();
                p.Add("@messageTypeId", messageType.MessageTypeId);
                p.Add("@transportContractId", transportContract.TransportContractId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Links are inserted only for message type ids not already stored; repeated ids in
                // the passed list each cause a separate insert call.
                if (!oldMessageTypes.Contains(messageType, new MessageType_Id_Comparer()))
                {
                    Execute(p, "cnfg_MessageTypesInTransportContracts_Insert");
                }
            }
        }
    }
}
