/*
 * Prepares user text for pages that a client-side template framework compiles after MVC has
 * rendered them, so that braces in the text are never read as template expressions. Body text is
 * HTML-encoded and wrapped in a span marked ng-non-bindable. Attribute text, which can't hold a
 * span, is HTML-encoded and has every {{ split by an invisible word joiner. The IHtmlHelper
 * extensions wrap these strings in HtmlString so Razor writes them without encoding them again.
 */
using System;
using System.Text;
using System.Web;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Gallerel.WebClientCore.Extensions
{
    /// <summary>
    /// Sanitizes user supplied text before it is rendered with MVC's default HTML encoding.
    /// Angular can execute template expressions after the DOM has already been populated,
    /// so control characters that would still be double-braces after HTML encoding are split by a
    /// word joiner. Expression text is emitted as JavaScript string escapes instead when it
    /// must be evaluated by Angular.
    /// </summary>
    public static class AngularSafeHtml
    {
        /// <summary>
        /// U+2060 has no width and allows no line break, so putting it between two braces leaves
        /// the text looking the same while leaving no literal {{ in it.
        /// </summary>
        private const char WordJoiner = '\u2060';
        /// <summary>
        /// Read by ExpressionText: besides ASCII letters and digits, only these characters (space
        /// included) are copied as they are, and quotes, braces and backslashes are escaped.
        /// </summary>
        private const string ExpressionSafePunctuation = " ._,:-";

        public static string Text(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Encoding runs before wrapping, so markup in the value can't close the span, and the
            // span keeps the framework from compiling the {{ that HTML encoding leaves untouched.
            return NonBindable(HttpUtility.HtmlEncode(value));
        }

        public static string NonBindable(string html)
        {
            return "<span ng-non-bindable>" + html + "</span>";
        }

        public static string Attribute(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // An attribute value can't contain a span, so the braces themselves are split after
            // HTML encoding.
            return SeparateBraces(HttpUtility.HtmlEncode(value));
        }

        public static string Neutralize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Unlike Attribute, this only separates braces and does no HTML encoding.
            return SeparateBraces(value);
        }

        /// <summary>
        /// Converts caller supplied text to safe JavaScript string escapes before placing it in an
        /// Angular expression. Letters, digits and ordinary readable punctuation are left inline;
        /// every other character is written as a \u escape.
        /// </summary>
        public static string ExpressionText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var result = new StringBuilder(value.Length);
            // Line breaks become spaces first, so \r\n gives one space and not two escapes.
            var normalized = value.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');

            for (var index = 0; index < normalized.Length; index++)
            {
                var current = normalized[index];
                if (char.IsAsciiLetterOrDigit(current) || ExpressionSafePunctuation.Contains(current))
                {
                    result.Append(current);
                    continue;
                }

                result.Append("\\u").Append(((int)current).ToString("x4"));
            }

            return result.ToString();
        }

        public static string AttributeJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return string.Empty;
            }

            return HttpUtility.HtmlAttributeEncode(json.Replace("{{", "{\\u007b"));
        }

        public static string Counted(string count, string one, string many)
        {
            // When both forms are equal, no runtime choice is needed, so a single span is written.
            if (one == many)
            {
                return Text(many);
            }

            // The count expression goes into ng-if as it stands, and the framework evaluates it to
            // show the first span when it equals 1 and the second otherwise. The one and many
            // texts still pass through Text.
            return "<span ng-if=\"" + count + " === 1\">" + Text(one) + "</span>"
                + "<span ng-if=\"" + count + " !== 1\">" + Text(many) + "</span>";
        }

        public static HtmlString AngularSafe(this IHtmlHelper helper, string text)
        {
            // HtmlString marks the result as already encoded, so Razor writes it out unchanged.
            return new HtmlString(Text(text));
        }

        public static HtmlString AngularSafeCounted(this IHtmlHelper helper, string count, string one, string many)
        {
            return new HtmlString(Counted(count, one, many));
        }

        public static HtmlString AngularSafeAttribute(this IHtmlHelper helper, string text)
        {
            return new HtmlString(Attribute(text));
        }

        public static HtmlString AngularSafeJson(this IHtmlHelper helper, string json)
        {
            return new HtmlString(AttributeJson(json));
        }

        private static string SeparateBraces(string text)
        {
            var splitBraces = '{' + WordJoiner.ToString() + '{';
            // The second pass is needed because Replace scans without overlap. With J as the
            // joiner, {{{ becomes {J{{ after the first pass, and the second turns the remaining
            // pair into {J{J{. The trailing joiner below keeps a final { from pairing with a {
            // written right after the result.
            var safe = text.Replace("{{", splitBraces).Replace("{{", splitBraces);

            // This never changes rendered text: a joiner after a final { is not visible by itself.
            return safe.EndsWith('{') ? safe + WordJoiner : safe;
        }
    }
}
