/*
 * Reads and writes endpoint configuration records through stored procedures, using Dapper to send
 * parameters and map the rows it gets back. Select and count methods build a DynamicParameters set
 * in which most optional filters are added only when given, then call a procedure. Query and
 * QueryWithDefaultMessageType fold joined rows into EndPoint objects with their related type, log
 * agent and, in the second case, default message type. Insert and Update write the endpoint and
 * its custom fields and custom metadata inside one TransactionScope, then read the record back
 * through SelectById. SelectAll instead reads several result sets through the reader list cached
 * by GetDataToFetch.
 */
using Dapper;
using Microsoft.Extensions.Logging;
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

// ReSharper disable once CheckNamespace

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// Builds on DataAccess for the connectionString and currentUser fields and for the helpers
	/// used here, such as CreateConnection, Count, Execute and GetDefaultParameters.
	/// </summary>
	public class EndPoints : DataAccess
	{
		public EndPoints(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
		}

		public List<EndPoint> SelectAll(bool includeDeleted)
		{
			// Passes -1 for both the item count and the page, and empty strings for filter and
			// orderBy; direction, type and agent are null, so the overload skips those parameters.
			return SelectAll(includeDeleted, -1, -1, "", null, null, null, null, "", null, null);
		}

		public List<EndPoint> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "",
			Direction? direction = null,
			EndPointType endPointType = null,
			LogAgent logAgent = null,
			List<CustomMetaDataFilter> customMetaDataFilters = null,
			string orderBy = "",
			string componentTypeCategory = null,
			int? componentTypeId = null)
		{
			// GetDefaultParameters supplies the shared deletion, paging, filter and ordering
			// parameters, and only the endpoint-specific filters are added below.
			var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter,
				orderBy: orderBy);
			// When a filter argument is null, its parameter is left out entirely rather than sent
			// as NULL.
			if (direction != null)
			{
				parameters.Add("@direction", direction);
			}

			if (endPointType != null)
			{
				parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);
			}

			if (logAgent != null)
			{
				parameters.Add("@logAgentId", logAgent.LogAgentId);
			}

			// Add the CustomMetaData filter items as a table parameter.
			parameters.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

			// Unlike the filters above, these two are always added, so a null value reaches the
			// procedure as an explicit NULL.
			parameters.Add("@componentTypeCategory", componentTypeCategory);
			parameters.Add("@componentTypeId", componentTypeId);

			// The key selector uses EndPointId with the null-forgiving operator, so every endpoint
			// row in the first result set is expected to carry an id; GetDataToFetch supplies the
			// readers for the later result sets.
			return QueryMultiSelect<EndPoint>(parameters, "cnfg_EndPoints_SelectAll",
				GetDataToFetch(),
				ep => ep.EndPointId!.Value
			);
		}

		/// <summary>
		/// Takes the same filter arguments as SelectAll, without paging or ordering.
		/// </summary>
		public int CountAll(bool includeDeleted, string filter = "",
			Direction? direction = null,
			EndPointType endPointType = null,
			LogAgent logAgent = null,
			List<CustomMetaDataFilter> customMetaDataFilters = null,
			string componentTypeCategory = null,
			int? componentTypeId = null)
		{
			// Built by hand rather than with GetDefaultParameters, so only includeDeleted is
			// always sent.
			var parameters = new DynamicParameters();

			// Required
			parameters.Add("@includeDeleted", includeDeleted);

			// Optional parameters

			// Only sent to cnfg_EndPoints_CountAll if we had a filter to send.
			if (!string.IsNullOrEmpty(filter))
			{
				parameters.Add("@filter", filter);
			}

			// Optional parameters
			if (direction != null)
			{
				parameters.Add("@direction", direction);
			}

			if (endPointType != null)
			{
				parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);
			}

			if (logAgent != null)
			{
				parameters.Add("@logAgentId", logAgent.LogAgentId);
			}

			parameters.AddCustomMetaDataFilters(customMetaDataFilters,
				"customMetaDataFilters");

			parameters.Add("@componentTypeCategory", componentTypeCategory);
			parameters.Add("@componentTypeId", componentTypeId);

			return Count(parameters, "cnfg_EndPoints_CountAll");
		}

		/// <summary>
		/// Uses the private Query mapping, which fills EndPointType and LogAgent but never
		/// DefaultMessageType.
		/// </summary>
		public List<EndPoint> SelectByMessageViewId(int messageViewId, bool includeDeleted, int numberOfItems = -1,
			int page = -1, string filter = null, Direction? direction = null,
			int? endPointTypeId = null, int? logAgentId = null, string orderBy = null)
		{
			var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy: orderBy);

			parameters.Add("@messageViewId", messageViewId);
			parameters.Add("@includeDeleted", includeDeleted);

			if (direction != null)
			{
				parameters.Add("@direction", direction);
			}

			if (endPointTypeId != null)
			{
				parameters.Add("@endPointTypeId", endPointTypeId);
			}

			if (logAgentId != null)
			{
				parameters.Add("@logAgentId", logAgentId);
			}

			return Query(parameters, "cnfg_EndPoints_SelectByMessageViewId");
		}

		/// <summary>
		/// Note the argument order: includeDeleted comes before messageViewId, which is the reverse
		/// of SelectByMessageViewId.
		/// </summary>
		public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction,
			int? endPointTypeId, int? logAgentId)
		{
			var parameters = GetDefaultCountParameters(includeDeleted, filter);
			parameters.Add("@messageViewId", messageViewId);

			if (direction != null)
			{
				parameters.Add("@direction", direction);
			}

			if (endPointTypeId != null)
			{
				parameters.Add("@endPointTypeId", endPointTypeId);
			}

			if (logAgentId != null)
			{
				parameters.Add("@logAgentId", logAgentId);
			}

			return Count(parameters, "cnfg_EndPoints_CountByMessageViewId");
		}

		/// <summary>
		/// Gets no paging or filtering; every match for the service is mapped through Query.
		/// </summary>
		public List<EndPoint> SelectByServiceId(int serviceId, bool includeDeleted)
		{
			var parameters = new DynamicParameters();

			// Required
			parameters.Add("@serviceId", serviceId);

			// Optional parameters
			parameters.Add("@includeDeleted", includeDeleted);

			return Query(parameters, "cnfg_EndPoints_SelectByServiceId");
		}

		public List<EndPoint> SelectByIntegrationId(int integrationId, bool includeDeleted)
		{
			var parameters = new DynamicParameters();

			// Required
			parameters.Add("@integrationId", integrationId);

			// Optional parameters
			parameters.Add("@includeDeleted", includeDeleted);

			return Query(parameters, "cnfg_EndPoints_SelectByIntegrationId");
		}

		/// <summary>
		/// The custom field and custom metadata helpers are created with the same connection string
		/// and user, and they are called inside the transaction scope.
		/// </summary>
		public EndPoint Insert(EndPoint endpoint, Guid correlationId)
		{
			var customFieldsDal = new CustomFields(connectionString, currentUser);
			var customMetaDatasDal = new CustomMetaDatas(connectionString, currentUser);

			// Passes false, so isActive and isDeleted are not added for a new record.
			var result = CreateDefaultInsertUpdateParameters(endpoint, correlationId, false);

			EndPoint sqlResult;

			using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
			{
				// Single throws if the procedure returns no row or more than one; the exception
				// leaves the scope without Complete, so the transaction rolls back.
				sqlResult = Query(result, "cnfg_EndPoints_Insert").Single();

				// Copies the generated id into the caller's object before the custom field writes,
				// which take this endpoint as their owner.
				endpoint.EndPointId = sqlResult.EndPointId;

				customFieldsDal.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint, null,
					correlationId);
				customMetaDatasDal.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint, null,
					correlationId);

				// If this is left out, disposing the scope rolls back every write made inside it.
				transactionScope.Complete();
			}

			// returns the inserted values
			return SelectById(sqlResult.EndPointId!.Value);
		}

		/// <summary>
		/// Update follows a fixed order: read the current custom data, delete it, update the
		/// endpoint, insert or update the custom data, then read the record back.
		/// </summary>
		public EndPoint Update(EndPoint endpoint, Guid correlationId)
		{
			var customFieldsDAL = new CustomFields(connectionString, currentUser);
			var customMetaDatasDAL = new CustomMetaDatas(connectionString, currentUser);

			var result = CreateDefaultInsertUpdateParameters(endpoint, correlationId, true);

			// The key of the record to update; EndPointId must be set, since the lines below read
			// .Value from it.
			result.Add("@endPointId", endpoint.EndPointId);
			result.Add("@isActive", endpoint.IsActive);
			result.Add("@isDeleted", endpoint.IsDeleted);

			using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
			{
				// Get items before update
				var currentCustomFields = customFieldsDAL.SelectByEndPointId(endpoint.EndPointId.Value);
				var currentCustomMetaDatas = customMetaDatasDAL.SelectByEndPointId(endpoint.EndPointId.Value);

				// The deletes run before the endpoint update and the inserts after it, and both
				// steps are given the lists read before any change.
				customFieldsDAL.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(endpoint,
					currentCustomFields, correlationId);
				customMetaDatasDAL.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(endpoint,
					currentCustomMetaDatas, correlationId);

				// Update EndPoint
				Query(result, "cnfg_EndPoints_Update").Single();

				customFieldsDAL.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint,
					currentCustomFields, correlationId);
				customMetaDatasDAL.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint,
					currentCustomMetaDatas, correlationId);

				transactionScope.Complete();
			}

			// Reads the record again so the caller gets the stored values, including
			// DefaultMessageType through QueryWithDefaultMessageType.
			return SelectById(endpoint.EndPointId!.Value);
		}

		/// <summary>
		///     Creates the default insert / update parameters.
		/// </summary>
		/// <param name="endPoint">The configuration item.</param>
		/// <param name="correlationId">The correlation identifier.</param>
		/// <param name="includeIsActiveAndDeleted">if set to <c>true</c> [include is active and deleted].</param>
		/// <returns>DynamicParameters.</returns>
		private DynamicParameters CreateDefaultInsertUpdateParameters(EndPoint endPoint, Guid correlationId,
			bool includeIsActiveAndDeleted = true)
		{
			// Adds the common parameters for the item, then the fields specific to an endpoint.
			var result = GetDefaultInsertUpdateParameters(endPoint, correlationId, includeIsActiveAndDeleted);

			// A missing agent is sent as an explicit NULL, so the parameter is always present.
			if (endPoint.LogAgent != null)
			{
				result.Add("@logAgentId", endPoint.LogAgent.LogAgentId);
			}
			else
			{
				result.Add("@logAgentId", null);
			}

			result.Add("@uri", endPoint.URI);
			// dynamicURI is left out when it is null, empty or whitespace, while uri is always
			// sent.
			if (!string.IsNullOrWhiteSpace(endPoint.DynamicURI))
			{
				result.Add("@dynamicURI", endPoint.DynamicURI);
			}

			// EndPointType must not be null here, or this line throws a NullReferenceException.
			result.Add("@endPointTypeId", endPoint.EndPointType.EndPointTypeId);
			result.Add("@direction", (int)endPoint.DirectionId);
			result.Add("@logText", endPoint.LogText);

			if (endPoint.DefaultMessageType != null)
			{
				result.Add("@defaultMessageTypeId", endPoint.DefaultMessageType.MessageTypeId);
			}
			else
			{
				result.Add("@defaultMessageTypeId", null);
			}

			result.Add("@componentTypeId", endPoint.ComponentTypeId);
			// The cast to int? keeps an unset encoding as null instead of failing.
			result.Add("@messageEncodingType", (int?)endPoint.MessageEncodingType);

			return result;
		}

		/// <summary>
		/// Returns null when nothing matches, and SingleOrDefault throws if the mapping yields more
		/// than one endpoint.
		/// </summary>
		public EndPoint SelectById(int endPointId)
		{
			var parameters = new DynamicParameters();

			parameters.Add("@endPointId", endPointId);

			return QueryWithDefaultMessageType(parameters, "cnfg_EndPoints_SelectByKey").SingleOrDefault();
		}

		public EndPoint SelectByNameUriDirectionTypeAgent(string name, string uri, Direction directionId,
			int endPointTypeId, int? logAgentId)
		{
			var parameters = new DynamicParameters();

			// Required
			parameters.Add("@name", name);
			parameters.Add("@uri", uri);
			parameters.Add("@directionId", directionId);
			parameters.Add("@endPointTypeId", endPointTypeId);

			// logAgentId is always sent, either with its value or as NULL.
			if (logAgentId != null)
			{
				parameters.Add("@logAgentId", logAgentId.Value);
			}
			else
			{
				parameters.Add("@logAgentId", null);
			}

			var matches = QueryWithDefaultMessageType(parameters, "cnfg_EndPoints_SelectByNameUriDirectionTypeAgent")
				.ToList();

			// With zero or one match, this returns null or that single endpoint without logging
			// anything.
			if (matches.Count <= 1)
			{
				return matches.FirstOrDefault();
			}

			// Duplicates exist — prefer non-deleted, then lowest id
			var resolved = matches
				.OrderBy(e => e.IsDeleted ? 1 : 0)
				.ThenBy(e => e.EndPointId)
				.First();

			// Example: matches 7 (deleted), 9 and 4 (deleted) sort as 9, then 4, then 7, so 9 is
			// used; if only 7 and 4, both deleted, come back, 4 is used.
			var logger = GallerelLoggerFactory.CreateLogger(typeof(EndPoints));
			// Lists every matching id and the chosen one, so duplicates can be traced in the log.
			logger.LogWarning(string.Format(
				"Duplicate EndPoints found for (Name='{0}', URI='{1}', Direction={2}, EndPointTypeId={3}, LogAgentSourceId={4}): EndPointIds=[{5}] -- using {6}",
				name, uri, directionId, endPointTypeId, logAgentId?.ToString() ?? "NULL",
				string.Join(",", matches.Select(m => m.EndPointId)), resolved.EndPointId));

			return resolved;
		}

		/// <summary>
		/// Delete and Restore send the same three parameters to different procedures and return
		/// nothing.
		/// </summary>
		public void Delete(EndPoint endPoint, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@endPointId", endPoint.EndPointId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Execute(parameters, "cnfg_EndPoints_Delete");
		}

		public void Restore(EndPoint endPoint, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@endPointId", endPoint.EndPointId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Execute(parameters, "cnfg_EndPoints_Restore");
		}

		/// <summary>
		///     Hard deletes (physically removes) a collection of EndPoints from the database.
		/// </summary>
		/// <param name="endPointIds">Collection of EndPoint IDs to hard delete.</param>
		/// <param name="correlationId">Correlation ID for tracking.</param>
		/// <returns>List of identifiers that cannot be hard deleted.</returns>
		public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> endPointIds, Guid correlationId)
		{
		// AddIdTable adds the ids as a table parameter named endPointIds.
		var parameters = new DynamicParameters();

		TableTypes.IdArrayTableType.AddIdTable(parameters, endPointIds, "endPointIds");
		parameters.Add("@domainUser", currentUser);
		parameters.Add("@correlationId", correlationId);

		// The connection is disposed when the method returns, after Query has produced its list.
		using var connection = CreateConnection();

		// Execute and return list of identifiers that cannot be deleted
		return Query<HardDeleteRefusal>(parameters, "cnfg_EndPoints_HardDelete", connection, null);
		}

		/// <summary>
		///     Synchronizes all Gallerel endpoints with their corresponding BizTalk ReceivePorts and SendPorts.
		/// </summary>
		/// <param name="autoEnableTracking">if set to <c>true</c> [auto enable tracking].</param>
		/// <param name="logAgentId">The log agent identifier.</param>
		public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
		{
			// Only the arguments and the current user are sent; the work is done by the procedure,
			// and nothing is returned.
			var parameters = new DynamicParameters();

			parameters.Add("@autoEnableTracking", autoEnableTracking);
			parameters.Add("@logAgentId", logAgentId);
			parameters.Add("@domainUser", currentUser);

			Execute(parameters, "cnfg_EndPoints_SyncWithBizTalk");
		}

		/// <summary>
		/// Dapper splits each row into EndPoint, EndPointType and LogAgent at the columns named in
		/// splitOn. Grouping only compares each row with the previous one, so rows of one endpoint
		/// must be adjacent: ids 5,5,6 give two endpoints, but 5,6,5 give three.
		/// </summary>
		private List<EndPoint> Query(DynamicParameters p, string procedureName)
		{
			EndPoint current = null;

			List<EndPoint> endPoints = [];

			using (var con = CreateConnection())
			{
				var s = con.Query<EndPoint, EndPointType, LogAgent, EndPoint>(procedureName,
					(ep, ept, las) =>
					{
						// group by for EndPoints
						if (current == null || current.EndPointId != ep.EndPointId)
						{
							endPoints.Add(ep);
							current = ep;
						}

						// A null related object does not overwrite one already set from an earlier
						// row of the same endpoint.
						if (ept != null) current.EndPointType = ept;
						if (las != null) current.LogAgent = las;

						return current;
					}, p, null, true, "EndPointTypeId,LogAgentId", null,
					CommandType.StoredProcedure);
			}

			return endPoints;
		}

		/// <summary>
		/// Same grouping as Query, with a fourth split at MessageTypeId that fills
		/// DefaultMessageType.
		/// </summary>
		private List<EndPoint> QueryWithDefaultMessageType(DynamicParameters p, string procedureName)
		{
			EndPoint current = null;

			List<EndPoint> endPoints = [];

			using (var con = CreateConnection())
			{
				con.Query<EndPoint, EndPointType, LogAgent, MessageType, EndPoint>(procedureName,
					(ep, ept, las, dmt) =>
					{
						// group by for EndPoints
						if (current == null || current.EndPointId != ep.EndPointId)
						{
							endPoints.Add(ep);
							current = ep;
						}

						if (ept != null) current.EndPointType = ept;
						if (las != null) current.LogAgent = las;
						if (dmt != null) current.DefaultMessageType = dmt;

						return current;
					}, p, null, true, "EndPointTypeId,LogAgentId,MessageTypeId", null,
					CommandType.StoredProcedure);
			}

			return endPoints;
		}

		/// <summary>
		/// Reads a result set in which each row starts with an endpoint id, then attaches the
		/// related objects to that endpoint in iD. An id missing from iD throws
		/// KeyNotFoundException, and unlike Query, null values are assigned. ToList forces the
		/// read; the returned 1 is discarded.
		/// </summary>
		private void EndPointTypeReader(QueryMultiSelectData<EndPoint> tpl, Dictionary<int, EndPoint> iD,
			SqlMapper.GridReader g)
		{
			g.Read<int, EndPointType, LogAgent, MessageType, int>(
				(endPointId, ept, la, mt) =>
				{
					var c = iD[endPointId];
					c.EndPointType = ept;
					c.LogAgent = la;
					c.DefaultMessageType = mt;
					return 1;
				}, splitOn: "EndPointTypeId,LogAgentId,MessageTypeId").ToList();
		}

		/// <summary>
		/// Built on first use and then kept for the life of this instance.
		/// </summary>
		private List<QueryMultiSelectData<EndPoint>> _dataToFetch;

		/// <summary>
		/// The first call builds the reader list from EndPointTypeReader and the default custom
		/// metadata reader, and later calls return the same list.
		/// </summary>
		private List<QueryMultiSelectData<EndPoint>> GetDataToFetch()
		{
			if (_dataToFetch == null)
				_dataToFetch = MakeReadMethods<EndPoint, EndPointType, CustomMetaData>(EndPointTypeReader,
					DefaultReadMethod_CustomMetaDataFilterResult);

			return _dataToFetch;
		}
	}
}
