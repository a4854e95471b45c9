/*
 * Exposes MCP write tools that create, update and duplicate articles, snippets and templates
 * through IArticleWriteService. Each tool checks required fields and the content and document type
 * codes before calling the service. The snippet and template variants copy the request with a
 * `with` expression that fixes DocumentType, then route through the general tool. An
 * InvalidOperationException from the service is rethrown unchanged so its message reaches the
 * caller; other failures except cancellation are logged and replaced with a generic message.
 * ArticleToolValidation holds the code checks that the read tools also use.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Articles.Presentation;

/// <summary>
/// Creates Articles, Snippets and Templates. A separate class so the write tool group
/// carries its own authorization policy.
/// </summary>
[Authorize(Policy = "Policy.Repository.Write")]
[McpToolGroup("repository")]
internal sealed class ArticleWriteTools {
  /// <summary>
  /// The only path to storage from this class; the tools here add validation and error mapping but
  /// no data logic.
  /// </summary>
  private readonly IArticleWriteService _service;
  private readonly ILogger<ArticleWriteTools> _logger;

  public ArticleWriteTools(IArticleWriteService service, ILogger<ArticleWriteTools> logger) {
    _service = service;
    _logger = logger;
  }

  /// <summary>
  /// Same values as the read tools' constants, used to force the kind in the snippet and template
  /// wrappers.
  /// </summary>
  private const byte DocumentTypeSnippet = 1;
  private const byte DocumentTypeTemplate = 2;

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Creates a new article, snippet, or template. The slug is derived from the title when not given. Supports optional tag and custom value assignments.")]
  public async Task<ArticleDetailDto> CreateArticle(
    [Description("Create payload. Required: title. Optional: slug, content, contentType(0/1), documentType(0/1/2), isActive, startDate, endDate, reviewDate, tagIds, customValueIds.")] CreateArticleRequestDto request,
    CancellationToken ct = default) {
    // Checked first because the following lines dereference request.
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    if (string.IsNullOrWhiteSpace(request.Title)) throw new InvalidOperationException("Title is required.");

    // Both codes are checked on every create; ContentType must be 0 or 1 and DocumentType 0, 1 or
    // 2, otherwise the call fails before reaching the service.
    ArticleToolValidation.ValidateContentType(request.ContentType);
    ArticleToolValidation.ValidateDocumentType(request.DocumentType);

    try {
      return await _service.CreateAsync(request, ct);
    } catch (InvalidOperationException) {
      throw;
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to create article '{Title}'", request.Title);
      throw new InvalidOperationException("Failed to create article. Please try again.");
    }
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Creates a new snippet. documentType is always set to Snippet (1).")]
  public Task<ArticleDetailDto> CreateSnippet(
    [Description("Create payload. Required: title. Optional: slug, content, contentType(0/1), isActive, startDate, endDate, reviewDate, tagIds, customValueIds.")] CreateArticleRequestDto request,
    CancellationToken ct = default) {
    // Needed here because `with` on a null record reference throws NullReferenceException before
    // CreateArticle's own null check could run.
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    // `with` produces a copy with DocumentType set to 1, so the caller's request object is left
    // unchanged and any type it supplied is overridden.
    return CreateArticle(request with { DocumentType = DocumentTypeSnippet }, ct);
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Creates a new template. documentType is always set to Template (2).")]
  public Task<ArticleDetailDto> CreateTemplate(
    [Description("Create payload. Required: title. Optional: slug, content, contentType(0/1), isActive, startDate, endDate, reviewDate, tagIds, customValueIds.")] CreateArticleRequestDto request,
    CancellationToken ct = default) {
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    // Same copy-and-override as CreateSnippet, forcing type 2.
    return CreateArticle(request with { DocumentType = DocumentTypeTemplate }, ct);
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Updates an existing article, snippet, or template, addressed by slug. Tag and custom value assignments are replaced only when lists are supplied; newSlug renames the slug.")]
  public async Task<object> UpdateArticle(
    [Description("Update payload. Required: slug. Optional: title, newSlug, content, contentType(0/1), documentType(0/1/2; must match the stored kind, a document is never converted), isActive, startDate, endDate, reviewDate, tagIds, customValueIds. An omitted date keeps its stored value; a date cannot be cleared over MCP.")] UpdateArticleRequestDto request,
    CancellationToken ct = default) {
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    // The slug identifies the stored document; renaming goes through newSlug, not this field.
    if (string.IsNullOrWhiteSpace(request.Slug)) throw new InvalidOperationException("A slug is required.");

    // On update the codes are nullable: an omitted value is not validated here and is passed to
    // the service as null.
    if (request.ContentType.HasValue) ArticleToolValidation.ValidateContentType(request.ContentType.Value);
    if (request.DocumentType.HasValue) ArticleToolValidation.ValidateDocumentType(request.DocumentType.Value);

    try {
      var result = await _service.UpdateAsync(request, ct);
      // A null result means no document has the slug; it is reported as text instead of an error.
      return result is null ? $"No document found with slug '{request.Slug}'." : result;
    } catch (InvalidOperationException) {
      throw;
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to update article '{Slug}'", request.Slug);
      throw new InvalidOperationException($"Failed to update article '{request.Slug}'. Please try again.");
    }
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Updates an existing snippet, addressed by slug. The slug must name a Snippet (1); another kind is refused, never converted.")]
  public Task<object> UpdateSnippet(
    [Description("Update payload. Required: slug. Optional: title, newSlug, content, contentType(0/1), isActive, startDate, endDate, reviewDate, tagIds, customValueIds. An omitted date keeps its stored value; a date cannot be cleared over MCP.")] UpdateArticleRequestDto request,
    CancellationToken ct = default) {
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    // The forced type is passed to the service as part of the request; how a mismatch with the
    // stored kind is handled is decided there.
    return UpdateArticle(request with { DocumentType = DocumentTypeSnippet }, ct);
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Updates an existing template, addressed by slug. The slug must name a Template (2); another kind is refused, never converted.")]
  public Task<object> UpdateTemplate(
    [Description("Update payload. Required: slug. Optional: title, newSlug, content, contentType(0/1), isActive, startDate, endDate, reviewDate, tagIds, customValueIds. An omitted date keeps its stored value; a date cannot be cleared over MCP.")] UpdateArticleRequestDto request,
    CancellationToken ct = default) {
    if (request is null) throw new InvalidOperationException("Request payload is required.");
    // Same as UpdateSnippet with type 2.
    return UpdateArticle(request with { DocumentType = DocumentTypeTemplate }, ct);
  }

  [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
  [Description("Duplicates an article, snippet, or template (by slug) as a Clone with a new title. The copy records its Clone Source; a profile-based article keeps its Document Profile and sections unless it is copied as a Template, which flattens it to one body.")]
  public async Task<object> DuplicateArticle(
    [Description("Slug of the document to copy")] string slug,
    [Description("Title of the copy (must be unused)")] string newTitle,
    [Description("Optional kind the copy is written as: 0=Article, 1=Snippet, 2=Template. Omit to keep the source's kind; the only conversion supported is Article to Template.")] byte? documentType = null,
    CancellationToken ct = default) {
    // newTitle is passed to the service as given; only the slug and the optional type are checked
    // here.
    if (string.IsNullOrWhiteSpace(slug)) throw new InvalidOperationException("A slug is required.");
    if (documentType.HasValue) ArticleToolValidation.ValidateDocumentType(documentType.Value);

    try {
      // The nullable cast keeps null as null, so an omitted type reaches the service as "no change
      // of kind"; a value such as 2 keeps its numeric value as the enum.
      var result = await _service.DuplicateAsync(slug, newTitle, (ArticleDocumentType?)documentType, ct);
      return result is null ? $"No document found with slug '{slug}'." : result;
    } catch (InvalidOperationException) {
      throw;
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to duplicate article '{Slug}'", slug);
      throw new InvalidOperationException($"Failed to duplicate article '{slug}'. Please try again.");
    }
  }
}

/// <summary>Small validation helpers shared by the write tools.</summary>
internal static class ArticleToolValidation {
  /// <summary>Rejects content types other than HTML (0) or Markdown (1).</summary>
  public static void ValidateContentType(byte contentType) {
    // Pattern check on a byte, so only 0 and 1 pass; 2 through 255 all throw.
    if (contentType is not 0 and not 1) {
      throw new InvalidOperationException("Invalid contentType. Use 0=HTML or 1=Markdown.");
    }
  }

  /// <summary>Rejects document types other than Article (0), Snippet (1), or Template (2).</summary>
  public static void ValidateDocumentType(byte documentType) {
    // Only 0, 1 and 2 pass; any other byte, for example 3, throws with the list of valid codes.
    if (documentType is not 0 and not 1 and not 2) {
      throw new InvalidOperationException("Invalid documentType. Use 0=Article, 1=Snippet, or 2=Template.");
    }
  }
}
