/*
 * Exposes two read-only MCP tools over failed log events. Each tool resolves a time window with
 * FailureWindow.Resolve from period, from/to and time zone against the current UTC instant, then
 * hands the work to ILogEventService. Invalid input and timeouts go back to the model as the
 * exception's message text instead of an error. Other failures are logged and replaced by a
 * generic error, and cancellation passes through unchanged.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.LogEvents.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.LogEvents.Presentation;

/// <summary>
/// Callers must satisfy the Policy.LogViews.Read authorization policy to invoke either tool.
/// </summary>
[Authorize(Policy = "Policy.LogViews.Read")]
[McpToolGroup("log-views")]
internal sealed class LogEventTools(ILogEventService service, ILogger<LogEventTools> logger)
{
    /// <summary>
    /// Appended to both tool descriptions so the model reports the server-resolved window instead
    /// of its own idea of today.
    /// </summary>
    private const string WindowHelp =
        " The window is resolved by the server and echoed in the result (window.fromUtc/toUtc): state it in the answer.";

    /// <summary>
    /// The flags tell MCP clients that the tool only reads data and reaches no outside systems. The
    /// description text is what the model reads to choose the tool and fill its arguments.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Which integrations, systems or services had FAILED logged events in a time window, with failed and total "
        + "event counts and the first/last failure. Use for questions like 'which integrations failed today?'. "
        + "Failed means log status Error (mapped by the log agent's status codes, or a negative status without a "
        + "mapping), across all log views. One event can belong to several services or integrations, so do NOT add "
        + "the rows up: totalFailedEvents is the distinct total, unattributedFailedEvents the failures no transport "
        + "contract links to a service. If logDatabases lists unavailable or notQueried databases, say the answer "
        + "is incomplete." + WindowHelp)]
    public async Task<object> GetFailedLogEventSummary(
        [Description("integration, system or service")]
        string groupBy,
        [Description("today (default), yesterday, last_24_hours or last_7_days; ignored when from and to are given")]
        string? period = null,
        [Description("Window start, ISO-8601 such as 2026-10-02T08:00:00Z; without an offset it is UTC. "
                     + "Give both from and to, or neither.")]
        string? from = null,
        [Description("Window end (exclusive), ISO-8601; without an offset it is UTC.")] string? to = null,
        [Description("IANA time zone for today/yesterday, such as Europe/Stockholm; default UTC")]
        string? timeZone = null,
        [Description("Exact integration/system/service name: report just that one, even with 0 failures")] string? name = null,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // DateTimeOffset.UtcNow is read on each call, so 'today' and the rolling periods end
            // at the moment of this request. For example, 'today' with Europe/Stockholm runs from
            // that zone's local midnight, converted to UTC, up to now.
            var window = FailureWindow.Resolve(period, from, to, timeZone, DateTimeOffset.UtcNow);
            // take and skip pass through unchanged, so limits such as the documented maximum of
            // 200 rows are left to the service.
            return await service.SummarizeAsync(groupBy, window, name, take, skip, ct);
        }
        catch (Exception ex) when (ex is ArgumentException or TimeoutException)
        {
            // A bad period, zone or from/to (for example only 'from' given, or a window longer
            // than 31 days) returns the message as the tool result. A timeout does the same.
            // Either way the model can correct its arguments or retry.
            return ex.Message;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to summarize failed log events");
            // The full exception is logged just above, and the client gets only this fixed
            // message. OperationCanceledException is excluded from this catch, so cancellation
            // propagates unchanged.
            throw new InvalidOperationException("Failed to read the failed log events. Please try again.");
        }
    }

    /// <summary>
    /// Uses the same window rules and error handling as the summary tool. The three optional names
    /// narrow the listing, and the description asks the model to give at most one.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "The FAILED logged events in a time window, newest first: time, endpoint, message type, log status, log text "
        + "(at most 300 characters) and the services, systems and integrations each event belongs to. Optionally for "
        + "one integration, system or service (give at most one name). Use after get_failed_log_event_summary to "
        + "explain why something failed. Failed means log status Error, across all log views. At most 1000 events "
        + "can be paged through (skip + take)." + WindowHelp)]
    public async Task<object> ListFailedLogEvents(
        [Description("Exact integration name to restrict to")] string? integrationName = null,
        [Description("Exact system name to restrict to")] string? systemName = null,
        [Description("Exact service name to restrict to")] string? serviceName = null,
        [Description("today (default), yesterday, last_24_hours or last_7_days; ignored when from and to are given")]
        string? period = null,
        [Description("Window start, ISO-8601 such as 2026-10-02T08:00:00Z; without an offset it is UTC. "
                     + "Give both from and to, or neither.")]
        string? from = null,
        [Description("Window end (exclusive), ISO-8601; without an offset it is UTC.")] string? to = null,
        [Description("IANA time zone for today/yesterday, such as Europe/Stockholm; default UTC")]
        string? timeZone = null,
        [Description("Number of events to return (max 200)")] int take = 20,
        [Description("Events to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // Resolved inside the try so that an invalid window becomes a text reply, as in the
            // summary tool.
            var window = FailureWindow.Resolve(period, from, to, timeZone, DateTimeOffset.UtcNow);
            // All three names are forwarded even when several are given, and the service decides
            // how a combination is treated.
            return await service.ListAsync(
                window, integrationName, systemName, serviceName, take, skip, ct);
        }
        catch (Exception ex) when (ex is ArgumentException or TimeoutException)
        {
            return ex.Message;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to list failed log events");
            throw new InvalidOperationException("Failed to read the failed log events. Please try again.");
        }
    }
}
