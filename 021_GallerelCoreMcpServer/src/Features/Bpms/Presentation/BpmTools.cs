/*
 * Exposes three read-only MCP tools that list, search and fetch BPMs by passing the calls to
 * IBpmService, and only callers meeting the repository read policy may use them. Input checks run
 * first and throw their own messages. Service failures other than cancellation are logged in full
 * and replaced by a generic InvalidOperationException, so callers never see the internal exception
 * text.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Bpms.Presentation;

/// <summary>
/// MCP tools for BPMs (Business Process Models) - read-only access.
/// This class lives inside the BPMs feature slice.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class BpmTools
{
    private readonly IBpmService _service;
    private readonly ILogger<BpmTools> _logger;

    public BpmTools(IBpmService service, ILogger<BpmTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Lists BPMs (Business Process Models) with paging (active & not deleted).")]
    public async Task<IReadOnlyList<BpmDto>> ListBpms(
        [Description("Number of rows to return (default 50, max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Cancellation is left out of the filter so an aborted request propagates as cancellation
        // instead of being logged and reported as a failure.
        try
        {
            // take and skip go to the service unchanged, and no range check is made here.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list BPMs");
            throw new InvalidOperationException("Failed to retrieve BPMs. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Search BPMs (Business Process Models) by partial name match (active & not deleted). Use when you don't know the exact name.")]
    public async Task<IReadOnlyList<BpmDto>> SearchBpms(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (default 50, max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits before the try block, so its message reaches the caller instead of being
        // replaced by the generic failure message.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is logged as a structured property, which shows which search failed.
            _logger.LogError(ex, "Failed to search BPMs for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search BPMs. Please try again.");
        }
    }

    /// <summary>
    /// Returns object because the result is either the service's record or, when nothing matches, a
    /// plain string.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false), Description("Get a single BPM (Business Process Model) by exact name (active & not deleted). Returns its id, name, description, active flag and created time. Returns a text message if not found.")]
    public async Task<object> GetBpmByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("BPM name is required.");

        try
        {
            var result = await _service.GetByNameAsync(name, ct);
            // A missing BPM is not an error: for the name Foo the caller gets the text "No BPM
            // found with name 'Foo'." and nothing is logged.
            if (result is null)
                return $"No BPM found with name '{name}'.";

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get BPM by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve BPM '{name}'. Please try again.");
        }
    }
}
