/*
 * Builds one T-SQL batch for a paged, grouped event search across several log databases. The batch
 * can also add per-group summaries of selected column values. Separately, it runs stored
 * procedures that load a single event and that event's search field values. BuildLazyGroupBy
 * unions one SELECT per database into #SearchResult_Inner, then groups and numbers the groups and
 * keeps the requested page in #PageRows. It then copies that page's group keys into #PageGroups,
 * and the temp tables must be created in that order because each statement reads the one before.
 * DisplayGroupSummary supplies the summary CTE and the extra UNION branch.
 * DefaultLogDateTimeParameters seeds the Dapper parameters that every fragment and the returned
 * BuiltSearch share.
 */
using System.Data;
using System.Runtime.CompilerServices;
using Dapper;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models;

namespace Gallerel.Libraries.DAL.Log;

/// <summary>
/// For Search
/// </summary>
/// <seealso cref="Gallerel.Libraries.DAL.Base.DataAccess" />
public partial class LogSearch : DataAccess
{

    #region GroupBy

    /// <summary>
    /// Private Helper method for same code using both GroupBy with and without Paging (SearchFlowGroupBy and DownloadFlowGroupBy)
    /// </summary>
    private BuiltSearch BuildLazyGroupBy(SearchParameters searchParameters, FlowSearchHelper helper, bool whole)
    {
        // Besides creating the date parameters, this call may push searchParameters.To to the end
        // of its second, so later code sees the adjusted value.
        var p = DefaultLogDateTimeParameters(searchParameters);
        var where = new List<string>();
        // Page is 1-based and both bounds are inclusive to match BETWEEN @start AND @end on
        // RowNumber; for example, NumberOfItems 50 and Page 3 give start 101 and end 150.
        var start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        var end = start - 1 + searchParameters.NumberOfItems;

        // Summary columns
        var displaySummary = searchParameters.DisplayGroupSummary && searchParameters.Columns is not null &&
                             searchParameters.Columns.Count() > 0;
        // These stay empty when no summary is wanted, so the SQL template below interpolates
        // nothing for them.
        var displaySummaryQuery = string.Empty;
        var displaySummarySelect = string.Empty;
        var displaySummaryNulls = string.Empty;
        // Starts empty so the loops over summary columns do nothing when the summary is off.
        var displaySummaryColumns = new List<string>();

        if (displaySummary)
        {
            // Returns the columns the summary reads from #SearchResult_Inner, the CTE text that
            // goes before the final SELECT, and the UNION branch that comes after it.
            DisplayGroupSummary(searchParameters, helper, out displaySummaryColumns, out displaySummaryQuery,
                out displaySummarySelect);
            // The three NULLs give the page-row branch the same columns as the summary branch,
            // which ends in ColumnNumber, ColumnValue and ColumnAmount.
            displaySummaryNulls = ",NULL AS [ColumnNumber],NULL AS [ColumnValue],NULL AS [ColumnAmount]";
        }

        // Every per-database search must return these columns, because the count, the date range
        // and the status CASE below read them.
        var searchResultSelect = new List<string>()
            { "EventId", "LogDateTime", "SequenceNo", "AgentSourceId", "LogStatusId" };

        //Ensure that columns selected also become part of select, group and inner validations for summary.

        foreach (string s in displaySummaryColumns)
        {
            // Summary columns come bracketed, so "[EndPointId]" is trimmed to "EndPointId" before
            // it is compared with the bare names above; a null entry stays null and is skipped.
            string selectColumn = s?.Trim(new[] { '[', ']' });

            if (!string.IsNullOrEmpty(selectColumn) && !searchResultSelect.Contains(selectColumn))
            {
                searchResultSelect.Add(selectColumn);
            }
        }

        // If the search filters join to the one-to-many tables (a search field value filter, a column or a
        // group by EventComment / EventDetail rows fanning out, or an Endpoint filter joining the EndPoint
        // Id tables), one Event can come back once per matching row, inflating COUNT(*) and overstating the
        // number of events in the group. Then COUNT_BIG(DISTINCT [EventId]) is exact.
        var rowMultiplyingJoins = helper.HasRowMultiplyingJoins(searchParameters);
        // With fan-out joins, COUNT_BIG(*) counts an event once per joined row, so the DISTINCT
        // form is used only when such joins exist.
        var numberOfEventsExpression = rowMultiplyingJoins ? "COUNT_BIG(DISTINCT [EventId])" : "COUNT_BIG(*)";

        var unionSearch = string.Empty;
        int searchIndex = 0;
        var stop = false;

        // The same where list and DynamicParameters go to every call, so filter text and
        // parameters added while building one database's search are still present for the next one
        // and in the returned BuiltSearch.
        foreach (LogDatabase logDatabase in searchParameters.LogDatabases)
        {
            var search = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, where, p, false, out stop,
                searchResultSelect, rowMultiplyingJoins, whole, whole);

            if (searchIndex == 0)
            {
                // For two databases A and B, this gives "(A)\r\n" first and then
                // "(A)\r\nUNION\r\n(B)". UNION also drops rows that are identical across branches.
                unionSearch = $"({search})\r\n";
            }
            else
            {
                unionSearch = $"{unionSearch}UNION\r\n({search})";
            }

            searchIndex++;
        }

