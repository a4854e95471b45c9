/*
 * Builds and runs SQL for a paged search of logged events across several log databases, then maps
 * the results onto event objects. The public entry points pass their core work to
 * WithLinkedServerFallbackAsync, which calls it once per routing attempt with a flag saying
 * whether the databases are read on their own servers. FlowSearchCoreAsync tries three paging
 * paths in turn: the grouped per-server page, the deep per-server page, then
 * FlowSearch_BuildQuery. It reads three result sets: events, search-field values and comments.
 * GetFlowSearchWhereFilter builds one SELECT per log database; it writes SQL, adds table-valued
 * parameters to the shared DynamicParameters and records parameter names in a shared list.
 * RuntimeTrace_ResolveTransportContractCandidates is a separate direct query on the contract
 * tables.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch : DataAccess
{

    #region Private Methods

    /// <summary>
    /// Builds the whole-page query: the per-database selections are UNIONed, grouped, ranked and
    /// trimmed to the page by <c>RowNumber BETWEEN @start AND @end</c> on their own server; the
    /// page keys are then shredded from <c>@nnWholePage</c> and the page details are read.
    /// </summary>
    /// <remarks>
    /// Returns <see langword="null"/> when the whole search cannot be run on its server; the
    /// caller then uses another paging path.
    /// </remarks>
    private ParametersQuery BuildWholePageQuery(
        SearchParameters searchParameters,
        FlowSearchHelper helper,
        DynamicParameters parametersRaw,
        int start,
        int end)
    {
        // Collects the names of parameters the builders add. It is returned as
        // ParametersQuery.Parameters and later merged into the executed parameters by
        // AddParameters.
        var parameters = new List<string>();

        // One direction is shared by the grouped select, the row numbering and the page details,
        // so the page comes back in the order it was cut.
        var sortOrderString = GetSortOrderString(searchParameters);

        // The lambda below assigns this. The code after the NamedOnTheirOwnServer call reads
        // whatever value the lambda left.
        var includeMessageTypeName = false;

        // Define var for SearchResult CTE to support nested queries
        var nestedQuerySearchResultCTE = helper.NamedOnTheirOwnServer(searchParameters.LogDatabases, () =>
        {
            var UnionList = new List<string>();

            // Each log database contributes one SELECT. It runs in whole-page, own-server mode
            // with the page detail columns and DISTINCT, so message type names come from the
            // @nnMessageTypes join.
            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                UnionList.Add(GetFlowSearchWhereFilter(
                    searchParameters,
                    helper,
                    logDatabase,
                    parameters,
                    parametersRaw,
                    false,
                    out var leftJoinUsed,
                    PageSearchEventDetailColumns,
                    true,
                    true,
                    true).ToString());

                // Overwritten on each pass, so the value from the last database is the one kept.
                includeMessageTypeName = leftJoinUsed;
            }

            // UNION drops duplicate rows. LogDatabaseId is a literal column in every SELECT, so
            // rows from different databases never merge.
            var SearchResultCTE = string.Join("\r\nUNION\r\n", UnionList);

            var groupByStatement = helper.GetGroupBy(searchParameters, false, out _, out _, false, false);
            // Returns an empty string unless both GroupBy and PostGroupFilterGroups are non-empty.
            // The temp-table name is used here instead of the default [SearchResult_Inner].
            var postGroupeFilterStatement = GetPostGroupFilters(searchParameters, helper, null, parameters, "#SearchResult_Inner");

            var postGroupValues = helper.GetPostGroupValues(searchParameters, false, true);
            var messageTypeNameSelect = includeMessageTypeName ? ", [MessageTypeName]" : "";

            // The SearchResult_Outer CTE reads from a [SearchResult] CTE, so the grouped select
            // must end in a CTE of that name. ROW_NUMBER orders by LogDateTime in the chosen
            // direction and breaks ties by SequenceNo DESC. For example, start 51 and end 100 keep
            // rows 51 to 100 (the second page of 50). DISTINCT leaves one row per event and
            // database, and RECOMPILE plans for the actual parameter values.
            var nestedWithGroupsBy = $@"{helper.StandardGroupedSelect(groupByStatement, postGroupValues, postGroupeFilterStatement, sortOrderString, "[SR].[EventId], [SR].[LogDatabaseId], SR.[LogDateTime], SR.[SequenceNo]" + messageTypeNameSelect, SearchResultCTE)}

,[SearchResult_Outer] AS (
    SELECT
        *,
        ROW_NUMBER() OVER(ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber]
    FROM [SearchResult] SR
)

SELECT DISTINCT [EventId], [LogDatabaseId]{messageTypeNameSelect}
FROM [SearchResult_Outer]
WHERE [RowNumber] BETWEEN @start AND @end OPTION (RECOMPILE)";

            return nestedWithGroupsBy;
        });

        // Add parameters for start and end
        parametersRaw.Add("@start", start);
        // Both bounds are inclusive because they feed BETWEEN. They are added after the builder
        // lambda, into the same parameter set the built search carries.
        parametersRaw.Add("@end", end);

        string wholeSearchOnItsServerExec =
            WholeSearchOnItsServer(searchParameters, helper, new BuiltSearch(nestedQuerySearchResultCTE, parametersRaw, parameters), null);

        // A null result means the whole search cannot run on its server. Returning null here lets
        // the caller fall back to another paging path.
        if (wholeSearchOnItsServerExec is null)
        {
            return null;
        }

        helper.GetAllFieldsInResult(includeMessageTypeName, out var resultColumnNames, out _, null);
        // The @result columns must follow the attribute order of the shredded rows: c0 EventId, c1
        // LogDatabaseId, and c2 MessageTypeName only when the name was selected.
        var wholeTypeDeclarations = includeMessageTypeName ? ", [MessageTypeName] NVARCHAR(256)" : "";
        var shredTypeProjection = includeMessageTypeName ? ", [r].value('@c2', 'NVARCHAR(256)')" : "";

        // This statement comes first in the list, filling @result from the XML in
        // WholePageParameter. The PageDetails statements are appended after it in the same batch.
        var queryList = new List<string>
        {
            $@"DECLARE @result TABLE ([EventId] UNIQUEIDENTIFIER, [LogDatabaseId] INT{wholeTypeDeclarations});
INSERT INTO @result
    SELECT [r].value('@c0', 'UNIQUEIDENTIFIER'), [r].value('@c1', 'INT'){shredTypeProjection}
    FROM {WholePageParameter}.nodes('/r') AS [n]([r]);",
        };

        queryList.AddRange(PageDetails(searchParameters, helper, resultColumnNames, sortOrderString));

        return new ParametersQuery
        {
            Parameters = parameters,
            QueryList = queryList,
            LogDatabasesSql = nestedQuerySearchResultCTE,
            WholePageExec = wholeSearchOnItsServerExec,
        };
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Search for events in sprocs tables
    /// </summary>
    public async Task<List<FlowSearchResultEvent>> FlowSearchAsync(
        SearchParameters searchParameters,
        CancellationToken cancellationToken = default)
    {
        // Stops before any routing attempt is made.
        cancellationToken.ThrowIfCancellationRequested();

        // One search per routing attempt; the fallback decides whether the databases are
        // read on their own servers or routed over linked servers.
        return await WithLinkedServerFallbackAsync(
            searchParameters,
            (onOwnServers, routes) => FlowSearchCoreAsync(searchParameters, onOwnServers, routes, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The flow search for one routing attempt: the grouped per-server page first, then the
    /// deep per-server page, then the plain flow search query.
    /// </summary>
    private async Task<List<FlowSearchResultEvent>> FlowSearchCoreAsync(
        SearchParameters searchParameters,
        bool onOwnServers,
        List<LogDatabaseRoute> routes,
        CancellationToken cancellationToken)
    {
        var dynp = DefaultLogDateTimeParameters(searchParameters);
        var helper = new FlowSearchHelper(connectionString, currentUser) { NeverOnItsOwnServer = !onOwnServers };

        // Each paging path returns null when it does not apply. The ?? chain ends at
        // FlowSearch_BuildQuery, which gives a query in every case.
        var PackagedPage = await OpenedGroupPagePerServerAsync(
            searchParameters, helper, dynp, onOwnServers, routes, cancellationToken).ConfigureAwait(false);

        if (PackagedPage is null)
        {
            PackagedPage = await DeepPageQueryAsync(
                searchParameters, helper, dynp, onOwnServers, routes, cancellationToken).ConfigureAwait(false)
                ?? FlowSearch_BuildQuery(searchParameters, dynp, onOwnServers, routes, helper);
        }

        ParametersQuery flowSearch = PackagedPage;

        try
        {
            // Merges the collected parameters into dynp, which already holds the date parameters,
            // before the query runs.
            AddParameters(dynp, flowSearch.Parameters);

            using DbConnection connection = CreateConnection();

            using SqlMapper.GridReader grid = await RemoteAsync(
                flowSearch, connection, cancellationToken, dynp).ConfigureAwait(false);

            IEnumerable<FlowSearchResultEvent> results =
                await grid.ReadAsync<FlowSearchResultEvent>().ConfigureAwait(false);

            var events = results.AsList();

            // O(1) event lookup instead of O(n) scans per row while mapping
            // search-field and comment rows back onto their parent events.
            Dictionary<Guid, FlowSearchResultEvent> eventLookup = events.ToDictionary(e => e.EventId, e => e);

            // Empty lists are set on every event first, so the Add calls below never meet null and
            // events without rows return empty collections.
            foreach (FlowSearchResultEvent Event in events)
            {
                Event.SearchFieldValues = [];
                Event.SearchFieldValuesCount = [];
                Event.Comments = [];
            }

            IEnumerable<SearchFieldValueInEvent> readAsync =
                await grid.ReadAsync<SearchFieldValueInEvent>().ConfigureAwait(false);

            // Rows whose EventId is not on this page are skipped.
            foreach (SearchFieldValueInEvent field in readAsync)
            {
                if (eventLookup.ContainsKey(field.EventId))
                {
                    FlowSearchResultEvent Event = eventLookup[field.EventId];
                    Event.SearchFieldValues.Add(field);

                    // One count entry is kept per SearchFieldId, taking TotalNumberOfValues from
                    // the first row seen. For example, three rows for field 7 on one event give
                    // three values and one count entry.
                    if (!Event.SearchFieldValuesCount.Any(c => c.SearchFieldId == field.SearchFieldId))
                        Event.SearchFieldValuesCount.Add(new FlowSearchResultSearchFieldValuesCount
                        { SearchFieldId = field.SearchFieldId, TotalNumberOfValues = field.TotalNumberOfValues });
                }
            }

            IEnumerable<Comment> comments = await grid.ReadAsync<Comment>().ConfigureAwait(false);

            foreach (var com in comments)
            {
                // Comments for events outside the page are skipped, as with the field values.
                if (eventLookup.ContainsKey(com.EventId))
                {
                    eventLookup[com.EventId].Comments.Add(com);
                }
            }

            return events;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            ForgetLocationIfStale(ex);
            // The three template placeholders are filled by position from From, To and the
            // per-database SQL.
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex,
                    "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{p.LogDatabasesSql}\r\n'",
                    searchParameters.From, searchParameters.To, flowSearch.LogDatabasesSql);
            throw;
        }
    }

    /// <summary>
    /// Flow search rolled up by the services in transport contracts, one search per routing attempt.
    /// </summary>
    public async Task<List<FlowSearchResultService>> FlowSearch_ServicesByTransportContractAsync(
        SearchParameters searchParameters,
        List<int> serviceIds = null,
        CancellationToken cancellationToken = default)
    {
        // Checked once before any routing attempt; the token is also passed into each attempt.
        cancellationToken.ThrowIfCancellationRequested();

        return await WithLinkedServerFallbackAsync(
            searchParameters,
            (onOwnServers, routes) =>
                FlowSearch_ServicesByTransportContractCoreAsync(searchParameters, serviceIds, onOwnServers, routes, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves the transport contracts, with their services, contracts and systems, that
    /// match the given endpoints and message types.
    /// </summary>
    public List<RuntimeTraceTcCandidate> RuntimeTrace_ResolveTransportContractCandidates(
        IEnumerable<int> endpointIds,
        IEnumerable<int> messageTypeIds)
    {
        // The inner joins keep only contracts that contain both the endpoint and the message type.
        // The left joins skip deleted services, contracts and systems. COALESCE prefers the
        // contract's system and falls back to the service's system. The last condition drops
        // contracts that have neither a live service nor a live contract; for example, a contract
        // whose only service is deleted is dropped.
        const string ResolveSql = @"
SELECT DISTINCT
    EPITC.[EndPointId],
    MTITC.[MessageTypeId],
    TC.[TransportContractId],
    TC.[Name]       AS [TransportContractName],
    S.[ServiceId],
    S.[Name]        AS [ServiceName],
    SCT.[IconSource] AS [ServiceComponentTypeIconSource],
    SCT.[IconReference] AS [ServiceComponentTypeIconReference],
    C.[ContractId],
    C.[Name]        AS [ContractName],
    CCT.[IconSource] AS [ContractComponentTypeIconSource],
    CCT.[IconReference] AS [ContractComponentTypeIconReference],
    COALESCE(CSY.[SystemId], SSY.[SystemId]) AS [SystemId],
    COALESCE(CSY.[Name], SSY.[Name])         AS [SystemName],
    COALESCE(CSYCT.[IconSource], SSYCT.[IconSource]) AS [SystemComponentTypeIconSource],
    COALESCE(CSYCT.[IconReference], SSYCT.[IconReference]) AS [SystemComponentTypeIconReference]
FROM [EndPointsInTransportContracts] EPITC WITH (NOLOCK)
JOIN [MessageTypesInTransportContracts] MTITC WITH (NOLOCK)
    ON MTITC.[TransportContractId] = EPITC.[TransportContractId]
JOIN [TransportContracts] TC WITH (NOLOCK)
    ON TC.[TransportContractId] = EPITC.[TransportContractId]
LEFT JOIN [Services] S WITH (NOLOCK)
    ON S.[ServiceId] = TC.[ServiceId] AND S.[IsDeleted] = 0
LEFT JOIN [C4ComponentTypes] SCT WITH (NOLOCK)
    ON SCT.[C4ComponentTypeId] = S.[ComponentTypeId]
LEFT JOIN [Contracts] C WITH (NOLOCK)
    ON C.[TransportContractId] = TC.[TransportContractId] AND C.[IsDeleted] = 0
LEFT JOIN [C4ComponentTypes] CCT WITH (NOLOCK)
    ON CCT.[C4ComponentTypeId] = C.[ComponentTypeId]
LEFT JOIN [Systems] SSY WITH (NOLOCK)
    ON SSY.[SystemId] = S.[SystemId] AND SSY.[IsDeleted] = 0
LEFT JOIN [C4ComponentTypes] SSYCT WITH (NOLOCK)
    ON SSYCT.[C4ComponentTypeId] = SSY.[ComponentTypeId]
LEFT JOIN [Systems] CSY WITH (NOLOCK)
    ON CSY.[SystemId] = C.[SystemId] AND CSY.[IsDeleted] = 0
LEFT JOIN [C4ComponentTypes] CSYCT WITH (NOLOCK)
    ON CSYCT.[C4ComponentTypeId] = CSY.[ComponentTypeId]
WHERE EPITC.[EndPointId]    IN @endpointIds
  AND MTITC.[MessageTypeId] IN @messageTypeIds
  AND (S.[ServiceId] IS NOT NULL OR C.[ContractId] IS NOT NULL)
";

        using var connection = this.CreateConnection();

        // Dapper expands each IN list into one parameter per element. The result is read in full
        // and returned as a list.
        return connection.Query<RuntimeTraceTcCandidate>(
            ResolveSql,
            new { endpointIds, messageTypeIds },
            commandTimeout: 60,
            commandType: CommandType.Text)
            .ToList();
    }

    #endregion

    #region Public/Protected Methods

    /// <summary>
    /// Get the sort order string from SearchParameters.
    /// </summary>
    /// <param name="searchParameters"></param>
    /// <returns></returns>
    private string GetSortOrderString(SearchParameters searchParameters)
    {
        // Descending is the default. Only a first OrderBy entry with Id 1 and FilterType.Display
        // changes it; for example, an entry with Id 2 leaves DESC.
        var sortOrder = SearchSort.DESC;

        if (searchParameters.OrderBy is not null && searchParameters.OrderBy.Count > 0)
        {
            SearchOrderBy orderBy = searchParameters.OrderBy[0];

            if (orderBy is { Id: 1, Type: FilterType.EventDetail })
            {
                sortOrder = orderBy.Sort;
            }
        }
        // Any value other than Descening gives ASC.
        string sortOrderString = sortOrder == SearchSort.DESC ? "DESC" : "ASC";
        return sortOrderString;
    }


    private string GetPostGroupFilters(
        SearchParameters searchParameters,
        FlowSearchHelper helper,
        LogDatabase logDatabase,
        List<string> parameters,
        string innerTableName = "[SearchResult_Inner]")
    {
        // No GROUP BY ⇒ there are no groups to filter, so no post-group predicate is emitted.
        return searchParameters.GroupBy is { Count: > 0 } && searchParameters.PostGroupFilterGroups is { Count: > 0 }
            ? helper.GetPostGroupFilters(searchParameters, logDatabase, parameters, innerTableName)
            : string.Empty;
    }

    #endregion

    #region Private Methods

    private static StringBuilder GetFlowSearchWhereFilter(
        SearchParameters searchParameters,
        FlowSearchHelper helper,
        LogDatabase logDatabase, // added as parameter so we can do UNION on all databases
        List<string> parameters, // used to save the parameters that will be added to the query (needed in a method further down in the executing process)
        DynamicParameters parametersRaw, // must include all saved parameters from above
        bool isCount, // used by overload helper, ignore, edit this method at own risk
        out bool includeMessageTypeName,
        List<string> overrideEventDetailColumns = null, // used by overload helper, ignore, edit this method at own risk
        bool useDistinct = true, // used by overload helper, ignore, edit this method at own risk
        bool onItsOwnServer = false,
        bool wholeSearch = false // whole-page mode: the selection is trimmed by RowNumber afterwards
        )
    {
        // Accumulates one statement of the form SELECT ... FROM ... WHERE ... for a single log
        // database.
        var onlyItemParameters = new StringBuilder();

        // The helper's join is the default and also sets includeMessageTypeName. The own-server
        // branch below may replace that join.
        var join = helper.JoinMessageTypeName(searchParameters, out includeMessageTypeName);

        // On its own server the message type names come from the @nnMessageTypes table parameter
        var messageTypeSelectColumn = "MessageTypeName";
        if (onItsOwnServer)
        {
            // In whole-page mode the names come from @nnMessageTypes whenever
            // includeMessageTypeName is set.
            if (wholeSearch)
            {
                join = includeMessageTypeName
                    ? "\nLEFT JOIN @nnMessageTypes AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]"
                    : string.Empty;
            }
            else
            {
                // Outside whole-page mode, ReadsTheMessageTypeName decides the join. The selected
                // column becomes MessageTypeId, or no extra column when counting.
                join = helper.ReadsTheMessageTypeName(searchParameters)
                    ? "\nLEFT JOIN @nnMessageTypes AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]"
                    : string.Empty;
                messageTypeSelectColumn = isCount ? null : "MessageTypeId";
            }
        }

        if (!isCount)
        {
            // The override list is copied, so appending the message type column never changes the
            // caller's list.
            List<string> EventDetails = overrideEventDetailColumns is null
                ? new List<string>
                {
                    "EventId",
                    "LogDateTime",
                    "SequenceNo",
                    "AgentSourceId",
                    "EventNumber",
                    "LogText",
                    "LogStatusId",
                    "IsDeleted",// !!! DO NOT ALTER THE FIRST 4 COLUMNS (until "EndPointId"), we need them in that order in events > sproc [adm_getEventsCommentsSearchFieldValues]
                    "ServiceInstanceActivityId",
                    "ServiceInstanceSequenceNo",
                    "ProcessingMachineName",
                    "ProcessName",
                    "ProcessingModuleName",
                    "ProcessingModuleType",
                    "ProcessingTime",
                    "ApplicationInterchangeId",
                    "LocalInterchangeId",
                    "EndPointURI",
                    "EndPointName",
                    "EndPointDirection",
                    "EndPointId",
                    "EventDirection",
                    "MessageGuid",
                    "NumberOfMessageBodies",
                    "MessageTypeId",
                    "OriginalMessageTypeName",
                    "Size",
                    "ProcessingState",
                    "ProcessingUser"
                }
                : new List<string>(overrideEventDetailColumns)
                ;

            // When included, the message type column always comes after the detail columns.
            if (includeMessageTypeName && messageTypeSelectColumn != null)
            {
                EventDetails.Add(messageTypeSelectColumn);
            }

            // In detail mode the literal LogDatabaseId is the first column. In count mode it is
            // the last.
            onlyItemParameters.Append($"SELECT {(useDistinct ? "DISTINCT " : "")}{logDatabase.LogDatabaseId} AS [LogDatabaseId]");
            // AddGroupFilters returns the column text, and a comma is written only when that text
            // is non-empty.
            var AddedColumns = helper.AddGroupFilters(searchParameters, EventDetails);
            if (!string.IsNullOrEmpty(AddedColumns))
            {
                onlyItemParameters.Append(","); // the AddGroupFilters function have already added columns needed 
                onlyItemParameters.Append(AddedColumns);
            }
        }
        else // ! important that [LogDatabaseId] is the last column
        {
            // Count mode selects only the key columns needed to order and number the events.
            List<string> overrideEventDetails = new() { "EventId", "LogDateTime", "SequenceNo" };
            if (includeMessageTypeName && messageTypeSelectColumn != null)
            {
                overrideEventDetails.Add(messageTypeSelectColumn);
            }
            onlyItemParameters.Append("SELECT ");
            var addedColumns = helper.AddGroupFilters(searchParameters, overrideEventDetails);
            if (!string.IsNullOrEmpty(addedColumns))
            {
                onlyItemParameters.Append(addedColumns); // the AddGroupFilters function have already added columns needed 
                onlyItemParameters.Append(",");

            }
            onlyItemParameters.Append("" + logDatabase.LogDatabaseId + " AS [LogDatabaseId]");
        }

        // The events table is aliased [E]. The search-field, comment and message type joins attach
        // to that alias.
        onlyItemParameters.Append($" FROM {helper.GetLogDatabase_Events(logDatabase, "E")}");
        onlyItemParameters.Append(helper.JoinSearchFields(logDatabase, searchParameters));
        onlyItemParameters.Append(helper.JoinEventComment(logDatabase, searchParameters));
        onlyItemParameters.Append(join);

        // A contract matches only when the event's endpoint and message type both map to the same
        // TransportContractId. On its own server the mapping comes from table parameters, not from
        // the shared tables.
        if (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 0)
        {
            onlyItemParameters.Append(onItsOwnServer
                ? @"
LEFT JOIN @nnTcEndPoints AS [EPITC] ON EPITC.[EndPointId] = [E].[EndPointId]
LEFT JOIN @nnTcMessageTypes AS [MTITC] ON MTITC.[MessageTypeId] = [E].[MessageTypeId]
LEFT JOIN @nnTransportContracts AS [TC] ON TC.[TransportContractId] = EPITC.[TransportContractId] AND TC.[TransportContractId] = MTITC.[TransportContractId]"
                : @"
LEFT JOIN [EndpointsInTransportContracts] AS [EPITC] WITH (NOLOCK) ON EPITC.[EndPointId] = [E].[EndPointId]
LEFT JOIN [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK) ON MTITC.[MessageTypeId] = [E].[MessageTypeId]
LEFT JOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON TC.[TransportContractId] = EPITC.[TransportContractId] AND TC.[TransportContractId] = MTITC.[TransportContractId]");
        }

        // The time window is always applied, and both ends are inclusive.
        onlyItemParameters.Append(@"
WHERE [E].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");

        if (searchParameters.LocalInterchangeId.HasValue)
        {
            onlyItemParameters.Append(" AND [E].[LocalInterchangeId] = @localInterchangeId");
            parametersRaw.Add("@localInterchangeId", searchParameters.LocalInterchangeId.Value);
        }

        // Each GroupBy entry adds its own null-exclusion predicate.
        if (searchParameters.GroupBy != null)
        {
            foreach (var group in searchParameters.GroupBy)
            {
                onlyItemParameters.Append(helper.ExcludeNullValues(group));
            }
        }

        // Only contracts that have an id are bound; for example, three contracts with one null id
        // bind two ids. On its own server the @transportContractIds parameter is not added here.
        if (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 0)
        {
            // !!! DO NOT ADD TABLE [Logs_Management].[dbo].[TransportContracts] TO FROM-CLAUSE,
            // IT WILL MESS UP QUERY, USE ONLY IN WHERE-CLAUSE !!!
            onlyItemParameters.Append(" AND [TC].[TransportContractId] IN (SELECT [Id] FROM @transportContractIds)");

            if (!onItsOwnServer)
            {
                IdArrayTableType.AddIdTableValuedParameter(
                    parametersRaw,
                    searchParameters.TransportContracts.Where(tc => tc.TransportContractId.HasValue).Select(tc => tc.TransportContractId.Value).ToList(),
                    "transportContractIds");
            }
        }

        // Endpoints, message types and agents follow the same pattern: the predicate is always
        // written, but the table parameter is bound here only when not on its own server.
        if (searchParameters.EndPoints != null && searchParameters.EndPoints.Count > 0)
        {
            onlyItemParameters.Append(" AND [E].[EndPointId] IN (SELECT [Id] FROM @endPointIds)");

            if (!onItsOwnServer)
            {
                IdArrayTableType.AddIdTableValuedParameter(parametersRaw, EndPointIds(searchParameters), "endPointIds");
            }
        }

        if (searchParameters.MessageTypes != null && searchParameters.MessageTypes.Count > 0)
        {
            onlyItemParameters.Append(" AND [E].[MessageTypeId] IN (SELECT [Id] FROM @messageTypeIds)");

            if (!onItsOwnServer)
            {
                IdArrayTableType.AddIdTableValuedParameter(parametersRaw, MessageTypeIds(searchParameters), "messageTypeIds");
            }
        }

        if (searchParameters.LogAgents != null && searchParameters.LogAgents.Count > 0)
        {
            // Agent ids go through the long-valued table type, so the predicate reads [Value], not
            // [Id].
            onlyItemParameters.Append(" AND [E].[AgentSourceId] IN (SELECT [Value] FROM @agentSourceIds)");

            if (!onItsOwnServer)
            {
                LongArrayTableType.AddLongTableValuedParameter(parametersRaw, LogAgentValueIds(searchParameters), "agentSourceIds");
            }
        }

        // Off its own server the service restriction goes through
        // AppendOnlyServiceIdsByTransportContract. On its own server an EXISTS test requires the
        // endpoint and the message type to share one transport contract.
        if (!onItsOwnServer)
        {
            AppendOnlyServiceIdsByTransportContract(onlyItemParameters, parametersRaw, searchParameters.OnlyServiceIdsByTransportContract);
        }
        else if (searchParameters.OnlyServiceIdsByTransportContract is { Count: > 0 })
        {
            // whole-page ride: bind to the per-database SQL's own service-endpoint table
            // parameters (@nnOnlyServiceEndPoints / @nnOnlyServiceMessageTypes)
            onlyItemParameters.Append(@"
AND EXISTS (SELECT 1 FROM @nnOnlyServiceEndPoints AS [OEPITC]
    JOIN @nnOnlyServiceMessageTypes AS [OMTITC] ON OMTITC.[TransportContractId] = OEPITC.[TransportContractId]
    WHERE OEPITC.[EndPointId] = [E].[EndPointId] AND OMTITC.[MessageTypeId] = [E].[MessageTypeId])");
        }

        // add groupby filters and own filters
        onlyItemParameters.Append(helper.AddWhereClauseFilters(searchParameters, logDatabase, parameters));
        // The builder is returned unfinished; callers call ToString on it, for example to UNION it
        // with other databases.
        return onlyItemParameters;
    }

    #endregion
}
