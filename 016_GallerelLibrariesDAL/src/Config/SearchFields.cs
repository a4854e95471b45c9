/*
 * Reads and writes search fields through stored procedures whose results come back as several
 * result sets, which Dapper's grid reader consumes strictly in order. Each select passes its
 * parameters, a cached list of per-result-set readers and a key selector to the inherited
 * QueryMultiSelect; a main reader maps the first set and the other readers attach expressions,
 * operators, message types and, optionally, tags to the fields by id. Insert and Update run inside
 * a TransactionScope. Each writes the field, compares its expressions and links with what was
 * stored before, deletes, inserts or updates the children, and then sets tags. After the scope
 * ends it reloads the field by id.
 */
using System.Data;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.DAL.Base;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Search Fields
    /// </summary>
    public class SearchFields : DataAccess
    {
        /// <summary>
        /// Lazily built reader list for the message-type query; built once per instance and then
        /// reused by every call to QueryForMessageType.
        /// </summary>
        private List<DataAccess.QueryMultiSelectData<SearchField>> _dataToFetchForMessageType;
        
        public SearchFields(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Gets the search fields that apply for the current message, based on the message type.
        /// </summary>
        /// <param name="messageTypeId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="onlyRequestedMessageType"></param>
        /// <returns></returns>
        public IList<SearchField> SelectForMessageType(int messageTypeId, bool includeDeleted = true, bool onlyRequestedMessageType = false)
        {
            // All three flags are always sent, so the procedure receives the defaults (include
            // deleted, not only the requested type) when the caller omits them.
            var parameters = new DynamicParameters();
            parameters.Add("@messageTypeId", messageTypeId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@onlyRequestedMessageType", onlyRequestedMessageType);

            return  QueryForMessageType(parameters, "cnfg_SearchFields_SelectForMessageType");
        }

        protected virtual IList<SearchField> QueryForMessageType(DynamicParameters p, string procedureName)
        {
            // The key selector calls SearchFieldId.Value, so a row from the first result set with
            // a null id throws here; the resulting dictionary is what the child readers index
            // into.
            return QueryMultiSelect(p, procedureName, GetDataToFetchForMessageType(), searchField => searchField.SearchFieldId.Value, ReadSearchFieldsForMessageType);
        }

        private List<DataAccess.QueryMultiSelectData<SearchField>> GetDataToFetchForMessageType()
        {
            // Returns the cached list after the first call, so the readers are built only once per
            // SearchFields instance.
            if (_dataToFetchForMessageType != null)
                return _dataToFetchForMessageType;
            // Each ReadX call takes the next result set from the same grid, so the order of these
            // entries must match the order in which the procedure returns its result sets.
            // ReadSearchFieldExpressionMessageTypes must also stay after
            // ReadSearchFieldExpressions, because it looks up expressions that the earlier reader
            // has already attached.
            _dataToFetchForMessageType = new List<DataAccess.QueryMultiSelectData<SearchField>>()
            {
                this.MakeReadMethod<SearchField, SearchFieldDataType>(),
                new(r: ReadMathematicalOperators),
                new(r: ReadSearchFieldExpressions),
                new(r: ReadSearchFieldExpressionMessageTypes)
            };

            return _dataToFetchForMessageType;
        }

        
        /// <summary>
        /// Main reader for the message-type query: it maps the first result set and gives every
        /// field empty expression and operator lists, so the later readers can call Add without
        /// null checks.
        /// </summary>
        private static List<SearchField> ReadSearchFieldsForMessageType(
            SqlMapper.GridReader grid)
        {
            var searchFields = grid.Read<SearchField>().ToList();
            foreach (SearchField searchField in searchFields)
            {
                searchField.SearchFieldExpressions = new List<SearchFieldExpression>();
                searchField.MathematicalOperators = new List<MathematicalOperator>();
            }

            return searchFields;
        }

        private static void ReadMathematicalOperators(DataAccess.QueryMultiSelectData<SearchField> data,
            Dictionary<int, SearchField> searchFields,
            SqlMapper.GridReader grid)
        {
            // Each row holds a search field id and then the operator columns; columns before
            // MathematicalOperatorId bind to the int, and the rest bind to the operator. An id
            // that is missing from the first result set raises KeyNotFoundException.
            grid
                .Read<int, MathematicalOperator, int>((searchFieldId, mathematicalOperator) =>
                {
                    searchFields[searchFieldId].MathematicalOperators
                        .Add(mathematicalOperator);

                    // The mapped value is a placeholder; the real result is the side effect of
                    // adding to the dictionary's field.
                    return 1;
                }, "MathematicalOperatorId")
                .ToList();
        }

        private static void ReadSearchFieldExpressions(DataAccess.QueryMultiSelectData<SearchField> data,
            Dictionary<int, SearchField> searchFields,
            SqlMapper.GridReader grid)
        {
            // splitOn divides each row into four parts: the field id, then the expression from
            // SearchFieldExpressionId, the expression type from SearchFieldExpressionTypeId, and
            // the assembly from PluginGuid.
            grid
                .Read<int, SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, int>((
                        searchFieldId, expression, expressionType, assembly) =>
                    {
                        // A null assembly leaves whatever Assembly the type already had, instead
                        // of overwriting it with null.
                        if (assembly != null)
                            expressionType.Assembly = assembly;

                        expression.SearchFieldExpressionType = expressionType;
                        expression.SearchFieldId = searchFieldId;
                        // Starts with an empty message-type list so that
                        // ReadSearchFieldExpressionMessageTypes can add to it.
                        expression.MessageTypes = new List<MessageType>();
                        searchFields[searchFieldId].SearchFieldExpressions
                            .Add(expression);

                        return 1;
                    }, "SearchFieldExpressionId,SearchFieldExpressionTypeId,PluginGuid")
                .ToList();
        }
        
        private static void ReadSearchFieldExpressionMessageTypes(DataAccess.QueryMultiSelectData<SearchField> data,
            Dictionary<int, SearchField> searchFields,
            SqlMapper.GridReader grid)
        {
            // Flattens every expression already attached to the fields, keyed by id; ToDictionary
            // throws if two expressions share an id, and .Value throws if an expression has no id.
            var expressions = searchFields.Values
                .SelectMany(searchField => searchField.SearchFieldExpressions)
                .ToDictionary(expression => expression.SearchFieldExpressionId.Value);

            grid
                .Read<int, MessageType, int>((searchFieldExpressionId, messageType) =>
                    {
                        // Message types whose expression id is not among the loaded expressions
                        // are dropped silently rather than throwing.
                        if (expressions.TryGetValue(searchFieldExpressionId, out var expression))
                            expression.MessageTypes.Add(messageType);

                        return 1;
                    }, "MessageTypeId")
                .ToList();
        }
        
        
        /// <summary>
        /// Get all Search Fields.
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public IList<SearchField> SelectAll(bool includeDeleted)
        {
            {
                var parameters = new DynamicParameters();
                parameters.Add("@includeDeleted", includeDeleted);

                // Uses the reader list that includes tags; the same procedure also serves the
                // paged overload below, which adds optional parameters.
                return QueryMultiSelect(parameters, "cnfg_SearchFields_SelectAll",
                    GetDataToFetch(withTags: true),
                    sf => sf.SearchFieldId.Value,
                    SearchFieldReader).ToList();
            }
        }

        /// <summary>
        /// Get all SearchFields by message view type. The SearchFields are the FilterFields in the MessageView Super Function.
        /// </summary>
        /// <param name="logViewId">The Id of the MessageView</param>
        /// <returns>SearchFields</returns>
        public  List<SearchField> SelectAllByMessageViewId(int logViewId)
        {
            {
                var parameters = new DynamicParameters();
                parameters.Add("@messageViewId", logViewId);

                // Uses the reader list without tags, so fields returned here get no tags from this
                // query.
                return QueryMultiSelect(parameters, "cnfg_SearchFields_SelectAllByMessageViewId",
                    GetDataToFetch(),
                    sf => sf.SearchFieldId.Value,
                    SearchFieldReader).ToList();
            }
        }

        /// <summary>
        /// Search with filter, search fields, paging and ordering
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param> 
        /// <param name="searchFieldDataTypeId"></param> 
        /// <param name="tagIds"></param> 
        /// <returns></returns>
        public List<SearchField>
            SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = null, string orderBy = "", List<int> tagIds = null)
        {
            {
                var parameters = new DynamicParameters();
                parameters.Add("@includeDeleted", includeDeleted);
                parameters.Add("@numberOfItems", numberOfItems);
                parameters.Add("@page", page);
                
                
                // An empty filter is left out, but a whitespace-only filter is still sent, unlike
                // orderBy on the next lines, which uses IsNullOrWhiteSpace.
                if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);
                // Optional parameters are added only when given, so the procedure sees them as
                // absent and not as null or empty values.
                if (searchFieldDataTypeId.HasValue)parameters.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);
                if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);
                
                // The tag filter goes through the inherited helper in the same way as in CountAll,
                // so paging and counting apply the same criteria when given the same arguments.
                AddTagIdsFilter(parameters, tagIds);

                return QueryMultiSelect(parameters, "cnfg_SearchFields_SelectAll",
                    GetDataToFetch(withTags: true),
                    sf => sf.SearchFieldId.Value,
                    SearchFieldReader).ToList();
            }
        }

        /// <summary>
        /// Gets all search fields count based on the given filter
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <param name="searchFieldDataTypeId"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public int CountAll(bool includeDeleted, string filter = "", int? searchFieldDataTypeId = null, List<int> tagIds = null)
        {
            {
                var parameters = new DynamicParameters();
                parameters.Add("@includeDeleted", includeDeleted);
                
                // Mirrors the filter handling of the paged SelectAll but sends no paging or
                // ordering, so it counts all matching rows.
                if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);
                if (searchFieldDataTypeId.HasValue) parameters.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);

                AddTagIdsFilter(parameters, tagIds);
                
                return Count(parameters, "cnfg_SearchFields_CountAll");
            }
        }


        public virtual void Delete(SearchField searchField, Guid correlationId)
        {
            // The field is identified only by its id; the other properties of the passed object
            // are ignored.
            var parameters = new DynamicParameters();
            parameters.Add("@searchFieldId", searchField.SearchFieldId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            // Required joins an ambient transaction if one exists; if Execute throws, Complete is
            // never reached and disposing the scope rolls the delete back.
            using (var tx = new TransactionScope(TransactionScopeOption.Required))
            {
                Execute(parameters, "cnfg_SearchFields_Delete");

                tx.Complete();
            }
        }

        /// <summary>
        /// Inserts the field and all of its expressions and links, then sets its tags, all in one
        /// transaction; it returns the field reloaded from the database.
        /// </summary>
        public SearchField Insert(SearchField searchField, Guid correlationId)
        {
            SearchField result;

            var parameters = new DynamicParameters();
            // isActive and isDeleted are not sent, so their initial values come from the
            // procedure; SearchFieldDataType must be non-null or this line throws.
            parameters.Add("@name", searchField.Name);
            parameters.Add("@description", searchField.Description);
            parameters.Add("@webSite", searchField.WebSite);
            parameters.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);


            // The insert procedure returns the new row as a multi-select result; Single throws
            // unless exactly one field comes back, which aborts the transaction.
            using (var tx = new TransactionScope(TransactionScopeOption.Required))
            {
                //Execute Insert First           
                result = QueryMultiSelect(parameters, "cnfg_SearchFields_Insert",
                    GetDataToFetch(withTags: true),
                    sf => sf.SearchFieldId.Value,
                    SearchFieldReader).Single();

                // Passing null as the old list makes every expression count as new, so each one is
                // inserted under the new field id.
                result.SearchFieldExpressions = searchField.SearchFieldExpressions;
                this.InsertOrUpdateSearchFieldExpressionsInSearchField(result, null, correlationId);

                result.SearchFieldLinks = searchField.SearchFieldLinks;
                this.InsertOrUpdateSearchFieldLinksInSearchField(result, null, correlationId);

                // The new id is copied back onto the caller's object because the tag helper works
                // on that object and its tags, not on result.
                searchField.SearchFieldId = result.SearchFieldId;
                
                // The tag step runs inside the scope, so a failure here also rolls back the field,
                // expressions and links.
                WithoutTransaction_SetTagsForItem(searchField, correlationId);
                
                tx.Complete();
            }

            // We need to reload object from DB to make sure we get all attached objects updated with correct Id.
            return this.SelectById(result.SearchFieldId.Value);
        }

        /// <summary>
        /// Replaces the stored field with the given one: it updates the scalar columns, deletes
        /// children that are no longer present, inserts new ones and updates the rest, then resets
        /// tags, all in one transaction.
        /// </summary>
        public SearchField Update(SearchField searchField, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            // SearchFieldId is read with .Value further down, so an unsaved field with a null id
            // throws there.
            parameters.Add("@searchFieldId", searchField.SearchFieldId);
            parameters.Add("@name", searchField.Name);
            parameters.Add("@description", searchField.Description);
            parameters.Add("@webSite", searchField.WebSite);
            parameters.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@isActive", searchField.IsActive);
            parameters.Add("@isDeleted", searchField.IsDeleted);
            parameters.Add("@correlationId", correlationId);

            using (var tx = new TransactionScope(TransactionScopeOption.Required))
            {
                SearchFieldExpressions sfs = new SearchFieldExpressions(this.connectionString, this.currentUser);
                SearchFieldLinks sfls = new SearchFieldLinks(this.connectionString, this.currentUser);
                
                // The old children are read before the update procedure runs and inside the same
                // scope, so the comparisons below work against the state as it was before this
                // call.
                var oldSearchFieldExpressions = sfs.SelectForSearchField(searchField.SearchFieldId.Value);
                var old_searchFieldLinks = sfls.SelectAllBySearchFieldId(searchField.SearchFieldId.Value);
                var result = this.QueryMultiSelect(parameters, "cnfg_SearchFields_Update",
                    this.GetDataToFetch(withTags: true),
                    sf => sf.SearchFieldId.Value,
                    SearchFieldReader).Single();

                // Add Expressions to result, and Insert or Update.
                result.SearchFieldExpressions = searchField.SearchFieldExpressions;
                // Deletes run before inserts and updates for both expressions and links; the old
                // lists passed to the insert step still contain the deleted items.
                DeleteSearchFieldExpressionsInSearchField(result, oldSearchFieldExpressions, correlationId);
                InsertOrUpdateSearchFieldExpressionsInSearchField(result, oldSearchFieldExpressions, correlationId);

                // Add Search Field Links to result, and Insert or Update.
                result.SearchFieldLinks = searchField.SearchFieldLinks;
                DeleteSearchFieldLinksInSearchField(result, old_searchFieldLinks, correlationId);
                InsertOrUpdateSearchFieldLinksInSearchField(result, old_searchFieldLinks, correlationId);

                WithoutTransaction_SetTagsForItem(searchField, correlationId);
                
                tx.Complete();
            }

            // Reloads after the scope has ended, so the caller gets the committed state with every
            // child id filled in.
            return this.SelectById(searchField.SearchFieldId.Value);
        }

        /// <summary>
        /// Will Delete Search Field Expression from DB that's no longer part of Search Field.
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="oldSearchFieldExpressions"></param>
        /// <param name="correlationId"></param>
        private void DeleteSearchFieldExpressionsInSearchField(SearchField searchField,
            List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
        {
            // Old expressions that the comparer cannot match in the new list are deleted; a null
            // new list counts as empty, so every old expression is then deleted.
            List<SearchFieldExpression> missingSearchFieldExpressionsInResult =
                oldSearchFieldExpressions.Except(searchField.SearchFieldExpressions ?? new List<SearchFieldExpression>(),
                    new SearchFieldExpressionComparer()).ToList();

            SearchFieldExpressions wc = new SearchFieldExpressions(this.connectionString, this.currentUser);
            foreach (SearchFieldExpression searchFieldExpression in missingSearchFieldExpressionsInResult)
            {
                wc.Delete(searchFieldExpression, correlationId);
            }
        }

        /// <summary>
        /// Will Insert or Update all Search Field Expressions of the Search Field.
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="oldSearchFieldExpressions"></param>
        /// <param name="correlationId"></param>
        private void InsertOrUpdateSearchFieldExpressionsInSearchField(SearchField searchField,
            List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
        {
            // An empty or null list returns early; during Update any removals have already been
            // done by DeleteSearchFieldExpressionsInSearchField.
            if (searchField.SearchFieldExpressions == null ||
                searchField.SearchFieldExpressions.Count == 0)
                return;

            // Insert passes null, so every expression is treated as new.
            oldSearchFieldExpressions ??= new List<SearchFieldExpression>();
            
            SearchFieldExpressions wc = new SearchFieldExpressions(this.connectionString, this.currentUser);
            var id_comparer = new SearchFieldExpressionComparer();

            foreach (SearchFieldExpression searchFieldExpression in searchField.SearchFieldExpressions)
            {
                // Unlike links, an expression found in the old list is always updated, without
                // checking whether its data changed. For example, with old {A, B} and new {B, C},
                // B is updated and C is inserted, while A was already deleted earlier.
                if (!oldSearchFieldExpressions.Contains(searchFieldExpression, id_comparer))
                {
                    // We didn't have this one before, Insert the new one.
                    wc.Insert(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
                }
                else
                {
                    //We've already got this one, Update it.
                    var df = oldSearchFieldExpressions
                        .Single(df => id_comparer.Equals(df, searchFieldExpression));

                    // Update receives the field id separately, so the expression's own
                    // SearchFieldId does not need to be set first.
                    wc.Update(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
                }
            }
        }

        /// <summary>
        /// Will Delete Search Field Links if no longer needed.
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="oldSearchFieldLinks"></param>
        /// <param name="correlationId"></param>
        private void DeleteSearchFieldLinksInSearchField(SearchField searchField,
            List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
        {
            // Replacing null with an empty list also changes the caller's field, so
            // InsertOrUpdateSearchFieldLinksInSearchField then sees an empty list and returns
            // early, and every old link is deleted.
            if (searchField.SearchFieldLinks == null)
                searchField.SearchFieldLinks = new List<SearchFieldLink>(); // Make sure its init.
            
            // Matching uses the id comparer only; an old link whose id is missing from the new
            // list is deleted.
            var missing_SearchFieldLinks_in_result =
                oldSearchFieldLinks.Except(searchField.SearchFieldLinks, new SearchFieldLink_Id_Comparer())
                    .ToList();

            SearchFieldLinks wc = new SearchFieldLinks(this.connectionString, this.currentUser);
            foreach (SearchFieldLink searchFieldLink in missing_SearchFieldLinks_in_result)
            {
                // The WithoutTransaction_ variants are used here, so these deletes run in the
                // transaction opened by Update.
                wc.WithoutTransaction_Delete(searchFieldLink, correlationId);
            }
        }

        /// <summary>
        /// Will Insert or Update all Search Field Links that have been changed.
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="oldSearchFieldLinks"></param>
        /// <param name="correlationId"></param>
        private void InsertOrUpdateSearchFieldLinksInSearchField(SearchField searchField,
            List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
        {
            // Nothing to insert or update; removals were handled by the delete step.
            if (searchField.SearchFieldLinks == null ||
                searchField.SearchFieldLinks.Count == 0)
                return;

            oldSearchFieldLinks ??= new List<SearchFieldLink>();

            SearchFieldLinks wc = new SearchFieldLinks(this.connectionString, this.currentUser);
            // The id comparer decides whether a link is new or existing, and the data comparer
            // decides whether an existing one changed.
            var id_comparer = new SearchFieldLink_Id_Comparer();
            var data_comparer = new SearchFieldLink_Data_Comparer();

            foreach (SearchFieldLink searchFieldLink in searchField.SearchFieldLinks)
            {
                // SingleOrDefault throws if more than one old link matches the same new link.
                SearchFieldLink? matchingHeader = oldSearchFieldLinks.SingleOrDefault(sfl => id_comparer.Equals(sfl, searchFieldLink));
                if (matchingHeader == null)
                {
                    // We didn't have this one before, so we insert a new one.
                    searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
                    wc.WithoutTransaction_Insert(searchFieldLink, correlationId);
                }
                else
                {
                    //We've already got this one, get data. Update if needed.
                   
                    if (!data_comparer.Equals(matchingHeader, searchFieldLink))
                    {
                        // Update it
                        searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
                        wc.WithoutTransaction_Update(searchFieldLink, correlationId);
                    }
                }
            }
        }


        public SearchField SelectById(int searchFieldId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@searchFieldId", searchFieldId);

            // FirstOrDefault returns null when no row matches, even though the return type is not
            // marked nullable.
            return QueryMultiSelect(parameters, "cnfg_SearchFields_SelectByKey",
                GetDataToFetch(withTags: true),
                sf => sf.SearchFieldId.Value,
                SearchFieldReader).FirstOrDefault();
        }

        public SearchField? SelectByName(string name)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);

            // Gives null when no field has that name; if several match, the first row returned by
            // the procedure wins.
            return QueryMultiSelect(parameters, "cnfg_SearchFields_SelectByName",
                GetDataToFetch(withTags: true),
                sf => sf.SearchFieldId.Value,
                SearchFieldReader).FirstOrDefault();
        }


        /// <summary>
        /// Reader lists cached per instance; both are filled together on the first call to
        /// GetDataToFetch.
        /// </summary>
        private List<DataAccess.QueryMultiSelectData<SearchField>> _dataToFetch;
        private List<DataAccess.QueryMultiSelectData<SearchField>> _dataToFetch_withTags;

        private List<DataAccess.QueryMultiSelectData<SearchField>> GetDataToFetch(bool withTags = false)
        {
            if (_dataToFetch == null)
            {
                // Two separate builds give independent lists, so adding the tags reader to one
                // list leaves the other unchanged.
                _dataToFetch = this.BuildDataToFetch();
                _dataToFetch_withTags = this.BuildDataToFetch();
                // The tags reader is appended last, so a procedure used with withTags must return
                // its tag result set after the expression, operator and message-type sets.
                _dataToFetch_withTags.Add(this.MakeTagsReadMethod<SearchField>());
            }

            return withTags ? _dataToFetch_withTags : _dataToFetch;
        }

        private List<DataAccess.QueryMultiSelectData<SearchField>> BuildDataToFetch()
        {
            // The order must match the procedure's result sets: expressions, then operators, then
            // message types on expressions. ReadMessageTypes depends on ReadExpressions having
            // attached the expressions first.
            var fetch = new List<DataAccess.QueryMultiSelectData<SearchField>>()
            {
                this.MakeReadMethod<SearchField, SearchFieldExpression>(this.ReadExpressions),
                this.MakeReadMethod<SearchField, MathematicalOperator>(),
                this.MakeReadMethod<SearchField, MessageType>(this.ReadMessageTypes,
                    propertyName: "MessageTypesOnExpressions")
            };
            return fetch;
        }

        private List<SearchField> SearchFieldReader(SqlMapper.GridReader grid)
        {
            // Main reader for the general queries: columns from SearchFieldDataTypeId onward bind
            // to the data type, which is attached to its field before the field is returned.
            return grid.Read<SearchField, SearchFieldDataType, SearchField>((sf, _sfdt) =>
            {
                sf.SearchFieldDataType = _sfdt;
                return sf;
            }, "SearchFieldDataTypeId").ToList();
        }

        private void ReadExpressions(DataAccess.QueryMultiSelectData<SearchField> data,
            Dictionary<int, SearchField> itemDictionary, SqlMapper.GridReader grid)
        {
            {
                //Many to Many.
                grid.Read<int, SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly,
                        int>((
                        searchFieldId,
                        expression,
                        expressionType,
                        assembly) =>
                    {
                        // A row whose field id is not in the first result set raises
                        // KeyNotFoundException.
                        var currentSearchField = itemDictionary[searchFieldId];
                        expression.SearchFieldId = searchFieldId;
                        expression.MessageTypes = new List<MessageType>();

                        expression.SearchFieldExpressionType = expressionType;
                        // A null assembly is written as well, so Assembly ends up null when the
                        // row has no plugin columns; only a null expression type skips the
                        // assignment.
                        if (expressionType != null)
                            expressionType.Assembly = assembly;

                        currentSearchField
                            .SearchFieldExpressions
                            .Add(expression);

                        return 1;
                    }, "SearchFieldExpressionId,SearchFieldExpressionTypeId,PluginGuid")
                    .ToList();
            }
        }

        private void ReadMessageTypes(DataAccess.QueryMultiSelectData<SearchField> data,
            Dictionary<int, SearchField> itemDictionary, SqlMapper.GridReader grid)
        {
            {
                // First create dictionary with all SearchFieldExpressions, then use Dapper to read MessageTypes for each Search Field Expression.
                // Read Message Types inside of each Search Field Expression
                var expressions = itemDictionary.Values
                    .Where(sf => sf.SearchFieldExpressions != null)
                    .SelectMany(sf => sf.SearchFieldExpressions)
                    .Where(e => e.SearchFieldExpressionId != null).ToList()
                    .GroupBy(e => e.SearchFieldExpressionId.Value).ToDictionary(g => g.Key, g => g.First());

                // Rows for expression ids that are not in the dictionary are ignored; each matched
                // message type is added to the list that ReadExpressions initialised.
                grid.Read<int, MessageType, int>((searchFieldExpressionId, messageType) =>
                    {
                        // Look up the Search Field Expression.
                        if (expressions.TryGetValue(searchFieldExpressionId, out SearchFieldExpression?
                                expression))
                            expression.MessageTypes.Add(messageType);

                        return 1;
                    }, "MessageTypeId")
                    .ToList();
            }
        }

        /// <summary>
        /// Selects SearchField based on SearchFieldId.
        /// </summary>
        /// <param name="searchFieldId">SearchFieldId</param>
        /// <returns>Model item SearchField.</returns>
        [Obsolete("Use SelectById", true)]
        public SearchField SelectByKey(int searchFieldId)
        {
            return SelectById(searchFieldId);
        }
    }
}
