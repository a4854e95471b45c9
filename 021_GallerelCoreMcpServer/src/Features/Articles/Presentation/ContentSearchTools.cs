/*
 * Turns the tool's string and flag arguments into a ContentSearchQuery, hands it to
 * ContentSearchManager and maps the returned page into the records below. Paging arrives as skip
 * and take, travels as a page number and page size, and goes back out as a skip recomputed from
 * the page. Query and timeout errors from the manager reach the caller with their own message.
 * Other failures are logged and replaced by a generic message, while cancellation passes through
 * untouched. Each hit is given a root-relative reader path and at most MaxMatchesPerDocument
 * excerpts.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Articles.Presentation;

[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class ContentSearchTools
{
    // Hits page at most this many documents; each carries up to five excerpts.
    public const int MaxTake = 50;
    /// <summary>
    /// Used both as the parameter default and as the fallback handed to PagingHelper.Normalize.
    /// </summary>
    public const int DefaultTake = 20;
    /// <summary>
    /// ContentSearchToolHit.From cuts the excerpt list to this many. MatchCount is copied from the
    /// hit itself, so it still reports every occurrence.
    /// </summary>
    public const int MaxMatchesPerDocument = 5;

    private readonly ContentSearchManager _manager;
    private readonly ILogger<ContentSearchTools> _logger;

    public ContentSearchTools(ContentSearchManager manager, ILogger<ContentSearchTools> logger)
    {
        _manager = manager;
        _logger = logger;
    }

    /// <summary>
    /// The Description texts are what the calling assistant reads to choose and fill in this tool,
    /// so they must stay in step with the checks below.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Finds where a word, phrase or regular expression occurs INSIDE Articles, Snippets, Templates and Document Profiles (titles, content including the sections of profile-based Articles, and optionally tags and custom metadata). Returns one entry per document with the occurrence count, excerpts with the matching text, the section or heading and line of each excerpt, the slug, and path: the document's reader page in the Gallerel Web Client (root-relative). When you answer, link each document as [title](path); add '#' and an excerpt's anchor to open that section. Use it to answer 'where is X documented' or to find the documents to read; then read a document with get_article_by_slug, get_snippet, get_template, get_document_profile or get_article_markdown. The title-only search_articles/search_snippets/search_templates tools do not search content.")]
    public async Task<ContentSearchToolResult> SearchContent(
        [Description("What to find. Words mode (default): every word must occur, in any order; put a part in quotes to require it as a phrase. Phrase mode: the words in this order. Regex mode: a .NET regular expression (stopped after one second).")]
        string query,
        [Description("Words (default), Phrase or Regex")]
        string mode = "Words",
        [Description("Document types to search, comma-separated: 0=Article, 1=Snippet, 2=Template, 3=Document Profile. Empty = all four.")]
        string? documentTypes = null,
        [Description("Case-sensitive matching (default false)")]
        bool matchCase = false,
        [Description("Only whole words: letters, digits and _ are word characters, so 'Order' does not match 'OrderNumber' (default false)")]
        bool wholeWord = false,
        [Description("Search titles (default true)")]
        bool searchTitles = true,
        [Description("Search content (default true)")]
        bool searchContent = true,
        [Description("Search tags and custom metadata values (default false)")]
        bool searchMetadata = false,
        [Description("Also search soft-deleted documents; each result says isDeleted (default false)")]
        bool includeDeleted = false,
        [Description("Match inside Font Awesome icon shortcodes such as :fa-link: and {ndx}/ icon tokens (default true; false when looking for words in the text only)")]
        bool includeIcons = true,
        [Description("Match the alt text of images (default true)")]
        bool includeImages = true,
        [Description("Match the label of links to files (default true)")]
        bool includeFiles = true,
        [Description("Number of documents to return (default 20, max 50)")]
        int take = DefaultTake,
        [Description("Documents to skip for paging")]
        int skip = 0,
        CancellationToken ct = default)
    {
        // A blank or whitespace-only query is rejected before any parsing; a non-blank one is
        // trimmed when the request is built.
        if (string.IsNullOrWhiteSpace(query))
        {
            throw new InvalidOperationException("query is required.");
        }

        // Ignoring case, Enum.TryParse also accepts numeric strings, so a value such as "7" parses
        // to an undefined member; IsDefined rejects it. A null mode becomes null after ?.Trim(),
        // TryParse fails and the same error is thrown.
        if (!Enum.TryParse<ContentSearchMode>(mode?.Trim(), true, out var parsedMode)
            || !Enum.IsDefined(parsedMode))
        {
            throw new InvalidOperationException("mode must be Words, Phrase or Regex.");
        }

        var types = ParseDocumentTypes(documentTypes);
        // Only the normalized pair is used from here on; the raw take and skip are not read again.
        var (normalizedTake, normalizedSkip) = PagingHelper.Normalize(take, skip, DefaultTake, MaxTake);

        // One searchMetadata flag drives both SearchMetadata and SearchTags, as the parameter
        // description promises. Page comes from integer division, so a skip that is not a multiple
        // of take rounds down: skip 30 with take 20 gives page 30/20+1 = 2, which starts at
        // document 20, not 30.
        var request = new ContentSearchQuery
        {
            Text = query.Trim(),
            Mode = parsedMode,
            DocumentTypes = types,
            MatchCase = matchCase,
            WholeWord = wholeWord,
            SearchTitles = searchTitles,
            SearchContent = searchContent,
            SearchMetadata = searchMetadata,
            SearchTags = searchMetadata,
            IncludeDeleted = includeDeleted,
            IncludeIcons = includeIcons,
            IncludeImages = includeImages,
            IncludeFiles = includeFiles,
            Page = normalizedSkip / normalizedTake + 1,
            PageSize = normalizedTake,
        };

        try
        {
            // The cancellation token is passed on, so a cancelled call surfaces as an
            // OperationCanceledException from the manager.
            var result = await _manager.SearchAsync(request, ct);
            return ContentSearchToolResult.From(result, request);
        }
        catch (ContentSearchQueryException ex)
        {
            // Query errors, such as an invalid regular expression, keep their message so the
            // caller can correct the input.
            throw new InvalidOperationException(ex.Message);
        }
        catch (ContentSearchTimeoutException ex)
        {
            // A timed-out search is reported with the manager's own message rather than the
            // generic one below.
            throw new InvalidOperationException(ex.Message);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The when filter leaves OperationCanceledException out, so cancellation is neither
            // logged nor turned into this generic error.
            _logger.LogError(ex, "Failed to search content in {Mode} mode", parsedMode);
            throw new InvalidOperationException("Failed to search content. Please try again.");
        }
    }

    /// <summary>
    /// For null or blank input this returns an empty list, which the tool description presents as
    /// all four types.
    /// </summary>
    private static List<ArticleDocumentType> ParseDocumentTypes(string? documentTypes)
    {
        var types = new List<ArticleDocumentType>();
        if (string.IsNullOrWhiteSpace(documentTypes))
        {
            return types;
        }

        // TrimEntries and RemoveEmptyEntries make " 0 , ,2" yield "0" and "2", and an input of
        // only commas yields an empty list.
        foreach (var part in documentTypes.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            // byte.TryParse rejects negatives, values above 255 and non-numbers before the cast.
            // IsDefined then rejects bytes with no ArticleDocumentType member.
            if (!byte.TryParse(part, out var value) || !Enum.IsDefined((ArticleDocumentType)value))
            {
                throw new InvalidOperationException(
                    $"Unknown document type '{part}'. Use 0 (Article), 1 (Snippet), 2 (Template) or 3 (Document Profile).");
            }

            var type = (ArticleDocumentType)value;
            // Duplicates are dropped and first-seen order is kept, so "1,0,1" yields [Snippet,
            // Article].
            if (!types.Contains(type))
            {
                types.Add(type);
            }
        }

        return types;
    }
}

/// <summary>
/// One document with occurrences of a searched word, phrase or pattern in its content.
/// </summary>
public sealed record ContentSearchToolHit(
    int ArticleId,
    byte DocumentType,
    string DocumentKind,
    string Title,
    string Slug,
    string Path,
    DateTime Changed,
    bool IsShipped,
    bool IsProfileBased,
    bool IsDeleted,
    IReadOnlyList<string> Tags,
    int MatchCount,
    bool TitleMatched,
    IReadOnlyList<ContentSearchToolMatch> Matches)
{
    /// <summary>
    /// DocumentType is exposed twice: as its byte value for filtering and as its enum name for
    /// display.
    /// </summary>
    internal static ContentSearchToolHit From(ContentSearchHit hit) => new(
        ArticleId: hit.ArticleId,
        DocumentType: (byte)hit.DocumentType,
        DocumentKind: hit.DocumentType.ToString(),
        Title: hit.Title,
        Slug: hit.Slug,
        Path: ReaderPath(hit.DocumentType, hit.ArticleId),
        Changed: hit.Changed,
        IsShipped: hit.IsShipped,
        IsProfileBased: hit.IsProfileBased,
        IsDeleted: hit.IsDeleted,
        Tags: hit.Tags,
        MatchCount: hit.MatchCount,
        TitleMatched: hit.TitleMatched,
        Matches: hit.Matches.Take(ContentSearchTools.MaxMatchesPerDocument).Select(ContentSearchToolMatch.From).ToList());

    /// <summary>
    /// Uses the enum member name as the path segment, so a Snippet with id 42 maps to
    /// "/Repository/Snippet/42".
    /// </summary>
    internal static string ReaderPath(ArticleDocumentType documentType, int articleId) => $"/Repository/{documentType}/{articleId}";
}

/// <summary>
/// Overall answer of <see cref="ContentSearchTools.SearchContent"/>: one mode and page of results
/// that all match the same word, phrase or regular expression.
/// </summary>
/// <remarks>
/// Query and Mode are echoed from the request. Each hit's Path and each match's Anchor form a Markdown link into the
/// Gallerel Web Client; no other base address is part of the answer.
/// </remarks>
public sealed record ContentSearchToolResult(
    string Query,
    string Mode,
    int Total,
    int Skip,
    int Take,
    bool Truncated,
    string? Note,
    IReadOnlyList<ContentSearchToolHit> Items)
{
    /// <summary>
    /// Only one note is set, and ScanTruncated wins over Truncated. The Truncated field copies
    /// result.Truncated alone, so a scan-only cut shows up only in the note. Skip is recomputed
    /// from the page: page 2 of size 20 reports 20, even if the caller asked for 30.
    /// </summary>
    internal static ContentSearchToolResult From(ContentSearchResult result, ContentSearchQuery query)
    {
        string? note = null;
        if (result.ScanTruncated)
        {
            note = $"Only the newest {result.ScannedDocuments} documents were searched " +
                "(system parameter ContentSearchMaxScannedDocuments); narrow the search or raise the parameter.";
        }
        else if (result.Truncated)
        {
            note = $"The result was cut at {result.Total} documents (system parameter ContentSearchMaxResults).";
        }

        return new ContentSearchToolResult(
            Query: query.Text,
            Mode: query.Mode.ToString(),
            Total: result.Total,
            Skip: (result.Page - 1) * result.PageSize,
            Take: result.PageSize,
            Truncated: result.Truncated,
            Note: note,
            Items: result.Items.Select(ContentSearchToolHit.From).ToList());
    }
}
