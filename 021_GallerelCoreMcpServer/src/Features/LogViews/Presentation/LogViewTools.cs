/*
 * Exposes log views to MCP clients as four read-only tools, each forwarding its arguments to
 * ILogViewService and returning the result. Blank names or terms are rejected before any service
 * call. Any failure except cancellation is logged here and rethrown as an
 * InvalidOperationException with a generic message. The lookup tools return either a result object
 * or a plain text message when nothing matches.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.LogViews.Presentation;

/// <summary>
/// Every tool in this class is gated by this single read policy.
/// </summary>
[Authorize(Policy = "Policy.LogViews.Read")]
[McpToolGroup("log-views")]
internal sealed class LogViewTools
{
    private readonly ILogViewService _service;
    private readonly ILogger<LogViewTools> _logger;

    public LogViewTools(ILogViewService service, ILogger<LogViewTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// take and skip are passed through unchanged; the 200-row cap in the description is not
    /// enforced in this method.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Lists Log Views with paging (active & not deleted). Log Views scope log queries to specific integrations, systems, services, endpoints, and message types.")]
    public async Task<IReadOnlyList<LogViewDto>> ListLogViews(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The filter excludes OperationCanceledException, so cancelled calls propagate as
        // cancellation rather than being logged as failures and turned into an error message.
        try
        {
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list log views");
            // The original exception is not attached as inner exception, so its details exist only
            // in the log entry written above.
            throw new InvalidOperationException("Failed to retrieve log views. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Search Log Views by partial name match (active & not deleted). Use when you don't know the exact name.")]
    public async Task<IReadOnlyList<LogViewDto>> SearchLogViews(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The check sits outside the try block, so this message reaches the caller as-is instead
        // of being logged and replaced by the generic failure text.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to search log views for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search log views. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Get a single Log View by exact name (active & not deleted). Returns a text message if not found.")]
    public async Task<object> GetLogViewByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("Log view name is required.");

        try
        {
            var dto = await _service.GetByNameAsync(name, ct);
            // A null DTO means no match, and returning text instead is why the return type is
            // object; for example an unmatched name "Foo" yields "No log view found with name
            // 'Foo'."
            return dto is null ? $"No log view found with name '{name}'." : dto;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get log view by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve log view '{name}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Deep drill-down into a log view. Returns everything this view scopes to in one call: integrations, systems, services, endpoints, message types, log agent sources, and log activity stats. All nested entities filtered to active/non-deleted. Returns a text message if not found. Use when you need to understand what a log view covers.")]
    public async Task<object> ExplainLogView(
        [Description("Exact log view name (e.g. 'SAP Integration Logs')")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("Log view name is required.");

        try
        {
            var result = await _service.ExplainAsync(name, ct);
            // Same null-to-message convention as GetLogViewByName, applied to the combined
            // drill-down result.
            return result is null ? $"No log view found with name '{name}'." : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to explain log view '{Name}'", name);
            throw new InvalidOperationException($"Failed to explain log view '{name}'. Please try again.");
        }
    }
}
