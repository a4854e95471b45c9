/*
 * Exposes read-only MCP tools for listing, searching and fetching articles, snippets and
 * templates, each passing its inputs to IArticleService. List and search tools return ArticleDto
 * lists; single-document tools return either the service result or a plain text message when
 * nothing matches. The snippet and template variants fix documentType to 1 or 2 and call the
 * general method, so validation, logging and error mapping live in one place per operation. Every
 * service call catches failures other than cancellation, logs the original exception and throws an
 * InvalidOperationException with a generic retry message instead.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Features.Articles.Presentation;

/// <summary>
/// The policy on the class covers every tool below; creation and updates sit in ArticleWriteTools
/// under a separate write policy.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class ArticleTools {
  /// <summary>
  /// Injected per instance and used by every tool; this class adds validation and error mapping
  /// around it but no queries of its own.
  /// </summary>
  private readonly IArticleService _service;
  private readonly ILogger<ArticleTools> _logger;

  public ArticleTools(IArticleService service, ILogger<ArticleTools> logger) { _service = service; _logger = logger; }

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists Articles/Snippets/Templates with paging (active & not deleted). Content is omitted for performance.")]
  public async Task<IReadOnlyList<ArticleDto>> ListArticles(
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    [Description("Optional document type filter: 0=Article, 1=Snippet, 2=Template (Document Profiles are listed with list_document_profiles)")] byte? documentType = null,
    CancellationToken ct = default) {
    // Runs outside the try block, so an invalid code reaches the caller with its specific message
    // instead of being replaced by the generic failure text.
    ValidateDocumentType(documentType);
    // take and skip are forwarded as given; no cap or lower bound is applied in this class. A null
    // documentType is passed through as null.
    try { return await _service.ListAsync(take, skip, documentType, ct); }
    catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to list articles");
      // The new exception carries no inner exception or details; the cause is only available in
      // the log entry written above.
      throw new InvalidOperationException("Failed to retrieve articles. Please try again.");
    }
  }

  /// <summary>
  /// Returns ListArticles' task directly without awaiting, so the same validation, logging and
  /// error mapping apply with documentType fixed to 1.
  /// </summary>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists snippets with paging (active & not deleted). Content is omitted for performance.")]
  public Task<IReadOnlyList<ArticleDto>> ListSnippets(
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default) => ListArticles(take, skip, (byte)1, ct);

  /// <summary>
  /// Same wrapper as ListSnippets with documentType fixed to 2.
  /// </summary>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists templates with paging (active & not deleted). Content is omitted for performance.")]
  public Task<IReadOnlyList<ArticleDto>> ListTemplates(
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default) => ListArticles(take, skip, (byte)2, ct);

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Search Articles/Snippets/Templates by partial title match (active & not deleted). Content is omitted for performance. Use when you don't know the exact title.")]
  public async Task<IReadOnlyList<ArticleDto>> SearchArticles(
    [Description("Substring to search in Title")] string term,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    [Description("Optional document type filter: 0=Article, 1=Snippet, 2=Template (Document Profiles are listed with list_document_profiles)")] byte? documentType = null,
    CancellationToken ct = default) {
    // A null, empty or whitespace-only term such as "   " is rejected before any query, and
    // outside the try block so the message is kept.
    if (string.IsNullOrWhiteSpace(term)) throw new InvalidOperationException("Search term is required.");
    ValidateDocumentType(documentType);
    // term is passed untrimmed; how it is matched against titles is decided by the service.
    try { return await _service.SearchByTitleAsync(term, take, skip, documentType, ct); }
    catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to search articles for term '{Term}'", term);
      throw new InvalidOperationException("Failed to search articles. Please try again.");
    }
  }

  /// <summary>
  /// Delegates to SearchArticles with type 1, so the empty-term check and error handling are
  /// shared.
  /// </summary>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Search snippets by partial title match (active & not deleted). Content is omitted for performance. For other kinds use search_articles with documentType.")]
  public Task<IReadOnlyList<ArticleDto>> SearchSnippets(
    [Description("Substring to search in snippet title")] string term,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default) => SearchArticles(term, take, skip, (byte)1, ct);

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Search templates by partial title match (active & not deleted). Content is omitted for performance. For other kinds use search_articles with documentType.")]
  public Task<IReadOnlyList<ArticleDto>> SearchTemplates(
    [Description("Substring to search in template title")] string term,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default) => SearchArticles(term, take, skip, (byte)2, ct);

  /// <summary>
  /// Declared as object so it can return either the service's result or a not-found string.
  /// </summary>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Gets one article, snippet or template by exact title (active & not deleted). Each kind has its own titles, so when several kinds share the title the Article is returned; use get_snippet or get_template for those kinds. Returns full content and active tags, or a text message if not found. Use get_article_by_slug when you have the slug.")]
  public async Task<object> GetArticleByTitle(
    [Description("Exact title to match")] string title,
    CancellationToken ct = default) {
    if (string.IsNullOrWhiteSpace(title)) throw new InvalidOperationException("Article title is required.");
    try {
      // The named ct argument skips the optional document-type parameter, so this lookup is not
      // restricted to one kind; which match wins when kinds share a title is left to the service.
      var result = await _service.GetByTitleAsync(title, ct: ct);
      // A miss is reported as a normal text result, not an exception, so the client sees the
      // message rather than a tool error.
      return result is null ? $"No article found with title '{title}'." : result;
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to get article by title '{Title}'", title);
      throw new InvalidOperationException($"Failed to retrieve article '{title}'. Please try again.");
    }
  }

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Get a single article, snippet or template by slug (active & not deleted). Returns full content and active tags. Returns a text message if not found.")]
  public async Task<object> GetArticleBySlug(
    [Description("The document's slug")] string slug,
    CancellationToken ct = default) {
    // Same required-input rule as for titles: whitespace-only slugs are refused before the service
    // is called.
    if (string.IsNullOrWhiteSpace(slug)) throw new InvalidOperationException("Slug is required.");
    try {
      var result = await _service.GetBySlugAsync(slug, ct);
      // The message says "document" because a slug lookup can return any of the three kinds.
      return result is null ? $"No document found with slug '{slug}'." : result;
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to get article by slug '{Slug}'", slug);
      throw new InvalidOperationException($"Failed to retrieve document '{slug}'. Please try again.");
    }
  }

  /// <summary>
  /// Uses the two-step lookup in GetDocumentByTitle, so a title that exists only under another kind
  /// produces an explanatory message instead of a plain miss.
  /// </summary>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Get a single snippet by exact title (active & not deleted). Returns full content and active tags. Returns a text message if not found.")]
  public Task<object> GetSnippet(
    [Description("Exact snippet title to match")] string title,
    CancellationToken ct = default) => GetDocumentByTitle(title, DocumentTypeSnippet, "snippet", ct);

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Get a single template by exact title (active & not deleted). Returns full content and active tags. Returns a text message if not found.")]
  public Task<object> GetTemplate(
    [Description("Exact template title to match")] string title,
    CancellationToken ct = default) => GetDocumentByTitle(title, DocumentTypeTemplate, "template", ct);

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists Article Tags with paging (active & not deleted).")]
  public async Task<IReadOnlyList<ArticleTagDto>> ListArticleTags(
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default) {
    // No document-type filter or input checks apply to tags; take and skip go straight to the
    // service.
    try { return await _service.ListTagsAsync(take, skip, ct); }
    catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to list article tags");
      throw new InvalidOperationException("Failed to retrieve article tags. Please try again.");
    }
  }

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists all articles tagged with a specific tag. Use when the user asks 'what articles are tagged [tag]?' or 'show articles for tag [tag]'. Takes the tag's Id as input: call list_article_tags first to find the Id of the tag by its name. Content is omitted for performance.")]
  public async Task<IReadOnlyList<ArticleDto>> ListArticlesByTag(
    [Description("Id of the tag, as returned by list_article_tags")] int tagId,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    [Description("Optional document type filter: 0=Article, 1=Snippet, 2=Template (Document Profiles are listed with list_document_profiles)")] byte? documentType = null,
    CancellationToken ct = default) {
    // Tag Ids are taken to be positive: 0 or -5 fail here without a query, and the message points
    // the client to list_article_tags.
    if (tagId <= 0) throw new InvalidOperationException("A valid tag Id is required. Call list_article_tags to find it.");
    ValidateDocumentType(documentType);
    try { return await _service.ListByTagAsync(tagId, take, skip, documentType, ct); }
    catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to list articles by tag {TagId}", tagId);
      throw new InvalidOperationException($"Failed to retrieve articles for tag {tagId}. Please try again.");
    }
  }

  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Lists Articles/Snippets/Templates matching a custom metadata name and value fragment. Useful for finding snippets or templates by business metadata.")]
  public async Task<IReadOnlyList<ArticleDto>> ListArticlesByCustomMetadata(
    [Description("Exact Custom Metadata name (for example 'BusinessArea')")] string customMetaDataName,
    [Description("Value fragment to match (contains)")] string valueContains,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    [Description("Optional document type filter: 0=Article, 1=Snippet, 2=Template (Document Profiles are listed with list_document_profiles)")] byte? documentType = null,
    CancellationToken ct = default) {
    // Both the name and the value fragment must be non-blank; either failing stops the call before
    // validation of documentType.
    if (string.IsNullOrWhiteSpace(customMetaDataName)) throw new InvalidOperationException("customMetaDataName is required.");
    if (string.IsNullOrWhiteSpace(valueContains)) throw new InvalidOperationException("valueContains is required.");
    ValidateDocumentType(documentType);
    try { return await _service.ListByCustomMetaDataAsync(customMetaDataName, valueContains, take, skip, documentType, ct); }
    catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to list articles by custom metadata {CustomMetaDataName}", customMetaDataName);
      throw new InvalidOperationException("Failed to retrieve articles by custom metadata. Please try again.");
    }
  }

  /// <summary>
  /// Looks up the title restricted to the expected kind first. Only on a miss does it repeat the
  /// lookup without a kind, to tell "does not exist" apart from "exists as another kind". Example:
  /// GetSnippet("Intro") where "Intro" is only an Article gives null on the first call, finds the
  /// Article on the second, and returns a message naming the article kind instead of a plain
  /// not-found.
  /// </summary>
  private async Task<object> GetDocumentByTitle(string title, byte expectedDocumentType, string expectedDocumentTypeName, CancellationToken ct) {
    if (string.IsNullOrWhiteSpace(title)) throw new InvalidOperationException("Article title is required.");
    try {
      var result = await _service.GetByTitleAsync(title, expectedDocumentType, ct);
      if (result is not null) return result;

      // This second query only runs after a miss, so a successful typed lookup costs one service
      // call.
      var anyTypeResult = await _service.GetByTitleAsync(title, ct: ct);
      return anyTypeResult is null
        ? $"No {expectedDocumentTypeName} found with title '{title}'."
        : $"Found article '{title}', but it is a {GetDocumentTypeName(anyTypeResult.DocumentType)} and not a {expectedDocumentTypeName}.";
    } catch (Exception ex) when (ex is not OperationCanceledException) {
      _logger.LogError(ex, "Failed to get {DocumentType} by title '{Title}'", expectedDocumentTypeName, title);
      throw new InvalidOperationException($"Failed to retrieve {expectedDocumentTypeName} '{title}'. Please try again.");
    }
  }

  /// <summary>
  /// These codes match the 0/1/2 values in the tool descriptions and in ArticleToolValidation.
  /// </summary>
  private const byte DocumentTypeArticle = 0;
  private const byte DocumentTypeSnippet = 1;
  private const byte DocumentTypeTemplate = 2;

  /// <summary>
  /// Any code outside 0 to 2 maps to the neutral word "document" instead of throwing, so message
  /// building cannot fail.
  /// </summary>
  private static string GetDocumentTypeName(byte documentType) => documentType switch {
    DocumentTypeArticle => "article",
    DocumentTypeSnippet => "snippet",
    DocumentTypeTemplate => "template",
    _ => "document"
  };

  /// <summary>
  /// A null filter skips validation entirely; a value goes through the shared check in
  /// ArticleToolValidation, which throws for anything but 0, 1 or 2.
  /// </summary>
  private static void ValidateDocumentType(byte? documentType) {
    if (documentType.HasValue) ArticleToolValidation.ValidateDocumentType(documentType.Value);
  }
}
