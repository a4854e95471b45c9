/*
 * Holds the data for composing an article. The result carries content, a content type that
 * defaults to Markdown, and a list of unresolved issues. The options carry hooks for rendering,
 * for missing snippets and for framing.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public sealed class ArticleCompositionIssue
{
    public ArticleCompositionIssueKind Kind { get; set; }

    public string Token { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}

public sealed class ArticleComposition
{
    public string Content { get; set; } = string.Empty;

    public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

    /// <summary>
    /// Get-only, so callers add issues to this list but cannot replace it.
    /// </summary>
    public List<ArticleCompositionIssue> Unresolved { get; } = [];
}

public sealed class ArticleCompositionOptions
{
    public bool KeepUnresolvedContextMacros { get; set; }

    public string UrlBase { get; set; } = string.Empty;

    public Func<string, DocumentMacroContext, string>? RenderMarkdownToHtml { get; set; }

    public Func<string, string, ArticleContentType, string> FormatMissingSnippet { get; set; } = DefaultMissingSnippet;

    public Func<Article, string, ArticleContentType, string>? FrameProfileBasedSnippet { get; set; }

    public static string DefaultMissingSnippet(string token, string reason, ArticleContentType parentContentType)
    {
        var text = $"Missing snippet '{token}' ({reason})";
        return parentContentType == ArticleContentType.Markdown
            ? "\n\n> ⚠ " + text + "\n\n"
            : "<em>⚠ " + System.Net.WebUtility.HtmlEncode(text) + "</em>";
    }
}
