/*
 * Exposes three read-only MCP tools over IDomainService: paged listing, substring search by name,
 * and lookup by exact name. Each tool checks its text input, hands the call to the service, and
 * turns any failure other than cancellation into a logged InvalidOperationException with a generic
 * message. The original exception is never attached, so callers see only the friendly text while
 * the details stay in the log. The class-level attribute requires the "Policy.Repository.Read"
 * authorization policy for every tool.
 */
using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Domains.Presentation;

/// <summary>
/// MCP tools for domain management.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class DomainTools
{
    private readonly IDomainService _service;
    private readonly ILogger<DomainTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainTools"/> class.
    /// </summary>
    /// <param name="service">Domain service for data access.</param>
    /// <param name="logger">Logger for diagnostic information.</param>
    public DomainTools(IDomainService service, ILogger<DomainTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL domains as a paginated list. Use only when the user wants to browse or see every domain, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<DomainDto>> ListDomains(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Cancellation is excluded by the catch filter, so it reaches the caller unchanged instead
        // of being logged as an error and rewrapped.
        try
        {
            // No clamping happens here; take and skip go to the service exactly as the caller sent
            // them.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list domains");
            // Only the message crosses to the caller; the caught exception is recorded in the log
            // and not passed on as an inner exception.
            throw new InvalidOperationException("Failed to retrieve domains. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches domains by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<DomainDto>> SearchDomains(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits before the try block, so its specific message reaches the caller instead
        // of being replaced by the generic search failure.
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
            _logger.LogError(ex, "Failed to search domains for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search domains. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific domain by its exact name. Use whenever the user asks about a particular domain (e.g. 'get details about Enterprise'). This is the preferred tool when a domain name is mentioned.")]
    public async Task<object?> GetDomainByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Domain name is required.");
        }

        try
        {
            var result = await _service.GetByNameAsync(name, ct);
            // The return type is object so a miss yields a readable string instead of null, for
            // example "No domain found with name 'Enterprise'." The cast lets both branches of the
            // conditional share one type.
            return result == null ? $"No domain found with name '{name}'." : (object)result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get domain by name '{Name}'", name);
            // The requested name is included so the caller can tell which lookup failed.
            throw new InvalidOperationException($"Failed to retrieve domain '{name}'. Please try again.");
        }
    }
}
