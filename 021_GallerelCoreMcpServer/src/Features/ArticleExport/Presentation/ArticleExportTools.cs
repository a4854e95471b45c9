/*
 * Exposes one read-only MCP tool, behind a read policy, that returns a stored document as
 * markdown. The method checks the slug and forwards every argument, plus the acting user, to the
 * export service. Any failure other than cancellation is logged and replaced by a generic
 * InvalidOperationException.
 */
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Features.ArticleExport.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.ArticleExport.Presentation;

/// <summary>
/// Composed-markdown export tool, grouped under the "repository" scope.
/// </summary>
[McpToolGroup("repository")]
[Authorize(Policy = "Policy.Repository.Read")]
internal sealed class ArticleExportTools
{
    /// <summary>
    /// All three dependencies are supplied by constructor injection and never reassigned.
    /// </summary>
    private readonly IArticleMarkdownToolService _service;
    private readonly IActingUserAccessor _actingUser;
    private readonly ILogger<ArticleExportTools> _logger;

    public ArticleExportTools(
        IArticleMarkdownToolService service,
        IActingUserAccessor actingUser,
        ILogger<ArticleExportTools> logger)
    {
        _service = service;
        _actingUser = actingUser;
        _logger = logger;
    }

    /// <summary>
    /// The flags mark the tool as read-only, non-destructive and closed-world. The Description
    /// strings are the tool and parameter text offered to MCP clients.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description(
        "Gets an Article, Snippet or Template as markdown by slug. Mode 'composed' (default) returns " +
        "the document as a reader sees it: Document Profile parts assembled, snippets inlined, macros " +
        "resolved, links absolute; 'raw' returns the stored text with every token as written. " +
        "resource.* macros resolve against resourceId, else the single Resource the document is " +
        "linked to, else they stay as tokens and are listed in 'unresolved'. Returns a text message " +
        "when the slug is unknown or names a Document Profile.")]
    public async System.Threading.Tasks.Task<object> GetArticleMarkdown(
        [Description("The document's slug")] string slug,
        [Description("'composed' (default) or 'raw'")] string mode = "composed",
        [Description("Optional Resource id the document is rendered for (fills the resource.* macros)")] int? resourceId = null,
        [Description("Optional C4 diagram id; with c4NodeId the node.* macros resolve for that node (bound entity's Component Type first)")] int? c4DiagramId = null,
        [Description("Optional C4 node id within c4DiagramId")] int? c4NodeId = null,
        System.Threading.CancellationToken ct = default)
    {
        // A null, empty or whitespace slug is rejected here, before the service is called, so the
        // service never receives one. Other arguments, including an unknown mode, are passed
        // through unchecked.
        if (string.IsNullOrWhiteSpace(slug))
        {
            throw new InvalidOperationException("Slug is required.");
        }

        try
        {
            // The acting user comes from the accessor at call time and is not a tool parameter, so
            // a client cannot choose it.
            return await _service.ExportAsync(slug, mode, resourceId, c4DiagramId, c4NodeId, _actingUser.ActingUser, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException propagate unchanged. Every other
            // exception is logged with its slug and then replaced by a message that leaves out the
            // original details.
            _logger.LogError(ex, "Failed to export article '{Slug}' as markdown", slug);
            throw new InvalidOperationException($"Failed to export '{slug}' as markdown. Please try again.");
        }
    }
}
