/*
 * Exposes three read-only MCP tools that list, search and fetch BPMs by passing each request to
 * IBpmService, and every tool requires the repository read policy. Input strings are checked
 * before the service is called. Any service failure other than cancellation is logged with its
 * full exception and rethrown as an InvalidOperationException with a generic message. Cancellation
 * passes through unchanged, so the caller sees that the request was cancelled rather than that it
 * failed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Abstractions;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.Bpms.Presentation;

/// <summary>
/// MCP tools for reading BPMs (Business Process Models).
/// Registered manually in <see cref="BpmFeatureRegistration"/> (not auto-discovered).
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[Tools.McpToolGroup("repository")]
internal sealed class BpmTools
{
    private readonly IBpmService _service;
    private readonly ILogger<BpmTools> _logger;

    public BpmTools(
        IBpmService service,
        ILogger<BpmTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [ModelContextProtocol.Server.McpServerTool(
        ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Lists BPMs (Business Process Models) with paging (active & not deleted). " +
        "JsonData is omitted for performance.")]
    public async Task<IReadOnlyList<BpmDto>> ListBpms(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip are passed to the service as given; this method does no range check on
            // them.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The full exception goes only to the log, while the client gets the generic message
            // thrown next.
            _logger.LogError(ex, "Failed to list BPMs");
            throw new InvalidOperationException("Failed to retrieve BPMs. Please try again.");
        }
    }

    [ModelContextProtocol.Server.McpServerTool(
        ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Search BPMs (Business Process Models) by partial name match (active & not deleted). " +
        "JsonData is omitted for performance. Use when you don't know the exact name.")]
    public async Task<IReadOnlyList<BpmDto>> SearchBpms(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace-only terms are rejected before the try block, so this specific
        // message reaches the caller instead of being replaced by the generic failure message.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to search BPMs for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search BPMs. Please try again.");
        }
    }

    [ModelContextProtocol.Server.McpServerTool(
        ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Get a single BPM (Business Process Model) by exact name (active & not deleted). " +
        "Returns full detail including JsonData. Returns a text message if not found.")]
    public async Task<object> GetBpmByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("BPM name is required.");
        }

        try
        {
            var result = await _service.GetByNameAsync(name, ct);
            // A missing BPM is not treated as an error: the method returns a plain message string
            // instead, which is why the return type is object.
            return result is null ? $"No BPM found with name '{name}'." : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The name is logged as a structured property and also echoed back in the
            // client-facing message.
            _logger.LogError(ex, "Failed to get BPM by name '{Name}'", name);
            throw new InvalidOperationException(
                $"Failed to retrieve BPM '{name}'. Please try again.");
        }
    }
}
