/*
 * Exposes adding, updating and deleting connectors between nodes of a C4 diagram as MCP tools.
 * Each tool builds a request record or forwards the IDs to IC4DiagramCrudToolService and returns
 * its result untouched. Failures other than cancellation are logged with the diagram and connector
 * IDs. They are then rethrown as a generic InvalidOperationException so clients get a fixed
 * message.
 */
using ModelContextProtocol.Server;
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

/// <summary>
/// The modify policy covers every tool in this class, matching the boundary tools.
/// </summary>
[Authorize(Policy = "Policy.C4DiagramSets.Modify")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramConnectorTools
{
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramConnectorTools> _logger;

    public C4DiagramConnectorTools(IC4DiagramCrudToolService service, ILogger<C4DiagramConnectorTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// The defaults are direction 1 (left-to-right), one-way, solid line, and no message type or
    /// order. Direction and isBidirectional are separate arguments, and this tool forwards both
    /// without checking how they combine.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Adds a new connector to an existing C4 diagram. Direction values are 1=left-to-right and 2=right-to-left.")]
    public async Task<object> c4_add_connector(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The source node ID within the diagram")] int sourceNodeId,
        [Description("The target node ID within the diagram")] int targetNodeId,
        [Description("Optional label shown on the connector")] string? label = null,
        [Description("Optional protocol or technology annotation")] string? protocol = null,
        [Description("Optional direction hint: 1=left-to-right, 2=right-to-left. Defaults to 1.")] int direction = 1,
        [Description("Optional flag indicating that the relationship is bidirectional. Defaults to false.")] bool isBidirectional = false,
        [Description("Optional flag indicating that the connector should be dashed. Defaults to false.")] bool isDashed = false,
        [Description("Optional message type ID bound to this connector")] int? messageTypeId = null,
        [Description("Optional relationship order used for dynamic-diagram sequencing")] int? relOrder = null,
        CancellationToken ct = default)
    {
        try
        {
            // sourceNodeId and targetNodeId are adjacent ints, so swapping them here would compile
            // yet reverse the connector.
            return await _service.AddConnectorAsync(new CreateC4DiagramConnectorRequest(
                diagramId, sourceNodeId, targetNodeId, label, protocol, direction,
                isBidirectional, isDashed, messageTypeId, relOrder), ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The rethrown message names only the diagram, because no connector exists yet when
            // adding fails.
            _logger.LogError(ex, "Failed to add connector to C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException(
                $"Failed to add a connector to C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// All fields except the two IDs are nullable, so an omitted argument arrives as null. The
    /// description tells clients that null means the field is unchanged.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Updates selected fields on an existing C4 diagram connector. Only supplied fields are changed.")]
    public async Task<object> c4_update_connector(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The connector ID to update")] int connectorId,
        [Description("Optional new source node ID within the diagram")] int? sourceNodeId = null,
        [Description("Optional new target node ID within the diagram")] int? targetNodeId = null,
        [Description("Optional new connector label")] string? label = null,
        [Description("Optional new protocol or technology annotation")] string? protocol = null,
        [Description("Optional new direction hint: 1=left-to-right, 2=right-to-left")] int? direction = null,
        [Description("Optional bidirectional flag")] bool? isBidirectional = null,
        [Description("Optional dashed-line flag")] bool? isDashed = null,
        [Description("Optional new message type ID")] int? messageTypeId = null,
        [Description("Optional new relationship order")] int? relOrder = null,
        CancellationToken ct = default)
    {
        try
        {
            // connectorId follows diagramId; an update with both node IDs supplied would move both
            // ends of the connector in one call.
            return await _service.UpdateConnectorAsync(new UpdateC4DiagramConnectorRequest(
                diagramId, connectorId, sourceNodeId, targetNodeId, label, protocol, direction,
                isBidirectional, isDashed, messageTypeId, relOrder), ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to update connector {ConnectorId} in C4 diagram {DiagramId}", connectorId, diagramId);
            throw new InvalidOperationException(
                $"Failed to update connector {connectorId} in C4 diagram {diagramId}. Please try again.");
        }
    }

    /// <summary>
    /// Marked destructive so clients can confirm before removing the connector; the service's
    /// string result is returned directly.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description("Deletes a connector from a C4 diagram.")]
    public async Task<string> c4_delete_connector(
        [Description("The parent C4 diagram ID")] int diagramId,
        [Description("The connector ID to permanently delete")] int connectorId,
        CancellationToken ct = default)
    {
        try
        {
            // Both IDs are forwarded so the service receives the diagram as well as the connector
            // to delete.
            return await _service.DeleteConnectorAsync(diagramId, connectorId, ct);
        }
        // Transport fault barrier: rethrow as safe InvalidOperationException.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to delete connector {ConnectorId} from C4 diagram {DiagramId}", connectorId, diagramId);
            throw new InvalidOperationException(
                $"Failed to delete connector {connectorId} from C4 diagram {diagramId}. Please try again.");
        }
    }
}
