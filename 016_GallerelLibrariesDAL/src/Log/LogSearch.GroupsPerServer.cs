/*
 * Builds and runs the T-SQL behind grouped log searches. Group facts, already collected per log
 * database, are loaded into a temp table from XML parameters. They are then filtered by the
 * post-group terms and either paged into a group list or counted. For the group list, one summary
 * query per server share runs against the page's group values. Those results are merged through a
 * second temp table into the top values per column. Every generated statement expects
 * `GroupFactsTable` to run first in the same batch, because the later CTEs read `#nnGroupFacts`.
 */
using System.Globalization;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;

namespace Gallerel.Libraries.DAL.Log
{
    public partial class LogSearch : DataAccess
    {
        private static string GroupFactsTable(GroupFacts facts, Dapper.DynamicParameters p)
        {
            // Shared counter: the value lambdas below increment it while `string.Concat`
            // enumerates, so it must be reset before each reuse.
            int i = 0;
            // Post-increment names the value columns `Value0` to `Value(Values-1)`.
            var values = string.Concat(Enumerable.Select(Enumerable.Range(0, facts.Values), (_) => $"[Value{(i++).ToString(CultureInfo.InvariantCulture)}] NVARCHAR(MAX) COLLATE Latin1_General_100_CI_AS_SC NULL, "));
            i = 0;
            // Pre-increment reads XML attributes `@c1` to `@cValues`, because `@c0` holds the log
            // database id.
            var columns = string.Concat(Enumerable.Select(Enumerable.Range(0, facts.Values), (_) => $"[r].value('@c{(++i).ToString(CultureInfo.InvariantCulture)}', 'NVARCHAR(MAX)'), "));
            // Fixed columns start after the value attributes. With Values=2 and Terms=1,
            // `@c3`..`@c6` hold event count, first time, last time and status; `@c7`..`@c9` hold
            // the sequence numbers and distinct events; `@c10` holds `Term0`.
            i = facts.Values + 1;
            string termDefinition = string.Empty, termValues = string.Empty;

            // Local function that reads `i` when called, so it sees the value set just above.
            string Column(int offset) => "@c" + (i + offset).ToString(CultureInfo.InvariantCulture);

            // Term and sequence columns exist only when there are terms; `PassingGroupFacts` reads
            // them only in that case.
            if (facts.Terms > 0)
            {
                termDefinition = ", [LatestSequenceNo] BIGINT NULL, [FirstSequenceNo] BIGINT NULL, [DistinctEvents] BIGINT NOT NULL" + string.Concat(Enumerable.Select(Enumerable.Range(0, facts.Terms), (term) => $", [Term{term.ToString(CultureInfo.InvariantCulture)}] BIGINT NOT NULL"));
                termValues = $", [r].value('{Column(4)}', 'BIGINT'), [r].value('{Column(5)}', 'BIGINT'), [r].value('{Column(6)}', 'BIGINT')" + string.Concat(Enumerable.Select(Enumerable.Range(0, facts.Terms), (term) => $", [r].value('{Column(7 + term)}', 'BIGINT')"));
            }

            var steps = new List<string>
            {
                $"CREATE TABLE #nnGroupFacts ([LogDatabaseId] INT NOT NULL, {values}[NumberOfEvents] BIGINT NOT NULL, [FirstLogDateTime] DATETIMEOFFSET(7) NOT NULL, [LastLogDateTime] DATETIMEOFFSET(7) NOT NULL, [LogStatusCodeType] INT NULL{termDefinition});",
            };

            // Each XML chunk gets its own parameter and INSERT, so the table holds the union of
            // all chunks.
            for (int index = 0; index < facts.Xml.Count; index++)
            {
                var name = GroupFactsParameter(index);
                p.Add(name, facts.Xml[index], System.Data.DbType.Xml);
                steps.Add($"INSERT INTO #nnGroupFacts\r\n    SELECT [r].value('@c0', 'INT'), {columns}[r].value('{Column(0)}', 'BIGINT'), [r].value('{Column(1)}', 'DATETIMEOFFSET(7)'), [r].value('{Column(2)}', 'DATETIMEOFFSET(7)'), [r].value('{Column(3)}', 'INT'){termValues}\r\n    FROM {name}.nodes('/r') AS [n]([r]);");
            }

            return string.Join("\r\n", steps);
        }

