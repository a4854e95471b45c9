using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Sources.Presentation;

/// <summary>
/// MCP tool that exposes READ operations on monitor agents (Sources) from the Gallerel ServiceControl database.
/// Each public method is a separate MCP tool — the McpToolGroup attribute classifies them all as the 'monitor-agents' functional group.
/// </summary>
[Authorize(Policy = "Policy.MonitorAgents.Read")]
[McpToolGroup("monitor-agents")]
internal sealed class SourceTools(
    ISourceService service,
    ILogger<SourceTools> logger)
{
    /// <summary>
    /// Returns a paginated list of sources (monitor agents) from the ServiceControl database.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL sources (monitor agents) as a paginated list. Use only when the user wants to browse or see every source, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<SourceDto>> ListSources(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // Take and skip are forwarded as given; the documented limit of 200 is not enforced
            // here.
            return await service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to list sources");
            // The original exception is logged but not attached, so the caller sees only this
            // generic text and no internal detail.
            throw new InvalidOperationException("Failed to retrieve sources. Please try again.");
        }
    }

    /// <summary>
    /// Searches sources by partial name match.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches sources (monitor agents) by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<SourceDto>> SearchSources(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // A blank or whitespace term is rejected before the service is called, and outside the
        // try, so it reaches the caller with its own message instead of the generic retry text.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            return await service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is passed as a structured log property rather than formatted into the
            // message.
            logger.LogError(ex, "Failed to search sources for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search sources. Please try again.");
        }
    }

    /// <summary>
    /// Retrieves one specific source (monitor agent) by its exact name.
    /// Use this whenever the user asks about a particular source (for example,
    /// "get details about TestMonitorAgent"). This is the preferred tool when a
    /// source name is mentioned.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific source (monitor agent) by its exact name. Use whenever the user asks about a particular source (e.g. 'get details about TestMonitorAgent'). This is the preferred tool when a source name is mentioned.")]
    public async Task<object> GetSourceByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Checked before the try so an empty name gets this specific message rather than being
        // logged and reported as a retry.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Source name is required.");
        }

        try
        {
            SourceDto? found = await service.GetByNameAsync(name, ct);
            // Returning object lets a missing agent come back as a readable message instead of
            // null, so the assistant gets a plain answer rather than an error.
            return found is not null ? found : $"No source found with name '{name}'.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to get source by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve source '{name}'. Please try again.");
        }
    }
}
