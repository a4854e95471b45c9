/*
 * Exposes four MCP tools that read and change which tags are attached to a C4 diagram, and each
 * one hands its arguments straight to the injected service and returns that service's result
 * unchanged. All four share one error pattern: any exception other than cancellation is logged
 * with the diagram and tag ids, then replaced by an InvalidOperationException carrying a short
 * retry message, so the full details stay in the log. Listing needs the repository read policy,
 * while attaching, unlinking and replacing need the diagram-set modify policy. The class keeps no
 * state beyond its two injected fields.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;

using System.ComponentModel;

/// <summary>
/// MCP tool group for C4 diagram tag administration.
/// </summary>
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramTagTools
{
    /// <summary>
    /// Does all the tag work and lookups; the tools here only forward to it and translate failures.
    /// </summary>
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramTagTools> _logger;

    public C4DiagramTagTools(IC4DiagramCrudToolService service, ILogger<C4DiagramTagTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Read")]
    [Description("Lists the tags currently attached to a C4 diagram.")]
    public async Task<object> c4_get_diagram_tags(
        [Description("The C4 diagram ID")] int diagramId,
        CancellationToken ct = default)
    {
        try
        {
            return await _service.GetDiagramTagsAsync(diagramId, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The exception filter above lets OperationCanceledException propagate untouched, so a
            // cancelled request is neither logged as an error nor turned into a retry message.
            _logger.LogError(exception, "Failed to list tags for C4 diagram {DiagramId}", diagramId);
            // The original exception is not passed as an inner exception, so the caller sees only
            // this text and the cause lives only in the log entry above.
            throw new InvalidOperationException($"Failed to list tags for C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Attaches an existing tag to a C4 diagram. Tag definitions cannot be created through this tool; only pre-existing tags can be attached.")]
    public async Task<object> c4_add_diagram_tag(
        [Description("The C4 diagram ID")] int diagramId,
        [Description("The existing tag ID to attach")] int tagId,
        CancellationToken ct = default)
    {
        try
        {
            return await _service.AddDiagramTagAsync(diagramId, tagId, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Placeholder order follows the template: tagId fills {TagId} first, then diagramId
            // fills {DiagramId}.
            _logger.LogError(exception, "Failed to add tag {TagId} to C4 diagram {DiagramId}", tagId, diagramId);
            throw new InvalidOperationException($"Failed to attach tag {tagId} to C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Unlinks an existing tag from a C4 diagram without deleting the tag definition.")]
    public async Task<object> c4_remove_diagram_tag(
        [Description("The C4 diagram ID")] int diagramId,
        [Description("The existing tag ID to unlink")] int tagId,
        CancellationToken ct = default)
    {
        try
        {
            return await _service.RemoveDiagramTagAsync(diagramId, tagId, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to remove tag {TagId} from C4 diagram {DiagramId}", tagId, diagramId);
            throw new InvalidOperationException($"Failed to unlink tag {tagId} from C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Replaces the full tag list on a C4 diagram atomically. Any currently attached tags not included in tagIds are removed.")]
    public async Task<object> c4_replace_diagram_tags(
        [Description("The C4 diagram ID")] int diagramId,
        [Description("The complete set of existing tag IDs that should remain attached after the replacement")] int[] tagIds,
        CancellationToken ct = default)
    {
        try
        {
            // A null tagIds array is turned into an empty one before the call. By the tool's
            // stated contract, this means every tag currently on the diagram is removed rather
            // than the call failing.
            return await _service.ReplaceDiagramTagsAsync(diagramId, tagIds ?? [], ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to replace tags on C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to replace tags on C4 diagram {diagramId}. Please try again.");
        }
    }
}
