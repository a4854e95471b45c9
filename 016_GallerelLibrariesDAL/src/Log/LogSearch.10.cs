/*
 * Builds T-SQL flow searches over one or more log databases, runs them with Dapper and maps the
 * rows into search result models. The search methods first bind the date range as
 * @logDateTimeFrom/@logDateTimeTo. The count and lazy-grouped searches then call
 * GetFlowSearchWhereFilter once per log database and join the per-database SELECTs with UNION into
 * one derived table, collecting extra helper parameters in a string list that AddParameters adds
 * just before execution. The grouped and lazy-grouped queries run on a non-enlisted connection
 * with any ambient transaction suppressed, and lazy grouping stages rows in session temp tables
 * within a single batch. Event details and search field values are read through stored procedures,
 * with QueryFlowEvent folding flat multi-mapped rows back into nested objects.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.StaticLoggerFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Log;

/// <summary>
/// Each method builds a fresh FlowSearchHelper from the inherited connectionString and currentUser,
/// and the class declares no instance fields of its own, so an instance keeps no search state
/// between calls.
/// </summary>
public class LogSearch : DataAccess
{
    /// <summary>
    /// Maximum time (in seconds) a flow‑search SQL query may run on the log database before the
    /// driver aborts it.
    /// </summary>
    private const int SearchCommandTimeoutSeconds = 300;

    /// <summary>
    /// Only forwards both values to DataAccess. connectionString is later read by
    /// GetSqlConnectionWithoutEnlistmentAsync, and together with currentUser it is passed to every
    /// FlowSearchHelper.
    /// </summary>
    public LogSearch(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Builds a <see cref="CommandDefinition"/> for a flow‑search query with the
    /// <see cref="SearchCommandTimeoutSeconds"/> command timeout and the caller's <paramref name="cancellationToken"/>.
    /// </summary>
    private static CommandDefinition SearchCommand(string sql, DynamicParameters parameters, CancellationToken cancellationToken) =>
        new(
            commandText: sql,
            parameters: parameters,
            commandTimeout: SearchCommandTimeoutSeconds,
            commandType: CommandType.Text,
            cancellationToken: cancellationToken);

    /// <summary>
    /// Counts distinct matching events per log database. A null or empty LogDatabases list returns
    /// zero without touching the database. Otherwise the per-database count SELECTs are unioned.
    /// Without a group-by, the outer query counts DISTINCT EventId per LogDatabaseId. With one, it
    /// counts from the [SearchResult] set of the helper's grouped SQL, optionally limited by
    /// GroupCountFilter. The total is the sum of the per-database counts, so an EventId found in
    /// two databases is counted in both.
    /// </summary>
    public async Task<FlowSearchResult.FlowSearchCount> FlowSearchCountAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any SQL is built if the token is already
        // cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        string sql;
        FlowSearchResult.FlowSearchCount result;

        # region Default
        if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
        {
            return new FlowSearchResult.FlowSearchCount()
            {
                // Default values
                TotalNumberOfItemsAvailable = 0,
                SearchCountInLogDatabases = new()
            };
        }
        // The date parameters are created first because the filter builders below add their named
        // and table-valued parameters to this same object.
        DynamicParameters parametersRaw = DefaultLogDateTimeParameters(searchParameters);
        // Collects the parameters that FlowSearchHelper filters register. They are handed to
        // AddParameters only after both the WHERE filters and the post-group filters have added
        // theirs.
        List<string> parameters = [];
        FlowSearchHelper helper = new(connectionString, currentUser);

        int count = 0;
        string logDatabasesSql = string.Empty;

        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            // isCount selects the narrow column list (EventId, LogDateTime, SequenceNo, plus
            // MessageTypeName when that join is made), so the union carries only what counting and
            // grouping read. The out flag is not used here.
            var sb = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, parametersRaw, isCount: true, out bool includeMessageTypeNameLocal, null, useDistinct: true);

            if (count == 0)
            {
                // Example with two databases: the first pass gives "(A)" plus CRLF, and the second
                // appends "UNION", CRLF and "(B)". Each branch carries its own LogDatabaseId
                // literal, so UNION only merges identical rows coming from the same database.
                logDatabasesSql = $"({sb})\r\n";
            }
            else
            {
                logDatabasesSql = $"{logDatabasesSql}UNION\r\n({sb})";
            }

            count++;
        }
        #endregion

        # region Grouped
        // A non-empty group-by text switches the count to the grouped SQL; an empty one keeps the
        // plain count.
        var groupBy = helper.GetGroupBy(searchParameters, false, out _, out _);
        if (!string.IsNullOrEmpty(groupBy))
        {
            string postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, parameters);
            string postGroupValues = helper.GetPostGroupValues(searchParameters,false);

            string groupCounths = string.Empty;
            // A GroupCountFilter of 0 to 0 means no filter. Any other range keeps only rows of
            // groups whose highest [GroupRowNumber] lies between From and To, both ends included.
            if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
            {
                groupCounths = $"WHERE ((SELECT MAX([SR].[GroupRowNumber]) FROM [SearchResult] [SR] WHERE [SR].[GroupNumber] = [E].[GroupNumber]) BETWEEN @groupCountFrom AND @groupCountTo)";

                parametersRaw.Add("@groupCountFrom", searchParameters.GroupCountFilter.From);
                parametersRaw.Add("@groupCountTo", searchParameters.GroupCountFilter.To);
            }

            // The SELECT appended next reads [SearchResult] with EventId, LogDatabaseId,
            // GroupNumber and GroupRowNumber, so the helper's grouped SQL must define that set
            // with those columns.
            sql = helper.StandardGroupedSelect(groupBy, postGroupValues, postGroupFilters, null, "[SR].*", logDatabasesSql);
            sql = sql + $"\r\nSELECT\r\n    COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],\r\n    [LogDatabaseId]\r\nFROM [SearchResult] E\r\n{groupCounths}\r\nGROUP BY [LogDatabaseId]";
        }
        else
        {
            // Plain case: counts distinct EventIds per database directly over the union. Example:
            // db 1 yields events a and b, and db 2 yields event a. The query returns 2 for db 1
            // and 1 for db 2, and the total computed below becomes 3.
            sql = $@"
SELECT 
    COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
    [LogDatabaseId]
FROM ({logDatabasesSql}) AS [SRLogs]
GROUP BY [LogDatabaseId]";
        }
        #endregion

        try
        {
            # region SQL

            // Create dynamically parameters
            AddParameters(parametersRaw, parameters);

            // Databases with zero matches are dropped, so SearchCountInLogDatabases only lists
            // databases that found something. The total is then summed over that filtered list.
            result = new FlowSearchResult.FlowSearchCount()
            {
                SearchCountInLogDatabases = (await RawQuery_CountAsync(sql, parametersRaw, cancellationToken).ConfigureAwait(false)).Where(db => db.TotalNumberOfItemsAvailable > 0).ToList()
            };

            result.TotalNumberOfItemsAvailable = result.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
            #endregion
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The logged text holds the date range and the unioned per-database SQL, not the outer
            // counting or grouped query that was executed.
            string error = $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{logDatabasesSql}\r\n'";

            // Only exceptions raised while the token is not cancelled are logged. After
            // cancellation the exception propagates unlogged, and the bare throw keeps its
            // original stack trace.
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, error);

            throw;
#pragma warning restore S3904 
        }

        return result;
    }

    #region Services

    #region Services
    #endregion

    /// <summary>
    /// Returns DESC unless the first OrderBy entry has Id 1 and type FilterType.EventField; in that
    /// case that entry's Sort decides, and any Sort other than Desc gives ASC. Later entries are
    /// ignored. Example: [{Id 1, EventField, Asc}] gives "ASC", while an empty or null list gives
    /// "DESC".
    /// </summary>
    private string GetSortOrderString(SearchParameters searchParameters)
    {
        var sort = SearchSort.Desc;

        if (searchParameters.OrderBy != null && searchParameters.OrderBy.Count > 0)
        {
            SearchOrderBy orderBy = searchParameters.OrderBy[0];
            if (orderBy.Id == 1 && orderBy.Type == FilterType.EventField) { sort = orderBy.Sort; }
        }

        string sortOrderString = (sort == SearchSort.Desc) ? "DESC" : "ASC";
        return sortOrderString;
    }

    /// <summary>
    /// Runs the query built by FlowSearch_BuildQuery as one multi-result-set command and attaches
    /// the child rows to their events. The result sets are read in a fixed order: events, search
    /// field values, value counts per search field, then comments. The built query must emit them
    /// in that same order.
    /// </summary>
    public async Task<List<FlowSearchResult.FlowSearchResultEvent>> FlowSearchAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Created before the query is built because FlowSearch_BuildQuery receives this same
        // parameter object.
        var parametersRaw = DefaultLogDateTimeParameters(searchParameters);
        var p = FlowSearch_BuildQuery(searchParameters, parametersRaw);

        try
        {
            # region SQL
            // The parameter list collected while building the query is added only after building
            // finishes, so every entry is included.
            AddParameters(parametersRaw, p.Parameters);
            using DbConnection databaseConnection = CreateConnection();

            // The grid holds the open data reader until disposed. It is declared after the
            // connection, so it is disposed before the connection.
            using var grid = await databaseConnection.QueryMultipleAsync(SearchCommand(p.Query, parametersRaw, cancellationToken)).ConfigureAwait(false);

            // AsList materializes the events before the next ReadAsync, as grid result sets are
            // consumed strictly in order. EventIds in this set must be unique, because the
            // ToDictionary below throws ArgumentException on a duplicate key.
            var events = (await grid.ReadAsync<FlowSearchResult.FlowSearchResultEvent>().ConfigureAwait(false)).AsList();

            // Index the events once so the child result sets do not each rescan the full event list.
            var eventLookup = events.ToDictionary(e => e.EventId, e => e);

            // Initialize the child collections before they are filled from the following result sets.
            foreach (var e in events)
            {
                // Every event gets empty lists first. Events without search field values, counts
                // or comments still come back with non-null collections, and the Add calls below
                // never meet a null list.
                e.SearchFieldValues = [];
                e.SearchFieldValuesCount = [];
                e.Comments = [];
            }

            var searchFieldValues = await grid.ReadAsync<SearchFieldValueInEvent>().ConfigureAwait(false);
            foreach (var sfv in searchFieldValues)
            {
                // Rows whose EventId is not among the returned events are skipped silently rather
                // than raising an error.
                if (eventLookup.TryGetValue(sfv.EventId, out var ev))
                {
                    ev.SearchFieldValues.Add(sfv);
                }
            }

            // SQL-generated counts (number of values per search field per event)
            var searchFieldValuesCounts = await grid.ReadAsync<SearchFieldValueInEventCount>().ConfigureAwait(false);
            foreach (var sfvc in searchFieldValuesCounts)
            {
                // Same matching rule as above. The counts are taken as the SQL returns them and
                // are not recomputed from SearchFieldValues.
                if (eventLookup.TryGetValue(sfvc.EventId, out var ev))
                {
                    ev.SearchFieldValuesCount.Add(sfvc);
                }
            }

            // Comments
            var comments = await grid.ReadAsync<Model.Log.Comment>().ConfigureAwait(false);
            foreach (var comment in comments)
            {
                // Comments are appended in the order of the comment result set, so each event
                // keeps the order the query produced.
                if (eventLookup.TryGetValue(comment.EventId, out var ev))
                {
                    ev.Comments.Add(comment);
                }
            }
            
            return events;
            #endregion
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Unlike the count path, this call passes From, To and the union SQL as structured-log
            // arguments that fill the placeholders in the message template.
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{p.LogDatabasesSql}\r\n'", searchParameters.From, searchParameters.To, p.LogDatabasesSql);

            throw;
#pragma warning restore S3904 
        }
    }

    /// <summary>
    /// Resolves every transport contract that links one of the given endpoints with one of the
    /// given message types, together with its service, contract, system and icon data. Dapper
    /// expands the two sequences into IN lists. A row needs a non-deleted service or contract. The
    /// system is taken from the contract when one is present, otherwise from the service. Runs
    /// synchronously with a 60 second timeout rather than the 300 seconds used by the search
    /// commands.
    /// </summary>
    public List<RuntimeTraceTcCandidate> RuntimeTrace_ResolveTransportContractCandidates(IEnumerable<int> endpointIds, IEnumerable<int> messageTypeIds)
    {
        using DbConnection databaseConnection = CreateConnection();

        string sql = @"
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

        // DISTINCT collapses exact duplicate rows. A transport contract with several non-deleted
        // contracts still yields one row per contract.
        return databaseConnection.Query<RuntimeTraceTcCandidate>(sql, new { endpointIds, messageTypeIds }, commandTimeout: 60, commandType: CommandType.Text).ToList();
    }

    #endregion

    /// <summary>
    /// Binds the search range as DateTimeOffset parameters. As a side effect, it widens
    /// searchParameters.To to the end of its second when the millisecond, microsecond and
    /// nanosecond parts read as zero. Example: To 10:15:30.0000000 becomes 10:15:30.9999999
    /// (9,999,999 ticks added), so BETWEEN includes events logged during that last second. After
    /// widening those parts are no longer zero, so a second call with the same object adds nothing.
    /// </summary>
    private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
    {
        DynamicParameters parameters = new();
        parameters.Add("@logDateTimeFrom", searchParameters.From, DbType.DateTimeOffset);

        if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microseconds() == 0 && searchParameters.To.Nanoseconds() == 0)
        {
            searchParameters.To = searchParameters.To.AddTicks(9999999);
        }

        parameters.Add("@logDateTimeTo", searchParameters.To, DbType.DateTimeOffset);
        return parameters;
    }

    /// <summary>
    /// Returns val only when it has a positive value; null, zero and negative values give def.
    /// Example: (null, 50) gives 50, (0, 50) gives 50, and (10, 50) gives 10.
    /// </summary>
    private static int DefaultIfNull(int? val, int def)
    {
        if (val.HasValue && val.Value > 0) { return val.Value; }

        return def;
    }

    /// <summary>
    /// Loads one event by id through the stored procedure, passing the log server and database
    /// names and numberOfSearchFieldValues as parameters. Returns null when no event comes back.
    /// When an event is found, logDatabase.LogDatabaseId must have a value, since .Value on an
    /// empty nullable throws InvalidOperationException.
    /// </summary>
    public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase, int numberOfSearchFieldValues)
    {
        DynamicParameters p = new();
        p.Add("@eventID", eventId);
        p.Add("@logServerName", logDatabase.Server);
        p.Add("@logDatabaseName", logDatabase.Database);
        p.Add("@numberOfSearchFieldValues", numberOfSearchFieldValues);

        // FirstOrDefault keeps only the first folded event if the procedure returns rows for more
        // than one EventId.
        FlowEventDetailsEvent result = QueryFlowEvent("Log_Events_SelectByEventId", p).FirstOrDefault();

        if (result is not null)
        {
            result.LogDatabaseId = logDatabase.LogDatabaseId!.Value;
        }

        return result;
    }

    /// <summary>
    /// Returns one page of an event's values for one search field, passing Page and NumberOfItems
    /// straight to the procedure. The shared parameters come from
    /// FlowSearchFieldValues_CreateDefaultSelectParameters, so this method and the count use the
    /// same filter.
    /// </summary>
    public List<FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
    {
        DynamicParameters p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);
        p.Add("@numberOfItems", queryParameters.NumberOfItems);
        p.Add("@page", queryParameters.Page);

        using DbConnection databaseConnection = CreateConnection();

        return databaseConnection.Query<FlowEventDetailsSearchFieldValue>("Log_SearchFieldValues_SelectByEventId", p, commandType: CommandType.StoredProcedure).ToList();
    }

    /// <summary>
    /// Counts the values matched by the same filter as FlowSearchFieldValues. First throws
    /// InvalidOperationException if the procedure returns no row.
    /// </summary>
    public int FlowSearchFieldValuesCount(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
    {
        DynamicParameters p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);

        using DbConnection databaseConnection = CreateConnection();
        return databaseConnection.Query<int>("Log_SearchFieldValues_CountByEventId", p, commandType: CommandType.StoredProcedure).First();
    }

    private DynamicParameters FlowSearchFieldValues_CreateDefaultSelectParameters(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
    {
        DynamicParameters p = new();
        p.Add("@eventId", queryParameters.EventId);
        p.Add("@searchFieldId", queryParameters.SearchFieldId);
        p.Add("@logServerName", queryParameters.LogDatabase.Server);
        p.Add("@logDatabaseName", queryParameters.LogDatabase.Database);
        p.Add("@filter", queryParameters.Filter ?? string.Empty);

        return p;
    }

    /// <summary>
    /// Executes a stored procedure that returns events, their search fields and search field values as
    /// flat rows (split on SearchFieldId and SearchFieldValueId) and folds them into events.
    /// </summary>
    /// <remarks>
    /// A new event starts when the EventId changes, a new search field when the SearchFieldId changes.
    /// Search field values already added to the current search field are skipped.
    /// </remarks>
    private List<FlowEventDetailsEvent> QueryFlowEvent(string procedureName, DynamicParameters p)
    {
        // The mapping lambda builds the result through these captured variables, and the value
        // Dapper returns is ignored. Rows must arrive ordered by EventId and then SearchFieldId,
        // because any change of id opens a new object and an id that reappears later opens a
        // second one.
        FlowEventDetailsEvent current = null;
        FlowEventDetailsSearchField currentSearchField = null;

        List<FlowEventDetailsEvent> flowEventDetailsEvents = [];

        // Reset for each new search field, so a SearchFieldValueId is only deduplicated within its
        // own field. Example: rows (E1,F1,V1), (E1,F1,V1), (E1,F2,V2), (E2,F1,V3) fold into E1
        // with F1[V1] and F2[V2], and E2 with F1[V3].
        HashSet<Guid> searchFieldValueIds = [];

        using DbConnection databaseConnection = CreateConnection();
        // Query buffers by default, so every row has passed through the lambda before the list is
        // returned. splitOn cuts each row into event columns before SearchFieldId, search field
        // columns up to SearchFieldValueId, and value columns from there on.
        databaseConnection.Query<FlowEventDetailsEvent, FlowEventDetailsSearchField, FlowEventDetailsSearchFieldValue, FlowEventDetailsEvent>(
           procedureName,
           (e, sf, sfv) =>
           {
               if (e != null)
               {
                   if (current == null || current.EventId != e.EventId)
                   {
                       current = e;
                       current.EventDetailsSearchFields = [];
                       flowEventDetailsEvents.Add(current);
                       // Starting a new event clears the current field. The first field row of the
                       // new event then always opens a new field, even if its id equals the last
                       // field id of the previous event.
                       currentSearchField = null;
                   }
               }

               if (sf != null)
               {
                   if (currentSearchField == null || sf.SearchFieldId != currentSearchField.SearchFieldId)
                   {
                       currentSearchField = sf;
                       currentSearchField.SearchFieldValues = [];
                       searchFieldValueIds = [];
                       current.EventDetailsSearchFields.Add(sf);
                   }
               }

               if (currentSearchField != null && sfv != null && currentSearchField.SearchFieldId == sf.SearchFieldId)
               {
                   // HashSet.Add returns false for a SearchFieldValueId already seen in this
                   // field, so a value repeated across rows is added once.
                   if (searchFieldValueIds.Add(sfv.SearchFieldValueId))
                   {
                       currentSearchField.SearchFieldValues.Add(sfv);
                   }
               }

               return current;
           },
           p,
           splitOn: "SearchFieldId,SearchFieldValueId",
           commandType: CommandType.StoredProcedure);

        return flowEventDetailsEvents;
    }

    /// <summary>
    /// Suppress keeps the command out of any ambient transaction. The Enabled async-flow option
    /// lets the scope span the await; without it, disposing the scope after resuming on another
    /// thread throws. The whole lazy SQL runs as one batch on this one connection, so the # temp
    /// tables it creates exist for its later statements. The earlier statements are SELECT INTO and
    /// CREATE INDEX, so the final SELECT is the only result set QueryAsync reads.
    /// </summary>
    private async Task<List<FlowSearchResult.FlowSearchResultLazyGroupBy>> RawQuery_LazyGroupByAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
    {
        using var transScope = new TransactionScope(
            TransactionScopeOption.Suppress,
            TimeSpan.Zero,
            TransactionScopeAsyncFlowOption.Enabled);
        using DbConnection connection = await GetSqlConnectionWithoutEnlistmentAsync(cancellationToken).ConfigureAwait(false);

        var flowSearchResultGroupByValues = await connection.QueryAsync<FlowSearchResultGroupByValues>(
                SearchCommand(sql, p, cancellationToken))
            .ConfigureAwait(false);
        // Reached only when the query succeeded; on an exception the scope is disposed without
        // Complete.
        transScope.Complete();

        // QueryAsync has already buffered all rows, so folding needs neither the connection nor
        // the scope.
        return FoldLazyGroupByRows(flowSearchResultGroupByValues);
    }

    /// <summary>
    /// Folds the lazy group-by rows into groups. Group rows carry the number of events, first/last
    /// dates, log status code type and the group values; rows with RowNumber == int.MaxValue carry
    /// the column summaries.
    /// </summary>
    private static List<FlowSearchResult.FlowSearchResultLazyGroupBy> FoldLazyGroupByRows(IEnumerable<FlowSearchResultGroupByValues> flowSearchResultGroupByValues)
    {
        // The dictionary finds a group by its number, and the list keeps groups in first-seen
        // order. The SQL orders by RowNumber, so group rows arrive in page order. Summary rows
        // carry RowNumber int.MaxValue, come last, and attach to groups already created.
        Dictionary<long, FlowSearchResult.FlowSearchResultLazyGroupBy> dict = [];
        List<FlowSearchResult.FlowSearchResultLazyGroupBy> list = [];

        foreach (var row in flowSearchResultGroupByValues)
        {
            FlowSearchResult.FlowSearchResultLazyGroupBy lazyGroupBy;

            // The group row and its summary rows share the same group number.
            if (dict.ContainsKey(row.GroupNumber))
            {
                lazyGroupBy = dict[row.GroupNumber];
            }
            else
            {
                lazyGroupBy = new()
                {
                    Events = [],
                    Values = [],
                    GroupSummaries = [],
                    GroupNumber = row.GroupNumber
                };
                list.Add(lazyGroupBy);
                dict.Add(row.GroupNumber, lazyGroupBy);
            }

            // A RowNumber below int.MaxValue marks a group row; int.MaxValue marks a
            // column-summary row.
            if (row.RowNumber < int.MaxValue)
            {
                #region GroupBy row

                // Nullable fields are copied only when present, so a NULL in another row for the
                // same group never clears a value already set.
                if (row.NumberOfEvents.HasValue)
                {
                    lazyGroupBy.NumberOfEvents = row.NumberOfEvents.Value;
                }

                if (row.FirstLogDateTime.HasValue)
                {
                    lazyGroupBy.FirstLogDateTime = row.FirstLogDateTime.Value;
                }

                if (row.LastLogDateTime.HasValue)
                {
                    lazyGroupBy.LastLogDateTime = row.LastLogDateTime.Value;
                }

                if (row.LogStatusCodeType.HasValue)
                {
                    lazyGroupBy.LogStatusCodeType = row.LogStatusCodeType.Value;
                }

                // Group values are read in order and stop at the first null. Example: Value0 'A',
                // Value1 null, Value2 'C' gives ['A'] only. At most four values are read.
                if (row.Value0 is not null)
                {
                    lazyGroupBy.Values.Add(row.Value0);

                    if (row.Value1 is not null)
                    {
                        lazyGroupBy.Values.Add(row.Value1);

                        if (row.Value2 is not null)
                        {
                            lazyGroupBy.Values.Add(row.Value2);

                            if (row.Value3 is not null)
                            {
                                lazyGroupBy.Values.Add(row.Value3);
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Group

                // A summary row is used only when both ColumnNumber and ColumnAmount are present;
                // other rows are ignored. One summary per ColumnNumber is kept, created when its
                // first row arrives.
                if (row.ColumnNumber is not null)
                {
                    if (row.ColumnAmount is not null)
                    {
                        var existingSummary = lazyGroupBy.GroupSummaries.FirstOrDefault(s => s.ColumnNumber == row.ColumnNumber.Value);

                        if (existingSummary is null)
                        {
                            existingSummary = new()
                            {
                                ColumnNumber = row.ColumnNumber.Value,
                                UniqueValues = []
                            };
                            lazyGroupBy.GroupSummaries.Add(existingSummary);
                        }

                        // A row with a value adds (value, ColumnAmount) and raises the total to at
                        // least the number of listed values. A row without a value carries the
                        // column's distinct count and sets the total. Example: 30 distinct values
                        // give 25 value rows and one total row of 30, and the total ends at 30 in
                        // any arrival order, since Math.Max keeps 30 once it is set. With a single
                        // distinct value no total row is sent, and the total becomes 1.
                        if (row.ColumnValue is not null)
                        {
                            existingSummary.UniqueValues.Add((row.ColumnValue, row.ColumnAmount.Value));
                            existingSummary.TotalNumberOfUniqueValues = Math.Max(existingSummary.TotalNumberOfUniqueValues, existingSummary.UniqueValues.Count());
                        }
                        else
                        {
                            existingSummary.TotalNumberOfUniqueValues = row.ColumnAmount.Value;
                        }
                    }
                }

                #endregion
            }
        }

        return list;
    }

    /// <summary>
    /// Uses CreateConnection directly, without the suppressed scope and non-enlisted connection
    /// used by the grouped queries. Dapper opens the connection itself if it is closed.
    /// </summary>
    private async Task<List<FlowSearchResult.FlowSearchCountLogDatabase>> RawQuery_CountAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
    {
        using var connection = CreateConnection();
        return (await connection.QueryAsync<FlowSearchResult.FlowSearchCountLogDatabase>(
                SearchCommand(sql, p, cancellationToken))
            .ConfigureAwait(false)).AsList();
    }

    private async Task<List<FlowSearchResult.FlowSearchCountLogDatabaseGroupBy>> RawQuery_CountGroupAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
    {
        // Runs the grouped count on a connection outside any ambient transaction (as RawQuery_LazyGroupByAsync does).
        using var transScope = new TransactionScope(
            TransactionScopeOption.Suppress,
            TimeSpan.Zero,
            TransactionScopeAsyncFlowOption.Enabled);
        using var connection = await GetSqlConnectionWithoutEnlistmentAsync(cancellationToken).ConfigureAwait(false);

        // The rows are materialized with AsList before Complete, so every row is read inside the
        // suppressed scope.
        var result = (await connection.QueryAsync<FlowSearchResult.FlowSearchCountLogDatabaseGroupBy>(
                SearchCommand(sql, p, cancellationToken))
            .ConfigureAwait(false)).AsList();
        transScope.Complete();
        return result;
    }

    /// <summary>
    /// Dedicated, explicitly opened <see cref="SqlConnection"/> that never participates in an ambient
    /// <c>System.Transactions.TransactionScope</c> (<c>SqlConnectionStringBuilder.Enlist = false</c>).
    /// </summary>
    private async Task<DbConnection> GetSqlConnectionWithoutEnlistmentAsync(CancellationToken cancellationToken)
    {
        // In this branch the connection is returned as CreateConnection gives it. This method
        // neither opens it nor sets Enlist.
        if (string.IsNullOrEmpty(connectionString))
        {
            // Without a connection string fall back to the default connection.
            return CreateConnection();
        }

        // Enlist = false keeps the connection out of any ambient transaction even when no
        // suppressing scope is active. All other connection-string settings are kept.
        SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString) { Enlist = false };

        SqlConnection databaseConnection = new(connectionStringBuilder.ConnectionString);
        // If OpenAsync fails or is cancelled, the connection is disposed before the exception is
        // rethrown. On success the caller owns the open connection and must dispose it.
        try
        {
            await databaseConnection.OpenAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            await databaseConnection.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        return databaseConnection;
    }

    /// <summary>
    /// Returns an empty string unless both GroupBy and PostGroupFilterGroups are non-empty. Only
    /// then does the helper build the filters, receiving parameters so it can register its own.
    /// innerTableName is the table those filters reference: the default for the CTE path, and
    /// #SearchResult_Inner for the lazy path.
    /// </summary>
    private string GetPostGroupFilters(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase, List<string> parameters, string innerTableName = "[SearchResult_Inner]")
    {
        string postGroupFilters = string.Empty;

        if (searchParameters.GroupBy is not null && searchParameters.GroupBy.Count > 0 &&
            searchParameters.PostGroupFilterGroups is not null && searchParameters.PostGroupFilterGroups.Count > 0)
        {
            postGroupFilters = helper.GetPostGroupFilters(searchParameters,
                logDatabase, parameters, innerTableName);
        }

        return postGroupFilters;
    }

    /// <summary>
    /// Builds the SELECT for one log database: the column list, the FROM with its event,
    /// search-field, comment and optional message-type joins, and a WHERE that always starts with
    /// the date range, so every later filter can begin with AND. Callers run it once per log
    /// database against the same parametersRaw and parameters, so each call adds the same names
    /// with the same values. The database id is written into the SQL as a literal [LogDatabaseId]
    /// column, which keeps rows from different databases apart after the callers' UNION.
    /// </summary>
    private static StringBuilder GetFlowSearchWhereFilter(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase, List<string> parameters, DynamicParameters parametersRaw, bool isCount, out bool includeMessageTypeName, List<string> overrideEventDetailColumns = null, bool useDistinct = true)
    {
        StringBuilder sb = new();
        // Called first so includeMessageTypeName is known before the column lists are built. The
        // join text itself is appended later, after the search-field and comment joins.
        string joinMessageTypeName = helper.JoinMessageTypeName(searchParameters, out includeMessageTypeName);

        if (!isCount)
        {
            // The override list is copied with a spread, so adding MessageTypeName below never
            // changes the caller's list. BuildLazyGroupBySql passes the same list for every
            // database, and without the copy it would gain the column once per database.
            List<string> eventDetailsColumns = overrideEventDetailColumns is not null ? [.. overrideEventDetailColumns] : [
                "EventId", "LogDateTime", "SequenceNo", "AgentSourceId", "EventNumber", "LogText", "LogStatusId", "IsDeleted",
                "ServiceInstanceActivityId", "ServiceInstanceSequenceNo", "ProcessingMachineName", "ProcessName", "ProcessingModuleName", "ProcessingModuleType", "ProcessingTime", "ApplicationInterchangeId", "LocalInterchangeId",
                "EndPointURI", "EndPointName", "EndPointDirection", "EndPointId", "EventDirection", "MessageGuid", "NumberOfMessageBodies", "MessageTypeId", "OriginalMessageTypeName",
                "Size", 
                "ProcessingState", "ProcessingUser"
            ];

            if (includeMessageTypeName)
            {
                eventDetailsColumns.Add("MessageTypeName");
            }

            // DISTINCT is added only when useDistinct is set. The lazy path sets it only when the
            // helper reports row-multiplying joins.
            sb.Append($"SELECT {(useDistinct ? "DISTINCT " : "")}{logDatabase.LogDatabaseId} AS [LogDatabaseId]");
            string addGroupFilters = helper.AddGroupFilters(searchParameters, eventDetailsColumns);
            if (!string.IsNullOrEmpty(addGroupFilters))
            {
                sb.Append(",");
                sb.Append(addGroupFilters);
            }
        }
        else
        {
            // The count branch puts the helper's columns first and LogDatabaseId last, the reverse
            // of the detail branch. Every branch of one count union uses this same order.
            var countColumns = new List<string>() { "EventId", "LogDateTime", "SequenceNo" };
            if (includeMessageTypeName) { countColumns.Add("MessageTypeName"); }

            sb.Append("SELECT ");
            string groupFilters = helper.AddGroupFilters(searchParameters, countColumns);
            if (!string.IsNullOrEmpty(groupFilters))
            {
                sb.Append(groupFilters);
                sb.Append(",");
            }

            sb.Append($"{logDatabase.LogDatabaseId} AS [LogDatabaseId]");
        }

        // GetLogDatabase_Events receives the alias E, which every join and filter below refers to
        // as [E].
        sb.Append($" FROM {helper.GetLogDatabase_Events(logDatabase, "E")}");
        sb.Append(helper.JoinSearchFields(logDatabase, searchParameters));
        sb.Append(helper.JoinEventComment(logDatabase, searchParameters));
        sb.Append(joinMessageTypeName);

        #region where joins
        // Transport contract tables are joined only when a contract filter is given. TC matches
        // only when the event's endpoint and message type both link to the same transport
        // contract.
        if (searchParameters.TransportContracts is not null && searchParameters.TransportContracts.Count > 0)
        {
            sb.Append(@"
LEFT JOIN [EndpointsInTransportContracts] AS [EPITC] WITH (NOLOCK) ON EPITC.[EndPointId] = [E].[EndPointId]
LEFT JOIN [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK) ON MTITC.[MessageTypeId] = [E].[MessageTypeId]
LEFT JOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON TC.[TransportContractId] = EPITC.[TransportContractId] AND TC.[TransportContractId] = MTITC.[TransportContractId]");
        }
        #endregion

        #region Filters
        // The range uses @logDateTimeFrom and the widened @logDateTimeTo from
        // DefaultLogDateTimeParameters, and BETWEEN includes both ends.
        sb.Append("\r\nWHERE [E].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");

        // Local Interchange Id – scoping filter applied on the log-database row (no extra join needed).
        if (searchParameters.LocalInterchangeId.HasValue)
        {
            sb.Append(" AND [E].[LocalInterchangeId] = @localInterchangeId");
            parametersRaw.Add("@localInterchangeId", searchParameters.LocalInterchangeId.Value);
        }

        if (searchParameters.GroupBy is not null)
        {
            foreach (var group in searchParameters.GroupBy)
            {
                sb.Append(helper.ExcludeNullValues(group));
            }
        }

        if ((searchParameters.TransportContracts is not null && searchParameters.TransportContracts.Count > 0))
        {
            // Entries without an id are dropped before the table-valued parameter is built. If
            // none has an id, the table is empty and IN over it matches no row, so the search
            // returns nothing.
            sb.Append(" AND [TC].[TransportContractId] IN (SELECT [Id] FROM @transportContractIds)");

            IdArrayTableType.AddIdTableValuedParameter(parametersRaw, searchParameters.TransportContracts.Where(tc => tc.TransportContractId.HasValue).Select(tc => tc.TransportContractId.Value).ToList(), "transportContractIds");
        }

        if ((searchParameters.EndPoints is not null && searchParameters.EndPoints.Count > 0))
        {
            sb.Append(" AND [E].[EndPointId] IN (SELECT [Id] FROM @endPointIds)");

            IdArrayTableType.AddIdTableValuedParameter(parametersRaw, searchParameters.EndPoints.Where(ep => ep.EndPointId.HasValue).Select(ep => ep.EndPointId.Value).ToList(), "endPointIds");
        }

        if ((searchParameters.MessageTypes is not null && searchParameters.MessageTypes.Count > 0))
        {
            sb.Append(" AND [E].[MessageTypeId] IN (SELECT [Id] FROM @messageTypeIds)");

            IdArrayTableType.AddIdTableValuedParameter(parametersRaw, searchParameters.MessageTypes.Where(mt => mt.MessageTypeId.HasValue).Select(mt => mt.MessageTypeId.Value).ToList(), "messageTypeIds");
        }

        if ((searchParameters.LogAgents is not null && searchParameters.LogAgents.Count > 0))
        {
            // Agent sources use the long-valued table type, which is read through its [Value]
            // column rather than [Id].
            sb.Append(" AND [E].[AgentSourceId] IN (SELECT [Value] FROM @agentSourceIds)");

            LongArrayTableType.AddLongTableValuedParameter(parametersRaw, searchParameters.LogAgents.Select(la => la.LogAgentValueId).ToList(), "agentSourceIds");
        }

        // Services — only include events whose (EndPointId, MessageTypeId) belongs
        // to one of the specified services.
        AppendOnlyServiceIdsByTransportContract(sb, parametersRaw, searchParameters.OnlyServiceIdsByTransportContract);

        // The helper's field filters come last and receive parameters, where they can register
        // names that callers add through AddParameters before execution.
        sb.Append(helper.AddWhereClauseFilters(searchParameters, logDatabase, parameters));
        #endregion

        return sb;
    }

    /// <summary>
    /// Restricts Event rows to (EndPoint, MessageType) tuples that participate in at least one of the
    /// listed Services (via their TransportContracts). Returns silently when <paramref name="serviceIds"/>
    /// is empty so the default behaviour is unchanged.
    /// </summary>
    public static void AppendOnlyServiceIdsByTransportContract(StringBuilder sql, DynamicParameters parametersRaw, List<int> serviceIds)
    {
        if (serviceIds == null || serviceIds.Count == 0)
        {
            return;
        }

        // The fragment starts with AND, so it must follow a WHERE, and its EXISTS refers to the
        // outer alias [E]. Each listed service id is matched against OTC.[ServiceId] of a
        // non-deleted service.
        sql.Append(@"
AND EXISTS (SELECT 1 FROM [EndPointsInTransportContracts] AS [OEPITC] WITH (NOLOCK)
    JOIN [MessageTypesInTransportContracts] AS [OMTITC] WITH (NOLOCK) ON OMTITC.[TransportContractId] = OEPITC.[TransportContractId]
    JOIN [TransportContracts] AS [OTC] WITH (NOLOCK) ON OTC.[TransportContractId] = OEPITC.[TransportContractId]
    JOIN [Services] AS [OS] WITH (NOLOCK) ON OS.[ServiceId] = OTC.[ServiceId] AND OS.[IsDeleted] = 0
    WHERE OEPITC.[EndPointId] = [E].[EndPointId] AND OMTITC.[MessageTypeId] = [E].[MessageTypeId]
    AND OTC.[ServiceId] IN (SELECT [Id] FROM @onlyServiceIdsByTransportContract))");

        IdArrayTableType.AddIdTableValuedParameter(parametersRaw, serviceIds, "onlyServiceIdsByTransportContract");
    }

    /// <summary>
    /// Counts groups and grouped events per log database and overall in one query. A null or empty
    /// LogDatabases list returns zeros at once. The SQL returns one row per database with matches,
    /// plus one total row marked with LogDatabaseId -1, which supplies the top-level totals.
    /// </summary>
    public async Task<FlowSearchResult.FlowSearchCountGroupBy> FlowSearchCount_GroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
        {
            return new FlowSearchResult.FlowSearchCountGroupBy()
            {
                TotalNumberOfItemsAvailable = 0,
                SearchCountInLogDatabases = []
            };
        }

        FlowSearchResult.FlowSearchCountGroupBy result = new();
        DynamicParameters parametersRaw = DefaultLogDateTimeParameters(searchParameters);
        List<string> parameters = [];
        FlowSearchHelper helper = new(connectionString, currentUser);

        int count = 0;
        string logDatabasesSql = string.Empty;
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            // Builds the same per-database union as FlowSearchCountAsync, using the narrow count
            // columns.
            var sb = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, parametersRaw, isCount: true, out bool includeMessageTypeName, null, useDistinct: true);

            if (count == 0)
            {
                logDatabasesSql = $"({sb})\r\n";
            }
            else
            {
                logDatabasesSql = $"{logDatabasesSql}UNION\r\n({sb})";
            }

            count++;
        }

        #region Grouped
        // Unlike FlowSearchCountAsync, the grouped SQL is used whatever text GetGroupBy returns.
        var groupBy = helper.GetGroupBy(searchParameters, false, out _, out _);
        string postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, parameters);
        string postGroupValues = helper.GetPostGroupValues(searchParameters, false);

        string groupCounths = string.Empty;
        // 0 to 0 disables the group size filter. Otherwise [DatabasesWithResults] keeps only rows
        // of groups whose highest GroupRowNumber lies between From and To.
        if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
        {
            groupCounths = $"((SELECT MAX([SR].[GroupRowNumber]) FROM [SearchResult] [SR] WHERE [SR].[GroupNumber] = [E].[GroupNumber]) BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To})";
            groupCounths = $"WHERE {groupCounths}";
        }

        // The text appended below starts with a comma, so it continues the WITH list opened by the
        // StandardGroupedSelect SQL and reads that list's [SearchResult] set.
        string sql = helper.StandardGroupedSelect(groupBy, postGroupValues, postGroupFilters, null, "[SR].*", logDatabasesSql);

        /*
         * Group by databases with number of results. 
         * COUNT_BIG(DISTINCT [EventId]) should be evaluated as remove duplicated from each group by within a DB only, 
         * not between different log databases where eventID could occur in multiple databases. 
         */
        sql += $@"
