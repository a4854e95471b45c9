/*
 * Exposes five read-only MCP tools in the "monitor-views" group, all behind the
 * "Policy.MonitorViews.Read" authorization policy, and each one hands its work to the injected
 * IMonitorViewService. Every tool follows the same pattern: reject a blank required string, await
 * one service call, and pass its result back. Any failure other than cancellation is logged in
 * full and replaced by an InvalidOperationException that carries only a generic message. The two
 * single-view tools return object so that a missing view can come back as plain text instead of an
 * error.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Core.McpServer.Features.MonitorViews.Application;

namespace Gallerel.Core.McpServer.Features.MonitorViews.Presentation;

/// <summary>
/// MCP tools for MonitorViews.
/// </summary>
[Authorize(Policy = "Policy.MonitorViews.Read")]
[McpToolGroup("monitor-views")]
internal sealed class MonitorViewTools
{
    private readonly IMonitorViewService _service;
    private readonly ILogger<MonitorViewTools> _logger;

    public MonitorViewTools(IMonitorViewService service, ILogger<MonitorViewTools> logger)
    {
        this._service = service;
        this._logger = logger;
    }

    /// <summary>
    /// These flags describe the tool to MCP clients as one that changes nothing, destroys nothing
    /// and stays inside this system.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists MonitorViews with paging (active & not deleted). MonitorViews scope resource health monitoring to specific integrations and resources.")]
    public async Task<IReadOnlyList<MonitorViewDto>> ListMonitorViews(
        [Description("Number of rows to return. Use 200 to return 'all' (upper cap: 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // take and skip go to the service unchanged; this method applies no range check or cap of
        // its own.
        try
        {
            var views = await this._service.ListAsync(take, skip, ct);
            return views;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException pass through untouched, so a cancelled
            // request is not logged as a failure. Any other exception is logged with its detail
            // and replaced by a new exception that does not attach the original, so only the
            // generic text reaches the caller.
            this._logger.LogError(ex, "Failed to list monitor views");
            throw new InvalidOperationException("Failed to retrieve monitor views. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Search MonitorViews by partial name match (active & not deleted). Use when you don't know the exact name.")]
    public async Task<IReadOnlyList<MonitorViewDto>> SearchMonitorViews(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The check sits outside the try, so this exception goes straight to the caller without
        // being logged or re-wrapped; a term of "   " is rejected here before the service is
        // called.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            var views = await this._service.SearchByNameAsync(term, take, skip, ct);
            return views;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is passed as a structured logging property rather than concatenated into
            // the message.
            this._logger.LogError(ex, "Failed to search monitor views for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search monitor views. Please try again.");
        }
    }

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
            var view = await this._service.GetByNameAsync(name, ct);
            // The cast to object? lets ?? join the DTO and a string; a null result, for example
            // for name "X", returns the text "No monitor view found with name 'X'." instead of
            // throwing.
            return (object?)view ?? $"No monitor view found with name '{name}'.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            this._logger.LogError(ex, "Failed to get monitor view by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve monitor view '{name}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("List MonitorViews that contain integrations with matching custom metadata. Searches both metadata definition name (e.g. 'SLA', 'Owner') AND value (e.g. 'Gold', '99.9%'). Use for questions like 'which monitor views have integrations with SLA?' or 'which have SLA Gold?'.")]
    public async Task<IReadOnlyList<MonitorViewWithIntegrationsDto>> ListMonitorViewsWithIntegrationMetadata(
        [Description("Substring to match against metadata name or value (e.g. 'SLA', 'Gold', '99.9%')")] string metadataValueSubstring,
        [Description("Number of rows (monitor views) to return (max 200)")] int take = 50,
        [Description("Monitor views to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Both null and whitespace-only input are rejected here, before any service call.
        if (string.IsNullOrWhiteSpace(metadataValueSubstring))
        {
            throw new InvalidOperationException("Metadata value substring is required.");
        }

        try
        {
            var views = await this._service.ListWithIntegrationMetadataAsync(metadataValueSubstring, take, skip, ct);
            return views;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            this._logger.LogError(ex, "Failed to list monitor views with integration metadata '{Substring}'", metadataValueSubstring);
            throw new InvalidOperationException("Failed to retrieve monitor views with integration metadata. Please try again.");
        }
    }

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
            var result = await this._service.ExplainAsync(name, ct);
            // This maps a null explanation to the same not-found text that GetMonitorViewByName
            // uses, so clients see one message for a missing view.
            return (object?)result ?? $"No monitor view found with name '{name}'.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            this._logger.LogError(ex, "Failed to explain monitor view '{Name}'", name);
            throw new InvalidOperationException($"Failed to explain monitor view '{name}'. Please try again.");
        }
    }
}
