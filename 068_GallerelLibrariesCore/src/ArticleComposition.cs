/*
 * Data types for composing a document: the composed content and its type, each macro token left
 * unresolved with its kind and reason, and the options a caller sets for URLs, markdown rendering,
 * missing-snippet notices and profile-based snippet framing. Only DefaultMissingSnippet carries
 * logic; the other members are plain settings and results filled in by the composer.
 */
using System.Net;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Utils;

namespace Gallerel.Libraries.Core;

/// <summary>One token left unresolved while composing.</summary>
public sealed class ArticleCompositionIssue
{
    public ArticleCompositionIssueKind Kind { get; set; }

    public string Token { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}

/// <summary>The result of composing a document.</summary>
public sealed class ArticleComposition
{
    /// <summary>The composed content.</summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>The content type of <see cref="Content"/>.</summary>
    public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

    /// <summary>Tokens left unresolved.</summary>
    public List<ArticleCompositionIssue> Unresolved { get; } = new();
}

/// <summary>
/// How a composition is rendered.
/// </summary>
public sealed class ArticleCompositionOptions
{
    /// <summary>True leaves context-scoped macros unexpanded.</summary>
    public bool KeepUnresolvedContextMacros { get; set; }

    /// <summary>Base of the URLs the composition points at; empty for this server.</summary>
    public string UrlBase { get; set; } = string.Empty;

    /// <summary>
    /// Renders markdown to HTML.
    /// </summary>
    public Func<string, DocumentMacroContext, string>? RenderMarkdownToHtml { get; set; }

    /// <summary>Renders the missing-snippet notice; argument order is (reference, reason, target).
    /// Defaults to <see cref="DefaultMissingSnippet"/>.</summary>
    public Func<string, string, ArticleContentType, string> FormatMissingSnippet { get; set; } = DefaultMissingSnippet;

    /// <summary>Renders the missing-snippet notice: a blockquote for a Markdown target, an element for any other.</summary>
    public static string DefaultMissingSnippet(string token, string reason, ArticleContentType parentContentType)
    {
        // Example: token "x" with reason "deleted" gives "Missing snippet 'x' (deleted)".
        var notice = $"Missing snippet '{token}' ({reason})";
        // Every non-Markdown target gets the HTML-encoded notice inside an em element. A Markdown
        // target gets an unencoded blockquote with blank lines on both sides, so it stands as its
        // own paragraph.
        return parentContentType != ArticleContentType.Markdown
            ? "<em>⚠ " + WebUtility.HtmlEncode(notice) + "</em>"
            : $"\n\n> ⚠ {notice}\n\n";
    }

    /// <summary>
    /// Frames a profile-based snippet.
    /// </summary>
    public Func<Article, string, ArticleContentType, string>? FrameProfileBasedSnippet { get; set; }
}
