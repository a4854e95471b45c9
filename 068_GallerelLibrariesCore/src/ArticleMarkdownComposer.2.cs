using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Composes an Article into the single markdown/HTML it declares: a stack of markdown
/// segments — <strong>fixed</strong> (kept verbatim) and <strong>Snippet</strong>
/// (replaced at compose time by the full composition of the Snippet it points
/// at). Plain unpartitioned Articles keep working unchanged.
/// </summary>
public sealed class ArticleMarkdownComposer
{
    /// <summary>
    /// Hard cap that aborts runaway recursion in case an authoring cycle ever
    /// slips past the write-time guard.
    /// </summary>
    public const int MaxSnippetIncludeDepth = 5;

    private const string SnippetTokenPrefix = "{nds}/";

    private readonly IArticleComposerSource source;

    /// <summary>
    /// Creates the composer.
    /// </summary>
    /// <param name="source">Content source reaching the saved graph.</param>
    public ArticleMarkdownComposer(IArticleComposerSource source)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
    }

    /// <summary>
    /// Composes the root Article's raw content: its own fixed segments and the
    /// Snippet include tokens of its parts. Snippets, document macros ({nds}/today, ...),
    /// '{nds}...' tokens and HTML scripts are intentionally not resolved.
    /// </summary>
    public async Task<ArticleComposition> ComposeRawAsync(Article root)
    {
        ArgumentNullException.ThrowIfNull(root);

        var composition = new ArticleComposition { ContentType = root.ContentType };
        composition.Content = await FlattenAsync(root, composition).ConfigureAwait(false);
        return composition;
    }

    /// <summary>
    /// Composes the root Article's full markdown: its own fixed segments with
    /// Snippets inlined recursively and document macros ({nds}/today, ...),
    /// '{nds}...' tokens and HTML scripts resolved. Tokens that cannot resolve
    /// never block publishing — they follow <paramref name="options"/>.
    /// </summary>
    public async Task<ArticleComposition> ComposeAsync(
        Article root,
        DocumentMacroContext context,
        ArticleCompositionOptions options = null)
    {
        ArgumentNullException.ThrowIfNull(root);
        options ??= new ArticleCompositionOptions();

        var composition = new ArticleComposition { ContentType = root.ContentType };
        var content = await FlattenAsync(root, composition).ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(content))
        {
            composition.Content = content ?? string.Empty;
            return composition;
        }

        content = await ExpandSnippetsAsync(
                content,
                composition.ContentType,
                context,
                options,
                composition.Unresolved)
            .ConfigureAwait(false);

        content = ArticleReferenceTokens.ResolveAll(content, options.UrlBase);
        content = DocumentMacroRegistry.ResolveDocumentMacros(
            content,
            context,
            options.KeepUnresolvedContextMacros,
            composition.Unresolved);

        if (composition.ContentType == ArticleContentType.Html)
        {
            content = SanitizeHtmlScripts(content);
        }

        composition.Content = content;
        return composition;
    }

    /// <summary>
    /// Expands the Snippet include tokens of a fragment of markdown/HTML content,
    /// recursively (a Snippet may contain tokens itself). Macros and '{nds}...'
    /// tokens of the fragment itself are left untouched. Problems are collected, never thrown.
    /// </summary>
    public Task<string> ExpandSnippetsAsync(
        string content,
        ArticleContentType parentContentType,
        DocumentMacroContext context,
        ArticleCompositionOptions options,
        ICollection<ArticleCompositionIssue> issues)
    {
        ArgumentNullException.ThrowIfNull(options);

        return ExpandAsync(
            content,
            parentContentType,
            context,
            options,
            issues,
            new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            0);
    }

    private async Task<string> FlattenAsync(Article root, ArticleComposition result)
    {
        // A plain Article is its own content; an Article with a Document
        // Profile is composed from the parts of that profile.
        if (!root.DocumentProfileId.HasValue)
        {
            return root.Content ?? string.Empty;
        }

        var composite = await source.ComposeProfileAsync(root).ConfigureAwait(false);
        result.ContentType = ArticleContentType.Markdown; // A composed composition is markdown.
        return FlattenRaw(root, composite, result.Unresolved);
    }

    /// <summary>
    /// Flattens a Document Profile composition into the content stack of the
    /// Article it was composed for: Part content joined in authored SortOrder,
    /// a Snippet Part contributing its ({nds}/slug) include token, a Section Part
    /// contributing its generated output wrapped in a stable begin/end marker pair
    /// (or an empty-state placeholder), and any other Part its non-empty content.
    /// </summary>
    public static string FlattenRaw(
        Article root,
        DocumentProfileComposite composite,
        ICollection<ArticleCompositionIssue> issues = null)
    {
        ArgumentNullException.ThrowIfNull(root);

        if (!root.DocumentProfileId.HasValue)
        {
            return root.Content ?? string.Empty;
        }

        if (composite?.Parts == null || composite.Parts.Count == 0)
        {
            return string.Empty;
        }

        var raw = new StringBuilder();
        foreach (var part in composite.Parts.OrderBy(p => p.SortOrder))
        {
            if (part.Kind == DocumentProfilePartKind.Snippet)
            {
                if (string.IsNullOrWhiteSpace(part.SnippetSlug))
                {
                    issues?.Add(new ArticleCompositionIssue
                    {
                        Kind = ArticleCompositionIssueKind.Snippet,
                        Token = part.Name ?? string.Empty,
                        Reason = "The Snippet Part references no Snippet slug.",
                    });
                    continue;
                }

                raw.Append(SnippetTokenPrefix).Append(part.SnippetSlug).Append("\n\n");
            }
            else if (part.Kind == DocumentProfilePartKind.Section)
            {
                var includeKey = !string.IsNullOrWhiteSpace(part.SectionKey)
                    ? part.SectionKey
                    : part.Name ?? string.Empty;

                var segment = string.IsNullOrWhiteSpace(
                    Gallerel.Libraries.Core.GeneratedPartMarker.Body(part.Content))
                    ? Gallerel.Libraries.Core.GeneratedPartMarker.EmptyState(part.Name, includeKey)
                    : Gallerel.Libraries.Core.GeneratedPartMarker.WrapForExport(includeKey, part.Content);

                raw.Append(segment).Append("\n\n");
            }
            else if (!string.IsNullOrWhiteSpace(part.Content))
            {
                raw.Append(part.Content).Append("\n\n");
            }
        }

        return raw.ToString().TrimEnd();
    }

    private async Task<string> ExpandAsync(
        string content,
        ArticleContentType parentContentType,
        DocumentMacroContext context,
        ArticleCompositionOptions options,
        ICollection<ArticleCompositionIssue> issues,
        HashSet<string> visitedTokens,
        int depth)
    {
        if (string.IsNullOrWhiteSpace(content) || depth > MaxSnippetIncludeDepth)
        {
            return content;
        }

        var tokens = ArticleSnippetTokens.ExtractTokens(content);
        if (tokens.Count == 0)
        {
            return content;
        }

        var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var token in tokens)
        {
            replacements[token] = await ResolveTokenAsync(
                    token,
                    parentContentType,
                    context,
                    options,
                    issues,
                    visitedTokens,
                    depth + 1)
                .ConfigureAwait(false);
        }

        return ArticleSnippetTokens.TokenRegex.Replace(
            content,
            match => replacements.TryGetValue(match.Groups[1].Value, out var replacement)
                ? replacement
                : match.Value);
    }

    private async Task<string> ResolveTokenAsync(
        string token,
        ArticleContentType parentContentType,
        DocumentMacroContext context,
        ArticleCompositionOptions options,
        ICollection<ArticleCompositionIssue> issues,
        HashSet<string> visitedTokens,
        int depth)
    {
        if (depth > MaxSnippetIncludeDepth)
        {
            return Missing(token, "Maximum snippet include depth reached", parentContentType, options, issues);
        }

        if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
        {
            return Missing(token, "Snippet tokens must use the slug, not the id", parentContentType, options, issues);
        }

        if (!visitedTokens.Add(token))
        {
            return Missing(token, "Cyclic snippet reference", parentContentType, options, issues);
        }

        try
        {
            Article snippet;
            try
            {
                snippet = await source.GetSnippetBySlugAsync(token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // An unreachable content source yields the same missing-snippet
                // behaviour as an unknown token.
                return Missing(token, "Snippet lookup failed", parentContentType, options, issues);
            }

            if (snippet == null || snippet.DocumentType != ArticleDocumentType.Snippet || snippet.IsDeleted)
            {
                return Missing(token, "Snippet not found", parentContentType, options, issues);
            }

            var snippetContentType = snippet.ContentType;
            string raw;

            if (snippet.DocumentProfileId.HasValue)
            {
                DocumentProfileComposite snippetComposite;
                try
                {
                    snippetComposite = await source.ComposeProfileAsync(snippet).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return Missing(token, "Snippet composition failed", parentContentType, options, issues);
                }

                // A composed Snippet yields markdown.
                snippetContentType = ArticleContentType.Markdown;
                raw = FlattenRaw(snippet, snippetComposite, issues);
            }
            else
            {
                raw = snippet.Content ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            // A nested Snippet is fully composed — itself including its own
            // nested Snippets first — and converted into the
            // content type of the parent the include lands in.
            var expanded = await ExpandAsync(raw, snippetContentType, context, options, issues, visitedTokens, depth)
                .ConfigureAwait(false);

            var converted = ConvertForParent(
                token,
                expanded,
                snippetContentType,
                parentContentType,
                context,
                options,
                issues);

            return snippet.DocumentProfileId.HasValue && options.FrameProfileBasedSnippet != null
                ? options.FrameProfileBasedSnippet(snippet, converted, parentContentType)
                : converted;
        }
        finally
        {
            visitedTokens.Remove(token);
        }
    }

    private static string ConvertForParent(
        string token,
        string snippetContent,
        ArticleContentType snippetContentType,
        ArticleContentType parentContentType,
        DocumentMacroContext context,
        ArticleCompositionOptions options,
        ICollection<ArticleCompositionIssue> issues)
    {
        if (parentContentType == ArticleContentType.Markdown)
        {
            if (snippetContentType == ArticleContentType.Markdown)
            {
                // Markdown inside markdown: only the macros are resolved here.
                return DocumentMacroRegistry.ResolveDocumentMacros(
                    snippetContent,
                    context,
                    options.KeepUnresolvedContextMacros,
                    issues);
            }

            return SanitizeHtmlScripts(DocumentMacroRegistry.ResolveDocumentMacros(
                ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase),
                context,
                options.KeepUnresolvedContextMacros,
                issues));
        }

        // HTML parent.
        if (snippetContentType == ArticleContentType.Markdown)
        {
            var resolved = ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase);
            resolved = DocumentMacroRegistry.ResolveDocumentMacros(
                resolved,
                context,
                options.KeepUnresolvedContextMacros,
                issues);

            if (options.RenderMarkdownToHtml == null)
            {
                issues?.Add(new ArticleCompositionIssue
                {
                    Kind = ArticleCompositionIssueKind.Snippet,
                    Token = token,
                    Reason = "A Markdown Snippet inside an HTML document was inlined as markdown; no markdown engine is available here.",
                });
                return resolved;
            }

            return options.RenderMarkdownToHtml(resolved, context);
        }

        return SanitizeHtmlScripts(DocumentMacroRegistry.ResolveDocumentMacros(
            ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase),
            context,
            options.KeepUnresolvedContextMacros,
            issues));
    }

    private static string Missing(
        string token,
        string reason,
        ArticleContentType parentContentType,
        ArticleCompositionOptions options,
        ICollection<ArticleCompositionIssue> issues)
    {
        issues?.Add(new ArticleCompositionIssue
        {
            Kind = ArticleCompositionIssueKind.Snippet,
            Token = token,
            Reason = reason,
        });

        return options.FormatMissingSnippet(token, reason, parentContentType);
    }

    /// <summary>
    /// Translates every HTML script tag into a literal example of source code.
    /// </summary>
    public static string SanitizeHtmlScripts(string htmlContent)
    {
        return htmlContent
            .Replace("<script", "&lt;script", StringComparison.OrdinalIgnoreCase)
            .Replace("</script>", "&lt;/script&gt;", StringComparison.OrdinalIgnoreCase)
            .Replace("</script", "&lt;/script", StringComparison.OrdinalIgnoreCase);
    }
}