        /// <summary>
        /// Merges the structured facts into groups and drops any group whose events
        /// do not satisfy the post-group filters.
        /// </summary>
        private static string PassingGroupFacts(GroupFacts facts)
        {
            // Without terms no group is filtered out, and the ranking columns are never needed.
            if (facts.Terms == 0)
            {
                return "[Passing] AS (\r\n    SELECT F.* FROM #nnGroupFacts F\r\n)";
            }

            var groupBy = GroupValueColumns(facts, "R.");
            var terms = new List<string>();
            var groups = new List<string>();
            // Runs across all series, so the n-th term overall tests column `[Term n]` in the
            // order `GroupFactsTable` created them.
            int ti = 0;

            foreach (var series in facts.Series)
            {
                var tests = new List<string>();

                foreach (var term in series)
                {
                    var index = ti.ToString(CultureInfo.InvariantCulture);
                    // Each test is a window over the whole group, so every row of a group carries
                    // the same pass flag. `[LATEST]` and `[FIRST]` only look at rows ranked 1 in
                    // `[Ranked]`. Any other operator passes when the term total equals the group's
                    // distinct event total.
                    string test = term.Operator switch
                    {
                        "[ANY]" => $"MAX(R.[Term{index}]) OVER (PARTITION BY {groupBy})",
                        "[LATEST]" => $"MAX(CASE WHEN R.[nnLatest]=1 THEN R.[Term{index}] ELSE 0 END) OVER (PARTITION BY {groupBy})",
                        "[FIRST]" => $"MAX(CASE WHEN R.[nnFirst]=1 THEN R.[Term{index}] ELSE 0 END) OVER (PARTITION BY {groupBy})",
                        "[NONE]" => $"CASE WHEN SUM(R.[Term{index}]) OVER (PARTITION BY {groupBy}) = 0 THEN 1 ELSE 0 END",
                        _ => $"CASE WHEN SUM(R.[Term{index}]) OVER (PARTITION BY {groupBy}) = SUM(R.[DistinctEvents]) OVER (PARTITION BY {groupBy}) THEN 1 ELSE 0 END",
                    };

                    terms.Add(test + " AS [Pass" + index + "]");
                    tests.Add("[Pass" + index + "]=1");
                    ti++;
                }

                // Terms within one series are OR'd, and the series are AND'd below. For series
                // [[A,B],[C]] the filter is `([Pass0]=1 OR [Pass1]=1) AND ([Pass2]=1)`.
                groups.Add("(" + string.Join(" OR ", tests) + ")");
            }

            var passGroupBy = GroupValueColumns(facts, "F.");

            // `DENSE_RANK` gives 1 to every row tied on both time and sequence, so more than one
            // row per group can count as latest or first.
            return $"[Ranked] AS (\r\n    SELECT F.*\r\n        ,DENSE_RANK() OVER (PARTITION BY {passGroupBy} ORDER BY F.[LastLogDateTime] DESC, F.[LatestSequenceNo] DESC) AS [nnLatest]\r\n        ,DENSE_RANK() OVER (PARTITION BY {passGroupBy} ORDER BY F.[FirstLogDateTime] ASC, F.[FirstSequenceNo] ASC) AS [nnFirst]\r\n    FROM #nnGroupFacts F\r\n)\r\n,[Flagged] AS (\r\n    SELECT R.*\r\n        ,{string.Join("\r\n        ,", terms)}\r\n    FROM [Ranked] R\r\n)\r\n,[Passing] AS (\r\n    SELECT * FROM [Flagged] WHERE {string.Join(" AND ", groups)}\r\n)";
        }

