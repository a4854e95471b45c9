/*
 * Reads BizTalk tracking tables over SQL to summarize an application's service instances and
 * message schema usage, and derives a coarse runtime state from that summary. Each query method
 * opens its own connection through the private opener, runs one parameterized aggregate query and
 * maps the rows into DTOs. The activity rows are then folded into one per-application total by the
 * static aggregator. The runtime-state method builds on the activity query and classifies its
 * totals, while a separate static builder produces follow-up SQL text plus a description without
 * touching the database.
 */
using Microsoft.Data.SqlClient;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Queries BizTalk Tracking Data (DTA) for application activity and message type usage.
/// Uses READ COMMITTED isolation as required by BizTalk DTA design constraints.
/// </summary>
public sealed class BizTalkTrackingQueryService : IBizTalkTrackingQueryService
{
    /// <summary>
    /// Supplies the DTA connection string per environment; no connection is cached, so each call
    /// opens and disposes its own.
    /// </summary>
    private readonly IBizTalkConnectionFactory _connectionFactory;
    private readonly ILogger<BizTalkTrackingQueryService> _logger;

    public BizTalkTrackingQueryService(
        IBizTalkConnectionFactory connectionFactory,
        ILogger<BizTalkTrackingQueryService> logger)
    {
        _connectionFactory = connectionFactory;
        _logger            = logger;
    }

    // -------------------------------------------------------------------------
    // IBizTalkTrackingQueryService implementation
    // -------------------------------------------------------------------------

    public async Task<DtaApplicationActivitySummaryDto> GetApplicationActivityAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        var services = new List<DtaServiceActivityDto>();

        await using var connection = await OpenDtaConnectionAsync(environment, ct);
        await using var command    = connection.CreateCommand();

        // One row per service and assembly pair; LastSeen falls back to the start time when an
        // instance has no end time, and the two counters bucket instances by the listed nState
        // values, so states outside both sets add only to InstanceCount.
        command.CommandText = """
            SELECT
                sf.strServiceName                   AS ServiceName,
                sf.strAssemblyName                  AS AssemblyName,
                MIN(sf.dtStartTime)                 AS FirstSeen,
                MAX(ISNULL(sf.dtEndTime, sf.dtStartTime)) AS LastSeen,
                COUNT(*)                            AS InstanceCount,
                SUM(CASE WHEN sf.nState IN (16, 32, 64) THEN 1 ELSE 0 END) AS CompletedCount,
                SUM(CASE WHEN sf.nState IN (4, 128)      THEN 1 ELSE 0 END) AS FailedOrTerminatedCount
            FROM dtav_ServiceFacts sf
            WHERE sf.strApplicationName = @ApplicationName
            GROUP BY sf.strServiceName, sf.strAssemblyName
            ORDER BY LastSeen DESC;
            """;

