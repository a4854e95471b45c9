/*
 * Exposes C4 diagram header operations (list, read, create, update, delete, promote) as MCP tools.
 * Each one is a thin adapter that packs its arguments, sometimes into a request record, and awaits
 * a single call on the injected service. All six methods share one error contract: cancellation
 * escapes untouched, while any other failure is logged with its details and rethrown as an
 * InvalidOperationException that carries only a short retry message. The attribute hints tell MCP
 * clients which tools only read and which destroy data, and which authorization policy guards each
 * one. The class holds no state beyond its two injected dependencies, so calls need no particular
 * order.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

/// <summary>
/// The same group tag appears on the metadata, node and set tool classes, so all four are exposed
/// under "c4-diagrams".
/// </summary>
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramCrudTools
{
    /// <summary>
    /// This class only forwards to this service and translates its failures; all data work happens
    /// behind it.
    /// </summary>
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramCrudTools> _logger;

    public C4DiagramCrudTools(
        IC4DiagramCrudToolService service,
        ILogger<C4DiagramCrudTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// ReadOnly true, with Destructive and OpenWorld false, marks this as a local read, and the
    /// Read policy lets callers without create or modify rights use it.
    /// </summary>
    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Lists C4 diagram headers to support write workflows. Use this to find diagram IDs before updating, deleting, or promoting diagrams. Supports optional filtering by set, free-text filter, diagram type, diagram state, and paging.")]
    public async Task<IReadOnlyList<C4DiagramModel>> c4_list_diagrams(
         [Description("Optional C4 diagram set ID to limit the list")] int? setId = null,
         [Description("Optional text filter applied to diagram name and description")] string? filter = null,
         [Description("Optional diagram type filter: 0=SystemLandscape, 1=Context, 2=Container, 3=Component, 4=Dynamic")] int? diagramType = null,
         [Description("Optional diagram state filter: 1=Active, 2=Draft, 3=Deleted")] int? diagramState = null,
         [Description("Number of rows to return (max 200)")] int take = 25,
         [Description("Rows to skip for paging")] int skip = 0,
         CancellationToken ct = default)
    {
        try
        {
            // Filters and paging go to the service unchanged, with take defaulting to 25 and skip
            // to 0. This method applies neither the stated 200-row cap nor any range check on the
            // type or state codes.
            return await _service.ListDiagramsAsync(
                setId,
                filter,
                diagramType,
                diagramState,
                take,
                skip,
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException and its subclasses pass, so cancellation
            // reaches the host as cancellation. Every other exception is logged here with its
            // stack and then replaced.
            _logger.LogError(ex, "Failed to list C4 diagrams");
            // The original exception is not attached as inner exception, so the log entry just
            // above is the only record of the real cause.
            throw new InvalidOperationException("Failed to list C4 diagrams. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Returns the raw C4 diagram model for a specific diagram ID. Use this when the user needs the stored diagram header and structure rather than the enriched ExplainC4DiagramContext response.")]
    public async Task<object> c4_get_diagram_header(
         [Description("The C4 diagram ID to retrieve")] int diagramId,
         CancellationToken ct = default)
    {
        try
        {
            return await _service.GetDiagramHeaderAsync(diagramId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get C4 diagram header for diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to retrieve C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Create")]
    [Description("Creates a new C4 diagram header. Diagram type values are 0=SystemLandscape, 1=Context, 2=Container, 3=Component, 4=Dynamic. Diagram state values are 1=Active, 2=Draft, 3=Deleted.")]
    public async Task<object> c4_create_diagram(
         [Description("The C4 diagram set ID that will own the new diagram")] int setId,
         [Description("The diagram name")] string name,
         [Description("Diagram type: 0=SystemLandscape, 1=Context, 2=Container, 3=Component, 4=Dynamic")] int diagramType,
         [Description("Optional diagram description")] string? description = null,
         [Description("Optional diagram state: 1=Active, 2=Draft, 3=Deleted. Defaults to 2 (Draft).")] int diagramState = 2,
         [Description("Optional scope entity type. Required for Container (1=System) and Component (2=Service) diagrams.")] int? scopeEntityType = null,
         [Description("Optional scope entity ID. Required for Container and Component diagrams.")] int? scopeEntityId = null,
         CancellationToken ct = default)
    {
        try
        {
            // diagramState arrives as 2 (Draft) when the caller omits it, because the default
            // lives in the signature. Scope type and ID stay null unless supplied, and nothing
            // here checks them against the diagram type.
            return await _service.CreateDiagramAsync(
                new CreateC4DiagramRequest(
                    setId,
                    name,
                    diagramType,
                    description,
                    diagramState,
                    scopeEntityType,
                    scopeEntityId),
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both the requested name and the owning set are logged, because no diagram ID exists
            // yet when creation fails.
            _logger.LogError(ex, "Failed to create C4 diagram '{DiagramName}' in set {SetId}", name, setId);
            throw new InvalidOperationException("Failed to create the C4 diagram. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Updates a C4 diagram header. Only the supplied header fields are changed; existing structure, boundaries, nodes, connectors, tags, and metadata are preserved.")]
    public async Task<object> c4_update_diagram(
         [Description("The C4 diagram ID to update")] int diagramId,
         [Description("Optional new diagram name")] string? name = null,
         [Description("Optional new diagram description")] string? description = null,
         [Description("Optional new diagram state: 1=Active, 2=Draft, 3=Deleted")] int? diagramState = null,
         CancellationToken ct = default)
    {
        try
        {
            // Only name, description and state can be sent. Set, type and scope cannot be changed
            // through this tool, and each omitted argument is forwarded as null.
            return await _service.UpdateDiagramAsync(
                new UpdateC4DiagramRequest(
                    diagramId,
                    name,
                    description,
                    diagramState),
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to update C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to update C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// Destructive = true marks the one irreversible tool in this class, yet it uses the same
    /// Modify policy as update and promote rather than a separate one.
    /// </summary>
    [McpServerTool(
        ReadOnly = false,
        Destructive = true,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Permanently deletes a C4 diagram and all its child boundaries, nodes, and connectors. Use only when the user explicitly wants the diagram removed.")]
    public async Task<string> c4_delete_diagram(
         [Description("The C4 diagram ID to permanently delete")] int diagramId,
         CancellationToken ct = default)
    {
        try
        {
            return await _service.DeleteDiagramAsync(diagramId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to delete C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to delete C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Promotes a Draft C4 diagram to Active. If the diagram is not currently in Draft state, the tool returns a descriptive error string instead of performing any change.")]
    public async Task<object> c4_promote_diagram(
         [Description("The C4 diagram ID to promote")] int diagramId,
         CancellationToken ct = default)
    {
        try
        {
            // If the service reports a non-Draft diagram by returning a value, as the description
            // says, that result skips the catch below and reaches the client as a normal response.
            return await _service.PromoteDiagramAsync(diagramId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to promote C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to promote C4 diagram {diagramId}. Please try again.");
        }
    }
}