        // groupBy is the column list used in both SELECT and GROUP BY. groupBySelect is what goes
        // into #PageRows, and innerSelect is what is read back from #PageRows in the final
        // page-row branch.
        var groupBy = helper.GetGroupBy(searchParameters, true, out var groupBySelect, out string innerSelect,
            true, false);
        var lazyGroupBySelect = helper.GetPostGroupValues(searchParameters, true, true);
        // Post-group filters are built against the #SearchResult_Inner temp table and add to the
        // shared where list.
        var postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, where,
            "#SearchResult_Inner");

        var havingNumberOfEvents = string.Empty;
        // A 0/0 range means no count filter, and any non-zero bound turns it on. The filter is a
        // WHERE on [SearchResult] rows, so it tests per-inner-group counts before SearchResultsRow
        // sums them.
        if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
        {
            havingNumberOfEvents =
                $"WHERE NumberOfEvents BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To}";
        }

        var wholeColumns = string.Empty;
        List<string> extraInnerSelectColumns = new List<string>();

        // The status CASE, MIN/MAX LogDateTime and the count need these columns in
        // #SearchResult_Inner. They are added only when the group-by text does not already contain
        // them, because SELECT INTO rejects duplicate column names. The test is a substring match
        // on that text.
        if (!groupBy.Contains("[EventId]"))
        {
            extraInnerSelectColumns.Add("[EventId]");
        }

        if (!groupBy.Contains("[LogDateTime]"))
        {
            extraInnerSelectColumns.Add("[LogDateTime]");
        }

        if (!groupBy.Contains("[AgentSourceId]"))
        {
            extraInnerSelectColumns.Add("[AgentSourceId]");
        }

        if (!groupBy.Contains("[LogStatusId]"))
        {
            extraInnerSelectColumns.Add("[LogStatusId]");
        }

        // ROW_NUMBER sorts groups by this expression descending. By default the group whose first
        // event is newest comes first; with GroupHeaderLastEvent, the group whose last event is
        // newest comes first.
        var firstOrLastLogDateTimeExpression = "MIN([FirstLogDateTime])";
        if (searchParameters.GroupHeaderLastEvent)
        {
            firstOrLastLogDateTimeExpression = "MAX([LastLogDateTime])";
        }

        var sortOrderString = GetSortOrderString(searchParameters);
        // Turns the post-group filters, group-by and sort order into fragments placed at fixed
        // spots in the SQL below. postFilterCte follows [LSCodes], logErrorCase is the FROM of
        // [SearchResult], logErrorJoinTable follows the status join, summaryColumns goes into the
        // first SELECT INTO, and logErrorTable goes into the [SearchResult] select list.
        helper.StandardGroupedPostGroupFilter_Temp(postGroupFilters, groupBy, sortOrderString, out string postFilterCte, out string logErrorCase, out string logErrorJoinTable, out string summaryColumns, out string logErrorTable, out string postFilterCte_WhereClause);

        if (displaySummary)
        {
            foreach (string displaySummaryColumn in displaySummaryColumns)
            {
                // Summary columns are copied into #SearchResult_Inner so the summary CTE can join
                // on them from alias E. Columns already in the group-by or the extras are skipped
                // to keep names unique.
                if (!groupBy.Contains(displaySummaryColumn) && !extraInnerSelectColumns.Any(s2 => s2 == displaySummaryColumn))
                {
                    extraInnerSelectColumns.Add(displaySummaryColumn);
                }
            }
        }

        if (extraInnerSelectColumns.Count() > 0)
        {
            // The leading comma is there because this text follows lazyGroupBySelect in the select
            // list; for example, ",[EventId],[LogDateTime]".
            wholeColumns = "," + string.Join(",", extraInnerSelectColumns);
        }

        p.Add("@start", start);
        p.Add("@end", end);

        // Both sources yield LogStatus, LogStatusCodeType and LogAgentValueId for the [LSCodes]
        // join. When whole is true they come from the @nnStatusCodes table variable; otherwise
        // they come from joining LogStatusCodes with LogAgentSources.
        var statusCodesTable = whole
            ? "\r\n	SELECT [LogStatus], [LogStatusCodeType], [LogAgentValueId] FROM @nnStatusCodes"
            : @"
	SELECT
		LSC.[LogStatus]
		,LSC.[LogStatusCodeType]
		,LS.[LogAgentValueId]
	FROM [LogStatusCodes] LSC WITH (NOLOCK)
	JOIN [LogAgentSources] LS WITH (NOLOCK) ON (LS.[LogAgentSourceId]=LSC.[LogAgentSourceId])";

        // Events without a matching status code get level 4 for a negative LogStatusId or 1 for a
        // positive one; status 0 stays NULL. MAX then gives the group its highest level.
        // [SearchResultsRow] sums the inner groups into list groups and numbers them, and only the
        // page's rows reach #PageRows. The clustered index on GroupNumber_Inner and EventId serves
        // the per-group aggregation and the #PageGroups join in the summary.
        var sql = $@"SELECT
        [LogDatabaseId],
        {groupBy}
        {lazyGroupBySelect}
        {wholeColumns}
        {summaryColumns}
    INTO #SearchResult_Inner
    FROM ({unionSearch}) AS [SRLogs] {"OPTION (RECOMPILE)"};
