using System.Text;
using System.Text.RegularExpressions;

using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;

namespace Gallerel.WebClientCore.Processes
{
    public class MarkdownConverter
    {
        // Shared image/PDF anchors must read as files to people (StaticAssetLink with filename) even when
        // the markdown forgets to pair the image with a link. StaticAssetLink emits href first, and the
        // default emitter (Markdig HtmlLinkInlineRenderer) never adds target/rel — so matching
        // <a href="…/api/SharedAssets/…/File"> anchors is unambiguous.
        private static readonly Regex SharedAssetAnchorRegex = new Regex(
            "<a\\s+href=\"(/(?:[^\"]*?/)?api/SharedAssets/(?:name/)?[a-zA-Z0-9_-]+/File)\"",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Other external http(s) links must open in a new tab (matching the server-side markdown pass).
        // The (?![^>]*\btarget=) guard keeps anchors that already carry a target untouched.
        private static readonly Regex ExternalAnchorRegex = new Regex(
            "<a\\s+href=\"(https?://[^\"]+)\"(?![^>]*\\btarget=)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Size-modifier normaliser (ND108): adjacent [xxs|xs|s|m|l|xl|xxl] tokens become the
        // imgExtensions .ndi-<size> attribute block. Only the exact adjacent [md][token] sequence is
        // rewritten; Markdig's own reference-link skip leaves the unknown sequence verbatim ("[foo][bar]"
        // renders literally).
        private static readonly Regex ImageSizeModifierRegex = new Regex(
            @"(!\[[^\]]*\]\[[^\]]*\])\[(xxs|xs|s|m|l|xl|xxl)\]",
            RegexOptions.Compiled);

        /// <summary>Resolves the shared-asset image tokens to real URLs (ND105). Default base is "" (root).</summary>
        public static string ResolveNdiTokens(string markdown, string pathBase = "")
            => Gallerel.Libraries.Core.ArticleReferenceTokens.ResolveNdiTokens(markdown, pathBase);

        /// <summary>Resolves the shared-asset file/link tokens to real URLs (ND106). Default base is "" (root).</summary>
        public static string ResolveNdfTokens(string markdown, string pathBase = "")
            => Gallerel.Libraries.Core.ArticleReferenceTokens.ResolveNdfTokens(markdown, pathBase);

        /// <summary>Resolves the article reference tokens to real URLs (ND107). Default base is "" (root).</summary>
        public static string ResolveNdaTokens(string markdown, string pathBase = "")
            => Gallerel.Libraries.Core.ArticleReferenceTokens.ResolveNdaTokens(markdown, pathBase);

        /// <summary>Resolves the product documentation reference tokens to real URLs (ND27). Default base is "" (root).</summary>
        public static string ResolveNdxTokens(string markdown, string pathBase = "")
            => Gallerel.Libraries.Core.ArticleReferenceTokens.ResolveNdxTokens(markdown, pathBase);

        public static string NormalizeImageSizeModifiers(string markdown)
            => ImageSizeModifierRegex.Replace(markdown, "$1{.ndi-$2}");

        /// <summary>Resolves document macro tokens (ND109). Registry default is fail-safe no-op on null context.</summary>
        public static string ResolveDocumentMacros(
            string markdown,
            Gallerel.Libraries.Core.DocumentMacroContext context = null)
            => Gallerel.Libraries.Core.DocumentMacroRegistry.ResolveDocumentMacros(markdown, context);

        public static string Convert(string markdownContent, bool compile, string pathBase = "", string currentHost = "", Gallerel.Libraries.Core.DocumentMacroContext documentMacroContext = null)
        {
            // Tokens resolve HERE in both preview and final render — never baked into the stored
            // markdown. Final chain order: tokens → ND109 → normalize modifiers (ND108) → line split → Markdig.
            var resolved = ResolveNdiTokens(markdownContent, pathBase);
            resolved = ResolveNdfTokens(resolved, pathBase);
            resolved = ResolveNdaTokens(resolved, pathBase);
            resolved = ResolveNdxTokens(resolved, pathBase);
            resolved = ResolveDocumentMacros(resolved, documentMacroContext);
            resolved = NormalizeImageSizeModifiers(resolved);

            // Markdown dont follow \r\n or \n rules. Fix this!
            StringBuilder markdown = new StringBuilder();
            var lines = resolved.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            foreach (var line in lines){
                markdown.AppendLine(line);
            }

            return MarkdownToHtml(markdown, currentHost);
        }

        // An absolute http(s) URL whose host differs from the page's own base URL is an external link.
        // Relative/app paths (same host, or no host) match currentHost and stay untouched.
        private static bool IsExternalUrl(string href, string currentHost)
        {
            if (!Uri.TryCreate(href, UriKind.Absolute, out Uri uri))
                return false;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return false;

            if (string.IsNullOrWhiteSpace(currentHost))
                return true;

            // currentHost may carry a port (e.g. "host:443" from the browser location)
            var host = currentHost.Trim();
            var colon = host.LastIndexOf(':');
            var closingBracket = host.LastIndexOf(']');
            if (colon > closingBracket && colon >= 0)
                host = host.Substring(0, colon);

            return !string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase);
        }

        // "Part of patch 3.9: fix external links for PDF" Set target="_blank" only for external links.
        // No longer add target for anchor links.
        private static string MarkdownToHtml(StringBuilder markdown, string currentHost)
        {
            string html;
            var builder = new MarkdownPipelineBuilder();
            builder.UseAdvancedExtensions();
            builder.UseBootstrap();
            builder.UseEmojiAndSmiley(useEmphasisExtras: true);
            var pipeline = builder.Build();
            html = Markdig.Markdown.ToHtml(markdown.ToString(), pipeline);

            // Handle FontAwesome icons
            string pattern = ":(fa-[a-z0-9-]+?):";
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
            html = reg.Replace(html, "<i class=\"fal $1\"></i>");

            pattern = ":(fa[srlb]) (fa-[a-z0-9-]+?):";
            reg = new Regex(pattern, RegexOptions.IgnoreCase);
            html = reg.Replace(html, "<i class=\"$1 $2\"></i>");

            // Bootstrap-ify all tables
            html = html.Replace("<table class=\"table\">", "<table class=\"table table-striped\">");

            // Hosted files/links open in a new tab too (download prompt) — they read as files, not pages.
            html = SharedAssetAnchorRegex.Replace(html, match => {
                var href = match.Groups[1].Value;
                return "<a href=\"" + href + "\" target=\"_blank\" rel=\"noopener\" class=\"ndf-file-link\"";
            });

            // Links should open in a new tab — but only the ones leaving this app (external http/https).
            html = ExternalAnchorRegex.Replace(html, match => {
                var href = match.Groups[1].Value;
                if (!IsExternalUrl(href, currentHost))
                    return match.Value;

                return "<a href=\"" + href + "\" target=\"_blank\" rel=\"noopener\"";
            });

            html = Regex.Replace(html, "<(/?)script", "&lt;$1script", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "(?<=<[a-zA-Z][^>]*[\\s/\"'])on(?=[a-zA-Z]+\\s*=)", "data-on", RegexOptions.IgnoreCase);

            return html;
        }

        /// <summary>
        /// Add links on headings in the form of an anchor with an id.
        /// Enables direct linking to headings.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string AddLinksOnHeadings(string html)
        {
            // Get all headings
            Dictionary<string, string> headers = ExtractHeaders(html);

            return ReplaceHeaders(headers, html);
        }

        public static Dictionary<string, string> ExtractHeaders(string html)
        {
            // Regex used to extract each header and add an anchor link to it
            MatchCollection matches = Regex.Matches(html, RegExpHeaders);

            Dictionary<string, string> headers = new Dictionary<string, string>();

            foreach (Match match in matches)
            {
                // Fecth the Id from the heading tag
                var id = match.Groups["HeaderId"].Value;

                // Add anchor link with id and a little icon.
                var AnchorLinkWithIIcon = " <a title=\"Go to headline\" class=\"x-hidden-focus\" href=\"#" + id + "\" target=\'_self\'><i class=\"fal fa-link\"></i></a>";

                var headerReplacement = match.Groups["HeaderStart"].Value + match.Groups["HeaderInner"].Value + AnchorLinkWithIIcon + match.Groups[4].Value;

                try
                {
                    // Skip duplicate headings.
                    headers.Add(match.Value, headerReplacement);
                }
                catch (Exception)
                {
                }
            }

            return headers;
        }

        private static string ReplaceHeaders(Dictionary<string, string> headers, string html)
        {
            StringBuilder htmlBuilder = new StringBuilder(html);

            foreach (var header in headers)
            {
                htmlBuilder = htmlBuilder.Replace(header.Key, header.Value);
            }

            return htmlBuilder.ToString();
        }

        private const string RegExpHeaders = "(?<HeaderStart><h[2345].*?id=\"(?<HeaderId>.*?)\".*?>)(?<HeaderInner>.*?)(?<HeaderEnd><\\/h[2345]>)";
    }
}
