/*
 * Reads and writes custom metadata fields and their values through stored procedures called with
 * Dapper, and links those values to integrations, services, systems, articles, C4 diagrams and
 * other repository items. Reads go through the private Query helper, which folds joined field and
 * value rows into one CustomMetaData per field, or through multi-result readers that consume
 * result sets in a fixed order. Writes open a TransactionScope around a sequence of
 * "WithoutTransaction_" helpers, and those helpers rely on the caller's ambient scope for
 * atomicity. Saving an item's fields first removes links that are no longer wanted, then inserts
 * or updates values and links only the new ones. After each save, Insert, Update and
 * SaveCustomMetaDatasForRepositoryItem re-read the stored state so that callers get
 * database-generated ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config
{
	public class CustomMetaDatas : DataAccess
	{
		/// <summary>
		/// Read-method list for QueryMultiSelect. GetDataToFetch builds it on first use and keeps
		/// it for the rest of this instance's life.
		/// </summary>
		private List<DataAccess.QueryMultiSelectData<CustomMetaData>> _dataToFetch;

		public CustomMetaDatas(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// Returns one page of fields. The filter is sent only when it is non-empty and orderBy
		/// only when it is not whitespace, so in those cases the procedure's own parameter defaults
		/// apply. Rows are grouped by CustomMetaDataId, which must be set on every returned field
		/// because the key selector dereferences it with the ! operator.
		/// </summary>
		public List<CustomMetaData> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetaDataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "", List<int>? tagIds = null)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@includeDeleted", includeDeleted);
			parameters.Add("@numberOfItems", numberOfItems);
			parameters.Add("@page", page);
			parameters.Add("@customMetaDataType", customMetaDataType);
			parameters.Add("@repositoryTypes", repositoryTypes);
			parameters.Add("@onlySearchable", onlySearchable);

			if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

			if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

			AddTagIdsFilter(parameters, tagIds);

			return QueryMultiSelect<CustomMetaData>(parameters, "cnfg_CustomMetaDatas_SelectAll", GetDataToFetch(), (i) => i.CustomMetaDataId!.Value);
		}

		/// <summary>
		/// Lazily builds the read methods for fields with their CustomValue children. Each later
		/// call returns the same list instance.
		/// </summary>
		private List<QueryMultiSelectData<CustomMetaData>> GetDataToFetch()
		{
			#region Use cached list

			if (_dataToFetch != null) return _dataToFetch;

			#endregion

			#region Create lists

			_dataToFetch = MakeReadMethods<CustomMetaData, CustomValue>();

			#endregion

			#region Return

			return _dataToFetch;

			#endregion
		}

		/// <summary>
		/// Sends the same filter set as SelectAll, minus paging and ordering, so that the count
		/// matches the total across SelectAll's pages when both get the same arguments.
		/// </summary>
		public int CountAll(bool includeDeleted, string filter = "", CustomMetaDataType? customMetadataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, List<int>? tagIds = null)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@includeDeleted", includeDeleted);

			if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

			parameters.Add("@customMetaDataType", customMetadataType);
			parameters.Add("@repositoryTypes", repositoryTypes);
			parameters.Add("@onlySearchable", onlySearchable);
			AddTagIdsFilter(parameters, tagIds);

			return Count(parameters, "cnfg_CustomMetaDatas_CountAll");
		}

		/// <summary>
		/// Returns fields enabled for the given repository types, which are passed as an int flag
		/// value. Only fields of type IDNameTable then have their CustomValues replaced by their
		/// default table value, at the cost of one extra query per such field. Fields of other
		/// types keep the values that came from the join.
		/// </summary>
		public List<CustomMetaData> SelectCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes)
		{
			var p = new DynamicParameters();
			p.Add("@repositoryTypes", (int)repositoryTypes);

			// Query groups the joined rows so that each field carries its own distinct values.
			var result = this.Query(p, procedureName: "cnfg_CustomMetaDatas_SelectForRepositoryTypes");

			CustomValues customValues = new CustomValues(this.connectionString, this.currentUser);
			foreach (var customMetadata in result.Where(cmd => cmd.DataType == CustomMetaDataType.IDNameTable))
				customMetadata.CustomValues = customValues.SelectDefaultTableValueByCustomMetaDataId(customMetadata.CustomMetaDataId!.Value);

			return result;
		}

		public List<CustomMetaData> SelectByIntegrationId(int integrationId)
		{
			var p = new DynamicParameters();
			p.Add("@integrationId", integrationId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInIntegrations_SelectByIntegrationId");
		}

		public List<CustomMetaData> SelectForIntegrations()
		{
			var p = new DynamicParameters();

			return this.Query(p, procedureName: "cnfg_CustomMetaDatas_SelectForIntegrations");
		}

		/// <summary>
		/// Restores a field by id. Only CustomMetaDataId is read from the argument.
		/// </summary>
		public void Restore(CustomMetaData customMetadata, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			// Required joins an ambient transaction if one exists. If Execute throws, the scope is
			// disposed without Complete and the work is rolled back.
			using var ts = new TransactionScope(TransactionScopeOption.Required);
			this.Execute(p, "cnfg_CustomMetaDatas_Restore");
			ts.Complete();
		}

		public List<CustomMetaData> SelectByServiceId(int serviceId)
		{
			var p = new DynamicParameters();
			p.Add("@serviceId", serviceId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInServices_SelectByServiceId");
		}

		public List<CustomMetaData> SelectByContractId(int contractId)
		{
			var p = new DynamicParameters();
			p.Add("@contractId", contractId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInContracts_SelectByContractId");
		}

		public List<CustomMetaData> SelectBySystemId(int systemId)
		{
			var p = new DynamicParameters();
			p.Add("@systemId", systemId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInSystems_SelectBySystemId");
		}

		public List<CustomMetaData> SelectByEndPointId(int endpointId)
		{
			var p = new DynamicParameters();
			p.Add("@endPointId", endpointId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInEndPoints_SelectByEndPointId");
		}

		public List<CustomMetaData> SelectByMessageTypeId(int messageTypeId)
		{
			var p = new DynamicParameters();
			p.Add("@messageTypeId", messageTypeId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInMessageTypes_SelectByMessageTypeId");
		}

		public List<CustomMetaData> SelectByResourceId(int resourceId)
		{
			var p = new DynamicParameters();
			p.Add("@resourceId", resourceId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInResources_SelectByResourceId");
		}

		public List<CustomMetaData> SelectByArticleId(int articleId)
		{
			var p = new DynamicParameters();
			p.Add("@articleId", articleId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInArticles_SelectByArticleId");
		}

		public List<CustomMetaData> SelectByBPMId(int id)
		{
			var p = new DynamicParameters();
			p.Add("@bpmId", id);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInBPMs_SelectByBPMId");
		}

		public List<CustomMetaData> SelectByDomainId(int id)
		{
			var p = new DynamicParameters();
			p.Add("@domainId", id);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInDomains_SelectByDomainId");
		}

		public List<CustomMetaData> SelectByC4DiagramId(int id)
		{
			var p = new DynamicParameters();
			p.Add("@c4DiagramId", id);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInC4Diagrams_SelectByC4DiagramId");
		}

		/// <summary>
		/// Assigns / unassigns a Choice of Value to a C4Diagram.
		/// </summary>
		public void UpsertCustomFieldInC4Diagram(
			int customValueId,
			int c4DiagramId,
			bool isActive,
			Guid correlationId)
		{
			// Runs on its own connection with no scope of its own, so it is atomic with other work
			// only when the caller supplies an ambient transaction.
			using var conn = this.CreateConnection();

			var parameters = new DynamicParameters();
			parameters.Add("@customValueId", customValueId);
			parameters.Add("@c4DiagramId", c4DiagramId);
			parameters.Add("@isActive", isActive);
			parameters.Add("@domainUser", this.currentUser);
			parameters.Add("@correlationId", correlationId);

			conn.Execute(
				sql: "cnfg_CustomFieldsInC4Diagrams_Upsert",
				param: parameters,
				commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Counterpart of UpsertCustomFieldInC4Diagram. It removes the link between the value and
		/// the diagram and sends no isActive flag.
		/// </summary>
		public void DeleteCustomFieldFromC4Diagram(
			int customValueId,
			int c4DiagramId,
			Guid correlationId)
		{
			using var conn = this.CreateConnection();

			var parameters = new DynamicParameters();
			parameters.Add("@customValueId", customValueId);
			parameters.Add("@c4DiagramId", c4DiagramId);
			parameters.Add("@domainUser", this.currentUser);
			parameters.Add("@correlationId", correlationId);

			conn.Execute(
				sql: "cnfg_CustomFieldsInC4Diagrams_Delete",
				param: parameters,
				commandType: CommandType.StoredProcedure);
		}

		public List<CustomMetaData> SelectByMapId(int mapId)
		{
			var p = new DynamicParameters();
			p.Add("@mapId", mapId);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatasInMaps_SelectByMapId");
		}

		/// <summary>
		/// Inserts a field and its values as one unit and returns the stored field re-read with
		/// deleted values included. customMetadata is the caller's object, and customMetaData is
		/// the row returned by the insert procedure.
		/// </summary>
		public CustomMetaData Insert(CustomMetaData customMetadata, Guid correlationId)
		{
			var customValues = new CustomValues(this.connectionString, this.currentUser);
			var defaultParameters = this.CreateDefaultParameters(customMetadata, correlationId);

			CustomMetaData customMetaData;
			using (var ts = new TransactionScope(TransactionScopeOption.Required))
			{
				// Single throws unless the insert procedure returns exactly one field, and then
				// the scope rolls back.
				customMetaData = this.Query(defaultParameters, "cnfg_CustomMetaDatas_Insert").Single();
				// Copies the generated id onto the caller's object before its values are written,
				// because the value insert reads the id from that object.
				customMetadata.CustomMetaDataId = customMetaData.CustomMetaDataId.Value;

				customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(customMetadata, correlationId);
				ts.Complete();
			}

			// Runs after the scope completes, so the returned model reflects committed data,
			// including any ids the value insert generated.
			var finalResult = this.SelectById(customMetaData.CustomMetaDataId.Value, includeDeletedCustomValues: true);
			return finalResult;
		}

		public void Delete(CustomMetaData customMetadata, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			// Delete is a single procedure call in a scope, just like Restore.
			using var ts = new TransactionScope(TransactionScopeOption.Required);
			this.Execute(p, "cnfg_CustomMetaDatas_Delete");
			ts.Complete();
		}

		/// <summary>
		/// Updates the field row, then rewrites its values inside one transaction. Values are
		/// deleted first and inserted or updated second, and swapping that order would make the
		/// delete act on the newly written values. IsDeleted and IsActive are sent only on update,
		/// not on insert.
		/// </summary>
		public CustomMetaData Update(CustomMetaData customMetadata, Guid correlationId)
		{
			var customValues = new CustomValues(this.connectionString, this.currentUser);

			var defaultParameters = this.CreateDefaultParameters(customMetadata, correlationId);
			defaultParameters.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
			defaultParameters.Add("@isDeleted", customMetadata.IsDeleted);
			defaultParameters.Add("@isActive", customMetadata.IsActive);

			CustomMetaData updatedCustomMetaData;
			using (var ts = new TransactionScope(TransactionScopeOption.Required))
			{
				updatedCustomMetaData = this.Query(defaultParameters, "cnfg_CustomMetaDatas_Update").Single();

				customValues.WithoutTransaction_DeleteCustomValuesForCustomMetadataStatic(customMetadata, correlationId);
				customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(customMetadata, correlationId);

				ts.Complete();
			}

			// Re-reads by the id returned from the update procedure, not the caller's id, with
			// deleted values included.
			var result = this.SelectById(updatedCustomMetaData.CustomMetaDataId!.Value, includeDeletedCustomValues: true);
			return result;
		}

		/// <summary>
		/// Returns null when no field has the key. basicModel and includeDeletedCustomValues go
		/// straight to the procedure.
		/// </summary>
		public CustomMetaData SelectById(int key, bool basicModel = false, bool includeDeletedCustomValues = false)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@customMetaDataId", key);
			parameters.Add("@basicModel", basicModel);
			parameters.Add("@includeDeleted", includeDeletedCustomValues);

			return this.Query(parameters, procedureName: "cnfg_CustomMetaDatas_SelectById").FirstOrDefault();
		}

		public CustomMetaData SelectByName(string name)
		{
			var p = new DynamicParameters();
			p.Add("@name", name);

			return this.Query(p, procedureName: "cnfg_CustomMetaDatas_SelectByName").FirstOrDefault();
		}

		public int CountUses(
			List<CustomMetaDataFilter>? customMetadataFilters,
			CustomMetaDataRepositoryTypes repositoryTypes,
			bool includeDeleted = false,
			string filter = "",
			List<int>? roleIds = null,
			ArticleLinkVisibility? linkVisibility = null)
		{
			var parameters = new DynamicParameters();

			parameters.Add("@includeDeleted", includeDeleted);
			parameters.AddArticleLinkVisibility(linkVisibility);

			parameters.Add("@filter", filter);

			TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetadataFilters, name: "customMetaDataFilters");

			parameters.Add("@repositoryTypes", repositoryTypes);

			TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, name: "roleIds");

			return this.Count(parameters, "cnfg_CustomMetaDatas_CountUses");
		}

		/// <summary>
		/// Pages through items of the given repository types. The procedure must return the page
		/// rows first and the total count second, because the grid reader consumes result sets
		/// strictly in order.
		/// </summary>
		public List<CustomMetaDataItem> SearchItems(out int totalNumberOfItems,
			CustomMetaDataRepositoryTypes repositoryTypes,
			int numberOfItems = 25,
			int page = 1,
			bool includeDeleted = false,
			string filter = "",
			List<int>? roleIds = null)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@repositoryTypes", repositoryTypes);
			parameters.Add("@numberOfItems", numberOfItems);
			parameters.Add("@page", page);
			parameters.Add("@includeDeleted", includeDeleted);
			// A null filter is sent as an empty string.
			parameters.Add("@filter", filter ?? string.Empty);

			TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, name: "roleIds");

			using var conn = this.CreateConnection();
			var multi = conn.QueryMultiple(sql: "cnfg_CustomMetaDatas_SearchItems",
										   param: parameters,
										   commandType: CommandType.StoredProcedure);

			var resultComplex = multi.Read<CustomMetaDataItem>(true).ToList();
			// SingleOrDefault gives 0 when the count result set is empty and throws if it has more
			// than one row.
			totalNumberOfItems = multi.Read<int>(true).SingleOrDefault();

			return resultComplex;
		}

		/// <summary>
		/// Fetches the items for a list of (id, repository type) pairs in one
		/// round-trip, filtered by the given role ids.
		/// </summary>
		public List<CustomMetaDataItem> SelectItemsByIds(
			List<System.Collections.Generic.KeyValuePair<int, int>> items,
			List<int>? roleIds = null)
		{
			// A null items list becomes an empty table-valued parameter rather than a null one.
			var parameters = new DynamicParameters();
			TableTypes.IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(
				parameters, items ?? new List<System.Collections.Generic.KeyValuePair<int, int>>(), name: "items");
			TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, name: "roleIds");

			using var conn = this.CreateConnection();
			return conn.Query<CustomMetaDataItem>(
				sql: "cnfg_CustomMetaDatas_SelectItemsByIds",
				param: parameters,
				commandType: CommandType.StoredProcedure).ToList();
		}

		/// <summary>
		/// Returns items that use the given field filters. Each item's CustomMetaDatas is rebuilt
		/// from twelve per-type result sets that follow the item result set.
		/// </summary>
		public List<CustomMetaDataUses> GetUses(List<CustomMetaDataFilter> customMetadataFilters,
			CustomMetaDataRepositoryTypes repositoryTypes,
			int numberOfItems = -1,
			int page = -1,
			bool includeDeleted = false,
			string filter = "",
			string orderBy = "",
			List<int>? roleIds = null,
			ArticleLinkVisibility? linkVisibility = null)
		{
			var parameters = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
			parameters.AddArticleLinkVisibility(linkVisibility);

			TableTypes.CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetadataFilters, name: "customMetaDataFilters");

			parameters.Add("@repositoryTypes", repositoryTypes);

			TableTypes.IdArrayTableType.AddIdTable(parameters, roleIds, name: "roleIds");

			using var conn = this.CreateConnection();
			var multi = conn.QueryMultiple(sql: "cnfg_CustomMetaDatas_GetUses", param: parameters, commandType: CommandType.StoredProcedure);

			// First result set is the list of using items. Each one gets an empty CustomMetaDatas
			// list so that the per-type callbacks can append to it.
			var result = multi.Read<CustomMetaDataUses>(true).ToList();
			result.ForEach(i => i.CustomMetaDatas = new List<CustomMetaData>());
			// Key is "{Id}_{RepositoryType}", for example "7_Services". ToDictionary throws if the
			// procedure returns the same id and type twice.
			var itemDictionary = result.ToDictionary(i => $"{i.Id}_{i.RepositoryType}", i => i);

			// The order of this array must match the order of the procedure's per-type result
			// sets, because each iteration consumes exactly one set and labels its rows with that
			// type. Adding a type means adding a result set at the matching position.
			foreach (CustomMetaDataRepositoryTypes type in new[] { CustomMetaDataRepositoryTypes.Integrations, CustomMetaDataRepositoryTypes.Services, CustomMetaDataRepositoryTypes.MessageTypes, CustomMetaDataRepositoryTypes.EndPoints, CustomMetaDataRepositoryTypes.Systems, CustomMetaDataRepositoryTypes.Contracts, CustomMetaDataRepositoryTypes.Resources, CustomMetaDataRepositoryTypes.Articles, CustomMetaDataRepositoryTypes.BPMs, CustomMetaDataRepositoryTypes.Domains, CustomMetaDataRepositoryTypes.Maps, CustomMetaDataRepositoryTypes.C4Diagrams })
			{
				// Each row is split at CustomMetaDataId, DataType and Value into the item id,
				// field id, data type and value. If no item in the first result set has the
				// resulting key, the dictionary lookup throws.
				multi.Read<int, int, int, string, int>((id, cmId, dataType, value) =>
				{
					string key = $"{id}_{type}";
					CustomMetaDataUses use = itemDictionary[key];
					// Rows for one item and field are merged. For example, rows (7, 3, 1, "a") and
					// (7, 3, 1, "b") in the Services set give item "7_Services" one field with id
					// 3 and two values.
					CustomMetaData? customMetaData = use.CustomMetaDatas.FirstOrDefault(c => c.CustomMetaDataId.Value == cmId);

					if (customMetaData == null)
					{
						customMetaData = new CustomMetaData()
						{
							CustomMetaDataId = cmId,
							CustomValues = new List<CustomValue>(),
							DataType = (CustomMetaDataType)dataType
						};

						use.CustomMetaDatas.Add(customMetaData);
					}

					customMetaData.CustomValues.Add(new CustomValue() { Value = value });
					// The return value is discarded. ToList only forces every row through the
					// callback.
					return 1;
				}, "CustomMetaDataId,DataType,Value").ToList();
			}

			return result;
		}

		/// <summary>
		/// Select CustomMetadatas by repository type
		/// </summary>
		/// <param name="repositoryType">The repository type.</param>
		/// <param name="itemId">The item id.</param>
		/// <returns></returns>
		/// <exception cref="System.NotImplementedException">Could not find any implementation for repository type ({repositoryType})!!</exception>
		public List<CustomMetaData> SelectByRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int itemId)
		{
			// Dispatches to the per-type select. A type with no case, including combined flag
			// values, throws NotImplementedException.
			switch (repositoryType)
			{
				case CustomMetaDataRepositoryTypes.Integrations:
					return this.SelectByIntegrationId(itemId);

				case CustomMetaDataRepositoryTypes.Services:
					return this.SelectByServiceId(itemId);

				case CustomMetaDataRepositoryTypes.MessageTypes:
					return this.SelectByMessageTypeId(itemId);

				case CustomMetaDataRepositoryTypes.EndPoints:
					return this.SelectByEndPointId(itemId);

				case CustomMetaDataRepositoryTypes.Systems:
					return this.SelectBySystemId(itemId);

				case CustomMetaDataRepositoryTypes.Contracts:
					return this.SelectByContractId(itemId);

				case CustomMetaDataRepositoryTypes.Resources:
					return this.SelectByResourceId(itemId);

				case CustomMetaDataRepositoryTypes.Articles:
					return this.SelectByArticleId(itemId);

				case CustomMetaDataRepositoryTypes.BPMs:
					return this.SelectByBPMId(itemId);

				case CustomMetaDataRepositoryTypes.Domains:
					return this.SelectByDomainId(itemId);

				case CustomMetaDataRepositoryTypes.Maps:
					return this.SelectByMapId(itemId);

				case CustomMetaDataRepositoryTypes.C4Diagrams:
					return this.SelectByC4DiagramId(itemId);

				default:
					throw new NotImplementedException(String.Format("Could not find any implementation for repository type ({0})!!", repositoryType));
			}
		}

		/// <summary>
		/// Makes the stored fields of one item match customMetaDatas and returns what is stored
		/// afterwards. A null list is treated as empty, which unlinks every value the item
		/// currently has.
		/// </summary>
		public List<CustomMetaData> SaveCustomMetaDatasForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int itemId, List<CustomMetaData> customMetaDatas, Guid correlationId)
		{
			var repoItem = new CustomMetaDataRepositoryItemRef(repositoryType, itemId, customMetaDatas ?? new List<CustomMetaData>());

			using (var ts = new TransactionScope(TransactionScopeOption.Required))
			{
				// The current state is read inside the scope, so the comparison and the writes
				// happen in the same transaction.
				var oldCustomMetaDatas = this.SelectByRepositoryItem(repositoryType, itemId);

				// Unlinking runs before inserting, so a value that is both removed and re-added is
				// unlinked and then linked again.
				this.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(repoItem, oldCustomMetaDatas, correlationId);

				this.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(repoItem, oldCustomMetaDatas, correlationId);

				ts.Complete();
			}

			return this.SelectByRepositoryItem(repositoryType, itemId);
		}

		/// <summary>
		/// For each incoming field, rewrites its value rows through CustomValues, then links only
		/// those resulting values whose ids were not already linked in the old state. Must run
		/// inside a caller's transaction.
		/// </summary>
		internal void WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(ICustomMetaDataItem customMetadataItem, List<CustomMetaData> oldCustomMetadatas, Guid correlationId)
		{
			if (customMetadataItem.CustomMetaDatas == null) return;

			if (oldCustomMetadatas == null) oldCustomMetadatas = new List<CustomMetaData>();

			CustomValues customValues = new CustomValues(this.connectionString, this.currentUser);

			foreach (var customMetaData in customMetadataItem.CustomMetaDatas)
			{
				List<CustomValue>? oldCustomValues = null;
				// SingleOrDefault throws if the old state holds the same field id twice. Every
				// incoming field must have a CustomMetaDataId.
				var oldCustomMetaField = oldCustomMetadatas.SingleOrDefault(cf => cf.CustomMetaDataId!.Value == customMetaData.CustomMetaDataId!.Value);

				if (oldCustomMetaField != null)
				{
					oldCustomValues = oldCustomMetaField.CustomValues;
				}

				// This result is overwritten immediately. Only the insert-or-update result, which
				// carries the stored value ids, is used for linking.
				var result = customValues.WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(customMetaData, correlationId);
				result = customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(customMetaData, correlationId);

				this.WithoutTransaction_InsertCustomValuesForIRepositoryItem(customMetadataItem, result.CustomValues, oldCustomValues, correlationId);
			}
		}

		/// <summary>
		/// For each field in the old state, unlinks the values missing from the matching new field.
		/// A field absent from the new list is compared against an empty list, so all its values
		/// are unlinked.
		/// </summary>
		internal void WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(ICustomMetaDataItem customMetadataItem, List<CustomMetaData> oldCustomMetadatas, Guid correlationId)
		{
			if (oldCustomMetadatas == null) return;

			// Replaces a null list on the item with an empty one, which changes the caller's
			// object.
			if (customMetadataItem.CustomMetaDatas == null) customMetadataItem.CustomMetaDatas = new List<CustomMetaData>();

			CustomValues customValues = new CustomValues(this.connectionString, this.currentUser);
			foreach (var customMetaData in oldCustomMetadatas)
			{
				List<CustomValue>? newCustomValues = null;
				var newCustomMetaField = customMetadataItem.CustomMetaDatas.SingleOrDefault(cf => cf.CustomMetaDataId!.Value == customMetaData.CustomMetaDataId!.Value);

				if (newCustomMetaField != null)
				{
					newCustomValues = newCustomMetaField.CustomValues;
				}

				this.WithoutTransaction_DeleteCustomValuesForIRepositoryItem(customMetadataItem, customMetaData, newCustomValues ?? new List<CustomValue>(), customMetaData.CustomValues, correlationId);
			}
		}

		/// <summary>
		/// Replaces the set of CustomValue-to-Article assignments for a single Article.
		/// Computes the delta between the desired (incoming) and current (DB) sets and
		/// issues only the Delete (for assignments no longer desired) and Insert (for
		/// assignments not already present) calls needed to reach the desired state.
		/// Caller is responsible for opening the outer transaction scope.
		/// </summary>
		public void WithoutTransaction_ReplaceCustomValueAssignmentsForArticle(int articleId, IReadOnlyList<int> customValueIds, Guid correlationId)
		{
			// A null list leaves the assignments untouched, but an empty list removes all of them.
			// Duplicate ids in the input collapse in the set.
			if (customValueIds == null) return;

			var wanted = new HashSet<int>(customValueIds);
			// Current assignments are every value id on every field of the article. Values without
			// an id are ignored.
			var current = new HashSet<int>(
				this.SelectByArticleId(articleId)
					.Where(customMetaData => customMetaData.CustomValues != null)
					.SelectMany(customMetaData => customMetaData.CustomValues)
					.Where(customValue => customValue.CustomValueId.HasValue)
					.Select(customValue => customValue.CustomValueId!.Value));

			// Removals run before additions. For example, wanted {1, 2} and current {2, 3} give
			// one delete for 3 and one insert for 1, and 2 is left alone.
			foreach (var idToRemove in current.Where(id => !wanted.Contains(id)))
			{
				var p = new DynamicParameters();
				p.Add("@customValueId", idToRemove);
				p.Add("@articleId", articleId);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				this.Execute(p, "cnfg_CustomValuesInArticles_Delete");
			}

			foreach (var idToAdd in wanted.Where(id => !current.Contains(id)))
			{
				var p = new DynamicParameters();
				p.Add("@customValueId", idToAdd);
				p.Add("@articleId", articleId);
				p.Add("@isActive", true);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				this.Execute(p, "cnfg_CustomValuesInArticles_Insert");
			}
		}

		/// <summary>
		/// Links each new value whose id is not among the old values to the item, choosing the
		/// procedure and id parameter by the item's repository type. Does nothing when
		/// newCustomValues is null.
		/// </summary>
		internal void WithoutTransaction_InsertCustomValuesForIRepositoryItem(ICustomMetaDataItem customMetaDataItem, List<CustomValue> newCustomValues, List<CustomValue>? oldCustomValues, Guid correlationId)
		{
			if (newCustomValues == null) return;

			if (oldCustomValues == null) oldCustomValues = new List<CustomValue>();


			using (var conn = this.CreateConnection())
			{
				// Except compares with CustomValue_Id_Comparer and also drops duplicates within
				// the new list. It is evaluated lazily inside the foreach, on the connection
				// opened above.
				var valueToInsertOrUpdate = newCustomValues.Except(oldCustomValues, new CustomValue_Id_Comparer());

				foreach (CustomValue customValue in valueToInsertOrUpdate)
				{
					var parameters = new DynamicParameters();
					parameters.Add("@customValueId", customValue.CustomValueId);
					parameters.Add("@isActive", customValue.IsActive);
					parameters.Add("@domainUser", this.currentUser);
					parameters.Add("@correlationId", correlationId);

					// Each case adds the item-specific id parameter. Its name must match the one
					// the procedure expects.
					switch (customMetaDataItem.GetCustomMetaDataRepositoryType())
					{
						case CustomMetaDataRepositoryTypes.Integrations:
							parameters.Add("@integrationId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInIntegrations_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Services:
							parameters.Add("@serviceId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInServices_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Systems:
							parameters.Add("@systemId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInSystems_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.MessageTypes:
							parameters.Add("@messageTypeId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInMessageTypes_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.EndPoints:
							parameters.Add("@endPointId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInEndPoints_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Contracts:
							parameters.Add("@contractId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInContracts_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Resources:
							parameters.Add("@resourceId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInResources_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Articles:
							parameters.Add("@articleId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInArticles_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.BPMs:
							parameters.Add("@bpmId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInBPMs_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Domains:
							parameters.Add("@domainId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInDomains_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Maps:
							parameters.Add("@mapId", customMetaDataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInMaps_Insert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.C4Diagrams:
							parameters.Add("@c4DiagramId", customMetaDataItem.GetItemId());
							// C4 diagrams use the upsert procedure, which also receives @isActive,
							// instead of a plain insert.
							conn.Execute(sql: "cnfg_CustomFieldsInC4Diagrams_Upsert", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						default:
							// Throws only when there is at least one value to link, so an item of
							// an unsupported type with nothing new passes silently.
							throw new NotImplementedException(String.Format("Could not find any implementation for repository type ({0})!!", customMetaDataItem.GetCustomMetaDataRepositoryType()));
					}

				}
			}
		}

		/// <summary>
		/// Unlinks from the item each old value that is absent from the non-blank new values, and
		/// hard-deletes the value row as well for most data types. Does nothing when
		/// oldCustomValues is null.
		/// </summary>
		internal void WithoutTransaction_DeleteCustomValuesForIRepositoryItem(ICustomMetaDataItem customMetadataItem, CustomMetaData customMetadata, List<CustomValue> newCustomValues, List<CustomValue>? oldCustomValues, Guid correlationId)
		{
			if (oldCustomValues == null) return;

			if (newCustomValues == null) newCustomValues = new List<CustomValue>();

			//Do not include empty values as they will be deleted
			newCustomValues = newCustomValues.Where(cv => !String.IsNullOrWhiteSpace(cv.Value)).ToList();

			CustomValues customValues = new CustomValues(this.connectionString, this.currentUser);

			using (var conn = this.CreateConnection())
			{
				// An old value whose new counterpart is blank is not excluded here, so it is
				// removed, because blanks were filtered out of the comparison list.
				var valueToRemove = oldCustomValues.Except(newCustomValues, new CustomValue_Id_Comparer());

				foreach (CustomValue customValue in valueToRemove)
				{
					var parameters = new DynamicParameters();
					parameters.Add("@customValueId", customValue.CustomValueId);
					parameters.Add("@domainUser", this.currentUser);
					parameters.Add("@correlationId", correlationId);

					switch (customMetadataItem.GetCustomMetaDataRepositoryType())
					{
						case CustomMetaDataRepositoryTypes.Integrations:
							parameters.Add("@integrationId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInIntegrations_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Services:
							parameters.Add("@serviceId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInServices_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Systems:
							parameters.Add("@systemId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInSystems_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.MessageTypes:
							parameters.Add("@messageTypeId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInMessageTypes_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.EndPoints:
							parameters.Add("@endPointId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInEndPoints_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Contracts:
							parameters.Add("@contractId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInContracts_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Resources:
							parameters.Add("@resourceId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInResources_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Articles:
							parameters.Add("@articleId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInArticles_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.BPMs:
							parameters.Add("@bpmId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInBPMs_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Domains:
							parameters.Add("@domainId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInDomains_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.Maps:
							parameters.Add("@mapId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomValuesInMaps_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						case CustomMetaDataRepositoryTypes.C4Diagrams:
							parameters.Add("@c4DiagramId", customMetadataItem.GetItemId());
							conn.Execute(sql: "cnfg_CustomFieldsInC4Diagrams_Delete", param: parameters, commandType: CommandType.StoredProcedure);
							break;

						default:
							throw new NotImplementedException(String.Format("Could not find any implementation for repository type ({0})!!", customMetadataItem.GetCustomMetaDataRepositoryType()));
					}

					// Values of types Select, DataCaptureOperation and IDNameTable are only
					// unlinked, and their value rows stay. Values of every other type are also
					// hard-deleted after unlinking.
					if (customMetadata.DataType != CustomMetaDataType.Select &&
						customMetadata.DataType != CustomMetaDataType.DataCaptureOperation &&
						customMetadata.DataType != CustomMetaDataType.IDNameTable)
					{
						var p = new DynamicParameters();
						p.Add("@customValueId", customValue.CustomValueId);
						p.Add("@domainUser", currentUser);
						p.Add("@correlationId", correlationId);

						// Uses DefaultCommandTimeoutSeconds from the base class. The unlink calls
						// above use Dapper's default timeout.
						conn.Execute(sql: "cnfg_CustomValues_DeleteHard", param: p, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure);
					}
				}
			}
		}


		/// <summary>
		/// Builds the parameters shared by Insert and Update. Repository type flags are sent as
		/// ints, while dataType is passed as the enum.
		/// </summary>
		private DynamicParameters CreateDefaultParameters(CustomMetaData customMetadata, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@name", customMetadata.Name);
			p.Add("@description", customMetadata.Description);
			p.Add("@webSite", customMetadata.WebSite);
			p.Add("@dataType", customMetadata.DataType);
			p.Add("@repositoryTypes", (int)customMetadata.RepositoryTypes);
			p.Add("@repositoryTypesRequired", (int)customMetadata.RepositoryTypesRequired);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			return p;
		}

		/// <summary>
		/// Runs a procedure that returns field columns followed by value columns, split at
		/// CustomValueId, and returns one CustomMetaData per field with its distinct values. A new
		/// field starts only when CustomMetaDataId changes from the previous row, so the procedure
		/// must return each field's rows together, or the same field appears more than once.
		/// </summary>
		private List<CustomMetaData> Query(DynamicParameters p, string procedureName)
		{
			CustomMetaData current = null;
			List<CustomMetaData> result = new List<CustomMetaData>();

			using (var conn = this.CreateConnection())
			{
				// Dapper buffers by default, so the callback runs for every row before this call
				// returns and fills result. The returned sequence itself is not read.
				var t = conn.Query<CustomMetaData, CustomValue, CustomMetaData>(sql: procedureName,
					(cf, cv) =>
					{
						if (current == null || current.CustomMetaDataId != cf.CustomMetaDataId)
						{
							cf.CustomValues = new List<CustomValue>();
							result.Add(cf);
							current = cf;
						}

						// A null cv means a field row with no value after the split. Duplicate
						// value ids within one field are added once.
						if (cv != null && !current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId))
						{
							current.CustomValues.Add(cv);
						}

						return cf;
					}, param: p, splitOn: "CustomValueId", commandType: CommandType.StoredProcedure);
			}

			return result;
		}




		/// <summary>
		/// Adapts a bare repository type and item id to ICustomMetaDataItem, so that
		/// SaveCustomMetaDatasForRepositoryItem can use the same WithoutTransaction_ helpers as
		/// full items. Name is set to the type name, and GetConfigItemType returns the enum's
		/// default value.
		/// </summary>
		private sealed class CustomMetaDataRepositoryItemRef : StandardItem, ICustomMetaDataItem
		{
			private readonly CustomMetaDataRepositoryTypes repositoryType;
			private readonly int itemId;

			public CustomMetaDataRepositoryItemRef(CustomMetaDataRepositoryTypes repositoryType, int itemId, List<CustomMetaData> customMetaDatas)
			{
				this.repositoryType = repositoryType;
				this.itemId = itemId;
				this.CustomMetaDatas = customMetaDatas;

				this.Name = repositoryType.ToString();
			}

			public List<CustomMetaData> CustomMetaDatas { get; set; }

			public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
			{
				return repositoryType;
			}

			public override int? GetItemId()
			{
				return itemId;
			}

			public override ConfigItemTypes GetConfigItemType()
			{
				return default;
			}
		}
	}
}