CREATE CLUSTERED INDEX [IX_SearchResult_Inner] ON #SearchResult_Inner ([GroupNumber_Inner],[EventId]);

;WITH [LSCodes] AS ({statusCodesTable}
)
{postFilterCte}
,[SearchResult] AS (
    SELECT
		MIN([LogDateTime]) AS [FirstLogDateTime]
		,MAX([LogDateTime]) AS [LastLogDateTime]
		{logErrorTable}
		,SR.[GroupNumber_Inner] AS [SummaryGroupNumber]
		,{numberOfEventsExpression} AS [NumberOfEvents]
        ,{groupBy}
        ,MAX(CASE
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]<0) THEN 4 -- 4 = error
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]>0) THEN 1 -- 1 = info
            ELSE LSC.[LogStatusCodeType] END) AS LogStatusCodeType
    {logErrorCase}
    LEFT JOIN [LSCodes] LSC ON (LSC.[LogAgentValueId]=SR.[AgentSourceId] AND LSC.[LogStatus]=SR.[LogStatusId])
    {logErrorJoinTable}
    GROUP BY [SR].[GroupNumber_Inner], {groupBy}
)
,[SearchResultsRow] AS (
    SELECT
        [GroupNumber]
        ,[SummaryGroupNumber]
        ,{groupBy}
        ,SUM([NumberOfEvents]) AS [NumberOfEvents]
        ,MIN([FirstLogDateTime]) AS [FirstLogDateTime]
        ,MAX([LastLogDateTime]) AS [LastLogDateTime]
        ,ROW_NUMBER() OVER (ORDER BY {firstOrLastLogDateTimeExpression} DESC) AS [RowNumber]
        ,[LogStatusCodeType]
    FROM [SearchResult]
    {havingNumberOfEvents}
    GROUP BY [GroupNumber], [SummaryGroupNumber], {groupBy}, [LogStatusCodeType]
)
SELECT
    [GroupNumber]
    ,[RowNumber]
    ,{groupBySelect}
    ,[NumberOfEvents]
    ,[FirstLogDateTime]
    ,[LastLogDateTime]
    ,[LogStatusCodeType]
    ,[SummaryGroupNumber]
INTO #PageRows
FROM [SearchResultsRow]
WHERE [RowNumber] BETWEEN @start AND @end;

