/*
 * Serves a deep page across several log database servers by sampling sort keys on each server,
 * choosing a boundary key that cannot fall inside the page, and fetching only the rows from that
 * boundary to the page end. The merged rows go to SQL as XML, and the page window is cut from them
 * there. Any search that does not fit this path yields null so the caller can use another path.
 * Routes added along the way are withdrawn again on each later null return. A second entry point
 * runs the lazy group-by search and then its count over one shared facts object.
 */
using System.Data;
using System.Globalization;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Log.Search;

namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch : DataAccess
{
    /// <summary>
    /// Builds the query for a deep page that spans several log database servers.
    /// Each server is first asked for sampled sort keys; the furthest key that is
    /// guaranteed to precede the page becomes the boundary, and only the rows from
    /// that boundary up to the end of the page are fetched from every server. The
    /// merged rows are passed as XML and the page window is carved out in SQL.
    /// Returns <c>null</c> when the search does not qualify for this path.
    /// </summary>
    private async Task<ParametersQuery> DeepPageQueryAsync(SearchParameters searchParameters, FlowSearchHelper helper, DynamicParameters parametersRaw, bool onOwnServers, List<LogDatabaseRoute> routes, CancellationToken cancellationToken)
    {
        // One-based row positions of the page across all servers. For example, 50 items on page 41
        // gives start 2001 and end 2050.
        int start = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        int end = start - 1 + searchParameters.NumberOfItems;
        // Shallow pages with end within MaxRemotePageRows, oversized pages, grouped searches and
        // post-group filters all go to other paths.
        if (!onOwnServers
            || end <= MaxRemotePageRows
            || searchParameters.NumberOfItems > MaxRemotePageRows
            || searchParameters.LogDatabases == null
            || searchParameters.LogDatabases.Count == 0
            || (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            || HasPostGroupFilters(searchParameters))
        {
            return null;
        }

        if (helper.FiltersOnAMapifyField(searchParameters))
        {
            return null;
        }

        var shares = SplitByServer(searchParameters, helper);
        if (shares == null)
        {
            return null;
        }

        var sortOrderString = GetSortOrderString(searchParameters);
        var descending = sortOrderString == "DESC";
        // Sets the per-server sampling interval. With end 2050 and a DeepPageSampleKeys of 100,
        // every 20th key is sampled. Math.Max keeps the interval at 1 when end is below the sample
        // count.
        var step = Math.Max(1, end / DeepPageSampleKeys);
        var includeMessageTypeName = false;
        var noted = ShareRoutes(searchParameters, helper, shares);
        string currentSql = null;

        (string, DynamicParameters)? BuildStatement(ServerShare share, Func<string, string> wrapQuery, Action<DynamicParameters> addParameters)
        {
            return ShareStatement(searchParameters, helper, share, sortOrderString, includeMessageTypeName, wrapQuery, addParameters);
        }

        try
        {
            var sampleStatements = new List<(string, DynamicParameters)>();
            foreach (var share in shares)
            {
                var statement = BuildStatement(share, sql => SampleKeysQuery(sql, sortOrderString, step), parameters => parameters.Add("@nnStep", step));
                if (!statement.HasValue)
                {
                    return null;
                }

                sampleStatements.Add(statement.Value);
            }

            // Routes are recorded only after every share has produced a sample statement. Each
            // later null return removes exactly these noted routes again.
            routes?.AddRange(noted);

            var sampledKeys = new List<List<DeepPageKey>>();
            foreach (var statement in sampleStatements)
            {
                // currentSql names the running statement for the failure log. It is reset after
                // each loop so a later error is not blamed on a finished query.
                currentSql = statement.Item1;
                using (var connection = CreateConnection())
                {
                    var keys = await connection.QueryAsync<DeepPageKey>(SearchCommand(statement.Item1, statement.Item2, cancellationToken)).ConfigureAwait(false);
                    sampledKeys.Add(keys.AsList());
                }
            }

            currentSql = null;

            DeepPageKey boundary = null;
            long before = 0L;
            // Every sampled key is tried as the boundary.
            foreach (var candidate in sampledKeys.SelectMany(keys => keys))
            {
                long rowsBefore = sampledKeys.Sum(keys => RowsBefore(keys, candidate, descending, step));
                // The summed RowsBefore plus a slack of step-1 for every server but one must still
                // fit before the page. For example, with 3 servers, step 20 and start 2001, the
                // slack is 38, so the sum may be at most 1962. The strict greater-than keeps the
                // first of equal candidates, and a sum of 0 never qualifies.
                if (rowsBefore + (shares.Count - 1L) * (step - 1) <= start - 1 && rowsBefore > before)
                {
                    boundary = candidate;
                    before = rowsBefore;
                }
            }

            // Sets how many rows each server returns from the boundary. With end 2050 and before
            // 1962, take is 88. If no key qualified, take equals end and the path is abandoned.
            long take = end - before;
            if (boundary == null || take > MaxRemotePageRows)
            {
                routes?.RemoveAll(route => noted.Contains(route));
                return null;
            }

            // The date comparison follows the sort direction, and ties on LogDateTime fall to
            // SequenceNo.
            var upToKey = descending
                ? "([B].[LogDateTime] > @nnKeyDate OR ([B].[LogDateTime] = @nnKeyDate AND [B].[SequenceNo] >= @nnKeySeq))"
                : "([B].[LogDateTime] < @nnKeyDate OR ([B].[LogDateTime] = @nnKeyDate AND [B].[SequenceNo] >= @nnKeySeq))";

            var pageRows = new List<object[]>();
            long skipped = 0L;
            var pageStatements = new List<(string, DynamicParameters)>();
            foreach (var share in shares)
            {
                var statement = BuildStatement(share, sql => PageRowsQuery(sql, sortOrderString, upToKey, take, includeMessageTypeName), parameters => AddBoundaryParameters(parameters, boundary, take));
                if (!statement.HasValue)
                {
                    routes?.RemoveAll(route => noted.Contains(route));
                    return null;
                }

                pageStatements.Add(statement.Value);
            }

            foreach (var statement in pageStatements)
            {
                currentSql = statement.Item1;
                using (var connection = CreateConnection())
                {
                    var rows = await connection.QueryAsync<DeepPageRow>(SearchCommand(statement.Item1, statement.Item2, cancellationToken)).ConfigureAwait(false);
                    foreach (var row in rows)
                    {
                        // Rows of Kind 0 carry a count in Before that is added to skipped, and all
                        // other rows are page rows.
                        if (row.Kind == 0)
                        {
                            skipped += row.Before.GetValueOrDefault();
                        }
                        else
                        {
                            // The array order becomes attributes c0 to c4, which the SQL below
                            // reads back by position. The round-trip date format with offset and
                            // invariant culture lets DATETIMEOFFSET(7) parse it.
                            pageRows.Add(new object[]
                            {
                                row.LogDatabaseId,
                                row.EventId?.ToString("D"),
                                row.LogDateTime?.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture),
                                row.SequenceNo,
                                row.MessageTypeName
                            });
                        }
                    }
                }
            }

            currentSql = null;

            // If the servers skipped more rows than precede the page, the page would begin before
            // the fetched rows, so the path gives up. A null from ToXml is handled the same way.
            var pageXml = skipped > start - 1 ? null : RemoteLogDatabaseBranch.ToXml(pageRows);
            if (pageXml == null)
            {
                routes?.RemoveAll(route => noted.Contains(route));
                return null;
            }

            helper.GetAllFieldsInResult(includeMessageTypeName, out string fields, out string _, null);
            var messageTypeColumn = includeMessageTypeName ? ", [MessageTypeName] NVARCHAR(256)" : string.Empty;
            var messageTypeSelect = includeMessageTypeName ? ", [MessageTypeName]" : string.Empty;
            var messageTypeValue = includeMessageTypeName ? ", [r].value('@c4', 'NVARCHAR(256)')" : string.Empty;

            // Renumbers the merged rows in final order, using SequenceNo DESC as the tie-break,
            // and keeps only the shifted window in @result for the detail queries.
            var queries = new List<string>
            {
                $"CREATE TABLE #nnPage ([LogDatabaseId] INT NOT NULL, [EventId] UNIQUEIDENTIFIER NOT NULL, [LogDateTime] DATETIMEOFFSET(7) NOT NULL, [SequenceNo] BIGINT NOT NULL{messageTypeColumn});\r\n" +
                "INSERT INTO #nnPage\r\n" +
                $"    SELECT [r].value('@c0', 'INT'), [r].value('@c1', 'UNIQUEIDENTIFIER'), [r].value('@c2', 'DATETIMEOFFSET(7)'), [r].value('@c3', 'BIGINT'){messageTypeValue}\r\n" +
                "    FROM @nnDeepPage.nodes('/r') AS [n]([r]);\r\n" +
                $"DECLARE @result TABLE ([EventId] UNIQUEIDENTIFIER, [LogDatabaseId] INT{messageTypeColumn});\r\n" +
                "INSERT INTO @result\r\n" +
                $"    SELECT [EventId], [LogDatabaseId]{messageTypeSelect}\r\n" +
                $"    FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber] FROM #nnPage) AS [P]\r\n" +
                "    WHERE [RowNumber] BETWEEN @nnPageStart AND @nnPageEnd;"
            };
            queries.AddRange(PageDetails(searchParameters, helper, fields, sortOrderString));

            parametersRaw.Add("@nnDeepPage", pageXml, DbType.Xml);
            // Shifts the window by the skipped rows. Start 2001 and end 2050 with 1962 skipped
            // select merged rows 39 to 88.
            parametersRaw.Add("@nnPageStart", start - skipped);
            parametersRaw.Add("@nnPageEnd", end - skipped);

            return new ParametersQuery
            {
                Parameters = new List<string>(),
                QueryList = queries,
                LogDatabasesSql = string.Join("\r\n", pageStatements.Select(statement => statement.Item1))
            };
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Errors are logged with the statement that was running, or null outside a query, and
            // then rethrown. Cancellation skips the log because of the filter.
            LogPerServerFailure(ex, searchParameters, currentSql);
            throw;
        }
    }

    /// <summary>
    /// Runs the lazy group-by flow search and its group count with shared group facts.
    /// </summary>
    public async Task<(FlowSearchCountGroupBy, List<FlowSearchResultLazyGroupBy>)> FlowSearchWithCount_GroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Both calls share one facts object and run one after the other: groups first, then the
        // count. The tuple returns them in the reverse order.
        var facts = new SharedGroupFacts();
        var groups = await FlowSearch_LazyGroupByAsync(searchParameters, facts, cancellationToken).ConfigureAwait(false);
        var count = await FlowSearchCount_GroupByAsync(searchParameters, facts, cancellationToken).ConfigureAwait(false);
        return (count, groups);
    }
}
