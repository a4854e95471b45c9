/*
 * The pieces of the log search that route it: the fallback from the Log Databases' own servers to
 * their linked servers, the types a routed search is built from, and the plain paths every search
 * can take through the linked servers.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch : DataAccess
{
    /// <summary>
    /// The event columns a page search reads: its keys and its order.
    /// </summary>
    private static readonly List<string> PageSearchEventDetailColumns = ["EventId", "LogDateTime", "SequenceNo"];

    /// <summary>
    /// Where a Log Database was searched, and in which form.
    /// </summary>
    private sealed record LogDatabaseRoute(LogDatabase LogDatabase, LogSearchRouteKind Kind, RemoteSearchForm Form);

    /// <summary>
    /// A statement with the parameters it is run with and the filter values it refers to.
    /// </summary>
    private sealed record BuiltSearch(string Sql, DynamicParameters Raw, List<string> Parameters);

    /// <summary>
    /// The Log Databases searched on one server, or here when IsHere.
    /// </summary>
    private sealed record ServerShare(bool IsHere, List<LogDatabase> LogDatabases);

    /// <summary>
    /// The facts of every group per Log Database, read from each server as XML.
    /// </summary>
    private sealed class GroupFacts
    {
        public int Values { get; init; }

        public List<List<FlowSearchHelper.PostGroupTerm>> Series { get; init; }

        public int Terms => Series.Sum(series => series.Count);

        public List<LogDatabaseRoute> Routes { get; } = [];

        public List<string> Xml { get; } = [];
    }

    /// <summary>
    /// Group facts shared by the runs of one search.
    /// </summary>
    private sealed class SharedGroupFacts
    {
        public GroupFacts Facts { get; set; }
    }

    /// <summary>
    /// A sampled sort key of a server's rows.
    /// </summary>
    private sealed class DeepPageKey
    {
        public DateTimeOffset LogDateTime { get; set; }

        public long SequenceNo { get; set; }
    }

    /// <summary>
    /// Runs a search with its Log Databases allowed on their own servers. When that fails after a
    /// part of it ran on a server of the Log Databases, remote calls of that form to that server are
    /// refused for a while and the search runs again through the linked servers. The routes taken
    /// are written to the search's Route when it asks for them.
    /// </summary>
    private async Task<T> WithLinkedServerFallbackAsync<T>(SearchParameters searchParameters, Func<bool, List<LogDatabaseRoute>, Task<T>> search, CancellationToken cancellationToken)
    {
        var routes = new List<LogDatabaseRoute>();
        T result;
        try
        {
            result = await search(true, routes).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested && routes.Any(route => route.Kind == LogSearchRouteKind.OwnServer))
        {
            foreach (var route in routes.Where(route => route.Kind == LogSearchRouteKind.OwnServer))
            {
                LogDatabaseLocation.RefuseRemoteCalls(connectionString, route.LogDatabase.Server, route.Form);
            }

            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogWarning(ex, "The Log View search failed on the server of its Log Databases and reads them through the linked servers instead.");
            routes.Clear();
            result = await search(false, routes).ConfigureAwait(false);
        }

        if (searchParameters.Route is { } summary)
        {
            foreach (var route in routes)
            {
                var names = route.Kind switch
                {
                    LogSearchRouteKind.OwnServer => summary.OnOwnServer,
                    LogSearchRouteKind.LinkedServer => summary.ThroughLinkedServer,
                    _ => summary.OnConfigurationServer
                };
                names.Add($"{route.LogDatabase.Server}.{route.LogDatabase.Database}");
            }

            var onOwnServer = routes.Count(route => route.Kind == LogSearchRouteKind.OwnServer);
            summary.Extent = onOwnServer == 0 ? LogSearchOwnServerExtent.None : onOwnServer == routes.Count ? LogSearchOwnServerExtent.All : LogSearchOwnServerExtent.Part;
        }

        return result;
    }

    /// <summary>
    /// Forgets where the Log Databases were read when the failure says that reading is stale.
    /// </summary>
    private void ForgetLocationIfStale(Exception exception) => LogDatabaseLocation.ForgetIfStale(exception, connectionString);

    private void LogPerServerFailure(Exception exception, SearchParameters searchParameters, string sql)
    {
        ForgetLocationIfStale(exception);
        GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(exception, "The Log View search per server failed ({From} - {To}): '{Sql}'", searchParameters.From, searchParameters.To, sql);
    }

    /// <summary>
    /// Keeps the groups whose number of events is within the group count filter; empty without one.
    /// </summary>
    private static string GroupSizeFilter(SearchParameters searchParameters, DynamicParameters p)
    {
        if (!HasGroupSizeFilter(searchParameters))
        {
            return string.Empty;
        }

        p.Add("@groupCountFrom", searchParameters.GroupCountFilter.From);
        p.Add("@groupCountTo", searchParameters.GroupCountFilter.To);
        return "WHERE ((SELECT MAX([SR].[GroupRowNumber]) FROM [SearchResult] [SR] WHERE [SR].[GroupNumber] = [E].[GroupNumber]) BETWEEN @groupCountFrom AND @groupCountTo)";
    }

    /// <summary>
    /// Counts the events of a grouped search per Log Database from the group facts of each server;
    /// null when the search is not split per server.
    /// </summary>
    private async Task<FlowSearchCount> OpenedGroupCountPerServerAsync(SearchParameters searchParameters, FlowSearchHelper helper, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        string sql = null;
        try
        {
            var facts = await GroupFactsAsync(searchParameters, helper, routes, null, cancellationToken).ConfigureAwait(false);
            if (facts == null)
            {
                return null;
            }

            var p = new DynamicParameters();
            var countFilter = string.Empty;
            if (HasGroupSizeFilter(searchParameters))
            {
                p.Add("@groupCountFrom", searchParameters.GroupCountFilter.From);
                p.Add("@groupCountTo", searchParameters.GroupCountFilter.To);
                countFilter = "WHERE [GroupSize] BETWEEN @groupCountFrom AND @groupCountTo";
            }

            // The events of a group are counted per Log Database in its facts.
            sql = $"{GroupFactsTable(facts, p)}\r\n\r\n;WITH {PassingGroupFacts(facts)}\r\n,[Sized] AS (\r\n    SELECT F.*, SUM(F.[NumberOfEvents]) OVER (PARTITION BY {GroupValueColumns(facts, "F.")}) AS [GroupSize]\r\n    FROM [Passing] F\r\n)\r\nSELECT SUM([NumberOfEvents]) AS [TotalNumberOfItemsAvailable], [LogDatabaseId]\r\nFROM [Sized]\r\n{countFilter}\r\nGROUP BY [LogDatabaseId] OPTION (RECOMPILE)";
            var counted = new FlowSearchCount
            {
                SearchCountInLogDatabases = (await RawQuery_CountAsync(sql, p, cancellationToken).ConfigureAwait(false)).Where(db => db.TotalNumberOfItemsAvailable > 0).ToList()
            };
            counted.TotalNumberOfItemsAvailable = counted.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
            return counted;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            LogPerServerFailure(ex, searchParameters, sql);
            throw;
        }
    }

    /// <summary>
    /// The page of a grouped search cut on the server of its Log Databases; null when the whole
    /// search cannot run there.
    /// </summary>
    private Task<ParametersQuery> OpenedGroupPagePerServerAsync(SearchParameters searchParameters, FlowSearchHelper helper, DynamicParameters parametersRaw, bool onOwnServers, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        if (!onOwnServers || searchParameters.GroupBy is not { Count: > 0 } || !WholeSearchCanRunOnItsServer(searchParameters, helper))
        {
            return Task.FromResult<ParametersQuery>(null);
        }

        var start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        var page = BuildWholePageQuery(searchParameters, helper, parametersRaw, start, start - 1 + searchParameters.NumberOfItems);
        if (page != null)
        {
            NoteWholeSearch(routes, searchParameters);
        }

        return Task.FromResult(page);
    }

    /// <summary>
    /// The routes of a search split per server: the shares on another server run there, the rest
    /// are noted as read here when the search asks for its route.
    /// </summary>
    private static List<LogDatabaseRoute> ShareRoutes(SearchParameters searchParameters, FlowSearchHelper helper, List<ServerShare> shares)
    {
        var routes = new List<LogDatabaseRoute>();
        foreach (var share in shares)
        {
            foreach (var logDatabase in share.LogDatabases)
            {
                if (!share.IsHere)
                {
                    routes.Add(new LogDatabaseRoute(logDatabase, LogSearchRouteKind.OwnServer, RemoteSearchForm.PerServer));
                }
                else if (searchParameters.Route is not null)
                {
                    routes.Add(new LogDatabaseRoute(logDatabase, helper.IsReadOnConfigInstance(logDatabase) ? LogSearchRouteKind.ConfigurationServer : LogSearchRouteKind.LinkedServer, RemoteSearchForm.Branch));
                }
            }
        }

        return routes;
    }

    /// <summary>
    /// The page search of one share wrapped by wrapQuery: run here, or on the share's server through
    /// one remote call; null when that call cannot be built.
    /// </summary>
    private (string, DynamicParameters)? ShareStatement(SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share, string sortOrderString, bool includeMessageTypeName, Func<string, string> wrapQuery, Action<DynamicParameters> addParameters)
    {
        var p = DefaultLogDateTimeParameters(searchParameters);
        var parameters = new List<string>();
        addParameters(p);
        List<string> columns = includeMessageTypeName ? [.. PageSearchEventDetailColumns, "MessageTypeName"] : PageSearchEventDetailColumns;
        string Branches() => ShareBranches(searchParameters, helper, share, parameters, p, !share.IsHere, columns);
        var sql = wrapQuery(share.IsHere ? Branches() : helper.NamedOnTheirOwnServer(share.LogDatabases, Branches));
        if (!share.IsHere)
        {
            var logDatabase = share.LogDatabases[0];
            var pulledColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sql = RemoteLogDatabaseBranch.Build(logDatabase.Server, logDatabase.Database, "SET NOCOUNT ON;\r\n" + sql, parameters, TablesForAnotherServer(searchParameters, helper), null, null, pulledColumns);
            if (sql == null)
            {
                return null;
            }

            foreach (var column in pulledColumns)
            {
                p.Add(column.Key, column.Value, DbType.String);
            }
        }

        AddParameters(p, parameters);
        return (sql, p);
    }

    /// <summary>
    /// Every step-th sort key of the rows, in the order of the page.
    /// </summary>
    private static string SampleKeysQuery(string sql, string sortOrderString, int step) =>
        $"SELECT [LogDateTime], [SequenceNo] FROM (\r\n    SELECT [B].[LogDateTime], [B].[SequenceNo], ROW_NUMBER() OVER (ORDER BY [B].[LogDateTime] {sortOrderString}, [B].[SequenceNo] DESC) AS [nnRow]\r\n    FROM ({sql}) AS [B]\r\n) AS [K]\r\nWHERE [K].[nnRow] % {step.ToString(CultureInfo.InvariantCulture)} = 0\r\nORDER BY [K].[nnRow]";

    /// <summary>
    /// The rows of one server that surely come at or before the candidate: its sampled keys at or
    /// before it, each standing for step rows.
    /// </summary>
    private static long RowsBefore(List<DeepPageKey> keys, DeepPageKey candidate, bool descending, int step) =>
        keys.Count(key => (descending ? key.LogDateTime > candidate.LogDateTime : key.LogDateTime < candidate.LogDateTime)
            || (key.LogDateTime == candidate.LogDateTime && key.SequenceNo >= candidate.SequenceNo)) * (long)step;

    /// <summary>
    /// One row of Kind 0 counting the rows up to the boundary, then up to @nnTake rows of Kind 1
    /// that follow it.
    /// </summary>
    private static string PageRowsQuery(string sql, string sortOrderString, string upToKey, long take, bool includeMessageTypeName) =>
        $"SELECT 0 AS [Kind], NULL AS [LogDatabaseId], NULL AS [EventId], NULL AS [LogDateTime], NULL AS [SequenceNo], NULL AS [MessageTypeName], COUNT_BIG(*) AS [Before]\r\nFROM ({sql}) AS [B]\r\nWHERE {upToKey}\r\nUNION ALL\r\n" +
        $"SELECT 1, [T].[LogDatabaseId], [T].[EventId], [T].[LogDateTime], [T].[SequenceNo], {(includeMessageTypeName ? "[T].[MessageTypeName]" : "NULL")}, NULL\r\nFROM (SELECT TOP (@nnTake) [B].* FROM ({sql}) AS [B] WHERE NOT {upToKey} ORDER BY [B].[LogDateTime] {sortOrderString}, [B].[SequenceNo] DESC) AS [T]";

    private static void AddBoundaryParameters(DynamicParameters p, DeepPageKey boundary, long take)
    {
        p.Add("@nnKeyDate", boundary.LogDateTime, DbType.DateTimeOffset);
        p.Add("@nnKeySeq", boundary.SequenceNo);
        p.Add("@nnTake", (int)take);
    }

    /// <summary>
    /// The facts of every group in the share's Log Databases: its values, the number of its events,
    /// their first and last time and their worst status. Null for a search with post-group filters,
    /// whose terms these facts do not carry.
    /// </summary>
    private static string GroupFactsSql(SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share, List<string> parameters, DynamicParameters p, bool there)
    {
        if (HasPostGroupFilters(searchParameters))
        {
            return null;
        }

        helper.GetGroupBy(searchParameters, true, out var values, out var valueNames);
        return $"SELECT [LogDatabaseId], {valueNames}, COUNT_BIG(DISTINCT [EventId]) AS [NumberOfEvents], MIN([LogDateTime]) AS [FirstLogDateTime], MAX([LogDateTime]) AS [LastLogDateTime], MAX(CASE WHEN [LogStatusId] < 0 THEN 4 WHEN [LogStatusId] > 0 THEN 1 ELSE 0 END) AS [LogStatusCodeType]\r\n" +
            $"FROM (SELECT [SR].*, {values} FROM ({ShareBranches(searchParameters, helper, share, parameters, p, there, ["EventId", "LogDateTime", "SequenceNo", "LogStatusId"])}) AS [SR]) AS [G]\r\n" +
            $"GROUP BY [LogDatabaseId], {valueNames}";
    }

    /// <summary>
    /// The number of events per value of each event detail column, per group of the page in
    /// @nnPageGroups. Null when a column is not an event detail.
    /// </summary>
    private static string GroupSummarySql(SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share, List<string> parameters, DynamicParameters p, bool there)
    {
        if (searchParameters.Columns.Any(column => column.DisplayFieldType != DisplayFieldType.EventDetail || column.EventDetail == null))
        {
            return null;
        }

        helper.GetGroupBy(searchParameters, true, out var values, out var valueNames);
        var names = searchParameters.Columns.Select(column => column.EventDetail.Name).ToList();
        var onPageGroup = string.Join(" AND ", valueNames.Split(", ").Select(value => $"[PG].{value} = [G].{value}"));
        var columnValues = string.Join(", ", names.Select((name, i) => $"({(i + 1).ToString(CultureInfo.InvariantCulture)}, CONVERT(NVARCHAR(MAX), [G].[{name}]))"));
        return $"SELECT [PG].[PageGroup] AS [GroupNumber], [C].[ColumnNumber], [C].[ColumnValue], COUNT_BIG(DISTINCT [G].[EventId]) AS [ColumnAmount]\r\n" +
            $"FROM (SELECT [SR].*, {values} FROM ({ShareBranches(searchParameters, helper, share, parameters, p, there, ["EventId", "LogDateTime", "SequenceNo", .. names])}) AS [SR]) AS [G]\r\n" +
            $"JOIN {PageGroupsTable} AS [PG] ON {onPageGroup}\r\n" +
            $"CROSS APPLY (VALUES {columnValues}) AS [C]([ColumnNumber], [ColumnValue])\r\n" +
            "GROUP BY [PG].[PageGroup], [C].[ColumnNumber], [C].[ColumnValue]";
    }

    private static string ShareBranches(SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share, List<string> parameters, DynamicParameters p, bool there, List<string> columns) =>
        string.Join("\r\nUNION ALL\r\n", share.LogDatabases.Select(logDatabase => $"({GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, p, false, out _, columns, true, there, there)})"));

    private static FlowSearchCountGroupBy ToGroupCount(List<FlowSearchCountLogDatabaseGroupBy> rows)
    {
        var total = rows.Single(db => db.LogDatabaseId == -1);
        return new FlowSearchCountGroupBy
        {
            SearchCountInLogDatabases = rows.Where(db => db.LogDatabaseId != -1).ToList(),
            TotalNumberOfItemsAvailable = total.TotalNumberOfItemsAvailable,
            TotalNumberOfGroupsAvailable = total.TotalNumberOfGroupsAvailable,
            MaxNumberOfItemsPerGroup = total.MaxNumberOfItemsPerGroup,
            MinNumberOfItemsPerGroup = total.MinNumberOfItemsPerGroup
        };
    }


    public class ParametersQuery
    {
        public List<string> Parameters { get; set; }
        public List<string> QueryList { get; set; }
        /// <summary>
        /// Statements are joined with CRLF so the batch runs as one command.
        /// </summary>
        public string Query => string.Join("\r\n", QueryList);

        public string LogDatabasesSql { get; set; }

        /// <summary>
        /// Pages read first on a server of the Log Databases, each sent on as the XML parameter it names.
        /// </summary>
        public List<(string Sql, DynamicParameters Parameters, string XmlParameter)> SharePages { get; set; } = [];

        /// <summary>
        /// The whole search run on the server of its Log Databases, read before the query, or null.
        /// </summary>
        public string WholePageExec { get; set; }

        /// <summary>
        /// Pages read from a Log Database on its own server, each sent on as the XML parameter it names.
        /// </summary>
        public List<(string Exec, string ParameterName)> RemotePages { get; set; } = [];
    }

    /// <summary>
    /// A row of a remote page: the keys of an event in the order of the page.
    /// </summary>
    private sealed class RemotePageRow
    {
        public int LogDatabaseId { get; set; }

        public Guid EventId { get; set; }

        public DateTimeOffset LogDateTime { get; set; }

        public long SequenceNo { get; set; }

        public string MessageTypeName { get; set; }
    }

    private static class RemotePage
    {
        /// <summary>
        /// The rows as XML attributes c0 to c4, read back in the same order by the page query.
        /// </summary>
        public static string ToXml(IEnumerable<RemotePageRow> rows) =>
            RemoteLogDatabaseBranch.ToXml(rows.Select(row => new object[] { row.LogDatabaseId, row.EventId.ToString("D"), row.LogDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture), row.SequenceNo, row.MessageTypeName }).ToList());
    }

    internal class SearchFieldValueInEvent : Gallerel.Libraries.Model.Log.SearchFieldValue
    {
        public Guid EventId { get; set; }

        public int TotalNumberOfValues { get; set; }
    }

    internal class SearchFieldValueInEventCount : FlowSearchResult.FlowSearchResultSearchFieldValuesCount
    {
        public Guid EventId { get; set; }
    }

    internal class CommentInEvent : EventComment
    {
        public Guid EventId { get; set; }
    }

    /// <summary>
    /// Builds the search over all log databases, joined by UNION. Excludes the final select.
    /// </summary>
    private string BuildQuery_SearchInLogDB(SearchParameters searchParameters, FlowSearchHelper helper, List<string> parameters, DynamicParameters parametersRaw, out bool includeMessageTypeName)
    {
        includeMessageTypeName = false;

        List<string> sb = [];

        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            // The out value is overwritten on each pass, so only the last database's
            // MessageTypeName flag reaches the caller.
            StringBuilder innerSb = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, parametersRaw, isCount: false, out includeMessageTypeName);
            sb.Add(innerSb.ToString());
        }

        // Joined with UNION, so each database's SELECT DISTINCT must list the same columns in the
        // same order.
        return string.Join("\r\nUNION\r\n", [.. sb]);
    }

    private List<string> BuildQuery_SelectInLogDB(SearchParameters searchParameters, FlowSearchHelper helper, string allEventDetailsInResult, string sortOrderString, string whereFilter = "")
    {
        var sb = new List<string>();

        sb.Add("SELECT * FROM (");

        bool isFirst = true;
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            if (!isFirst)
            {
                sb.Add($"UNION");
            }
            isFirst = false;

            // Inside the per-database SELECT the alias SR is the events table, so LogDatabaseId
            // and MessageTypeName, which exist only in @result, are redirected to alias E.
            string allEventDetailsInResultLocal = allEventDetailsInResult.Replace("[SR].[LogDatabaseId]", "[E].[LogDatabaseId]").Replace("[SR].[MessageTypeName]", "[E].[MessageTypeName]");
            sb.Add($"SELECT " + allEventDetailsInResultLocal + @" FROM @result E");
            sb.Add($"JOIN " + helper.GetLogDatabase_Events(logDatabase, "SR") + " ON (SR.[EventId]=E.[EventId])");
            sb.Add(whereFilter);
        }

        sb.Add(") E");
        // SequenceNo DESC breaks ties between events with the same LogDateTime, matching the
        // ROW_NUMBER order used to page.
        sb.Add($"ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC;");

        return sb;
    }

    /// <summary>
    /// Builds the per-service search query. With exactly one service in <paramref name="serviceIds"/> the
    /// paged event rows are returned as well; otherwise only the status code, oldest and newest event per
    /// service are returned. The service IDs are passed as a table-valued parameter.
    /// </summary>
    private ParametersQuery FlowSearch_BuildQueryForService(SearchParameters searchParameters, DynamicParameters parametersRaw, List<int> serviceIds = null)
    {
        FlowSearchHelper helper = new(connectionString, currentUser);

        List<string> parameters = [];
        string logDatabasesSql = BuildQuery_SearchInLogDB(searchParameters, helper, parameters, parametersRaw, out bool includeMessageTypeName);

        // Paging offsets applied to the query (only meaningful for a single service).
        int start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        int end = (start - 1) + searchParameters.NumberOfItems;

        helper.GetAllFieldsInResult(includeMessageTypeName, out string allEventDetailsInResult, out string allEventDetailsInResultSelectWhereIn);
        var groupBy = helper.GetGroupBy(searchParameters, false, out _, out _);
        string postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, parameters);
        string postGroupValues = helper.GetPostGroupValues(searchParameters, false);
        string sortOrderString = GetSortOrderString(searchParameters);

        string messageTypeDefinition = (includeMessageTypeName) ? ", [MessageTypeName] NVARCHAR(256)" : "";
        string messageTypeField = (includeMessageTypeName) ? ", [MessageTypeName]" : "";

        var sb = new List<string>();

        // @result holds the page and marker rows; RowNumber -1, -2 and -3 mark the status-code,
        // oldest and newest event of each service.
        sb.Add($"DECLARE @result TABLE ([EventId] UNIQUEIDENTIFIER, [LogStatusCodeId] INT, [ServiceId] INT, [TransportContractId] INT, [LogDatabaseId] INT, [RowNumber] INT, [NumberOfRows] INT{messageTypeDefinition})");

        string loadColumns = ", [SR].[AgentSourceId], SR.[LogStatusId], SR.[EndPointId], SR.[MessageTypeId]";
        sb.Add($@"
{helper.StandardGroupedSelect(groupBy, postGroupValues, postGroupFilters, sortOrderString, $"[SR].[EventId], [SR].[LogDatabaseId], SR.[LogDateTime], SR.[SequenceNo]{messageTypeField}{loadColumns}", logDatabasesSql)}

,[SearchResult_Outer] AS (
    SELECT 
        *,
        ROW_NUMBER() OVER(ORDER BY[LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber] 
    FROM [SearchResult] SR
)");

        // Build the filter clause for Services: when serviceIds is provided, restrict to that set.
        string serviceIdFilter = string.Empty;
        // The TVP @serviceIds is only added when this filter is, see
        // FlowSearch_ServicesByTransportContractAsync; both checks must stay equal.
        if (serviceIds != null && serviceIds.Count > 0)
        {
            serviceIdFilter = "AND S.[ServiceId] IN (SELECT [Id] FROM @serviceIds)";
        }

        sb.Add(@$"
,[SearchResult_Outer2] AS (
    SELECT 
        E.[EventId], LSC.[LogStatusCodeId], S.[ServiceId], TC.[TransportContractId], E.[LogDatabaseId],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY ISNULL([LogStatusCodeType],(CASE WHEN [LogStatusId]<0 THEN 4 WHEN [LogStatusId]>0 THEN 1 ELSE 0 END)) DESC, [LogDateTime] DESC, [SequenceNo] DESC) AS [RowNumber_StatusCode],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS [RowNumber_Newest],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS [RowNumber_Oldest],
        [LogDateTime], [SequenceNo]
        {messageTypeField}
    FROM [SearchResult_Outer] E
    LEFT JOIN [LogAgentSources] LGS WITH (NOLOCK) ON (LGS.[LogAgentValueId]=[E].[AgentSourceId])
    LEFT JOIN [LogStatusCodes] LSC WITH (NOLOCK) ON (LSC.[LogAgentSourceId]=LGS.[LogAgentSourceId] AND LSC.[LogStatus]=[E].[LogStatusId])
    JOIN [EndPointsInTransportContracts] EPITC WITH (NOLOCK) ON (EPITC.[EndPointId]=[E].[EndPointId])
    JOIN [MessageTypesInTransportContracts] MTITC WITH (NOLOCK) ON (MTITC.[MessageTypeId]=[E].[MessageTypeId])
    JOIN [TransportContracts] TC WITH (NOLOCK) ON (TC.[TransportContractId]=EPITC.[TransportContractId] AND TC.[TransportContractId]=MTITC.[TransportContractId])
    JOIN [Services] S WITH (NOLOCK) ON (TC.[ServiceId]=S.[ServiceId] AND S.[IsDeleted]=0 {serviceIdFilter})
)
INSERT INTO @result 
");

        // Exactly one service adds a fourth result set of paged events; the reader checks the same
        // condition before reading it.
        if (serviceIds != null && serviceIds.Count == 1)
        {
            // Single service – status code (-1), oldest (-2) and newest (-3) event plus the paged rows.
            parametersRaw.Add("@start", start);
            parametersRaw.Add("@end", end);
            sb.Add(@"
SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -1 AS RowNumber,
    (SELECT COUNT(*) FROM [SearchResult_Outer2] E2 WHERE [E].[ServiceId]=[E2].[ServiceId]) AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_StatusCode]=1

UNION

SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -2 AS RowNumber, 0 AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_Oldest]=1

UNION

SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -3 AS RowNumber, 0 AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_Newest]=1

UNION

SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], [RowNumber], 0 AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber] BETWEEN @start AND @end
");
            // Marker rows and paged rows are read as separate result sets with different column
            // lists, so the reader's Read calls must follow this order.
            sb.AddRange(BuildQuery_SelectInLogDB(searchParameters, helper, "E.[ServiceId],E.[NumberOfRows],E.[RowNumber]," + allEventDetailsInResult, sortOrderString, "WHERE E.[RowNumber] < 0"));
            sb.AddRange(BuildQuery_SelectInLogDB(searchParameters, helper, "E.[ServiceId]," + allEventDetailsInResult, sortOrderString, "WHERE E.[RowNumber] >= 0"));
        }
        else
        {
            // Several or no services – only the status code, oldest and newest event per service.
            sb.Add(@"
SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -1 AS [RowNumber],
    (SELECT COUNT(*) FROM [SearchResult_Outer2] E2 WHERE [E].[ServiceId]=[E2].[ServiceId]) AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_StatusCode]=1

UNION

SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -2 AS RowNumber, 0 AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_Oldest]=1

UNION

SELECT
    [EventId], [LogStatusCodeId], [ServiceId], [TransportContractId], [LogDatabaseId], -3 AS RowNumber, 0 AS [NumberOfRows]" + messageTypeField + @"
FROM [SearchResult_Outer2] E
WHERE [RowNumber_Newest]=1
");
            // For zero or several services no paged set is produced and the WHERE filter is empty.
            sb.AddRange(BuildQuery_SelectInLogDB(searchParameters, helper, "E.[ServiceId],E.[NumberOfRows],E.[RowNumber]," + allEventDetailsInResult, sortOrderString, ""));
        }

        # region LogStatusCodes
        sb.Add(@"

-- get status codes
SELECT DISTINCT SR.[ServiceId], SR.[EventId], LSC.* 
FROM @result AS SR
JOIN [LogStatusCodes] LSC WITH (NOLOCK) ON (LSC.[LogStatusCodeId]=SR.[LogStatusCodeId]);
");
        #endregion

        # region Services 
        sb.Add(@"
-- get services
SELECT DISTINCT S.* 
FROM @result AS SR
JOIN [Services] S WITH (NOLOCK) ON (S.[ServiceId]=SR.[ServiceId])
WHERE SR.[RowNumber]=-1;
");
        #endregion

        #region Transport Contract
        sb.Add(@"
-- get transportcontracts
SELECT DISTINCT SR.[ServiceId], TC.* 
FROM @result AS SR
JOIN [TransportContracts] TC WITH (NOLOCK) ON (TC.[TransportContractId]=SR.[TransportContractId])
WHERE SR.[RowNumber]=-1;
");
        #endregion

        return new ParametersQuery()
        {
            Parameters = parameters,
            QueryList = sb,
            LogDatabasesSql = logDatabasesSql
        };
    }

    private ParametersQuery FlowSearch_BuildQuery(SearchParameters searchParameters, DynamicParameters parametersRaw, bool onOwnServers, List<LogDatabaseRoute> routes, FlowSearchHelper helper)
    {
        // Every Log Database is read through its linked server on this path.
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: false);
        }

        int start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        int end = (start - 1) + searchParameters.NumberOfItems;

        List<string> parameters = [];
        string logDatabasesSql = BuildQuery_SearchInLogDB(searchParameters, helper, parameters, parametersRaw, out bool includeMessageTypeName);

        helper.GetAllFieldsInResult(includeMessageTypeName, out string allEventDetailsInResult, out string allEventDetailsInResultSelectWhereIn);
        var groupBy = helper.GetGroupBy(searchParameters, false, out _, out _);
        string postGroupFilters = GetPostGroupFilters(searchParameters, helper, null, parameters);
        string postGroupValues = helper.GetPostGroupValues(searchParameters, false);

        string sortOrderString = GetSortOrderString(searchParameters);

        string messageTypeDefinition = (includeMessageTypeName) ? ", [MessageTypeName] NVARCHAR(256)" : "";
        string messageTypeField = (includeMessageTypeName) ? ", [MessageTypeName]" : "";

        // Added once here; a second Add with the same name in this query would replace the value.
        parametersRaw.Add("@start", start);
        parametersRaw.Add("@end", end);

        var sb = new List<string>();

        sb.Add(@$"DECLARE @result TABLE ([EventId] UNIQUEIDENTIFIER, [LogDatabaseId] INT{messageTypeDefinition})

{helper.StandardGroupedSelect(groupBy, postGroupValues, postGroupFilters, sortOrderString, $"[SR].[EventId], [SR].[LogDatabaseId], SR.[LogDateTime], SR.[SequenceNo]{messageTypeField}", logDatabasesSql)}

,[SearchResult_Outer] AS (
    SELECT 
        *,
        ROW_NUMBER() OVER(ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber] 
    FROM [SearchResult] SR
)

INSERT INTO @result 
    SELECT DISTINCT [EventId], [LogDatabaseId]{messageTypeField}
    FROM [SearchResult_Outer]
    WHERE [RowNumber] BETWEEN @start AND @end");
        sb.AddRange(PageDetails(searchParameters, helper, allEventDetailsInResult, sortOrderString));

        return new ParametersQuery()
        {
            Parameters = parameters,
            QueryList = sb,
            LogDatabasesSql = logDatabasesSql
        };
    }

    /// <summary>
    /// Reads the page whose keys are in @result: its events, their search field values, each with
    /// the number of values its field has on the event, and their comments.
    /// </summary>
    private List<string> PageDetails(SearchParameters searchParameters, FlowSearchHelper helper, string allEventDetailsInResult, string sortOrderString)
    {
        var sb = BuildQuery_SelectInLogDB(searchParameters, helper, allEventDetailsInResult, sortOrderString);

        // Values of 0 or less fall back to 10 search field values and 10 comments.
        int numberOfSearchFieldValues = DefaultIfNull(searchParameters.NumberOfSearchFieldValues, 10);
        int numberOfEventComments = DefaultIfNull(searchParameters.NumberOfEventComments, 10);

        # region Search Values
        // The helper queries read from the table variable @result, which exists only in this
        // batch, so the reads depend on running in the same command.
        var withSearchValuesToDisplay = helper.GetWithSearchValuesToDisplay(searchParameters.LogDatabases, searchParameters.SearchFieldsToDisplay, "@result", false);
        var withCommentsToDisplay = helper.GetWithCommentsToDisplay(searchParameters.LogDatabases, searchParameters.EventCommentsToDisplay, "@result", false);
        sb.Add($@"
    -- get search fields, each with the number of values of its field
    ;WITH [SFV] AS ({withSearchValuesToDisplay}),
    [SFVC] AS (SELECT *, COUNT(*) OVER (PARTITION BY [EventId], [SearchFieldId]) AS [TotalNumberOfValues] FROM [SFV])
    SELECT * FROM [SFVC] WHERE [SFVC].[SearchValueNumber] BETWEEN 1 AND {numberOfSearchFieldValues};

    -- get event comments
    ;WITH [EC] AS ({withCommentsToDisplay}) 
    SELECT * FROM [EC] WHERE [EC].[EventCommentNumber] BETWEEN 1 AND {numberOfEventComments};");
        #endregion

        return sb;
    }

    private async Task<List<FlowSearchResult.FlowSearchResultService>> FlowSearch_ServicesByTransportContractCoreAsync(SearchParameters searchParameters, List<int> serviceIds, bool onOwnServers, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        // Every Log Database is read through its linked server on this path.
        var helper = new FlowSearchHelper(connectionString, currentUser) { NeverOnItsOwnServer = !onOwnServers };
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: false);
        }

        var parametersRaw = DefaultLogDateTimeParameters(searchParameters);
        var p = FlowSearch_BuildQueryForService(searchParameters, parametersRaw, serviceIds);

        try
        {
            AddParameters(parametersRaw, p.Parameters);
            if (serviceIds != null && serviceIds.Count > 0)
            {
                IdArrayTableType.AddIdTableValuedParameter(parametersRaw, serviceIds, "serviceIds");
            }

            using DbConnection databaseConnection = CreateConnection();

            using var grid = await databaseConnection.QueryMultipleAsync(SearchCommand(p.Query, parametersRaw, cancellationToken)).ConfigureAwait(false);

            // The result sets below are read synchronously, so cancel the running command when the token fires.
            using CancellationTokenRegistration registration = cancellationToken.Register(command => ((IDbCommand)command).Cancel(), grid.Command);

            Dictionary<int, FlowSearchResult.FlowSearchResultService> dictByServiceId = [];

            // Status code (-1), oldest (-2) and newest (-3) event per service
            grid.Read<int, int, int, FlowSearchResult.FlowSearchResultEvent, int>((serviceId, numberOfRows, rowNumber, e) =>
            {
                if (!dictByServiceId.ContainsKey(serviceId))
                {
                    dictByServiceId[serviceId] = new FlowSearchResult.FlowSearchResultService();
                }

                if (numberOfRows > 0)
                {
                    dictByServiceId[serviceId].TotalNumberOfEvents = numberOfRows;
                }

                if (rowNumber == -1)
                {
                    dictByServiceId[serviceId].Event = e;
                    // Only the -1 row carries NumberOfRows, the count of matching events in the
                    // service, and it creates the Events list the paged rows are added to.
                    dictByServiceId[serviceId].TotalNumberOfEvents = numberOfRows;
                    dictByServiceId[serviceId].Events = [];
                }
                else if (rowNumber == -2)
                {
                    dictByServiceId[serviceId].OldestEvent = e;
                }
                else if (rowNumber == -3)
                {
                    dictByServiceId[serviceId].NewestEvent = e;
                }

                return 1;
            }, "ServiceId, NumberOfRows, RowNumber, EventId").ToList();

            // Paged events (single service only)
            if (serviceIds != null && serviceIds.Count == 1)
            {
                grid.Read<int, FlowSearchResult.FlowSearchResultEvent, int>((serviceId, e) =>
                {
                    // Paged rows come only for services with a -1 row, so the lookup finds an
                    // entry and Events is already created.
                    dictByServiceId[serviceId].Events.Add(e);
                    return 1;
                }, "ServiceId, EventId");
            }

            // Status codes
            grid.Read<int, Guid, LogStatusCode, int>((serviceId, eventId, LSC) =>
            {
                var service = dictByServiceId[serviceId];
                // Event, OldestEvent and NewestEvent may be the same event; the first match wins,
                // so a shared status code is attached only once.
                if (service.Event.EventId == eventId)
                {
                    service.Event.LogStatusCode = LSC;
                }
                else if (service.OldestEvent.EventId == eventId)
                {
                    service.OldestEvent.LogStatusCode = LSC;
                }
                else if (service.NewestEvent.EventId == eventId)
                {
                    service.NewestEvent.LogStatusCode = LSC;
                }

                return 1;
            }, "EventId, LogStatusCodeId");

            // Services
            foreach (Model.Config.Service service in grid.Read<Model.Config.Service>())
            {
                // Service rows come from -1 marker rows, so every ServiceId read here already has
                // an entry.
                dictByServiceId[service.ServiceId.Value].Service = service;
            }

            // Transport contracts
            grid.Read<int, TransportContract, int>((serviceId, tc) =>
            {
                dictByServiceId[serviceId].TransportContract = tc;
                return 1;
            }, "TransportContractId");

            // Services are ordered by their most severe event's timestamp, newest first.
            return dictByServiceId.Values.OrderByDescending(s => s.Event.LogDateTime).ToList();
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch))
                .LogError(ex, "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{p.LogDatabasesSql}\r\n'", searchParameters.From, searchParameters.To, p.LogDatabasesSql);

            throw;
        }
    }
}
