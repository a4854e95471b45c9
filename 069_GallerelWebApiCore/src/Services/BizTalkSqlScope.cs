/*
 * Asks the configuration database for its SQL instance name, then builds bracketed
 * [server].[database] paths for the Mgmt and DTA databases. A path shrinks to [database] when its
 * server is "localhost" plus that instance name. BizTalkSqlQualifier then rewrites bare table
 * names in SQL text as path.dbo.table, so one query can reach another database. ResolveAsync opens
 * and disposes its own connection on each call.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace Gallerel.WebAPICore.Services;

public sealed record BizTalkSqlScope(string MgmtDatabasePath, string DtaDatabasePath)
{
    /// <summary>The management database the scope reads, as named in messages.</summary>
    public string MgmtDatabase => MgmtDatabasePath;
}

/// <summary>
/// Works out, over the configuration database, how the BizTalk Mgmt and DTA databases of one
/// environment are addressed from it.
/// </summary>
public sealed class BizTalkSqlScopeResolver(string configConnectionString)
{
    private readonly string _configConnectionString = configConnectionString;

    /// <summary>
    /// Both paths are worked out against the same instance name, read once per call.
    /// </summary>
    public async Task<BizTalkSqlScope> ResolveAsync(
        string mgmtServerName, string mgmtDatabaseName, string dtaServerName, string dtaDatabaseName,
        CancellationToken ct) {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT LOWER(dbo.cnfg_ufnInstanceName())";
        var instanceNameResult = await cmd.ExecuteScalarAsync(ct);
        // A null or DBNull result converts to an empty string, which makes both paths keep their
        // server part.
        var localInstanceName = Convert.ToString(instanceNameResult, CultureInfo.InvariantCulture) ?? string.Empty;

        var mgmtDatabasePath = BuildOptimizedServerDatabasePath(
            mgmtServerName,
            mgmtDatabaseName,
            localInstanceName);
        var dtaDatabasePath = BuildOptimizedServerDatabasePath(
            dtaServerName,
            dtaDatabaseName,
            localInstanceName);

        return new BizTalkSqlScope(mgmtDatabasePath, dtaDatabasePath);
    }

    private static string BuildOptimizedServerDatabasePath(
        string serverName,
        string databaseName,
        string localInstanceName) {
        var escapedServerName = EscapeSqlIdentifier(serverName);
        var escapedDatabaseName = EscapeSqlIdentifier(databaseName);
        var serverDatabasePath = $"[{escapedServerName}].[{escapedDatabaseName}]";

        if (string.IsNullOrWhiteSpace(localInstanceName)) {
            return serverDatabasePath;
        }

        // Example: the instance name "\bts" and the server "LOCALHOST\BTS" match, since case is
        // ignored, so the Mgmt path is just [BizTalkMgmtDb]. Any other server keeps
        // [server].[database].
        var localServerAndInstance = $"[localhost{localInstanceName}]";
        if (string.Equals($"[{escapedServerName}]", localServerAndInstance, StringComparison.OrdinalIgnoreCase)) {
            return $"[{escapedDatabaseName}]";
        }

        return serverDatabasePath;
    }

    /// <summary>
    /// Doubling each ] keeps a name from closing its bracket early: a]b becomes [a]]b].
    /// </summary>
    private static string EscapeSqlIdentifier(string identifier) {
        return identifier.Replace("]", "]]", StringComparison.Ordinal);
    }
}

/// <summary>Prefixes the named tables in SQL text with a database path.</summary>
public static class BizTalkSqlQualifier
{
    public static string QualifyTableReferences(string sql, string databasePath, IEnumerable<string> tableNames) {
        var qualifiedSql = sql;
        foreach (var tableName in tableNames) {
            // The lookbehind skips a name that is already qualified (x.bts_application), and \b
            // stops matches inside longer names. Example: with the path [BizTalkMgmtDb], "FROM
            // bts_application a" becomes "FROM [BizTalkMgmtDb].dbo.bts_application a". The
            // replacement uses the listed spelling of the table name, not the matched case.
            var pattern = $@"(?<!\.)\b{Regex.Escape(tableName)}\b";
            var replacement = $"{databasePath}.dbo.{tableName}";
            qualifiedSql = Regex.Replace(
                qualifiedSql,
                pattern,
                replacement,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        return qualifiedSql;
    }
}