        private async Task<List<Model.Api.v4.FlowSearchResult.FlowSearchResultLazyGroupBy>?> GroupListPerServerAsync(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, List<LogDatabaseRoute>? routes, SharedGroupFacts shared, CancellationToken cancellationToken)
        {
            string? sql = null;

            try
            {
                // A null from this call makes the whole method return null without running any
                // query.
                var facts = await GroupFactsAsync(searchParameters, helper, routes, shared, cancellationToken).ConfigureAwait(false);

                if (facts == null)
                {
                    return null;
                }

                var shares = ServerShares(searchParameters, helper);
                var p = new Dapper.DynamicParameters();
                // Pages are 1-based. With 50 items on page 3, @start=101 and @end=150.
                var start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
                p.Add("@start", start);
                p.Add("@end", start - 1 + searchParameters.NumberOfItems);
                var groupBy = GroupValueColumns(facts, "");
                string countFilter = string.Empty;

                // A filter with both bounds zero is treated as no filter, matching
                // `HasGroupSizeFilter`.
                if (searchParameters.GroupCountFilter != null && (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0))
                {
                    p.Add("@groupCountFrom", searchParameters.GroupCountFilter.From);
                    p.Add("@groupCountTo", searchParameters.GroupCountFilter.To);
                    countFilter = "WHERE [NumberOfEvents] BETWEEN @groupCountFrom AND @groupCountTo";
                }

                var order = searchParameters.GroupHeaderLastEvent ? "[LastLogDateTime]" : "[FirstLogDateTime]";
                // `GroupNumber` is assigned before the size filter and `RowNumber` after it. Group
                // numbers therefore do not depend on the filter, while row numbers rank only the
                // surviving groups, newest first by the chosen time.
                sql = $"{GroupFactsTable(facts, p)}\r\n\r\n;WITH {PassingGroupFacts(facts)}\r\n,[Groups] AS (\r\n    SELECT\r\n        {groupBy}\r\n        ,SUM([NumberOfEvents]) AS [NumberOfEvents]\r\n        ,MIN([FirstLogDateTime]) AS [FirstLogDateTime]\r\n        ,MAX([LastLogDateTime]) AS [LastLogDateTime]\r\n        ,MAX([LogStatusCodeType]) AS [LogStatusCodeType]\r\n    FROM [Passing]\r\n    GROUP BY {groupBy}\r\n)\r\n,[Numbered] AS (\r\n    SELECT *, DENSE_RANK() OVER (ORDER BY {groupBy}{(facts.Terms == 0 ? " DESC" : string.Empty)}) AS [GroupNumber]\r\n    FROM [Groups]\r\n)\r\n,[SearchResultsRow] AS (\r\n    SELECT *, ROW_NUMBER() OVER (ORDER BY {order} DESC) AS [RowNumber]\r\n    FROM [Numbered]\r\n    {countFilter}\r\n)\r\nSELECT\r\n    [GroupNumber]\r\n    ,[RowNumber]\r\n    ,{groupBy}\r\n    ,[NumberOfEvents]\r\n    ,[FirstLogDateTime]\r\n    ,[LastLogDateTime]\r\n    ,[LogStatusCodeType]\r\nFROM [SearchResultsRow]\r\nWHERE [RowNumber] BETWEEN @start AND @end\r\nORDER BY [RowNumber] OPTION (RECOMPILE)";

                var rows = await RawQuery_GroupRowsAsync(sql, p, cancellationToken).ConfigureAwait(false);

                if (rows.Count > 0 && searchParameters.DisplayGroupSummary && searchParameters.Columns != null && searchParameters.Columns.Count > 0)
                {
                    // Cleared so a failure in the summary step is logged without this page query
                    // attached.
                    sql = null;
                    var summary = await GroupSummaryPerServerAsync(searchParameters, helper, shares, facts, rows, cancellationToken).ConfigureAwait(false);

                    if (summary == null)
                    {
                        // Drops this call's routes from the caller's list, which the caller
                        // shares, then reports the group list as unavailable.
                        routes?.RemoveAll((route) => facts.Routes.Contains(route));
                        return null;
                    }

                    // Summary rows are appended to the page rows, and both kinds are folded
                    // together into the lazy group-by result.
                    rows.AddRange(summary);
                }

                return FoldLazyGroupByRows(rows);
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                LogPerServerFailure(ex, searchParameters, sql);
                throw;
            }
        }

        private BuiltSearch? GroupSummaryStatement(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share)
        {
            var p = DefaultLogDateTimeParameters(searchParameters);
            var parameters = new List<string>();
            // Shares on another server build their SQL inside `NamedOnTheirOwnServer`, with the
            // remote flag set to true.
            var there = !share.IsHere;

            var sql = there ? helper.NamedOnTheirOwnServer(share.LogDatabases, () => GroupSummarySql(searchParameters, helper, share, parameters, p, true)) : GroupSummarySql(searchParameters, helper, share, parameters, p, false);
            return sql != null ? new BuiltSearch(sql, p, parameters) : null;
        }

