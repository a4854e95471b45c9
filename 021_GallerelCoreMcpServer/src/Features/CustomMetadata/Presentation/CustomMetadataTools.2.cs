/*
 * Exposes three read-only MCP tools over custom metadata definitions, behind a repository read
 * authorization policy: a paged listing, a paged substring search by name, and a lookup by exact
 * name. Each tool hands its arguments and cancellation token to the injected
 * ICustomMetadataService. Any failure other than cancellation is logged with the original
 * exception and rethrown as an InvalidOperationException carrying only a generic retry message.
 * Cancellation passes through untouched.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.CustomMetadata.Presentation;

[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class CustomMetadataTools
{
    private readonly ICustomMetadataService _service;
    private readonly ILogger<CustomMetadataTools> _logger;

    public CustomMetadataTools(ICustomMetadataService service, ILogger<CustomMetadataTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// Lists all custom metadata, paginated.
    /// </summary>

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL custom metadata definitions as a paginated list. Use only when the user wants to browse or see every custom metadata, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<CustomMetaDataDto>> ListCustomMetadata(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip are forwarded exactly as given, so the defaults of 50 and 0 are what a
            // caller gets when it omits them.
            var result = await _service.ListAsync(take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Reached for every failure except OperationCanceledException, which the filter lets
            // escape unlogged. The rethrown exception has no inner exception, so this log entry is
            // the only record of the real cause.
            _logger.LogError(ex, "Failed to list custom metadata");
            throw new InvalidOperationException("Failed to retrieve custom metadata. Please try again.");
        }
    }

    /// <summary>
    /// Searches custom metadata by name.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches custom metadata definitions by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<CustomMetaDataDto>> SearchCustomMetadata(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace-only terms are refused before the service runs. Because this
        // throw sits outside the try, it is neither logged nor rewrapped.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            var result = await _service.SearchByNameAsync(term, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is passed as a structured log property rather than concatenated into the
            // message.
            _logger.LogError(ex, "Failed to search custom metadata for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search custom metadata. Please try again.");
        }
    }

    /// <summary>
    /// Gets a specific custom metadata definition by its exact name.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific custom metadata definition by its exact name. Use whenever the user asks about a particular custom metadata (e.g. 'get details about SLA'). This is the preferred tool when a custom metadata name is mentioned.")]
    public async Task<object> GetCustomMetadataByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Same guard as the search: it sits outside the try, so a blank name is not logged.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("CustomMetadata name is required.");
        }

        try
        {
            var result = await _service.GetByNameAsync(name, ct);

            // A missing definition is not treated as an error. A plain message string is returned
            // instead, which is why the method's return type is object rather than the DTO.
            if (result is null)
            {
                return $"No custom metadata found with name '{name}'.";
            }

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get custom metadata by name '{Name}'", name);
            // Unlike the other tools, this message echoes the requested name back to the caller.
            throw new InvalidOperationException($"Failed to retrieve custom metadata '{name}'. Please try again.");
        }
    }
}
