/*
 * Reads and writes endpoint records through stored procedures. List queries come back in one of
 * two ways. One is the base class's multi-result reader, which fills in the type, log agent,
 * default message type, custom metadata and tags from separate result sets keyed by EndPointId.
 * The other is a pair of Dapper multi-mapping helpers that fold the rows of one endpoint into one
 * object. Insert and Update write the endpoint row, its custom fields, metadata and tags inside
 * one TransactionScope, then reload the endpoint with SelectById after the commit. The reader
 * lists are built lazily and cached per instance.
 */
using Microsoft.Extensions.Logging;

using Dapper;

using Gallerel.Libraries.Common;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    public class EndPoints : DataAccess
    {
        /// <summary>
        /// The fixed resource key used for the transaction-lock in CreateIfNotExists.
        /// </summary>
        private const string CreateLockResource = "Gallerel.EndPoints.CreateIfNotExists";

        /// <summary>
        /// Cached reader list for SelectAll, built on first use by GetDataToFetch and reused for
        /// every later call on this instance.
        /// </summary>
        private List<QueryMultiSelectData<EndPoint>> _dataToFetch;
        /// <summary>
        /// Cached reader list for SelectById that reads only the tags result set. It is built on
        /// first use by GetTagsOnlyDataToFetch.
        /// </summary>
        private List<QueryMultiSelectData<EndPoint>> _dataToFetch_tagsOnly;

        public EndPoints(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public List<EndPoint> SelectAll(bool includeDeleted)
        {
            // Passes -1 for both numberOfItems and page, the same values SelectByMessageViewId
            // takes as its defaults.
            return SelectAll(includeDeleted, -1, -1);
        }

        public List<EndPoint> SelectAll(bool includeDeleted,
            int numberOfItems, int page,
            string filter = "", Direction? direction = null,
            EndPointType endPointType = null, LogAgent logAgent = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = "", string componentTypeCategory = null,
            int? componentTypeId = null, List<int> tagIds = null)
        {
            // Each optional filter below is added only when given, so an absent direction, type or
            // agent is never sent as a parameter. The component type values and the tag list are
            // handed on even when null.
            var parameters = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            if (direction != null)
                parameters.Add("@direction", direction.Value);
            if (endPointType != null)
                parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);
            if (logAgent != null)
                parameters.Add("@logAgentId", logAgent.LogAgentId);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            parameters.Add("@componentTypeCategory", componentTypeCategory);
            parameters.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(parameters, tagIds);

            // Unlike the other list queries, this one also fills custom metadata and tags. It does
            // so through the cached reader list, with EndPointId as the key that ties each extra
            // result set to its endpoint.
            var multiSelectData = QueryMultiSelect(parameters, "cnfg_EndPoints_SelectAll", GetDataToFetch(), r => r.EndPointId.Value, null);

            return multiSelectData;
        }

        /// <summary>
        /// Takes the same filters as the paged SelectAll, minus paging and ordering, so a caller
        /// can pair a page with a total built from matching parameters.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", Direction? direction = null,
                        EndPointType endPointType = null, LogAgent logAgent = null,
                        List<CustomMetaDataFilter> customMetaDataFilters = null,
                        string componentTypeCategory = null,
                        int? componentTypeId = null, List<int> tagIds = null)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);

            // An empty or null filter is left out entirely rather than sent as an empty string.
            if (!string.IsNullOrEmpty(filter))
                parameters.Add("@filter", filter);
            if (direction != null)
                parameters.Add("@direction", direction.Value);
            if (endPointType != null)
                parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);
            if (logAgent != null)
                parameters.Add("@logAgentId", logAgent.LogAgentId);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            parameters.Add("@componentTypeCategory", componentTypeCategory);
            parameters.Add("@componentTypeId", componentTypeId);

            AddTagIdsFilter(parameters, tagIds);

            string procCountAll = "cnfg_EndPoints_CountAll";

            return this.Count(parameters, procCountAll);
        }

        public List<EndPoint> SelectByMessageViewId(int messageViewId, bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = null, Direction? direction = null, int? endPointTypeId = null, int? logAgentId = null, string orderBy = null)
        {
            var parameters = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            parameters.Add("@messageViewId", messageViewId);
            parameters.Add("@includeDeleted", includeDeleted);
            if (direction != null)
                parameters.Add("@direction", direction.Value);
            if (endPointTypeId != null)
                parameters.Add("@endPointTypeId", endPointTypeId);
            if (logAgentId != null)
                parameters.Add("@logAgentId", logAgentId);

            // Goes through the plain Query helper, so the results carry type and log agent but no
            // tags, custom metadata or default message type.
            return Query(parameters, "cnfg_EndPoints_SelectByMessageViewId");
        }

        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? endPointTypeId, int? logAgentId)
        {
            // Starts from the base count parameters rather than building them by hand as CountAll
            // does. The message view id is always added, and the other filters only when set.
            var parameters = this.GetDefaultCountParameters(includeDeleted, filter);
            // Add specific parameters.
            parameters.Add("@messageViewId", messageViewId);
            if (direction != null)
                parameters.Add("@direction", direction.Value);
            if (endPointTypeId != null)
                parameters.Add("@endPointTypeId", endPointTypeId);
            if (logAgentId != null)
                parameters.Add("@logAgentId", logAgentId);

            string procCountAll = "cnfg_EndPoints_CountByMessageViewId";

            return Count(parameters, procCountAll);
        }

        public List<EndPoint> SelectByServiceId(int serviceId, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            parameters.Add("@includeDeleted", includeDeleted);

            // Returns endpoints mapped with type and log agent only, in the order the procedure
            // yields them.
            return Query(parameters, "cnfg_EndPoints_SelectByServiceId");
        }

        public List<EndPoint> SelectByIntegrationId(int integrationId, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@integrationId", integrationId);
            parameters.Add("@includeDeleted", includeDeleted);

            return Query(parameters, "cnfg_EndPoints_SelectByIntegrationId");
        }

        /// <summary>
        /// Virtual so that a subclass can replace the insert path.
        /// </summary>
        public virtual EndPoint Insert(EndPoint endpoint, Guid correlationId)
        {
            // Get datalayers of child items.
            CustomFields dbCustomFields = new CustomFields(this.connectionString, this.currentUser);
            // Both child data layers use this instance's connection string and user, so their work
            // runs under the same TransactionScope opened below.
            CustomMetaDatas dbMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);

            // Passing false leaves isActive and isDeleted out of the insert parameters. Update
            // adds them itself.
            var defaultParameters = this.CreateDefaultInsertUpdateParameters(endpoint, correlationId, false);

            EndPoint dbEndpoint;

            // Execute DB Operation as one transaction
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single() throws if the insert procedure returns no row or more than one, which
                // abandons the scope and rolls back the whole insert.
                dbEndpoint = this.Query(defaultParameters, "cnfg_EndPoints_Insert").Single();

                // Need to update object to be able to add "sub" items correct - to avoid a new trip to Db to fetch EndPointId just created.
                endpoint.EndPointId = dbEndpoint.EndPointId;

                // Passing null as the existing items means every custom field and metadata entry
                // on the object is written as new.
                dbCustomFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint, null, correlationId);
                dbMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint, null, correlationId);

                WithoutTransaction_SetTagsForItem(endpoint, correlationId);

                // Only this call commits. If any earlier step throws, disposing the scope rolls
                // back the endpoint row and all of its children together.
                transactionScope.Complete();
            }

            // Reloads after the commit, so the caller gets the stored endpoint with its tags and
            // default message type, not the object that was passed in.
            return this.SelectById(dbEndpoint.EndPointId.Value);
        }

        public EndPoint Update(EndPoint endpoint, Guid correlationId)
        {
            // Get datalayers of child items.
            CustomFields dbCustomFields = new CustomFields(this.connectionString, this.currentUser);
            // The child layers share this instance's connection string and user so their
            // statements enlist in the scope below.
            CustomMetaDatas dbMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);

            // Default parameters here include isActive and isDeleted. They are then set again
            // explicitly from the endpoint along with its id.
            var defaultParameters = this.CreateDefaultInsertUpdateParameters(endpoint, correlationId);
            defaultParameters.Add("@endPointId", endpoint.EndPointId);
            defaultParameters.Add("@isActive", endpoint.IsActive);
            defaultParameters.Add("@isDeleted", endpoint.IsDeleted);

            // Execute DB Operation as one transaction
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Fetch CustomFields and CustomMetaDatas in case Audit Log functionality needs it later.
                var existingCustomFields = dbCustomFields.SelectByEndPointId(endpoint.EndPointId.Value);
                // The existing children are read inside the scope before anything changes. The
                // same lists are used first to delete the old rows and then as the baseline when
                // the new rows are written back.
                var existingCustomMetaDatas = dbMetaDatas.SelectByEndPointId(endpoint.EndPointId.Value);
                dbCustomFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(endpoint, existingCustomFields, correlationId);
                dbMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(endpoint, existingCustomMetaDatas, correlationId);

                // The order is fixed: children are removed first, then the endpoint row is
                // updated, then children and tags are written back. All of it commits together at
                // Complete, or none of it does. Single() throws if the procedure returns no row or
                // several.
                var dbArticles = Query(defaultParameters, "cnfg_EndPoints_Update").Single();

                dbCustomFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint, existingCustomFields, correlationId);
                dbMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint, existingCustomMetaDatas, correlationId);

                WithoutTransaction_SetTagsForItem(endpoint, correlationId);

                transactionScope.Complete();
            }

            // Reads the committed state back, including the tags just set.
            return this.SelectById(endpoint.EndPointId.Value);
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(EndPoint endPoint, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            // Shared by Insert and Update. Every optional reference is sent as an explicit null
            // when missing, so the procedure always receives the full parameter set except
            // dynamicURI.
            var parameters = this.GetDefaultInsertUpdateParameters(endPoint, correlationId, includeIsActiveAndDeleted);

            if (endPoint.LogAgent != null)
                parameters.Add("@logAgentId", endPoint.LogAgent.LogAgentId);
            else
                parameters.Add("@logAgentId", null);

            parameters.Add("@uri", endPoint.URI);

            // A null, empty or whitespace DynamicURI is not sent at all. For example, "  " adds no
            // @dynamicURI parameter.
            if (!string.IsNullOrWhiteSpace(endPoint.DynamicURI))
                parameters.Add("@dynamicURI", endPoint.DynamicURI);

            // EndPointType has no null check here, so it must be set before insert or update.
            parameters.Add("@endPointTypeId", endPoint.EndPointType.EndPointTypeId);
            parameters.Add("@direction", (int)endPoint.DirectionId);
            parameters.Add("@logText", endPoint.LogText);

            if (endPoint.DefaultMessageType != null)
                parameters.Add("@defaultMessageTypeId", endPoint.DefaultMessageType.MessageTypeId);
            else
                parameters.Add("@defaultMessageTypeId", null);

            parameters.Add("@componentTypeId", endPoint.ComponentTypeId);

            // The cast to a nullable int lets a missing encoding type reach the procedure as a
            // database null, while a set value is sent as its enum number.
            parameters.Add("@messageEncodingType", (int?)endPoint.MessageEncodingType);
            return parameters;
        }

        public virtual EndPoint SelectById(int endPointId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@endPointId", endPointId);

            // Uses the tags-only reader list for the extra result sets. The first result set is
            // read by EndPointWithDefaultMessageTypeReader, so a single endpoint comes back with
            // its type, agent, default message type and tags.
            var multiSelectData = QueryMultiSelect(parameters, "cnfg_EndPoints_SelectByKey", GetTagsOnlyDataToFetch(), r => r.EndPointId.Value, EndPointWithDefaultMessageTypeReader);

            // Returns null when no endpoint has this id. Throws if the procedure yields more than
            // one.
            var endpoint = multiSelectData.SingleOrDefault();

            return endpoint;
        }

        /// <summary>
        /// Looks up an endpoint by its natural key. A null logAgentId is sent as an explicit null.
        /// </summary>
        public virtual EndPoint SelectByNameUriDirectionTypeAgent(string name, string uri, Direction directionId, int endPointTypeId, int? logAgentId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);
            parameters.Add("@uri", uri);
            parameters.Add("@directionId", directionId);
            parameters.Add("@endPointTypeId", endPointTypeId);
            if (logAgentId.HasValue)
                parameters.Add("@logAgentId", logAgentId.Value);
            else
                parameters.Add("@logAgentId", null);

            var endpoints = QueryWithDefaultMessageType(parameters, "cnfg_EndPoints_SelectByNameUriDirectionTypeAgent").ToList();

            // Zero rows give null and one row gives that endpoint. Only actual duplicates reach
            // the selection and the warning below.
            if (endpoints.Count <= 1)
            {
                return endpoints.FirstOrDefault();
            }
            else
            {
                // Deterministic selection: prefer non-deleted, then by EndPointId.
                var best = endpoints
                    .OrderBy(e => e.IsDeleted ? 1 : 0)
                    .ThenBy(e => e.EndPointId)
                    .First();

                var logger = GallerelLoggerFactory.CreateLogger(typeof(EndPoints));
                // The warning lists every matching id and the one chosen, so duplicates can be
                // found and cleaned up later.
                logger.LogWarning(string.Format(
                    "Duplicate EndPoints found for (Name='{0}', URI='{1}', Direction={2}, EndPointTypeId={3}, LogAgentSourceId={4}): EndPointIds=[{5}] -- using {6}",
                    name, uri, directionId, endPointTypeId,
                    logAgentId.HasValue ? logAgentId.Value.ToString() : "NULL",
                    string.Join(",", endpoints.Select(m => m.EndPointId)),
                    best.EndPointId));

                return best;
            }
        }

        /// <summary>
        /// Acquires an exclusive application lock for the CreateIfNotExists transaction.
        /// Throws if the lock could not be granted within the specified timeout.
        /// </summary>
        public virtual void AcquireCreateLock(TimeSpan timeout)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Resource", CreateLockResource);
            parameters.Add("@LockMode", "Exclusive");
            // With a Transaction lock owner, the lock is held until the caller's transaction
            // commits or rolls back. SQL Server refuses this owner when no transaction is open.
            parameters.Add("@LockOwner", "Transaction");
            // The timeout is sent in whole milliseconds, so 2.5 seconds becomes 2500.
            parameters.Add("@LockTimeout", (int)timeout.TotalMilliseconds);
            // The lock result comes back through the procedure's return value, not through a
            // result set, so it is read from this parameter after Execute.
            parameters.Add("@result", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            this.Execute(parameters, "sp_getapplock");

            int result = parameters.Get<int>("@result");
            // sp_getapplock returns:
            //   >= 0 : lock granted (0 = acquired, 1 = acquired after waiting)
            //   -1   : lock request timed out
            //   -2   : lock request cancelled
            //   -3   : deadlock — chosen as the victim of a deadlock
            //   -999 : parameter validation or other call error
            if (result < 0)
            {
                // Any negative code becomes an exception, so a caller that returns normally holds
                // the lock for the rest of its transaction.
                throw new InvalidOperationException(
                    $"The lock for creating endpoints was not granted (sp_getapplock returned {result}).");
            }
        }

        public void Delete(EndPoint endPoint, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            // Only the EndPointId is taken from the object. Its other fields are ignored.
            parameters.Add("@endPointId", endPoint.EndPointId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            this.Execute(parameters, "cnfg_EndPoints_Delete");
        }

        /// <summary>
        /// Virtual, and sends the same three values as Delete to its own procedure, identifying the
        /// endpoint by id alone.
        /// </summary>
        public virtual void Restore(EndPoint endPoint, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@endPointId", endPoint.EndPointId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            this.Execute(parameters, "cnfg_EndPoints_Restore");
        }

        public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> endPointIds, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            // The ids travel as one table-valued parameter, so a single call handles any number of
            // endpoints.
            IdArrayTableType.AddIdTable(parameters, endPointIds, "endPointIds");
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            using (var connection = this.CreateConnection())
            {
                // Returns the refusal rows the procedure produces, opened on a connection of its
                // own and with no explicit transaction passed.
                return this.Query<HardDeleteRefusal>(parameters, "cnfg_EndPoints_HardDelete", connection, null);
            }
        }

        /// <summary>
        /// Sends the tracking flag, the log agent id and the current user, and leaves all matching
        /// and writing to the procedure.
        /// </summary>
        public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@autoEnableTracking", autoEnableTracking);
            parameters.Add("@logAgentId", logAgentId);
            parameters.Add("@domainUser", this.currentUser);

            Execute(parameters, "cnfg_EndPoints_SyncWithBizTalk");
        }

        /// <summary>
        /// Dapper splits each row into endpoint, type and log agent at the EndPointTypeId and
        /// LogAgentId columns.
        /// </summary>
        private List<EndPoint> Query(DynamicParameters p, string procedureName)
        {
            EndPoint lastEndPoint = null;
            var endPoints = new List<EndPoint>();

            using (var connection = CreateConnection())
            {
                connection.Query<EndPoint, EndPointType, LogAgent, EndPoint>(procedureName, (endPoint, endPointType, logAgent) => {
                    // Rows are compared only with the row before them, so all rows of one endpoint
                    // must arrive next to each other. If they do not, the same id appears twice in
                    // the list.
                    if (lastEndPoint?.EndPointId != endPoint.EndPointId) // Create a new EndPoint unless its the same EndPoint.
                    {
                        endPoints.Add(endPoint);
                        lastEndPoint = endPoint;
                    }

                    // A split part whose columns are all null arrives as null and leaves the value
                    // from an earlier row in place. For example, rows (1, type A, no agent) and
                    // (1, no type, agent X) yield one endpoint with type A and agent X.
                    if (endPointType != null)
                        lastEndPoint.EndPointType = endPointType;

                    if (logAgent != null)
                        lastEndPoint.LogAgent = logAgent;

                    return lastEndPoint;
                }, p, splitOn: "EndPointTypeId,LogAgentId", commandType: CommandType.StoredProcedure);
            }

            return endPoints;
        }

        /// <summary>
        /// Works like Query, with a fourth split at MessageTypeId that fills DefaultMessageType. It
        /// relies on the same rule that rows of one endpoint are adjacent.
        /// </summary>
        private List<EndPoint> QueryWithDefaultMessageType(DynamicParameters p, string procedureName)
        {
            EndPoint lastEndPoint = null;
            var endPoints = new List<EndPoint>();

            using (var connection = CreateConnection())
            {
                connection.Query<EndPoint, EndPointType, LogAgent, MessageType, EndPoint>(procedureName, (endPoint, endPointType, logAgent, defaultMessageType) => {
                    if (lastEndPoint?.EndPointId != endPoint.EndPointId) // Create a new EndPoint unless its the same EndPoint.
                    {
                        endPoints.Add(endPoint);
                        lastEndPoint = endPoint;
                    }

                    if (endPointType != null)
                        lastEndPoint.EndPointType = endPointType;

                    if (logAgent != null)
                        lastEndPoint.LogAgent = logAgent;

                    if (defaultMessageType != null)
                        lastEndPoint.DefaultMessageType = defaultMessageType;

                    return lastEndPoint;
                }, p, splitOn: "EndPointTypeId,LogAgentId,MessageTypeId", commandType: CommandType.StoredProcedure);
            }

            return endPoints;
        }

        /// <summary>
        /// Reads one grid of the SelectAll multi-result and attaches the type, log agent and
        /// default message type to endpoints already loaded into the dictionary.
        /// </summary>
        private void EndPointTypeReader(
            QueryMultiSelectData<EndPoint> tpl,
            Dictionary<int, EndPoint> iD,
            SqlMapper.GridReader g
        )
        {
            var addedEndPoints = g.Read<int, EndPointType, LogAgent, MessageType, int>((endPointId, endpointType, logAgent, defaultMessageType) =>
            {
                // The dictionary indexer throws if the grid names an endpoint id that the first
                // result set did not return.
                var endPoint = iD[endPointId];
                endPoint.EndPointType = endpointType;
                endPoint.LogAgent = logAgent;
                endPoint.DefaultMessageType = defaultMessageType;
                return 1;
            }, "EndPointTypeId,LogAgentId,MessageTypeId", true)
                .ToList();
        }

        private List<QueryMultiSelectData<EndPoint>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                // Built only once per instance: the type reader, then the custom metadata reader,
                // then tags.
                _dataToFetch = MakeReadMethods<EndPoint, EndPointType, CustomMetaData>(
                    EndPointTypeReader,
                    DefaultReadMethod_CustomMetaDataFilterResult
                );

                this._dataToFetch.Add(this.MakeTagsReadMethod<EndPoint>());
            }

            return _dataToFetch;
        }

        private List<EndPoint> EndPointWithDefaultMessageTypeReader(
            SqlMapper.GridReader grid
        )
        {
            // Used as the first-result reader for SelectById. Each row becomes its own endpoint,
            // with no merging by id, and the default message type is mapped too.
            var addedEndPoints = grid.Read<EndPoint, EndPointType, LogAgent, MessageType, EndPoint>((endPoint, endPointType, logAgent, defaultMessageType) =>
                {
                    endPoint.EndPointType = endPointType;
                    endPoint.LogAgent = logAgent;
                    endPoint.DefaultMessageType = defaultMessageType;
                    return endPoint;
                }, "EndPointTypeId,LogAgentId,MessageTypeId", true).ToList();

            return addedEndPoints;
        }

        private List<QueryMultiSelectData<EndPoint>> GetTagsOnlyDataToFetch()
        {
            if (_dataToFetch_tagsOnly == null)
            {
                // Tags are the only extra result set read after the endpoint rows for a single
                // lookup.
                this._dataToFetch_tagsOnly = [this.MakeTagsReadMethod<EndPoint>()];
            }
            return _dataToFetch_tagsOnly;
        }

        public virtual List<EndPoint> SelectLightByArticleId(int articleId)
        {
            // Used to select a minimal EndPoint chain - ONLY used for Redirect feature at the moment.

            var parameters = new DynamicParameters();
            parameters.Add("@articleId", articleId);

            // Do not map default MessageType to endpoint
            var endpoints = Query(parameters, "cnfg_EndPoints_SelectLightByArticleId");

            return endpoints;
        }

        [Obsolete("Use SelectById", true)]
        public EndPoint SelectByKey(int? endPointId)
        {
            return SelectById(endPointId.Value);
        }
    }
}