,[DatabasesWithResults] AS (
    SELECT
        COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
        [GroupNumber],
        [LogDatabaseId]
    FROM [SearchResult] E
    {groupCounths}
    GROUP BY [LogDatabaseId], [GroupNumber]
)

-- Amount grouped by DB
SELECT
	COUNT_BIG(1) AS [TotalNumberOfGroupsAvailable],
    -- distinct by EventId (worse performance)
    -- (SELECT COUNT_BIG(DISTINCT E.[EventId]) FROM [SearchResult] E WHERE (E.LogDatabaseId=B.LogDatabaseId)) AS [TotalNumberOfItemsAvailable],
    SUM([TotalNumberOfItemsAvailable]) [TotalNumberOfItemsAvailable],
    MAX([TotalNumberOfItemsAvailable]) [MaxNumberOfItemsPerGroup],
    MIN([TotalNumberOfItemsAvailable]) [MinNumberOfItemsPerGroup],
	[LogDatabaseId]
FROM [DatabasesWithResults]
WHERE [TotalNumberOfItemsAvailable]>0
GROUP BY [LogDatabaseId]

UNION

-- Total amounts
SELECT
	COUNT_BIG(DISTINCT [GroupNumber]) AS [TotalNumberOfGroupsAvailable],
    -- distinct by EventId (worse performance)
    -- (SELECT COUNT_BIG(DISTINCT [EventId]) FROM [SearchResult] {groupCounths}) AS [TotalNumberOfItemsAvailable],
    ISNULL(SUM([TotalNumberOfItemsAvailable]),0) [TotalNumberOfItemsAvailable],
    ISNULL(MAX([TotalNumberOfItemsAvailable]),0) [MaxNumberOfItemsPerGroup],
    ISNULL(MIN([TotalNumberOfItemsAvailable]),0) [MinNumberOfItemsPerGroup],
	-1 AS [LogDatabaseId]
