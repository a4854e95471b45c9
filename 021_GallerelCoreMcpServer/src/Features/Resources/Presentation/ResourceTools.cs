/*
 * Exposes read-only MCP tools for listing, searching and fetching monitored resources, all behind
 * the "Policy.Repository.Read" authorization policy. Each tool rejects a blank required name or
 * term, then passes its arguments to IResourceService and returns what that service returns. When
 * the service call fails, the tool logs the original exception and throws a short
 * InvalidOperationException in its place. Cancellation is excluded from that rewrap, so a
 * cancelled request surfaces as cancellation. The Description texts are written for the calling
 * model and steer it toward exact-name lookup when a resource is named and away from full
 * listings.
 */
namespace Gallerel.Core.McpServer.Features.Resources.Presentation;

using Abstractions;

using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

using Tools;


/// <summary>
/// MCP tools exposing resource search and retrieval by name.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class ResourceTools
{
    /// <summary>
    /// Every tool delegates to this service and passes take and skip through unchanged, so any
    /// clamping of the page size to the documented 200 has to happen inside the service.
    /// </summary>
    private readonly IResourceService _service;
    /// <summary>
    /// Used only in the catch blocks, where it records the full exception that the caller never
    /// sees.
    /// </summary>
    private readonly ILogger<ResourceTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceTools"/> class.
    /// </summary>
    /// <param name="service">Resource query service.</param>
    /// <param name="logger">Logger instance.</param>
    public ResourceTools(IResourceService service, ILogger<ResourceTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// List resources with pagination.
    /// </summary>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Rows to skip.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL monitored resources as a paginated list. Use only when the user wants to browse or see every resource, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<ResourceDto>> ListResources(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Only the service call is inside the try; argument validation happens elsewhere, so a
        // validation exception is never logged or rewrapped here.
        try
        {
            var result = await _service.ListAsync(take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The original exception and its stack trace go to the log only.
            _logger.LogError(ex, "Failed to list resources");
            // The replacement carries no inner exception, so the MCP client receives only this
            // fixed message and no database or internal detail.
            throw new InvalidOperationException("Failed to retrieve resources. Please try again.");
        }
    }

    /// <summary>
    /// Search resources by name (partial match).
    /// </summary>
    /// <param name="term">Substring to search.</param>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Rows to skip.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches monitored resources by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<ResourceDto>> SearchResources(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only terms are rejected before the service is called; for
        // example "   " throws "Search term is required.", and because this is outside the try it
        // is not logged.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            var result = await _service.SearchByNameAsync(term, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is written as a structured {Term} property rather than concatenated, so log
            // queries can filter on it.
            _logger.LogError(ex, "Failed to search resources for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search resources. Please try again.");
        }
    }

    /// <summary>
    /// Get resource by exact name.
    /// </summary>
    /// <param name="name">Resource name.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific monitored resource by its exact name. Use whenever the user asks about a particular resource (e.g. 'get details about SAP Server'). This is the preferred tool when a resource name is mentioned.")]
    public async Task<object> GetResourceByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Same blank check as the other tools; it runs before the try, so this message reaches the
        // client unchanged.
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("Resource name is required.");

        try
        {
            // Unlike the list tools, this one can get no match back, and the next lines turn that
            // case into a message instead of an error.
            var result = await _service.GetByNameAsync(name, ct);
            // A missing resource is reported as text, not as an exception or null, which is why
            // the method returns object; for name "X" the caller receives "No resource found with
            // name 'X'."
            return result is not null 
                ? result
                : (object)$"No resource found with name '{name}'.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get resource by name '{Name}'", name);
            // The thrown message includes the requested name, so the client can tell which lookup
            // failed, while the underlying cause stays in the log.
            throw new InvalidOperationException($"Failed to retrieve resource '{name}'. Please try again.");
        }
    }

    /// <summary>
    /// List resources by category.
    /// </summary>
    /// <param name="categoryName">Category name.</param>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Rows to skip.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all monitored resources that belong to a specific category. Use when the user asks 'what resources are in [category]?' or 'show resources for category [category]'. Takes the exact category name as input.")]
    public async Task<IReadOnlyList<ResourceDto>> ListResourcesByCategory(
        [Description("Exact category name (e.g. 'ERP Category')")] string categoryName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // A blank category name is rejected up front; whether the match is exact or case-sensitive
        // is left to the service.
        if (string.IsNullOrWhiteSpace(categoryName))
            throw new InvalidOperationException("Category name is required.");

        try
        {
            // The category name is passed as given, without trimming; any trimming has to happen
            // inside the service.
            var result = await _service.ListByCategoryAsync(categoryName, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The category name is logged as a structured property alongside the exception.
            _logger.LogError(ex, "Failed to list resources by category '{CategoryName}'", categoryName);
            throw new InvalidOperationException($"Failed to retrieve resources for category '{categoryName}'. Please try again.");
        }
    }

    /// <summary>
    /// List resources by application.
    /// </summary>
    /// <param name="applicationName">Application name.</param>
    /// <param name="take">Page size (max 200).</param>
    /// <param name="skip">Rows to skip.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all monitored resources that belong to a specific application. Use when the user asks 'what resources does [application] have?' or 'show resources for application [application]'. Takes the exact application name as input.")]
    public async Task<IReadOnlyList<ResourceDto>> ListResourcesByApplication(
        [Description("Exact application name (e.g. 'SAP Application')")] string applicationName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // A blank application name is rejected up front with its own message, before any service
        // call.
        if (string.IsNullOrWhiteSpace(applicationName))
            throw new InvalidOperationException("Application name is required.");

        try
        {
            // The application name is passed as given, along with the caller's paging values.
            var result = await _service.ListByApplicationAsync(applicationName, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failure is logged with the application name, then replaced by the message below.
            _logger.LogError(ex, "Failed to list resources by application '{ApplicationName}'", applicationName);
            throw new InvalidOperationException($"Failed to retrieve resources for application '{applicationName}'. Please try again.");
        }
    }
}
