/*
 * Builds T-SQL fragments for searching logged events: predicates for single filters, GROUP BY and
 * projection lists, post-group filter CTE chains, LEFT JOINs to search field values, comments and
 * message types, and the CTE skeleton of a grouped query. A filter leaf enters through
 * CreateSQLFromFilter, which looks up its metadata record in one of four sub-contexts and picks a
 * column expression. It then chooses the operator and any NULL substitute, and finally fills in
 * the operator template, passing values through Parameterize with the caller's shared parameters
 * list. Aliases tie the pieces together: the join builders produce [SFV{id}], [EC] and [MTN],
 * which the formatters reference, and the projection builders produce [PostGroupValue{n}] and
 * [PostGroupRank{n}], which the post-group chain reads. Those n values line up only because every
 * post-group walk numbers filters in the same breadth-first order, sorted by DisplayOrder.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers
{
    /// <summary>
    /// Extends BaseLogDatabaseHelper and overrides its CreateSQLFromFilter hook; most other members
    /// are internal or private building blocks that callers combine into the full search statement.
    /// </summary>
    public class FlowSearchHelper : BaseLogDatabaseHelper
    {
        /// <summary>
        /// Resolves search field ids to SearchField records, whose own operator list and data type
        /// drive predicate building and NULL substitution.
        /// </summary>
        private readonly SearchFields _searchFieldsContext;
        /// <summary>
        /// Resolves event detail ids, and the MessageTypeName detail by name, to records whose Name
        /// selects an [E] or [MTN] column.
        /// </summary>
        private readonly EventDetails _eventDetailsContext;
        /// <summary>
        /// Resolves comment ids to records whose Name selects an [EC] column; the name TextLatest
        /// also triggers a latest-comment restriction.
        /// </summary>
        private readonly EventComments _eventCommentsContext;
        /// <summary>
        /// Used only for CloudEventAttribute filters, whose record Name becomes the column passed
        /// to FormatMapifyField.
        /// </summary>
        private readonly MapifyFields _mapifyFieldsContext;

        /// <summary>
        /// Explicit collation applied to search field values when they are compared
        /// in search-condition SQL.
        /// </summary>
        public const string SearchFieldValueCollation = "Latin1_General_100_CI_AS_SC";

        /// <summary>
        /// NVARCHAR length applied to group-by keys derived from EventDetails columns
        /// known to be potentially large.
        /// </summary>
        private const int GroupKeyMaxLength = 4000;

        /// <summary>
        /// Builds a helper bound to the given connection. Each sub-context
        /// (SearchFields, EventDetails, EventComments, MapifyFields) is constructed
        /// against the same connection string + currentUser.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="currentUser">Name of the current user.</param>
        public FlowSearchHelper(System.String connectionString, System.String currentUser)
            : base(connectionString, currentUser)
        {
            _searchFieldsContext = new SearchFields(connectionString, currentUser);
            _eventDetailsContext = new EventDetails(connectionString, currentUser);
            _eventCommentsContext = new EventComments(connectionString, currentUser);
            _mapifyFieldsContext = new MapifyFields(connectionString, currentUser);
        }

        #region [ Filters ] 

        /// <summary>
        /// Turns one filter into a predicate by looking at the shape of the operator template. The
        /// branches are tested in this order: BETWEEN templates, templates with a {FIELD} slot,
        /// templates with a {0} slot, search-field operators without placeholders, and everything
        /// else. varname is the bare column expression. varnameIsNull is that column wrapped in
        /// ISNULL for search fields and equals varname for every other type, so only search-field
        /// predicates can get a NULL substitute.
        /// </summary>
        private System.String CreateSqlWithVarname_Internal(
            System.String varname,
            System.String varnameIsNull,
            Filter filter,
            System.Collections.Generic.List<System.String> parameters,
            MathematicalOperator mathematicalOperator,
            KnownSearchFieldDataTypes knownSearchFieldDataTypes,
            System.Boolean isSearchField = false)
        {
            System.String result = System.String.Empty;
            // BETWEEN templates are formatted with three arguments: the two parameterized bounds,
            // and at index 2 (what any FIELD token is rewritten to) the column wrapped in ISNULL
            // with a parameterized date one day before the lower bound. A NULL column therefore
            // compares as a date earlier than the range start.
            if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
            {
                // The two bounds must be separated by " - ". A value without that separator leaves
                // a single element, so values[1] throws IndexOutOfRangeException.
                var values = filter.Value.Split(new System.String[] { " - " }, System.StringSplitOptions.None);

                if (mathematicalOperator.Operator.StartsWith(" ") == false)
                    result += " ";

                // Parse uses the current culture and throws on an unparsable lower bound; the
                // substitute date is rendered back with ToString(), which also depends on the
                // culture, before it is parameterized.
                var baseValue = System.DateTimeOffset.Parse(values[0]);
                result += System.String.Format(mathematicalOperator.Operator.Replace("FIELD", "2"),
                    Parameterize(values[0], parameters),
                    Parameterize(values[1], parameters),
                    $"ISNULL({varname}, {Parameterize(baseValue.AddDays(-1).ToString(), parameters)})");
            }
            else if (mathematicalOperator.Operator.IndexOf("{FIELD}") > -1)
            {
                // Boolean filters are rendered inline instead of going through Parameterize. The
                // {FIELD} slot becomes the column, and the remaining {0} and {1} slots receive the
                // value and the mask from SetOperatorBitmaskAndValue. This branch returns
                // directly, so no leading space is added.
                if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Boolean)
                {
                    var opratorExpression = mathematicalOperator.Operator.Replace("{FIELD}", varname);

                    // DisplayName is searched case-sensitively for "In" and "Not". An In-style
                    // operator expects filter.Value to be a JSON string array, and each element
                    // yields its own bitmask expression.
                    if (mathematicalOperator.DisplayName.IndexOf("In") > -1)
                    {
                        var inList = JsonConvert.DeserializeObject<List<System.String>>(filter.Value);

                        // A plain In joins the per-element expressions with OR, and a Not variant
                        // joins them with AND. Example: ["3","-5"] with a Not In operator becomes
                        // (expr(3,2047) AND expr(5,5)), where expr stands for the template filled
                        // in.
                        var logicalOperator = "OR";
                        if (mathematicalOperator.DisplayName.IndexOf("Not") > -1)
                            logicalOperator = "AND";

                        // Aggregate without a seed throws InvalidOperationException on an empty
                        // JSON array, and a JSON null deserializes to null, which makes Select
                        // throw.
                        result += $"({inList.Select(v => SetOperatorBitmaskAndValue(opratorExpression, v)).Aggregate((v, next) => $"{v} {logicalOperator} {next}")})";
                    }
                    else
                        result += SetOperatorBitmaskAndValue(opratorExpression, filter.Value);

                    return result;
                }

                // The leading space separates this fragment from whatever the caller has already
                // written before it.
                if (mathematicalOperator.Operator.StartsWith(" ") == false)
                    result += " ";

                // IS NULL and IS NOT NULL templates test the raw column (FIELD becomes index 0),
                // because an ISNULL substitute would hide the NULL being tested. All other {FIELD}
                // templates put the parameterized value at {0} and the ISNULL-wrapped column at
                // {1}.
                if (mathematicalOperator.Operator.IndexOf("IS NULL") > -1 || mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
                    result += System.String.Format(mathematicalOperator.Operator.Replace("FIELD", "0"), varname);
                else
                    result += System.String.Format(mathematicalOperator.Operator.Replace("FIELD", "1"), Parameterize(filter, mathematicalOperator, parameters), varnameIsNull);
            }
            else if (mathematicalOperator.Operator.IndexOf("{0}") > -1)
            {
                // Templates that have only a {0} slot are appended after the column: a template
                // such as " LIKE {0}" yields " <column> LIKE <param>". This path uses varname
                // rather than varnameIsNull, so search fields get no NULL substitute here.
                var escapeClause = "";

                var valueEscaped = Parameterize(filter, mathematicalOperator, parameters);
                if (knownSearchFieldDataTypes != KnownSearchFieldDataTypes.Integer &&
                    knownSearchFieldDataTypes != KnownSearchFieldDataTypes.Long &&
                    knownSearchFieldDataTypes != KnownSearchFieldDataTypes.Decimal &&
                    knownSearchFieldDataTypes != KnownSearchFieldDataTypes.Double)
                {
                    // LIKE comparisons on non-numeric types get ESCAPE '\', so a backslash in the
                    // value marks the next wildcard character as a literal. The four numeric types
                    // never receive the clause.
                    if (mathematicalOperator.Operator.IndexOf("LIKE") > -1)
                    {
                        escapeClause = " ESCAPE '\\'";
                    }
                }

                // string.Format treats every brace in the template as a format item, so the
                // template must contain no braces other than {0}.
                var operatorText = System.String.Format(mathematicalOperator.Operator, valueEscaped);
                result = result + " " + varname + operatorText + escapeClause;
            }
            else if (isSearchField)
            {
                // Search-field operators without a placeholder compare a converted value. For the
                // four numeric types, the ISNULL-wrapped column, which FormatSearchField renders
                // as collated NVARCHAR text, is converted to the matching SQL type, so the
                // comparison is numeric rather than textual. Example: Integer, operator ">" and
                // value 10 give " CONVERT(INT, ISNULL(<col>, 9))><param>".
                var siftokDict = new Dictionary<KnownSearchFieldDataTypes, System.String>
                {
                    { KnownSearchFieldDataTypes.Integer, "INT" },
                    { KnownSearchFieldDataTypes.Long, "BIGINT" },
                    { KnownSearchFieldDataTypes.Decimal, "NUMERIC(18,2)" },
                    { KnownSearchFieldDataTypes.Double, "FLOAT" },
                };
                if (siftokDict.ContainsKey(knownSearchFieldDataTypes))
                {
                    result = $" CONVERT({siftokDict[knownSearchFieldDataTypes]}, {varnameIsNull}){mathematicalOperator.Operator}{Parameterize(filter, mathematicalOperator, parameters)}";
                }
                else
                {
                    // Text, Guid, DateTimeOffset and Boolean search fields without placeholders
                    // compare the bare column, so the substitute computed by the caller goes
                    // unused on this path.
                    result = result + " " + varname + mathematicalOperator.Operator + Parameterize(filter, mathematicalOperator, parameters);
                }
            }
            else
            {
                // Filters that are not search fields and have no placeholder are written as
                // column, operator text and parameterized value.
                result = result + " " + varname + mathematicalOperator.Operator + Parameterize(filter, mathematicalOperator, parameters);
            }
            return result;
        }

        /// <summary>
        /// Casts obj to the record type that matches filter.FilterType, so obj must come from
        /// GetVarnameAndFilterType or match it; an object of the wrong type throws
        /// InvalidCastException. Each Single throws unless exactly one operator has the filter's
        /// MathematicalOperatorId.
        /// </summary>
        private System.String CreateSQLWithVarname(System.String varname, Filter filter, LogDatabase logDatabase, List<System.String> parameters, System.Object obj = null)
        {
            System.String search;
            if (filter.FilterType == FilterType.SearchField)
            {
                var so = (SearchField)obj;
                var knownSearchFieldDataTypes = so.GetKnownSearchFieldDataType();
                // Search fields choose from their own MathematicalOperators list, while the other
                // filter types share the base helper's _mathematicalOperators.
                var mathematicalOperator = so.MathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

                // NULL substitute typed to the search field's data type.
                string isNullValue = SfvValueNullReplace(varname, mathematicalOperator.Operator, knownSearchFieldDataTypes, filter.Value);
                // Only search fields pass an ISNULL substitute as varnameIsNull; the other types
                // pass varname twice.
                search = CreateSqlWithVarname_Internal(varname, isNullValue, filter, parameters, mathematicalOperator,
                    knownSearchFieldDataTypes, true);
            }
            else if (filter.FilterType == FilterType.MessageMetadata)
            {
                var knownSearchFieldDataTypes = ((EventDetail)obj).GetKnownSearchFieldDataType();
                var mathematicalOperator = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                search = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mathematicalOperator,
                    knownSearchFieldDataTypes, false);
            }
            else if (filter.FilterType == FilterType.Comment)
            {
                var ec = (EventComment)obj;
                var knownSearchFieldDataTypes = ec.GetKnownSearchFieldDataType();
                var mathematicalOperator = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                search = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mathematicalOperator,
                    knownSearchFieldDataTypes, false);

                // TextLatest restricts the match to the most recent comment per event.
                if (ec.Name == "TextLatest"
                    && logDatabase != null)
                {
                    // The correlated subquery refers to the outer alias [EC], which
                    // JoinEventComment gives the Comments join, and picks the CommentId with the
                    // newest Created value for the same event. Without logDatabase the restriction
                    // is skipped, and any comment of the event can match.
                    search = search + " AND CommentId=(SELECT TOP 1 [EC2].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [EC2]") + " WHERE ([EC2].[EventId]=[EC].EventId) ORDER BY [EC2].[Created] Desc)";
                }
            }
            else if (filter.FilterType == FilterType.CloudEventAttribute)
            {
                // CloudEventAttribute filters use the MapifyField record only for its data type;
                // FormatMapifyField has already resolved the column name.
                var knownSearchFieldDataTypes = ((MapifyField)obj).GetKnownSearchFieldDataType();
                var mathematicalOperator = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                search = CreateSqlWithVarname_Internal(varname, varname, filter, parameters, mathematicalOperator,
                    knownSearchFieldDataTypes, false);
            }
            else
                throw new System.NotImplementedException("The given filter type is not implemented");
            return search;
        }

        /// <summary>
        /// Resolves the record and the column expression for a filter through the id that belongs
        /// to its type. Each id is read through .Value, so a filter whose id for its own type is
        /// null throws InvalidOperationException. Search fields are named by id, as the collated
        /// [SFV{id}].[Value]; the other types are named by the loaded record's Name.
        /// </summary>
        private (System.String varname, System.Object obj) GetVarnameAndFilterType(Filter filter)
        {
            System.String varname;
            System.Object obj;
            if (filter.FilterType == FilterType.SearchField)
            {
                obj = _searchFieldsContext.SelectById(filter.SearchFieldId.Value);
                varname = FormatSearchField(filter.SearchFieldId.Value);
            }
            else if (filter.FilterType == FilterType.MessageMetadata)
            {
                var ev = _eventDetailsContext.SelectById(filter.EventDetailId.Value);
                obj = ev;
                varname = FormatEventField(ev.Name);
            }
            else if (filter.FilterType == FilterType.Comment)
            {
                var ec = _eventCommentsContext.SelectById(filter.EventCommentId.Value);
                obj = ec;
                varname = FormatEventCommentField(ec.Name);
            }
            else if (filter.FilterType == FilterType.CloudEventAttribute)
            {
                var mf = _mapifyFieldsContext.SelectById(filter.MapifyFieldId.Value);
                obj = mf;
                varname = FormatMapifyField(mf.Name);
            }
            else
                throw new System.NotImplementedException("The given filter type is not implemented");
            return (varname, obj);
        }

        /// <summary>
        /// Shared by the post-group code, which passes PostGroupOperatorId rather than a leaf's
        /// MathematicalOperatorId; it throws unless exactly one operator matches.
        /// </summary>
        internal MathematicalOperator GetMathematicalOperator(System.Int32 operatorId)
        {
            return _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == operatorId);
        }

        /// <summary>
        /// Creates a SQL predicate expression for a single <see cref="Filter"/> leaf.
        /// </summary>
        /// <param name="filter">Fully populated <see cref="Filter"/> leaf, including mathematical operator.</param>
        /// <param name="logDatabase">Required for <see cref="FilterType.Comment"/> with &lt;c&gt;TextLatest&lt;/c&gt;, which
        /// emits a correlated subquery against the Comments table.</param>
        /// <param name="parameters">Parameter list the predicate appends to as it parameterizes filter values.</param>
        protected internal override System.String CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<System.String> parameters)
        {
            // Works in two steps, first resolving the record and the column expression and then
            // building the predicate. The record is passed along, so CreateSQLWithVarname does not
            // look it up again.
            var varnameAndObj = GetVarnameAndFilterType(filter);
            return CreateSQLWithVarname(varnameAndObj.varname, filter, logDatabase, parameters, varnameAndObj.obj);
        }

        #endregion [ Filters ]

        #region [ Group by ]

        /// <summary>
        /// Renders a comma-separated list of GROUP BY expressions, one per unique
        /// <see cref="SearchGroupBy"/> entry (deduplicated by Id+Type), followed by the
        /// post-group values and every always-added event detail not already grouped on.
        /// </summary>
        internal System.String AddGroupFilters(SearchParameters searchParameters, List<System.String> alwaysAddEventDetails)
        {
            // Group-by items are rendered with both flags, so each expression carries its alias;
            // search field 3, for example, becomes the collated [SFV3].[Value] AS SFV3.
            var list = new List<System.String>();
            // Only the keys matter: the names of event details already grouped on, so that the
            // always-added list below does not repeat them.
            var eventDetailNamesAlreadyAdded = new Dictionary<string, bool>();
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            {
                // DistinctBy on Id plus Type drops repeated group-by entries, so the same
                // expression is not emitted twice.
                foreach (var groupBy in searchParameters.GroupBy.DistinctBy(g => new { g.Id, g.Type }))
                {
                    var filter = CreateDataTypeGroupBy(groupBy, true, true);
                    list.Add(filter);
                    if (groupBy.Type == FilterType.MessageMetadata)
                        eventDetailNamesAlreadyAdded[_eventDetailsContext.SelectById(groupBy.Id).Name] = true;
                }
            }
            // Post-group values are appended only when at least one group-by expression exists, in
            // line with GetPostGroupValues, which also requires a non-empty GroupBy.
            if (list.Count > 0)
                AddPostGroupValues(searchParameters, list);
            // Example: a GroupBy on the ProcessingUser detail with alwaysAddEventDetails
            // ["ProcessingUser","LogDateTime"] yields [E].[CreatedBy] AS [ProcessingUser] once,
            // then [E].[LogDateTime]. The name match is case-sensitive.
            foreach (var item in alwaysAddEventDetails)
            {
                if (!eventDetailNamesAlreadyAdded.ContainsKey(item))
                    list.Add(FormatEventField(item, true, true));
            }
            return System.String.Join(",", list);
        }

        /// <summary>
        /// Appends every PostGroupFilter expression to <paramref name="strBuilder"/>, one
        /// per <see cref="Filter"/> in <see cref="SearchParameters.PostGroupFilterGroups"/>.
        /// </summary>
        internal List<System.String> AddPostGroupValues(SearchParameters searchParameters, List<System.String> strBuilder = null)
        {
            // Each entry is "<source column> AS PostGroupValue{idx}", with idx counted in
            // RecursiveForEach order. The list passed in is filled in place and returned, so
            // AddGroupFilters gets the values after its own group-by expressions.
            if (strBuilder == null)
                strBuilder = new List<System.String>();

            if (searchParameters.PostGroupFilterGroups != null && searchParameters.PostGroupFilterGroups.Count > 0)
            {
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (postGroupFilter, pgIdx) =>
                {
                    strBuilder.Add(CreatePostGroupSqlVar(postGroupFilter, pgIdx));
                });
            }
            return strBuilder;
        }

        /// <summary>
        /// Renders the &lt;c&gt;PostGroupValue&lt;/c&gt; / &lt;c&gt;PostGroupRank&lt;/c&gt; projection list
        /// for the inner SELECT. Format is &lt;c&gt;",expr AS X, expr AS Y"&lt;/c&gt; (leading comma
        /// included) or <see cref="System.String.Empty"/> when there are no post-group filters.
        /// </summary>
        internal System.String GetPostGroupValues(SearchParameters searchParameters, System.Boolean includeValues = true, System.Boolean includeRowNumbers = true)
        {
            // Both a GroupBy and post-group filters are needed, because the ranks partition by the
            // group-by expression. Each filter adds [PostGroupValue{idx}] when includeValues is
            // set. For [LATEST] and [FIRST] it also adds a DENSE_RANK column in which rank 1 is
            // the newest or oldest row of each group, by LogDateTime and then SequenceNo.
            // GetPostGroupFilters tests [PostGroupRank{idx}]=1, so ranks must be projected
            // wherever that chain is used. Rows tied on both columns share rank 1.
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0 &&
                searchParameters.PostGroupFilterGroups != null && searchParameters.PostGroupFilterGroups.Count > 0)
            {
                System.Collections.Generic.List<string> strBuilder = new System.Collections.Generic.List<string>();
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (postGroupFilter, pgIdx) =>
                {
                    // The operator is resolved by PostGroupOperatorId, the same id
                    // GetPostGroupFilters uses to pick the test for this index.
                    var mathOperator = GetMathematicalOperator(postGroupFilter.PostGroupOperatorId);
                    if (includeValues)
                    {
                        strBuilder.Add(GetPostGroupSqlVar(pgIdx));
                    }
                    if (includeRowNumbers)
                    {
                        if (mathOperator.Description == "[LATEST]")
                        {
                            strBuilder.Add($"DENSE_RANK() OVER (PARTITION BY {CreateGroupBy(searchParameters)} " +
                                $"ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS PostGroupRank{pgIdx}");
                        }
                        else if (mathOperator.Description == "[FIRST]")
                        {
                            strBuilder.Add($"DENSE_RANK() OVER (PARTITION BY {CreateGroupBy(searchParameters)} " +
                                $"ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS PostGroupRank{pgIdx}");
                        }
                    }
                });
                var result = string.Join(",", strBuilder);

                // The leading comma is added only to a non-empty list, so the result can follow a
                // column list directly. Example: filter 0 with [LATEST] and filter 1 with [ANY]
                // give ",[PostGroupValue0],DENSE_RANK() … AS PostGroupRank0,[PostGroupValue1]".
                return (result == "" ? string.Empty : ",") + result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders just the &lt;c&gt;[col1], [col2], …&lt;/c&gt; expression list (no commas
        /// prepended, no group-by output aliases). Used by callers that need a bare
        /// expression list, e.g. PARTITION BY clauses.
        /// </summary>
        internal System.String CreateGroupBy(SearchParameters searchParameters)
        {
            // Unlike GetGroupBy and AddGroupFilters, this does not deduplicate entries. With
            // fullName false, it renders the short alias names (SFV{id}, [name],
            // [EventComment{name}]), so the list can partition rows that already carry those
            // aliases.
            if (searchParameters.GroupBy != null)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    var filter = CreateDataTypeGroupBy(groupBy, true, false);
                    list.Add(filter);
                }
                return string.Join(", ", list);
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders the GROUP BY expression(s) for the search query. When
        /// <paramref name="getResult"/> is true, also assembles the per-column
        /// {CONVERT(NVARCHAR(MAX),&lt;col&gt;) AS [Value{n}]} projection list and the
        /// matching column-name list.
        /// </summary>
        /// <param name="searchParameters">Search parameters carrying the GroupBy list.</param>
        /// <param name="getResult">True to populate <paramref name="result"/> and <paramref name="groupByNames"/>.</param>
        /// <param name="result">Receives the &lt;c&gt;CONVERT(NVARCHAR(MAX),…) AS [Value{n}]&lt;/c&gt; list.</param>
        /// <param name="groupByNames">Receives the matching &lt;c&gt;[Value{n}]&lt;/c&gt; reference list.</param>
        /// <param name="groupByResultWithAs">Passed as the alias flag when rendering the group-by-result expressions.</param>
        internal System.String GetGroupBy(SearchParameters searchParameters, System.Boolean getResult, out System.String result, out System.String groupByNames, System.Boolean groupByResultWithAs = false, System.Boolean groupBySpecialCase = false)
        {
            // The returned list and groupByNames use the short alias names of the deduplicated
            // entries. i advances only when an entry is emitted, so the Value indexes run
            // consecutively from 0.
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            result = System.String.Empty;
            groupByNames = System.String.Empty;
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            {
                var resultList = new List<string>();
                var namesList = new List<string>();
                int i = 0;
                foreach (var groupBy in searchParameters.GroupBy.DistinctBy(g => new { g.Id, g.Type }))
                {
                    var filter = CreateDataTypeGroupBy(groupBy, true, false);
                    list.Add(filter);
                    if (getResult)
                    {
                        // With groupBySpecialCase the alias flag is true only for comments, which
                        // become [EventComment{name}] while other types stay short; otherwise
                        // groupByResultWithAs applies to every entry. Example: search field 3 and
                        // then a comment named Text, with the special case on, give
                        // "CONVERT(NVARCHAR(MAX),SFV3) AS [Value0],
                        // CONVERT(NVARCHAR(MAX),[EventCommentText]) AS [Value1]".
                        var v = CreateDataTypeGroupBy(
                            groupBy,
                            groupBySpecialCase ? groupBy.Type == FilterType.Comment : groupByResultWithAs,
                            false);
                        // Converting every key to NVARCHAR(MAX) gives all Value columns a single
                        // type, whatever the type of the source column.
                        resultList.Add($"CONVERT(NVARCHAR(MAX),{v}) AS [Value{i}]");
                        namesList.Add($"[Value{i}]");
                        i++;
                    }
                }
                result = string.Join(", ", resultList);
                groupByNames = string.Join(", ", namesList);
            }
            return string.Join(", ", list);
        }

        /// <summary>
        /// Renders the comments CTE that backs the search projection.
        /// For each LogDatabase in <paramref name="logDatabases"/>, when
        /// <paramref name="eventComments"/> is non-empty, emits a UNION'd subquery
        /// joined to the unique-event-ID table. When the comment list is empty,
        /// emits the NULL-placeholder CTE with explicit column NULLs to preserve
        /// downstream column shape.
        /// </summary>
        /// <param name="logDatabases">Databases the comments CTE iterates over (one UNION per row).</param>
        /// <param name="eventComments">Comment lookups to include; null or empty produces the NULL placeholder.</param>
        /// <param name="uniqueEventsTableName">Name of the unique event ID table.</param>
        /// <param name="withAs">True wraps output as &lt;c&gt;, [EventComments] AS (…)&lt;/c&gt;; false returns just the inner UNION.</param>
        internal System.String GetWithCommentsToDisplay(
            System.Collections.Generic.List<LogDatabase> logDatabases,
            System.Collections.Generic.List<EventComment> eventComments,
            System.String uniqueEventsTableName = "[UniqueEventIds]",
            System.Boolean withAs = true)
        {
            // Each database contributes one SELECT that numbers an event's comments newest first,
            // so [EventCommentNumber]=1 is the latest comment. Its join keeps only comments of
            // events listed in the unique-event table for that LogDatabaseId. The first SELECT is
            // wrapped in parentheses, and each later one is prefixed with UNION, which also
            // removes duplicate rows.
            if (eventComments != null && eventComments.Count > 0)
            {
                int eventCommentsIndex = 0;
                string comments = string.Empty;
                foreach (var iLogDatabase in logDatabases)
                {
                    var commentsQuery = $"SELECT \r\n" +
                        $"                            EC.[CommentId],EC.[EventId],EC.[Text],EC.[CreatedBy],EC.[Created]\r\n" +
                        $"                            ,ROW_NUMBER() OVER ( PARTITION BY EC.[EventId] ORDER BY EC.[Created] DESC ) AS [EventCommentNumber]\r\n" +
                        $"                        FROM {FormatLogDatabaseString(iLogDatabase, $"[Comments] AS [EC]")} \r\n" +
                        $"                        JOIN {uniqueEventsTableName} AS [EUID] ON [EUID].[LogDatabaseId] = {iLogDatabase.LogDatabaseId} AND [EUID].[EventId] = EC.[EventId]";
                    if (eventCommentsIndex == 0)
                        comments = "(" + commentsQuery + ")\r\n";
                    else
                        comments += "UNION\r\n(" + commentsQuery + ")";
                    eventCommentsIndex++;
                }
                if (false == withAs)
                    return comments;
                return ", [EventComments] AS (" + comments + ")";
            }
            // The placeholder is a single row of NULLs under the same six column names, so queries
            // that read [EventComments] still bind when no comments are shown.
            System.String eventCommentsNullValues = "SELECT NULL AS [CommentId], NULL AS [EventId], NULL AS [Text], NULL AS [CreatedBy], NULL AS [Created], NULL AS [EventCommentNumber]";
            if (false == withAs)
                return eventCommentsNullValues;
            return ", [EventComments] AS (" + eventCommentsNullValues + ")";
        }

        /// <summary>
        /// Formats the bitmask operator expression with the value and its mask. A positive
        /// &lt;paramref name="inValue"/&gt; uses the full mask; a negative one is negated
        /// and used as its own mask.
        /// </summary>
        private static string SetOperatorBitmaskAndValue(string opratorExpression, string inValue)
        {
            // int.Parse throws on a value that is not an integer. A positive value becomes the
            // pair (value, 2047), while zero and negative values take the other branch. Example:
            // "5" gives {0}=5 and {1}=2047, "-5" gives {0}=5 and {1}=5, and "0" gives 0 and 0.
            int sign = int.Parse(inValue);
            int andVAlue;
            if (sign > 0)
                andVAlue = 2047;
            else
            {
                sign = -sign;
                andVAlue = sign;
            }
            return string.Format(opratorExpression, sign, andVAlue);
        }

        /// <summary>
        /// Returns an "IS NOT NULL" exclusion predicate for the group-by column.
        /// </summary>
        internal System.String ExcludeNullValues(SearchGroupBy groupBy)
        {
            // Search fields use the uncollated [SFV{id}].[Value], with collate false. Any type
            // other than SearchField or MessageMetadata, CloudEventAttribute included, is looked
            // up as a comment.
            if (groupBy.Type == FilterType.SearchField)
            {
                var sdv = $" AND {FormatSearchField(groupBy.Id, true, false)} IS NOT NULL";
                return sdv;
            }
            if (groupBy.Type == FilterType.MessageMetadata)
            {
                var ev = _eventDetailsContext.SelectById(groupBy.Id);
                return $" AND {FormatEventField(ev.Name, true, false)} IS NOT NULL";
            }
            var eventCommentsText = _eventCommentsContext.SelectById(groupBy.Id);
            return $" AND {FormatEventCommentField(eventCommentsText.Name, true, false)} IS NOT NULL";
        }

        /// <summary>
        /// Converting to NVARCHAR(MAX) before COLLATE gives every search field value one type and
        /// the collation in SearchFieldValueCollation, whatever the column's own definition.
        /// </summary>
        public static System.String CollateSearchFieldValue(System.String column)
        {
            return $"CONVERT(NVARCHAR(MAX),{column}) COLLATE {SearchFieldValueCollation}";
        }

        /// <summary>
        /// fullName renders [SFV{id}].[Value], which matches the alias from
        /// GetLogDatabase_SearchFieldValues called without dbId; otherwise it renders [Value{id}].
        /// A null id drops the number. Example: id 7 with the defaults gives
        /// CONVERT(NVARCHAR(MAX),[SFV7].[Value]) COLLATE Latin1_General_100_CI_AS_SC.
        /// </summary>
        private System.String FormatSearchField(System.Int32? SearchFieldId, System.Boolean fullName = true, System.Boolean collate = true)
        {
            var result = $"[{(fullName ? "SFV" : "Value")}{(SearchFieldId.HasValue ? SearchFieldId.Value.ToString() : string.Empty)}]{(fullName ? ".[Value]" : string.Empty)}";
            return fullName && collate ? CollateSearchFieldValue(result) : result;
        }

        private System.String FormatEventField(System.String name, System.Boolean fullName = true, System.Boolean fullNameAs = false)
        {
            // ProcessingUser is the [CreatedBy] column of [E]. Qualified it reads [E].[CreatedBy],
            // fullNameAs aliases it back to [ProcessingUser], and unqualified it is the alias
            // [ProcessingUser].
            if (name == "ProcessingUser")
                return (fullName ? "[E]." : System.String.Empty) + (fullNameAs ? "[CreatedBy] AS [ProcessingUser]" : (fullName ? "[CreatedBy]" : "[ProcessingUser]"));
            // MessageTypeName comes from the [MTN] MessageTypes join that JoinMessageTypeName
            // adds. Qualified it is [MTN].[Name], aliased only when both flags are set;
            // unqualified it is [MessageTypeName].
            if (name == "MessageTypeName")
                return (fullName ? "[MTN]." : System.String.Empty) + $"[{(fullName ? "Name" : name)}]" + ((fullNameAs && fullName) ? " AS [MessageTypeName]" : string.Empty);
            // Every other detail is an [E] column of the same name, and fullNameAs adds no alias
            // to it.
            return (fullName ? "[E]." : System.String.Empty) + $"[{name}]";
        }

        private System.String FormatEventCommentField(System.String name, System.Boolean fullName = true, System.Boolean nameAs = false)
        {
            // TextLatest reads the same Text column; the restriction to the latest comment comes
            // from the subqueries in CreateSQLWithVarname and JoinEventComment.
            if (name == "TextLatest")
                name = "Text";
            // Qualified names read [EC].[name] and take an optional [EventComment{name}] alias.
            // Unqualified names are the bare [name], or the alias itself when nameAs is set.
            // Example: ("TextLatest", true, true) gives [EC].[Text] AS [EventCommentText].
            if (fullName)
                return (fullName ? "[EC]." : string.Empty) + $"[{name}]" + (nameAs ? $" AS [EventComment{name}]" : string.Empty);
            else if (!nameAs)
                return $"[{name}]";
            return $"[EventComment{name}]";
        }

        protected virtual System.String FormatMapifyField(System.String name, System.Boolean fullName = true, System.Boolean nameAs = false)
        {
            // Virtual, so derived helpers can qualify or alias attribute columns; this version
            // ignores both flags and returns the bracketed name.
            return $"[{name}]";
        }

        private System.String FormatRepositoryField(System.String name, System.Boolean fullName = true)
        {
            // Qualified names map each repository kind to the Name column of an alias (MTN, EP, I,
            // SE or SY), which the surrounding query must join. An unknown kind returns null, and
            // CreateColumnSqlVar passes that on.
            if (fullName)
            {
                if (name == "MessageType") return "MTN.[Name]";
                if (name == "EndPoint") return "EP.[Name]";
                if (name == "Integration") return "I.[Name]";
                if (name == "Service") return "SE.[Name]";
                if (name == "System") return "SY.[Name]";
                return null;
            }
            else
                return "[Name]";
        }

        /// <summary>
        /// Builds the ISNULL wrapper that search fields use as varnameIsNull. The substitute is the
        /// filter value shifted by move so that a NULL row fails the comparison: "&gt;=" with 10
        /// gives ISNULL(col, 9), and 9 &gt;= 10 is false; "&lt;&gt;" keeps 10, and 10 &lt;&gt; 10
        /// is false. For numeric types, a value that does not parse leaves the default "0".
        /// </summary>
        private System.String SfvValueNullReplace(System.String varname, System.String @operator, KnownSearchFieldDataTypes knownSearchFieldDataTypes, System.String value)
        {
            string v = "0";

            // Offset applied to the parsed value depending on the operator.
            long move = 0;
            // The order of these tests matters because each one is a substring search. ">=" and
            // "<=" must come before "=", ">" and "<"; "<>" must come before "="; and " NOT IN ("
            // must come before " IN (", which it contains. An operator that matches none of them,
            // such as LIKE, keeps move 0.
            if (@operator.IndexOf(">=") > -1)
                move = -1;
            else if (@operator.IndexOf("<=") > -1)
                move = 1;
            else if (@operator.IndexOf("<>") > -1)
                move = 0;
            else if (@operator.IndexOf("=") > -1)
                move = 1;
            else if (@operator.IndexOf(">") > -1)
                move = -1;
            else if (@operator.IndexOf("<") > -1)
                move = 1;
            else if (@operator.IndexOf(" NOT IN (") > -1)
            {
                // IN operators carry a JSON array, and only its first element is used. Example:
                // NOT IN ["4","8"] gives 4, which the list contains, so NOT IN is false for a NULL
                // row; IN ["4","8"] gives 5.
                value = JsonConvert.DeserializeObject<List<System.String>>(value).FirstOrDefault() ?? "";
                move = 0;
            }
            else if (@operator.IndexOf(" IN (") > -1)
            {
                value = JsonConvert.DeserializeObject<List<System.String>>(value).FirstOrDefault() ?? "";
                move = 1;
            }

            // Boolean shares the integer path, with the offset narrowed to int by a cast.
            if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Integer ||
                    knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Boolean)
            {
                if (int.TryParse(value, out int iv))
                    v = (iv + (int)move).ToString();
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Long)
            {
                if (Int64.TryParse(value, out Int64 iv))
                    v = (iv + move).ToString();
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Decimal)
            {
                // Decimal is parsed as double, so the substitute keeps the precision of the
                // NUMERIC(18,2) comparison.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double iv))
                    v = (iv + move).ToString(CultureInfo.InvariantCulture);
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Double)
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double iv))
                    v = (iv + move).ToString(CultureInfo.InvariantCulture);
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.DateTimeOffset)
            {
                // Dates are parsed with the current culture. With no offset the original text is
                // reused; otherwise the value is moved one day and rendered again with ToString().
                // An unparsable value gets a fixed literal, and the result is quoted as a SQL
                // string literal.
                if (System.DateTimeOffset.TryParse(value, out System.DateTimeOffset iv))
                {
                    if (move == 0)
                        v = value;
                    else
                        v = iv.AddDays(move).ToString();
                }
                else
                    v = "1990-01-01T00:00:00Z";
                v = $"'{v}'";
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Guid)
            {
                // GUIDs are not shifted. With move 0 the value is reused; otherwise one of two
                // fixed literals is used, picked by comparing the value with Guid.Empty so that
                // the literal differs from the value. The result is quoted.
                if (Guid.TryParse(value, out Guid gv))
                {
                    if (move == 0)
                        v = value;
                    else if (gv != Guid.Empty)
                        v = "00000000-0000-0000-0000-000000000000";
                    else
                        v = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
                }
                else
                    v = "00000000-0000-0000-0000-000000000000";
                v = $"'{v}'";
            }
            else if (knownSearchFieldDataTypes == KnownSearchFieldDataTypes.Text)
            {
                // Empty-string substitute for NULL text values.
                v = "''";
            }
            else
                throw new NotImplementedException($"MISSING NULL check for {knownSearchFieldDataTypes}");

            // Any type not handled above has already thrown NotImplementedException. Example:
            // Long, "<" and "100" give ISNULL(<varname>, 101).
            return string.Format("ISNULL({0}, {1})", varname, v);
        }
        #endregion [ Group by ]

        #region [ PostGroup ]

        /// <summary>
        /// Renders the optional &lt;c&gt;[PostGroupFilter_Inner] AS (…)&lt;/c&gt; CTE chain that
        /// applies every populated <see cref="SearchParameters.PostGroupFilterGroups"/>
        /// filter to result groups (latest-row, first-row, any, all, none). Returns
        /// <see cref="System.String.Empty"/> when no post-group filter is supplied.
        /// </summary>
        internal System.String GetPostGroupFilters(
            SearchParameters searchParameters,
            LogDatabase logDatabase,
            List<System.String> parameters,
            System.String innerTableName = "[SearchResult_Inner]"
        )
        {
            // Visits filters group by group in DisplayOrder, breadth-first, and collects them into
            // a series of WHERE, GROUP BY and HAVING pieces. An AND link closes the current series
            // into its own CTE. Each later CTE inner joins the previous one on GroupNumber_Inner,
            // so successive series narrow the surviving groups, while OR links stay inside one
            // series. innerTableName must expose [GroupNumber_Inner] and the [PostGroupValue{n}]
            // and [PostGroupRank{n}] columns.
            if (searchParameters.PostGroupFilterGroups == null || searchParameters.PostGroupFilterGroups.Count == 0)
                return string.Empty;

            var sql = new List<System.String>();

            //## Loop through all post group filters
            var fg = searchParameters.PostGroupFilterGroups.OrderBy(r => r.DisplayOrder).ToList();

            // Pieces are joined with an empty separator, because the OR separators were already
            // added as list entries of their own. An empty state yields an empty string, which
            // AddSeries treats as nothing to emit.
            System.String ConstructFilters(
                //Building block to prepare WHERE clause
                List<System.String> where
                //Building block to prepare GROUP BY clause for HAVING construct
                , Dictionary<System.String, System.Boolean> groupBy
                //Building block to prepare HAVING clause
                , List<System.String> having)
            {
                var filters = string.Empty;
                //Prepare WHERE
                if (where.Count > 0)
                    filters += $"\r\n    WHERE ({string.Join("", where)})";
                //Prepare GROUP BY
                if (groupBy.Count > 0)
                    filters += $"\r\n    GROUP BY {string.Join(",", groupBy.Keys.ToList())}";
                //Prepare HAVING
                if (having.Count > 0)
                    filters += $"\r\n    HAVING ({string.Join("", having)})";
                return filters;
            }

            // idx numbers filters in the same order RecursiveForEach uses for PostGroupValue{n}
            // and PostGroupRank{n}, so the columns referenced here match the ones
            // GetPostGroupValues projects. postGroupFilterIdx numbers the emitted CTEs.
            var postGroupFilterIdx = 0;
            var idx = 0;
            System.String previousGroupName = "";
            var where = new List<System.String>();
            var groupBy = new Dictionary<System.String, System.Boolean>();
            var having = new List<System.String>();
            // Example: filters A and B linked by AND first emit [PostGroupFilter1], which selects
            // from the inner table WHERE A. They then emit [PostGroupFilter2], which joins
            // [PostGroupFilter1] to the inner table WHERE B. Each CTE text begins with a comma, so
            // the chain can follow another CTE.
            void AddSeries()
            {
                var filters = ConstructFilters(where, groupBy, having);
                // Closing an empty series emits nothing and leaves previousGroupName unchanged.
                if (string.IsNullOrEmpty(filters))
                    return;
                // The first series reads the inner table directly. Later series start from the
                // previous CTE, so only the groups it kept are considered.
                var from = $"FROM {innerTableName} SR";
                if (previousGroupName != "")
                    from = $"   FROM {previousGroupName} PG" +
                        $"  INNER JOIN {innerTableName} SR ON (SR.[GroupNumber_Inner]=PG.[GroupNumber_Inner])";
                // The name is advanced before the text is built, so previousGroupName always holds
                // the last emitted CTE, which the next join and the final rename both use.
                previousGroupName = $"[PostGroupFilter{++postGroupFilterIdx}]";
                sql.Add($",{previousGroupName} AS(\r\n    SELECT\r\n        SR.[GroupNumber_Inner]\r\n    {from}\r\n    {filters}\r\n)");
                where.Clear();
                groupBy.Clear();
                having.Clear();
            }
            // fg is a copy made by ToList, so child groups appended during the loop extend the
            // walk without changing searchParameters. Children are appended before the current
            // group's filters are processed, but they are still visited after every group already
            // queued.
            for (int r = 0; r < fg.Count; r++)
            {
                var filterGroup = fg[r];
                if (filterGroup.FilterGroups != null)
                    fg.AddRange(filterGroup.FilterGroups.OrderBy(r => r.DisplayOrder).ToList());

                if (filterGroup.Filters != null)
                {
                    foreach (var filter in filterGroup.Filters.OrderBy(r => r.DisplayOrder).ToList())
                    {
                        var varnameObj = GetVarnameAndFilterType(filter);
                        var mathOperator = GetMathematicalOperator(filter.PostGroupOperatorId);
                        var evSQL = GetPostGroupSqlVar(idx);

                        // LogicalOperatorId 1 means AND, and any other value is treated as OR. A
                        // filter's operator links it to the filter before it.
                        var sqlLogicalOperator = filter.LogicalOperatorId == 1 ? " AND " : " OR ";
                        // Only an AND link closes a series, and only when something has been
                        // collected, so the first filter never closes one and an OR link keeps
                        // adding to the open series.
                        if ((where.Count > 0 || groupBy.Count > 0 || having.Count > 0) &&
                            sqlLogicalOperator == " AND ")
                        {
                            AddSeries();
                        }

                        // [LATEST] and [FIRST] test the post-group value only on the row ranked 1
                        // in its group, using the PostGroupRank column that GetPostGroupValues
                        // projects for this idx.
                        if (mathOperator.Description == "[LATEST]" ||
                            mathOperator.Description == "[FIRST]")
                        {
                            var search = CreateSQLWithVarname(evSQL, filter, logDatabase, parameters, varnameObj.obj);

                            // OR separators are inserted only between items of the same clause.
                            if (sqlLogicalOperator == " OR " && where.Count > 0)
                                where.Add(" OR ");
                            where.Add($"([PostGroupRank{idx}]=1 AND {search})");
                        }
                        else if (mathOperator.Description == "[ANY]")
                        {
                            // [ANY] keeps every row whose post-group value matches, so a group
                            // survives when at least one of its rows matches.
                            var search = CreateSQLWithVarname(evSQL, filter, logDatabase, parameters, varnameObj.obj);

                            if (sqlLogicalOperator == " OR " && where.Count > 0)
                                where.Add(" OR ");
                            where.Add($"({search})");
                        }
                        else if (mathOperator.Description == "[ALL]" ||
                            mathOperator.Description == "[NONE]")
                        {
                            // [ALL] and [NONE] count, per group, the distinct events in the inner
                            // table that match; the table is aliased SI, hence the [SI] prefix.
                            // HAVING compares that count with the group's own COUNT(DISTINCT
                            // [EventId]) in this series for [ALL], and with 0 for [NONE]. Example:
                            // a group of 3 events with 3 matches passes [ALL], and with 1 match it
                            // passes neither.
                            var search = CreateSQLWithVarname($"[SI].{evSQL}", filter, logDatabase, parameters, varnameObj.obj);
                            // Grouping by the group number lets HAVING aggregate per group; the
                            // dictionary keeps that key to a single entry.
                            groupBy["SR.[GroupNumber_Inner]"] = true;
                            string count = mathOperator.Description == "[NONE]"
                                ? "0"
                                : "COUNT(DISTINCT [EventId])";

                            if (sqlLogicalOperator == " OR " && having.Count > 0)
                                having.Add(" OR ");
                            having.Add($"((SELECT COUNT(DISTINCT EventId) FROM {innerTableName} SI" +
                                $" WHERE (SI.GroupNumber_Inner=SR.GroupNumber_Inner AND {search}))={count})");
                        }

                        // idx advances for every filter, whatever its operator, to stay aligned
                        // with the RecursiveForEach numbering.
                        idx++;
                    }

                    // A group whose own operator is AND closes the series after its filters. An OR
                    // group leaves it open, so the next group's OR-linked filters join the same
                    // series.
                    if ((filterGroup.LogicalOperatorId == 1 ? " AND " : " OR ") == " AND ")
                    {
                        AddSeries();
                    }
                }
            }

            // The last series is closed and renamed [PostGroupFilter_Inner], the name that
            // StandardGroupedPostGroupFilter reads. If no series was produced, an empty string
            // is returned.
            AddSeries();
            if (sql.Count == 0)
                return string.Empty;
            sql[^1] = sql[^1].Replace(previousGroupName, "[PostGroupFilter_Inner]");

            return string.Join("\r\n", sql);
        }

        /// <summary>
        /// Despite the name, the walk is iterative and breadth-first. Top-level groups are sorted
        /// by DisplayOrder, each group's filters run in DisplayOrder, and child groups are queued
        /// at the end of a private copy. idx counts filters across the whole tree. The result is
        /// false in every case, including null or empty input, where forEachFunc is never called.
        /// </summary>
        internal System.Boolean RecursiveForEach(
            List<FilterGroup> filterGroup,
            Action<Filter, Int32> forEachFunc)
        {
            if (filterGroup == null || filterGroup.Count == 0)
                return false;

            var fg = filterGroup.OrderBy(r => r.DisplayOrder).ToList();

            int idx = 0;
            for (int r = 0; r < fg.Count; r++)
            {
                var filterGroup0 = fg[r];
                //Evaluate filters
                if (filterGroup0.Filters != null)
                {
                    foreach (var filter in filterGroup0.Filters.OrderBy(r => r.DisplayOrder).ToList())
                    {
                        forEachFunc(filter, idx);
                        idx++;
                    }
                }
                if (filterGroup0.FilterGroups != null)
                    //Evaluate filter groups
                    fg.AddRange(filterGroup0.FilterGroups.OrderBy(r => r.DisplayOrder).ToList());
            }

            return false;
        }

        #endregion [ PostGroup ]

        #region [ Search Join ]

        /// <summary>
        /// Renders one LEFT JOIN against the SearchFieldValues table per search field
        /// referenced in filters, group-by or post-group filters.
        /// </summary>
        internal System.String JoinSearchFields(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            // Search field ids come from the filter tree at any depth and, when GroupBy is set,
            // from group-by entries and post-group filters. The HashSet keeps one join per id.
            var sb = new StringBuilder();

            var searchFieldIds = SearchFieldRecursive(searchParameters.FilterGroups);

            if (searchParameters.GroupBy != null)
            {
                foreach (var gb in searchParameters.GroupBy)
                {
                    if (gb.Type == FilterType.SearchField)
                        searchFieldIds.Add(gb.Id);
                }

                // Post-group filters are examined only inside the GroupBy check, matching
                // GetPostGroupValues, which emits post-group values only when grouping exists.
                // Filters with a null id are skipped here.
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.SearchField)
                    {
                        if (filter.SearchFieldId.HasValue)
                            searchFieldIds.Add(filter.SearchFieldId.Value);
                    }
                });
            }

            foreach (var searchFieldId in searchFieldIds)
            {
                var name = GetLogDatabase_SearchFieldValues(logDatabase, searchFieldId, null, out var aliasName);

                // The [SFV{id}] alias from GetLogDatabase_SearchFieldValues is the one
                // FormatSearchField references. As a LEFT JOIN, it keeps events without a value as
                // a row with a NULL value, and it gives one row per value when an event has
                // several.
                sb.Append($"\r\nLEFT JOIN {name} ON {aliasName}.[SearchFieldId]={searchFieldId} AND [E].[EventId] = {aliasName}.[EventId]");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders the LEFT JOIN against the Comments table when any filter, group-by or
        /// post-group filter references a comment field; otherwise returns an empty string.
        /// When the latest comment text (id 4) is referenced, the join is restricted to the
        /// most recent comment per event.
        /// </summary>
        internal String JoinEventComment(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            var sb = new StringBuilder();

            // Comment filters in the main filter tree only switch the join on; a TextLatest filter
            // there gets its own latest-comment subquery from CreateSQLWithVarname.
            var hasEventComment = RecursiveContains(searchParameters.FilterGroups, (v) => v.FilterType == FilterType.Comment);
            var hasLatestTextGroup = false;
            string tempTableCondition = "";

            if (searchParameters.GroupBy != null)
            {
                foreach (var gb in searchParameters.GroupBy)
                {
                    if (gb.Type == FilterType.Comment)
                    {
                        hasEventComment = true;

                        if (gb.Id == 4)
                            hasLatestTextGroup = true;
                    }
                }

                // As with search fields, post-group comment filters are examined only when GroupBy
                // is set, and only if they carry an EventCommentId.
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.Comment)
                    {
                        if (filter.EventCommentId.HasValue)
                        {
                            hasEventComment = true;

                            if (filter.EventCommentId.Value == 4)
                                hasLatestTextGroup = true;
                        }
                    }
                });
            }

            if (hasEventComment)
            {
                // With the latest-text restriction, the join keeps one comment per event (the
                // CommentId with the newest Created value) instead of one row per comment.
                if (hasLatestTextGroup)
                    tempTableCondition =
                            "AND CommentId=(SELECT TOP 1 [TEMP].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [TEMP]") + " WHERE ([TEMP].[EventId]=[EC].EventId) ORDER BY [TEMP].[Created] Desc) ";
                // [EC] is the alias that FormatEventCommentField and the TextLatest subquery in
                // CreateSQLWithVarname reference.
                sb.Append($"\r\nLEFT JOIN {GetLogDatabase_EventComments(logDatabase, "EC")} ON [E].[EventId] = [EC].[EventId] {tempTableCondition}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// True iff any filter, group-by or post-group filter references a search field
        /// or a comment, i.e. a join that can yield more than one row per event.
        /// </summary>
        internal bool HasRowMultiplyingJoins(SearchParameters searchParameters)
        {
            // Checks the same sources as JoinSearchFields and JoinEventComment, search fields
            // first, and returns at the first hit. As in those methods, group-by and post-group
            // references count only when GroupBy is set, and post-group filters must carry a
            // non-null id.
            if (SearchFieldRecursive(searchParameters.FilterGroups).Count > 0)
                return true;

            if (searchParameters.GroupBy != null)
            {
                if (searchParameters.GroupBy.Any(g => g.Type == FilterType.SearchField))
                    return true;

                bool postGroupSearchField = false;
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.SearchField)
                    {
                        if (filter.SearchFieldId.HasValue)
                            postGroupSearchField = true;
                    }
                });
                if (postGroupSearchField)
                    return true;
            }

            if (RecursiveContains(searchParameters.FilterGroups, (v) => v.FilterType == FilterType.Comment))
                return true;

            if (searchParameters.GroupBy != null)
            {
                if (searchParameters.GroupBy.Any(g => g.Type == FilterType.Comment))
                    return true;

                bool postGroupComment = false;
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.Comment)
                    {
                        if (filter.EventCommentId.HasValue)
                            postGroupComment = true;
                    }
                });
                if (postGroupComment)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the EventDetails id whose Name is &lt;c&gt;MessageTypeName&lt;/c&gt;
        /// so callers can test whether a search references the MessageTypeName detail.
        /// </summary>
        internal int GetMessageTypeNameEventDetailId()
        {
            return _eventDetailsContext.SelectByName("MessageTypeName").EventDetailId;
        }

        /// <summary>
        /// Emits the LEFT JOIN [MessageTypes] AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]
        /// fragment when the search references MessageTypeName in filters, post-group filters,
        /// group-by or columns.
        /// </summary>
        internal System.String JoinMessageTypeName(SearchParameters searchParameters, out bool includeMessageTypeName)
        {
            // Looks up the MessageTypeName event detail by name on every call. A reference in
            // filters, post-group filters, group-by entries or display columns sets
            // includeMessageTypeName, which GetAllFieldsInResult uses to project
            // [SR].[MessageTypeName].
            var evMessageTypeId = GetMessageTypeNameEventDetailId();
            includeMessageTypeName = false;

            if (RecursiveContains(searchParameters.FilterGroups, (f) => f.FilterType == FilterType.MessageMetadata && f.EventDetailId == evMessageTypeId)
                || RecursiveContains(searchParameters.PostGroupFilterGroups, (f) => f.FilterType == FilterType.MessageMetadata && f.EventDetailId == evMessageTypeId)
                || (searchParameters.GroupBy != null && searchParameters.GroupBy.Any(g => g.Type == FilterType.MessageMetadata && g.Id == evMessageTypeId))
                || (searchParameters.Columns != null && searchParameters.Columns.Any(c => c.DisplayFieldType == DisplayFieldType.MessageMetadata && c.EventDetail is not null && c.EventDetail.EventDetailId == evMessageTypeId)))
            {
                includeMessageTypeName = true;
            }

            if (includeMessageTypeName)
            {
                // [MTN] is the alias that FormatEventField and FormatRepositoryField use for
                // message type names.
                return "\nLEFT JOIN [MessageTypes] AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]";
            }
            return "";
        }
        #endregion [ Search Join ]

        /// <summary>
        /// Renders the SearchFieldValues table reference for a search field, aliased
        /// &lt;c&gt;[SFV{id}]&lt;/c&gt;, or &lt;c&gt;[SFV_{dbId}_{id}]&lt;/c&gt; when a database id is given.
        /// </summary>
        internal String GetLogDatabase_SearchFieldValues(LogDatabase logDatabase, int searchFieldId, int? dbId, out String aliasName)
        {
            // With dbId the alias carries the database id, so (dbId 2, field 5) gives [SFV_2_5]
            // and joins for several databases can coexist. Without dbId the alias is [SFV5], the
            // form FormatSearchField expects.
            if (dbId != null)
                aliasName = $"[SFV_{dbId}_{searchFieldId}]";
            else
                aliasName = $"[SFV{searchFieldId}]";

            return FormatLogDatabaseString(logDatabase, string.Format("[SearchFieldValues] AS " + aliasName, searchFieldId));
        }

        /// <summary>
        /// Renders the Events table reference, aliased as [E] by default.
        /// </summary>
        internal String GetLogDatabase_Events(LogDatabase logDatabase, System.String asName = "E")
        {
            return FormatLogDatabaseString(logDatabase, "[Events] AS [" + asName + "]");
        }

        /// <summary>
        /// Renders the Comments table reference, aliased as [EC] by default.
        /// </summary>
        internal String GetLogDatabase_EventComments(LogDatabase logDatabase, System.String asName = "EC")
        {
            return FormatLogDatabaseString(logDatabase, "[Comments] AS [" + asName + "]");
        }

        /// <summary>
        /// Renders the search values CTE: for each LogDatabase a UNION'd subquery over
        /// SearchFieldValues joined to the unique-event-ID table, numbering the values per
        /// event and search field. Emits a NULL placeholder when no search fields are given.
        /// </summary>
        internal String GetWithSearchValuesToDisplay(List<LogDatabase> logDatabases, List<SearchField> searchFields, System.String uniqueEventsTableName = "[UniqueEventIds]", System.Boolean withAs = true)
        {
            // Each database contributes one SELECT of SearchFieldValues, restricted to the listed
            // fields and to events in the unique-event table for that LogDatabaseId. ROW_NUMBER
            // restarts for each event and field, so [SearchValueNumber] 1 is the lowest value in
            // the CastAndCreateCase order; the leading SearchFieldId sort is constant inside each
            // partition.
            if (searchFields != null && searchFields.Count > 0)
            {
                int numSoloLogDatabase = 0;
                var searchValuesBuilder = new System.Text.StringBuilder();
                foreach (var iLogDatabase in logDatabases)
                {
                    // The IN list is sorted in descending order and then aggregated with each new
                    // id placed in front, which produces ascending order. Ids 9, 3 and 5 sort to
                    // 9, 5, 3 and aggregate to "5,9" and then "3,5,9".
                    var searchValues = $"SELECT \r\n" +
                        $"        SFV.*\r\n" +
                        $"        ,ROW_NUMBER() OVER (PARTITION BY SFV.[EventId], SFV.[SearchFieldId] ORDER BY SFV.[SearchFieldId]\r\n" +
                        $"        ,{CastAndCreateCase(searchFields)} ASC) AS [SearchValueNumber] \r\n" +
                        $"    FROM {FormatLogDatabaseString(iLogDatabase, "[SearchFieldValues] AS [SFV]")}\r\n" +
                        $"    JOIN {uniqueEventsTableName} AS [EUID] ON [EUID].[LogDatabaseId] = {iLogDatabase.LogDatabaseId} AND [EUID].[EventId] = SFV.[EventId] AND SFV.[SearchFieldId] IN ({searchFields.OrderByDescending(sf => sf.SearchFieldId).Select(tc => tc.SearchFieldId.ToString()).Aggregate((sf, next) => $"{next},{sf}")})";

                    // The first query is written as is, and each later one follows a UNION line,
                    // which also removes duplicate rows across databases.
                    if (numSoloLogDatabase == 0)
                    {
                        searchValuesBuilder.AppendLine(searchValues);
                    }
                    else
                    {
                        searchValuesBuilder.AppendLine("UNION").Append(searchValues);
                    }
                    numSoloLogDatabase++;
                }
                if (false == withAs)
                    return searchValuesBuilder.ToString();
                return $", [SearchValues] AS ({searchValuesBuilder.ToString()})";
            }
            // The placeholder keeps the five column names of [SearchValues] with a single NULL
            // row, so readers of the CTE still bind.
            return (withAs ? ", [SearchValues] AS (" : "") + "SELECT NULL AS [SearchFieldValueId], NULL AS [EventId], NULL AS [SearchFieldId], NULL AS [Value], NULL AS [SearchValueNumber]" + (withAs ? ")" : "");
        }

        /// <summary>
        /// Renders the sort expression for search field values: converted to the common
        /// data type when all search fields share one, otherwise the raw value.
        /// </summary>
        private String CastAndCreateCase(List<SearchField> searchFields)
        {
            // The value is converted for sorting only when every search field shares one data
            // type; all Integer, for example, gives CONVERT(INT, SFV.[Value]). Mixed types sort on
            // the raw value.
            var dataTypeGroups = searchFields
                .GroupBy(sf => sf.GetKnownSearchFieldDataType())
                .ToList();
            if (dataTypeGroups.Count == 1) {
                var collection = dataTypeGroups.First();
                return ConvertSfvToDataType(collection.Key, "SFV");
            }
            return "SFV.[Value]";
        }

        /// <summary>
        /// Recursively walks the FilterGroups tree collecting every referenced
        /// SearchFieldId so the caller can LEFT-JOIN one [SearchFieldValues]
        /// alias per distinct field. Returns a HashSet so duplicate references
        /// collapse to a single join.
        /// </summary>
        private HashSet<int> SearchFieldRecursive(List<FilterGroup> filterGroups)
        {
            // Recursion is depth-first, and the order of the ids carries no meaning. .Value throws
            // InvalidOperationException for a search-field filter without a SearchFieldId, whereas
            // the post-group walks skip such filters.
            HashSet<int> result = new HashSet<int>();
            if (filterGroups != null)
            {
                foreach (var filterGroup in filterGroups)
                {
                    if (filterGroup.Filters != null)
                    {
                        foreach (var filter in filterGroup.Filters)
                        {
                            if (filter.FilterType == FilterType.SearchField)
                            {
                                result.Add(filter.SearchFieldId.Value);
                            }
                        }
                    }
                    if (filterGroup.FilterGroups != null)
                    {
                        foreach (var id in SearchFieldRecursive(filterGroup.FilterGroups))
                        {
                            result.Add(id);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Renders one GROUP BY column expression from a <see cref="SearchGroupBy"/>
        /// entry, dispatched by FilterType:
        /// <list type="bullet">
        /// <item>SearchField -&gt; SFV{n}, or the collated [SFV{n}].[Value] when a full name is requested</item>
        /// <item>MessageMetadata -&gt; [E].[NAME]; bounded columns are converted to NVARCHAR</item>
        /// <item>Comment -&gt; [EC].[NAME]</item>
        /// </list>
        /// </summary>
        internal System.String CreateDataTypeGroupBy(SearchGroupBy groupBy, System.Boolean fullNameWithAs = false, System.Boolean fullName = false)
        {
            // fullName qualifies the column: the collated [SFV{id}].[Value], an [E] or [MTN]
            // column, or an [EC] column. fullNameWithAs adds the alias to it. Without fullName the
            // short alias names are used: SFV{id}, [name], or [EventComment{name}] when the alias
            // flag is set. CloudEventAttribute and any other type throw.
            string datatype;
            if (groupBy.Type == FilterType.SearchField)
            {
                datatype = $"SFV{groupBy.Id}";
                if (fullNameWithAs && fullName)
                    datatype = FormatSearchField(groupBy.Id) + $" AS SFV{groupBy.Id}";
                else if (fullNameWithAs == false && fullName)
                    datatype = FormatSearchField(groupBy.Id);
            }
            else if (groupBy.Type == FilterType.MessageMetadata)
            {
                var ev = _eventDetailsContext.SelectById(groupBy.Id);
                datatype = FormatEventField(ev.Name, fullName, fullNameWithAs);
                // Bounded names are converted to NVARCHAR(GroupKeyMaxLength) whenever fullName is
                // set, and then always carry their alias, whatever fullNameWithAs says; the
                // HashSet lookup ignores case.
                if (fullName && BoundedGroupKeyEventDetails.Contains(ev.Name))
                    datatype = $"CONVERT(NVARCHAR({GroupKeyMaxLength}),[E].[{ev.Name}]) AS [{ev.Name}]";
            }
            else if (groupBy.Type == FilterType.Comment)
            {
                var ec = _eventCommentsContext.SelectById(groupBy.Id);
                datatype = FormatEventCommentField(ec.Name, fullName, fullNameWithAs);
            }
            else
            {
                throw new System.NotImplementedException($"No implementation for group by event data");
            }
            return datatype;
        }

        internal System.String CreatePostGroupSqlVar(Filter filter, int idx)
        {
            // The source expression is the qualified column (collated for search fields) aliased
            // PostGroupValue{idx}. idx must be the RecursiveForEach position, so that
            // GetPostGroupSqlVar and GetPostGroupFilters refer to the same column. A missing id,
            // or any other filter type including CloudEventAttribute, reaches the throw.
            var search_as = $" AS PostGroupValue{idx}";
            if (filter.FilterType == FilterType.SearchField)
            {
                if (filter.SearchFieldId.HasValue)
                    return $"{FormatSearchField(filter.SearchFieldId.Value)}{search_as}";
            }
            else if (filter.FilterType == FilterType.MessageMetadata)
            {
                if (filter.EventDetailId.HasValue)
                {
                    var ev = _eventDetailsContext.SelectById(filter.EventDetailId.Value);
                    return $"{FormatEventField(ev.Name, true, false)}{search_as}";
                }
            }
            else if (filter.FilterType == FilterType.Comment)
            {
                if (filter.EventCommentId.HasValue)
                {
                    var name = _eventCommentsContext.SelectById(filter.EventCommentId.Value).Name;
                    return $"{FormatEventCommentField(name, true, false)}{search_as}";
                }
            }
            throw new System.NotImplementedException($"No implementation for group by event data");
        }

        internal System.String GetPostGroupSqlVar(int idx)
        {
            // The bracketed alias that GetPostGroupFilters uses as the column of a post-group
            // predicate, with an [SI]. prefix for [ALL] and [NONE].
            return $"[PostGroupValue{idx}]";
        }

        /// <summary>
        /// Renders a single projection expression for a Columns-list entry.
        /// Returns null for the LogDateTime event detail (callers skip null entries).
        /// </summary>
        internal System.String CreateColumnSqlVar(DisplayField df, bool fullName = true)
        {
            System.String result;
            if (df.DisplayFieldType == DisplayFieldType.SearchField)
            {
                // For search fields fullName also controls collation: qualified gives the collated
                // [SFV{id}].[Value], unqualified gives [Value{id}]. A null SearchFieldId throws.
                return FormatSearchField(df.SearchField.SearchFieldId.Value, fullName);
            }
            else if (df.DisplayFieldType == DisplayFieldType.MessageMetadata)
            {
                var ev = _eventDetailsContext.SelectById(df.EventDetail.EventDetailId);
                if (ev.Name == "LogDateTime")
                    return null;
                result = FormatEventField(ev.Name, fullName);
            }
            else if (df.DisplayFieldType == DisplayFieldType.Comment)
            {
                var ec = _eventCommentsContext.SelectById(df.EventComment.EventCommentId);
                return FormatEventCommentField(ec.Name, fullName);
            }
            else if (df.DisplayFieldType == DisplayFieldType.Repository)
            {
                // Repository columns can come back null for unknown names when fullName is set.
                result = FormatRepositoryField(df.Repository.Name, fullName);
            }
            else
            {
                throw new NotImplementedException("No implementation for column type");
            }
            return result;
        }

        /// <summary>
        /// Converts a search field value column to the SQL type matching its
        /// KnownSearchFieldDataTypes; other types return the raw value.
        /// </summary>
        internal System.String ConvertSfvToDataType(KnownSearchFieldDataTypes dataType, System.String sfv)
        {
            // Example: (Decimal, "SFV") gives CONVERT(NUMERIC(18,2), SFV.[Value]), the same
            // precision CreateSqlWithVarname_Internal uses for search field comparisons. Boolean
            // and any unlisted type fall through to the raw value, as Text does.
            string cast;
            if (dataType == KnownSearchFieldDataTypes.Text)
                cast = $"{sfv}.[Value]";
            else if (dataType == KnownSearchFieldDataTypes.Integer)
                cast = $"CONVERT(INT, {sfv}.[Value])";
            else if (dataType == KnownSearchFieldDataTypes.Long)
                cast = $"CONVERT(BIGINT, {sfv}.[Value])";
            else if (dataType == KnownSearchFieldDataTypes.Decimal)
                cast = $"CONVERT(NUMERIC(18,2), {sfv}.[Value])";
            else if (dataType == KnownSearchFieldDataTypes.Guid)
                cast = $"CONVERT(UNIQUEIDENTIFIER, {sfv}.[Value])";
            else if (dataType == KnownSearchFieldDataTypes.Double)
                cast = $"CONVERT(FLOAT, {sfv}.[Value])";
            else if (dataType == KnownSearchFieldDataTypes.DateTimeOffset)
                cast = $"CONVERT(DATETIMEOFFSET(7), {sfv}.[Value])";
            else
                cast = $"{sfv}.[Value]";

            return cast;
        }

        /// <summary>
        /// Computes the event detail column list projected from [SR] and the
        /// search field value and comment column list.
        /// </summary>
        /// <param name="includeMessageTypeName">True to project [MessageTypeName].</param>
        /// <param name="allEventDetailsInResult">Receives the [SR] projected column list.</param>
        /// <param name="allFieldsInResult">Receives the search field value and comment column list.</param>
        /// <param name="searchParameters">Search parameters; non-null when GroupBy adds extra columns to <paramref name="allEventDetailsInResult"/>.</param>
        internal void GetAllFieldsInResult(System.Boolean includeMessageTypeName, out string allEventDetailsInResult, out string allFieldsInResult, SearchParameters searchParameters = null)
        {
            System.String messageTypeName = string.Empty;
            if (includeMessageTypeName)
            {
                messageTypeName = ",[SR].[MessageTypeName]";
            }
            // The fixed list always contains these [SR] columns, with [CreatedBy] projected as
            // [ProcessingUser]. [MessageTypeName] is added only when the flag is set, and
            // JoinMessageTypeName sets that flag when it also emits the [MTN] join.
            allEventDetailsInResult = @"[SR].[EventId],[SR].[LogDateTime],[SR].[SequenceNo],[SR].[AgentSourceId],[SR].[EventNumber],[SR].[LogText],[SR].[LogStatusId]
            ,[SR].[IsDeleted],[SR].[ServiceInstanceActivityId],[SR].[ServiceInstanceSequenceNo],[SR].[ProcessingMachineName],[SR].[ProcessName]
            ,[SR].[ProcessingModuleName],[SR].[ProcessingModuleType],[SR].[ProcessingTime],[SR].[ApplicationInterchangeId],[SR].[LocalInterchangeId]
            ,[SR].[EndPointURI],[SR].[EndPointName],[SR].[EndPointDirection],[SR].[EndPointId],[SR].[EventDirection]
            ,[SR].[MessageGuid],[SR].[NumberOfMessageBodies],[SR].[MessageTypeId],[SR].[OriginalMessageTypeName],[SR].[Size]
            ,[SR].[ProcessingState],[SR].[LogDatabaseId],[SR].[CreatedBy] AS [ProcessingUser]" + messageTypeName;
            // Begins with a newline and a comma so it can follow another column list directly. It
            // reads the [SFVC], [SFV] and [EC] aliases, which the surrounding query must provide.
            allFieldsInResult = @"
            ,[SFVC].[SearchFieldId],[SFVC].[TotalNumberOfValues],[SFV].[SearchFieldValueId]
            ,[SFV].[SearchFieldId],[SFV].[Value]
            ,[EC].[CommentId],[EC].[EventId],[EC].[Text],[EC].[CreatedBy],[EC].[Created]";

            if (searchParameters != null)
            {
                if (searchParameters.GroupBy != null)
                {
                    foreach (var gb in searchParameters.GroupBy)
                    {
                        // Group-by keys are added as [SR] columns under their short names, with
                        // comments in their [EventComment{name}] alias form. A key whose text
                        // already appears in the list is not added again. Example: a key on search
                        // field 3 adds ",[SR].SFV3".
                        var resultItem = ",[SR]." + CreateDataTypeGroupBy(gb, gb.Type == FilterType.Comment, false);
                        if (allEventDetailsInResult.IndexOf(resultItem) == -1 &&
                        !string.Equals(resultItem, "Text") &&
                        !string.Equals(resultItem, "Created"))
                        {
                            allEventDetailsInResult += resultItem;
                        }
                    }
                }
            }
        }

        #region [ Parts ]

        /// <summary>
        /// Renders the post-group filter fragments: <paramref name="postGroupFilter_Inner"/> is the
        /// composed CTE chain, <paramref name="postGroupFrom_Inner"/> is the FROM clause,
        /// <paramref name="postGroupFrom_InnerWhere"/> is the WHERE constraint that intersects the
        /// inner result with the surviving post-group GroupNumbers,
        /// <paramref name="groupNumber_Inner"/> is the per-group sequential number,
        /// <paramref name="groupNumber_Outer"/> re-emits the group number for the
        /// outer projection, and <paramref name="groupRowNumber_Outer"/> is the
        /// per-group LogDateTime/SequenceNo row counter.
        /// </summary>
        internal void StandardGroupedPostGroupFilter(
            string postGroupFilter
            , string groupByValues
            , string sortOrderString
            , out string postGroupFilter_Inner
            , out string postGroupFrom_Inner
            , out string postGroupFrom_InnerWhere
            , out string groupNumber_Inner
            , out string groupNumber_Outer
            , out string groupRowNumber_Outer
            )
        {

            // An empty sort order falls back to ASC for the per-group row counter.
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
                // GroupRowNumber restarts for each distinct group-by key. It orders by LogDateTime
                // in the requested direction and breaks ties with SequenceNo ascending.
                groupRowNumber_Outer = $",ROW_NUMBER() OVER (PARTITION BY {groupByValues} ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] ASC) AS [GroupRowNumber]";
                // GroupNumber_Inner gives each distinct combination of group-by values one number,
                // counted in descending key order, and rows with equal keys share it. The
                // post-group chain joins and filters on this column.
                groupNumber_Inner = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + " DESC) AS [GroupNumber_Inner]";
                // When a post-group filter runs, GroupNumber is recomputed in ascending key order
                // over the rows that survive the WHERE, so the surviving groups are numbered 1, 2,
                // 3 with no gaps. Without a filter, the inner number is reused instead.
                groupNumber_Outer = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + ") AS [GroupNumber]";
            }

            if (!string.IsNullOrEmpty(postGroupFilter))
            {
                postGroupFilter_Inner = postGroupFilter;
                postGroupFrom_Inner = "FROM [SearchResult_Inner] SR";
                // [PostGroupFilter_Inner] is the name GetPostGroupFilters gives its last CTE, so
                // postGroupFilter must come from that method for this WHERE to resolve.
                postGroupFrom_InnerWhere = "WHERE (SR.[GroupNumber_Inner] IN (SELECT PG.[GroupNumber_Inner] FROM [PostGroupFilter_Inner] PG))";
            }
            else if (!string.IsNullOrEmpty(groupByValues))
                groupNumber_Outer = ",[GroupNumber_Inner] AS [GroupNumber]";
        }

        /// <summary>
        /// Produces the same outputs as StandardGroupedPostGroupFilter, except that rows are read
        /// from the temporary table #SearchResult_Inner, which must exist in the session before the
        /// generated statement runs. The WHERE still refers to the [PostGroupFilter_Inner] CTE.
        /// </summary>
        internal void StandardGroupedPostGroupFilter_Temp(
            string postGroupFilter
            , string groupByValues
            , string sortOrderString
            , out string postGroupFilter_Inner
            , out string postGroupFrom_Inner
            , out string postGroupFrom_InnerWhere
            , out string groupNumber_Inner
            , out string groupNumber_Outer
            , out string groupRowNumber_Outer
            )
        {
            this.StandardGroupedPostGroupFilter(
                postGroupFilter
                , groupByValues
                , sortOrderString
                , out postGroupFilter_Inner
                , out postGroupFrom_Inner
                , out postGroupFrom_InnerWhere
                , out groupNumber_Inner
                , out groupNumber_Outer
                , out groupRowNumber_Outer
            );

            postGroupFrom_Inner = "FROM #SearchResult_Inner SR";
        }


        /// <summary>
        /// Renders the grouped-query CTEs: a [SearchResult_Inner] CTE over the given log
        /// database SQL with the inner group numbers and post-group values, the optional
        /// post-group filter chain, and a [SearchResult] CTE that projects the distinct
        /// event detail columns with group number and group row number.
        /// </summary>
        internal String StandardGroupedSelect(string groupByValues, string postGroupValues, string postGroupFilter, string sortOrderString, string allEventDetailsInResult, string logDatabasesSql)
        {
            this.StandardGroupedPostGroupFilter(
                postGroupFilter
                , groupByValues
                , sortOrderString
                , out string postGroupFilter_Inner
                , out string postGroupFrom_Inner
                , out string postGroupFrom_InnerWhere
                , out string groupNumber_Inner
                , out string groupNumber_Outer
                , out string groupRowNumber_Outer
            );
            // The leading semicolon ends any preceding statement, as T-SQL requires before WITH.
            // postGroupValues and groupNumber_Inner begin with a comma, and each CTE in the
            // post-group chain begins with ",[PostGroupFilter…] AS(", so the pieces fit between
            // the two CTEs. The text ends after [SearchResult], and the caller must append the
            // statement that reads it.
            return $";WITH [SearchResult_Inner] AS (\r\n    SELECT \r\n        *\r\n        {groupNumber_Inner}\r\n        {postGroupValues}\r\n    FROM ({logDatabasesSql}) AS [SRLogs]\r\n)\r\n{postGroupFilter_Inner}\r\n,[SearchResult] AS (\r\n    SELECT DISTINCT\r\n        {allEventDetailsInResult}\r\n        {groupNumber_Outer}\r\n        {groupRowNumber_Outer}\r\n    {postGroupFrom_Inner}\r\n    {postGroupFrom_InnerWhere}\r\n)\r\n";
        }

        /// <summary>
        /// EventDetail names whose group-by key is converted to a bounded
        /// NVARCHAR(<see cref="GroupKeyMaxLength"/>) projection.
        /// </summary>
        private static readonly HashSet<string> BoundedGroupKeyEventDetails = new(StringComparer.OrdinalIgnoreCase)
        {
            "ApplicationInterchangeId"
        };
        #endregion
    }
}