        private async Task<List<FlowSearchResultGroupByValues>?> GroupSummaryPerServerAsync(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, List<ServerShare> shares, GroupFacts facts, List<FlowSearchResultGroupByValues> pageRows, CancellationToken cancellationToken)
        {
            var pageGroups = new List<object?[]>();

            foreach (var row in pageRows)
            {
                // At most four group values are carried, and only the first `facts.Values` of them
                // are used.
                var values = new[] { row.Value0, row.Value1, row.Value2, row.Value3 }.Take(facts.Values).ToArray();

                // One null or over-long value abandons the whole summary, because the values must
                // fit the fixed-width `Value` columns below.
                if (values.Any(value => value == null || value.Length > MaxPageGroupValueLength))
                {
                    return null;
                }

                // Each page group row is its group number followed by its values, matching the
                // column list built next.
                pageGroups.Add([row.GroupNumber, .. values]);
            }

            var columns = new List<RemoteLogDatabaseBranch.Column>
            {
                new("PageGroup", "BIGINT", null)
            };

            columns.AddRange(Enumerable.Range(0, facts.Values).Select((i) => new RemoteLogDatabaseBranch.Column("Value" + i.ToString(CultureInfo.InvariantCulture), "NVARCHAR(" + MaxPageGroupValueLength.ToString(CultureInfo.InvariantCulture) + ")", "Latin1_General_100_CI_AS_SC")));
            var pageInput = new RemoteLogDatabaseBranch.Table(PageGroupsTable, columns, () => pageGroups, null);
            var statements = new List<(string Sql, Dapper.DynamicParameters Parameters)>();

            foreach (var share in shares)
            {
                var built = GroupSummaryStatement(searchParameters, helper, share);

                if (built == null)
                {
                    // A share that yields no statement ends the summary with an empty list, which
                    // differs from null: the page rows are still returned.
                    return new List<FlowSearchResultGroupByValues>();
                }

                string sql;

                // On the local server the page groups become a text table in front of the
                // statement and travel as a string parameter.
                if (share.IsHere)
                {
                    sql = "SET NOCOUNT ON;\r\n";
                    var xml = RemoteLogDatabaseBranch.ToXml(pageGroups);

                    if (xml == null)
                    {
                        return null;
                    }

                    var pageBuilder = new System.Text.StringBuilder(sql);
                    RemoteLogDatabaseBranch.AppendTextTable(pageBuilder, pageInput);
                    sql = pageBuilder.Append(built.Sql).ToString();
                    built.Raw.Add(pageInput.RowsParameter, xml, System.Data.DbType.String);
                }
                else
                {
                    var server = share.LogDatabases[0];
                    var results = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // For a remote share, `Build` wraps the statement for the first database's
                    // server and ships the page table with the other tables. It fills `results`
                    // with the extra parameters the wrapped SQL expects.
                    sql = RemoteLogDatabaseBranch.Build(server.Server, server.Database, "SET NOCOUNT ON;\r\n" + built.Sql, built.Parameters, TablesForAnotherServer(searchParameters, helper).Concat(new[] { pageInput }), null, null, results);

                    if (sql == null)
                    {
                        return null;
                    }

                    foreach (var result in results)
                    {
                        built.Raw.Add(result.Key, result.Value, System.Data.DbType.String);
                    }
                }

                // Merges the statement's own parameters into the raw parameter set that is
                // actually sent.
                AddParameters(built.Raw, built.Parameters);
                statements.Add((sql, built.Raw));
            }

            var p = new Dapper.DynamicParameters();
            var passes = new List<string> { "CREATE TABLE #nnGroupSummary ([GroupNumber] BIGINT NOT NULL, [ColumnNumber] INT NOT NULL, [ColumnValue] NVARCHAR(MAX) COLLATE Latin1_General_100_CI_AS_SC NULL, [ColumnAmount] BIGINT NOT NULL);" };

            for (int share = 0; share < statements.Count; share++)
            {
                List<object?[]> rows;

                // Statements run one after another, each on its own connection that is closed
                // before the next share runs.
                using (var connection = CreateConnection())
                {
                    var results = await connection.QueryAsync(SearchCommand(statements[share].Sql, statements[share].Parameters, cancellationToken)).ConfigureAwait(false);
                    // Row values are taken in column order, so each statement must return group
                    // number, column number, value and amount in that order.
                    rows = results.Select((row) => ((IDictionary<string, object?>)row).Values.ToArray()).ToList();
                }

                // Too many rows, or rows that cannot be turned into XML, abandon the summary with
                // null.
                var xml = rows.Count > MaxGroupFactRows ? null : RemoteLogDatabaseBranch.ToXml(rows);

                if (xml == null)
                {
                    return null;
                }

                var parameter = "@nnGroupSummary" + share.ToString(CultureInfo.InvariantCulture);
                p.Add(parameter, xml, System.Data.DbType.Xml);
                // Each share's rows are reloaded through their own XML parameter, so identical
                // values from different servers meet in one table.
                passes.Add($"INSERT INTO #nnGroupSummary\r\n    SELECT [r].value('@c0', 'BIGINT'), [r].value('@c1', 'INT'), [r].value('@c2', 'NVARCHAR(MAX)'), [r].value('@c3', 'BIGINT')\r\n    FROM {parameter}.nodes('/r') AS [n]([r]);");
            }

            // Default ranking orders a column's values by their text.
            var orderByAmount = "DENSE_RANK() OVER (PARTITION BY [GroupNumber], [ColumnNumber] ORDER BY [ColumnValue])";
            var orderByValue = new List<string>();

            // Column numbers are 1-based positions in `Columns`, which is why the CASE below uses
            // i+1.
            for (int i = 0; i < searchParameters.Columns.Count; i++)
            {
                var tile = searchParameters.Columns[i];

                if (tile.DisplayFieldType != Model.Config.DisplayFieldType.EventDetail || tile.EventDetail == null)
                {
                    continue;
                }

                // Numeric, date and GUID event details are ranked by their converted value; all
                // other types keep text order.
                string? type = helper.EventDetailDataType(tile.EventDetail.EventDetailId) switch
                {
                    Model.Config.KnownSearchFieldDataTypes.Integer or Model.Config.KnownSearchFieldDataTypes.RealNumberWith2Decimals or Model.Config.KnownSearchFieldDataTypes.LongInteger => "BIGINT",
                    Model.Config.KnownSearchFieldDataTypes.DateTimeWithOffset => "DATETIMEOFFSET(7)",
                    Model.Config.KnownSearchFieldDataTypes.GUID => "UNIQUEIDENTIFIER",
                    _ => null,
                };

                if (type != null)
                {
                    orderByValue.Add($"WHEN {(i + 1).ToString(CultureInfo.InvariantCulture)} THEN DENSE_RANK() OVER (PARTITION BY [GroupNumber], [ColumnNumber] ORDER BY TRY_CONVERT({type}, [ColumnValue]))");
                }
            }

            var orderBy = orderByValue.Count == 0 ? orderByAmount : $"CASE [ColumnNumber] {string.Join(" ", orderByValue)} ELSE {orderByAmount} END";
            // `[Summed]` merges each value's amounts across shares, so "a" with 3 events on one
            // server and 2 on another becomes 5. Up to 25 top-ranked non-null values per group and
            // column are returned. An extra row with a NULL value carries the count of distinct
            // values, and only appears when there is more than one. Every row gets the largest INT
            // as its row number.
            passes.Add("\r\n;WITH [Summed] AS (\r\n    SELECT [GroupNumber], [ColumnNumber], [ColumnValue], SUM([ColumnAmount]) AS [ColumnAmount]\r\n    FROM #nnGroupSummary\r\n    GROUP BY [GroupNumber], [ColumnNumber], [ColumnValue]\r\n)\r\n,[Ranked] AS (\r\n    SELECT *, " + orderBy + " AS [ColumnRowNumber]\r\n    FROM [Summed]\r\n)\r\nSELECT [GroupNumber], 2147483647 AS [RowNumber], [ColumnNumber], [ColumnValue], CONVERT(INT, [ColumnAmount]) AS [ColumnAmount]\r\nFROM [Ranked]\r\nWHERE [ColumnRowNumber] BETWEEN 1 AND 25 AND [ColumnValue] IS NOT NULL\r\n\r\nUNION ALL\r\n\r\nSELECT [GroupNumber], 2147483647 AS [RowNumber], [ColumnNumber], NULL AS [ColumnValue], COUNT([ColumnValue]) AS [ColumnAmount]\r\nFROM [Summed]\r\nGROUP BY [GroupNumber], [ColumnNumber]\r\nHAVING COUNT([ColumnValue]) > 1 OPTION (RECOMPILE)");
            return await RawQuery_GroupRowsAsync(string.Join("\r\n", passes), p, cancellationToken).ConfigureAwait(false);
        }

