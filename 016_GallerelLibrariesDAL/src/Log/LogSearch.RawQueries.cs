/*
 * Runs the data-access queries behind event search. Event detail rows come back flat from a stored
 * procedure and are regrouped into events, their search fields and each field's distinct values.
 * Grouped search rows are folded into groups that carry values, counts and per-column summaries.
 * For a grouped search over log databases on several servers, GroupFactsAsync splits the databases
 * into per-server shares and asks each remote server for its own groups. It collects each share's
 * rows as XML in a GroupFacts object and reuses that object through SharedGroupFacts. Whenever a
 * split is not possible or a result is too large, it returns null.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.StaticLoggerFactory;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.DAL.Log
{
    public partial class LogSearch : DataAccess
    {
        /// <summary>
        /// Count FlowSearchFieldValues
        /// </summary>
        public int FlowSearchFieldValuesCount(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
        {
            var p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);

            using var cn = CreateConnection();
            return cn!.Query<int>("Log_SearchFieldValues_CountByEventId", p, commandType: System.Data.CommandType.StoredProcedure).First();
        }

        private DynamicParameters FlowSearchFieldValues_CreateDefaultSelectParameters(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@eventId", queryParameters.EventId);
            parameters.Add("@searchFieldId", queryParameters.SearchFieldId);
            parameters.Add("@logServerName", queryParameters.LogDatabase.Server);
            parameters.Add("@logDatabaseName", queryParameters.LogDatabase.Database);
            // A null filter is sent as an empty string, so the procedure never receives a null
            // filter.
            parameters.Add("@filter", queryParameters.Filter ?? string.Empty);

            return parameters;
        }

        /// <summary>
        /// Rebuilds the event, search field and value tree from flat joined rows. The procedure
        /// must return rows ordered by event and then by search field, because grouping only
        /// compares each row with the previous one.
        /// </summary>
        private List<FlowEventDetailsEvent> QueryFlowEvent(string procedureName, DynamicParameters p)
        {
            FlowEventDetailsEvent? current = null;
            FlowEventDetailsSearchField? currentSearchField = null;
            var flowEventDetailsEvents = new List<FlowEventDetailsEvent>();
            var searchFieldValueIds = new HashSet<Guid>();

            using var cn = CreateConnection();
            // Dapper cuts each row into three objects at the SearchFieldId and SearchFieldValueId
            // columns. The mapped return value is not used, because the result is built in
            // flowEventDetailsEvents through the closure.
            cn!.Query<FlowEventDetailsEvent, FlowEventDetailsSearchField, FlowEventDetailsSearchFieldValue, FlowEventDetailsEvent>(
                procedureName,
                (e, sf, sfv) =>
                {
                    if (e is not null)
                    {
                        // A new EventId starts a new event and clears the current search field, so
                        // a field with the same id under the next event is not merged into the
                        // previous one.
                        if (current is null || current.EventId != e.EventId)
                        {
                            current = e;
                            current.EventDetailsSearchFields = [];
                            flowEventDetailsEvents.Add(current);
                            currentSearchField = null;
                        }
                    }

                    if (sf is not null)
                    {
                        // A change of SearchFieldId starts a new field and resets the seen-value
                        // set, so value ids are deduplicated per field only.
                        if (currentSearchField is null || sf.SearchFieldId != currentSearchField.SearchFieldId)
                        {
                            currentSearchField = sf;
                            currentSearchField.SearchFieldValues = [];
                            searchFieldValueIds = [];
                            current.EventDetailsSearchFields.Add(sf);
                        }
                    }

                    // HashSet.Add returns false for a value id already seen in this field, so a
                    // value repeated by the join is added once.
                    if (currentSearchField is not null && sfv is not null && currentSearchField.SearchFieldId == sf.SearchFieldId && searchFieldValueIds.Add(sfv.SearchFieldValueId))
                    {
                        currentSearchField.SearchFieldValues.Add(sfv);
                    }

                    return current;
                }, p, splitOn: "SearchFieldId,SearchFieldValueId", commandType: System.Data.CommandType.StoredProcedure);

            return flowEventDetailsEvents;
        }

        private async Task<List<FlowSearchResultLazyGroupBy>> RawQuery_LazyGroupByAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
        {
            return FoldLazyGroupByRows(await RawQuery_GroupRowsAsync(sql, p, cancellationToken).ConfigureAwait(false));
        }

        private async Task<List<FlowSearchResultGroupByValues>> RawQuery_GroupRowsAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
        {
            // Suppress keeps the query out of any ambient transaction, and async flow lets the
            // scope follow the awaits below.
            using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress, TimeSpan.Zero, System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

            using var connection = await GetSqlConnectionWithoutEnlistmentAsync(cancellationToken).ConfigureAwait(false);
            // The connection is opened with enlistment turned off, so it also stays out of a
            // transaction that already exists.
            var groups = await connection.QueryAsync<FlowSearchResultGroupByValues>(SearchCommand(sql, p, cancellationToken)).ConfigureAwait(false);

            scope.Complete();

            return groups.AsList();
        }

        /// <summary>
        /// Merges rows into one group per GroupNumber, keeping the order in which each group number
        /// first appears. A row with RowNumber below int.MaxValue carries the group's facts and
        /// values. A row with RowNumber equal to int.MaxValue and a ColumnNumber carries a summary
        /// for one column.
        /// </summary>
        private static List<FlowSearchResultLazyGroupBy> FoldLazyGroupByRows(IEnumerable<FlowSearchResultGroupByValues> flowSearchResultGroupByValues)
        {
            var lazyGroupsByGroupNumber = new Dictionary<long, FlowSearchResultLazyGroupBy>();
            var result = new List<FlowSearchResultLazyGroupBy>();

            foreach (var row in flowSearchResultGroupByValues)
            {
                FlowSearchResultLazyGroupBy group;
                // Later rows for the same group number overwrite these facts whenever their value
                // is not null.
                if (lazyGroupsByGroupNumber.ContainsKey(row.GroupNumber))
                {
                    group = lazyGroupsByGroupNumber[row.GroupNumber];
                }
                else
                {
                    group = new FlowSearchResultLazyGroupBy
                    {
                        Events = [],
                        Values = [],
                        GroupSummaries = [],
                        GroupNumber = row.GroupNumber
                    };
                    result.Add(group);
                    lazyGroupsByGroupNumber.Add(row.GroupNumber, group);
                }

                if (row.RowNumber < int.MaxValue)
                {
                    if (row.NumberOfEvents.HasValue)
                    {
                        group.NumberOfEvents = row.NumberOfEvents.Value;
                    }

                    if (row.FirstLogDateTime.HasValue)
                    {
                        group.FirstLogDateTime = row.FirstLogDateTime.Value;
                    }

                    if (row.LastLogDateTime.HasValue)
                    {
                        group.LastLogDateTime = row.LastLogDateTime.Value;
                    }

                    if (row.LogStatusCodeType.HasValue)
                    {
                        group.LogStatusCodeType = row.LogStatusCodeType.Value;
                    }

                    // Values are taken in order and stop at the first null, so the row Value0 "A",
                    // Value1 null, Value2 "C" adds only "A". At most four values are read,
                    // matching the limit of four group-by columns in ServerShares.
                    if (row.Value0 is not null)
                    {
                        group.Values.Add(row.Value0);
                        if (row.Value1 is not null)
                        {
                            group.Values.Add(row.Value1);
                            if (row.Value2 is not null)
                            {
                                group.Values.Add(row.Value2);
                                if (row.Value3 is not null)
                                {
                                    group.Values.Add(row.Value3);
                                }
                            }
                        }
                    }
                }
                else if (row.ColumnNumber is not null)
                {
                    // Summary rows without an amount are ignored. Each distinct ColumnNumber gets
                    // one GroupSummary, found by a linear search.
                    if (row.ColumnAmount is not null)
                    {
                        var lazyGroupColumnValue = group.GroupSummaries.FirstOrDefault(s => s.ColumnNumber == row.ColumnNumber.Value);
                        if (lazyGroupColumnValue is null)
                        {
                            lazyGroupColumnValue = new Model.Api.v4.FlowSearchResult.GroupSummary
                            {
                                ColumnNumber = row.ColumnNumber.Value,
                                UniqueValues = []
                            };
                            group.GroupSummaries.Add(lazyGroupColumnValue);
                        }

                        // A row with a value adds that value and its amount, and keeps the total
                        // at least as large as the number of values listed. A row without a value
                        // sets the total directly. For example, ("x",5), ("y",3) and (null,40)
                        // give two unique values and a total of 40. If the null row comes first,
                        // the total still ends at 40 through Math.Max.
                        if (row.ColumnValue is not null)
                        {
                            lazyGroupColumnValue.UniqueValues.Add((row.ColumnValue, row.ColumnAmount.Value));
                            lazyGroupColumnValue.TotalNumberOfUniqueValues = Math.Max(lazyGroupColumnValue.TotalNumberOfUniqueValues, lazyGroupColumnValue.UniqueValues.Count());
                        }
                        else
                        {
                            lazyGroupColumnValue.TotalNumberOfUniqueValues = row.ColumnAmount.Value;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the grouped queries, this count runs on CreateConnection and has no suppressing
        /// transaction scope.
        /// </summary>
        private async Task<List<FlowSearchCountLogDatabase>> RawQuery_CountAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
        {
            using var m3Connection = CreateConnection();

            IEnumerable<FlowSearchCountLogDatabase> result = await m3Connection.QueryAsync<FlowSearchCountLogDatabase>(SearchCommand(sql, p, cancellationToken)).ConfigureAwait(false);

            return result.AsList();
        }

        private async Task<List<FlowSearchCountLogDatabaseGroupBy>> RawQuery_CountGroupAsync(string sql, DynamicParameters p, CancellationToken cancellationToken)
        {
            using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress, TimeSpan.Zero, System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

            using var m3Connection = await GetSqlConnectionWithoutEnlistmentAsync(cancellationToken).ConfigureAwait(false);
            IEnumerable<FlowSearchCountLogDatabaseGroupBy> result = await m3Connection.QueryAsync<FlowSearchCountLogDatabaseGroupBy>(SearchCommand(sql, p, cancellationToken)).ConfigureAwait(false);

            scope.Complete();

            return result.AsList();
        }

        /// <summary>
        /// Returns an opened connection that will not enlist in an ambient transaction. Without a
        /// connection string it falls back to CreateConnection.
        /// </summary>
        private async Task<DbConnection> GetSqlConnectionWithoutEnlistmentAsync(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return CreateConnection();
            }

            var builder = new SqlConnectionStringBuilder(connectionString)
            {
                Enlist = false
            };

            var connection = new SqlConnection(builder.ConnectionString);
            // If the open fails, the connection is disposed before the exception is rethrown, so a
            // failed open does not leave an undisposed connection behind.
            try
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                await connection.DisposeAsync().ConfigureAwait(false);
                throw;
            }

            return connection;
        }

        /// <summary>
        /// Returns null, meaning no per-server split, when any of these holds: there are no log
        /// databases, there is no group-by, more than four distinct columns are grouped, a
        /// post-group filter series mixes row and non-row terms, or helper.FiltersOnAMapifyField is
        /// true.
        /// </summary>
        private static List<ServerShare>? ServerShares(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper)
        {
            if (searchParameters.LogDatabases is null || searchParameters.LogDatabases.Count == 0 || searchParameters.GroupBy is null || searchParameters.GroupBy.Count == 0)
            {
                return null;
            }

            if (GroupByValueCount(searchParameters) > 4)
            {
                return null;
            }

            if (!PostGroupFiltersCanBeMerged(searchParameters, helper) || helper.FiltersOnAMapifyField(searchParameters))
            {
                return null;
            }

            return SplitByServer(searchParameters, helper);
        }

        /// <summary>
        /// Gives each server with eligible databases its own share, matching server names without
        /// regard to case. Databases that are unnamed or not eligible go into one local share that
        /// is added last. For example, A on S1, B on s1 and an ineligible C produce the shares S1
        /// {A, B} and here {C}.
        /// </summary>
        private static List<ServerShare>? SplitByServer(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper)
        {
            var here = new List<Model.Config.LogDatabase>();
            var byServer = new Dictionary<string, List<Model.Config.LogDatabase>>(StringComparer.OrdinalIgnoreCase);

            foreach (var logDatabase in searchParameters.LogDatabases!)
            {
                if (!string.IsNullOrWhiteSpace(logDatabase.Database) && helper.CanRunOnItsOwnServer(logDatabase, RemoteSearchForm.PerServer))
                {
                    if (!byServer.TryGetValue(logDatabase.Server, out var serverLogDatabases))
                    {
                        serverLogDatabases = [];
                        byServer.Add(logDatabase.Server, serverLogDatabases);
                    }

                    serverLogDatabases.Add(logDatabase);
                }
                else
                {
                    here.Add(logDatabase);
                }
            }

            // No eligible server, or one server with nothing left local, returns null because no
            // split into several shares results.
            if (byServer.Count == 0 || byServer.Count == 1 && here.Count == 0)
            {
                return null;
            }

            var shares = byServer.Values.Select(logDatabases => new ServerShare(false, logDatabases)).ToList();
            if (here.Count > 0)
            {
                shares.Add(new ServerShare(true, here));
            }

            return shares;
        }

        /// <summary>
        /// Each post-group filter series must consist entirely of on-row terms or entirely of other
        /// terms.
        /// </summary>
        private static bool PostGroupFiltersCanBeMerged(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper)
        {
            return helper.PostGroupSeries(searchParameters, null, new List<string>()).All(series => series.All(term => term.IsOnARow) || series.All(term => !term.IsOnARow));
        }

        // The number of distinct columns grouped by.
        private static int GroupByValueCount(Model.Log.Search.SearchParameters searchParameters)
        {
            // Duplicate (Id, Type) pairs count once, so grouping twice by the same column counts
            // as one value.
            return searchParameters.GroupBy!.Select(g => (g.Id, g.Type)).Distinct().Count();
        }

        private BuiltSearch GroupFactsStatement(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, ServerShare share)
        {
            var p = DefaultLogDateTimeParameters(searchParameters);
            var parameters = new List<string>();
            var there = !share.IsHere;
            // Both branches wrap the same search statement in GroupFacts(...). For a remote share,
            // the helper names the statement for that share's databases on their own server.
            // SearchStatement fills parameters as it builds the SQL.
            var sql = there ? helper.NamedOnTheirOwnServer(share.LogDatabases, () => GroupFactsSql(searchParameters, helper, share, parameters, p, true)) : GroupFactsSql(searchParameters, helper, share, parameters, p, false);
            return sql != null ? new BuiltSearch(sql, p, parameters) : null;
        }

        /// <summary>
        /// Any null return means the caller cannot use the per-server groups for this search.
        /// Routes for this search are appended to the routes list supplied by the caller.
        /// </summary>
        private async Task<GroupFacts?> GroupFactsAsync(Model.Log.Search.SearchParameters searchParameters, FlowSearchHelper helper, List<LogDatabaseRoute>? routes, SharedGroupFacts? shared, CancellationToken cancellationToken)
        {
            if (ServerShares(searchParameters, helper) is not { } shares)
            {
                return null;
            }

            // Facts already built for this search are reused, and their routes are appended again
            // for this caller.
            if (shared?.Facts is { } shared_facts)
            {
                routes?.AddRange(shared_facts.Routes);
                return shared_facts;
            }

            var sqls = new List<(string Sql, DynamicParameters Parameters)>();
            foreach (var share in shares)
            {
                var statement = GroupFactsStatement(searchParameters, helper, share);
                if (statement == null)
                {
                    return null;
                }

                var sql = statement.Sql;
                if (!share.IsHere)
                {
                    // The remote branch is built against the share's first log database, whose
                    // server every database in the share shares.
                    var logDatabase = share.LogDatabases[0];
                    var mirrors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sql = RemoteLogDatabaseBranch.Build(logDatabase.Server, logDatabase.Database, $"SET NOCOUNT ON;\r\n{statement.Sql}", statement.Parameters, TablesForAnotherServer(searchParameters, helper), null, null, mirrors);
                    // If any one remote branch cannot be built, the whole split is dropped and no
                    // share is queried.
                    if (sql is null)
                    {
                        GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogInformation("The grouped Log View search could not ask the server '{Server}' for its groups and reads its Log Databases through the linked server instead.", logDatabase.Server);
                        return null;
                    }

                    foreach (var mirror in mirrors)
                    {
                        // Names and values returned in mirrors become string parameters of this
                        // share's command.
                        statement.Raw.Add(mirror.Key, mirror.Value, System.Data.DbType.String);
                    }
                }

                AddParameters(statement.Raw, statement.Parameters);
                sqls.Add((sql, statement.Raw));
            }

            var facts = new GroupFacts
            {
                Values = GroupByValueCount(searchParameters),
                Series = helper.PostGroupSeries(searchParameters, null, new List<string>())
            };

            foreach (var share in shares)
            {
                foreach (var logDatabase in share.LogDatabases)
                {
                    if (!share.IsHere)
                    {
                        facts.Routes.Add(new LogDatabaseRoute(logDatabase, Model.Log.Search.LogSearchRouteKind.OwnServer, RemoteSearchForm.PerServer));
                    }
                    else if (searchParameters.Route is not null)
                    {
                        facts.Routes.Add(new LogDatabaseRoute(logDatabase, helper.IsReadOnConfigInstance(logDatabase) ? Model.Log.Search.LogSearchRouteKind.ConfigurationServer : Model.Log.Search.LogSearchRouteKind.LinkedServer, RemoteSearchForm.Branch));
                    }
                }
            }

            // Routes are published before the queries run and are removed again if a share fails
            // below.
            routes?.AddRange(facts.Routes);

            foreach (var (sql, p) in sqls)
            {
                using var connection = CreateConnection();
                // Each row becomes an object array of its column values in column order, as input
                // for the XML conversion.
                var rows = (await connection.QueryAsync(SearchCommand(sql, p, cancellationToken)).ConfigureAwait(false)).Select(row => ((IDictionary<string, object>)row).Values.ToArray()).ToList();

                // Too many rows, or rows that ToXml cannot convert, abandon the split. Only the
                // routes this call added are removed.
                if (rows.Count > MaxGroupFactRows || RemoteLogDatabaseBranch.ToXml(rows) is not { } xml)
                {
                    routes?.RemoveAll(route => facts.Routes.Contains(route));
                    GallerelLoggerFactory.CreateLogger(typeof(LogSearch)).LogInformation("The grouped Log View search has more than {MaxRows} groups on one server, or a group value that cannot be sent, and reads the Log Databases through the linked servers instead.", MaxGroupFactRows);
                    return null;
                }

                // XML entries are stored in the same order as the shares.
                facts.Xml.Add(xml);
            }

            if (shared is not null)
            {
                // Cached only after every share has succeeded, so a failed attempt leaves
                // shared.Facts unchanged.
                shared.Facts = facts;
            }

            return facts;
        }

        private static string GroupFactsParameter(int share) => $"@nnGroupFacts{share.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

        // [Value0], [Value1], ... with an optional prefix.
        private static string GroupValueColumns(GroupFacts facts, string prefix = "")
        {
            // With three values and prefix "g.", this returns "g.[Value0], g.[Value1],
            // g.[Value2]"; zero values returns an empty string.
            return string.Join(", ", Enumerable.Range(0, facts.Values).Select(i => prefix + "[Value" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]"));
        }
    }
}