        // The application name is bound as a 256-character NVarChar parameter rather than spliced
        // into the SQL text.
        command.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256)
            { Value = applicationName });

        await using var reader = await command.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            // Columns are looked up by their aliases; only AssemblyName is read as nullable, and
            // the other columns are read directly.
            services.Add(new DtaServiceActivityDto(
                ServiceName:              reader.GetString(reader.GetOrdinal("ServiceName")),
                AssemblyName:             reader.IsDBNull(reader.GetOrdinal("AssemblyName")) ? null : reader.GetString(reader.GetOrdinal("AssemblyName")),
                FirstSeen:                reader.GetDateTime(reader.GetOrdinal("FirstSeen")),
                LastSeen:                 reader.GetDateTime(reader.GetOrdinal("LastSeen")),
                InstanceCount:            reader.GetInt32(reader.GetOrdinal("InstanceCount")),
                CompletedCount:           reader.GetInt32(reader.GetOrdinal("CompletedCount")),
                FailedOrTerminatedCount:  reader.GetInt32(reader.GetOrdinal("FailedOrTerminatedCount"))));
        }

        // Zero rows still yield a summary, with null dates and zero totals, through the
        // aggregator's empty branch.
        return AggregateActivitySummary(applicationName, services);
    }

    public async Task<List<DtaMessageTypeUsageDto>> GetMessageTypeUsageAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        var results = new List<DtaMessageTypeUsageDto>();

        await using var connection = await OpenDtaConnectionAsync(environment, ct);
        await using var command    = connection.CreateCommand();

        // COUNT(*) counts joined message in/out event rows per schema name, so a message linked to
        // several events is counted once per event; rows with a null or empty schema name are left
        // out.
        command.CommandText = """
            SELECT
                mf.strSchemaName        AS DocumentSpec,
                COUNT(*)                AS MessageCount,
                MIN(mf.dtTimestamp)     AS FirstSeen,
                MAX(mf.dtTimestamp)     AS LastSeen
            FROM dta_MessageInOutEvents mio
            INNER JOIN dtav_MessageFacts mf ON mio.uidMessageInstanceId = mf.uidMessageId
            INNER JOIN dtav_ServiceFacts sf ON mio.uidServiceInstanceId = sf.uidServiceInstanceId
            WHERE sf.strApplicationName = @ApplicationName
              AND mf.strSchemaName IS NOT NULL
              AND mf.strSchemaName <> ''
            GROUP BY mf.strSchemaName
            ORDER BY MessageCount DESC;
            """;

        command.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256)
            { Value = applicationName });

        await using var reader = await command.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            results.Add(new DtaMessageTypeUsageDto(
                DocumentSpec:  reader.GetString(reader.GetOrdinal("DocumentSpec")),
                MessageCount:  reader.GetInt32(reader.GetOrdinal("MessageCount")),
                FirstSeen:     reader.GetDateTime(reader.GetOrdinal("FirstSeen")),
                LastSeen:      reader.GetDateTime(reader.GetOrdinal("LastSeen"))));
        }

        return results;
    }

    /// <summary>
    /// Derives runtime state descriptor from DTA activity summary.
    /// Returns "active", "idle", "failed", "no-data", or "unknown".
    /// </summary>
    public async Task<string> GetRuntimeStateAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        try
        {
            var summary = await GetApplicationActivityAsync(environment, applicationName, ct);

            if (summary.TotalInstanceCount == 0)
                return "no-data";

            // The checks run in order and the first match wins: 10 instances with 3 failed and 0
            // completed yield "failed" even if the last one was seen an hour ago, whereas a single
            // completed instance among them moves on to the recency check.
            if (summary.TotalFailedOrTerminatedCount > 0 && summary.TotalCompletedCount == 0)
                return "failed";

            // Active means the latest LastSeen falls strictly within the 24 hours before the
            // current UTC clock; anything older, or a summary without LastSeen, is idle.
            if (summary.LastSeen.HasValue && summary.LastSeen.Value > DateTime.UtcNow.AddHours(-24))
                return "active";

            return "idle";
        }
        catch (SqlException ex)
        {
            // Only SqlException becomes "unknown"; cancellation and other exceptions propagate to
            // the caller.
            _logger.LogWarning(ex, "Failed to query DTA for runtime state of '{ApplicationName}'. Returning 'unknown'.", applicationName);
            return "unknown";
        }
    }

    // -------------------------------------------------------------------------
    // Pure helpers (static, testable)
    // -------------------------------------------------------------------------

    /// <summary>
    /// Builds the DTA query spec object for legacy log queries (AC4).
    /// Pure function — no DB interaction. Suitable for unit testing.
    /// </summary>
    public static DtaFollowUpLogQuerySpec BuildFollowUpQuery(
        string applicationName,
        string? serviceName,
        string? messageType,
        DateTime? fromDate,
        DateTime? toDate)
    {
        // The application filter is always present; each optional filter is appended only when
        // supplied, and string values pass through EscapeSqlLiteral, which doubles single quotes,
        // before being embedded in the text.
        var whereClauses = new List<string> { $"sf.strApplicationName = '{EscapeSqlLiteral(applicationName)}'" };

        if (!string.IsNullOrWhiteSpace(serviceName))
            whereClauses.Add($"sf.strServiceName = '{EscapeSqlLiteral(serviceName)}'");

        if (!string.IsNullOrWhiteSpace(messageType))
            whereClauses.Add($"mf.strSchemaName = '{EscapeSqlLiteral(messageType)}'");

        // Dates are embedded as yyyy-MM-ddTHH:mm:ss literals with fractional seconds dropped;
        // fromDate bounds dtStartTime and toDate bounds dtEndTime, so a row with a null end time
        // cannot pass a toDate filter.
        if (fromDate.HasValue)
            whereClauses.Add($"sf.dtStartTime >= '{fromDate.Value:yyyy-MM-ddTHH:mm:ss}'");

        if (toDate.HasValue)
            whereClauses.Add($"sf.dtEndTime <= '{toDate.Value:yyyy-MM-ddTHH:mm:ss}'");

        // The message tables are joined only when a message type filter exists, because only that
        // filter references mf; without it the query reads service facts alone and returns one row
        // per service instance.
        var hasMessageJoin = !string.IsNullOrWhiteSpace(messageType);
        var fromClause = hasMessageJoin
            ? "dtav_ServiceFacts sf\r\nINNER JOIN dta_MessageInOutEvents mio ON mio.uidServiceInstanceId = sf.uidServiceInstanceId\r\nINNER JOIN dtav_MessageFacts mf ON mio.uidMessageInstanceId = mf.uidMessageId"
            : "dtav_ServiceFacts sf";

        var sqlTemplate =
            $"SELECT\r\n    sf.strServiceName AS ServiceName,\r\n    sf.dtStartTime    AS StartTime,\r\n    sf.dtEndTime      AS EndTime,\r\n    sf.nState         AS ServiceState\r\nFROM {fromClause}\r\nWHERE {string.Join("\n  AND ", whereClauses)}\r\nORDER BY sf.dtStartTime DESC;";

        // The description repeats each supplied filter in the same order as the WHERE clauses,
        // with dates shortened to yyyy-MM-dd; with only a service name given it reads "Query spec
        // for application 'X', service 'Y'." followed by the isolation note.
        var description = $"Query spec for application '{applicationName}'"
            + (string.IsNullOrWhiteSpace(serviceName) ? "" : $", service '{serviceName}'")
            + (string.IsNullOrWhiteSpace(messageType) ? "" : $", message type '{messageType}'")
            + (fromDate.HasValue ? $", from {fromDate.Value:yyyy-MM-dd}" : "")
            + (toDate.HasValue ? $", to {toDate.Value:yyyy-MM-dd}" : "")
            + ". Execute against the BizTalk DTA database using READ COMMITTED isolation.";

        return new DtaFollowUpLogQuerySpec(applicationName, serviceName, messageType, fromDate, toDate, sqlTemplate, description);
    }

    /// <summary>
    /// Aggregates a collection of DtaServiceActivityDto into a single DtaApplicationActivitySummaryDto.
    /// Pure function — no DB interaction. Suitable for unit testing.
    /// </summary>
    public static DtaApplicationActivitySummaryDto AggregateActivitySummary(
        string applicationName,
        List<DtaServiceActivityDto> services)
    {
        // An empty list gives null FirstSeen and LastSeen and zero totals, since Min and Max would
        // throw on an empty sequence.
        if (services.Count == 0)
            return new DtaApplicationActivitySummaryDto(applicationName, null, null, 0, 0, 0, services);

        // Totals are plain sums over the rows, so services with 5 and 3 instances give 8;
        // FirstSeen and LastSeen are the earliest and latest across them, and the same list is
        // kept as Services.
        return new DtaApplicationActivitySummaryDto(
            ApplicationName:               applicationName,
            FirstSeen:                     services.Min(s => s.FirstSeen),
            LastSeen:                      services.Max(s => s.LastSeen),
            TotalInstanceCount:            services.Sum(s => s.InstanceCount),
            TotalCompletedCount:           services.Sum(s => s.CompletedCount),
            TotalFailedOrTerminatedCount:  services.Sum(s => s.FailedOrTerminatedCount),
            Services:                      services);
    }

    // -------------------------------------------------------------------------
    // Private helpers
    // -------------------------------------------------------------------------

    private static string EscapeSqlLiteral(string? value)
        => value?.Replace("'", "''") ?? string.Empty;

    /// <summary>
    /// Opens the connection before returning it; on success the caller owns and disposes it, while
    /// a failed open disposes it here before rethrowing, so no unopened connection is handed back.
    /// </summary>
    private async Task<SqlConnection> OpenDtaConnectionAsync(BizTalkEnvironmentRecord environment, CancellationToken ct)
    {
        var connectionString = _connectionFactory.CreateDtaConnectionString(environment);
        var connection       = new SqlConnection(connectionString);
        try
        {
            await connection.OpenAsync(ct);
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
        return connection;
    }
}