FROM [DatabasesWithResults]
WHERE [TotalNumberOfItemsAvailable]>0";
        #endregion

        try
        {
            #region SQL
            AddParameters(parametersRaw, parameters);
            var groupedResult = await RawQuery_CountGroupAsync(sql, parametersRaw, cancellationToken).ConfigureAwait(false);

            result.SearchCountInLogDatabases = groupedResult.Where(db => db.LogDatabaseId != -1).ToList();
            // The total branch aggregates without GROUP BY, so it yields exactly one row even when
            // no group matched, and ISNULL then turns its values into 0; Single finds that row.
            // Example: group 7 has 3 events in db 1 and 2 in db 2. Db 1 gets 1 group, 3 items, max
            // 3, min 3, and db 2 gets 1, 2, 2, 2. The total row gets 1 group (distinct
            // GroupNumber), 5 items, max 3, min 2.
            var lastAndFinal = groupedResult.Single(db => db.LogDatabaseId == -1);
            result.TotalNumberOfItemsAvailable = lastAndFinal.TotalNumberOfItemsAvailable;
            result.TotalNumberOfGroupsAvailable = lastAndFinal.TotalNumberOfGroupsAvailable;
            result.MaxNumberOfItemsPerGroup = lastAndFinal.MaxNumberOfItemsPerGroup;
            result.MinNumberOfItemsPerGroup = lastAndFinal.MinNumberOfItemsPerGroup;
            #endregion
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{sql}\r\n'", searchParameters.From, searchParameters.To, sql);

            throw;
#pragma warning restore S3904 
        }

        return result;
    }

    // --- LazyGroupBy ---

    /// <summary>
    /// LazyGroupBy: reads matching events once into #SearchResult_Inner and returns one row per group
    /// of the current page, followed by the group-summary rows with `RowNumber = int.MaxValue`.
    /// </summary>
    public async Task<List<FlowSearchResult.FlowSearchResultLazyGroupBy>> FlowSearch_LazyGroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The SQL is built outside the try, so an exception while building it is not logged here.
        string sql = BuildLazyGroupBySql(searchParameters, out DynamicParameters p, out List<string> parameters);
        try
        {
            AddParameters(p, parameters);
            return await RawQuery_LazyGroupByAsync(sql, p, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{sql}\r\n'");

            throw;
#pragma warning restore S3904 
        }
    }

    /// <summary>
    /// Builds the LazyGroupBy T-SQL. The matching events are read once into #SearchResult_Inner, the
    /// groups are counted and paged into #PageRows, and #PageGroups (the group numbers of the page)
    /// limits the optional group-summary query to the groups actually shown.
    /// </summary>
    private string BuildLazyGroupBySql(SearchParameters searchParameters, out DynamicParameters p, out List<string> parameters)
    {
        FlowSearchHelper helper = new(connectionString, currentUser);

        p = DefaultLogDateTimeParameters(searchParameters);
        parameters = [];

        // Page numbers start at 1. Example: NumberOfItems 20 and Page 3 give start 41 and end 60,
        // which are bound as @start and @end against the groups' RowNumber.
        int start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        int end = start - 1 + searchParameters.NumberOfItems;

        // The summary needs both the DisplayGroupSummary flag and at least one column. Otherwise
        // the summary SQL parts stay empty and only the #PageRows rows are returned.
        bool displayGroupSummary = searchParameters.DisplayGroupSummary
            && searchParameters.Columns != null
            && searchParameters.Columns.Count() > 0;
        string groupSummaryQuery = string.Empty;
        string groupSummarySelect = string.Empty;
        string groupSummaryNullColumns = string.Empty;
        List<string> columnsInGroupSummary = [];
        if (displayGroupSummary)
        {
            DisplayGroupSummary(searchParameters, helper, out columnsInGroupSummary, out groupSummaryQuery, out groupSummarySelect);
            // These three NULL columns pad the #PageRows branch to the width of the summary rows
            // in the final UNION.
            groupSummaryNullColumns = ",NULL AS [ColumnNumber],NULL AS [ColumnValue],NULL AS [ColumnAmount]";
        }

        // Minimal staged columns: EventId for the index and the summary, LogDateTime for first and
        // last dates, and AgentSourceId with LogStatusId for the status-code join.
        List<string> columnsInEventDetailsList =
        [
            "EventId", "LogDateTime", "SequenceNo", "AgentSourceId", "LogStatusId"
        ];

        // Make sure group-summary source columns (e.g. [EndPointId]) are present in the
        // event-detail staging table (#SearchResult_Inner) so they can be referenced
        // from the post-group stage below.
        foreach (string colName in columnsInGroupSummary)
        {
            // Summary column names may arrive bracketed, such as [EndPointId]. The bare name is
            // compared, so a column already listed is not added twice.
            string bareName = colName?.Trim('[', ']');
            if (!string.IsNullOrEmpty(bareName) && !columnsInEventDetailsList.Contains(bareName))
            {
                columnsInEventDetailsList.Add(bareName);
            }
        }

        // When the helper reports row-multiplying joins, the per-database SELECTs use DISTINCT and
        // groups count distinct EventIds. Otherwise the plain COUNT_BIG(*) is used.
        bool hasGroupBy = helper.HasRowMultiplyingJoins(searchParameters);
        string groupCountAgg = hasGroupBy ? "COUNT_BIG(DISTINCT [EventId])" : "COUNT_BIG(*)";

        int count = 0;
        string logDatabasesSql = string.Empty;
        bool includeMessageTypeName = false;
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            StringBuilder sb = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, p, isCount: false, out includeMessageTypeName, columnsInEventDetailsList, hasGroupBy);
            if (count == 0)
            {
                logDatabasesSql = $"({sb})\r\n";
            }
            else
            {
                logDatabasesSql = $"{logDatabasesSql}UNION\r\n({sb})";
            }
            count++;
        }

        // pageGroupBy is the group column list selected into #PageRows. When the summary is shown,
        // its column count must equal the number of GroupBy entries, because the summary branch
        // pads one NULL Value column per entry.
        var groupBy = helper.GetGroupBy(searchParameters, true, out string pageGroupBy, out _, true);
        string postGroupValues = helper.GetPostGroupValues(searchParameters, isLazyGroupBy: true);
        string postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, parameters, "#SearchResult_Inner");
        // The sort order only feeds the helper's post-group setup. The page numbering below always
        // orders groups by date descending.
        string sortOrderString = GetSortOrderString(searchParameters);

        string groupCounths = string.Empty;
        if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
        {
            // This filter applies to the NumberOfEvents of each [SearchResult] row before those
            // rows are summed into [SearchResultsRow].
            groupCounths = $"WHERE NumberOfEvents BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To}";
        }

        // The helper returns the CTE, FROM, JOIN and group-number fragments used in the template.
        // innerGroupNumber must yield the [GroupNumber_Inner] column named by the index and the
        // GROUP BY, and the FROM or JOIN fragment must provide the alias SR.
        helper.StandardGroupedPostGroupFilter_Temp(postGroupFilters, groupBy, sortOrderString,
            out string postGroupCte, out string postGroupFrom, out string postGroupJoin, out string innerGroupNumber, out string groupNumberSelect, out _);

        var extraSelectColumns = new List<string>();
        // Substring checks on the groupBy text add a column the later SQL needs only when the
        // group-by does not already select it. This avoids a duplicate column name, which SELECT
        // INTO rejects.
        if (!groupBy.Contains("[EventId]")) { extraSelectColumns.Add("[EventId]"); }
        if (!groupBy.Contains("[LogDateTime]")) { extraSelectColumns.Add("[LogDateTime]"); }
        if (!groupBy.Contains("[AgentSourceId]")) { extraSelectColumns.Add("[AgentSourceId]"); }
        if (!groupBy.Contains("[LogStatusId]")) { extraSelectColumns.Add("[LogStatusId]"); }

        // Required by groups summary
        if (displayGroupSummary)
        {
            // Summary source columns are staged too, each one only once.
            foreach (string colName in columnsInGroupSummary)
            {
                if (!groupBy.Contains(colName) && !extraSelectColumns.Any(s => s == colName))
                {
                    extraSelectColumns.Add(colName);
                }
            }
        }

        // The leading comma is added only when there are columns, so an empty list leaves the
        // SELECT valid.
        string extraCols = extraSelectColumns.Count > 0 ? "," + string.Join(",", extraSelectColumns) : "";

        p.Add("@start", start);
        p.Add("@end", end);

        // Groups are paged on the header timestamp: the first event of each group, or the last one
        // when GroupHeaderLastEvent is set.
        return $@"SELECT
        [LogDatabaseId],
        {groupBy}
        {postGroupValues}
        {extraCols}
        {innerGroupNumber}
    INTO #SearchResult_Inner
    FROM ({logDatabasesSql}) AS [SRLogs];
