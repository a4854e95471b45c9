/*
 * Exposes adding, updating and deleting nodes inside an existing C4 diagram as MCP tools. Each
 * tool packs its arguments into a request record or an ID pair and makes one call on the shared
 * diagram service. Authorization is declared once on the class with the Modify policy. Unlike the
 * per-method policies in the other C4 tool classes, this means every tool here needs modify
 * rights, including any tool added later. Each method logs non-cancellation failures and replaces
 * them with a generic InvalidOperationException that names the diagram and, once it exists, the
 * node.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

/// <summary>
/// Placing the policy on the class covers all three tools, which therefore carry no Authorize of
/// their own.
/// </summary>
[Authorize(Policy = "Policy.C4DiagramSets.Modify")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramNodeTools
{
    /// <summary>
    /// This is the same service interface the diagram and metadata tool classes use.
    /// </summary>
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramNodeTools> _logger;

    public C4DiagramNodeTools(
        IC4DiagramCrudToolService service,
        ILogger<C4DiagramNodeTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false)]
    [Description("Adds a new node to an existing C4 diagram. Element kind values are 0=Person, 1=SoftwareSystem, 2=Container, and 3=Component. Repository entity type values are 0=None, 1=System, and 2=Service. Lifecycle state values are 1=Active and 2=Draft.")]
    public async Task<object> c4_add_node(
         [Description("The parent C4 diagram ID")] int diagramId,
         [Description("Node element kind: 0=Person, 1=SoftwareSystem, 2=Container, 3=Component")] int elementKind,
         [Description("Optional display name shown for the node")] string? displayName = null,
         [Description("Optional deterministic alias. Defaults to {prefix}_{N} using per/sys/ctr/cmp based on element kind and the current node count plus one.")] string? alias = null,
         [Description("Optional boundary ID that will contain the node")] int? boundaryId = null,
         [Description("Optional repository entity type: 0=None, 1=System, 2=Service. Defaults to 0 (None).")] int? repositoryEntityType = null,
         [Description("Optional repository entity ID associated with the node")] int? repositoryEntityId = null,
         [Description("Optional technology label")] string? technology = null,
         [Description("Optional description of the node responsibility")] string? description = null,
         [Description("Optional lifecycle state: 1=Active, 2=Draft. Defaults to 2 (Draft).")] int lifecycleState = 2,
         [Description("Optional sort order within the parent boundary or diagram root. Defaults to 0.")] int nodeOrder = 0,
         CancellationToken ct = default)
    {
        try
        {
            // Only diagramId and elementKind are required. lifecycleState defaults to 2 (Draft)
            // and nodeOrder to 0 in the signature. A null alias, boundary or repository entity
            // type is forwarded as null, which leaves the defaults described above, such as alias
            // {prefix}_{N} and entity type 0, outside this method.
            return await _service.AddNodeAsync(
                new CreateC4DiagramNodeRequest(
                    diagramId,
                    elementKind,
                    displayName,
                    alias,
                    boundaryId,
                    repositoryEntityType,
                    repositoryEntityId,
                    technology,
                    description,
                    lifecycleState,
                    nodeOrder),
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the diagram ID is logged, because no node ID exists yet when adding fails.
            _logger.LogError(ex, "Failed to add node to C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to add a node to C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false)]
    [Description("Updates selected fields on an existing C4 diagram node. Only supplied fields are changed.")]
    public async Task<object> c4_update_node(
         [Description("The parent C4 diagram ID")] int diagramId,
         [Description("The node ID to update")] int nodeId,
         [Description("Optional node element kind: 0=Person, 1=SoftwareSystem, 2=Container, 3=Component")] int? elementKind = null,
         [Description("Optional new display name")] string? displayName = null,
         [Description("Optional new alias")] string? alias = null,
         [Description("Optional new boundary ID")] int? boundaryId = null,
         [Description("Optional new repository entity type: 0=None, 1=System, 2=Service")] int? repositoryEntityType = null,
         [Description("Optional new repository entity ID")] int? repositoryEntityId = null,
         [Description("Optional new technology label")] string? technology = null,
         [Description("Optional new description")] string? description = null,
         [Description("Optional new lifecycle state: 1=Active, 2=Draft")] int? lifecycleState = null,
         [Description("Optional new sort order")] int? nodeOrder = null,
         CancellationToken ct = default)
    {
        try
        {
            // The node is addressed by both diagram ID and node ID. Every other field is nullable,
            // so an omitted argument arrives as null, which the description says leaves that field
            // unchanged.
            return await _service.UpdateNodeAsync(
                new UpdateC4DiagramNodeRequest(
                    diagramId,
                    nodeId,
                    elementKind,
                    displayName,
                    alias,
                    boundaryId,
                    repositoryEntityType,
                    repositoryEntityId,
                    technology,
                    description,
                    lifecycleState,
                    nodeOrder),
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to update node {NodeId} in C4 diagram {DiagramId}", nodeId, diagramId);
            throw new InvalidOperationException($"Failed to update node {nodeId} in C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// Marked destructive because, per the description, removing a node also removes every
    /// connector that uses it as source or target.
    /// </summary>
    [McpServerTool(
        ReadOnly = false,
        Destructive = true,
        OpenWorld = false)]
    [Description("Deletes a node from a C4 diagram. Deleting a node removes all connectors that reference it as a source or target.")]
    public async Task<string> c4_delete_node(
         [Description("The parent C4 diagram ID")] int diagramId,
         [Description("The node ID to permanently delete")] int nodeId,
         CancellationToken ct = default)
    {
        try
        {
            return await _service.DeleteNodeAsync(diagramId, nodeId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both IDs are logged as structured properties, so a failed delete points to the exact
            // node.
            _logger.LogError(ex, "Failed to delete node {NodeId} from C4 diagram {DiagramId}", nodeId, diagramId);
            throw new InvalidOperationException($"Failed to delete node {nodeId} from C4 diagram {diagramId}. Please try again.");
        }
    }
}
