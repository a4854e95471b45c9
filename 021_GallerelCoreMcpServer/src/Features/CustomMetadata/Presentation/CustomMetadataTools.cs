/*
 * Exposes three read-only assistant tools over an injected custom metadata service: a paged
 * listing, a paged substring search on names, and a lookup by exact name. Each tool passes its
 * arguments and cancellation token to one service call. Any failure other than cancellation is
 * logged and rethrown as an InvalidOperationException with a short retry message, so the original
 * exception details appear only in the log. Search and lookup reject blank input before calling
 * the service.
 */
namespace Gallerel.Core.McpServer.Features.CustomMetadata.Presentation;

using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

/// <summary>
/// MCP tools exposed by the custom metadata feature.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class CustomMetadataTools
{
    private readonly ICustomMetadataService _service;
    private readonly ILogger<CustomMetadataTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomMetadataTools"/> class.
    /// </summary>
    /// <param name="service">The custom metadata service implementation.</param>
    /// <param name="logger">The logger instance.</param>
    public CustomMetadataTools(ICustomMetadataService service, ILogger<CustomMetadataTools> logger)
    {
        this._service = service;
        this._logger = logger;
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL custom metadata definitions as a paginated list. Use only when the user wants to browse or see every custom metadata, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<Abstractions.CustomMetaDataDto>> ListCustomMetadata(
        [Description("Number of rows to return (default 50, max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // No bounds are applied to take or skip here, so the documented default of 50 and
            // maximum of 200 are not enforced by this method.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The when filter lets OperationCanceledException propagate unchanged, so a cancelled
            // call is neither logged nor rewrapped. The new exception does not carry the original
            // as its inner exception.
            _logger.LogError(ex, "Failed to list custom metadata");
            throw new InvalidOperationException("Failed to retrieve custom metadata. Please try again.");
        }
    }
    
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches custom metadata definitions by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<Abstractions.CustomMetaDataDto>> SearchCustomMetadata(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (default 50, max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The check runs outside the try block, so an empty or whitespace-only term fails without
        // a log entry and without the generic retry message.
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
            // The term is logged as a structured property, so failures can be grouped by search
            // input.
            _logger.LogError(ex, "Failed to search custom metadata for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search custom metadata. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific custom metadata definition by its exact name. Use whenever the user asks about a particular custom metadata (e.g. 'get details about SLA'). This is the preferred tool when a custom metadata name is mentioned.")]
    public async Task<object?> GetCustomMetadataByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("CustomMetadata name is required.");
        }

        try
        {
            var result = await _service.GetByNameAsync(name, ct);
            // A null result is replaced by a message string, which is why the return type is
            // object?. For example, a lookup of "SLA" with no match returns "No custom metadata
            // found with name 'SLA'." rather than null.
            return result ?? (object)$"No custom metadata found with name '{name}'.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get custom metadata by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve custom metadata '{name}'. Please try again.");
        }
    }
}