CREATE CLUSTERED INDEX [IX_SearchResult_Inner] ON #SearchResult_Inner ([GroupNumber_Inner],[EventId]);

;WITH [LSCodes] AS (
	SELECT
		LSC.[LogStatus]
		,LSC.[LogStatusCodeType]
		,LS.[LogAgentValueId]
	FROM [LogStatusCodes] LSC WITH (NOLOCK)
	JOIN [LogAgentSources] LS WITH (NOLOCK) ON (LS.[LogAgentSourceId]=LSC.[LogAgentSourceId])
)
{postGroupCte}
,[SearchResult] AS (
    SELECT
		MIN([LogDateTime]) AS [FirstLogDateTime]
		,MAX([LogDateTime]) AS [LastLogDateTime]
		{groupNumberSelect}
		,{groupCountAgg} AS [NumberOfEvents]
        ,{groupBy}
        ,MAX(CASE
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]<0) THEN 4 -- 4 = error
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]>0) THEN 1 -- 1 = info
            ELSE LSC.[LogStatusCodeType] END) AS LogStatusCodeType
    {postGroupFrom}
    LEFT JOIN [LSCodes] LSC ON (LSC.[LogAgentValueId]=SR.[AgentSourceId] AND LSC.[LogStatus]=SR.[LogStatusId])
    {postGroupJoin}
    GROUP BY [SR].[GroupNumber_Inner], {groupBy}
)
,[SearchResultsRow] AS (
    SELECT
        [GroupNumber]
        ,{groupBy}
        ,SUM([NumberOfEvents]) AS [NumberOfEvents]
        ,MIN([FirstLogDateTime]) AS [FirstLogDateTime]
        ,MAX([LastLogDateTime]) AS [LastLogDateTime]
        ,ROW_NUMBER() OVER (ORDER BY {(searchParameters.GroupHeaderLastEvent ? "MAX([LastLogDateTime])" : "MIN([FirstLogDateTime])")} DESC) AS [RowNumber]
        ,[LogStatusCodeType]
    FROM [SearchResult]
    {groupCounths}
    GROUP BY [GroupNumber], {groupBy}, [LogStatusCodeType]
)
SELECT
    [GroupNumber]
    ,[RowNumber]
    ,{pageGroupBy}
    ,[NumberOfEvents]
    ,[FirstLogDateTime]
    ,[LastLogDateTime]
    ,[LogStatusCodeType]
