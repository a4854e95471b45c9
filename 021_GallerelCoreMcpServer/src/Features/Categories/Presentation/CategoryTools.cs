/*
 * Exposes category lookups as read-only MCP tools guarded by a read policy, and each tool hands
 * its arguments to the injected category service and returns its result. Failures other than
 * cancellation are logged with the original exception and replaced by a generic
 * InvalidOperationException, so callers see a short retry message rather than internal details. A
 * name lookup with no match returns a plain text message instead of throwing.
 */
using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;
namespace Gallerel.Core.McpServer.Features.Categories.Presentation;

/// <summary>
/// Applies the named authorization policy to every tool in the class.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class CategoryTools
{
    private readonly ICategoryService _service;
    private readonly ILogger<CategoryTools> _logger;

    public CategoryTools(ICategoryService service, ILogger<CategoryTools> logger) => (_service, _logger) = (service, logger);

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL categories as a paginated list. Use only when the user wants to browse or see every category, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<CategoryDto>> ListCategories(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip are passed through unchanged, and no range check is done here, so any
            // limit rests with the service.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter lets cancellation bypass this block, so only real failures are
            // logged and masked.
            _logger.LogError(ex, "Failed to list categories");
            throw new InvalidOperationException("Failed to retrieve categories. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches categories by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<CategoryDto>> SearchCategories(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace terms are refused before the service is called, outside the
        // try, so this message reaches the caller as written.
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
            _logger.LogError(ex, "Failed to search categories for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search categories. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific category by its exact name. Use whenever the user asks about a particular category (e.g. 'get details about ERP Category'). This is the preferred tool when a category name is mentioned.")]
    public async Task<object> GetCategoryByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Category name is required.");
        }
        try
        {
            CategoryDto? dto = await _service.GetByNameAsync(name, ct);
            // A miss returns text rather than null, so the model gets a readable answer, and the
            // object return type allows either shape.
            if (dto is null)
            {
                return $"No category found with name '{name}'.";
            }
            return dto;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get category by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve category '{name}'. Please try again.");
        }
    }
}
