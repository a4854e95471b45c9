/*
 * Counts the logged events that match a search in each Log Database, or tells whether any event
 * matches at all, by building one T-SQL batch and running it through Dapper. Both public entry
 * points return early on a missing or empty Log Database list. Otherwise they pass
 * WithLinkedServerFallbackAsync a core method that takes an own-server flag and a list collecting
 * each database's route. The count core tries three paths in order: an opened-group count per
 * server, a whole grouped search on the one shared server, and a per-database mix. In that mix,
 * some branches run on their own server into declared variables and the rest are read as one UNION
 * ALL. A failure that is not a cancellation goes through ForgetLocationIfStale, is logged and is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Five minutes, given by SearchCommand to every command in place of the provider's default
    /// timeout.
    /// </summary>
    private const int SearchCommandTimeoutSeconds = 300;
    /// <summary>
    /// Joins the per-database SELECTs; ALL keeps duplicate rows, which the later COUNT_BIG(DISTINCT
    /// [EventId]) collapses within each Log Database.
    /// </summary>
    private const string UnionAllLogDatabases = "UNION ALL";
    private const string WholePageParameter = "@nnWholePage";
    private const int MaxGroupByValues = 4;
    private const string PageGroupsTable = "@nnPageGroups";
    private const int MaxPageGroupValueLength = 4000;
    private const int DeepPageSampleKeys = 1_000;

    public int MaxRemotePageRows { get; set; } = 5_000;

    public int MaxGroupFactRows { get; set; } = 20_000;

    /// <summary>
    /// Buffered text command with no transaction: the whole result is read into memory before
    /// QueryAsync returns, and the token can cancel the running command.
    /// </summary>
    private static CommandDefinition SearchCommand(string sql, DynamicParameters parameters, CancellationToken cancellationToken) =>
        new(sql, parameters, null, SearchCommandTimeoutSeconds, CommandType.Text, CommandFlags.Buffered, cancellationToken);

    public async Task<FlowSearchCount> FlowSearchCountAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Null and empty lists both give a zero total and an empty per-database list without
        // touching the database.
        if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
        {
            return new FlowSearchCount
            {
                TotalNumberOfItemsAvailable = 0,
                SearchCountInLogDatabases = []
            };
        }

        // All SQL building happens inside the lambda, so every call of it starts from fresh
        // parameters and a fresh helper.
        return await this.WithLinkedServerFallbackAsync(
            searchParameters,
            (onOwnServers, routes) => this.FlowSearchCountCoreAsync(searchParameters, onOwnServers, routes, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    private async Task<FlowSearchCount> FlowSearchCountCoreAsync(SearchParameters searchParameters, bool onOwnServers, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        var p = DefaultLogDateTimeParameters(searchParameters);
        var parameters = new List<string>();
        // The helper is built per call so the own-server permission it carries matches this
        // attempt; p and parameters collect everything the linked-server branches add, and they
        // are merged only just before execution.
        var helper = new FlowSearchHelper(connectionString, currentUser) { NeverOnItsOwnServer = !onOwnServers };

        if (onOwnServers)
        {
            // Only tried when own-server runs are allowed; a non-null result is the final answer,
            // while null falls through to the paths below.
            var openedGroup = await this.OpenedGroupCountPerServerAsync(searchParameters, helper, routes, cancellationToken).ConfigureAwait(false);
            if (openedGroup != null)
            {
                return openedGroup;
            }
        }

        // A grouped search runs whole on the server of its Log Databases when it can, counting the events of its groups there.
        if (searchParameters.GroupBy is { Count: > 0 } && WholeSearchCanRunOnItsServer(searchParameters, helper))
        {
            // The lambda uses its own parameter bag and list, separate from p and parameters, so
            // abandoning this path leaves the per-database path below untouched.
            var there = helper.NamedOnTheirOwnServer(searchParameters.LogDatabases, () =>
            {
                var onItsOwn = DefaultLogDateTimeParameters(searchParameters);
                var onItsOwnParameters = new List<string>();
                var branches = string.Empty;
                foreach (var logDatabase in searchParameters.LogDatabases)
                {
                    var branch = GetFlowSearchWhereFilter(
                        searchParameters,
                        helper,
                        logDatabase,
                        onItsOwnParameters,
                        onItsOwn,
                        true,
                        out _,
                        null,
                        true,
                        true,
                        true);
                    // UNION ALL goes only between branches: two Log Databases give "(b1)\r\nUNION
                    // ALL\r\n(b2)".
                    branches = branches.Length == 0 ? $"({branch})\r\n" : $"{branches}{UnionAllLogDatabases}\r\n({branch})";
                }
                return new BuiltSearch(GroupedEventCountSql(searchParameters, helper, onItsOwnParameters, onItsOwn, branches), onItsOwn, onItsOwnParameters);
            });
            // Null when the remote script cannot be built, in which case the search continues with
            // the per-database path below.
            var groupedWhole = WholeSearchOnItsServer(searchParameters, helper, there);
            if (groupedWhole != null)
            {
                // Routes are recorded only once the whole search is committed to, so a fallback
                // leaves no whole-search entries behind.
                NoteWholeSearch(routes, searchParameters);
                try
                {
                    // there.Raw already holds the date range and any pulled columns added by
                    // WholeSearchOnItsServer; the collected filter parameters join it here.
                    AddParameters(there.Raw, there.Parameters);
                    var groupedCounted = new FlowSearchCount();
                    var groupedRows = await this.RawQuery_CountAsync(groupedWhole, there.Raw, cancellationToken).ConfigureAwait(false);
                    // Zero-count rows are dropped, so a Log Database with no match is absent from
                    // the list; the total sums the rest, e.g. 3 and 5 give 8.
                    groupedCounted.SearchCountInLogDatabases = groupedRows
                        .Where(db => db.TotalNumberOfItemsAvailable > 0)
                        .ToList();
                    groupedCounted.TotalNumberOfItemsAvailable = groupedCounted.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
                    return groupedCounted;
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    // The filter excludes cancellation, so a cancelled search is neither logged
                    // nor passed to ForgetLocationIfStale; the exception is always rethrown.
                    ForgetLocationIfStale(ex);
                    GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(ex, "SQL Query failed on the server of the Log Databases: '{Sql}'", there.Sql);
                    throw;
                }
            }
        }

        var logDatabasesSql = string.Empty;

        var branchScripts = new List<string>();
        var branchSelects = new List<string>();
        // Each Log Database either counts on its own server into a variable such as @LogDbCount_7
        // or adds its filter to the linked-server UNION ALL, and the choice can differ from one
        // Log Database to the next.
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            var branchCountParameter = $"@LogDbCount_{logDatabase.LogDatabaseId}";
            // The wrapper turns the branch into one distinct-event count assigned to @nnResult;
            // the BIGINT variable named here is the one the SELECT below reads.
            if (TryRunOnItsOwnServer(searchParameters, helper, logDatabase, parameters, p, true, null,
                branch => $"SELECT @nnResult = COUNT_BIG(DISTINCT [B].[EventId]) FROM ({branch}) AS [B] OPTION (RECOMPILE)",
                "BIGINT", branchCountParameter,
                out var branchCountScript))
            {
                // Each DECLARE must precede the script that fills it, and all scripts must precede
                // the final SELECTs, which is why scripts and selects are kept in separate lists.
                branchScripts.Add("DECLARE " + branchCountParameter + " BIGINT;\r\n" + branchCountScript);
                // ISNULL turns a variable that was never set into 0, and the positive-count filter
                // later drops that row.
                branchSelects.Add($"SELECT ISNULL({branchCountParameter}, 0) AS [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: true);
                continue;
            }

            NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: false);
            var filter = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, p, true, out _, null, true, false, false);
            if (logDatabasesSql.Length == 0)
            {
                logDatabasesSql = $"({filter})\r\n";
            }
            else
            {
                logDatabasesSql = $"{logDatabasesSql}{UnionAllLogDatabases}\r\n({filter})";
            }
        }

        string sql;
        if (!string.IsNullOrEmpty(helper.GetGroupBy(searchParameters, false, out _, out _, false, false)))
        {
            // A grouped search counts the events of its groups.
            sql = GroupedEventCountSql(searchParameters, helper, parameters, p, logDatabasesSql);
        }
        else
        {
            // The linked-server union is counted in one SELECT split by LogDatabaseId, and each
            // own-server Log Database adds a one-row SELECT with the same two columns; e.g. two
            // linked and one own-server Log Database give two SELECTs joined by UNION ALL.
            var aggregationBranches = new List<string>();
            if (logDatabasesSql.Length > 0)
            {
                aggregationBranches.Add($"""

                                         SELECT
                                             COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
                                             [LogDatabaseId]
                                         FROM ({logDatabasesSql}) AS [SRLogs]
                                         GROUP BY [LogDatabaseId]
                                         """);
            }
            aggregationBranches.AddRange(branchSelects);

            // The DECLAREs and scripts come first in the batch so their variables are set before
            // the final UNION ALL reads them.
            sql = string.Concat(branchScripts)
                + string.Join("\r\nUNION ALL\r\n", aggregationBranches)
                + " OPTION (RECOMPILE)";
        }
        try
        {
            // Parameters are merged only now, after every branch and the grouped text have added
            // theirs.
            AddParameters(p, parameters);
            var counted = new FlowSearchCount();
            var rows = await this.RawQuery_CountAsync(sql, p, cancellationToken).ConfigureAwait(false);
            counted.SearchCountInLogDatabases = rows
                .Where(logDatabase => logDatabase.TotalNumberOfItemsAvailable > 0)
                .ToList();
            counted.TotalNumberOfItemsAvailable = counted.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
            return counted;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            ForgetLocationIfStale(ex);
            // The logged text shows the date range and the linked-server union only; own-server
            // scripts are not part of it.
            var logEntry =
                 $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{logDatabasesSql}\r\n'";
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(ex, logEntry);
            throw;
        }
    }

    /// <summary>
    /// Builds the grouped statement over the given UNION ALL text and appends a per-Log-Database
    /// count of distinct events over [SearchResult], which the text from StandardGroupedSelect has
    /// to define. The filters receive the caller's p and parameters, so the callers' AddParameters
    /// must run before execution.
    /// </summary>
    private string GroupedEventCountSql(SearchParameters searchParameters, FlowSearchHelper helper, List<string> parameters, DynamicParameters p, string logDatabasesSql)
    {
        var groupBy = helper.GetGroupBy(searchParameters, false, out _, out _, false, false);
        var groupedFilters = GetPostGroupFilters(searchParameters, helper, null, parameters, "#SearchResult_Inner");
        var groupResultValues = helper.GetPostGroupValues(searchParameters, false, true);
        var groupSizeFilter = GroupSizeFilter(searchParameters, p);

        // The group-size filter sits between FROM [SearchResult] E and GROUP BY, so its text must
        // fit there; an event in several groups is still counted once per Log Database.
        return helper.StandardGroupedSelect(groupBy, groupResultValues, groupedFilters, null, "[SR].*", logDatabasesSql)
            + $"""

               SELECT
                   COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
                   [LogDatabaseId]
               FROM [SearchResult] E
               {groupSizeFilter}
               GROUP BY [LogDatabaseId] OPTION (RECOMPILE)
               """;
    }

    // Whether the whole grouped search can run on its owning server instead of over the linked server: every Log Database
    // names its database and lives on one shared server, none of the filters is on a Mapify field, and each Log Database
    // allows the whole search on its own server.
    private static bool WholeSearchCanRunOnItsServer(SearchParameters searchParameters, FlowSearchHelper helper)
    {
        var logDatabases = searchParameters.LogDatabases;
        // Every server is compared with the first Log Database's server, ignoring case, so names
        // differing only in case count as one server.
        return logDatabases is { Count: > 0 }
            && logDatabases.All(db => !string.IsNullOrWhiteSpace(db.Database) && string.Equals(db.Server, logDatabases[0].Server, StringComparison.OrdinalIgnoreCase))
            && !helper.FiltersOnAMapifyField(searchParameters)
            && logDatabases.All(db => helper.CanRunOnItsOwnServer(db, RemoteSearchForm.WholeSearch));
    }

    private static string WholeSearchOnItsServer(SearchParameters searchParameters, FlowSearchHelper helper, BuiltSearch search, IEnumerable<RemoteLogDatabaseBranch.Table> moreTables = null)
    {
        // The first Log Database stands for all of them, since WholeSearchCanRunOnItsServer has
        // already required one shared server.
        var logDatabase = searchParameters.LogDatabases[0];

        var pulledColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // SET NOCOUNT ON is prefixed to the remote text; the id tables go first, then any extra
        // tables, and pulledColumns, whose keys compare ignoring case, is filled by Build.
        var script = RemoteLogDatabaseBranch.Build(logDatabase.Server, logDatabase.Database, "SET NOCOUNT ON;\r\n" + search.Sql, search.Parameters, TablesForAnotherServer(searchParameters, helper).Concat(moreTables ?? Enumerable.Empty<RemoteLogDatabaseBranch.Table>()), null, null, pulledColumns);

        // Null makes the caller fall back to the per-database path, and it is logged at
        // Information level rather than as an error.
        if (script == null)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogInformation("The Log View search could not run on the server '{Server}' of its Log Databases and reads them through the linked server instead.", logDatabase.Server);
            return null;
        }

        // The pulled columns ride along as string search parameters.
        foreach (var column in pulledColumns)
        {
            // They are added to Raw, the bag the caller executes.
            search.Raw.Add(column.Key, column.Value, DbType.String);
        }
        return script;
    }

    private static void NoteWholeSearch(List<LogDatabaseRoute> routes, SearchParameters searchParameters)
    {
        // A null route list means no route report is wanted; otherwise every Log Database is
        // recorded as searched on its own server in the whole-search form.
        if (routes == null)
        {
            return;
        }
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            routes.Add(new LogDatabaseRoute(logDatabase, LogSearchRouteKind.OwnServer, RemoteSearchForm.WholeSearch));
        }
    }

    // The search's id lists, passed along to the other server as tables.
    private static List<RemoteLogDatabaseBranch.Table> TablesForAnotherServer(SearchParameters searchParameters, FlowSearchHelper helper)
    {
        // Only non-empty id lists become tables; endpoint and message type ids are declared INT
        // but widened to long for the table values, while agent values are BIGINT already.
        var tables = new List<RemoteLogDatabaseBranch.Table>();
        if (searchParameters.EndPoints is { Count: > 0 })
        {
            tables.Add(new("@endPointIds", "Id", "INT", EndPointIds(searchParameters).Select(id => (long)id)));
        }
        if (searchParameters.MessageTypes is { Count: > 0 })
        {
            tables.Add(new("@messageTypeIds", "Id", "INT", MessageTypeIds(searchParameters).Select(id => (long)id)));
        }
        if (searchParameters.LogAgents is { Count: > 0 })
        {
            tables.Add(new("@agentSourceIds", "Value", "BIGINT", LogAgentValueIds(searchParameters)));
        }
        tables.AddRange(helper.ConfigurationTables(searchParameters));
        return tables;
    }

    public async Task<bool> FlowSearchAnyAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Both checks run before the empty-list check, so a grouped or post-group-filtered search
        // throws even with no Log Databases.
        if (searchParameters.GroupBy is { Count: > 0 })
        {
            throw new ArgumentException("A search with a group-by cannot be answered by its first event.", nameof(searchParameters));
        }

        if (searchParameters.PostGroupFilterGroups is { Count: > 0 })
        {
            throw new ArgumentException("A search with post-group filters cannot be answered by its first event.", nameof(searchParameters));
        }

        if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
        {
            return false;
        }

        return await this.WithLinkedServerFallbackAsync(
            searchParameters,
            (onOwnServers, routes) => this.FlowSearchAnyCoreAsync(searchParameters, onOwnServers, routes, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    private async Task<bool> FlowSearchAnyCoreAsync(SearchParameters searchParameters, bool onOwnServers, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        var p = DefaultLogDateTimeParameters(searchParameters);
        var parameters = new List<string>();
        var helper = new FlowSearchHelper(connectionString, currentUser) { NeverOnItsOwnServer = !onOwnServers };

        var logDatabaseSelects = new List<string>();

        var branchScripts = new List<string>();
        var branchProbes = new List<string>();
        // An own-server Log Database sets @LogDbAny_{id} to 1 when its branch has a row; if the
        // script never sets it, the variable keeps the NULL from its DECLARE and its probe yields
        // nothing.
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            var branchFoundParameter = $"@LogDbAny_{logDatabase.LogDatabaseId}";
            if (TryRunOnItsOwnServer(searchParameters, helper, logDatabase, parameters, p, true, null,
                branch => $"SELECT TOP (1) @nnResult = 1 FROM ({branch}) AS [B]",
                "INT", branchFoundParameter,
                out var branchFoundScript))
            {
                branchScripts.Add("DECLARE " + branchFoundParameter + " INT;\r\n" + branchFoundScript);
                branchProbes.Add($"SELECT 1 AS [Found] WHERE {branchFoundParameter} = 1");
                NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: true);
                continue;
            }

            NoteRoute(routes, helper, searchParameters, logDatabase, onItsOwnServer: false);
            var filter = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, p, true, out _, null, true, false, false);
            logDatabaseSelects.Add($"({filter})");
        }

        var logDatabasesSql = string.Join("\r\nUNION ALL\r\n", logDatabaseSelects);
        // Used as is only when every Log Database is read over the linked server; TOP (1) lets the
        // server stop at the first matching row.
        var sql = $"""

                   SELECT TOP (1) 1
                   FROM ({logDatabasesSql}) AS [SRLogs]
                   """;

        // With any own-server probe the query is replaced: scripts run first, then one probe per
        // own-server Log Database plus one for the linked-server union, if any, e.g. three probes
        // for one linked and two own-server Log Databases. With only own-server Log Databases, the
        // empty FROM above is never used.
        if (branchProbes.Count > 0)
        {
            var probes = new List<string>();
            if (logDatabaseSelects.Count > 0)
            {
                probes.Add($"SELECT 1 AS [Found] FROM ({logDatabasesSql}) AS [SRLogs]");
            }
            probes.AddRange(branchProbes);

            sql = string.Concat(branchScripts)
                + $"""

                   SELECT TOP (1) [Found]
                   FROM ({string.Join("\r\nUNION ALL\r\n", probes)}) AS [AnyLogDatabase]
                   """;
        }
        try
        {
            AddParameters(p, parameters);
            // The connection lives only for this query and is disposed when the method returns.
            using var connection = this.CreateConnection();
            var found = await connection.QueryAsync<int>(SearchCommand(sql, p, cancellationToken)).ConfigureAwait(false);
            // Any returned row means a match; its value, always 1, is not read.
            return found.Any();
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            ForgetLocationIfStale(ex);
            var logEntry =
                $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIMEOFFSET(7) = '{searchParameters.To}'\r\n{logDatabasesSql}\r\n'";
            GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogError(ex, logEntry);
            throw;
        }
    }

    // Records whether a Log Database was searched on its own server or read over the linked server, for the diagnostic route report.
    private static void NoteRoute(List<LogDatabaseRoute> routes, FlowSearchHelper helper, SearchParameters searchParameters, Model.Config.LogDatabase logDatabase, bool onItsOwnServer, RemoteSearchForm? form = null)
    {
        // A null list turns route recording off.
        if (routes == null)
        {
            return;
        }
        if (onItsOwnServer)
        {
            // Without an explicit form, BranchForm derives it from the search.
            routes.Add(new LogDatabaseRoute(logDatabase, LogSearchRouteKind.OwnServer, form ?? BranchForm(searchParameters, helper)));
            return;
        }
        // A linked-server Log Database is recorded only when the search sets Route, unlike
        // own-server ones; IsReadOnConfigInstance decides between OverTheLinkedServer and
        // Unreachable.
        if (searchParameters.Route != null)
        {
            routes.Add(new LogDatabaseRoute(logDatabase, helper.IsReadOnConfigInstance(logDatabase) ? LogSearchRouteKind.ConfigurationServer : LogSearchRouteKind.LinkedServer, RemoteSearchForm.Branch));
        }
    }
}
