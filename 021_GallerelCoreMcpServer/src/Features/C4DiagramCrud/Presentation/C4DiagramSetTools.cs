/*
 * Exposes C4 diagram sets, the groups that diagrams are created in, as MCP tools for listing,
 * reading, creating, renaming and deleting, each delegating to the set service. Unlike the diagram
 * tools, several methods check things themselves. Create and update reject blank names before
 * calling the service and trim what they pass on, and get and update turn a null result into a
 * "not found" error. Those checks sit outside the try blocks, so their messages reach the client
 * directly and are not logged. Service failures, by contrast, are logged and replaced by a generic
 * retry message.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramSetTools
{
    /// <summary>
    /// Sets use their own service interface, separate from the one shared by the diagram, metadata
    /// and node tools.
    /// </summary>
    private readonly IC4DiagramSetToolService _service;
    private readonly ILogger<C4DiagramSetTools> _logger;

    public C4DiagramSetTools(
        IC4DiagramSetToolService service,
        ILogger<C4DiagramSetTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Lists C4 diagram sets. Use this to find set IDs before creating diagrams (c4_create_diagram requires a setId). Supports optional text filter and paging.")]
    public async Task<object> c4_list_sets(
         [Description("Optional text filter applied to set name and description")] string? filter = null,
         [Description("Number of rows to return (max 200)")] int take = 25,
         [Description("Rows to skip for paging")] int skip = 0,
         CancellationToken ct = default)
    {
        try
        {
            // The filter and paging values go through unchanged, with take defaulting to 25 and
            // skip to 0.
            var result = await _service.ListSetsAsync(filter, take, skip, ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list C4 diagram sets");
            throw new InvalidOperationException("Failed to list C4 diagram sets. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Returns a single C4 diagram set by its ID.")]
    public async Task<object> c4_get_set(
         [Description("The C4 diagram set ID to retrieve")] int setId,
         CancellationToken ct = default)
    {
        // The result is declared outside the try so that the null check can run after the catch.
        C4DiagramSetModel? result;
        try
        {
            result = await _service.GetSetAsync(setId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get C4 diagram set {SetId}", setId);
            throw new InvalidOperationException($"Failed to retrieve C4 diagram set {setId}. Please try again.");
        }

        // A null from the service is reported as not found; for example, setId 42 yields "C4
        // diagram set 42 was not found.". Because this throw follows the try, it is neither logged
        // nor replaced by the generic message.
        return result ?? throw new InvalidOperationException($"C4 diagram set {setId} was not found.");
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Create")]
    [Description("Creates a new C4 diagram set. A set groups related C4 diagrams. After creating a set, use c4_create_diagram with the returned C4DiagramSetId to add diagrams to it.")]
    public async Task<object> c4_create_set(
         [Description("The name for the new diagram set")] string name,
         [Description("Optional description of the diagram set")] string? description = null,
         CancellationToken ct = default)
    {
        // Null, empty and whitespace-only names such as "   " are rejected before any service
        // call. This exception is raised outside the try, so it keeps its specific message and is
        // not logged.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Diagram set name is required.");
        }

        try
        {
            // The name is trimmed, so "  Payments  " is sent as "Payments". The description is
            // trimmed when present and stays null when omitted.
            var result = await _service.CreateSetAsync(name.Trim(), description?.Trim(), ct);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The logged name is the caller's untrimmed value, not the trimmed one sent to the
            // service.
            _logger.LogError(ex, "Failed to create C4 diagram set '{Name}'", name);
            throw new InvalidOperationException("Failed to create C4 diagram set. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Updates an existing C4 diagram set's name or description.")]
    public async Task<object> c4_update_set(
         [Description("The C4 diagram set ID to update")] int setId,
         [Description("The new name for the diagram set")] string name,
         [Description("Optional new description")] string? description = null,
         CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Diagram set name is required.");
        }

        C4DiagramSetModel? result;
        try
        {
            // Unlike the partial diagram and node updates, the name is mandatory here and is sent
            // on every call, while an omitted description is forwarded as null.
            result = await _service.UpdateSetAsync(setId, name.Trim(), description?.Trim(), ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to update C4 diagram set {SetId}", setId);
            throw new InvalidOperationException($"Failed to update C4 diagram set {setId}. Please try again.");
        }

        // The same null-to-not-found rule as c4_get_set applies, again outside the try and so
        // unlogged.
        return result ?? throw new InvalidOperationException($"C4 diagram set {setId} was not found.");
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = true,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Deletes a C4 diagram set by its ID. WARNING: This permanently deletes the set. All diagrams within the set must be deleted first.")]
    public async Task<object> c4_delete_set(
         [Description("The C4 diagram set ID to delete")] int setId,
         CancellationToken ct = default)
    {
        try
        {
            await _service.DeleteSetAsync(setId, ct);
            // The service call yields nothing that is used. Success is reported with a fixed
            // anonymous object, and any failure arrives only through the catch below.
            return new { Success = true, Message = $"C4 diagram set {setId} deleted successfully." };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to delete C4 diagram set {SetId}", setId);
            throw new InvalidOperationException($"Failed to delete C4 diagram set {setId}. Please try again.");
        }
    }
}
