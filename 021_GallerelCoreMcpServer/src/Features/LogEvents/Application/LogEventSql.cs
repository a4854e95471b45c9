namespace Gallerel.Core.McpServer.Features.LogEvents.Application;

using Gallerel.Core.McpServer.Tools;

/// <summary>
/// SQL strings used by <c>LogEventService</c>.
/// </summary>
public static class LogEventSql
{
    /// <summary>
    /// Picks one status-code row per event for its agent source and status. Ordering by IsDeleted
    /// first prefers a non-deleted mapping; the code id breaks ties so the pick is repeatable.
    /// OUTER APPLY keeps events with no mapping, leaving M's columns null.
    /// </summary>
    private const string Mapping =
        "OUTER APPLY (\r\n    SELECT TOP 1 LSC.[LogStatusCodeType], LSC.[Description]\r\n    FROM [LogStatusCodes] LSC WITH (NOLOCK)\r\n    JOIN [LogAgentSources] LAS WITH (NOLOCK) ON LAS.[LogAgentSourceId] = LSC.[LogAgentSourceId]\r\n    WHERE LAS.[LogAgentValueId] = E.[AgentSourceId] AND LSC.[LogStatus] = E.[LogStatusId]\r\n    ORDER BY LSC.[IsDeleted], LSC.[LogStatusCodeId]\r\n) M";

    /// <summary>
    /// An event counts as failed when its mapped code type is 4. With no mapping, the sign of
    /// LogStatusId decides: negative gives 4, positive gives 1, zero gives 0, so only negative
    /// unmapped statuses count as failures.
    /// </summary>
    private const string IsError =
        "ISNULL(M.[LogStatusCodeType], CASE WHEN E.[LogStatusId] < 0 THEN 4 WHEN E.[LogStatusId] > 0 THEN 1 ELSE 0 END) = 4";

    /// <summary>Resolves a server and database name pair into its optimized database name.</summary>
    public const string OptimizedDatabaseName =
        "SELECT dbo.cnfg_ufnOptimizeServerNameDatabaseName(@server, @database);";

    /// <summary>Counts rows / failures per (endpoint, message type) pair for an explicit search window.</summary>
    /// <param name="db">Bracketed target database name, e.g. <c>[ESBLogs]</c>.</param>
    /// <remarks>
    /// Surfaces the failure-rate dimension explicitly so health-by-capability queries do not need
    /// a second round-trip per pair.
    /// </remarks>
    public static string CountsByEndPointAndMessageType(string db) => $"SELECT E.[EndPointId], E.[MessageTypeId],\r\n       COUNT_BIG(*) AS [TotalEvents],\r\n       SUM(CASE WHEN {IsError} THEN 1 ELSE 0 END) AS [FailedEvents],\r\n       MIN(CASE WHEN {IsError} THEN E.[LogDateTime] END) AS [FirstFailure],\r\n       MAX(CASE WHEN {IsError} THEN E.[LogDateTime] END) AS [LastFailure]\r\nFROM {db}.[dbo].[Events] E WITH (NOLOCK)\r\n{Mapping}\r\nWHERE E.[LogDateTime] >= @from AND E.[LogDateTime] < @to AND E.[IsDeleted] = 0\r\nGROUP BY E.[EndPointId], E.[MessageTypeId];";

    /// <summary>Lists failed events in a time window. Returns at most <c>@limit</c> rows.</summary>
    /// <remarks>
    /// <paramref name="pairFilter"/> is a clause supplied by the caller and inserted directly after the <c>FROM</c> clause.
    /// </remarks>
    public static string FailedEvents(string db, string pairFilter) => $"SELECT TOP (@limit) E.[EventId], E.[SequenceNo], E.[LogDateTime], E.[EndPointId], E.[MessageTypeId], E.[LogStatusId],\r\n       M.[Description] AS [LogStatusDescription], LEFT(E.[LogText], 301) AS [LogText]\r\nFROM {db}.[dbo].[Events] E WITH (NOLOCK)\r\n{pairFilter}\r\n{Mapping}\r\nWHERE E.[LogDateTime] >= @from AND E.[LogDateTime] < @to AND E.[IsDeleted] = 0 AND {IsError}\r\nORDER BY E.[LogDateTime] DESC, E.[SequenceNo] DESC;";
}
