using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Class that manages all communication with configuration database store regarding all SearchFields in Gallerel.
/// </summary>
public class SearchFields(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
	private List<QueryMultiSelectData<SearchField>> _dataToFetchForMessageType;

	#region Public Functions

	/// <summary>
	/// Selects all SearchFields for a given MessageType.Name.
	/// </summary>
	/// <param name="messageType">MessageType</param>
	/// <returns>List of Searchfields.</returns>
	public IList<SearchField> SelectForMessageType(MessageType messageType)
	{
		// Throws if MessageTypeId is null.
		return SelectForMessageType(messageType.MessageTypeId.Value);
	}

	/// <summary>
	/// Selects all SearchFields for a given MessageType.Name.
	/// </summary>
	/// <param name="messageTypeId">MessageType ID</param>
	/// <param name="includeDeleted">Include searchfields that been deleted. If false first the searchfields are deleted from all MessageViews and all MessageTypes but the MessageView configuration is not changed.
	/// This is normally used to restore old configurations and not to clear database!</param>
	/// <param name="onlyRequestedMessageType">Limits the returned SearchFields to only include those for the requested message type.
	/// This is normally used by plugin validation where plugin types larger than 400 chars are supported and shared across message types.
	/// This prevents that expression types belonging to another message type's SearchFields inflate the count of distinct expression types
	/// and cause false-positive validation failures.</param>
	/// <returns>List of Searchfields.</returns>
	public IList<SearchField> SelectForMessageType(int messageTypeId, bool includeDeleted = true, bool onlyRequestedMessageType = false)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@messageTypeId", messageTypeId);
		p.Add("@includeDeleted", includeDeleted);
		p.Add("@onlyRequestedMessageType", onlyRequestedMessageType);

		return QueryForMessageType(p, "cnfg_SearchFields_SelectForMessageType");
	}

	#endregion

	#region Protected overridden virtual 

	/// <summary>
	/// Reads a multi-grid result: search fields first, then each grid in
	/// GetDataToFetchForMessageType order. Children are matched to parents by SearchFieldId through
	/// the dictionary key selector.
	/// </summary>
	protected virtual IList<SearchField> QueryForMessageType(DynamicParameters p, string procedureName)
	{
		return QueryMultiSelect(
			p,
			procedureName,
			GetDataToFetchForMessageType(),
			searchField => searchField.SearchFieldId.Value,
			ReadSearchFieldsForMessageType);
	}

	/// <summary>
	/// The grid readers are built once per instance and reused on later calls. Their order must
	/// match the order of the result sets the procedure returns.
	/// </summary>
	private List<QueryMultiSelectData<SearchField>> GetDataToFetchForMessageType()
	{
		if (_dataToFetchForMessageType != null)
		{
			return _dataToFetchForMessageType;
		}

		_dataToFetchForMessageType = new List<QueryMultiSelectData<SearchField>>
		{
			MakeReadMethod<SearchField, SearchFieldDataType>(),
			new QueryMultiSelectData<SearchField>(
				readMethod: ReadMathematicalOperators),
			new QueryMultiSelectData<SearchField>(
				readMethod: ReadSearchFieldExpressions),
			new QueryMultiSelectData<SearchField>(
				readMethod: ReadSearchFieldExpressionMessageTypes)
		};

		return _dataToFetchForMessageType;
	}

	/// <summary>
	/// Empty child lists are set up here because the later grid readers add to them without
	/// checking for null.
	/// </summary>
	private static List<SearchField> ReadSearchFieldsForMessageType(SqlMapper.GridReader grid)
	{
		var result = grid.Read<SearchField>().ToList();

		foreach (var row in result)
		{
			row.SearchFieldExpressions = new List<SearchFieldExpression>();
			row.MathematicalOperators = new List<MathematicalOperator>();
		}
		return result;
	}

	private static void ReadMathematicalOperators(QueryMultiSelectData<SearchField> data, Dictionary<int, SearchField> searchFields, SqlMapper.GridReader grid)
	{
		grid.Read<int, MathematicalOperator, int>(
			(searchFieldId, mathematicalOperator) =>
			{
				// The indexer throws if an operator row refers to a search field that was not in
				// the first grid.
				searchFields[searchFieldId].MathematicalOperators.Add(mathematicalOperator);
				return 1;
			}, "MathematicalOperatorId").ToList();
	}

	private static void ReadSearchFieldExpressions(QueryMultiSelectData<SearchField> data, Dictionary<int, SearchField> searchFields, SqlMapper.GridReader grid)
	{
		grid.Read<int, SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, int>(
			(searchFieldId, expression, expressionType, assembly) =>
			{
				// A null assembly leaves the expression type's Assembly as Dapper mapped it.
				if (assembly != null) expressionType.Assembly = assembly;

				expression.SearchFieldExpressionType = expressionType;
				expression.SearchFieldId = searchFieldId;
				expression.MessageTypes = new List<MessageType>();
				searchFields[searchFieldId].SearchFieldExpressions.Add(expression);
				return 1;
			}, "SearchFieldExpressionId,SearchFieldExpressionTypeId,PluginGuid").ToList();
	}

	private static void ReadSearchFieldExpressionMessageTypes(QueryMultiSelectData<SearchField> data, Dictionary<int, SearchField> searchFields, SqlMapper.GridReader grid)
	{
		// ToDictionary throws on a duplicate expression id, so each expression id has to appear
		// under only one search field.
		var expressions = searchFields.Values.SelectMany(searchField => searchField.SearchFieldExpressions)
			.ToDictionary(expression => expression.SearchFieldExpressionId.Value);

		grid.Read<int, MessageType, int>(
			(searchFieldExpressionId, messageType) =>
			{
				// Message type rows whose expression was not loaded are skipped rather than
				// treated as an error.
				if (expressions.TryGetValue(searchFieldExpressionId, out var expression))
				{
					expression.MessageTypes.Add(messageType);
				}
				return 1;
			}, "MessageTypeId").ToList();
	}

	/// <summary>
	/// Selects all SearchFields existing in Gallerel config database.
	/// </summary>
	/// <param name="includeDeleted">Include SearchFields that been deleted. If false first the searchfields are deleted from all MessageViews and all MessageTypes but the MessageView configuration is not changed.
	/// This is normally used to restore old configurations and not to clear database!</param>
	/// <returns>List of all SearchFields. Not sorted!</returns>
	public IList<SearchField> SelectAll(bool includeDeleted)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@includeDeleted", includeDeleted);

		var items = Query(p, "cnfg_SearchFields_SelectAll");

		return items.ToList();
	}

	/// <summary>
	/// Selects all SearchFields referenced by MessageType.LogViewId.
	/// </summary>
	/// <param name="logViewId">MessageType.LogViewId</param>
	/// <returns>List of searchfields referenced by MessageType.LogViewId</returns>
	public List<SearchField> SelectAllByMessageViewId(int logViewId)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@messageViewId", logViewId);

		var items = Query(p, "cnfg_SearchFields_SelectAllByMessageViewId");

		return items.ToList();
	}

	/// <summary>
	/// Selects all SearchFields existing in Gallerel config database.
	/// </summary>
	/// <param name="includeDeleted">Include users that been deleted. If false first the users are deleted from all MessageViews and all MessageTypes but the MessageView configuration is not changed.
	/// This is normally used to restore old configurations and not to clear database!</param>
	/// <param name="numberOfItems">Number of items to display</param>
	/// <param name="page">Page number</param>
	/// <param name="filter">Optional filter criteria</param>
	/// <param name="orderBy">Optional orderBy-expression, for example: name DESC, surname ASC (name DESC, surname ASC). Standard value name ASC.</param>
	/// <returns>List of all SearchFields. Not sorted!</returns>
	public List<SearchField> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = default, string orderBy = "")
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@includeDeleted", includeDeleted);
		p.Add("@numberOfItems", numberOfItems);
		p.Add("@page", page);
		// Optional parameters are left out entirely rather than sent as null, so the procedure's
		// own defaults apply. filter is checked with IsNullOrEmpty, but orderBy uses
		// IsNullOrWhiteSpace, so a filter of only spaces is still sent.
		if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
		if (searchFieldDataTypeId.HasValue) p.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);
		if (!string.IsNullOrWhiteSpace(orderBy)) p.Add("@orderBy", orderBy);

		var items = Query(p, "cnfg_SearchFields_SelectAll");

		return items.ToList();

	}

	/// <summary>
	/// Count all all SearchFields existing in Gallerel config database.
	/// </summary>
	/// <param name="includeDeleted">Include users that been deleted. If false first the users are deleted from all MessageViews and all MessageTypes but the MessageView configuration is not changed.
	/// This is normally used to restore old configurations and not to clear database!</param>
	/// <param name="filter">Optional filter criteria</param>
	/// <returns>Number of SearchFields in Gallerel config database.</returns>
	public int CountAll(bool includeDeleted, string filter = "", int? searchFieldDataTypeId = default)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@includeDeleted", includeDeleted);
		if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
		if (searchFieldDataTypeId.HasValue) p.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);

		return Count(p, "cnfg_SearchFields_CountAll");
	}

	/// <summary>
	/// Delete a SearchField
	/// </summary>
	/// <param name="searchField">SearchField to delete</param>
	/// <param name="correlationId">Correlation Id</param>
	public virtual void Delete(SearchField searchField, Guid correlationId)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@searchFieldId", searchField.SearchFieldId);
		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		// The procedure runs in an ambient transaction, which joins any transaction the caller
		// already has open.
		using (var scope = new TransactionScope(TransactionScopeOption.Required))
		{

			Execute(p, "cnfg_SearchFields_Delete");

			scope.Complete();

		}

	}


	/// <summary>
	/// Inserts a new SearchField in the database.
	/// </summary>
	/// <param name="searchField">Model item searchfield.</param>
	/// <param name="correlationId">Correlation Id</param>
	/// <returns>Inserted searchfield as a Model item.</returns>
	public SearchField Insert(SearchField searchField, Guid correlationId)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@name", searchField.Name);
		p.Add("@description", searchField.Description);
		p.Add("@webSite", searchField.WebSite);

		// Throws if SearchFieldDataType is null.
		p.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);

		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		SearchField NewSearchField;

		using (var scope = new TransactionScope(TransactionScopeOption.Required))
		{
			// Single throws unless the insert procedure returns exactly one row.
			NewSearchField = Query(p, "cnfg_SearchFields_Insert").Single();

			// The children are copied onto the newly returned row so the helpers can use its
			// generated SearchFieldId. Passing null as the old list makes every child an insert.
			NewSearchField.SearchFieldExpressions = searchField.SearchFieldExpressions;
			InsertOrUpdateSearchFieldExpressionsInSearchField(NewSearchField, null, correlationId);

			NewSearchField.SearchFieldLinks = searchField.SearchFieldLinks;
			InsertOrUpdateSearchFieldLinksInSearchField(NewSearchField, null, correlationId);

			scope.Complete();

		}

		// This is read after the scope ends, for the same reason noted in Update.
		return SelectById(NewSearchField.SearchFieldId.Value);

	}

	/// <summary>
	/// Updates a SearchField in the database.
	/// </summary>
	/// <param name="searchField">SearchField to update</param>
	/// <param name="correlationId">Correlation Id</param>
	/// <returns>Updated SearchField</returns>
	public SearchField Update(SearchField searchField, Guid correlationId)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@searchFieldId", searchField.SearchFieldId);
		p.Add("@name", searchField.Name);
		p.Add("@description", searchField.Description);
		p.Add("@webSite", searchField.WebSite);

		p.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);

		p.Add("@isActive", searchField.IsActive);
		p.Add("@isDeleted", searchField.IsDeleted);

		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		using (var scope = new TransactionScope(TransactionScopeOption.Required))
		{
			var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);
			var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);

			// The current children are read before the update, inside the same transaction, so
			// they can be compared with the incoming ones.
			var oldSearchFieldExpressions = searchFieldExpressions.SelectForSearchField(searchField.SearchFieldId.Value);
			var oldSearchFieldLinks = searchFieldLinks.SelectAllBySearchFieldId(searchField.SearchFieldId.Value);

			var UpdatedSearchField = Query(p, "cnfg_SearchFields_Update").Single();

			UpdatedSearchField.SearchFieldExpressions = searchField.SearchFieldExpressions;
			// Deletes run before insert/update so that children dropped from the incoming lists
			// are removed first. Null incoming expressions are treated as an empty list.
			DeleteSearchFieldExpressionsInSearchField(UpdatedSearchField, oldSearchFieldExpressions, correlationId);
			InsertOrUpdateSearchFieldExpressionsInSearchField(UpdatedSearchField, oldSearchFieldExpressions, correlationId);

			UpdatedSearchField.SearchFieldLinks = searchField.SearchFieldLinks;
			DeleteSearchFieldLinksInSearchField(UpdatedSearchField, oldSearchFieldLinks, correlationId);
			InsertOrUpdateSearchFieldLinksInSearchField(UpdatedSearchField, oldSearchFieldLinks, correlationId);

			scope.Complete();

		}

		//Experience: Very important that ths is after the scope has been completed (Query inside a scope does not return correct values.)
		return SelectById(searchField.SearchFieldId.Value);
	}

	/// <summary>
	/// Deletes old expressions whose identity, according to SearchFieldExpressionComparer, is
	/// missing from the incoming list.
	/// </summary>
	private void DeleteSearchFieldExpressionsInSearchField(SearchField searchField, List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
	{
		// Null incoming expressions are treated as an empty list, so every old expression gets deleted.
		searchField.SearchFieldExpressions ??= [];

		var deleteList = oldSearchFieldExpressions.Except(searchField.SearchFieldExpressions, new SearchFieldExpressionComparer())
			.ToList();

		var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);

		foreach (var searchFieldExpression in deleteList)
		{
			searchFieldExpressions.Delete(searchFieldExpression, correlationId);
		}
	}

	private void InsertOrUpdateSearchFieldExpressionsInSearchField(SearchField searchField, List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
	{
		// An empty or null list means nothing is inserted or updated. Removals are handled only by
		// the delete step.
		if (searchField.SearchFieldExpressions == null || searchField.SearchFieldExpressions.Count == 0)
			return;

		if (oldSearchFieldExpressions == null)
			oldSearchFieldExpressions = new List<SearchFieldExpression>();

		var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);

		var id_comparer = new SearchFieldExpressionComparer();

		foreach (var searchFieldExpression in searchField.SearchFieldExpressions)
		{
			// An expression not found by the id comparer is inserted. A matching one is always
			// updated, even when its data did not change.
			if (!oldSearchFieldExpressions.Contains(searchFieldExpression, id_comparer))
			{
				//	Insert
				searchFieldExpressions.Insert(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
			}
			else
			{
				//	Update
				var old = oldSearchFieldExpressions.Single(df => id_comparer.Equals(df, searchFieldExpression));

				searchFieldExpressions.Update(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
			}
		}


	}


	private void DeleteSearchFieldLinksInSearchField(SearchField searchField, List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
	{
		// Null incoming links are treated as an empty list, so every old link gets deleted.
		searchField.SearchFieldLinks ??= [];

		var deleteList = oldSearchFieldLinks.Except(searchField.SearchFieldLinks, new SearchFieldLink_Id_Comparer())
			.ToList();


		var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);

		foreach (var searchFieldLink in deleteList)
		{
			// The WithoutTransaction_ calls rely on the TransactionScope opened by Insert or
			// Update.
			searchFieldLinks.WithoutTransaction_Delete(searchFieldLink, correlationId);
		}
	}

	private void InsertOrUpdateSearchFieldLinksInSearchField(SearchField searchField, List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
	{
		if (searchField.SearchFieldLinks == null || searchField.SearchFieldLinks.Count == 0)
			return;

		if (oldSearchFieldLinks == null)
			oldSearchFieldLinks = new List<SearchFieldLink>();

		var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);

		var id_comparer = new SearchFieldLink_Id_Comparer();
		var data_comparer = new SearchFieldLink_Data_Comparer();

		foreach (var searchFieldLink in searchField.SearchFieldLinks)
		{
			// SingleOrDefault throws if two old links have the same id under the comparer.
			var old = oldSearchFieldLinks.SingleOrDefault(sfl => id_comparer.Equals(sfl, searchFieldLink));

			// No match means a new link. A match is written only when
			// SearchFieldLink_Data_Comparer finds a difference, which avoids needless updates.
			if (old == null)
			{
				//  Insert
				searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
				searchFieldLinks.WithoutTransaction_Insert(searchFieldLink, correlationId);
			}
			else if (!data_comparer.Equals(old, searchFieldLink))
			{
				//  Update
				searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
				searchFieldLinks.WithoutTransaction_Update(searchFieldLink, correlationId);
			}
		}
	}

	/// <summary>
	/// Selects SearchField based on SearchFieldId.
	/// </summary>
	/// <param name="searchFieldId">SearchFieldId</param>
	/// <returns>Model item SearchField.</returns>
	public SearchField SelectById(int searchFieldId)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@searchFieldId", searchFieldId);

		return Query(p, "cnfg_SearchFields_SelectByKey").FirstOrDefault();

	}

	/// <summary>
	/// Select SearchField based on SearchField name.
	/// </summary>
	/// <param name="name">SearchField name</param>
	/// <returns>Model item SearchField.</returns>
	public SearchField SelectByName(string name)
	{
		DynamicParameters p = new DynamicParameters();

		p.Add("@name", name);

		return Query(p, "cnfg_SearchFields_SelectByName").FirstOrDefault();
	}

	#endregion

	/// <summary>
	/// Builds one SearchField per distinct id from a flat joined result. Callers that expect one
	/// field (SelectById, SelectByName) take the first entry, or null when there are no rows.
	/// </summary>
	protected virtual IEnumerable<SearchField> Query(DynamicParameters p, string procedureName)
	{
		SearchField current = null;
		SearchFieldExpression currentSearchFieldExpression = null;
		var searchFields = new List<SearchField>();

		using (var conn = CreateConnection())
		{
			// Dapper yields one row per joined combination, so the same search field, expression
			// or operator can show up on many rows. The callback folds them back into one object
			// graph. splitOn has to list the first column of each mapped type in the procedure's
			// column order; if a name is wrong, columns end up on the wrong objects.
			var items = conn.Query<SearchField, SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, SearchFieldDataType, MathematicalOperator, MessageType, SearchField>(procedureName, (sf, sfe, sfet, sfeta, sfdt, mo, mt) =>
			{

				// A search field is added only the first time its id appears. A later row for a
				// field already in the list keeps current pointing at whatever field was added
				// last, so this relies on the procedure returning all rows of one field together.
				if (current == null || searchFields.All(t => t.SearchFieldId != sf.SearchFieldId))
				{
					sf.SearchFieldExpressions = new Collection<SearchFieldExpression>();
					sf.MathematicalOperators = new Collection<MathematicalOperator>();
					searchFields.Add(sf);
					sf.SearchFieldDataType = sfdt;
					current = sf;
				}

				// An expression is attached once per id. Rows that repeat it only add types,
				// operators or message types. A row with a null sfe leaves
				// currentSearchFieldExpression on the previous expression.
				if (sfe != null && !current.SearchFieldExpressions.Any(c => c.SearchFieldExpressionId == sfe.SearchFieldExpressionId))
				{
					current.SearchFieldExpressions.Add(sfe);
					sfe.SearchFieldId = current.SearchFieldId.Value;
					sfe.MessageTypes = new List<MessageType>();
					currentSearchFieldExpression = sfe;
				}

				if (sfet != null)
				{
					sfe.SearchFieldExpressionType = sfet;
				}

				if (sfeta != null)
				{
					sfet.Assembly = sfeta;
				}

				if (mo != null && !current.MathematicalOperators.Any(c => c.MathematicalOperatorId == mo.MathematicalOperatorId))
				{
					current.MathematicalOperators.Add(mo);
				}

				// Message types go on the most recently attached expression, so rows must be
				// grouped by expression as well as by search field.
				if (currentSearchFieldExpression != null && mt != null && !currentSearchFieldExpression.MessageTypes.Any(sfemt => sfemt.MessageTypeId == mt.MessageTypeId))
				{
					currentSearchFieldExpression.MessageTypes.Add(mt);
				}
				return current;
			}, p, commandType: CommandType.StoredProcedure, splitOn: "SearchFieldExpressionId,SearchFieldExpressionTypeId,PluginGuid,SearchFieldDataTypeId,MathematicalOperatorId,MessageTypeId");
		}
		// The list is built from the callback side effects, not from the Dapper result, which
		// holds one entry per row including repeats.
		return searchFields;
	}

}
