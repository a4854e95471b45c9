using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Composes a document's content. A v1 row is its own content; a Document Profile-based row
    /// flattens its Parts in sort order.
    ///
    /// <para>
    /// Snippet includes (<c>{nds}/&lt;slug&gt;</c>) are expanded at every depth and converted for the
    /// parent's content type, and article and document macros are resolved. How a Markdown snippet is
    /// rendered inside an HTML parent is decided by the bridges on <see cref="ArticleCompositionOptions"/>.
    /// </para>
    ///
    /// <para>
    /// <see cref="ComposeAsync"/> returns the fully resolved output and <see cref="ComposeRawAsync"/>
    /// leaves the include tokens in the markdown.
    /// </para>
    /// </summary>
    public sealed class ArticleMarkdownComposer
    {
        /// <summary>
        /// Stops the runaway snippet-includes-snippet chain; deep cyclic references are also caught by
        /// the per-expansion visited set.
        /// </summary>
        public const int MaxSnippetIncludeDepth = 5;

        private const string SnippetTokenPrefix = "{nds}/";

        private readonly IArticleComposerSource source;

        public ArticleMarkdownComposer(IArticleComposerSource source)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
        }

        /// <summary>
        /// Flattens the document's Parts into one markdown string, with the snippet tokens left in it.
        /// <see cref="ExpandSnippetsAsync"/> is the server-side resolution of the same tokens.
        /// </summary>
        /// <param name="root">The requested Document (a Document v1 row, or a v2 row with its Part rows).</param>
        /// <returns>The composed markdown and its content type; Snippet Parts naming no slug are recorded as unresolved issues.</returns>
        public async Task<ArticleComposition> ComposeRawAsync(Article root)
        {
            ArgumentNullException.ThrowIfNull(root);

            var result = new ArticleComposition { ContentType = root.ContentType };

            result.Content = await FlattenAsync(root, result).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Composes the Document and then resolves snippet includes, then article and document macros.
        /// Applies to a Document v1 row and a v2 row alike.
        /// </summary>
        /// <param name="root">The requested Document.</param>
        /// <param name="context">Serving context (owner team/application); macros unknown to it stay as text.</param>
        /// <param name="options">URL base, include depth and the host render bridges; defaults apply when null.</param>
        /// <returns>The composed output and every issue (missing snippet, unknown macro, ...).</returns>
        public async Task<ArticleComposition> ComposeAsync(Article root, DocumentMacroContext context, ArticleCompositionOptions options = null)
        {
            ArgumentNullException.ThrowIfNull(root);

            options ??= new ArticleCompositionOptions();

            var result = new ArticleComposition { ContentType = root.ContentType };

            var content = await FlattenAsync(root, result).ConfigureAwait(false);

            if (string.IsNullOrWhiteSpace(content))
            {
                result.Content = content ?? string.Empty;
                return result;
            }

            content = await ExpandSnippetsAsync(content, result.ContentType, context, options, result.Unresolved).ConfigureAwait(false);

            content = ArticleReferenceTokens.ResolveAll(content, options.UrlBase);

            content = DocumentMacroRegistry.ResolveDocumentMacros(content, context, options.KeepUnresolvedContextMacros, result.Unresolved);

            if (result.ContentType == ArticleContentType.Html)
            {
                // Last step by design - macro output and snippet content may both become explicit HTML.
                content = SanitizeHtmlScripts(content);
            }

            result.Content = content;
            return result;
        }

        /// <summary>
        /// Expands <c>{nds}/&lt;slug&gt;</c> snippet-include tokens through this composer's composition and
        /// conversion rules, at every depth. Exposed so host serving paths can apply the same rules
        /// without duplicating them; see <see cref="ArticleCompositionOptions"/>.
        /// </summary>
        /// <param name="content">Raw content that may contain snippet tokens.</param>
        /// <param name="parentContentType">Content type of the document the tokens appear in.</param>
        /// <param name="context">Serving context for nested macro resolution.</param>
        /// <param name="options">URL base, include depth and the host render bridges.</param>
        /// <param name="issues">Receives a <see cref="ArticleCompositionIssueKind.Snippet"/> issue per missing include.</param>
        /// <returns>The content with tokens replaced by snippet output; unknown tokens are left intact.</returns>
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
                depth: 0);
        }

        /// <summary>
        /// A v1 row is its own single content. A Document Profile-based row is composed through the
        /// source and flattened as Markdown by <see cref="FlattenRaw"/>.
        /// </summary>
        private async Task<string> FlattenAsync(Article root, ArticleComposition result)
        {
            if (!root.DocumentProfileId.HasValue)
            {
                return root.Content ?? string.Empty;
            }

            var composite = await source.ComposeProfileAsync(root).ConfigureAwait(false);
            result.ContentType = ArticleContentType.Markdown;

            return FlattenRaw(root, composite, result.Unresolved);
        }

        /// <summary>
        /// Sync flattening: composes an in-memory Article with its already-fetched profile, with no
        /// data access. Parts are concatenated in sort order: text Parts verbatim, Snippet Parts as
        /// their include token; a Section with a body is exported wrapped, and a Section with
        /// no body, marker or not, becomes its empty state.
        /// </summary>
        /// <param name="root">The in-memory Article (a v1 row, or a v2 shell with its Part rows).</param>
        /// <param name="composite">The already-fetched profile; ignored for v1. Null yields an empty result for a v2 root.</param>
        /// <param name="issues">Receives a <see cref="ArticleCompositionIssueKind.Snippet"/> issue for a Snippet Part naming no slug.</param>
        public static string FlattenRaw(Article root, DocumentProfileComposite composite, ICollection<ArticleCompositionIssue> issues = null)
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

            var sb = new StringBuilder();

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
                            Reason = "The Snippet Part references no Snippet slug."
                        });

                        continue;
                    }

                    sb.Append(SnippetTokenPrefix).Append(part.SnippetSlug).Append("\n\n");
                }
                else if (part.Kind == DocumentProfilePartKind.Section)
                {
                    var sectionId = string.IsNullOrWhiteSpace(part.SectionKey) ? (part.Name ?? string.Empty) : part.SectionKey;
                    GeneratedPartMarker.TryParse(part.Content, out _, out var invalid);

                    if (!string.IsNullOrWhiteSpace(invalid))
                    {
                        sb.Append(GeneratedPartMarker.WrapForExport(sectionId, part.Content)).Append("\n\n");
                    }
                    else
                    {
                        sb.Append(GeneratedPartMarker.EmptyState(part.Name, sectionId)).Append("\n\n");
                    }
                }
                else if (!string.IsNullOrWhiteSpace(part.Content))
                {
                    sb.Append(part.Content).Append("\n\n");
                }
            }

            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Core expansion: resolves one level of snippet tokens, then descends into the replacements
        /// so snippets can include snippets, bounded by <see cref="MaxSnippetIncludeDepth"/> and a
        /// per-branch visited set.
        /// </summary>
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
                replacements[token] = await ResolveTokenAsync(token, parentContentType, context, options, issues, visitedTokens, depth + 1).ConfigureAwait(false);
            }

            return ArticleSnippetTokens.TokenRegex.Replace(
                content,
                match => replacements.TryGetValue(match.Groups[1].Value, out var replacement) ? replacement : match.Value);
        }

        /// <summary>
        /// One snippet reference: resolve by slug, cycle/depth-guard, expand nested tokens in the
        /// snippet body, then convert for the parent.
        /// </summary>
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

            if (int.TryParse(token, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _))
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
                    return Missing(token, "Snippet lookup failed", parentContentType, options, issues);
                }

                if (snippet == null || snippet.DocumentType != ArticleDocumentType.Snippet || snippet.IsDeleted)
                {
                    return Missing(token, "Snippet not found", parentContentType, options, issues);
                }

                var snippetContentType = snippet.ContentType;
                string flattened;

                if (snippet.DocumentProfileId.HasValue)
                {
                    // A Document Profile-based Snippet composes like any Document: its Parts flatten
                    // with their tokens still in place, and the nested pass below (with this snippet's
                    // token on the visited chain) expands and cycle-guards those tokens.
                    DocumentProfileComposite snippetComposite;

                    try
                    {
                        snippetComposite = await source.ComposeProfileAsync(snippet).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        return Missing(token, "Snippet composition failed", parentContentType, options, issues);
                    }

                    snippetContentType = ArticleContentType.Markdown;
                    flattened = FlattenRaw(snippet, snippetComposite, issues);
                }
                else
                {
                    flattened = snippet.Content ?? string.Empty;
                }

                if (string.IsNullOrWhiteSpace(flattened))
                {
                    return string.Empty;
                }

                // Nested tokens resolve first, in the snippet's own content type, against the shared
                // context and composition rules.
                flattened = await ExpandAsync(flattened, snippetContentType, context, options, issues, visitedTokens, depth).ConfigureAwait(false);

                var converted = ConvertForParent(token, flattened, snippetContentType, parentContentType, context, options, issues);

                return snippet.DocumentProfileId.HasValue && options.FrameProfileBasedSnippet != null
                    ? options.FrameProfileBasedSnippet(snippet, converted, parentContentType)
                    : converted;
            }
            finally
            {
                visitedTokens.Remove(token);
            }
        }

        /// <summary>
        /// Converts an expanded snippet body for insertion into the parent document.
        ///
        /// • Markdown snippet in a Markdown parent: only the document macros resolve.
        /// • Other snippet in a Markdown parent: URL references and macros resolve, then scripts are defanged.
        /// • Markdown snippet in an HTML parent: URL references and macros resolve, then the host render bridge renders it.
        /// • HTML snippet in an HTML parent: URL references and macros resolve, then scripts are defanged.
        /// </summary>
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
                // A Markdown snippet's body is already markdown - only its macros resolve.
                return snippetContentType == ArticleContentType.Markdown
                    ? DocumentMacroRegistry.ResolveDocumentMacros(snippetContent, context, options.KeepUnresolvedContextMacros, issues)
                    : SanitizeHtmlScripts(DocumentMacroRegistry.ResolveDocumentMacros(ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase), context, options.KeepUnresolvedContextMacros, issues));
            }

            if (snippetContentType == ArticleContentType.Markdown)
            {
                // URL references and the snippet's own macros resolve before the host render.
                var prepared = ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase);
                prepared = DocumentMacroRegistry.ResolveDocumentMacros(prepared, context, options.KeepUnresolvedContextMacros, issues);

                if (options.RenderMarkdownToHtml == null)
                {
                    issues?.Add(new ArticleCompositionIssue
                    {
                        Kind = ArticleCompositionIssueKind.Snippet,
                        Token = token,
                        Reason = "A Markdown Snippet inside an HTML document was inlined as markdown; no markdown engine is available here."
                    });

                    return prepared;
                }

                return options.RenderMarkdownToHtml(prepared, context);
            }

            return SanitizeHtmlScripts(DocumentMacroRegistry.ResolveDocumentMacros(ArticleReferenceTokens.ResolveAll(snippetContent, options.UrlBase), context, options.KeepUnresolvedContextMacros, issues));
        }

        private static string Missing(string token, string reason, ArticleContentType parentContentType, ArticleCompositionOptions options, ICollection<ArticleCompositionIssue> issues)
        {
            issues?.Add(new ArticleCompositionIssue
            {
                Kind = ArticleCompositionIssueKind.Snippet,
                Token = token,
                Reason = reason
            });

            return options.FormatMissingSnippet(token, reason, parentContentType);
        }

        /// <summary>
        /// Defangs <c>&lt;script&gt;</c> tags by entity-encoding the opening and closing markers.
        /// Applied last for HTML parents, so macro output and snippet content are both covered.
        /// </summary>
        public static string SanitizeHtmlScripts(string htmlContent)
        {
            return htmlContent
                .Replace("<script", "&lt;script", StringComparison.OrdinalIgnoreCase)
                .Replace("</script>", "&lt;/script&gt;", StringComparison.OrdinalIgnoreCase)
                .Replace("</script", "&lt;/script", StringComparison.OrdinalIgnoreCase);
        }
    }
}