-- Only the current page's groups feed the (expensive) group-summary column joins. A post-group filter numbers
-- the groups of the list ([GroupNumber]) apart from those of #SearchResult_Inner, so the summary finds its
-- Events by the latter ([GroupNumber_Inner]) and is returned under the former (#25288).
SELECT DISTINCT [GroupNumber], [SummaryGroupNumber] AS [GroupNumber_Inner] INTO #PageGroups FROM #PageRows;
CREATE CLUSTERED INDEX [IX_PageGroups] ON #PageGroups ([GroupNumber_Inner]);

{displaySummaryQuery}
(
    -- NULL summary placeholders live here (not in #PageRows) so the UNION below types them from the
    -- summary branch — an untyped NULL materialized via SELECT INTO would default to INT and break the
    -- UNION with NVARCHAR column values.
    SELECT [GroupNumber], [RowNumber], {innerSelect}, [NumberOfEvents], [FirstLogDateTime], [LastLogDateTime], [LogStatusCodeType]{displaySummaryNulls}
    FROM #PageRows
)
{displaySummarySelect}
ORDER BY [RowNumber] {"OPTION (RECOMPILE)"}
";

        // The SQL, the accumulated parameters and the where fragments travel together, so callers
        // run the text with exactly the parameters its filters reference.
        return new BuiltSearch(sql, p, where);
    }

    /// <summary>
    /// Builds three things: a CTE chain that ranks and counts distinct values of each selected
    /// column per page group, a UNION branch that appends those counts after the page rows, and the
    /// list of columns #SearchResult_Inner must carry for these expressions. When logDatabases is
    /// null, it defaults to the search's databases.
    /// </summary>
    private void DisplayGroupSummary(SearchParameters searchParameters, FlowSearchHelper helper,
        out List<string> groupSummaryColumns, out string groupSummaryQuery, out string groupSummarySelect,
        List<LogDatabase> logDatabases = null)
    {
        logDatabases = logDatabases ?? searchParameters.LogDatabases;
        var extraJoins = new List<string>();
        var summaryQuery = new List<string>();
        var columnQuery = new List<string>();
        var selectColumnQuery = new List<string>();
        var selectColumns = new HashSet<string>();
        var searchFields = new HashSet<int>();
        var hasEventCommentJoin = false;
        var hasJoinedTC = false;
        var joinIndex = 0;

        // Get the correct EventDetailId based on environment.
        int messageTypeNameEventDetailId = helper.GetMessageTypeNameEventDetailId();
        bool displayMessageTypeName = false;

        var searchFieldValueColumnQuery = new List<string>();
        foreach (var logDatabase in logDatabases)
        {
            // Doubled braces survive interpolation as string.Format placeholders. For database 3
            // this gives "WHEN ([E].[LogDatabaseId]=3) THEN [{0}_3_{1}].{2}", and formatting with
            // "SFV", 12 and "[Value]" yields [SFV_3_12].[Value].
            searchFieldValueColumnQuery.Add(
                $"WHEN ([E].[LogDatabaseId]={logDatabase.LogDatabaseId.Value}) THEN [{{0}}_{logDatabase.LogDatabaseId.Value}_{{1}}].{{2}}");
        }

        //Calculate the value of search field / column (exact same one for all columns)
        string searchFieldValueColumn = @"(CASE "
                                        + string.Join("\n", searchFieldValueColumnQuery) +
                                        @" END)";

        // HashSet.Add returns false on a repeat, so each repository join is emitted at most once
        // across all columns.
        var joinedRepositories = new HashSet<RepositoryTypes>();
        var isMessageTypeJoined = false;
        bool buildingForAnotherServer = helper.IsBuildingForAnotherServer;
        // Each join has two forms. When building for another server it uses @nnSum table
        // variables; otherwise it uses local tables read WITH (NOLOCK), filtered on IsDeleted
        // where present. The aliases chain TC to SE to SY and TC to SI to I, so SE must be joined
        // before SY.
        var requiredJoins = new Dictionary<RepositoryTypes, string>()
        {
            { RepositoryTypes.Service, buildingForAnotherServer ? @"LEFT JOIN @nnSumServices SE ON (SE.[ServiceId]=TC.[ServiceId])" : @"LEFT JOIN [Services] SE WITH (NOLOCK) ON (SE.[ServiceId]=TC.[ServiceId] AND SE.[IsDeleted]=0)" },
            { RepositoryTypes.Integration, buildingForAnotherServer ? @"LEFT JOIN @nnSumServicesInIntegrations SI ON (SI.[ServiceId]=TC.[ServiceId])
LEFT JOIN @nnSumIntegrations I ON (I.[IntegrationId]=SI.[IntegrationId])" : @"LEFT JOIN [ServicesInIntegrations] SI WITH (NOLOCK) ON (SI.[ServiceId]=TC.[ServiceId])
LEFT JOIN [Integrations] I WITH (NOLOCK) ON (I.[IntegrationId]=SI.[IntegrationId] AND I.[IsDeleted]=0)" },
            { RepositoryTypes.System, buildingForAnotherServer ? @"LEFT JOIN @nnSumSystems SY ON (SY.[SystemId]=SE.[SystemId])" : @"LEFT JOIN [Systems] SY WITH (NOLOCK) ON (SY.[SystemId]=SE.[SystemId] AND SY.[IsDeleted]=0)" },
            { RepositoryTypes.EndPoint, buildingForAnotherServer ? @"LEFT JOIN @nnSumEndPoints EP ON (EP.[EndPointId]=[E].[EndPointId])" : @"LEFT JOIN [EndPoints] EP WITH (NOLOCK) ON (EP.[EndPointId]=[E].[EndPointId])" },
            { RepositoryTypes.MessageType, buildingForAnotherServer ? @"LEFT JOIN @nnMessageTypes MTN ON (MTN.[MessageTypeId]=[E].[MessageTypeId])" : @"LEFT JOIN [MessageTypes] MTN WITH (NOLOCK) ON (MTN.[MessageTypeId]=[E].[MessageTypeId])" },
        };

        foreach (var column in searchParameters.Columns)
        {
            // joinIndex is incremented before the null check, so numbering follows position in
            // Columns. For example, the third column is always Column3, even if the second is
            // skipped.
            joinIndex++;
            string q_a_1 = helper.CreateColumnSqlVar(column, true);

            // A column without an expression gets no VALUES row, rank or summary value.
            if (q_a_1 is null)
            {
                continue;
            }

            // Each column becomes one VALUES row of (number, value, rank), which CROSS APPLY later
            // uses to turn columns into rows.
            selectColumnQuery.Add($"({joinIndex}, E.[Column{joinIndex}], E.[ColumnRowNumber{joinIndex}])"); // Unpivot 

			if (column.DisplayFieldType == DisplayFieldType.SearchField)
			{
				string groupBySearchField = string.Format(searchFieldValueColumn, "SFV", column.SearchField.SearchFieldId.Value, "[Value]");
				q_a_1 = FlowSearchHelper.CollateSearchFieldValue(groupBySearchField);
				// The field id is recorded so a per-database LEFT JOIN aliased [SFV_{db}_{field}]
				// is added below.
				searchFields.Add(column.SearchField.SearchFieldId.Value);
			}
            else if (column.DisplayFieldType == DisplayFieldType.EventComment)
            {
                // Formatting with "EC" and "1" yields [EC_{db}_1], which matches the alias built
                // for the event comment joins below.
                q_a_1 =
                    $"{string.Format(searchFieldValueColumn, "EC", "1", helper.CreateColumnSqlVar(column, false))}";
                hasEventCommentJoin = true;

                // Nothing else to do
            }

            else if (column.DisplayFieldType == DisplayFieldType.Repository)
            {
                switch (column.Repository.Name)
                {
                    case "Integration":
                    case "Service":
                    case "System":
                        // Integration, Service and System all reach their data through TC, which
                        // maps an event's EndPointId and MessageTypeId to a ServiceId. TC is
                        // joined once, and those two ids must be in the temp table.
                        if (!hasJoinedTC)
                        {
                            hasJoinedTC = true;
                            selectColumns.Add("[EndPointId]");
                            selectColumns.Add("[MessageTypeId]");
                            extraJoins.Add(buildingForAnotherServer
                                ? "LEFT JOIN @nnSumServicePairs TC ON (TC.[EndPointId]=E.[EndPointId] AND TC.[MessageTypeId]=E.[MessageTypeId])"
                                : @"LEFT JOIN (
    SELECT DISTINCT EPITC.[EndPointId], MTITC.[MessageTypeId], TC.[ServiceId]
    FROM [EndPointsInTransportContracts] EPITC WITH (NOLOCK)
    JOIN [MessageTypesInTransportContracts] MTITC WITH (NOLOCK) ON (MTITC.[TransportContractId]=EPITC.[TransportContractId])
    JOIN [TransportContracts] TC WITH (NOLOCK) ON (TC.[TransportContractId]=EPITC.[TransportContractId])
) TC ON (TC.[EndPointId]=E.[EndPointId] AND TC.[MessageTypeId]=E.[MessageTypeId])");
                        }

                        break;
                }

                // Because this is an else-if chain, each column adds at most one repository join
                // here, and a repeated repository adds nothing.
                if (column.Repository.Name == "MessageType" && joinedRepositories.Add(RepositoryTypes.MessageType))
                {
                    selectColumns.Add("[MessageTypeId]");
                    extraJoins.Add(requiredJoins[RepositoryTypes.MessageType]);
                }

                else if (column.Repository.Name == "EndPoint" && joinedRepositories.Add(RepositoryTypes.EndPoint))
                {
                    selectColumns.Add("[EndPointId]");
                    extraJoins.Add(requiredJoins[RepositoryTypes.EndPoint]);
                }

                else if (column.Repository.Name == "Integration" && joinedRepositories.Add(RepositoryTypes.Integration))
                {
                    extraJoins.Add(requiredJoins[RepositoryTypes.Integration]);

                    // The Service join is needed alongside Integration (SI feeds I); skip if Service was
                    // already joined (e.g. for a column in another database in a multi-server search) so it
                    // is not emitted twice.
                    if (joinedRepositories.Add(RepositoryTypes.Service))
                    {
                        extraJoins.Add(requiredJoins[RepositoryTypes.Service]);
                    }
                }
                else if (column.Repository.Name == "Service" && joinedRepositories.Add(RepositoryTypes.Service))
                {
                    extraJoins.Add(requiredJoins[RepositoryTypes.Service]);
                }
                else if (column.Repository.Name == "System" && joinedRepositories.Add(RepositoryTypes.System))
                {
                    // The Service join is needed alongside System (SE feeds SY); skip if Service was
                    // already joined so it is not emitted twice.
                    if (joinedRepositories.Add(RepositoryTypes.Service))
                    {
                        extraJoins.Add(requiredJoins[RepositoryTypes.Service]);
                    }

                    // Added after the Service join because SY joins on SE.[SystemId].
                    extraJoins.Add(requiredJoins[RepositoryTypes.System]);
                }
            }
            else if (column.DisplayFieldType == DisplayFieldType.EventDetail)
            {
                if (column.EventDetail.EventDetailId == messageTypeNameEventDetailId)
                {
                    // MessageTypeName is shown through the MessageTypes join rather than an event
                    // detail column, so only MessageTypeId is needed here.
                    displayMessageTypeName = true;

                    // Needs to join with messageType later
                    selectColumns.Add("[MessageTypeId]");
                } else {
                    // Regular EventDetail display field (not MessageTypeName)
                    string eventDetailColumnName = helper.CreateColumnSqlVar(column, false);
                    // The detail column name is kept in the temp table so the summary expression
                    // can read it through E.
                    selectColumns.Add(eventDetailColumnName);
                }
            }

            // All values are converted to NVARCHAR with a single collation so that VALUES rows
            // from different columns, and the UNION with the page rows, share one type.
            string dataType = column.DisplayFieldType == DisplayFieldType.Repository ? "NVARCHAR(4000)" : "NVARCHAR(MAX)";

            // DENSE_RANK gives equal values the same rank, so ranks 1, 2, 3 and so on number the
            // distinct values per inner group. NULL sorts first when ascending, so a NULL value
            // takes rank 1.
            columnQuery.Add(
                $"DENSE_RANK() OVER (PARTITION BY [E].[GroupNumber_Inner] ORDER BY {q_a_1}) AS [ColumnRowNumber{joinIndex}]");
            summaryQuery.Add(
                $"CONVERT({dataType},{q_a_1}) COLLATE {"Latin1_General_100_CI_AS_SC"} AS [Column{joinIndex}]");
        }

        // Each join requires [E].[LogDatabaseId] to equal its database id, so a row only picks up
        // rows from its own database, just as the CASE branch does.
        foreach (var logDatabase in logDatabases)
        {
            int logDatabaseId = logDatabase.LogDatabaseId.Value;

            if (searchFields.Count > 0)
            {
                foreach (int searchFieldId in searchFields)
                {
                    var leftJoin_SearchFieldValue = helper.GetLogDatabase_SearchFieldValues(logDatabase, searchFieldId, logDatabaseId, out string leftJoin_SearchFieldValue_ProviderTable);
                    extraJoins.Add(
                        $"LEFT JOIN {leftJoin_SearchFieldValue} ON ([E].[LogDatabaseId] = {logDatabaseId} AND {leftJoin_SearchFieldValue_ProviderTable}.[EventId] = [E].[EventId] AND {leftJoin_SearchFieldValue_ProviderTable}.[SearchFieldId] = {searchFieldId})");
                }
            }
            if (hasEventCommentJoin)
            {
                var leftJoin_EventCommentValue_ProviderTable = $"EC_{logDatabaseId}_1";
                var leftJoin_EventComment = helper.GetLogDatabase_EventComments(logDatabase, leftJoin_EventCommentValue_ProviderTable);

                extraJoins.Add(
                    $"LEFT JOIN {leftJoin_EventComment} ON ([E].[LogDatabaseId] = {logDatabaseId} AND [{leftJoin_EventCommentValue_ProviderTable}].[EventId] = [E].[EventId])");
            }
        }

        // Add MessageTypes table join to summary if MessageTypeName is selected
        if (displayMessageTypeName && joinedRepositories.Add(RepositoryTypes.MessageType))
        {
            // MessageTypeName gets this join only when a MessageType repository column has not
            // already added one under the same MTN alias.
            extraJoins.Add($"LEFT JOIN {helper.MessageTypesSource} ON (MTN.[MessageTypeId] = [E].[MessageTypeId])");
        }

        // Output results
        groupSummaryColumns = selectColumns.ToList();

        // If every column was skipped, both strings are empty and the final SQL keeps only the
        // page-row branch; the column list is still returned.
        if (columnQuery.Count == 0)
        {
            groupSummaryQuery = string.Empty;
            groupSummarySelect = string.Empty;
            return;
        }

        var tax = string.Join("\n", extraJoins);
        var columns = string.Join(",\n        ", selectColumnQuery);
        var columnStrings = string.Join("\n,", summaryQuery);

        var filledIndexSelect = string.Join("\n,", columnQuery);

        var nullToRow = string.Empty;

        // Adds one NULL per group-by entry so this UNION branch has as many columns as the
        // page-row branch; for example, two entries give ",NULL AS [Value0],NULL AS [Value1]".
        for (int extraPaddingColumnsNumberOfEvents = 0;
             extraPaddingColumnsNumberOfEvents < (searchParameters.GroupBy?.Count() ?? 0);
             extraPaddingColumnsNumberOfEvents++)
        {
            nullToRow += $",NULL AS [Value{extraPaddingColumnsNumberOfEvents}]";
        }

        // Values are computed only for events in the page's groups. The counting step lists each
        // value of ranks 1 to 25 with its event count, plus a NULL-value row giving the number of
        // distinct values when there are more than one. For example, A in 3 events and B in 1
        // gives A 3, B 1 and NULL 2. COUNT(DISTINCT) ignores NULL, so a NULL value never gets its
        // own count row.
        groupSummaryQuery =
            @$"
;WITH [SearchResultWithColumns] AS (
    SELECT DISTINCT
        [E].[EventId]
        ,PG.[GroupNumber] AS [GroupNumber]
        ,{filledIndexSelect}
        ,{columnStrings}
    FROM #SearchResult_Inner E
    INNER JOIN #PageGroups PG ON (PG.[GroupNumber_Inner]=[E].[GroupNumber_Inner])
    {tax}
)
,[ColumnValuesNormalized] AS (
    SELECT DISTINCT E.[GroupNumber], E.[EventId], V.[ColumnNumber], V.[ColumnValue], V.[ColumnRowNumber]
    FROM [SearchResultWithColumns] E
    CROSS APPLY (VALUES
        {columns}
    ) V([ColumnNumber], [ColumnValue], [ColumnRowNumber])
)
,[UniqueValuesInColumns] AS (
    SELECT [GroupNumber], [ColumnNumber], [ColumnValue],
           COUNT(*) AS [ColumnAmount]
    FROM [ColumnValuesNormalized]
    WHERE [ColumnRowNumber] BETWEEN 1 AND 25
    GROUP BY [GroupNumber], [ColumnNumber], [ColumnValue]
    HAVING COUNT(DISTINCT [ColumnValue]) > 0

    UNION

    SELECT [GroupNumber], [ColumnNumber], NULL AS [ColumnValue],
           COUNT(DISTINCT [ColumnValue]) AS [ColumnAmount]
    FROM [ColumnValuesNormalized]
    GROUP BY [GroupNumber], [ColumnNumber]
    HAVING COUNT(DISTINCT [ColumnValue]) > 1
)";

        // 2147483647 is int.MaxValue, so ORDER BY [RowNumber] puts every summary row after all
        // page rows; GroupNumber ties each summary row to its group.
        groupSummarySelect =
            $@"
    UNION
    (
	    SELECT
		    C.[GroupNumber]
		    ,2147483647 AS [RowNumber]
            {nullToRow}
		    ,NULL AS [NumberOfEvents]
		    ,NULL AS [FirstLogDateTime]
		    ,NULL AS [LastLogDateTime]
		    ,NULL AS [LogStatusCodeType]
		    ,C.[ColumnNumber]
		    ,C.[ColumnValue]
		    ,C.[ColumnAmount]
	    FROM [UniqueValuesInColumns] C
    )
    ";
    }
    #endregion

    /// <summary>
    /// Default for DateTimes
    /// </summary>
    /// <param name="searchParameters">The search parameters.</param>
    /// <returns></returns>
    private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
    {
        var p = new DynamicParameters();

        // The values are passed as DateTimeOffset so the offset of From and To reaches the server.
        p.Add("@logDateTimeFrom", searchParameters.From, DbType.DateTimeOffset);
        // Deal with Milliseconds, not having a longer time than 59.9 seconds, e.g. missing 59.555
        if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microsecond == 0 &&
            searchParameters.To.Nanosecond == 0)
        {
            // Adds one second minus one tick to a whole-second To, so 12:00:59 becomes
            // 12:00:59.9999999 and events within that last second are included. The result has a
            // fractional part, so a second call leaves it unchanged.
            searchParameters.To = searchParameters.To.AddTicks(9999999);
        }

        p.Add("@logDateTimeTo", searchParameters.To, DbType.DateTimeOffset);

        return p;
    }

    /// <summary>
    /// Returns val only when it has a value greater than zero; null, 0 and -5 all give def.
    /// </summary>
    private static int DefaultIfNull(int? val, int def)
    {
        if (val is { } value && value > 0)
        {
            return value;
        }

        return def;
    }

    #region FlowEvent
    /// <summary>
    /// Runs the stored procedure for one event on the given log server and database, and returns
    /// the first row or null. A found row is stamped with the LogDatabaseId of the database it was
    /// read from.
    /// </summary>
    public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase, int numberOfSearchFieldValues)
    {
        var p = new DynamicParameters();
        p.Add("@eventID", eventId);
        p.Add("@logServerName", logDatabase.Server);
        p.Add("@logDatabaseName", logDatabase.Database);
        p.Add("@numberOfSearchFieldValues", numberOfSearchFieldValues);

        var result = QueryFlowEvent("Log_Events_SelectByEventId", p).FirstOrDefault();
        if (result != null)
        {
            result.LogDatabaseId = logDatabase.LogDatabaseId.Value;
        }

        return result;
    }

    #endregion

    #region FlowSearchFieldValues

    /// <summary>
    /// For FlowEvent SearchFieldValues (an Event SHOULD ALWAYS BE ON THE CURRENT SERVER!!)
    /// </summary>
    public List<FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(
        FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
    {
        // Adds paging parameters to the default select parameters, which the stored procedure uses
        // to return one page of values.
        var p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);

        p.Add("@numberOfItems", queryParameters.NumberOfItems);
        p.Add("@page", queryParameters.Page);

        using var connection = CreateConnection();
        // ToList reads all rows before the using declaration disposes the connection at the end of
        // the method.
        var result = connection.Query<FlowEventDetailsSearchFieldValue>("Log_SearchFieldValues_SelectByEventId", p,
            commandType: CommandType.StoredProcedure).ToList();

        return result;
    }

    #endregion
}
