/*
 * Reads and writes message type configuration through stored procedures. Each public method fills
 * Dapper DynamicParameters, including the inherited currentUser as @domainUser where auditing
 * applies, and passes them with a procedure name to a base-class or local query helper. Local
 * helpers open one connection per call and build the full list before it is disposed. SelectAll
 * uses the base multi-select with a read-method list cached per instance. Insert and Update put
 * the row write, custom field and metadata writes, and stylesheet link replacement inside one
 * TransactionScope, using helper data classes built from the same connection string and user.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Transactions;
using Dapper;
using System.Data;
using System.Data.Common;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.DAL.TableTypes;

namespace Gallerel.Libraries.DAL.Config
{
	public class MessageTypes : DataAccess
	{

		#region Private fields

		/// <summary>
		/// Built by GetDataToFetch on the first SelectAll call and reused by later calls on the
		/// same instance.
		/// </summary>
		private List<QueryMultiSelectData<MessageType>>? _dataToFetch;

		#endregion
		#region Constructors

		public MessageTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the first integer of the procedure's result set; First throws
		/// InvalidOperationException if the procedure returns no rows.
		/// </summary>
		public int CreateIfNotExists(string name, int daysToKeepMessageEventsDefault, int daysToKeepMessageDataDefault, int daysToKeepMessageContextDefault, System.Guid correlationId)
		{
			var param = new DynamicParameters();
			param.Add("@name", name);
			param.Add("@daysToKeepMessageEventsDefault", daysToKeepMessageEventsDefault);
			param.Add("@daysToKeepMessageDataDefault", daysToKeepMessageDataDefault);
			param.Add("@daysToKeepMessageContextDefault", daysToKeepMessageContextDefault);
			param.Add("@domainUser", this.currentUser);
			param.Add("@correlationId", correlationId);

			var r = this.QueryId(param, "cnfg_MessageTypes_CreateIfNotExists");
			return r.First();
		}

		public List<MessageType> SelectAll(bool includeDeleted)
		{
			// Passes the same values as the overload's own defaults, so componentTypeCategory and
			// componentTypeId go to the procedure as null.
			return SelectAll(includeDeleted, -1, -1, "", null, "");
		}

		public List<MessageType> SelectAll(bool includeDeleted,
			int numberOfItems = -1,
			int page = -1,
			string filter = "",
			List<CustomMetaDataFilter> customMetaDataFilters = null,
			string orderBy = "",
			string? componentTypeCategory = null,
			int? componentTypeId = null)
		{
			var param = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
			// Custom metadata filters go to the procedure as a table-valued parameter named
			// customMetaDataFilters.
			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(param, customMetaDataFilters, "customMetaDataFilters");
			param.Add("@componentTypeCategory", componentTypeCategory);
			param.Add("@componentTypeId", componentTypeId);
			// The key selector reads MessageTypeId.Value, so a returned row without an id throws
			// InvalidOperationException.
			return QueryMultiSelect(param,
			  "cnfg_MessageTypes_SelectAll",
			  GetDataToFetch(),
			  m => m.MessageTypeId.Value);
		}

		/// <summary>
		/// Uses the same filters as SelectAll except paging and ordering, so the count matches the
		/// rows SelectAll can page through for the same arguments.
		/// </summary>
		public int CountAll(bool includeDeleted,
			string filter = "",
			List<CustomMetaDataFilter> customMetaDataFilters = null,
			string? componentTypeCategory = null,
			int? componentTypeId = null)
		{
			var param = new DynamicParameters();
			param.Add("@includeDeleted", includeDeleted);
			param.Add("@filter", filter);
			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(param, customMetaDataFilters, "customMetaDataFilters");
			param.Add("@componentTypeCategory", componentTypeCategory);
			param.Add("@componentTypeId", componentTypeId);
			return Count(param, "cnfg_MessageTypes_CountAll");
		}

		/// <summary>
		/// Uses the plain Query helper rather than the multi-select, so only the columns of the
		/// single result set are mapped.
		/// </summary>
		public List<MessageType> SelectByMessageViewId(int messageViewId, bool includeDeleted, int numberOfItems = -1, int page = -1, string? filter = null, string? orderBy = null)
		{
			var param = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
			param.Add("@messageViewId", messageViewId);
			return Query(param, "cnfg_MessageTypes_SelectByMessageViewId").ToList();
		}

		/// <summary>
		/// Shares its name with the list overload but differs in parameter order and returns the
		/// count from the CountByMessageViewId procedure.
		/// </summary>
		public int SelectByMessageViewId(bool includeDeleted, int messageViewId, string filter)
		{
			var param = this.GetDefaultCountParameters(includeDeleted, filter);
			param.Add("@messageViewId", messageViewId);
			var value = Count(param, "cnfg_MessageTypes_CountByMessageViewId");
			return value;
		}

		public List<MessageType> SelectByServiceId(int serviceId, bool includeDeleted)
		{
			var param = new DynamicParameters();
			param.Add("@serviceId", serviceId);
			param.Add("@includeDeleted", includeDeleted);
			return Query(param, "cnfg_MessageTypes_SelectByServiceId").ToList();
		}

		/// <summary>
		/// Returns null when no row matches the id.
		/// </summary>
		public MessageType SelectById(int messageTypeId)
		{
			var param = new DynamicParameters();
			param.Add("@messageTypeId", messageTypeId);
			var result = Query(param, "cnfg_MessageTypes_SelectByKey");
			return result.FirstOrDefault();
		}

		public MessageType SelectByName(string name)
		{
			var param = new DynamicParameters();
			param.Add("@name", name);
			var result = Query(param, "cnfg_MessageTypes_SelectByName");
			return result.FirstOrDefault();
		}

		/// <summary>
		/// Only the id is read from messageType, so a null argument throws before any database
		/// call.
		/// </summary>
		public void Delete(MessageType messageType, System.Guid correlationId)
		{
			var param = new DynamicParameters();
			param.Add("@messageTypeId", messageType.MessageTypeId);
			param.Add("@domainUser", this.currentUser);
			param.Add("@correlationId", correlationId);

			Execute(param, "cnfg_MessageTypes_Delete");
		}

		public void Restore(MessageType messageType, System.Guid correlationId)
		{
			var param = new DynamicParameters();
			param.Add("@messageTypeId", messageType.MessageTypeId);
			param.Add("@domainUser", currentUser);
			param.Add("@correlationId", correlationId);

			Execute(param, "cnfg_MessageTypes_Restore");
		}

		/// <summary>
		/// The ids go as a table-valued parameter, and the HardDeleteRefusal rows the procedure
		/// returns are handed back to the caller.
		/// </summary>
		public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> messageTypeIds, System.Guid correlationId)
		{
			var param = new DynamicParameters();
			IdArrayTableType.AddIdTable(param, messageTypeIds, "messageTypeIds");
			param.Add("@domainUser", this.currentUser);
			param.Add("@correlationId", correlationId);

			using (var c = CreateConnection())
			{
				return Query<HardDeleteRefusal>(param, "cnfg_MessageTypes_HardDelete", c);
			}
		}

		public MessageType Insert(MessageType messageType, System.Guid correlationId)
		{
			// These helpers run their writes inside the scope below. An exception before
			// ts.Complete disposes the scope uncompleted, and no step commits.
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);
			var stylesheets = new Stylesheets(connectionString, currentUser);

			// Passing false leaves the active and deleted flags out of the insert parameters.
			var param = this.CreateDefaultInsertUpdateParameters(messageType, correlationId, false);
			MessageType result;
			using (var ts = new TransactionScope(TransactionScopeOption.Required))
			{
				// Single throws unless the procedure returns exactly one row. The new id is then
				// copied onto the input object because the following helpers read
				// messageType.MessageTypeId.
				result = Query(param, "cnfg_MessageTypes_Insert").Single();
				messageType.MessageTypeId = result.MessageTypeId;
				// Passes null as the existing set because a newly inserted row has no custom
				// fields or metadata yet.
				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, null, correlationId);
				customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, null, correlationId);

				// A null Stylesheets list leaves the links untouched. Otherwise the links are
				// cleared and rebuilt, and entries without a StylesheetId are skipped.
				if (messageType.Stylesheets != null)
				{
					stylesheets.DeleteMessageTypeInStylesheetByMessageTypeId(messageType.MessageTypeId.Value, correlationId);

					foreach (var stylesheet in messageType.Stylesheets)
					{
						if (stylesheet.StylesheetId.HasValue)
						{
							stylesheets.InsertMessageTypeInStylesheet(stylesheet.StylesheetId.Value, messageType.MessageTypeId.Value, null, correlationId);
						}
					}
				}

				ts.Complete();
			}

			// Re-reads the row after the commit, outside the transaction, so the caller gets
			// database values rather than the input object.
			var messageTypeResult = SelectById(result.MessageTypeId.Value);

			// Stylesheets are loaded only when the input carried at least one. An empty or null
			// list leaves the property as SelectById returned it.
			if (messageType.Stylesheets != null && messageType.Stylesheets.Count() > 0)
			{
				messageTypeResult.Stylesheets = stylesheets.SelectAllForMessageTypeByKey(result.MessageTypeId.Value, false).ToList();
			}

			return messageTypeResult;

		}

		public MessageType Update(MessageType messageType, System.Guid correlationId)
		{
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);
			var stylesheets = new Stylesheets(connectionString, currentUser);

			// Update keeps the active and deleted flags and adds the id and the two reset flags,
			// which Insert does not send.
			var param = this.CreateDefaultInsertUpdateParameters(messageType, correlationId);
			param.Add("@messageTypeId", messageType.MessageTypeId);

			param.Add("@resetMaxSeenSize", messageType.ResetMaxSeenSize);
			param.Add("@resetMaxSeenRecentSize", messageType.ResetMaxSeenRecentSize);

			using (var ts = new TransactionScope(TransactionScopeOption.Required))
			{
				// The existing custom fields and metadata are read once, before any change, so the
				// delete and insert-or-update steps work from the same pre-update snapshot.
				var existingCustomFields = customFields.SelectByMessageTypeId(messageType.MessageTypeId.Value);
				var existingCustomMetaDatas = customMetaDatas.SelectByMessageTypeId(messageType.MessageTypeId.Value);

				customFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);
				customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);

				// The row update runs between removing and writing custom data. Single requires
				// exactly one returned row, or the scope is left uncompleted.
				var result = Query(param, "cnfg_MessageTypes_Update").Single();

				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);
				customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);

				// As in Insert, a null list keeps the current links, while an empty list clears
				// every link for this message type.
				if (messageType.Stylesheets != null)
				{
					stylesheets.DeleteMessageTypeInStylesheetByMessageTypeId(messageType.MessageTypeId.Value, correlationId);

					foreach (var stylesheet in messageType.Stylesheets)
					{
						if (stylesheet.StylesheetId != null)
						{
							stylesheets.InsertMessageTypeInStylesheet(stylesheet.StylesheetId.Value, messageType.MessageTypeId.Value, null, correlationId);
						}
					}
				}

				ts.Complete();
			}

			// Returns the caller's object, not a re-read row.
			return messageType;
		}

		public void MergeMaxBodySize(List<MessageTypeMaxBodySize> maxBodySizes)
		{
			// A null or empty list returns without opening a connection.
			if (maxBodySizes == null || maxBodySizes.Count == 0)
			{
				return;
			}

			var param = new DynamicParameters();
			var dataTable = Gallerel.Libraries.DAL.TableTypes.MessageTypeMaxBodySizeTableType.Create(maxBodySizes);
			// The DataTable built from the list is sent with DbType.Object.
			param.Add("@data", dataTable, DbType.Object);

			Execute(param, "cnfg_MessageTypes_MergeMaxBodySize");
		}

		/// <summary>
		/// Null retention values reach the procedure as database nulls. The ids it returns are
		/// given back as a list.
		/// </summary>
		public List<int> UpdateRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, System.Guid correlationId)
		{
			var param = new DynamicParameters();
			IdArrayTableType.AddIdTable(param, ids, "messageTypeIds");
			param.Add("@daysToKeepEvents", daysToKeepEvents);
			param.Add("@daysToKeepContext", daysToKeepContext);
			param.Add("@daysToKeepBodies", daysToKeepBodies);

			param.Add("@domainUser", currentUser);
			param.Add("@correlationId", correlationId);

			return QueryId(param, "cnfg_MessageTypes_UpdateRetentions").ToList();
		}

		#endregion

		#region Private methods

		private DynamicParameters CreateDefaultInsertUpdateParameters(MessageType messageType, System.Guid correlationId, bool includeIsActiveAndDeleted = true)
		{
			var param = GetDefaultInsertUpdateParameters(messageType, correlationId, includeIsActiveAndDeleted);

			if (messageType.DaysToKeepEvents != null)
			{
				param.Add("@daysToKeepEvents", messageType.DaysToKeepEvents);
			}
			else
			{
				param.Add("@daysToKeepEvents", null);
			}

			if (messageType.DaysToKeepBodies != null)
			{
				param.Add("@daysToKeepMessages", messageType.DaysToKeepBodies);
			}
			else
			{
				param.Add("@daysToKeepMessages", null);
			}

			if (messageType.DaysToKeepContext != null)
			{
				param.Add("@daysToKeepContext", messageType.DaysToKeepContext);
			}
			else
			{
				param.Add("@daysToKeepContext", null);
			}

			param.Add("@componentTypeId", messageType.ComponentTypeId);

			// The encoding enum is sent as its integer value.
			param.Add("@messageEncodingType", (int)messageType.MessageEncodingType);
			return param;
		}

		public List<MessageType> SelectLightByMessageTypeIds(List<int> messageTypeIds, bool includeDeleted)
		{
			var param = new DynamicParameters();
			IdArrayTableType.AddIdTable(param, messageTypeIds, "messageTypeIds");
			param.Add("@includeDeleted", includeDeleted);

			return QueryLight<MessageType>(param, "cnfg_MessageTypes_SelectLightByMessageTypeIds");
		}

		public List<MessageType> PreviewMessageTypesForStylesheet(List<string> messageTypeNames, bool includeDeleted)
		{
			var param = new DynamicParameters();
			// Names go as a string table-valued parameter named messageTypeNames.
			StringArrayTableType.AddStringTable(param, messageTypeNames, "messageTypeNames");
			param.Add("@includeDeleted", includeDeleted);

			return QueryLight<MessageType>(param, "cnfg_MessageTypes_PreviewMessageTypesForStylesheet");
		}

		/// <summary>
		/// ToList runs inside the using block, so every row is read before the connection is
		/// disposed.
		/// </summary>
		private List<MessageType> Query(DynamicParameters p, string procedureName)
		{
			using (var c = CreateConnection())
			{
				var result = c.Query<MessageType>(procedureName,
						p, commandType: CommandType.StoredProcedure).ToList();

				return result;
			}
		}

		private List<int> QueryId(DynamicParameters p, string procedureName)
		{
			using (var c = CreateConnection())
			{
				var result = c.Query<int>(procedureName,
						p, commandType: CommandType.StoredProcedure).ToList();

				return result;
			}
		}

		/// <summary>
		/// Creates the read-method list on the first call, for the custom metadata read, and
		/// returns the same list on later calls.
		/// </summary>
		private List<QueryMultiSelectData<MessageType>> GetDataToFetch()
		{
			if (_dataToFetch == null)
			{
				_dataToFetch = this.MakeReadMethods<MessageType, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult);
			}

			return _dataToFetch;
		}
		#endregion

	}}
