/*
 * Exposes MCP tools that soft-delete articles, snippets, templates and document profiles by slug,
 * and one tool that restores any of them. Each delete tool fixes the document type it expects and
 * funnels into one shared helper, which checks the slug and hands slug and type to the lifecycle
 * service; restore takes only a slug. Delete tools require the repository delete policy, while
 * restore requires the write policy. Errors other than cancellation are logged with their details
 * and replaced by a generic message for the caller.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Articles.Presentation;

/// <summary>MCP tools for deleting and restoring repository documents (articles, snippets, templates, profiles).</summary>
[McpToolGroup("repository")]
internal sealed class ArticleLifecycleTools
{
    /// <summary>
    /// Does the actual delete and restore work; this class only guards input and translates
    /// failures.
    /// </summary>
    private readonly IArticleLifecycleToolService _service;
    private readonly ILogger<ArticleLifecycleTools> _logger;

    public ArticleLifecycleTools(IArticleLifecycleToolService service, ILogger<ArticleLifecycleTools> logger)
    {
        _service = service;
        _logger  = logger;
    }

    /// <summary>
    /// Marked destructive and not read-only for MCP clients and gated by the delete policy; the
    /// four delete methods are thin wrappers that differ only in the document type they pass.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false), Authorize(Policy = "Policy.Repository.Delete")]
    [Description("Soft-deletes an article by slug (restorable with restore_document). Succeeds even when other documents reference it; the warnings list what will show a gap. Refuses a slug that names a snippet, template or document profile. Soft delete only; permanent deletion is not available over MCP.")]
    public Task<object> DeleteArticle([Description("Slug of the article")] string slug, CancellationToken ct = default)
        => DeleteAsync(slug, ArticleDocumentType.KbArticle, ct);

    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false), Authorize(Policy = "Policy.Repository.Delete")]
    [Description("Soft-deletes a snippet by slug (restorable with restore_document). Succeeds even when articles still include it; the warnings list them. Soft delete only; permanent deletion is not available over MCP.")]
    public Task<object> DeleteSnippet([Description("Slug of the snippet")] string slug, CancellationToken ct = default)
        => DeleteAsync(slug, ArticleDocumentType.Snippet, ct);

    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false), Authorize(Policy = "Policy.Repository.Delete")]
    [Description("Soft-deletes a template by slug (restorable with restore_document). Articles created from it keep their content. Soft delete only; permanent deletion is not available over MCP.")]
    public Task<object> DeleteTemplate([Description("Slug of the template")] string slug, CancellationToken ct = default)
        => DeleteAsync(slug, ArticleDocumentType.Template, ct);

    [McpServerTool(ReadOnly = false, Destructive = true, OpenWorld = false), Authorize(Policy = "Policy.Repository.Delete")]
    [Description("Soft-deletes a document profile by slug together with its part definitions (restorable with restore_document). Articles composed from it keep their content; the warnings list them. Soft delete only; permanent deletion is not available over MCP.")]
    public Task<object> DeleteDocumentProfile([Description("Slug of the document profile")] string slug, CancellationToken ct = default)
        => DeleteAsync(slug, ArticleDocumentType.DocumentProfile, ct);

    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false), Authorize(Policy = "Policy.Repository.Write")]
    [Description("Restores a soft-deleted article, snippet, template or document profile by slug, with the child rows deleted with it.")]
    public async Task<object> RestoreDocument(
        [Description("Slug of the deleted document")] string slug,
        CancellationToken ct = default)
    {
        // Blank or whitespace slugs are rejected here, before any service call, with a plain
        // message that is not logged.
        if (string.IsNullOrWhiteSpace(slug))
            throw new InvalidOperationException("Slug is required.");

        try
        {
            return await _service.RestoreAsync(slug, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter excludes cancellation, so it propagates unchanged; every other
            // exception is logged with the slug and then replaced, so the caller never sees the
            // inner exception text.
            _logger.LogError(ex, "Failed to restore document '{Slug}'", slug);
            throw new InvalidOperationException($"Failed to restore '{slug}'. Please try again.");
        }
    }

    /// <summary>
    /// Shared body of the four delete tools; expectedType is the only thing that differs between
    /// them and is passed to the service alongside the slug.
    /// </summary>
    private async Task<object> DeleteAsync(string slug, ArticleDocumentType expectedType, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(slug))
            throw new InvalidOperationException("Slug is required.");

        try
        {
            return await _service.DeleteAsync(slug, expectedType, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Same translation as in RestoreDocument: the full exception goes to the log, and the
            // caller gets a generic retry message naming the slug.
            _logger.LogError(ex, "Failed to delete document '{Slug}'", slug);
            throw new InvalidOperationException($"Failed to delete '{slug}'. Please try again.");
        }
    }
}
