/*
 * Builds and runs the grouped Log View searches: one counts groups and items per log database and
 * in total, the other returns a lazy list of groups. Each public entry point goes through
 * WithLinkedServerFallbackAsync, which calls a core method with a flag allowing or forbidding work
 * on each log database's own server, plus a list that records the route taken. The core method
 * first tries a per-server path. If that gives null, it builds one statement, either whole on the
 * log databases' servers or here as a UNION ALL of per-database filters. Parameter names collected
 * while building are added to the Dapper parameters just before the query runs. Failures other
 * than cancellation are logged with the statement and rethrown.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.DAL.Base;

namespace Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.StaticLoggerFactory;

public partial class LogSearch : DataAccess
{
    #region LogView reduction: search on the server of the log database

    /// <summary>The endpoint ids on the search parameters.</summary>
    private static List<int> EndPointIds(SearchParameters searchParameters) =>
        searchParameters.EndPoints.Where(ep => ep.EndPointId.HasValue).Select(ep => ep.EndPointId!.Value).ToList();

    /// <summary>
    /// Like EndPointIds, this skips message types whose MessageTypeId is null, so the list can be
    /// shorter than MessageTypes.
    /// </summary>
    private static List<int> MessageTypeIds(SearchParameters searchParameters) =>
        searchParameters.MessageTypes.Where(mt => mt.MessageTypeId.HasValue).Select(mt => mt.MessageTypeId!.Value).ToList();

    /// <summary>
    /// Every log agent contributes its LogAgentValueId; unlike the two lists above, no entry is
    /// skipped.
    /// </summary>
    private static List<long> LogAgentValueIds(SearchParameters searchParameters) =>
        searchParameters.LogAgents.Select(la => la.LogAgentValueId).ToList();

    /// <summary>
    /// The search may run on the log database's own server only when it has no grouping, no
    /// post-group filters and nothing for which FiltersOnAMapifyField is true, and when the helper
    /// accepts this database for the form BranchForm picks. The &amp;&amp; short-circuits, so the
    /// helper is asked only for ungrouped searches.
    /// </summary>
    private static Boolean RunsOnItsOwnServer(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase) =>
        (searchParameters.GroupBy == null || searchParameters.GroupBy.Count == 0)
        && (searchParameters.PostGroupFilterGroups == null || searchParameters.PostGroupFilterGroups.Count == 0)
        && !helper.FiltersOnAMapifyField(searchParameters)
        && helper.CanRunOnItsOwnServer(logDatabase, BranchForm(searchParameters, helper));

    /// <summary>
    /// The form of the search on the server of the log database: <see cref="RemoteSearchForm.ConfigTables"/>
    /// when the search reads transport contracts or the message type name, <see cref="RemoteSearchForm.Branch"/> otherwise.
    /// </summary>
    private static RemoteSearchForm BranchForm(SearchParameters searchParameters, FlowSearchHelper helper)
    {
        // A non-empty TransportContracts or OnlyServiceIdsByTransportContract list, or a read of
        // the message type name, selects ConfigTables; a null list counts as empty.
        bool readsAnotherTable = (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 0)
            || (searchParameters.OnlyServiceIdsByTransportContract != null && searchParameters.OnlyServiceIdsByTransportContract.Count > 0)
            || helper.ReadsTheMessageTypeName(searchParameters);

        return readsAnotherTable ? RemoteSearchForm.ConfigTables : RemoteSearchForm.Branch;
    }

    /// <summary>
    /// Builds the statement that runs the search on the server of the log database.
    /// Returns <c>false</c> when the search cannot run there; the parameters added for it are removed again.
    /// </summary>
    private static Boolean TryRunOnItsOwnServer(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase, List<string> parameters,
        DynamicParameters parametersRaw, bool isCount, List<string>? eventDetailColumns, Func<string, string> statement, string resultType, string resultVariable, out string? exec)
    {
        // exec is set before the first return, so every false path leaves it null.
        exec = null;
        if (!RunsOnItsOwnServer(searchParameters, helper, logDatabase))
        {
            return false;
        }

        // This remembers how many names the list held before the filter appends its own, so they
        // can be cut off again. Example: 3 names before and 5 after gives RemoveRange(3, 2).
        int parameterCount = parameters.Count;
        // The filter is built inside the helper's NamedOnItsOwnServer call for this database and
        // appends its parameter names to parameters; the rollback below relies on that.
        string whereFilter = helper.NamedOnItsOwnServer(logDatabase, () =>
            GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, parametersRaw, isCount, out _, eventDetailColumns, true, true, false).ToString());
        List<RemoteLogDatabaseBranch.Table> tables = TablesForAnotherServer(searchParameters, helper);
        // Build fills this dictionary; keys compare case-insensitively, so names that differ only
        // in case are one entry.
        Dictionary<string, string> remoteParameters = new(StringComparer.OrdinalIgnoreCase);

        // statement wraps the filter into the full remote SQL. A null from Build means no exec
        // could be produced for this server.
        exec = RemoteLogDatabaseBranch.Build(logDatabase.Server, logDatabase.Database, statement(whereFilter), parameters, tables, resultType, resultVariable, remoteParameters);
        if (exec == null)
        {
            // Without this rollback, names added for the abandoned remote form would later be
            // added by AddParameters to the linked-server statement.
            parameters.RemoveRange(parameterCount, parameters.Count - parameterCount);
            // After this, the caller builds the linked-server form.
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogInformation("The Log View search could not run on the server of Log Database {LogDatabaseId} and reads it through the linked server instead.", logDatabase.LogDatabaseId);
            return false;
        }

        // Values from Build become string parameters only on success.
        foreach (KeyValuePair<string, string> remoteParameter in remoteParameters)
        {
            parametersRaw.Add(remoteParameter.Key, remoteParameter.Value, DbType.String);
        }

        return true;
    }

    /// <summary>Limits the search to events whose endpoint and message type belong to a transport contract of the given services.</summary>
    public static void AppendOnlyServiceIdsByTransportContract(StringBuilder sql, DynamicParameters parametersRaw, List<int> serviceIds)
    {
        // A null or empty id list adds no condition at all.
        if (serviceIds == null || serviceIds.Count == 0)
        {
            return;
        }

        // An event is kept only when one transport contract of a non-deleted service in the list
        // holds both the event's endpoint and its message type. The surrounding statement must
        // alias the event table as [E]. NOLOCK lets these reads see uncommitted rows.
        sql.Append("\r\nAND EXISTS (SELECT 1 FROM [EndPointsInTransportContracts] AS [OEPITC] WITH (NOLOCK)" +
            "\r\n    JOIN [MessageTypesInTransportContracts] AS [OMTITC] WITH (NOLOCK) ON OMTITC.[TransportContractId] = OEPITC.[TransportContractId]" +
            "\r\n    JOIN [TransportContracts] AS [OTC] WITH (NOLOCK) ON OTC.[TransportContractId] = OEPITC.[TransportContractId]" +
            "\r\n    JOIN [Services] AS [OS] WITH (NOLOCK) ON OS.[ServiceId] = OTC.[ServiceId] AND OS.[IsDeleted] = 0" +
            "\r\n    WHERE OEPITC.[EndPointId] = [E].[EndPointId] AND OMTITC.[MessageTypeId] = [E].[MessageTypeId]" +
            "\r\n    AND OTC.[ServiceId] IN (SELECT [Id] FROM @onlyServiceIdsByTransportContract))");
        // The ids travel as a table-valued parameter whose name matches
        // @onlyServiceIdsByTransportContract in the text above.
        IdArrayTableType.AddIdTableValuedParameter(parametersRaw, serviceIds, "onlyServiceIdsByTransportContract");
    }

    #endregion

    #region LogView reduction: search at every log database

    /// <summary>
    /// Builds the statement run at each log database, joins the statements with UNION ALL and
    /// counts the groups and items per log database and in total.
    /// </summary>
    private BuiltSearch BuildGroupCount(SearchParameters searchParameters, FlowSearchHelper helper, bool whole)
    {
        // The date-range parameters come first; parameters collects the names that the filters
        // add.
        DynamicParameters parametersRaw = DefaultLogDateTimeParameters(searchParameters);
        List<String> parameters = [];

        int databaseIndex = 0;
        string statements = string.Empty;

        foreach (LogDatabase logDatabase in searchParameters.LogDatabases)
        {
            // Each database's filter appends to the same parameters and parametersRaw. The count
            // form is requested, and whole is passed for the last two flags.
            StringBuilder baseQuery = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, parametersRaw, true, out _, null, true, whole, whole);

            // Joining works like this: for databases A, B and C the text becomes "(A)\r\n", then
            // "(A)\r\n{UnionAllLogDatabases}\r\n(B)", then the same plus "\r\n(C)".
            if (databaseIndex == 0)
            {
                statements = $"({baseQuery})\r\n";
            }
            else
            {
                statements = $"{statements}{UnionAllLogDatabases}\r\n({baseQuery})";
            }

            databaseIndex += 1;
        }

        // Only the column list is needed; both out values are discarded.
        string groupByColumnList2 = helper.GetGroupBy(searchParameters, false, out _, out _);

        // Post-group filters are written against #SearchResult_Inner.
        string postGroupQueryFilters = GetPostGroupFilters(searchParameters, helper, null, parameters, "#SearchResult_Inner");

        string postGroupValues = helper.GetPostGroupValues(searchParameters, false, true);
        // GroupSizeFilter can add values to parametersRaw. Its text sits between FROM and GROUP BY
        // in DatabasesWithResults.
        string groupSizeFilter = GroupSizeFilter(searchParameters, parametersRaw);

        // The text appended below starts with ",[DatabasesWithResults] AS", so this select must
        // end in an open WITH chain that defines [SearchResult].
        string standardGroupedQuery = helper.StandardGroupedSelect(groupByColumnList2, postGroupValues, postGroupQueryFilters, null, "[SR].*", statements);

        // The appended SQL counts distinct events per database and group, then returns one row per
        // database plus a total row with LogDatabaseId -1. Example: database 1 has groups 1 and 2
        // with 4 and 2 items, and database 2 has group 1 with 3 items. This gives rows (2 groups,
        // 6, max 4, min 2, db 1) and (1, 3, 3, 3, db 2). The total is (2 distinct group numbers,
        // 9, 4, 2, -1), because a group number seen in both databases counts once.
        string sql = standardGroupedQuery + "\r\n" +
@",[DatabasesWithResults] AS (
    SELECT
        COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
        [GroupNumber],
        [LogDatabaseId]
    FROM [SearchResult] E
    " + groupSizeFilter + @"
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
    ISNULL(SUM([TotalNumberOfItemsAvailable]),0) [TotalNumberOfItemsAvailable],
    ISNULL(MAX([TotalNumberOfItemsAvailable]),0) [MaxNumberOfItemsPerGroup],
    ISNULL(MIN([TotalNumberOfItemsAvailable]),0) [MinNumberOfItemsPerGroup],
	-1 AS [LogDatabaseId]
FROM [DatabasesWithResults]
WHERE [TotalNumberOfItemsAvailable]>0 OPTION (RECOMPILE)";

        // The names in parameters are not yet applied; callers pass them to AddParameters before
        // querying.
        return new BuiltSearch(sql, parametersRaw, parameters);
    }

    /// <summary>
    /// The per-server path runs first when allowed; null from it means the single-statement path
    /// must answer.
    /// </summary>
    private async Task<FlowSearchCountGroupBy> FlowSearchCount_GroupByCoreAsync(SearchParameters searchParameters,
        Boolean onOwnServers, List<LogDatabaseRoute> routes, SharedGroupFacts? shared, CancellationToken cancellationToken)
    {
        FlowSearchCountGroupBy result = new();
        // NeverOnItsOwnServer mirrors the flag, so on the fallback pass the helper builds only
        // linked-server forms.
        FlowSearchHelper helper = new(this.connectionString, this.currentUser) { NeverOnItsOwnServer = !onOwnServers };

        if (onOwnServers)
        {
            FlowSearchCountGroupBy? ownServers = await this.GroupCountPerServerAsync(searchParameters, helper, routes, shared, cancellationToken).ConfigureAwait(false);
            if (ownServers != null)
            {
                return ownServers;
            }
        }

        BuiltSearch built = WholeSearchOrHere(searchParameters, helper, routes, whole => this.BuildGroupCount(searchParameters, helper, whole));
        string sql = built.Sql;
        DynamicParameters parametersRaw = built.Raw;
        List<string> parameters = built.Parameters;

        try
        {
            // AddParameters runs inside the try, so its failures are also logged.
            AddParameters(parametersRaw, parameters);

            System.Collections.Generic.List<FlowSearchCountLogDatabaseGroupBy> result0 = await RawQuery_CountGroupAsync(sql, parametersRaw, cancellationToken).ConfigureAwait(false);

            // Filter out the grand-total row and find the total row for setting higher-level aggregate values
            result.SearchCountInLogDatabases = result0.Where(db => db.LogDatabaseId != -1).ToList();
            // Single throws unless exactly one row has LogDatabaseId -1. The total SELECT
            // aggregates without GROUP BY, so it yields one row even when nothing matched, and
            // ISNULL turns its empty sums into 0.
            FlowSearchCountLogDatabaseGroupBy result0_DBAll = result0.Single(db => db.LogDatabaseId == -1);

            // Reflect aggregated values
            result.TotalNumberOfItemsAvailable = result0_DBAll.TotalNumberOfItemsAvailable;
            result.TotalNumberOfGroupsAvailable = result0_DBAll.TotalNumberOfGroupsAvailable;
            result.MaxNumberOfItemsPerGroup = result0_DBAll.MaxNumberOfItemsPerGroup;
            result.MinNumberOfItemsPerGroup = result0_DBAll.MinNumberOfItemsPerGroup;

        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The when filter lets exceptions raised after cancellation pass through without this
            // handling; throw keeps the original stack.
            ForgetLocationIfStale(ex);
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(ex, "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{sql}\r\n'", searchParameters.From, searchParameters.To, sql);
            throw;
        }

        return result;
    }

    /// <summary>
    /// This mirrors the count core: the per-server path first, then one statement from
    /// WholeSearchOrHere.
    /// </summary>
    private async Task<List<FlowSearchResultLazyGroupBy>> FlowSearch_LazyGroupByCoreAsync(SearchParameters searchParameters,
        Boolean onOwnServers, List<LogDatabaseRoute> routes, SharedGroupFacts? shared, CancellationToken cancellationToken)
    {
        FlowSearchHelper helper = new(this.connectionString, this.currentUser) { NeverOnItsOwnServer = !onOwnServers };

        if (onOwnServers)
        {
            List<FlowSearchResultLazyGroupBy>? ownServers = await this.GroupListPerServerAsync(searchParameters, helper, routes, shared, cancellationToken).ConfigureAwait(false);
            if (ownServers != null)
            {
                return ownServers;
            }
        }

        BuiltSearch built = WholeSearchOrHere(searchParameters, helper, routes, whole => this.BuildLazyGroupBy(searchParameters, helper, whole));
        string sql = built.Sql;
        DynamicParameters parametersRaw = built.Raw;
        List<string> parameters = built.Parameters;

        try
        {
            AddParameters(parametersRaw, parameters);
            return await RawQuery_LazyGroupByAsync(sql, parametersRaw, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The handling matches the count core: ForgetLocationIfStale, a log entry, then
            // rethrow.
            ForgetLocationIfStale(ex);
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(ex, $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{sql}\r\n'");
            throw;
        }
    }

    /// <summary>
    /// Returns the search built to run whole on the servers of the log databases when it can run there,
    /// and records that; otherwise records the route of every log database and returns the search built
    /// to run here.
    /// </summary>
    private static BuiltSearch WholeSearchOrHere(SearchParameters searchParameters, FlowSearchHelper helper, List<LogDatabaseRoute> routes, Func<Boolean, BuiltSearch> build)
    {
        // First the whole search is tried on the servers of all log databases.
        if (WholeSearchCanRunOnItsServer(searchParameters, helper))
        {
            // The builder runs with whole set to true inside NamedOnTheirOwnServer.
            // WholeSearchOnItsServer returns null when it cannot wrap the result.
            BuiltSearch ownsItsLocation = helper.NamedOnTheirOwnServer(searchParameters.LogDatabases, () => build(true));
            string? sql = WholeSearchOnItsServer(searchParameters, helper, ownsItsLocation, null);
            if (sql != null)
            {
                // On success only the whole search is noted in routes, not a route per database.
                NoteWholeSearch(routes, searchParameters);
                return new BuiltSearch(sql, ownsItsLocation.Raw, ownsItsLocation.Parameters);
            }
        }

        // On fallback every database's route is noted and the builder runs again with whole set to
        // false; anything built by the whole attempt is discarded.
        foreach (LogDatabase logDatabase in searchParameters.LogDatabases)
        {
            NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: false);
        }
        return build(false);
    }

    /// <summary>
    /// This public entry has no shared group facts.
    /// </summary>
    public async Task<FlowSearchCountGroupBy> FlowSearchCount_GroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default) =>
        await this.FlowSearchCount_GroupByAsync(searchParameters, null, cancellationToken).ConfigureAwait(false);

    private async Task<FlowSearchCountGroupBy> FlowSearchCount_GroupByAsync(SearchParameters searchParameters, SharedGroupFacts? shared, CancellationToken cancellationToken)
    {
        // Cancellation is checked before any SQL is built.
        cancellationToken.ThrowIfCancellationRequested();

        // With no log databases, the result has zero items and an empty list and no query runs;
        // the other totals keep their defaults.
        if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
        {
            return new() { TotalNumberOfItemsAvailable = 0, SearchCountInLogDatabases = [] };
        }

        // WithLinkedServerFallbackAsync supplies onOwnServers and the routes list to each core
        // call.
        return await this.WithLinkedServerFallbackAsync(searchParameters,
            (onOwnServers, routes) => this.FlowSearchCount_GroupByCoreAsync(searchParameters, onOwnServers, routes, shared, cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// This public entry has no shared group facts.
    /// </summary>
    public async Task<List<FlowSearchResultLazyGroupBy>> FlowSearch_LazyGroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default) =>
        await this.FlowSearch_LazyGroupByAsync(searchParameters, null, cancellationToken).ConfigureAwait(false);

    /// <param name="shared">
    /// Group facts shared with another run of the same search; <c>null</c> when there are none.
    /// </param>
    private async Task<List<FlowSearchResultLazyGroupBy>> FlowSearch_LazyGroupByAsync(SearchParameters searchParameters, SharedGroupFacts? shared, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // There is no empty-database check here; an empty LogDatabases list goes on to the core
        // method.
        return await this.WithLinkedServerFallbackAsync(searchParameters,
            (onOwnServers, routes) => this.FlowSearch_LazyGroupByCoreAsync(searchParameters, onOwnServers, routes, shared, cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    #endregion
}