INTO #PageRows
FROM [SearchResultsRow]
WHERE [RowNumber] BETWEEN @start AND @end;

-- Only the current page's groups feed the (expensive) group-summary column joins.
SELECT DISTINCT [GroupNumber] INTO #PageGroups FROM #PageRows;
CREATE CLUSTERED INDEX [IX_PageGroups] ON #PageGroups ([GroupNumber]);

{groupSummaryQuery}
(
    -- NULL summary placeholders live here (not in #PageRows) so the UNION below types them from the
    -- summary branch — an untyped NULL materialized via SELECT INTO would default to INT and break the
    -- UNION with NVARCHAR column values.
    SELECT *{groupSummaryNullColumns}
    FROM #PageRows
)
{groupSummarySelect}
ORDER BY [RowNumber]
";
    }

    #region GroupSummary

    /// <summary>
    /// Builds the SQL for per-group column summaries. For each displayed column it produces an
    /// expression giving the value per event, the joins that expression needs, and the columns
    /// #SearchResult_Inner must stage. groupSummaryQuery defines the CTE chain ending in
    /// [UniqueValuesInColumns]. groupSummarySelect is the UNION branch that turns that chain into
    /// rows with RowNumber int.MaxValue, which FoldLazyGroupByRows reads as summaries.
    /// </summary>
    private void DisplayGroupSummary(SearchParameters searchParameters, FlowSearchHelper helper,
        out List<string> groupSummaryColumns, out string groupSummaryQuery, out string groupSummarySelect)
    {
        // Collects the LEFT JOIN texts in the order they must appear. The sets and flags below
        // make sure each table and alias is joined only once.
        List<string> join = [];

        List<string> dynGroupSummaryColumns = [];
        List<string> dynGroupSummaryVarColumns = [];
        List<string> dynGroupSummaryRankColumns = [];
        HashSet<string> joinEventDetails = [];

        HashSet<int> joinIntoSearchFieldValues = [];
        bool joinIntoCommentTable = false;
        bool joinEventDetailMessageTypeTable = false;

        // Incremented for every column, including those the helper returns no expression for, so
        // Column{n} always matches the column's 1-based position in Columns.
        int columnCounter = 0;
        int messageTypeNameEventDetailId = helper.GetMessageTypeNameEventDetailId();

        #region Columns
        List<string> dynCaseForDatabase = [];
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            // Each entry is a format template. Example with databases 1 and 2 and search field 9:
            // formatting with (SFV, 9, [Value]) gives (CASE WHEN ([E].[LogDatabaseId]=1) THEN
            // [SFV_1_9].[Value] WHEN ([E].[LogDatabaseId]=2) THEN [SFV_2_9].[Value] END). Every
            // log database needs a LogDatabaseId value here.
            dynCaseForDatabase.Add($"WHEN ([E].[LogDatabaseId]={logDatabase.LogDatabaseId!.Value}) " + "THEN [{0}_" + logDatabase.LogDatabaseId.Value + "_{1}].{2}");
        }

        string dynCaseForDatabaseColumn = "(CASE " + string.Join("\n", dynCaseForDatabase) + " END)";
        HashSet<RepositoryTypes> joinedRepositories = [];
        bool joinedSearchFieldValues = false;
        // Repository joins keyed by type. System joins through SE, Integration through
        // TC.[ServiceId], and Service, Integration and System all rely on the TC derived table
        // added when such a column is met.
        Dictionary<RepositoryTypes, string> joinRepositoryInformation = new()
        {
            { RepositoryTypes.Service, "LEFT JOIN [Services] SE WITH (NOLOCK) ON (SE.[ServiceId]=TC.[ServiceId] AND SE.[IsDeleted]=0)" },
            { RepositoryTypes.Integration, "LEFT JOIN [ServicesInIntegrations] SI WITH (NOLOCK) ON (SI.[ServiceId]=TC.[ServiceId])\r\nLEFT JOIN [Integrations] I WITH (NOLOCK) ON (I.[IntegrationId]=SI.[IntegrationId] AND I.[IsDeleted]=0)" },
            { RepositoryTypes.System, "LEFT JOIN [Systems] SY WITH (NOLOCK) ON (SY.[SystemId]=SE.[SystemId] AND SY.[IsDeleted]=0)" },
            { RepositoryTypes.EndPoint, "LEFT JOIN [EndPoints] EP WITH (NOLOCK) ON (EP.[EndPointId]=[E].[EndPointId])" },
            { RepositoryTypes.MessageType, "LEFT JOIN [MessageTypes] MTN WITH (NOLOCK) ON (MTN.[MessageTypeId]=[E].[MessageTypeId])" }
        };

        #region EventId/LogDatabaseId
        foreach (var column in searchParameters.Columns)
        {
            columnCounter++;

            string columnRow = helper.CreateColumnSqlVar(column, true);

            if (columnRow is not null)
            {
                // Each kept column adds a (number, value, rank) tuple to the CROSS APPLY VALUES
                // list, which unpivots the per-event column values into rows.
                dynGroupSummaryColumns.Add($"({columnCounter}, E.[Column{columnCounter}], E.[ColumnRowNumber{columnCounter}])");

                // Columns
                if (column.DisplayFieldType == DisplayFieldType.SearchField)
                {
                    // Search field values come from the per-database SFV joins added after the
                    // column loop. The field id is collected so each field is joined once per
                    // database, and the helper's join alias must match [SFV_<db>_<field>].
                    columnRow = string.Format(dynCaseForDatabaseColumn, "SFV", column.SearchField.SearchFieldId!.Value, "[Value]");
                    columnRow = FlowSearchHelper.CollateSearchFieldValue(columnRow);

                    joinIntoSearchFieldValues.Add(column.SearchField.SearchFieldId!.Value);
                }

                else if (column.DisplayFieldType == DisplayFieldType.Comment)
                {
                    // Comments use field slot 1, matching the EC_<db>_1 alias of the comment join
                    // added for each database.
                    columnRow = string.Format(dynCaseForDatabaseColumn, "EC", 1, helper.CreateColumnSqlVar(column, false));
                    joinIntoCommentTable = true;
                }
                else if (column.DisplayFieldType == DisplayFieldType.Repository)
                {
                    string repositoryName = column.Repository.Name;

                    // Check if TransportContract is joined as well and is required
                    if (repositoryName is "Integration" or "Service" or "System")
                    {
                        // The TC derived table maps (EndPointId, MessageTypeId) to ServiceId and
                        // is joined only once. Both event columns it joins on are staged.
                        if (!joinedSearchFieldValues)
                        {
                            joinedSearchFieldValues = true;
                            joinEventDetails.Add("[EndPointId]");
                            joinEventDetails.Add("[MessageTypeId]");
                            join.Add(@"LEFT JOIN (
    SELECT DISTINCT EPITC.[EndPointId], MTITC.[MessageTypeId], TC.[ServiceId]
    FROM [EndPointsInTransportContracts] EPITC WITH (NOLOCK)
    JOIN [MessageTypesInTransportContracts] MTITC WITH (NOLOCK) ON (MTITC.[TransportContractId]=EPITC.[TransportContractId])
    JOIN [TransportContracts] TC WITH (NOLOCK) ON (TC.[TransportContractId]=EPITC.[TransportContractId])
) TC ON (TC.[EndPointId]=E.[EndPointId] AND TC.[MessageTypeId]=E.[MessageTypeId])");
                        }
                    }

                    // HashSet.Add returns false for a repository already joined, so each
                    // repository join and its alias are added at most once, however many columns
                    // use it.
                    if (repositoryName == "MessageType" && joinedRepositories.Add(RepositoryTypes.MessageType))
                    {
                        joinEventDetails.Add("[MessageTypeId]");
                        join.Add(joinRepositoryInformation[RepositoryTypes.MessageType]);
                    }
                    else if (repositoryName == "EndPoint" && joinedRepositories.Add(RepositoryTypes.EndPoint))
                    {
                        joinEventDetails.Add("[EndPointId]");
                        join.Add(joinRepositoryInformation[RepositoryTypes.EndPoint]);
                    }
                    else if (repositoryName == "Integration" && joinedRepositories.Add(RepositoryTypes.Integration))
                    {
                        join.Add(joinRepositoryInformation[RepositoryTypes.Integration]);

                        // Integration key does not exist in TransportContract, so Service is joined as well
                        if (joinedRepositories.Add(RepositoryTypes.Service))
                        {
                            join.Add(joinRepositoryInformation[RepositoryTypes.Service]);
                        }
                    }
                    else if (repositoryName == "Service" && joinedRepositories.Add(RepositoryTypes.Service))
                    {
                        join.Add(joinRepositoryInformation[RepositoryTypes.Service]);
                    }
                    else if (repositoryName == "System" && joinedRepositories.Add(RepositoryTypes.System))
                    {
                        // System key does not exist in TransportContract, so we need to join Service to be able to join on System
                        if (joinedRepositories.Add(RepositoryTypes.Service))
                        {
                            join.Add(joinRepositoryInformation[RepositoryTypes.Service]);
                        }

                        // The System join is listed after the Service join because it reads
                        // SE.[SystemId].
                        join.Add(joinRepositoryInformation[RepositoryTypes.System]);
                    }
                }
                else if (column.DisplayFieldType == DisplayFieldType.Eventfield)
                {
                    // Special condition for MessageTypeName. Is using a special could table.
                    if (column.EventDetail.EventDetailId == messageTypeNameEventDetailId)
                    {
                        // MessageTypeName is read from the MTN join added after the loop, which is
                        // keyed on the staged MessageTypeId.
                        joinEventDetailMessageTypeTable = true;

                        // Add base to the select
                        joinEventDetails.Add("[MessageTypeId]");
                    }
                    else
                    {
                        // Add base to the select
                        joinEventDetails.Add(helper.CreateColumnSqlVar(column, false));
                    }
                }

                // Repository names are converted to NVARCHAR(4000) and other values to
                // NVARCHAR(MAX). All of them get one collation, so values from different sources
                // land in the same typed column.
                string varType = column.DisplayFieldType == DisplayFieldType.Repository ?
                    "NVARCHAR(4000)" :
                    "NVARCHAR(MAX)";

                // Values are ranked per group so that only the first 25 distinct values of a column
                // are counted one by one; the number of distinct values is counted separately.
                dynGroupSummaryRankColumns.Add($"DENSE_RANK() OVER (PARTITION BY [E].[GroupNumber_Inner] ORDER BY {columnRow}) AS [ColumnRowNumber{columnCounter}]");
                // The rank numbers distinct values in sort order within each group. It is carried
                // into ColumnValuesNormalized so that only ranks 1 to 25 are counted value by
                // value.
                dynGroupSummaryVarColumns.Add($"CONVERT({varType},{columnRow}) COLLATE Latin1_General_100_CI_AS_SC AS [Column{columnCounter}]");
            }
        }
        #endregion

        #region SearchField/Comment
        // Add search fields
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            int logDatabaseId = logDatabase.LogDatabaseId!.Value;
            // For each database, every collected search field gets its own join restricted to that
            // database's rows. Two databases and three fields therefore add six joins.
            if (joinIntoSearchFieldValues.Count > 0)
            {
                foreach (var searchFieldId in joinIntoSearchFieldValues)
                {
                    string joinBuildSearchFieldValues = helper.GetLogDatabase_SearchFieldValues(logDatabase, searchFieldId, logDatabaseId, out string table);
                    join.Add($"LEFT JOIN {joinBuildSearchFieldValues} ON ([E].[LogDatabaseId] = {logDatabaseId} AND {table}.[EventId] = [E].[EventId] AND {table}.[SearchFieldId] = {searchFieldId})");
                }
            }

            // Add comments
            if (joinIntoCommentTable)
            {
                // The alias EC_<db>_1 matches the CASE template filled with (EC, 1, ...) for
                // comment columns.
                string dynDatabaseTableAlias = $"EC_{logDatabaseId}_1";

                string joinBuildComments = helper.GetLogDatabase_EventComments(logDatabase, dynDatabaseTableAlias);
                join.Add($"LEFT JOIN {joinBuildComments} ON ([E].[LogDatabaseId] = {logDatabaseId} AND [{dynDatabaseTableAlias}].[EventId] = [E].[EventId])");
            }
        }
        #endregion

        #region EventId specific objects
        // EventDetail with special join rules
        if (joinEventDetailMessageTypeTable && joinedRepositories.Add(RepositoryTypes.MessageType))
        {
            // Added only when no MessageType repository column has already joined MTN, which would
            // otherwise duplicate the alias.
            join.Add("LEFT JOIN [MessageTypes] AS [MTN] WITH (NOLOCK) ON (MTN.[MessageTypeId] = [E].[MessageTypeId])");
        }
        #endregion
        #endregion

        // Event detail columns the group summary needs in #SearchResult_Inner.
        groupSummaryColumns = [.. joinEventDetails];

        // With no usable column both out strings are empty. groupSummaryColumns has already been
        // assigned, so the staging columns are still returned.
        if (dynGroupSummaryColumns.Count == 0)
        {
            groupSummaryQuery = string.Empty;
            groupSummarySelect = string.Empty;
            return;
        }

        string joinFormated = string.Join("\n", join);
        string columnFormated = string.Join(",\n        ", dynGroupSummaryColumns);
        string sqlVarFormated = string.Join("\n,", dynGroupSummaryVarColumns);
        string sqlRankFormated = string.Join("\n,", dynGroupSummaryRankColumns);

        string valueNXOutput = string.Empty;
        // One NULL Value column per GroupBy entry keeps the summary branch as wide as #PageRows.
        // Example: two entries give ,NULL AS [Value0],NULL AS [Value1].
        for (int i = 0; i < (searchParameters.GroupBy?.Count() ?? 0); i++)
        {
            valueNXOutput += $",NULL AS [Value{i}]";
        }

        // SearchResultWithColumns computes each column's value and rank per event, only for groups
        // in #PageGroups. ColumnValuesNormalized unpivots these into one row per event and column.
        // UniqueValuesInColumns returns the event count of each value ranked 1 to 25 and, when
        // more than one distinct value exists, a row with a NULL value carrying the distinct
        // count. The first branch's HAVING drops the row for a NULL value, since COUNT DISTINCT
        // ignores NULLs.
        groupSummaryQuery = $@"
