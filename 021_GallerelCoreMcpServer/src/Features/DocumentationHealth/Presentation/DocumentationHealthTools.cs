/*
 * Presents two read-only MCP tools in the "documentation" group: the change impact of one document
 * by slug, and the list of documentation health findings. Access requires the repository read
 * policy. Each method forwards to its application service. Any failure other than cancellation is
 * logged with its full detail and replaced by a generic InvalidOperationException, so internal
 * errors are not shown to the caller.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.DocumentationHealth.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Presentation;

[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("documentation")]
internal sealed class DocumentationHealthTools
{
    private readonly IDocumentationHealthToolService _service;
    private readonly IChangeImpactToolService _impact;
    private readonly ILogger<DocumentationHealthTools> _logger;

    public DocumentationHealthTools(
        IDocumentationHealthToolService service,
        IChangeImpactToolService impact,
        ILogger<DocumentationHealthTools> logger)
    {
        _service = service;
        _impact = impact;
        _logger = logger;
    }

    /// <summary>
    /// The hints mark the tool as read-only and non-destructive, and say it works only against this
    /// system's own data.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Change impact of a snippet, template, document profile or article (by slug): every document that depends on it, directly or through other documents. Composition dependencies (snippet inclusion, profile part usage, profile assignment) are expanded up to 'depth' hops (default 6, max 10); template and clone lineage are advisory leaves (snapshots that only become possibly outdated). Use before editing a shared snippet or profile to see what changes.")]
    public async Task<object> GetChangeImpact(
        [Description("Slug of the document about to change")] string slug,
        [Description("Hops to expand, 1-10 (default 6)")] int? depth = null,
        CancellationToken ct = default)
    {
        // A null, empty or whitespace slug is rejected before any service call and is not logged
        // as a failure.
        if (string.IsNullOrWhiteSpace(slug))
        {
            throw new InvalidOperationException("Slug is required.");
        }

        try
        {
            // The depth limits stated in the description are not checked here; the value is passed
            // on unchanged.
            return await _impact.GetAsync(slug, depth, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to compute the change impact of '{Slug}'", slug);
            // The new exception keeps the slug but not the original message or inner exception;
            // the detail can be found only in the log.
            throw new InvalidOperationException(
                $"Failed to compute the change impact of '{slug}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists the current Documentation Health findings over every live article, snippet, template and document profile: BrokenReference, DanglingContentPart, EmptyRequiredPart, Stale (not changed for the ArticleStaleDays system parameter, or a passed review date), OrphanSnippet, Untagged, NeverUsedTemplate, SoftDeleted (a soft-deleted document of any type; the detail says whether a hard delete would be refused and why), OrphanLink (an Article link to an entity that no longer exists; the detail names the entity type and id). Optionally filter by rule name and documentType (0 Article, 1 Snippet, 2 Template, 3 DocumentProfile). Findings are facts recomputed on each call; nothing blocks a save. Use the slug of a finding with the article tools to fix it.")]
    public async Task<object> GetDocumentationHealth(
        [Description("One of BrokenReference, DanglingContentPart, EmptyRequiredPart, Stale, OrphanSnippet, Untagged, NeverUsedTemplate, SoftDeleted, OrphanLink; omit for all")] string? rule = null,
        [Description("Optional document type: 0 Article, 1 Snippet, 2 Template, 3 DocumentProfile")] byte? documentType = null,
        CancellationToken ct = default)
    {
        try
        {
            // Both filters are optional; null for either one means no filtering on that value.
            return await _service.GetAsync(rule, documentType, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any exception other than cancellation is logged with its stack trace before the
            // generic error is thrown.
            _logger.LogError(ex, "Failed to compute documentation health");
            throw new InvalidOperationException("Failed to compute documentation health. Please try again.");
        }
    }
}
