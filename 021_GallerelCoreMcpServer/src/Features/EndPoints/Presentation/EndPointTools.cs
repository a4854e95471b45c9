using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.EndPoints.Presentation;

/// <summary>
/// MCP tools for endpoint (inbound/outbound endpoints) read operations.
/// Requires Policy.Repository.Read authorization.
/// </summary>
[McpToolGroup("repository")]
[Authorize(Policy = "Policy.Repository.Read")]
internal sealed class EndPointTools
{
    private readonly IEndPointService _service;
    private readonly ILogger<EndPointTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="EndPointTools"/> class.
    /// </summary>
    /// <param name="service">Endpoint service.</param>
    /// <param name="logger">Logger instance.</param>
    public EndPointTools(IEndPointService service, ILogger<EndPointTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// Returns ALL endpoints as a paginated list. Use only when the user wants to browse everything.
    /// </summary>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Number of records to skip for pagination.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of endpoints ordered alphabetically by name.</returns>
    /// <exception cref="InvalidOperationException">Thrown when database query fails.</exception>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL endpoints as a paginated list. Use only when the user wants to browse or see every endpoint globally, not when asking about endpoints for a specific service.")]
    public async Task<IReadOnlyList<EndPointDto>> ListEndPoints(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // take and skip are passed through unchecked here; the 200-row maximum in the description
        // is not enforced in this method, so any bound must come from the service.
        try
        {
            var result = await _service.ListAsync(take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list endpoints");
            // The caught exception is not attached as an inner exception, so the client sees only
            // this generic message while the log keeps the details.
            throw new InvalidOperationException("Failed to retrieve endpoints. Please try again.");
        }
    }

    /// <summary>
    /// Searches endpoints by partial name match.
    /// </summary>
    /// <param name="term">Search term (required).</param>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Number of records to skip for pagination.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of matching endpoints.</returns>
    /// <exception cref="InvalidOperationException">Thrown when database query fails.</exception>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches endpoints by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact endpoint name.")]
    public async Task<IReadOnlyList<EndPointDto>> SearchEndPoints(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Whitespace-only terms are rejected as well as null and empty ones, because a blank
        // substring would match every name and act as an unpaged list.
        if (string.IsNullOrWhiteSpace(term))
        {
            // Thrown outside the try block so this validation message reaches the client as
            // written instead of being replaced by the generic failure text.
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            var result = await _service.SearchByNameAsync(term, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is logged as a structured property, so the user's search text is kept in
            // the log entry.
            _logger.LogError(ex, "Failed to search endpoints for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search endpoints. Please try again.");
        }
    }

    /// <summary>
    /// Retrieves one specific endpoint by its exact name. Use whenever the user asks about a particular endpoint.
    /// </summary>
    /// <param name="name">Exact endpoint name (required).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The endpoint if found; otherwise a not-found message.</returns>
    /// <exception cref="InvalidOperationException">Thrown when database query fails.</exception>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific endpoint by its exact name. Use whenever the user asks about a particular endpoint (e.g. 'get details about SAP Order HTTP Out'). This is the preferred tool when an endpoint name is mentioned.")]
    public async Task<object> GetEndPointByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Validated before the try block so the specific message is not swallowed by the catch
        // below.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("EndPoint name is required.");
        }

        try
        {
            var endPoint = await _service.GetByNameAsync(name, ct);
            // Not found is treated as a normal result, so it is neither logged nor thrown.
            if (endPoint == null)
            {
                return $"No endpoint found with name '{name}'.";
            }

            return endPoint;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get endpoint by name '{Name}'", name);
            // Unlike the other tools, this message echoes the requested name back to the client.
            throw new InvalidOperationException($"Failed to retrieve endpoint '{name}'. Please try again.");
        }
    }
}