;WITH [SearchResultWithColumns] AS (
    SELECT DISTINCT
        [E].[EventId]
        ,[E].[GroupNumber_Inner] AS [GroupNumber]
        ,{sqlRankFormated}
        ,{sqlVarFormated}
    FROM #SearchResult_Inner E
    INNER JOIN #PageGroups PG ON (PG.[GroupNumber]=[E].[GroupNumber_Inner])
    {joinFormated}
)
,[ColumnValuesNormalized] AS (
    SELECT DISTINCT E.[GroupNumber], E.[EventId], V.[ColumnNumber], V.[ColumnValue], V.[ColumnRowNumber]
    FROM [SearchResultWithColumns] E
    CROSS APPLY (VALUES
        {columnFormated}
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

        // RowNumber int.MaxValue sorts these rows after every page row and marks them as
        // summaries. The group-row columns are NULL, and the Column fields carry the summary.
        groupSummarySelect = $@"
    UNION
    (
	    SELECT
		    C.[GroupNumber]
		    ,{int.MaxValue} AS [RowNumber]
            {valueNXOutput}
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
    /// Runs the LazyGroupBy search (as <see cref="FlowSearch_LazyGroupByAsync"/>) and then the grouped
    /// count (as <see cref="FlowSearchCount_GroupByAsync"/>), returning both.
    /// </summary>
    public async Task<(FlowSearchResult.FlowSearchCountGroupBy GroupByCount, List<FlowSearchResult.FlowSearchResultLazyGroupBy> Groups)> FlowSearch_LazyGroupByWithCountAsync(
        SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Building the SQL here widens To once. FlowSearchCount_GroupByAsync then builds its own
        // date parameters, and because To already has a fractional part, it is not widened again.
        string sql = BuildLazyGroupBySql(searchParameters, out DynamicParameters p, out List<string> parameters);
        try
        {
            AddParameters(p, parameters);
            var groups = await RawQuery_LazyGroupByAsync(sql, p, cancellationToken).ConfigureAwait(false);
            // The count runs after the groups, on its own connection. If it fails, it logs the
            // error itself, and this catch logs again with the lazy SQL.
            var groupByCount = await FlowSearchCount_GroupByAsync(searchParameters, cancellationToken).ConfigureAwait(false);
            return (groupByCount, groups);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{sql}\r\n'");

            throw;
#pragma warning restore S3904 
        }
    }
}
