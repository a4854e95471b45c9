/*
 * Exposes one MCP tool that links an article, snippet or template, found by slug, to a node of a
 * C4 diagram. The Authorize attribute is on the class, so the modify policy covers this tool and
 * any tool added here later. A blank slug is rejected before the service is called. Any other
 * failure except cancellation is logged with slug, node and diagram, then rethrown as a short
 * retry message.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;

using System.ComponentModel;

/// <summary>
/// MCP tool for linking a document (article, snippet or template) to a C4 diagram node, so the
/// document renders with that node's context.
/// </summary>
[Authorize(Policy = "Policy.C4DiagramSets.Modify")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4NodeArticleLinkTools
{
    private readonly IC4NodeArticleLinkToolService _service;
    private readonly ILogger<C4NodeArticleLinkTools> _logger;

    public C4NodeArticleLinkTools(IC4NodeArticleLinkToolService service, ILogger<C4NodeArticleLinkTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(Name = "c4_link_article_to_node", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Links an article, snippet or template (by slug) to a node of a C4 diagram, so the document renders with that node's context (node.* macros). Idempotent: an existing link is reported, not duplicated. Returns a message when the diagram, node or document is unknown.")]
    public async Task<object> LinkArticleToC4Node(
        [Description("The C4 diagram id")] int diagramId,
        [Description("The node id within that diagram")] int nodeId,
        [Description("Slug of the document to link")] string slug,
        CancellationToken ct = default)
    {
        // This check sits outside the try block, so its exception is not logged and its exact text
        // reaches the caller instead of the generic retry message.
        if (string.IsNullOrWhiteSpace(slug))
        {
            throw new InvalidOperationException("Slug is required.");
        }

        try
        {
            // Unknown diagrams, nodes or documents and already existing links are handled by the
            // service, which returns whatever result object it builds for those cases.
            return await _service.LinkAsync(diagramId, nodeId, slug, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to link '{Slug}' to node {NodeId} of diagram {DiagramId}", slug, nodeId, diagramId);
            // Unlike the log entry, the message leaves out the diagram id.
            throw new InvalidOperationException($"Failed to link '{slug}' to node {nodeId}. Please try again.");
        }
    }
}
