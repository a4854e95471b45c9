/*
 * Exposes monitor-view queries as read-only MCP tools, each a thin wrapper over
 * IMonitorViewService. Every tool first rejects blank required text, then calls the service inside
 * a try. Its catch skips OperationCanceledException, so cancellation reaches the caller unchanged,
 * while any other failure is logged with details and replaced by a generic
 * InvalidOperationException message. Single-view lookups return object, so a missing view becomes
 * a readable text result instead of an error. The class-level read policy gates access to every
 * tool.
 */
using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.MonitorViews.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.MonitorViews.Presentation;

/// <summary>
/// MCP tools for browsing MonitorViews.
/// </summary>
[Authorize(Policy = "Policy.MonitorViews.Read")]
[McpToolGroup("monitor-views")]
internal sealed class MonitorViewTools
{
    private readonly IMonitorViewService _service;
    private readonly ILogger<MonitorViewTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="MonitorViewTools"/> class.
    /// </summary>
    public MonitorViewTools(IMonitorViewService service, ILogger<MonitorViewTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// Lists monitor views with optional paging.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists MonitorViews with paging (active & not deleted). MonitorViews scope resource health monitoring to specific integrations and resources.")]
    public async Task<IReadOnlyList<MonitorViewDto>> ListMonitorViews(
        [Description("Number of rows to return (default 50, max 200; use 200 to return all)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The catch filter lets OperationCanceledException pass untouched; every other exception
        // is logged and rethrown as a generic message.
        try
        {
            // take and skip are passed unchanged; the default and maximum stated in the
            // descriptions are not applied in this class.
            IReadOnlyList<MonitorViewDto> result = await _service.ListAsync(take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The original exception is logged only here; the client sees just the generic message
            // below.
            _logger.LogError(ex, "Failed to list monitor views");
            throw new InvalidOperationException("Failed to retrieve monitor views. Please try again.");
        }
    }

    /// <summary>
    /// Searches monitor views by partial name (useful when the exact name is unknown).
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Search MonitorViews by partial name match (active & not deleted). Use when you don't know the exact name.")]
    public async Task<IReadOnlyList<MonitorViewDto>> SearchMonitorViews(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (default 50, max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits before the try, so its message reaches the caller as is instead of being
        // caught, logged and replaced by the generic one.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            IReadOnlyList<MonitorViewDto> result = await _service.SearchByNameAsync(term, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is logged as a structured property rather than formatted into the message
            // text.
            _logger.LogError(ex, "Failed to search monitor views for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search monitor views. Please try again.");
        }
    }

    /// <summary>
    /// Gets one monitor view by exact name; surfaces "not found" as a text result rather than throwing.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Get a single MonitorView by exact name (active & not deleted). Returns a text message if not found.")]
    public async Task<object> GetMonitorViewByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Monitor view name is required.");
        }

        try
        {
            MonitorViewDto result = await _service.GetByNameAsync(name, ct);
            // A null from the service means no view with that name, and the tool reports it as
            // text rather than an error.
            return result is null ? $"No monitor view found with name '{name}'." : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get monitor view by name '{Name}'", name);
            // The name is echoed in the message, so the client can tell which lookup failed.
            throw new InvalidOperationException($"Failed to retrieve monitor view '{name}'. Please try again.");
        }
    }

    /// <summary>
    /// Lists monitor views whose integrations have metadata names or values containing a substring (e.g. "SLA", "Gold").
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("List MonitorViews that contain integrations with matching custom metadata. Searches both metadata definition name (e.g. 'SLA', 'Owner') AND value (e.g. 'Gold', '99.9%'). Use for questions like 'which monitor views have integrations with SLA?' or 'which have SLA Gold?'.")]
    public async Task<IReadOnlyList<MonitorViewWithIntegrationsDto>> ListMonitorViewsWithIntegrationMetadata(
        [Description("Substring to match against metadata name or value (e.g. 'SLA', 'Gold', '99.9%')")] string metadataValueSubstring,
        [Description("Number of rows (monitor views) to return (default 50, max 200)")] int take = 50,
        [Description("Monitor views to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // A blank substring is rejected rather than being allowed to match any metadata.
        if (string.IsNullOrWhiteSpace(metadataValueSubstring))
        {
            throw new InvalidOperationException("Metadata value substring is required.");
        }

        try
        {
            // Per the tool descriptions, take and skip count monitor views, not the integrations
            // nested inside each one.
            IReadOnlyList<MonitorViewWithIntegrationsDto> result = await _service.ListWithIntegrationMetadataAsync(metadataValueSubstring, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list monitor views with integration metadata '{Substring}'", metadataValueSubstring);
            throw new InvalidOperationException("Failed to retrieve monitor views with integration metadata. Please try again.");
        }
    }

    /// <summary>
    /// Deep drill-down into a MonitorView: everything it tracks, its health state, and its scoped resources.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Deep drill-down into a monitor view. Returns everything this view tracks in one call: integrations, resources with full status details, applications, categories, monitoring sources, alarms with trigger config, and a health summary. All nested entities filtered to active/non-deleted. Returns a text message if not found. Use when you need to understand a monitor view's scope and current health.")]
    public async Task<object> ExplainMonitorView(
        [Description("Exact monitor view name (e.g. 'ERP Integration Health')")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Monitor view name is required.");
        }

        try
        {
            // Same not-found pattern as GetMonitorViewByName: a null result becomes a text
            // message.
            MonitorViewExplainResult result = await _service.ExplainAsync(name, ct);
            return result is null ? $"No monitor view found with name '{name}'." : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to explain monitor view '{Name}'", name);
            // The generic message names the view, while the detailed exception goes only to the
            // log above.
            throw new InvalidOperationException($"Failed to explain monitor view '{name}'. Please try again.");
        }
    }
}
