/*
 * Exposes a single MCP tool that deep-clones a C4 diagram through IC4DiagramCrudToolService. It is
 * gated by the create policy rather than modify, because the call produces a new diagram. Any
 * failure other than cancellation is logged and replaced by a generic InvalidOperationException.
 */
using ModelContextProtocol.Server;
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

[Authorize(Policy = "Policy.C4DiagramSets.Create")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramCloneTools
{
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramCloneTools> _logger;

    public C4DiagramCloneTools(IC4DiagramCrudToolService service, ILogger<C4DiagramCloneTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// newDiagramState defaults to 2 (Draft), so a copy starts as a draft unless the client asks
    /// otherwise. A null newName is passed on unchanged, so the service chooses the name.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Deep-clones an existing C4 diagram into the same diagram set, including boundaries, nodes, and connectors. Diagram state values are 1=Active, 2=Draft, and 3=Deleted. Tags and custom metadata are not copied. Attach them separately after cloning using c4_add_diagram_tag or c4_attach_custom_metadata.")]
    public async Task<object> c4_clone_diagram(
        [Description("The source C4 diagram ID to clone")] int diagramId,
        [Description("Optional explicit name for the cloned diagram. Defaults to the original name suffixed with ' (Copy)'.")] string? newName = null,
        [Description("Optional diagram state for the cloned diagram: 1=Active, 2=Draft, 3=Deleted. Defaults to 2 (Draft).")] int newDiagramState = 2,
        CancellationToken ct = default)
    {
        try
        {
            // The service result is returned as is, so its shape is whatever the client sees.
            return await _service.CloneDiagramAsync(new CloneC4DiagramRequest(diagramId, newName, newDiagramState), ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the source diagram ID is logged and echoed; newName and the state are not.
            _logger.LogError(ex, "Failed to clone C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to clone C4 diagram {diagramId}. Please try again.");
        }
    }
}
