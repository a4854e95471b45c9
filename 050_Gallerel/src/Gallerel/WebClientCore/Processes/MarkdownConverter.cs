/*
 * Turns Article Markdown into sanitized HTML for the Reader. Convert first resolves the ndi, ndf,
 * nda and ndx reference tokens and the document macros. It then rewrites image size modifiers and
 * Mermaid containers into syntax Markdig understands, evens out the line breaks and hands the text
 * to MarkdownToHtml. That method renders with Markdig, edits the HTML with regular expressions for
 * icons, tables and anchors, and passes the result through ArticleHtmlSanitizer with the given
 * policy. AddLinksOnHeadings works on HTML separately, pairing ExtractHeaders with ReplaceHeaders
 * to add a link icon to each h2–h5 heading that has an id.
 */
using Markdig;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.WebClientCore.Processes
{
    /// <summary>
    /// Converts Markdown into HTML using a custom implementation of the third party Markdown processor <a href="https://github.com/xoofx/markdig">Markdig</a>.
    /// </summary>
    public class MarkdownConverter
    {
        /// <summary>
        /// The groups are HeaderStart (the opening tag up to "&gt;"), HeaderId, HeaderInner and
        /// HeaderEnd. With no unnamed groups they are numbered 1 to 4, which ExtractHeaders relies
        /// on when it reads Groups[4]. Without Singleline, a heading whose markup spans several
        /// lines does not match, and h1 and h6 are never touched.
        /// </summary>
        private const string RegExpHeaders = "(?<HeaderStart><h[2345].*?id=\"(?<HeaderId>.*?)\".*?>)(?<HeaderInner>.*?)(?<HeaderEnd><\\/h[2345]>)";

        /// <summary>
        /// Anchors to a shared <c>API/SharedAssets/{sharedAssetId}/File</c> URL are download links.
        /// </summary>
        private static readonly Regex SharedAssetAnchorRegex = new(
            "<a\\s+href=\"(/(?:[^\"]*?/)?api/SharedAssets/(?:name/)?[a-zA-Z0-9_-]+/File)\"",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>Anchors to absolute <c>http(s)</c> URLs without a <c>target</c> attribute.</summary>
        private static readonly Regex ExternalAnchorRegex = new(
            "<a\\s+href=\"(https?://[^\"]+)\"(?![^>]*\\btarget=)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Tables as rendered by the Bootstrap extension.
        /// </summary>
        private static readonly Regex MarkdownTableRegex = new(
            """<table class="table">(.*?)</table>""",
            RegexOptions.Compiled | RegexOptions.Singleline,
            System.TimeSpan.FromSeconds(1));

        /// <summary>
        /// A size modifier after a reference-style image, e.g. "![First][image][xl]".
        /// </summary>
        private static readonly Regex ImageSizeModifierRegex = new(
            @"(!\[[^\]]*\]\[[^\]]*\])\[(xxs|xs|s|m|l|xl|xxl)\]",
            RegexOptions.Compiled);

        /// <summary>
        /// Opens a container: up to three spaces of indent, three or more colons and the word
        /// mermaid, e.g. "  ::: Mermaid"; any other text after the word prevents a match.
        /// </summary>
        private static readonly Regex MermaidContainerOpenRegex = new(
            @"^ {0,3}:{3,}\s*mermaid\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Any line of three or more colons alone closes the container, whatever kind of container
        /// it belonged to.
        /// </summary>
        private static readonly Regex ContainerCloseRegex = new(@"^ {0,3}:{3,}\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Captures the fence run, so a later fence can be checked for the same character and at
        /// least the same length.
        /// </summary>
        private static readonly Regex CodeFenceRegex = new(@"^ {0,3}(`{3,}|~{3,})", RegexOptions.Compiled);

        /// <summary>
        /// Replace <see cref="ArticleReferenceTokens.NdiTokenPattern"/> with image HTML using a resolved image reference Guid and a relative path to the image to display it.
        /// </summary>
        /// <param name="markdown"></param>
        /// <param name="pathBase"></param>
        /// <returns>The manipulated markdown</returns>
        public static string ResolveNdiTokens(string markdown, string pathBase = "")
        {
            return ArticleReferenceTokens.ResolveNdiTokens(markdown, pathBase);
        }

        /// <summary>
        /// Replace <see cref="ArticleReferenceTokens.NdfTokenPattern"/> with download/view links using a resolved file reference Guid and a relative path to the file.
        /// </summary>
        public static string ResolveNdfTokens(string markdown, string pathBase = "")
        {
            return ArticleReferenceTokens.ResolveNdfTokens(markdown, pathBase);
        }

        /// <summary>
        /// Replace <see cref="ArticleReferenceTokens.NdaTokenPattern"/> with link markup to a resolved Article Reference Guid using a relative path to the Article.
        /// </summary>
        public static string ResolveNdaTokens(string markdown, string pathBase = "")
        {
            return ArticleReferenceTokens.ResolveNdaTokens(markdown, pathBase);
        }

        /// <summary>
        /// Replace <see cref="Gallerel.Libraries.Core.ArticleReferenceTokens.NdxTokenPattern"/> with link markup using a relative path.
        /// </summary>
        public static string ResolveNdxTokens(string markdown, string pathBase = "")
        {
            return Gallerel.Libraries.Core.ArticleReferenceTokens.ResolveNdxTokens(markdown, pathBase);
        }

        /// <summary>
        /// Normalizes image size modifiers (<c>[xl]</c>, <c>[xxl]</c>, <c>[xs]</c>, <c>[xxs]</c>, <c>[m]</c>,
        /// <c>[l]</c>, <c>[s]</c>) to Markdig attribute syntax with a Bootstrap class: <c>{.ndi-xl}</c>.
        /// </summary>
        public static string NormalizeImageSizeModifiers(string markdown)
        {
            // For example, "![First][image][xl]" becomes "![First][image]{.ndi-xl}", which
            // Markdig's generic attributes from the advanced extensions render as class="ndi-xl".
            // Inline images such as "![a](b)[xl]" are not matched.
            return ImageSizeModifierRegex.Replace(markdown, "$1{.ndi-$2}");
        }

        /// <summary>
        /// Normalizes GitHub-style Mermaid containers (<c>:::mermaid</c> … <c>:::</c>) to fenced code blocks, so Markdig renders them as
        /// <c>&lt;pre class="mermaid"&gt;</c> blocks (its diagram extension), which the page's Mermaid draws.
        /// </summary>
        /// <remarks>Container markers inside of a fenced code block are left intact.</remarks>
        public static string NormalizeMermaidContainers(string markdown)
        {
            // Text without ":::" is returned as it is, skipping the line walk.
            if (string.IsNullOrEmpty(markdown) || markdown.IndexOf(":::", System.StringComparison.Ordinal) < 0)
            {
                return markdown;
            }

            // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines. Matching trims it, and
            // rewritten lines put it back, so Join restores the original line endings.
            var lines = markdown.Split('\n');
            // Holds the opening fence run while inside a code block, and null outside one.
            string openFence = null;
            var changed = false;

            for (var index = 0; index < lines.Length; index++)
            {
                var line = lines[index].TrimEnd('\r');
                var fenceMatch = CodeFenceRegex.Match(line);

                if (openFence is not null)
                {
                    // A fence closes the block only with the same character and at least the
                    // opening length, e.g. "````" closes "```" but "~~~" does not.
                    if (fenceMatch.Success && fenceMatch.Groups[1].Value[0] == openFence[0] && fenceMatch.Groups[1].Value.Length >= openFence.Length)
                    {
                        openFence = null;
                    }

                    continue;
                }

                if (fenceMatch.Success)
                {
                    openFence = fenceMatch.Groups[1].Value;
                    continue;
                }

                if (!MermaidContainerOpenRegex.IsMatch(line))
                {
                    continue;
                }

                // An unclosed container stops the normalization.
                var closeIndex = -1;
                // The close is the first colon-only line after the opener, even when that line
                // lies inside a code fence within the container.
                for (var scan = index + 1; scan < lines.Length; scan++)
                {
                    if (ContainerCloseRegex.IsMatch(lines[scan].TrimEnd('\r')))
                    {
                        closeIndex = scan;
                        break;
                    }
                }

                if (closeIndex < 0)
                {
                    break;
                }

                // The fence must be longer than the longest backtick run inside the block, and at least 3 backticks.
                var longestRun = 0;
                for (var scan = index + 1; scan < closeIndex; scan++)
                {
                    foreach (Match match in Regex.Matches(lines[scan], "`+"))
                    {
                        longestRun = System.Math.Max(longestRun, match.Length);
                    }
                }

                // For example, content whose longest backtick run is three gets a four-backtick
                // fence, "````mermaid" ... "````", and content without backticks gets "```".
                var fence = new string('`', System.Math.Max(3, longestRun + 1));
                var lineEnding = lines[index].EndsWith('\r') ? "\r" : "";
                lines[index] = fence + "mermaid" + lineEnding;
                lines[closeIndex] = fence + (lines[closeIndex].EndsWith('\r') ? "\r" : "");
                changed = true;
                // Jumping to the close line makes the loop resume after the block, so its lines
                // are never rescanned as openers or fences.
                index = closeIndex;
            }

            if (!changed)
            {
                // Without a rewrite, the original string is returned unchanged.
                return markdown;
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Replace built-in document macros using the given context.
        /// </summary>
        public static string ResolveDocumentMacros(string markdown, DocumentMacroContext context = null)
        {
            return DocumentMacroRegistry.ResolveDocumentMacros(markdown, context);
        }

        /// <summary>
        /// Resolve reference tokens and document macros, convert the Markdown to HTML and sanitize the HTML using the Article Security policy. Used when we compile the Articles for the UI (shown in Reader).
        /// </summary>
        /// <param name="markdownContent"></param>
        /// <param name="compile"></param>
        /// <param name="pathBase">Path base to resolve items relative.</param>
        /// <param name="currentHost">Host (with optional port) of the current Article UI. When provided, links to other
        /// hosts get <c>target="_blank" rel="noopener"</c> so Visitors open them in a new tab.</param>
        /// <param name="documentMacroContext">Context for the built-in document macros, which are replaced after reference tokens.</param>
        /// <param name="securityPolicy">When set, restricts the HTML to this Article Security policy; when omitted, the default policy applies.</param>
        /// <param name="keepUnresolvedContextMacros">Keep context-dependent macro text that cannot be resolved.</param>
        public static string Convert(string markdownContent, bool compile, string pathBase = "", string currentHost = "", DocumentMacroContext documentMacroContext = null, ArticleSecurityPolicy securityPolicy = null, bool keepUnresolvedContextMacros = false)
        {
            // Each step takes the previous step's output: reference tokens are resolved before the
            // document macros, and the Markdown is normalized only after both.
            var markdown = ResolveNdiTokens(markdownContent, pathBase);
            markdown = ResolveNdfTokens(markdown, pathBase);
            markdown = ResolveNdaTokens(markdown, pathBase);
            markdown = ResolveNdxTokens(markdown, pathBase);
            markdown = DocumentMacroRegistry.ResolveDocumentMacros(markdown, documentMacroContext, keepUnresolvedContextMacros, new List<ArticleCompositionIssue>());
            markdown = NormalizeImageSizeModifiers(markdown);
            markdown = NormalizeMermaidContainers(markdown);

            // Splitting on "\r\n" before "\r" and "\n" treats a CRLF as one break. AppendLine then
            // ends every line with Environment.NewLine, so text ending in a break gains one extra
            // empty line.
            var lines = markdown.Split(["\r\n", "\r", "\n"], System.StringSplitOptions.None);
            var markdownSb = new StringBuilder();

            foreach (var line in lines)
                markdownSb.AppendLine(line);

            return MarkdownToHtml(markdownSb, currentHost, securityPolicy);
        }

        /// <summary>
        /// True when <paramref name="href"/> is an absolute <c>http(s)</c> URL whose host differs from the Article's current host.
        /// Root-relative, in-page anchors and other schemes are treated as internal.
        /// </summary>
        private static bool IsExternalUrl(string href, string currentHost)
        {
            if (!System.Uri.TryCreate(href, System.UriKind.Absolute, out var uri))
            {
                return false;
            }

            if (uri.Scheme != System.Uri.UriSchemeHttp && uri.Scheme != System.Uri.UriSchemeHttps)
            {
                return false;
            }

            // When the current host is unknown, every absolute http(s) link counts as external.
            if (string.IsNullOrWhiteSpace(currentHost))
            {
                return true;
            }

            var normalizedHost = currentHost.Trim();
            // The port is cut only when the last colon comes after the last ']', so "wiki:8080"
            // becomes "wiki" while a bracketed IPv6 host keeps its inner colons.
            var portSeparator = normalizedHost.LastIndexOf(':');
            var bracketEnd = normalizedHost.LastIndexOf(']');

            if (portSeparator > bracketEnd && portSeparator >= 0)
            {
                normalizedHost = normalizedHost.Substring(0, portSeparator);
            }

            // Ports are dropped from the current host, and uri.Host never includes one, so the
            // same host on another port counts as internal.
            return !System.String.Equals(uri.Host, normalizedHost, System.StringComparison.OrdinalIgnoreCase);
        }

        #region Private Methods

        /// <summary>
        /// Convert Markdown content to HTML.
        /// </summary>
        /// <param name="markdown"></param>
        /// <param name="securityPolicy"></param>
        /// <returns></returns>
        private static string MarkdownToHtml(StringBuilder markdown, string currentHost, ArticleSecurityPolicy securityPolicy)
        {
            string html;

            // A new pipeline is built on every call. The advanced extensions supply the generic
            // attributes used by the size modifiers, the Bootstrap extension adds classes such as
            // class="table", and emoji shortcodes and, with true, smileys are converted.
            var pipelineBuilder = new MarkdownPipelineBuilder();
            pipelineBuilder.UseAdvancedExtensions();
            pipelineBuilder.UseBootstrap();
            pipelineBuilder.UseEmojiAndSmiley(true);

            var pipeline = pipelineBuilder.Build();

            html = Markdig.Markdown.ToHtml(markdown.ToString(), pipeline);

            // Icon shortcodes: ":fa-book:" becomes <i class="fal fa-book"></i>, and lazy matching
            // up to the closing colon keeps each code to a single icon.
            var regType = ":(fa-[a-z0-9-]+?):";
            var regex = new Regex(regType, RegexOptions.IgnoreCase);
            html = regex.Replace(html, "<i class=\"fal $1\"></i>");

            // A style prefix picks the icon style: ":fas fa-star:" gives class="fas fa-star". The
            // single-icon pass runs first but cannot match these, because their fa- name follows a
            // space, not a colon.
            var regMultipleIcons = ":(fa[srlb]) (fa-[a-z0-9-]+?):";
            regex = new Regex(regMultipleIcons, RegexOptions.IgnoreCase);
            html = regex.Replace(html, "<i class=\"$1 $2\"></i>");

            // The Bootstrap extension renders tables as "table[class="table"]"; they become striped.
            // Responsive wrapper so wide tables scroll horizontally instead of overflowing the page.
            html = MarkdownTableRegex.Replace(html, "<div class=\"table-responsive\"><table class=\"table table-striped\">$1</table></div>");

            // Shared asset anchors are downloads, not sandbox navigation.
            html = SharedAssetAnchorRegex.Replace(html, match =>
            {
                // The href is kept as matched and only target, rel and class are added. The match
                // ends at the href's closing quote, so any later attributes in the tag stay.
                var href = match.Groups[1].Value;
                return "<a href=\"" + href + "\" target=\"_blank\" rel=\"noopener\" class=\"ndf-file-link\"";
            });

            // External anchors -> open in a new tab. Internal links are not changed.
            html = ExternalAnchorRegex.Replace(html, match =>
            {
                var href = match.Groups[1].Value;
                // The regex already skips anchors that set target; an absolute link to the current
                // host is returned untouched.
                if (!IsExternalUrl(href, currentHost))
                {
                    return match.Value;
                }

                return "<a href=\"" + href + "\" target=\"_blank\" rel=\"noopener\"";
            });

            // Because sanitizing comes last, the icons, wrappers and anchor attributes added above
            // are judged by the same policy; a null policy means the default one.
            return ArticleHtmlSanitizer.Sanitize(html, securityPolicy);
        }

        /// <summary>
        /// Add anchor links to headers in Articles
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string AddLinksOnHeadings(string html)
        {
            // Works on finished HTML; Convert does not call it.
            var headers = ExtractHeaders(html);
            return ReplaceHeaders(headers, html);
        }

        /// <summary>
        /// Extracts {&lt;h2 id="anchor-id1"&gt; (?&lt;HeaderInner&gt;Header name&lt;/h2&gt;)} into Headertext collection <see cref="RegExpHeaders"/>.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ExtractHeaders(string html)
        {
            // Each match maps the whole heading to a copy with a link to "#" plus its id placed
            // just before the closing tag, e.g. <h2 id="setup">Setup</h2> gains an anchor to
            // #setup after "Setup".
            var matches = Regex.Matches(html, RegExpHeaders);
            Dictionary<string, string> headersOriginalAndTransformed = new();

            foreach (Match match in matches)
            {
                var headerId = match.Groups["HeaderId"].Value;

                // Link strings
                var anchorCode = " <a title=\"Go to headline\" class=\"x-hidden-focus\" href=\"#" + headerId + "\"" + " target='_self'><i class=\"fal fa-link\"></i></a>";

                var headerStart = match.Groups["HeaderStart"].Value;
                var headerText = match.Groups["HeaderInner"].Value;

                // Groups[4] is HeaderEnd, the closing tag.
                var newHeader = headerStart + headerText + anchorCode + match.Groups[4].Value;

                // Identical headings give the same key, and Add throws on a repeat. Swallowing
                // that keeps the first entry, which ReplaceHeaders applies to every copy anyway.
                try
                {
                    headersOriginalAndTransformed.Add(match.Value, newHeader);
                }
                catch (System.Exception)
                {
                }
            }

            return headersOriginalAndTransformed;
        }

        /// <summary>
        /// Replaces Headers for each match in Html.
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="html"></param>
        /// <returns></returns>
        private static string ReplaceHeaders(Dictionary<string, string> headers, string html)
        {
            var htmlWithHeaders = new StringBuilder(html);

            foreach (KeyValuePair<string, string> header in headers)
            {
                // StringBuilder.Replace changes every occurrence, so repeated headings all get the
                // link; entries apply one after another in dictionary order.
                htmlWithHeaders = htmlWithHeaders.Replace(header.Key, header.Value);
            }

            return htmlWithHeaders.ToString();
        }

        #endregion
    }
}
