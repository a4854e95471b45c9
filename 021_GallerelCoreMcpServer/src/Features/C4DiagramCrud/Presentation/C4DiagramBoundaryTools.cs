/*
 * Exposes adding, updating and deleting C4 diagram boundaries as MCP tools. Each tool is a thin
 * adapter: it packs its arguments into a request record, or passes the IDs through, and returns
 * the IC4DiagramCrudToolService result unchanged. Every tool logs any failure other than
 * cancellation with its IDs, then rethrows a generic InvalidOperationException. Clients therefore
 * see a fixed message while the detail stays in the log. Cancellation propagates as is, so an
 * aborted call is not reported as a failure.
 */
using ModelContextProtocol.Server;
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

/// <summary>
/// The policy on the class applies to all three tool methods; a tool that needs a different
/// permission must live in another class.
/// </summary>
[Authorize(Policy = "Policy.C4DiagramSets.Modify")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramBoundaryTools
{
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramBoundaryTools> _logger;

    public C4DiagramBoundaryTools(IC4DiagramCrudToolService service, ILogger<C4DiagramBoundaryTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// These flags tell MCP clients that the tool writes data but removes nothing and reaches
    /// nothing outside this server. The defaults (type 4, order 0, not a subject boundary) are what
    /// a client gets by omitting those arguments. Alias reaches the service as null when omitted.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Adds a new boundary to an existing C4 diagram. Boundary type values are 1=System, 2=Container, 3=Enterprise, and 4=Generic.")]
    public async Task<object> c4_add_boundary(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The display name shown on the boundary")] string displayName,
        [Description("Optional deterministic alias. Defaults to bnd_{N}, where N is the current boundary count plus one.")] string? alias = null,
        [Description("Optional boundary type: 1=System, 2=Container, 3=Enterprise, 4=Generic. Defaults to 4 (Generic).")] int boundaryType = 4,
        [Description("Optional parent boundary ID for nesting within another boundary")] int? parentBoundaryId = null,
        [Description("Optional domain ID represented by the boundary")] int? domainId = null,
        [Description("Optional description or type label")] string? description = null,
        [Description("Optional sort order within the parent boundary. Defaults to 0.")] int boundaryOrder = 0,
        [Description("Optional flag indicating that the boundary represents the diagram subject. Defaults to false.")] bool isSubjectBoundary = false,
        CancellationToken ct = default)
    {
        try
        {
            // Arguments are positional and must follow the record's parameter order; swapping
            // same-typed neighbours such as parentBoundaryId and domainId would compile and store
            // wrong values.
            return await _service.AddBoundaryAsync(new CreateC4DiagramBoundaryRequest(
                diagramId, displayName, alias, boundaryType, parentBoundaryId, domainId,
                description, boundaryOrder, isSubjectBoundary), ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The full exception goes only to the log; the message rethrown below carries just the
            // diagram ID.
            _logger.LogError(ex, "Failed to add boundary to C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException(
                $"Failed to add a boundary to C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// Every editable argument is nullable, so an omitted one reaches the service as null, which
    /// the description tells clients means leave that field unchanged.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Updates selected fields on an existing C4 diagram boundary. Only supplied fields are changed.")]
    public async Task<object> c4_update_boundary(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The boundary ID to update")] int boundaryId,
        [Description("Optional new display name")] string? displayName = null,
        [Description("Optional new alias")] string? alias = null,
        [Description("Optional boundary type: 1=System, 2=Container, 3=Enterprise, 4=Generic")] int? boundaryType = null,
        [Description("Optional new parent boundary ID")] int? parentBoundaryId = null,
        [Description("Optional new domain ID")] int? domainId = null,
        [Description("Optional new description or type label")] string? description = null,
        [Description("Optional new sort order")] int? boundaryOrder = null,
        [Description("Optional subject-boundary flag")] bool? isSubjectBoundary = null,
        CancellationToken ct = default)
    {
        try
        {
            // boundaryId comes second, right after diagramId; both are int, so the compiler would
            // not catch them being swapped.
            return await _service.UpdateBoundaryAsync(new UpdateC4DiagramBoundaryRequest(
                diagramId, boundaryId, displayName, alias, boundaryType, parentBoundaryId, domainId,
                description, boundaryOrder, isSubjectBoundary), ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to update boundary {BoundaryId} in C4 diagram {DiagramId}", boundaryId, diagramId);
            throw new InvalidOperationException(
                $"Failed to update boundary {boundaryId} in C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// Destructive = true lets MCP clients ask for confirmation before calling. This tool returns
    /// the service's string result rather than an object.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description("Deletes a boundary from a C4 diagram. Nodes assigned to this boundary will lose their boundary assignment but will not be deleted.")]
    public async Task<string> c4_delete_boundary(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The boundary ID to permanently delete")] int boundaryId,
        CancellationToken ct = default)
    {
        try
        {
            return await _service.DeleteBoundaryAsync(diagramId, boundaryId, ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both IDs are logged so a failed delete can be traced to the exact boundary.
            _logger.LogError(ex, "Failed to delete boundary {BoundaryId} from C4 diagram {DiagramId}", boundaryId, diagramId);
            throw new InvalidOperationException(
                $"Failed to delete boundary {boundaryId} from C4 diagram {diagramId}. Please try again.");
        }
    }
}
