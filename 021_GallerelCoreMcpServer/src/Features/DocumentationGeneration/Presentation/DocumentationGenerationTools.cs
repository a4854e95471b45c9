/*
 * Exposes one read-only MCP tool that returns everything a client needs to document a Resource or
 * a C4 node. The tool passes its locators straight to the context service and returns whatever
 * object the service builds. Any failure other than cancellation is logged and replaced by a
 * generic error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;
using Gallerel.Core.McpServer.Tools;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Presentation;

/// <summary>
/// Every tool in this class sits behind the repository-read policy, the same floor the
/// documentation prompts carry.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("documentation")]
internal sealed class DocumentationGenerationTools
{
    private readonly IDocumentationContextToolService _service;
    private readonly ILogger<DocumentationGenerationTools> _logger;

    public DocumentationGenerationTools(
        IDocumentationContextToolService service,
        ILogger<DocumentationGenerationTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// The hints mark the tool as not changing data and not reaching outside the server. The
    /// description is the text clients read when choosing it.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Everything needed to write documentation for a Resource (resourceId) or a C4 node " +
        "(c4DiagramId + c4NodeId): the entity's facts, its one-hop relations, the articles already " +
        "linked to it, the recommended templates and snippets with reasons, the recommended document " +
        "profile with its part names and required flags, and step-by-step guidance. Call this first " +
        "when asked to document something; then write the text and save it with " +
        "create_article_from_profile (or create_article when no profile is in use).")]
    public async Task<object> GetDocumentationContext(
        [Description("The Resource to document")]
        int? resourceId = null,
        [Description("The C4 diagram of the node to document (with c4NodeId)")]
        int? c4DiagramId = null,
        [Description("The node to document (with c4DiagramId)")]
        int? c4NodeId = null,
        CancellationToken ct = default)
    {
        try
        {
            // All three locators are forwarded untouched, and this method does not check which
            // combination was supplied.
            return await _service.GetAsync(resourceId, c4DiagramId, c4NodeId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded by the filter, so it propagates unchanged. For other
            // errors, the log keeps the original exception while the client sees only the generic
            // message.
            _logger.LogError(ex, "Failed to build the documentation context");
            throw new InvalidOperationException("Failed to build the documentation context. Please try again.");
        }
    }
}
