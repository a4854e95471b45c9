/*
 * Gathers pages of events from the Log Databases' servers, turns each page into an XML parameter
 * and then runs the final search over all of them. It also defines the row shape of grouped
 * flow-search results. Every stage adds its XML to one shared parameter set, so each later command
 * sees the pages collected before it.
 */
using Dapper;

using Microsoft.Data.SqlClient;

using Newtonsoft.Json.Linq;

using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;

using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Gallerel.Libraries.DAL.Log;

public partial class LogSearch : Base.DataAccess
{
    /// <summary>
    /// Executes a search for events that spans pages fetched from the servers of the Log Databases.
    /// </summary>
    /// <param name="query">
    /// The query that holds the share pages, the optional whole page command, the remote pages and the final query.
    /// </param>
    /// <param name="connection">The connection used to run the commands.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="parameters">The parameters that receive the pages as XML and are passed to the commands.</param>
    /// <returns>A <see cref="SqlMapper.GridReader"/>.</returns>
    public static async Task<SqlMapper.GridReader> RemoteAsync(ParametersQuery query, DbConnection connection, CancellationToken cancellationToken, DynamicParameters parameters)
    {
        // Share pages run with their own parameters rather than the shared set, so they cannot
        // read other pages. A later page with the same XmlParameter name replaces the earlier
        // value.
        foreach (var sharePage in query.SharePages)
        {
            var rows = await connection.QueryAsync(SearchCommand(sharePage.Sql, sharePage.Parameters, cancellationToken)).ConfigureAwait(false);
            // Dapper's dynamic rows are dictionaries, so each row becomes its column values. A
            // null from ToXml stops the whole search.
            var page = RemoteLogDatabaseBranch.ToXml(rows.Select(row => ((IDictionary<string, object>)row).Values.ToArray()).ToList())
                       ?? throw new InvalidOperationException("The Events of the page, found on a server of the Log Databases, cannot be written as XML.");

            parameters.Add(sharePage.XmlParameter, page, dbType: DbType.Xml);
        }

        // This runs after the share pages so that its command can read their XML through the
        // shared parameters.
        if (query.WholePageExec is not null)
        {
            var rows = await connection.QueryAsync(SearchCommand(query.WholePageExec, parameters, cancellationToken)).ConfigureAwait(false);
            var page = RemoteLogDatabaseBranch.ToXml(rows.Select(row => ((IDictionary<string, object>)row).Values.ToArray()).ToList())
                       ?? throw new InvalidOperationException("The Events of the page, found on the server of the Log Databases, cannot be written as XML.");

            parameters.Add(WholePageParameter, page, dbType: DbType.Xml);
        }

        foreach (var remotePage in query.RemotePages)
        {
            // Each remote page sees all the XML added so far, including the remote pages that come
            // before it in the list.
            var rows = await connection.QueryAsync<RemotePageRow>(SearchCommand(remotePage.Exec, parameters, cancellationToken)).ConfigureAwait(false);

            parameters.Add(remotePage.ParameterName, RemotePage.ToXml(rows), dbType: DbType.Xml);
        }

        // The caller reads the result sets from the returned reader, so the connection must stay
        // open until the caller is done.
        var result = await connection.QueryMultipleAsync(SearchCommand(query.Query, parameters, cancellationToken)).ConfigureAwait(false);

        return result;
    }
}

/// <summary>
/// Row mapped from a grouped flow-search result set. The nullable members take columns that can be
/// NULL.
/// </summary>
internal class FlowSearchResultGroupByValues
{
    public long GroupNumber { get; set; }

    public int RowNumber { get; set; }

    public string Value0 { get; set; }

    public string Value1 { get; set; }

    public string Value2 { get; set; }

    public string Value3 { get; set; }

    public long? NumberOfEvents { get; set; }

    public DateTimeOffset? FirstLogDateTime { get; set; }

    public DateTimeOffset? LastLogDateTime { get; set; }

    public LogStatusCodeType? LogStatusCodeType { get; set; }

    public int? ColumnNumber { get; set; }
    public string ColumnValue { get; set; }
    public int? ColumnAmount { get; set; }
}
