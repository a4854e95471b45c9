/*
 * Exposes custom-field lookups as three read-only MCP tools that delegate to ICustomFieldService.
 * The class attributes apply the repository read policy to every tool and place them in the
 * repository group. Each tool checks required text input before calling the service. Any failure
 * other than cancellation is logged and rethrown as an InvalidOperationException with a fixed
 * message. The Description texts steer the client model toward exact-name lookup over search or
 * listing.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Features.CustomFields.Presentation;

[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class CustomFieldTools
{
    private readonly ICustomFieldService _service;
    private readonly ILogger<CustomFieldTools> _logger;

    public CustomFieldTools(ICustomFieldService service, ILogger<CustomFieldTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// The 200-row limit is only stated in the description; this method passes take and skip to the
    /// service unchanged.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL custom fields as a paginated list. Use only when the user wants to browse or see every custom field, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<CustomFieldDto>> ListCustomFields(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Cancellation passes through unwrapped, so the caller sees a cancelled call. Any other
        // exception is logged in full, while the client gets only the generic message.
        try
        {
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list custom fields");
            throw new InvalidOperationException("Failed to retrieve custom fields. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches custom fields by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<CustomFieldDto>> SearchCustomFields(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits outside the try block, so a blank term gets its own message and is not
        // logged as a failure.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to search custom fields for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search custom fields. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific custom field by its exact name. Use whenever the user asks about a particular custom field (e.g. 'get details about Environment'). This is the preferred tool when a custom field name is mentioned.")]
    public async Task<object> GetCustomFieldByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("CustomField name is required.");

        try
        {
            var item = await _service.GetByNameAsync(name, ct);
            // A missing field comes back as an explanatory string rather than an error, which is
            // why the return type is object.
            return item is null ? $"No custom field found with name '{name}'." : item;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get custom field by name '{Name}'", name);
            // The name is echoed back so the client can tell which lookup failed; the underlying
            // exception is not included.
            throw new InvalidOperationException($"Failed to retrieve custom field '{name}'. Please try again.");
        }
    }
}