        private async Task<Model.Api.v4.FlowSearchResult.FlowSearchCountGroupBy?> GroupCountPerServerAsync(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, List<LogDatabaseRoute>? routes, SharedGroupFacts shared, CancellationToken cancellationToken)
        {
            string? sql = null;

            try
            {
                var facts = await GroupFactsAsync(searchParameters, helper, routes, shared, cancellationToken).ConfigureAwait(false);

                if (facts == null)
                {
                    return null;
                }

                var p = new Dapper.DynamicParameters();
                var countFilter = string.Empty;

                // Same no-filter rule as the group list, but here it filters on the group's total
                // size across all fact rows.
                if (searchParameters.GroupCountFilter != null && (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0))
                {
                    p.Add("@groupCountFrom", searchParameters.GroupCountFilter.From);
                    p.Add("@groupCountTo", searchParameters.GroupCountFilter.To);
                    countFilter = "AND [GroupSize] BETWEEN @groupCountFrom AND @groupCountTo";
                }

                // The first SELECT reports per log database, over that database's fact rows. The
                // second covers all databases under id -1 and counts distinct groups. Because it
                // has no GROUP BY, it always returns one row, and ISNULL turns its sums into zeros
                // when nothing passes.
                sql = $"{GroupFactsTable(facts, p)}\r\n\r\n;WITH {PassingGroupFacts(facts)}\r\n,[DatabasesWithResults] AS (\r\n    SELECT\r\n        F.[NumberOfEvents] AS [TotalNumberOfItemsAvailable],\r\n        DENSE_RANK() OVER (ORDER BY {GroupValueColumns(facts, "F.")}) AS [GroupNumber],\r\n        SUM(F.[NumberOfEvents]) OVER (PARTITION BY {GroupValueColumns(facts, "F.")}) AS [GroupSize],\r\n        F.[LogDatabaseId]\r\n    FROM [Passing] F\r\n)\r\nSELECT\r\n    COUNT_BIG(1) AS [TotalNumberOfGroupsAvailable],\r\n    SUM([TotalNumberOfItemsAvailable]) [TotalNumberOfItemsAvailable],\r\n    MAX([TotalNumberOfItemsAvailable]) [MaxNumberOfItemsPerGroup],\r\n    MIN([TotalNumberOfItemsAvailable]) [MinNumberOfItemsPerGroup],\r\n    [LogDatabaseId]\r\nFROM [DatabasesWithResults]\r\nWHERE [TotalNumberOfItemsAvailable]>0 {countFilter}\r\nGROUP BY [LogDatabaseId]\r\n\r\nUNION\r\n\r\nSELECT\r\n    COUNT_BIG(DISTINCT [GroupNumber]) AS [TotalNumberOfGroupsAvailable],\r\n    ISNULL(SUM([TotalNumberOfItemsAvailable]),0) [TotalNumberOfItemsAvailable],\r\n    ISNULL(MAX([TotalNumberOfItemsAvailable]),0) [MaxNumberOfItemsPerGroup],\r\n    ISNULL(MIN([TotalNumberOfItemsAvailable]),0) [MinNumberOfItemsPerGroup],\r\n    -1 AS [LogDatabaseId]\r\nFROM [DatabasesWithResults]\r\nWHERE [TotalNumberOfItemsAvailable]>0 {countFilter} OPTION (RECOMPILE)";

                return ToGroupCount(await RawQuery_CountGroupAsync(sql, p, cancellationToken).ConfigureAwait(false));
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                LogPerServerFailure(ex, searchParameters, sql);
                throw;
            }
        }

        private static bool HasPostGroupFilters(Model.Log.Search.SearchParameters searchParameters) => searchParameters.PostGroupFilterGroups != null && searchParameters.PostGroupFilterGroups.Count > 0;

        /// <summary>
        /// From 0 and To 10 counts as a filter; only both bounds at zero means no filter.
        /// </summary>
        private static bool HasGroupSizeFilter(Model.Log.Search.SearchParameters searchParameters) => searchParameters.GroupCountFilter != null && (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0);
    }
}
