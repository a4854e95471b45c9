/*
 * Turns a search request's filters, group-by fields and post-group conditions into SQL text and
 * WITH clauses over the logged events, and lists the lookup tables that go with a search run on
 * another server. Config rows for search fields, event details, event comments and mapify fields
 * are read on first use and kept in per-instance dictionaries, so one instance serves one search
 * build. A filter passes from GetVarnameAndFilterType, which yields its column expression and
 * config row, into CreateSQLWithVarname, which picks the operator and fills its template in
 * CreateSqlWithVarname_Internal. Post-group filters are walked in the same breadth-first order by
 * RecursiveForEach and PostGroupSeries, so index N names the same [PostGroupValueN] column in
 * GetPostGroupValues, AddPostGroupValues and GetPostGroupFilters. StandardGroupedSelect joins
 * these pieces into the inner result, the post-group filter CTEs and the final [SearchResult].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers
{
    /// <summary>
    /// The four config caches are plain dictionaries with no locking, filled on demand and kept for
    /// the life of the instance. Members such as Parameterize, FormatLogDatabaseString,
    /// RecursiveContains and _mathematicalOperators are used here but not declared in this class.
    /// </summary>
    public class FlowSearchHelper : BaseLogDatabaseHelper
    {
        /// <summary>
        /// Each config context is built in the constructor from the same connection string and
        /// user, and is read only when one of the lookups below misses its cache.
        /// </summary>
        private readonly Config.SearchFields _searchFieldsContext;
        private readonly Config.EventDetails _eventDetailsContext;
        private readonly Config.EventComments _eventCommentsContext;
        private readonly Config.MapifyFields _mapifyFieldsContext;

        /// <summary>
        /// Kept for the LogSearchConfigurationRows readers that ConfigurationTables and
        /// ServiceViewTables create on every call.
        /// </summary>
        private readonly string _currentUser;

        /// <summary>
        /// Placed after the SELECT ... INTO that fills the temp table in StandardGroupedSelect, so
        /// that statement gets a fresh plan each run.
        /// </summary>
        public const string RecompileHint = "OPTION (RECOMPILE)";
        /// <summary>
        /// Row cap given to every configuration table and to its reader, both in
        /// ConfigurationTables and in ServiceViewTables.
        /// </summary>
        internal const int MaxConfigurationRows = 20000;
        /// <summary>
        /// Table variables filled from ConfigurationTables when the search is built for another
        /// server. The join strings below spell out the same names as literals, so renaming a
        /// constant means editing those strings too.
        /// </summary>
        internal const string MessageTypesTable = "@nnMessageTypes";
        internal const string TransportContractEndPointsTable = "@nnTcEndPoints";
        internal const string TransportContractMessageTypesTable = "@nnTcMessageTypes";
        internal const string TransportContractsTable = "@nnTransportContracts";
        internal const string OnlyServiceEndPointsTable = "@nnOnlyServiceEndPoints";
        internal const string OnlyServiceMessageTypesTable = "@nnOnlyServiceMessageTypes";
        internal const string StatusCodesTable = "@nnStatusCodes";
        /// <summary>
        /// Uses the same [MTN] alias as the local join from JoinMessageTypeName, so the
        /// [MTN].[Name] that FormatEventField emits for MessageTypeName resolves on either server.
        /// </summary>
        internal const string JoinMessageTypeNameOnAnotherServer = "\nLEFT JOIN @nnMessageTypes AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]";
        /// <summary>
        /// [TC] gets a row only when the event's end point and its message type both map to the
        /// same transport contract, because its ON clause checks both [EPITC] and [MTITC].
        /// </summary>
        internal const string JoinTransportContractsOnAnotherServer = "\r\nLEFT JOIN @nnTcEndPoints AS [EPITC] ON EPITC.[EndPointId] = [E].[EndPointId]\r\nLEFT JOIN @nnTcMessageTypes AS [MTITC] ON MTITC.[MessageTypeId] = [E].[MessageTypeId]\r\nLEFT JOIN @nnTransportContracts AS [TC] ON TC.[TransportContractId] = EPITC.[TransportContractId] AND TC.[TransportContractId] = MTITC.[TransportContractId]";
        /// <summary>
        /// Starts with AND, so it must be appended to a WHERE clause that already exists. It keeps
        /// an event only when its end point and its message type belong to one shared transport
        /// contract in the only-service tables.
        /// </summary>
        internal const string OnlyServiceIdsOnAnotherServer = "\r\nAND EXISTS (SELECT 1 FROM @nnOnlyServiceEndPoints AS [OEPITC]\r\n    JOIN @nnOnlyServiceMessageTypes AS [OMTITC] ON OMTITC.[TransportContractId] = OEPITC.[TransportContractId]\r\n    WHERE OEPITC.[EndPointId] = [E].[EndPointId] AND OMTITC.[MessageTypeId] = [E].[MessageTypeId])";
        /// <summary>
        /// Filled only when the group summary shows a Service, System, Integration or EndPoint
        /// repository column; see the later part of ConfigurationTables.
        /// </summary>
        internal const string SummaryServicePairsTable = "@nnSumServicePairs";
        internal const string SummaryServicesTable = "@nnSumServices";
        internal const string SummarySystemsTable = "@nnSumSystems";
        internal const string SummaryServicesInIntegrationsTable = "@nnSumServicesInIntegrations";
        internal const string SummaryIntegrationsTable = "@nnSumIntegrations";
        internal const string SummaryEndPointsTable = "@nnSumEndPoints";
        /// <summary>
        /// Table names for the service view; ServiceViewTables fills them for a given set of
        /// service ids.
        /// </summary>
        internal const string ServiceViewLogAgentSources = "@nnSvLogAgentSources";
        internal const string ServiceViewLogStatusCodes = "@nnSvLogStatusCodes";
        internal const string ServiceViewEndPoints = "@nnSvEndPoints";
        internal const string ServiceViewMessageTypes = "@nnSvMessageTypes";
        internal const string ServiceViewTransportContracts = "@nnSvTransportContracts";
        internal const string ServiceViewServices = "@nnSvServices";
        /// <summary>
        /// A temp table that lasts for the session. StandardGroupedSelect drops it and fills it
        /// again whenever post-group filters are present.
        /// </summary>
        internal const string MaterializedInnerTable = "#SearchResult_Inner";

        /// <summary>
        /// Per-id caches for config rows. Whatever SelectById returns is stored, so a later lookup
        /// of the same id returns the stored row without querying again.
        /// </summary>
        private readonly Dictionary<int, Model.Config.SearchField> _searchFieldsById = new();
        private readonly Dictionary<int, Model.Config.EventDetail> _eventDetailsById = new();
        /// <summary>
        /// Uses a case-insensitive key, so "MessageTypeName" and "messagetypename" share one entry;
        /// only the first spelling asked for is passed to SelectByName.
        /// </summary>
        private readonly Dictionary<string, Model.Config.EventDetail> _eventDetailsByName = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, Model.Config.EventComment> _eventCommentsById = new();
        private readonly Dictionary<int, Model.Config.MapifyField> _mapifyFieldsById = new();

        /// <summary>
        /// Builds one config context per kind of filter from the same connection string and user;
        /// no data is read until a lookup misses its cache.
        /// </summary>
        public FlowSearchHelper(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            _searchFieldsContext = new Config.SearchFields(connectionString, currentUser);
            _eventDetailsContext = new Config.EventDetails(connectionString, currentUser);
            _eventCommentsContext = new Config.EventComments(connectionString, currentUser);
            _mapifyFieldsContext = new Config.MapifyFields(connectionString, currentUser);
            _currentUser = currentUser;
        }

        /// <summary>
        /// Cache-first lookup: on a miss the row is read through the search field context and
        /// stored, so each id costs at most one read per instance. The lookups below work the same
        /// way for event details, comments and mapify fields.
        /// </summary>
        private Model.Config.SearchField SearchFieldById(int searchFieldId)
        {
            if (!_searchFieldsById.TryGetValue(searchFieldId, out var searchField))
            {
                searchField = _searchFieldsContext.SelectById(searchFieldId);
                _searchFieldsById[searchFieldId] = searchField;
            }
            return searchField;
        }
        internal Model.Config.KnownSearchFieldDataTypes EventDetailDataType(int eventDetailId)
        {
            // EventDetails never change - cached in FlowSearchHelper
            return EventDetailById(eventDetailId).GetKnownSearchFieldDataType();
        }
        private Model.Config.EventDetail EventDetailById(int eventDetailId)
        {
            if (!_eventDetailsById.TryGetValue(eventDetailId, out var eventDetail))
            {
                eventDetail = _eventDetailsContext.SelectById(eventDetailId);
                _eventDetailsById[eventDetailId] = eventDetail;
            }
            return eventDetail;
        }
        /// <summary>
        /// Same cache-first pattern, keyed by name; GetMessageTypeNameEventDetailId uses it to find
        /// the event detail id of the message type name.
        /// </summary>
        private Model.Config.EventDetail EventDetailByName(string name)
        {
            if (!_eventDetailsByName.TryGetValue(name, out var eventDetail))
            {
                eventDetail = _eventDetailsContext.SelectByName(name);
                _eventDetailsByName[name] = eventDetail;
            }
            return eventDetail;
        }
        private Model.Config.EventComment EventCommentById(int eventCommentId)
        {
            if (!_eventCommentsById.TryGetValue(eventCommentId, out var eventComment))
            {
                eventComment = _eventCommentsContext.SelectById(eventCommentId);
                _eventCommentsById[eventCommentId] = eventComment;
            }
            return eventComment;
        }
        private Model.Config.MapifyField MapifyFieldById(int mapifyFieldId)
        {
            if (!_mapifyFieldsById.TryGetValue(mapifyFieldId, out var mapifyField))
            {
                mapifyField = _mapifyFieldsContext.SelectById(mapifyFieldId);
                _mapifyFieldsById[mapifyFieldId] = mapifyField;
            }
            return mapifyField;
        }

        /// <summary>
        /// A SQL Server collation that is case-insensitive and accent-sensitive and supports
        /// supplementary characters; CollateSearchFieldValue applies it so that every search field
        /// comparison uses one collation.
        /// </summary>
        public const string SearchFieldValueCollation = "Latin1_General_100_CI_AS_SC";
        /// <summary>
        /// Picks the SQL shape from the operator text, checking in this order: BETWEEN, then
        /// {FIELD}, then {0}, then plain concatenation. varname is the column and varnameIsNull is
        /// its null-replaced form, which only the {FIELD} value branch and the numeric search field
        /// branch use. Every shape except MapifyMask starts with a space, so callers can append it
        /// straight after AND or OR.
        /// </summary>
        protected private string CreateSqlWithVarname_Internal(string varname, string varnameIsNull, Model.Config.Filter filter, List<string> parameters, Model.Config.MathematicalOperator mathematicalOperator, Model.Config.KnownSearchFieldDataTypes knownSearchFieldDataTypes, bool isSearchField = false)
        {
            string result = string.Empty;
            // BETWEEN is tested first because its template also holds FIELD. Replacing "FIELD"
            // with "2" turns {FIELD} into format slot {2}, and slots {0} and {1} take the two
            // range bounds.
            if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
            {
                #region BETWEEN
                // The value must look like "A - B"; only the first two tokens are used. A value
                // without the " - " separator yields one token, so reading between_tokens[1]
                // throws IndexOutOfRangeException.
                var between_tokens = filter.Value.Split(new[] { " - " }, StringSplitOptions.None);
                if (!mathematicalOperator.Operator.StartsWith(" ")) result += " ";
                // The lower bound must parse as a DateTimeOffset, or FormatException is thrown.
                // Slot {2} becomes ISNULL(column, lower bound minus one day), so a NULL column
                // value falls just before the range and BETWEEN excludes it.
                DateTimeOffset between_tokens_dateException = DateTimeOffset.Parse(between_tokens[0]);
                result += string.Format(mathematicalOperator.Operator.Replace("FIELD", "2"), Parameterize(between_tokens[0], parameters), Parameterize(between_tokens[1], parameters), $"ISNULL({varname}, {Parameterize(SqlDateText(between_tokens_dateException.AddDays(-1)), parameters)})");
                #endregion
            }
            else if (mathematicalOperator.Operator.IndexOf("{FIELD}") > -1)
            {
                #region {FIELD}
                // For mapify masks the operator holds a bitmask expression in which {FIELD} is
                // swapped for the column. This branch returns early and adds no leading space.
                if (knownSearchFieldDataTypes == Model.Config.KnownSearchFieldDataTypes.BitwiseInteger)
                {
                    // The operator holds the bitmask expression, {0} and {1} are set per value.
                    string opratorExpression = mathematicalOperator.Operator.Replace("{FIELD}", varname);
                    // A DisplayName holding "In" means the value is a JSON array of strings, and
                    // each element becomes a mask term. "Not" switches the joiner from OR to AND,
                    // and "Not In" also contains "In", so both reach this branch. An empty array
                    // makes Aggregate throw InvalidOperationException.
                    if (mathematicalOperator.DisplayName.IndexOf("In") > -1)
                    {
                        var inValues = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filter.Value);
                        var logicalOperator = "OR";
                        if (mathematicalOperator.DisplayName.IndexOf("Not") > -1)
                            logicalOperator = "AND";
                        result += string.Format("({0})", inValues.Select(v => SetOperatorBitmaskAndValue(opratorExpression, v)).Aggregate((v, next) => $"{v} {logicalOperator} {next}"));
                    }
                    else
                    {
                        result += SetOperatorBitmaskAndValue(opratorExpression, filter.Value);
                    }
                    return result;
                }
                // Adds the separating space unless the template already starts with one.
                if (!mathematicalOperator.Operator.StartsWith(" ")) result += " ";
                // IS NULL and IS NOT NULL templates take no value, so {FIELD} becomes {0} and the
                // raw column fills it, with no null replacement.
                if (mathematicalOperator.Operator.IndexOf("IS NULL") > -1 || mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
                {
                    result += string.Format(mathematicalOperator.Operator.Replace("FIELD", "0"), varname);
                }
                else
                {
                    // {FIELD} becomes {1}: slot {0} receives the parameterized value and slot {1}
                    // the null-replaced column, so for search fields a NULL value is compared
                    // through its ISNULL replacement.
                    result += string.Format(mathematicalOperator.Operator.Replace("FIELD", "1"), Parameterize(filter, mathematicalOperator, parameters), varnameIsNull);
                }
                #endregion
            }
            else if (mathematicalOperator.Operator.IndexOf("{0}") > -1)
            {
                #region {0}
                // Templates with only {0} carry the value slot themselves, and the column is
                // placed before them.
                string sqlEndAddition = "";
                string sqlvalue = Parameterize(filter, mathematicalOperator, parameters);
                // LIKE on text-like types gets ESCAPE '\' so that a backslash in the value can
                // mark % or _ as literal; numeric types never get the clause.
                if (knownSearchFieldDataTypes != Model.Config.KnownSearchFieldDataTypes.Integer
                    && knownSearchFieldDataTypes != Model.Config.KnownSearchFieldDataTypes.LongInteger
                    && knownSearchFieldDataTypes != Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals
                    && knownSearchFieldDataTypes != Model.Config.KnownSearchFieldDataTypes.Double
                    && mathematicalOperator.Operator.IndexOf("LIKE") > -1)
                    sqlEndAddition = @" ESCAPE '\'";
                // The parameter text fills {0} here, so the template decides where the value goes
                // relative to the operator.
                string inner =
                    string.Format(mathematicalOperator.Operator, sqlvalue);

                result = result + @" " + varname + inner + sqlEndAddition;
                #endregion
            }
            else if (isSearchField)
            {
                // Search field values are stored as text, so for numeric types the null-replaced
                // expression is wrapped in CONVERT and the comparison is numeric. For example
                // Integer gives " CONVERT(INT, ISNULL(<collated column>, n))" followed by the
                // operator and the parameter.
                var conversions = new Dictionary<Model.Config.KnownSearchFieldDataTypes, string>
                {
                    { Model.Config.KnownSearchFieldDataTypes.Integer,  "INT" },
                    { Model.Config.KnownSearchFieldDataTypes.LongInteger,     "BIGINT" },
                    { Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals,  "NUMERIC(18,2)" },
                    { Model.Config.KnownSearchFieldDataTypes.Double,   "FLOAT" }
                };
                if (conversions.ContainsKey(knownSearchFieldDataTypes))
                    result = $" CONVERT({conversions[knownSearchFieldDataTypes]}, {varnameIsNull}){mathematicalOperator.Operator}{Parameterize(filter, mathematicalOperator, parameters)}";
                else
                    result = result + @" " + varname + mathematicalOperator.Operator + Parameterize(filter, mathematicalOperator, parameters);
            }
            else
            {
                // Event details, comments and mapify fields reach this branch as column, operator
                // and parameter with no null replacement, so rows where the column is NULL follow
                // SQL's usual NULL comparison.
                result = result + @" " + varname + mathematicalOperator.Operator + Parameterize(filter, mathematicalOperator, parameters);
            }
            return result;
        }
        /// <summary>
        /// obj must be the config row that GetVarnameAndFilterType returned with varname, and it is
        /// cast to the type matching FilterType, so a mismatched row throws InvalidCastException.
        /// Search fields take their operator from the field's own list, and the other types take it
        /// from the shared list. Single throws when the id is missing or listed twice.
        /// </summary>
        private string CreateSQLWithVarname(string varname, Model.Config.Filter filter, Model.Config.LogDatabase logDatabase, List<string> parameters, object obj = null)
        {
            string sql = null;

            if (filter.FilterType == Model.Config.FilterType.SearchField)
            {

                var sf = (Model.Config.SearchField)obj;
                var knownSearchFieldDataTypes = sf.GetKnownSearchFieldDataType();
                var mO = sf.MathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                // The ISNULL replacement is computed for every search field filter, but only the
                // {FIELD} value branch and the numeric CONVERT branch use it.
                var sfvValueNullReplace = SfvValueNullReplace(varname, mO.Operator, knownSearchFieldDataTypes, filter.Value);
                sql = CreateSqlWithVarname_Internal(varname, sfvValueNullReplace, filter, parameters, mO, knownSearchFieldDataTypes, true);
            }
            else if (filter.FilterType == Model.Config.FilterType.EventDetail)
            {
                var knownSearchFieldDataTypes = ((Model.Config.EventDetail)obj).GetKnownSearchFieldDataType();
                var mO = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                sql = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mO, knownSearchFieldDataTypes, false);
            }
            else if (filter.FilterType == Model.Config.FilterType.EventComment)
            {
                var baseECname = ((Model.Config.EventComment)obj);
                var knownSearchFieldDataTypes = baseECname.GetKnownSearchFieldDataType();
                var mO = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

                // Use a NOT EXISTS check if the positive exists.
                var positiveOp = PositiveOfNegatedOperator(mO.Operator);
                // This path needs a log database and a column under [EC]., which
                // FormatEventCommentField gives when fullName is true. Post-group columns such as
                // [PostGroupValueN] or SR.[...] skip it and use the plain comparison below. Events
                // are excluded when any of their comments matches the positive operator, and
                // events with no comments pass.
                if (positiveOp != null && logDatabase != null && varname.StartsWith("[EC].", StringComparison.Ordinal))
                {
                    // A copy of the operator with only its text swapped for the positive form, so
                    // CreateSqlWithVarname_Internal still picks the right branch for it.
                    var pos = new Model.Config.MathematicalOperator
                    {
                        MathematicalOperatorId = mO.MathematicalOperatorId,
                        DisplayName = mO.DisplayName,
                        Operator = positiveOp,
                    };
                    // Moves the column onto the subquery's alias, for example "[EC].[Text]"
                    // becomes "[ECN].[Text]".
                    var rowVar = "[ECN]." + varname["[EC].".Length..];
                    var rowSql = CreateSqlWithVarname_Internal(rowVar, rowVar, filter, parameters, pos, knownSearchFieldDataTypes, false);
                    // For TextLatest the NOT EXISTS checks only the newest comment of the event,
                    // chosen by Created descending, to match what the joined [EC] row stands for.
                    var rowLatestExtra = baseECname.Name == "TextLatest"
                        ? " AND [ECN].[CommentId]=(SELECT TOP 1 [EC2].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [EC2]") + " WHERE ([EC2].[EventId]=[E].[EventId]) ORDER BY [EC2].[Created] Desc)"
                        : string.Empty;
                    return $" NOT EXISTS (SELECT 1 FROM {FormatLogDatabaseString(logDatabase, "[Comments] AS [ECN]")} WHERE [ECN].[EventId]=[E].[EventId] AND ({rowSql}){rowLatestExtra})";
                }

                // Any other comment operator compares the joined [EC] row directly.
                sql = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mO, knownSearchFieldDataTypes, false);
                // The extra AND runs only when a log database is given, because
                // FormatLogDatabaseString needs it to name the Comments table.
                if (baseECname.Name == "TextLatest" && logDatabase != null)
                    sql +=
                        " AND CommentId=(SELECT TOP 1 [EC2].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [EC2]") + // Unable to join = EventComments on another server because we need the latest one (subquery)
                        " WHERE ([EC2].[EventId]=[EC].EventId) ORDER BY [EC2].[Created] Desc)";
            }
            else if (filter.FilterType == Model.Config.FilterType.MapifyField)
            {
                var knownSearchFieldDataTypes = ((Model.Config.MapifyField)obj).GetKnownSearchFieldDataType();
                var mO = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                sql = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mO, knownSearchFieldDataTypes, false);
            }
            else
            {
                // Mapify filters are handled above, so only an unknown filter type reaches this
                // throw.
                throw new NotImplementedException("The given filter type is not implemented");
            }
            return sql;
        }

        // Maps a negated operator to its positive counterpart with the same operand:
        //   "NOT LIKE" -> "LIKE"
        //   "<>"       -> "="
        // Returns null when the operator is not negated.
        public static string PositiveOfNegatedOperator(string op)
        {
            // Null and empty operators are treated as not negated.
            if (string.IsNullOrEmpty(op))
                return null;
            // Order matters: test NOT LIKE BEFORE "<>" so we strip only the NOT prefix.
            var k = op.IndexOf("NOT LIKE", StringComparison.OrdinalIgnoreCase);
            // Remove takes out exactly four characters at the match, so " NOT LIKE {0}" becomes "
            // LIKE {0}". Any spacing around the operator is kept, and the search ignores case.
            if (k > -1)
                return op.Remove(k, "NOT ".Length);
            // Only an operator whose trimmed text is exactly "<>" qualifies, and its surrounding
            // spaces are kept, so " <> " becomes " = ". Other negations such as NOT IN return null
            // and keep the plain path.
            if (op.Trim() == "<>")
                return op.Replace("<>", "=");
            return null;
        }

        /// <summary>
        /// Returns the column expression and the config row for a filter; the second tuple name
        /// says filter type, but it holds that row. The .Value on the matching id throws
        /// InvalidOperationException when the filter lacks that id. Column forms: search field
        /// gives the collated [SFVn].[Value], event detail gives [E].[...], comment gives
        /// [EC].[...], and mapify gives the bracketed name.
        /// </summary>
        private (string varname, object filterType) GetVarnameAndFilterType(Model.Config.Filter filter)
        {
            string varname = null;
            object obj = null;

            if (filter.FilterType == Model.Config.FilterType.SearchField)
            {
                var sf = SearchFieldById(filter.SearchFieldId.Value);
                obj = sf;
                // collate defaults to true, so search field id 7 gives
                // "CONVERT(NVARCHAR(MAX),[SFV7].[Value]) COLLATE Latin1_General_100_CI_AS_SC" for
                // comparisons.
                varname = FormatSearchField(filter.SearchFieldId.Value);
            }
            else if (filter.FilterType == Model.Config.FilterType.EventDetail)
            {
                var eventDetail = EventDetailById(filter.EventDetailId.Value);
                obj = eventDetail;
                varname = FormatEventField(eventDetail.Name, true, false);
            }
            else if (filter.FilterType == Model.Config.FilterType.EventComment)
            {
                var ec = EventCommentById(filter.EventCommentId.Value);
                obj = ec;
                varname = FormatEventCommentField(ec.Name, true, false);
            }
            else if (filter.FilterType == Model.Config.FilterType.MapifyField)
            {
                var mf = MapifyFieldById(filter.MapifyFieldId.Value);
                obj = mf;
                varname = FormatMapifyField(mf.Name, true, false);
            }
            else
            {
                throw new NotImplementedException("The given filter type is not implemented");
            }
            return (varname, obj);
        }
        /// <summary>
        /// Single over the shared operator list: throws InvalidOperationException when the id is
        /// unknown or duplicated.
        /// </summary>
        internal Model.Config.MathematicalOperator GetMathematicalOperator(int operatorId)
        {
            return _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == operatorId);
        }
        /// <summary>
        /// Override used by the base class's filter handling; it resolves the column and config row
        /// and then builds the predicate, which adds values to parameters as it goes.
        /// </summary>
        protected internal override string CreateSQLFromFilter(Model.Config.Filter filter, Model.Config.LogDatabase logDatabase, List<string> parameters)
        {
            var (varname, obj) = GetVarnameAndFilterType(filter);
            return CreateSQLWithVarname(varname, filter, logDatabase, parameters, obj);
        }

        /// <summary>
        /// Returns the comma-joined select list for the inner result, in this order: group-by
        /// columns with aliases, then one PostGroupValue column per post-group filter (only when
        /// something is grouped), then each always-added event detail that is not already grouped.
        /// Grouping on the same Id and Type twice adds one column only.
        /// </summary>
        internal string AddGroupFilters(Model.Log.Search.SearchParameters searchParameters, List<string> alwaysAddEventDetails)
        {
            // Expressions (opening of sqlSb is still an expression)
            List<string> sqlSb = new();

            // Filters for always added event detail values
            Dictionary<string, bool> eventDetailsAdded = new();

            // Add Group Filters
            if (searchParameters.GroupBy is { Count: > 0 })
            {
                // Distinct - the user can only group once per field
                foreach (var groupByField in searchParameters.GroupBy
                    .DistinctBy(g => new { g.Id, g.Type }))
                {
                    // With fullNameWithAs and fullName both true the expression carries its alias,
                    // for example "CONVERT(...[SFV7].[Value]) COLLATE ... AS SFV7", matching the
                    // bare names CreateGroupBy later uses on the inner result.
                    var groupByFieldName = CreateDataTypeGroupBy(groupByField, true, true);
                    sqlSb.Add(groupByFieldName);

                    if (groupByField.Type == Model.Config.FilterType.EventDetail)
                    {
                        var eventDetail = EventDetailById(groupByField.Id);
                        eventDetailsAdded[eventDetail.Name] = true;
                    }
                }
            }

            // Post-group values are added only when at least one group-by column exists, because
            // their filters and ranks work per group.
            if (sqlSb.Count > 0)
            {
                AddPostGroupValues(searchParameters, sqlSb);
            }

            // Add already added groupBy event details as the last always added values
            // these should not be able to break ordering.
            foreach (var ed in alwaysAddEventDetails)
            {
                // The match is exact and case-sensitive against the event detail names recorded
                // above, so an always-added name spelled differently would be added a second time.
                if (!eventDetailsAdded.ContainsKey(ed))
                {
                    // Full name with alias, so "ProcessingUser" comes out as "[E].[CreatedBy] AS
                    // [ProcessingUser]" and plain names as "[E].[Name]".
                    sqlSb.Add(FormatEventField(ed, true, true));
                }
            }

            return string.Join(",", sqlSb);
        }
        /// <summary>
        /// Appends "expression AS PostGroupValueN" for each post-group filter, in RecursiveForEach
        /// order, to the given list or to a new one, and returns that list. N has to match the
        /// index PostGroupSeries gives the same filter.
        /// </summary>
        internal List<string> AddPostGroupValues(Model.Log.Search.SearchParameters searchParameters, List<string> strBuilder = null)
        {
            if (strBuilder == null)
                strBuilder = [];

            // Add post group conditions
            if (searchParameters.PostGroupFilterGroups is { Count: > 0 })
            {
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter postGroupFilter, int pgIdx) =>
                    {
                        strBuilder.Add(CreatePostGroupSqlVar(postGroupFilter, pgIdx));
                    });
            }
            return strBuilder;
        }
        /// <summary>
        /// Builds the extra column list for the grouped inner select. It needs both group-by fields
        /// and post-group filters, and otherwise returns an empty string. The result starts with a
        /// comma when not empty, for example ",[PostGroupValue0],DENSE_RANK() OVER (...) AS
        /// PostGroupRank0", so it can follow "*".
        /// </summary>
        internal string GetPostGroupValues(Model.Log.Search.SearchParameters searchParameters, bool includeValues = true, bool includeRowNumbers = true)
        {
            // Expression
            List<string> strBuilder;

            // Add post group conditions
            if (searchParameters.GroupBy is { Count: > 0 } && searchParameters.PostGroupFilterGroups is { Count: > 0 })
            {
                strBuilder = [];
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter postGroupFilter, int pgIdx) =>
                    {
                        // The operator is looked up even when row numbers are not wanted, so an
                        // unknown PostGroupOperatorId throws either way.
                        var opr = GetMathematicalOperator(postGroupFilter.PostGroupOperatorId);
                        if (includeValues)
                            strBuilder.Add(GetPostGroupSqlVar(pgIdx));

                        if (includeRowNumbers)
                        {
                            // Rank 1 marks the latest row per group, ordered by LogDateTime then
                            // SequenceNo. DENSE_RANK gives tied rows the same rank, so several
                            // rows can share rank 1. GetPostGroupFilters reads [PostGroupRankN]=1.
                            if (opr.Description == "[LATEST]")
                            {
                                strBuilder.Add($"DENSE_RANK() OVER (PARTITION BY {CreateGroupBy(searchParameters)} " +
                                               $"ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS PostGroupRank{pgIdx}");
                            }
                            else if (opr.Description == "[FIRST]")
                            {
                                strBuilder.Add($"DENSE_RANK() OVER (PARTITION BY {CreateGroupBy(searchParameters)} " +
                                               $"ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS PostGroupRank{pgIdx}");
                            }
                        }
                    });

                var result = string.Join(",", strBuilder);
                return (result != "" ? ",":string.Empty) + result;
            }
            return string.Empty;
        }
        /// <summary>
        /// Gives the bare column names of the inner result, for example "SFV7, [LogText],
        /// [EventCommentText]", in the alias form AddGroupFilters produced. Unlike GetGroupBy it
        /// keeps duplicate group-by entries, and a null GroupBy gives an empty string.
        /// </summary>
        internal string CreateGroupBy(Model.Log.Search.SearchParameters searchParameters)
        {
            if (searchParameters.GroupBy != null)
            {
                List<string> strBuilder = [];
                foreach (var groupByValue in searchParameters.GroupBy)
                {
                    strBuilder.Add(CreateDataTypeGroupBy(groupByValue, true, false));
                }
                return string.Join(", ", strBuilder);
            }
            return string.Empty;
        }
        // Maximum length of a text group key that is grouped as a bounded value.
        private const int GroupKeyMaxLength = 4000;

        // Event details that are grouped as a bounded text value - see CreateDataTypeGroupBy.
        private static readonly HashSet<string> BoundedGroupKeyEventDetails = new(StringComparer.OrdinalIgnoreCase)
        {
            "ApplicationInterchangeId"
        };
        /// <summary>
        /// Always returns the distinct bare group-by names. When getResult is set it also fills
        /// result with "CONVERT(NVARCHAR(MAX),expr) AS [Value0], ..." and groupByNames with
        /// "[Value0], ...", numbered in the same distinct order. With no group-by, all three
        /// strings are empty.
        /// </summary>
        internal string GetGroupBy(Model.Log.Search.SearchParameters searchParameters, bool getResult, out string result, out string groupByNames, bool groupByResultWithAs = false, bool groupBySpecialCase = false)
        {
            // Expressions
            List<string> strBuilder = [];
            result = string.Empty;
            groupByNames = string.Empty;

            // Add Group Filtering
            if (searchParameters.GroupBy is { Count: > 0 })
            {
                // Expression
                List<string> strBuilderResult = [];
                // Expression
                List<string> strBuilderResultNames = [];
                int index = 0;

                // Distinct - the user can only group once per field
                foreach (var groupByField in searchParameters.GroupBy
                    .DistinctBy(g => new {g.Id, g.Type}))
                {
                    var groupByFieldName = CreateDataTypeGroupBy(groupByField, true, false);
                    strBuilder.Add(groupByFieldName);

                    // Always use the generated value because of special case for comments and timestamps.
                    if (getResult)
                    {
                        // fullName is false here, so the alias flag changes only comment columns
                        // ([EventCommentText] rather than [Text]); search fields and event details
                        // ignore it. With groupBySpecialCase set, only comment columns use the
                        // alias form.
                        var groupByFieldResult = CreateDataTypeGroupBy(groupByField, groupBySpecialCase ? groupByField.Type == Model.Config.FilterType.EventComment : groupByResultWithAs, false);
                        strBuilderResult.Add($"CONVERT(NVARCHAR(MAX),{groupByFieldResult}) AS [Value{index}]");
                        strBuilderResultNames.Add($"[Value{index}]");
                        index++;
                    }
                }

                result = string.Join(", ", strBuilderResult);
                groupByNames = string.Join(", ", strBuilderResultNames);
            }
            return string.Join(", ", strBuilder);
        }
        /// <summary>
        /// For each log database, selects that database's comments for the events listed in
        /// uniqueEventsTableName. [EventCommentNumber] 1 marks each event's newest comment, and the
        /// per-database queries are combined with UNION. With no comments requested, a single
        /// all-NULL row with the same columns keeps [EventComments] usable. withAs false returns
        /// the bare query rather than the ", [EventComments] AS (...)" clause.
        /// </summary>
        internal string GetWithCommentsToDisplay(List<Model.Config.LogDatabase> logDatabases, List<Model.Config.EventComment> eventComments, string uniqueEventsTableName = "[UniqueEventIds]", bool withAs = true)
        {
            string sql;

            // Fetch comment if asking for values 
            if (eventComments != null && eventComments.Count > 0)
            {
                int c = 0;
                string comments_union = string.Empty;
                foreach (var logdb in logDatabases)
                {
                    string eventComment_sql = $"SELECT \r\n" +
                    $"                            EC.[CommentId],EC.[EventId],EC.[Text],EC.[CreatedBy],EC.[Created]\r\n" +
                    $"                            ,ROW_NUMBER() OVER ( PARTITION BY EC.[EventId] ORDER BY EC.[Created] DESC ) AS [EventCommentNumber]\r\n" +
                    $"                        FROM {FormatLogDatabaseString(logdb, "[Comments] AS [EC]")} \r\n" +
                    $"                        JOIN {uniqueEventsTableName} AS [EUID] ON [EUID].[LogDatabaseId] = {logdb.LogDatabaseId} AND [EUID].[EventId] = EC.[EventId]";
                    // The first query gets a trailing line break and every later one is prefixed
                    // with UNION. UNION also removes rows that are identical across the databases.
                    if (c == 0)
                    {
                        comments_union = "(" + eventComment_sql + ")" + "\r\n";
                    }
                    else
                    {
                        comments_union = comments_union + "UNION\r\n" + "(" + eventComment_sql + ")";
                    }
                    c++;
                }
                if (!withAs)
                    return comments_union;
                return $", [EventComments] AS (" + comments_union + ")";
            }
            else
            {
                sql = "SELECT NULL AS [CommentId], NULL AS [EventId], NULL AS [Text], NULL AS [CreatedBy], NULL AS [Created], NULL AS [EventCommentNumber]";
                if (!withAs)
                    return sql;
                return $", [EventComments] AS (" + sql + ")";
            }
        }


        /// <summary>
        /// Fills the bitmask expression: {0} gets the mask and {1} the value to compare. A positive
        /// input keeps its number as the mask with the fixed value 2047. A negative input uses its
        /// absolute value for both, so "4" gives (4, 2047) and "-4" gives (4, 4); zero gives (0,
        /// 0). int.Parse throws FormatException on non-integer text.
        /// </summary>
        private static string SetOperatorBitmaskAndValue(string opratorExpression, string inValue)
        {
            int value;
            // If positive value: the mask with all other bits set
            //    negative value: the negated mask as both mask and value.
            int mask1 = int.Parse(inValue);
            if (mask1 > 0)
            {
                value = 2047;
            }
            else
            {
                mask1 = -mask1;
                value = mask1;
            }
            return string.Format(opratorExpression, mask1, value);
        }

        // Used by drill-down links to remove Null in the leaf detail.
        // It is used (only) if getting leaf details on specific group by.
        internal string ExcludeNullValues(Model.Log.Search.SearchGroupBy groupBy)
        {
            // Search field values are compared here without the collation wrapper, and any type
            // other than SearchField or EventDetail is treated as an event comment.
            if (groupBy.Type == Model.Config.FilterType.SearchField)
            {
                return " AND " + FormatSearchField(groupBy.Id, true, false) + " IS NOT NULL";
            }
            else if (groupBy.Type == Model.Config.FilterType.EventDetail)
            {
                var ed = EventDetailById(groupBy.Id);
                return " AND " + FormatEventField(ed.Name) + " IS NOT NULL";
            }
            else
            {
                var ed = EventCommentById(groupBy.Id);
                return " AND " + FormatEventCommentField(ed.Name) + " IS NOT NULL";
            }
        }
        /// <summary>
        /// For example "[SFV7].[Value]" becomes "CONVERT(NVARCHAR(MAX),[SFV7].[Value]) COLLATE
        /// Latin1_General_100_CI_AS_SC"; the CONVERT lets the collation apply whatever the column's
        /// own type is.
        /// </summary>
        public static string CollateSearchFieldValue(string column) => $"CONVERT(NVARCHAR(MAX),{column}) COLLATE {SearchFieldValueCollation}";
        /// <summary>
        /// The full name gives "[SFV7].[Value]", wrapped with the collation when collate is set.
        /// The short name gives "[Value7]". A null id drops the number and gives "[SFV].[Value]".
        /// </summary>
        private string FormatSearchField(int? SearchFieldId, bool fullName = true, bool collate = true)
        {
            string retval = $"[{(fullName ? "SFV" : "Value")}{(SearchFieldId.HasValue ? SearchFieldId.Value.ToString() : string.Empty)}]{(fullName ? ".[Value]" : string.Empty)}";
            return fullName && collate ? CollateSearchFieldValue(retval) : retval;
        }
        /// <summary>
        /// ProcessingUser reads [E].[CreatedBy] and MessageTypeName reads [MTN].[Name]; only these
        /// two get an AS alias, and only when fullName and fullNameAs are both set. Every other
        /// name maps straight to "[E].[Name]", or to "[Name]" for the short form.
        /// </summary>
        private string FormatEventField(string name, bool fullName = true, bool fullNameAs = false)
        {
            if (name == "ProcessingUser")
                return fullName ? "[E].[CreatedBy]" + (fullNameAs ? " AS [ProcessingUser]" : string.Empty) : "[ProcessingUser]";
            // Joined from the MessageTypes table (see JoinMessageTypeName).
            if (name == "MessageTypeName")
                return (fullName ? "[MTN]." : string.Empty) + "[" + (fullName ? "Name" : name) + "]" + (fullNameAs & fullName ? " AS [MessageTypeName]" : string.Empty);
            return (fullName ? "[E]." : string.Empty) + "[" + name + "]";
        }
        /// <summary>
        /// TextLatest reads the same Text column as plain comments; the restriction to the newest
        /// comment is added elsewhere. The full form gives "[EC].[Text]", with " AS
        /// [EventCommentText]" when nameAs is set. The short form gives "[Text]", or
        /// "[EventCommentText]" when nameAs is set.
        /// </summary>
        private string FormatEventCommentField(string name, bool fullName = true, bool nameAs = false)
        {
            if (name == "TextLatest")
                name = "Text";
            if (fullName)
                return (fullName ? "[EC]." : string.Empty) + "[" + name + "]" + (nameAs ? " AS [EventComment" + name + "]" : string.Empty);
            else
            {
                if (!nameAs)
                    return "[" + name + "]";
                else
                    return "[EventComment" + name + "]";
            }
        }
        /// <summary>
        /// Ignores both flags and returns the bracketed name. It is virtual, so a derived helper
        /// can supply a qualified form.
        /// </summary>
        protected virtual string FormatMapifyField(string name, bool fullName = true, bool nameAs = false)
        {
            return $"[{name}]";
        }
        /// <summary>
        /// Full names map the five known repositories to their alias's Name column, for example
        /// "EndPoint" gives "EP.[Name]", and an unknown name gives null. The short form is "[Name]"
        /// for any repository.
        /// </summary>
        private string FormatRepositoryField(string name, bool fullName = true)
        {
            if (fullName)
            {
                if (name == "MessageType")
                    return "MTN.[Name]";
                if (name == "EndPoint")
                    return "EP.[Name]";
                if (name == "Integration")
                    return "I.[Name]";
                if (name == "Service")
                    return "SE.[Name]";
                if (name == "System")
                    return "SY.[Name]";
            }
            else
            {
                return $"[Name]";
            }
            return null;
        }

        /// <summary>
        /// Invariant culture with seven fraction digits and the offset, for example
        /// "yyyy-MM-ddTHH:mm:ss.fffffff+hh:mm", which matches DATETIMEOFFSET(7) precision and does
        /// not depend on the server's culture.
        /// </summary>
        public static string SqlDateText(DateTimeOffset value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "R" formats so the text parses back to the same value, and invariant culture always uses
        /// '.' as the decimal point.
        /// </summary>
        public static string SqlNumberText(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string SqlNumberText(float value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Wraps the column in ISNULL with a replacement that fails the comparison for plain
        /// numbers. For value 10: "&gt;=" gives 9, "&lt;=" and "=" and "&lt;" give 11, "&gt;" gives
        /// 9, and "&lt;&gt;" gives 10, so a NULL never matches. Unparseable numbers leave "0", text
        /// always uses '' and the default case throws. The result is used only where
        /// CreateSqlWithVarname_Internal reads varnameIsNull.
        /// </summary>
        private string SfvValueNullReplace(string varname, string @operator, Model.Config.KnownSearchFieldDataTypes knownSearchFieldDataTypes, string value)
        {
            string nullReplaceValue = "0";

            // Adjust the value to a likely candidate of a result set.
            // <> : Items might produce empty result if stuff not matching does not exist. A replacement value is needed.
            long valuePlusOne = 0;// no value or <> works with old replacement value
            // The order of checks matters: ">=" and "<=" come before "=", ">" and "<", and "<>"
            // comes before "=", because each shorter operator is a substring of a longer one; any
            // other operator, such as LIKE, keeps offset 0.
            if (@operator.IndexOf(">=") > -1) valuePlusOne = -1L;
            else if (@operator.IndexOf("<=") > -1) valuePlusOne = 1L;
            else if (@operator.IndexOf("<>") > -1) valuePlusOne = 0L;
            else if (@operator.IndexOf("=") > -1) valuePlusOne = 1L;
            else if (@operator.IndexOf(">") > -1) valuePlusOne = -1L;
            else if (@operator.IndexOf("<") > -1) valuePlusOne = 1L;
            else if (@operator.IndexOf(" NOT IN (") > -1) { value = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value).FirstOrDefault() ?? ""; valuePlusOne = 0L; }
            else if (@operator.IndexOf(" IN (") > -1) { value = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value).FirstOrDefault() ?? ""; valuePlusOne = 1L; }
            switch (knownSearchFieldDataTypes)
            {
                case Model.Config.KnownSearchFieldDataTypes.Integer:
                // MapifyMask values are handled as integers here, so a mask filter gets an integer
                // replacement the same way.
                case Model.Config.KnownSearchFieldDataTypes.BitwiseInteger:
                    {
                        if (int.TryParse(value, out var tryvalue_int))
                        {
                            nullReplaceValue = (tryvalue_int + (int)valuePlusOne).ToString();
                        }
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.LongInteger:
                    {
                        if (long.TryParse(value, out var tryvalue_long))
                        {
                            nullReplaceValue = (tryvalue_long + valuePlusOne).ToString();
                        }
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals:
                    {
                        if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var tryvalue_float))
                        {
                            nullReplaceValue = SqlNumberText(tryvalue_float + valuePlusOne);
                        }
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.Double:
                    {
                        if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var tryvalue_double))
                        {
                            nullReplaceValue = SqlNumberText(tryvalue_double + valuePlusOne);
                        }
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.DateTimeWithOffset:
                    {
                        if (DateTimeOffset.TryParse(value, out var tryvalue_datetimeoffset))
                        {
                            #region Rigid way to search for dates > <
                            // With offset 0 the original date text is kept unchanged. Otherwise
                            // the date moves by one day, using the same sign rule as the numbers,
                            // and is written with SqlDateText. Text that is not a date falls back
                            // to a fixed literal, and every result is quoted.
                            if (valuePlusOne == 0)
                            {
                                nullReplaceValue = value;
                            }
                            else
                            {
                                nullReplaceValue = SqlDateText(tryvalue_datetimeoffset.AddDays(valuePlusOne));
                            }
                            #endregion
                        }
                        else
                        {
                            nullReplaceValue = "1990-01-01T00:00:00Z";
                        }
                        nullReplaceValue = string.Format(@"'{0}'", nullReplaceValue); 
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.GUID:
                    {
                        if (Guid.TryParse(value, out var tryvalue_guid))
                        {
                            #region Rigid way to search for Guid > <
                            // Offset 0 keeps the original GUID. Ordered operators instead pick one
                            // of the two fixed GUID literals, depending on whether the value is
                            // Guid.Empty, and text that is not a GUID gets the all-zero literal.
                            // The result is quoted.
                            if (valuePlusOne == 0)
                            {
                                nullReplaceValue = value;
                            }
                            else if (tryvalue_guid != Guid.Empty)
                            {
                                    nullReplaceValue = "00000000-0000-0000-0000-000000000000";
                            }
                            else
                            {
                                nullReplaceValue = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
                            }
                            #endregion
                        }
                        else
                        {
                            nullReplaceValue = "00000000-0000-0000-0000-000000000000";
                        }
                        nullReplaceValue = string.Format(@"'{0}'", nullReplaceValue);
                        break;
                    }
                case Model.Config.KnownSearchFieldDataTypes.Text:
                    {
                        nullReplaceValue = "''";
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException(string.Format("MISSING NULL check for {0}", knownSearchFieldDataTypes));
                    }
            }
            return string.Format("ISNULL({0}, {1})", varname, nullReplaceValue);
        }

        // A post group filter term in SQL form, tagged with its PostGroupValue index and operator.
        // LATEST/FIRST/ANY are "on a row" terms, ALL/NONE are aggregated
        // - GetPostGroupFilters builds the two possible SQL shapes from here.
        internal sealed class PostGroupTerm
        {
            /// <summary>
            /// The N of [PostGroupValueN] and [PostGroupRankN]; it must equal the index
            /// RecursiveForEach gave the same filter when the inner columns were built.
            /// </summary>
            public int Index { get; set; }
            public string Operator { get; set; }
            public string Condition { get; set; }
            public bool IsOnARow => Operator == "[ANY]" || Operator == "[LATEST]" || Operator == "[FIRST]";
        }
        /// <summary>
        /// Splits post-group filters into series. Within a series terms are joined by AND; each OR
        /// filter, and the end of each group whose LogicalOperatorId is 1, starts a new series.
        /// Example: A, B(OR), C(AND) in one group gives [[A],[B,C]]. On-a-row terms compare the
        /// bare [PostGroupValueN], and ALL/NONE terms compare SR.[PostGroupValueN]. Parameters are
        /// added in this same order.
        /// </summary>
        internal List<List<PostGroupTerm>> PostGroupSeries(Model.Log.Search.SearchParameters searchParameters, Model.Config.LogDatabase logDatabase, List<string> parameters)
        {
            var series = new List<List<PostGroupTerm>>();
            if (searchParameters.PostGroupFilterGroups == null || searchParameters.PostGroupFilterGroups.Count == 0)
                return series;
            // The filters are visited in the same order as RecursiveForEach,
            // so filter N gets the column [PostGroupValue(N)].
            var filterGroups = searchParameters.PostGroupFilterGroups.OrderBy(r => r.DisplayOrder).ToList();
            int idx = 0;
            var current = new List<PostGroupTerm>();
            
            // An empty series is never added. After adding, current points to a new list, so a
            // series already in the result is not changed later.
            void AddSeries()
            {
                if (current.Count == 0) 
                    return;
                series.Add(current);
                current = [];
            }
            
            for (int i = 0; i < filterGroups.Count; i++)
            {
                var filterGroup = filterGroups[i];
                if (filterGroup.FilterGroups != null)
                {
                    filterGroups.AddRange(filterGroup.FilterGroups.OrderBy(r => r.DisplayOrder).ToList()); // Outside recursion to reduce object stack - to prevent possible stack overflow
                }
                // Groups without filters still had their child groups queued above, so filters
                // deeper down keep their place in the order.
                if (filterGroup.Filters == null) 
                    continue;
                // An OR filter starts a new series, AND continues the current one.
                // A filter group with OR closes its own series.
                foreach (var filter in filterGroup.Filters.OrderBy(r => r.DisplayOrder).ToList())
                {
                    var (varname, obj) = GetVarnameAndFilterType(filter);
                    var opr = GetMathematicalOperator(filter.PostGroupOperatorId);
                    var pgValue = GetPostGroupSqlVar(idx);
                    if (current.Count > 0 && filter.LogicalOperatorId == 1) // OR
                        AddSeries();
                    if (opr.Description == "[LATEST]" || opr.Description == "[FIRST]" || opr.Description == "[ANY]")
                    {
                        current.Add(new PostGroupTerm { Index = idx, Operator = opr.Description, Condition = CreateSQLWithVarname(pgValue, filter, logDatabase, parameters, obj) });
                    }
                    else if (opr.Description == "[ALL]" || opr.Description == "[NONE]")
                    {
                        // Aggregated over the group on SR.[PostGroupValue(x)]:
                        //   COUNT(DISTINCT CASE WHEN condition THEN EventId END) = COUNT(DISTINCT EventId) -- ALL
                        //   COUNT(DISTINCT CASE WHEN condition THEN EventId END) = 0                       -- NONE
                        current.Add(new PostGroupTerm { Index = idx, Operator = opr.Description, Condition = CreateSQLWithVarname("SR." + pgValue, filter, logDatabase, parameters, obj) });
                    }
                    // Increments for every filter, including those whose operator is none of the
                    // five handled, so the numbering stays in step with RecursiveForEach.
                    idx++;
                }
                if (filterGroup.LogicalOperatorId == 1) // OR
                    AddSeries();
            }
            AddSeries();
            return series;
        }
        /// <summary>
        /// Emits one CTE per series, each selecting SR.[GroupNumber_Inner]. The first reads
        /// innerTableName, and each later one inner-joins the previous CTE on GroupNumber_Inner, so
        /// a group must pass every series. The last CTE is renamed [PostGroupFilter_Inner], which
        /// StandardGroupedPostGroupFilter selects from. Each CTE text starts with a comma so it can
        /// follow an earlier CTE.
        /// </summary>
        internal string GetPostGroupFilters(Model.Log.Search.SearchParameters searchParameters, Model.Config.LogDatabase logDatabase, List<string> parameters, string innerTableName = "[SearchResult_Inner]")
        {
            if (searchParameters.PostGroupFilterGroups == null || searchParameters.PostGroupFilterGroups.Count == 0)
                return string.Empty;

            List<string> postGroupFilters = [];
            string previousName = "";
            foreach (var terms in PostGroupSeries(searchParameters, logDatabase, parameters))
            {
                var onARowConditions = terms
                    .Where(term => term.IsOnARow)
                    .Select(term => term.Operator == "[ANY]" ? "(" + term.Condition + ")" : $"([PostGroupRank{term.Index}]=1 AND {term.Condition})")
                    .ToList();
                var aggregatedConditions = terms
                    .Where(term => !term.IsOnARow)
                    .Select(term => $"(COUNT(DISTINCT CASE WHEN ({term.Condition}) THEN SR.[EventId] END)={(term.Operator == "[NONE]" ? "0" : "COUNT(DISTINCT SR.[EventId])")})")
                    .ToList();

                string conditions = string.Empty;
                // On-a-row terms filter rows first, so in a mixed series HAVING counts only the
                // rows that passed the WHERE.
                if (onARowConditions.Count > 0)
                    conditions += "\r\n    WHERE (" + string.Join(" OR ", onARowConditions) + ")";
                if (aggregatedConditions.Count > 0)
                {
                    // GROUP BY appears only with aggregated terms. A series of only on-a-row terms
                    // can return one group number several times, which callers read through IN.
                    conditions += "\r\n    GROUP BY SR.[GroupNumber_Inner]";
                    conditions += "\r\n    HAVING (" + string.Join(" OR ", aggregatedConditions) + ")";
                }

                string from = "FROM " + innerTableName + " SR";
                if (previousName != "")
                    from = $"   FROM {previousName} PG" + $"  INNER JOIN {innerTableName} SR ON (SR.[GroupNumber_Inner]=PG.[GroupNumber_Inner])";

                // Names run [PostGroupFilter1], [PostGroupFilter2], and so on, taken from the
                // count before this series is added.
                previousName = $"[PostGroupFilter{postGroupFilters.Count + 1}]";
                postGroupFilters.Add($",{previousName} AS(\r\n    SELECT\r\n        SR.[GroupNumber_Inner]\r\n    {from}\r\n    {conditions}\r\n)");
            }
            if (postGroupFilters.Count == 0)
                return string.Empty;
            // The last filter is the one the outer query joins on
            postGroupFilters[^1] = postGroupFilters[^1].Replace(previousName, "[PostGroupFilter_Inner]");
            return string.Join("\r\n", postGroupFilters);
        }
        /// <summary>
        /// Despite its name it walks breadth-first with a growing list rather than recursion: each
        /// group's filters get consecutive indexes by DisplayOrder, and child groups are queued at
        /// the end. The caller's list is not changed because OrderBy().ToList() copies it. It
        /// always returns false.
        /// </summary>
        internal bool RecursiveForEach(List<Model.Config.FilterGroup> filterGroup, Action<Model.Config.Filter, int> forEachFunc)
        {
            if (filterGroup == null || filterGroup.Count == 0)
                return false;

            var filterGroups = filterGroup.OrderBy(r => r.DisplayOrder).ToList();
            int idx = 0;
            for (int i = 0; i < filterGroups.Count; i++)
            {
                var group = filterGroups[i];
                if (group.Filters != null)
                {
                    foreach (var filter in group.Filters.OrderBy(r => r.DisplayOrder).ToList())
                    {
                        forEachFunc(filter, idx);
                        idx++;
                    }
                }
                if (group.FilterGroups != null)
                {
                    filterGroups.AddRange(group.FilterGroups.OrderBy(r => r.DisplayOrder).ToList()); // Outside recursion to reduce object stack
                }
            }
            return false;
        }
        /// <summary>
        /// Adds one LEFT JOIN per distinct search field id found in the filters, the group-by
        /// fields or the post-group filters; the last two are collected only when GroupBy is not
        /// null. For id 7 this reads "LEFT JOIN &lt;SearchFieldValues&gt; AS [SFV7] ON
        /// [SFV7].[SearchFieldId]=7 AND [E].[EventId] = [SFV7].[EventId]". An event with several
        /// values for a field yields several rows.
        /// </summary>
        internal string JoinSearchFields(Model.Config.LogDatabase logDatabase, Model.Log.Search.SearchParameters searchParameters)
        {
            var joins = new StringBuilder();
            var searchFieldIds = SearchFieldRecursive(searchParameters.FilterGroups);
            if (searchParameters.GroupBy != null)
            {
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    if (groupBy.Type == Model.Config.FilterType.SearchField)
                        searchFieldIds.Add(groupBy.Id);
                }
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter filter, int idx) =>
                    {
                        if (filter.FilterType == Model.Config.FilterType.SearchField && filter.SearchFieldId.HasValue)
                            searchFieldIds.Add(filter.SearchFieldId.Value);
                    });
            }
            foreach (var searchFieldId in searchFieldIds)
            {
                var searchFieldValues = GetLogDatabase_SearchFieldValues(logDatabase, searchFieldId, null, out var aliasName);
                joins.Append(string.Format("\r\nLEFT JOIN {0} ON {1}.[SearchFieldId]={2} AND [E].[EventId] = {1}.[EventId]", searchFieldValues, aliasName, searchFieldId));
            }
            return joins.ToString();
        }
        /// <summary>
        /// Adds one LEFT JOIN to the comments as [EC] when any filter, group-by or post-group
        /// filter uses a comment. When a group-by or post-group filter uses comment id 4, the join
        /// is limited to the newest comment per event, taken by Created descending.
        /// </summary>
        internal string JoinEventComment(Model.Config.LogDatabase logDatabase, Model.Log.Search.SearchParameters searchParameters)
        {
            var joins = new StringBuilder();
            var hasEventComment = RecursiveContains(searchParameters.FilterGroups, v => v.FilterType == Model.Config.FilterType.EventComment);
            var hasLatestTextGroup = false;
            string latestCommentCondition = "";
            if (searchParameters.GroupBy != null)
            {
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    if (groupBy.Type == Model.Config.FilterType.EventComment)
                    {
                        hasEventComment = true;
                        if (groupBy.Id == 4)
                            hasLatestTextGroup = true;
                    }
                }
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter filter, int idx) =>
                    {
                        if (filter.FilterType == Model.Config.FilterType.EventComment && filter.EventCommentId.HasValue)
                        {
                            hasEventComment = true;
                            if (filter.EventCommentId.Value == 4)
                                hasLatestTextGroup = true;
                        }
                    });
            }
            if (hasEventComment)
            {
                if (hasLatestTextGroup)
                    latestCommentCondition = "AND CommentId=(SELECT TOP 1 [TEMP].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [TEMP]") + " WHERE ([TEMP].[EventId]=[EC].EventId) ORDER BY [TEMP].[Created] Desc) ";
                joins.Append(string.Format("\r\nLEFT JOIN {0} ON [E].[EventId] = [EC].[EventId] {1}", GetLogDatabase_EventComments(logDatabase, "EC"), latestCommentCondition));
            }
            return joins.ToString();
        }
        /// <summary>
        /// Returns true whenever JoinSearchFields or JoinEventComment would add a join, or when
        /// more than one transport contract is selected. These conditions have to stay in step with
        /// those two methods.
        /// </summary>
        internal bool HasRowMultiplyingJoins(Model.Log.Search.SearchParameters searchParameters)
        {
            if (SearchFieldRecursive(searchParameters.FilterGroups).Count > 0)
                return true;
            if (searchParameters.GroupBy != null)
            {
                if (searchParameters.GroupBy.Any(g => g.Type == Model.Config.FilterType.SearchField))
                    return true;
                var postGroupSearchField = false;
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter filter, int idx) =>
                    {
                        if (filter.FilterType == Model.Config.FilterType.SearchField && filter.SearchFieldId.HasValue)
                            postGroupSearchField = true;
                    });
                if (postGroupSearchField)
                    return true;
            }
            if (RecursiveContains(searchParameters.FilterGroups, v => v.FilterType == Model.Config.FilterType.EventComment))
                return true;
            if (searchParameters.GroupBy != null)
            {
                if (searchParameters.GroupBy.Any(g => g.Type == Model.Config.FilterType.EventComment))
                    return true;
                var postGroupComment = false;
                RecursiveForEach(searchParameters.PostGroupFilterGroups,
                    (Model.Config.Filter filter, int idx) =>
                    {
                        if (filter.FilterType == Model.Config.FilterType.EventComment && filter.EventCommentId.HasValue)
                            postGroupComment = true;
                    });
                if (postGroupComment)
                    return true;
            }
            if (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 1)
                return true;
            return false;
        }

        /// <summary>
        /// Shorthand for an INT configuration column, passing null as the third Column argument.
        /// </summary>
        internal static RemoteLogDatabaseBranch.Column wv(string name) => new(name, "INT", null);

        /// <summary>
        /// True only when the group summary is on and a Repository column with exactly this name
        /// (case-sensitive) is shown.
        /// </summary>
        internal static bool SummaryShowsRepository(Model.Log.Search.SearchParameters searchParameters, string repositoryName)
        {
            return searchParameters.DisplayGroupSummary
                && searchParameters.Columns != null
                && searchParameters.Columns.Any(c => c.DisplayFieldType == Model.Config.DisplayFieldType.Repository && c.Repository != null && c.Repository.Name == repositoryName);
        }

        // Cached per search parameters instance.
        internal IReadOnlyList<RemoteLogDatabaseBranch.Table> ConfigurationTables(Model.Log.Search.SearchParameters searchParameters)
        {
            // The cache matches on the object reference, so an equal but different
            // SearchParameters rebuilds the list, and changes made to the same instance after the
            // first call are not seen.
            if (_configurationTables != null && ReferenceEquals(_configurationTablesOf, searchParameters))
                return _configurationTables;

            // Created on every build; the readers below capture it, so it must outlive this
            // method.
            var rows = new LogSearchConfigurationRows(_connectionString, _currentUser);
            // Null collections count as empty, ids without a value are dropped, and duplicates are
            // removed before the ids reach the readers.
            var messageTypeIds = (searchParameters.MessageTypes ?? []).Where(mt => mt.MessageTypeId.HasValue).Select(mt => mt.MessageTypeId.Value).Distinct().ToList();
            var transportContractIds = (searchParameters.TransportContracts ?? []).Where(tc => tc.TransportContractId.HasValue).Select(tc => tc.TransportContractId.Value).Distinct().ToList();
            var onlyServiceIds = (searchParameters.OnlyServiceIdsByTransportContract ?? new List<int>()).Distinct().ToList();
            var tables = new List<RemoteLogDatabaseBranch.Table>();
            // Only the out flag is used; the join text it returns is the local form and is dropped
            // here. The name table is also needed when the summary shows message types.
            JoinMessageTypeName(searchParameters, out var mtn);
            if (mtn || SummaryShowsRepository(searchParameters, "MessageType"))
            {
                var messageTypeName = rows.MessageTypeNameColumn();
                // When no name column is found, the message type table is left out. The first
                // tuple item sets the NVARCHAR length and the second is passed as the Column's
                // third argument.
                if (messageTypeName.HasValue)
                    tables.Add(new RemoteLogDatabaseBranch.Table(MessageTypesTable,
                        [wv("MessageTypeId"), new RemoteLogDatabaseBranch.Column("Name", $"NVARCHAR({messageTypeName.Value.Item1})", messageTypeName.Value.Item2)],
                        () => rows.MessageTypeIdAndName(messageTypeIds, MaxConfigurationRows), MaxConfigurationRows));
            }
            // The transport contract, only-service and status code tables are always added, even
            // with empty id lists, because the join strings above always name them.
            tables.Add(new RemoteLogDatabaseBranch.Table(TransportContractEndPointsTable, [wv("TransportContractId"), wv("EndPointId")], () => rows.TransportContractIdAndEndPointId(transportContractIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(TransportContractMessageTypesTable, [wv("TransportContractId"), wv("MessageTypeId")], () => rows.TransportContractIdAndMessageTypeId(transportContractIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(TransportContractsTable, [wv("TransportContractId")], () => rows.TransportContractId(transportContractIds, MaxConfigurationRows), MaxConfigurationRows));
            // This table takes the ids themselves as long values, through the constructor that
            // needs no reader.
            tables.Add(new RemoteLogDatabaseBranch.Table("@transportContractIds", "Id", "INT", transportContractIds.Select(id => (long)id)));
            tables.Add(new RemoteLogDatabaseBranch.Table(OnlyServiceEndPointsTable, [wv("TransportContractId"), wv("EndPointId")], () => rows.ServiceTransportContractIdAndEndPointId(onlyServiceIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(OnlyServiceMessageTypesTable, [wv("TransportContractId"), wv("MessageTypeId")], () => rows.ServiceTransportContractIdAndMessageTypeId(onlyServiceIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(StatusCodesTable, [new("LogStatus", "BIGINT", null), wv("LogStatusCodeType"), new("LogAgentValueId", "BIGINT", null)], () => rows.LogStatusAndCodeTypeAndLogAgentValueId(MaxConfigurationRows), MaxConfigurationRows));
            // Summary Service/System/Integration/EndPoint counts: per-event pair table plus one group row table per repository column.
            var service = SummaryShowsRepository(searchParameters, "Service");
            var system = SummaryShowsRepository(searchParameters, "System");
            var integration = SummaryShowsRepository(searchParameters, "Integration");
            // Service, system and integration summaries all map events to services through the
            // pair table, so it and the service names are added when any of the three is shown.
            if (service || system || integration)
            {
                tables.Add(new RemoteLogDatabaseBranch.Table(SummaryServicePairsTable, [wv("EndPointId"), wv("MessageTypeId"), wv("ServiceId")], () => rows.EndPointIdAndMessageTypeIdAndServiceId(MaxConfigurationRows), MaxConfigurationRows));
                var serviceName = rows.NameColumnOf("[dbo].[Services]");
                if (serviceName.HasValue)
                    tables.Add(new RemoteLogDatabaseBranch.Table(SummaryServicesTable,
                        [wv("ServiceId"), wv("SystemId"), new("Name", $"NVARCHAR({serviceName.Value.Item1})", serviceName.Value.Item2)],
                        () => rows.ServiceIdAndSystemIdAndName(MaxConfigurationRows), MaxConfigurationRows));
            }
            // Adds a group name table only when the source table's name column is found, using
            // that column's length for NVARCHAR.
            void GroupTable(string table, string source, string idColumn, Func<IReadOnlyList<object[]>> read)
            {
                var name = rows.NameColumnOf(source);
                if (name.HasValue)
                    tables.Add(new RemoteLogDatabaseBranch.Table(table, [wv(idColumn), new("Name", $"NVARCHAR({name.Value.Item1})", name.Value.Item2)], read, MaxConfigurationRows));
            }
            if (system)
                GroupTable(SummarySystemsTable, "[dbo].[Systems]", "SystemId", () => rows.SystemIdAndName(MaxConfigurationRows));
            if (integration)
            {
                tables.Add(new RemoteLogDatabaseBranch.Table(SummaryServicesInIntegrationsTable, [wv("ServiceId"), wv("IntegrationId")], () => rows.ServiceIdAndIntegrationId(MaxConfigurationRows), MaxConfigurationRows));
                GroupTable(SummaryIntegrationsTable, "[dbo].[Integrations]", "IntegrationId", () => rows.IntegrationIdAndName(MaxConfigurationRows));
            }
            if (SummaryShowsRepository(searchParameters, "EndPoint"))
                GroupTable(SummaryEndPointsTable, "[dbo].[EndPoints]", "EndPointId", () => rows.EndPointIdAndName(MaxConfigurationRows));
            // Both fields are set only after the list is complete, so an exception part-way leaves
            // the earlier cache in place.
            _configurationTablesOf = searchParameters;
            _configurationTables = tables;
            return tables;
        }
        private Model.Log.Search.SearchParameters _configurationTablesOf;
        private List<RemoteLogDatabaseBranch.Table> _configurationTables;

        // The table set for the given services.
        internal IReadOnlyList<RemoteLogDatabaseBranch.Table> ServiceViewTables(IReadOnlyCollection<int> serviceIds)
        {
            var rows = new LogSearchConfigurationRows(_connectionString, _currentUser);
            var tables = new List<RemoteLogDatabaseBranch.Table>();
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewLogAgentSources, [wv("LogAgentSourceId"), new RemoteLogDatabaseBranch.Column("LogAgentValueId", "BIGINT", null)], () => rows.LogAgentSourceIdAndLogAgentValueId(MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewLogStatusCodes, [wv("LogStatusCodeId"), wv("LogAgentSourceId"), new RemoteLogDatabaseBranch.Column("LogStatus", "BIGINT", null), wv("LogStatusCodeType")], () => rows.LogStatusCodeIdAndLogAgentSourceIdAndLogStatusAndCodeType(MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewEndPoints, [wv("TransportContractId"), wv("EndPointId")], () => rows.ServiceTransportContractIdAndEndPointId(serviceIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewMessageTypes, [wv("TransportContractId"), wv("MessageTypeId")], () => rows.ServiceTransportContractIdAndMessageTypeId(serviceIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewTransportContracts, [wv("TransportContractId"), wv("ServiceId")], () => rows.ServiceTransportContractIdAndServiceId(serviceIds, MaxConfigurationRows), MaxConfigurationRows));
            tables.Add(new RemoteLogDatabaseBranch.Table(ServiceViewServices, [wv("ServiceId")], () => rows.ServiceId(serviceIds, MaxConfigurationRows), MaxConfigurationRows));
            return tables;
        }

        /// <summary>
        /// Local searches read MessageTypes with NOLOCK, and searches for another server read the
        /// table variable filled from MessageTypesTable; both use the [MTN] alias.
        /// </summary>
        internal string MessageTypesSource
        {
            get
            {
                if (!IsBuildingForAnotherServer)
                    return "[MessageTypes] AS [MTN] WITH (NOLOCK)";
                return "@nnMessageTypes AS [MTN]";
            }
        }
        /// <summary>
        /// The message type name is needed when a filter, a post-group filter, a group-by field or
        /// a shown column uses the MessageTypeName event detail. The join returned is the local
        /// form; another server uses JoinMessageTypeNameOnAnotherServer instead.
        /// </summary>
        internal string JoinMessageTypeName(Model.Log.Search.SearchParameters searchParameters, out bool includeMessageTypeName)
        {
            var eventDetailId = GetMessageTypeNameEventDetailId();
            includeMessageTypeName = false;
            if (RecursiveContains(searchParameters.FilterGroups, f => f.FilterType == Model.Config.FilterType.EventDetail && f.EventDetailId == eventDetailId)
                || RecursiveContains(searchParameters.PostGroupFilterGroups, f => f.FilterType == Model.Config.FilterType.EventDetail && f.EventDetailId == eventDetailId)
                || (searchParameters.GroupBy != null && searchParameters.GroupBy.Any(g => g.Type == Model.Config.FilterType.EventDetail && g.Id == eventDetailId))
                || (searchParameters.Columns != null && searchParameters.Columns.Any(c => c.DisplayFieldType == Model.Config.DisplayFieldType.EventDetail && c.EventDetail != null && c.EventDetail.EventDetailId == eventDetailId)))
                includeMessageTypeName = true;
            if (includeMessageTypeName)
                return "\nLEFT JOIN [MessageTypes] AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]";
            return "";
        }
        /// <summary>
        /// Looked up by name through the case-insensitive cache, so searches after the first do not
        /// read it again.
        /// </summary>
        internal int GetMessageTypeNameEventDetailId() => EventDetailByName("MessageTypeName").EventDetailId;

        internal bool FiltersOnAMapifyField(Model.Log.Search.SearchParameters searchParameters)
            => RecursiveContains(searchParameters.FilterGroups, f => f.FilterType == Model.Config.FilterType.MapifyField)
            || RecursiveContains(searchParameters.PostGroupFilterGroups, f => f.FilterType == Model.Config.FilterType.MapifyField);
        /// <summary>
        /// The same checks as JoinMessageTypeName without the shown-column test, so a name that is
        /// only displayed does not count here.
        /// </summary>
        internal bool ReadsTheMessageTypeName(Model.Log.Search.SearchParameters searchParameters)
        {
            var evMessageTypeId = GetMessageTypeNameEventDetailId();
            return RecursiveContains(searchParameters.FilterGroups, f => f.FilterType == Model.Config.FilterType.EventDetail && f.EventDetailId == evMessageTypeId)
                || RecursiveContains(searchParameters.PostGroupFilterGroups, f => f.FilterType == Model.Config.FilterType.EventDetail && f.EventDetailId == evMessageTypeId)
                || (searchParameters.GroupBy != null && searchParameters.GroupBy.Any(g => g.Type == Model.Config.FilterType.EventDetail && g.Id == evMessageTypeId));
        }

        /// <summary>
        /// With a database id the alias is "[SFV_3_7]" for database 3 and field 7; without one it
        /// is "[SFV7]", the alias that FormatSearchField and the group-by columns expect.
        /// </summary>
        internal string GetLogDatabase_SearchFieldValues(Model.Config.LogDatabase logDatabase, int searchFieldId, int? dbId, out string aliasName)
        {
            if (dbId.HasValue)
                aliasName = $"[SFV_{dbId}_{searchFieldId}]";
            else
                aliasName = $"[SFV{searchFieldId}]";
            return FormatLogDatabaseString(logDatabase, string.Format("[SearchFieldValues] AS " + aliasName, searchFieldId));
        }
        /// <summary>
        /// Both helpers give the log database's table under the given alias, [E] for events and
        /// [EC] for comments by default, which the column forms in this class refer to.
        /// </summary>
        internal string GetLogDatabase_Events(Model.Config.LogDatabase logDatabase, string asName = "E")
        {
            return FormatLogDatabaseString(logDatabase, "[Events] AS [" + asName + "]");
        }
        internal string GetLogDatabase_EventComments(Model.Config.LogDatabase logDatabase, string asName = "EC")
        {
            return FormatLogDatabaseString(logDatabase, "[Comments] AS [" + asName + "]");
        }
        /// <summary>
        /// For each log database, selects the requested search field values for the events listed
        /// in uniqueEventsTableName. [SearchValueNumber] orders the values within one event and
        /// field, and [TotalNumberOfValues] counts them. The parts are joined by UNION. With no
        /// fields requested, a single all-NULL row with the same columns keeps [SearchValues]
        /// usable.
        /// </summary>
        internal string GetWithSearchValuesToDisplay(List<Model.Config.LogDatabase> logDatabases, List<Model.Config.SearchField> searchFields, string uniqueEventsTableName = "[UniqueEventIds]", bool withAs = true)
        {
            if (searchFields != null && searchFields.Count > 0)
            {
                int c = 0;
                var searchValues_union = new StringBuilder();
                // Sorting descending and then prepending each id reverses the order: ids 3, 9, 5
                // become 9, 5, 3 and build "3,5,9".
                var searchFieldIds = searchFields
                    .OrderByDescending(sf => sf.SearchFieldId)
                    .Select(sf => sf.SearchFieldId.ToString())
                    .Aggregate((sf, next) => next + "," + sf);
                foreach (var logdb in logDatabases)
                {
                    string searchValues_sql = "SELECT \r\n" +
                        "        SFV.*\r\n" +
                        "        ,ROW_NUMBER() OVER (PARTITION BY SFV.[EventId], SFV.[SearchFieldId] ORDER BY SFV.[SearchFieldId]\r\n" +
                        $"        ,{CastAndCreateCase(searchFields)} ASC) AS [SearchValueNumber]\r\n" +
                        "        ,COUNT(*) OVER (PARTITION BY SFV.[EventId], SFV.[SearchFieldId]) AS [TotalNumberOfValues]\r\n" +
                        $"    FROM {FormatLogDatabaseString(logdb, "[SearchFieldValues] AS [SFV]")}\r\n" +
                        $"    JOIN {uniqueEventsTableName} AS [EUID] ON [EUID].[LogDatabaseId] = {logdb.LogDatabaseId} AND [EUID].[EventId] = SFV.[EventId] AND SFV.[SearchFieldId] IN ({searchFieldIds})";
                    // The first query ends with a line break; each later one comes after a line
                    // holding UNION.
                    if (c == 0)
                        searchValues_union.AppendLine(searchValues_sql);
                    else
                        searchValues_union.AppendLine("UNION").Append(searchValues_sql);
                    c++;
                }
                if (!withAs)
                    return searchValues_union.ToString();
                return $", [SearchValues] AS ({searchValues_union})";
            }
            return (withAs ? ", [SearchValues] AS (" : "") + "SELECT NULL AS [SearchFieldValueId], NULL AS [EventId], NULL AS [SearchFieldId], NULL AS [Value], NULL AS [SearchValueNumber], NULL AS [TotalNumberOfValues]" + (withAs ? ")" : "");
        }
        /// <summary>
        /// The ORDER BY uses a typed CONVERT only when every field shares one data type, so Integer
        /// values sort as 9 then 10 rather than as text. Mixed types fall back to the raw text
        /// value.
        /// </summary>
        private string CastAndCreateCase(List<Model.Config.SearchField> searchFields)
        {
            var dataTypes = searchFields.GroupBy(sf => sf.GetKnownSearchFieldDataType());
            // Only convert when all search fields share one data type
            if (dataTypes.Count() == 1)
                return ConvertSfvToDataType(dataTypes.First().Key, "SFV");
            return "SFV.[Value]";
        }
        /// <summary>
        /// Real recursion over nested groups that ignores DisplayOrder and returns each id once. A
        /// SearchField filter without an id throws on .Value.
        /// </summary>
        private HashSet<int> SearchFieldRecursive(List<Model.Config.FilterGroup> filterGroups)
        {
            var searchFieldIds = new HashSet<int>();
            if (filterGroups != null)
            {
                foreach (var filterGroup in filterGroups)
                {
                    if (filterGroup.Filters != null)
                    {
                        foreach (var filter in filterGroup.Filters)
                        {
                            if (filter.FilterType == Model.Config.FilterType.SearchField)
                                searchFieldIds.Add(filter.SearchFieldId.Value);
                        }
                    }
                    if (filterGroup.FilterGroups != null)
                    {
                        foreach (var searchFieldId in SearchFieldRecursive(filterGroup.FilterGroups))
                            searchFieldIds.Add(searchFieldId);
                    }
                }
            }
            return searchFieldIds;
        }
        /// <summary>
        /// Search field id 7: both flags give "&lt;collated [SFV7].[Value]&gt; AS SFV7", fullName
        /// alone gives the collated expression, and neither gives "SFV7". Event details and
        /// comments are formatted by their helpers. Types other than these three throw.
        /// </summary>
        internal string CreateDataTypeGroupBy(Model.Log.Search.SearchGroupBy groupBy, bool fullNameWithAs = false, bool fullName = false)
        {
            string result;
            if (groupBy.Type == Model.Config.FilterType.SearchField)
            {
                result = string.Format("SFV{0}", groupBy.Id);
                if (fullNameWithAs & fullName)
                    result = FormatSearchField(groupBy.Id) + $" AS SFV{groupBy.Id}";
                else if (!fullNameWithAs & fullName)
                    result = FormatSearchField(groupBy.Id);
            }
            else if (groupBy.Type == Model.Config.FilterType.EventDetail)
            {
                var eventDetail = EventDetailById(groupBy.Id);
                result = FormatEventField(eventDetail.Name, fullName, fullNameWithAs);
                // With fullName set, listed event details are always emitted as
                // "CONVERT(NVARCHAR(4000),[E].[Name]) AS [Name]", with the alias, so the group key
                // has a bounded length whatever fullNameWithAs says.
                if (fullName && BoundedGroupKeyEventDetails.Contains(eventDetail.Name))
                    result = $"CONVERT(NVARCHAR({GroupKeyMaxLength}),[E].[{eventDetail.Name}]) AS [{eventDetail.Name}]";
            }
            else if (groupBy.Type == Model.Config.FilterType.EventComment)
            {
                var eventComment = EventCommentById(groupBy.Id);
                result = FormatEventCommentField(eventComment.Name, fullName, fullNameWithAs);
            }
            else
            {
                throw new NotImplementedException("No implementation for group by event data");
            }
            return result;
        }
        /// <summary>
        /// Builds "expression AS PostGroupValueN", with search fields collated the same way their
        /// filters are. Filters without a matching id, and mapify filters, throw
        /// NotImplementedException.
        /// </summary>
        internal string CreatePostGroupSqlVar(Model.Config.Filter filter, int idx)
        {
            string asName = $" AS PostGroupValue{idx}";
            if (filter.FilterType == Model.Config.FilterType.SearchField && filter.SearchFieldId.HasValue)
                return string.Format("{0}{1}", FormatSearchField(filter.SearchFieldId.Value), asName);
            if (filter.FilterType == Model.Config.FilterType.EventDetail && filter.EventDetailId.HasValue)
            {
                var eventDetail = EventDetailById(filter.EventDetailId.Value);
                return string.Format("{0}{1}", FormatEventField(eventDetail.Name, true, false), asName);
            }
            if (filter.FilterType == Model.Config.FilterType.EventComment && filter.EventCommentId.HasValue)
            {
                var eventCommentName = EventCommentById(filter.EventCommentId.Value).Name;
                return string.Format("{0}{1}", FormatEventCommentField(eventCommentName, true, false), asName);
            }
            throw new NotImplementedException("No implementation for group by event data");
        }
        internal string GetPostGroupSqlVar(int idx)
        {
            return $"[PostGroupValue{idx}]";
        }
        /// <summary>
        /// Returns null for LogDateTime, so callers must skip that column. It also returns null for
        /// an unknown repository name with fullName set. Search fields always get the collation
        /// wrapper when fullName is set.
        /// </summary>
        internal string CreateColumnSqlVar(Model.Config.DisplayField df, bool fullName = true)
        {
            if (df.DisplayFieldType == Model.Config.DisplayFieldType.SearchField)
                return FormatSearchField(df.SearchField.SearchFieldId.Value, fullName, true);
            if (df.DisplayFieldType == Model.Config.DisplayFieldType.EventDetail)
            {
                var eventDetail = EventDetailById(df.EventDetail.EventDetailId);
                if (eventDetail.Name == "LogDateTime")
                    return null;
                return FormatEventField(eventDetail.Name, fullName, false);
            }
            if (df.DisplayFieldType == Model.Config.DisplayFieldType.EventComment)
            {
                var eventComment = EventCommentById(df.EventComment.EventCommentId);
                return FormatEventCommentField(eventComment.Name, fullName, false);
            }
            if (df.DisplayFieldType == Model.Config.DisplayFieldType.Repository)
                return FormatRepositoryField(df.Repository.Name, fullName);
            throw new NotImplementedException("No implementation for column type");
        }
        /// <summary>
        /// For example (Integer, "SFV") gives "CONVERT(INT, SFV.[Value])". Text and unknown types
        /// return the raw value unconverted.
        /// </summary>
        internal string ConvertSfvToDataType(Model.Config.KnownSearchFieldDataTypes dataType, string sfv)
        {
            switch (dataType)
            {
                case Model.Config.KnownSearchFieldDataTypes.Text:
                    return string.Format("{0}.[Value]", sfv);
                case Model.Config.KnownSearchFieldDataTypes.Integer:
                    return string.Format("CONVERT(INT, {0}.[Value])", sfv);
                case Model.Config.KnownSearchFieldDataTypes.LongInteger:
                    return string.Format("CONVERT(BIGINT, {0}.[Value])", sfv);
                case Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals:
                    return string.Format("CONVERT(NUMERIC(18,2), {0}.[Value])", sfv);
                case Model.Config.KnownSearchFieldDataTypes.GUID:
                    return string.Format("CONVERT(UNIQUEIDENTIFIER, {0}.[Value])", sfv);
                case Model.Config.KnownSearchFieldDataTypes.Double:
                    return string.Format("CONVERT(FLOAT, {0}.[Value])", sfv);
                case Model.Config.KnownSearchFieldDataTypes.DateTimeWithOffset:
                    return string.Format("CONVERT(DATETIMEOFFSET(7), {0}.[Value])", sfv);
                default:
                    return string.Format("{0}.[Value]", sfv);
            }
        }
        /// <summary>
        /// Builds the fixed event columns read from [SR], plus [MessageTypeName] when requested,
        /// and the value and comment columns under the [SFVC], [SFV] and [EC] aliases. Each
        /// group-by column is then appended in its bare or alias form, for example ",[SR].SFV7" or
        /// ",[SR].[EventCommentText]", unless that exact text is already in the list.
        /// </summary>
        internal void GetAllFieldsInResult(bool includeMessageTypeName, out string allEventDetailsInResult, out string allFieldsInResult, Model.Log.Search.SearchParameters searchParameters = null)
        {
            string messageTypeName = string.Empty;
            if (includeMessageTypeName)
                messageTypeName += ",[SR].[MessageTypeName]";

            allEventDetailsInResult =
                "[SR].[EventId],[SR].[LogDateTime],[SR].[SequenceNo],[SR].[AgentSourceId],[SR].[EventNumber],[SR].[LogText],[SR].[LogStatusId]\r\n" +
                "            ,[SR].[IsDeleted],[SR].[ServiceInstanceActivityId],[SR].[ServiceInstanceSequenceNo],[SR].[ProcessingMachineName],[SR].[ProcessName]\r\n" +
                "            ,[SR].[ProcessingModuleName],[SR].[ProcessingModuleType],[SR].[ProcessingTime],[SR].[ApplicationInterchangeId],[SR].[LocalInterchangeId]\r\n" +
                "            ,[SR].[EndPointURI],[SR].[EndPointName],[SR].[EndPointDirection],[SR].[EndPointId],[SR].[EventDirection]\r\n" +
                "            ,[SR].[MessageGuid],[SR].[NumberOfMessageBodies],[SR].[MessageTypeId],[SR].[OriginalMessageTypeName],[SR].[Size]\r\n" +
                "            ,[SR].[ProcessingState],[SR].[LogDatabaseId],[SR].[CreatedBy] AS [ProcessingUser]" + messageTypeName;
            allFieldsInResult =
                "\r\n            ,[SFVC].[SearchFieldId],[SFVC].[TotalNumberOfValues],[SFV].[SearchFieldValueId]" +
                "\r\n            ,[SFV].[SearchFieldId],[SFV].[Value]" +
                "\r\n            ,[EC].[CommentId],[EC].[EventId],[EC].[Text],[EC].[CreatedBy],[EC].[Created]";

            if (searchParameters != null && searchParameters.GroupBy != null)
            {
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    var groupByColumn = ",[SR]." + CreateDataTypeGroupBy(groupBy, groupBy.Type == Model.Config.FilterType.EventComment, false);
                    if (allEventDetailsInResult.IndexOf(groupByColumn) == -1 && !string.Equals(groupByColumn, "Text") && !string.Equals(groupByColumn, "Created"))
                        allEventDetailsInResult += groupByColumn;
                }
            }
        }
        /// <summary>
        /// Fills the pieces StandardGroupedSelect slots into its template; a missing sort order
        /// defaults to ASC. With group-by values it sets a per-group row number, an inner
        /// DENSE_RANK ordered descending and an outer one ordered ascending. A post-group filter
        /// restricts the outer select to the group numbers in [PostGroupFilter_Inner].
        /// </summary>
        internal void StandardGroupedPostGroupFilter(string postGroupFilter, string groupByValues, string sortOrderString, out string postGroupFilter_Inner, out string postGroupFrom_Inner, out string postGroupFrom_InnerWhere, out string groupNumber_Inner, out string groupNumber_Outer, out string groupRowNumber_Outer)
        {
            if (string.IsNullOrWhiteSpace(sortOrderString))
                sortOrderString = "ASC";

            postGroupFilter_Inner = string.Empty;
            postGroupFrom_InnerWhere = string.Empty;
            postGroupFrom_Inner = "FROM [SearchResult_Inner] SR";
            groupNumber_Inner = string.Empty;
            groupNumber_Outer = string.Empty;
            groupRowNumber_Outer = string.Empty;

            if (!string.IsNullOrEmpty(groupByValues))
            {
                groupRowNumber_Outer = $",ROW_NUMBER() OVER (PARTITION BY {groupByValues} ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] ASC) AS [GroupRowNumber]";
                // DESC applies only to the last listed column, so "SFV7, [LogText]" ranks by SFV7
                // ascending and then [LogText] descending.
                groupNumber_Inner = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + " DESC) AS [GroupNumber_Inner]";
                groupNumber_Outer = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + ") AS [GroupNumber]";
            }

            if (!string.IsNullOrEmpty(postGroupFilter))
            {
                postGroupFilter_Inner = postGroupFilter;
                postGroupFrom_Inner = "FROM [SearchResult_Inner] SR";
                postGroupFrom_InnerWhere = "WHERE (SR.[GroupNumber_Inner] IN (SELECT PG.[GroupNumber_Inner] FROM [PostGroupFilter_Inner] PG))";
                return;
            }

            // Without a post-group filter no groups are removed, so the outer select keeps the
            // inner number rather than renumbering, and group numbers follow the inner order.
            if (!string.IsNullOrEmpty(groupByValues))
                groupNumber_Outer = ",[GroupNumber_Inner] AS [GroupNumber]";
        }
        /// <summary>
        /// Same pieces as StandardGroupedPostGroupFilter, except that the outer select reads the
        /// materialized temp table instead of the [SearchResult_Inner] CTE.
        /// </summary>
        internal void StandardGroupedPostGroupFilter_Temp(string postGroupFilter, string groupByValues, string sortOrderString, out string postGroupFilter_Inner, out string postGroupFrom_Inner, out string postGroupFrom_InnerWhere, out string groupNumber_Inner, out string groupNumber_Outer, out string groupRowNumber_Outer)
        {
            StandardGroupedPostGroupFilter(postGroupFilter, groupByValues, sortOrderString, out postGroupFilter_Inner, out postGroupFrom_Inner, out postGroupFrom_InnerWhere, out groupNumber_Inner, out groupNumber_Outer, out groupRowNumber_Outer);
            postGroupFrom_Inner = "FROM #SearchResult_Inner SR";
        }
        /// <summary>
        /// Returns SQL that ends after the [SearchResult] CTE and leaves the final statement to the
        /// caller. Without post-group filters it is one WITH chain. With them, the inner result is
        /// first written to MaterializedInnerTable, so postGroupFilter must have been built by
        /// GetPostGroupFilters with that table as innerTableName, because this shape has no
        /// [SearchResult_Inner] CTE.
        /// </summary>
        internal string StandardGroupedSelect(string groupByValues, string postGroupValues, string postGroupFilter, string sortOrderString, string allEventDetailsInResult, string logDatabasesSql)
        {
            StandardGroupedPostGroupFilter(postGroupFilter, groupByValues, sortOrderString,
                out var postGroupFilter_Inner, out var postGroupFrom_Inner, out var postGroupFrom_InnerWhere,
                out var groupNumber_Inner, out var groupNumber_Outer, out var groupRowNumber_Outer);

            if (!string.IsNullOrEmpty(postGroupFilter))
            {
                // The inner result is materialized into a temp table when post group filters are used
                var createIndex = string.IsNullOrEmpty(groupNumber_Inner) ? string.Empty : "CREATE CLUSTERED INDEX [IX_SearchResult_Inner] ON #SearchResult_Inner ([GroupNumber_Inner],[EventId]);";
                // The post-group CTEs now open the WITH clause, so their leading comma has to go.
                var postGroupFilterWith = postGroupFilter_Inner.TrimStart().TrimStart(',');
                // Drops any temp table left by an earlier run in the same session, so SELECT INTO
                // can create it again.
                return $"IF OBJECT_ID('tempdb..{MaterializedInnerTable}') IS NOT NULL DROP TABLE {MaterializedInnerTable};\r\n" +
                    "SELECT \r\n" +
                    "        *\r\n" +
                    $"        {groupNumber_Inner}\r\n" +
                    $"        {postGroupValues}\r\n" +
                    $"    INTO {MaterializedInnerTable}\r\n" +
                    $"    FROM ({logDatabasesSql}) AS [SRLogs] {RecompileHint};\r\n" +
                    $"{createIndex}\r\n" +
                    "\r\n" +
                    $";WITH {postGroupFilterWith}\r\n" +
                    ",[SearchResult] AS (\r\n" +
                    "    SELECT DISTINCT\r\n" +
                    $"        {allEventDetailsInResult}\r\n" +
                    $"        {groupNumber_Outer}\r\n" +
                    $"        {groupRowNumber_Outer}\r\n" +
                    $"    FROM {MaterializedInnerTable} SR\r\n" +
                    $"    {postGroupFrom_InnerWhere}\r\n" +
                    ")\r\n";
            }
            // Here the post-group CTEs keep their leading comma, since they follow
            // [SearchResult_Inner]; the leading semicolon ends any earlier statement, which T-SQL
            // requires before WITH.
            return ";WITH [SearchResult_Inner] AS (\r\n" +
                "    SELECT \r\n" +
                "        *\r\n" +
                $"        {groupNumber_Inner}\r\n" +
                $"        {postGroupValues}\r\n" +
                $"    FROM ({logDatabasesSql}) AS [SRLogs]\r\n" +
                ")\r\n" +
                $"{postGroupFilter_Inner}\r\n" +
                ",[SearchResult] AS (\r\n" +
                "    SELECT DISTINCT\r\n" +
                $"        {allEventDetailsInResult}\r\n" +
                $"        {groupNumber_Outer}\r\n" +
                $"        {groupRowNumber_Outer}\r\n" +
                $"    {postGroupFrom_Inner}\r\n" +
                $"    {postGroupFrom_InnerWhere}\r\n" +
                ")\r\n";
        }

        internal System.String ConvertToDataType(Model.Log.Search.SearchGroupBy groupBy)
        {
            //When creating the from CTE table its not possible to refer to current row this is why groupBy.DataType is used
            string else_sql;
            if (groupBy.Type == Model.Config.FilterType.SearchField)
            {
                // groupBy.DataType is used because the CTE cannot refer to the current row's field
                // type.
                else_sql = ConvertSfvToDataType(groupBy.DataType, $"SFV{groupBy.Id}");
            }
            else if (groupBy.Type == Model.Config.FilterType.EventDetail)
            {
                var ev = _eventDetailsContext.SelectById(groupBy.Id);
                else_sql = FormatEventField(ev.Name, true, false);
            }
            else if (groupBy.Type == Model.Config.FilterType.EventComment)
            {
                var ec = _eventCommentsContext.SelectById(groupBy.Id);
                else_sql = FormatEventCommentField(ec.Name, true, false);
            }
            else
            {
                throw new System.NotImplementedException($"No implementation for group by event data");
            }

            return else_sql;
        }

        internal System.String GetColumnSqlVar(int idx)
        {
            return $"[Column{idx}]";
        }
    }
}
