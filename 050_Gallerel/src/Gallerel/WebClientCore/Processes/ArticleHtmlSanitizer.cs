/*
 * Cleans Article HTML against an ArticleSecurityPolicy in which each section switches one check on
 * or off. Sanitize picks one of three paths: empty input gives an empty string, a disabled policy
 * goes to ArticleMarkdownComposer.SanitizeHtmlScripts, and any other policy runs a cached
 * HtmlSanitizer built from it. The sanitizer's allow lists make the first cut. Its RemovingTag,
 * RemovingAttribute and FilterUrl events then send each rejection through DecideTag,
 * DecideAttribute and DecideUrl, which may cancel the removal or remove more. A final pass over
 * the finished DOM drops iframes and inputs that can only be judged there, and concurrent callers
 * share the one cached instance.
 */
using Ganss.Xss;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.StaticLoggerFactory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.WebClientCore.Processes
{
    public static class ArticleHtmlSanitizer
    {
        private const string SvgNamespace = "http://www.w3.org/2000/svg";
        private const string HtmlNamespace = "http://www.w3.org/1999/xhtml";

        /// <summary>
        /// Taken out of HtmlSanitizer's default tag list, so these document and form elements reach
        /// DecideTag instead of passing straight through.
        /// </summary>
        private static readonly string[] RemovedDefaultTags = [
            "html", "head", "body", "form", "button", "fieldset", "label", "legend",
            "select", "option", "optgroup", "textarea", "datalist", "keygen", "output"
        ];
        /// <summary>
        /// Media and frame tags allowed on top of the defaults; when the iframe check is on,
        /// iframes are still filtered by host in the DOM pass.
        /// </summary>
        private static readonly string[] AddedTags = ["video", "audio", "source", "iframe"];
        private static readonly string[] AddedAttributes = [
            "id", "class", "role", "controls", "poster", "preload", "loop", "muted",
            "frameborder", "allowfullscreen", "webkitallowfullscreen", "mozallowfullscreen",
            "scrolling", "allow", "loading", "referrerpolicy"
        ];
        /// <summary>
        /// With the other-markup check on, rejected HTML elements named here are dropped together
        /// with their children. Every other rejected HTML element is only unwrapped, because
        /// KeepChildNodes keeps its children.
        /// </summary>
        private static readonly HashSet<string> RemovedWithContent = new(StringComparer.OrdinalIgnoreCase)
        {
            "noscript", "noembed", "noframes", "xmp", "plaintext",
            "template",
            "title", "textarea", "select", "object", "embed",
            "applet", "frame", "frameset", "base", "link", "meta"
        };
        /// <summary>
        /// Whenever one of these reaches DecideTag it is dropped with its content, whatever the
        /// policy says, because this test runs before the namespace and policy tests.
        /// </summary>
        private static readonly HashSet<string> NeverKeptElements = new(StringComparer.OrdinalIgnoreCase)
        {
            "base", "meta", "link", "noscript", "template",
            "frame", "frameset", "animate", "animateMotion", "animateTransform", "set"
        };
        /// <summary>
        /// Attributes that DecideAttribute never rescues, under any policy.
        /// </summary>
        private static readonly HashSet<string> NeverKeptAttributes = new(StringComparer.OrdinalIgnoreCase)
        {
            "srcdoc"
        };
        // Address carrying attributes; judged by their scheme.
        private static readonly HashSet<string> AddressAttributes = new(StringComparer.OrdinalIgnoreCase)
        {
            "href", "xlink:href", "src", "action", "formaction", "data",
            "poster", "background", "cite", "codebase", "dynsrc", "lowsrc"
        };

        /// <summary>
        /// Captures the scheme of an address, e.g. "MAILTO:x" gives "MAILTO"; relative paths,
        /// "#top" and "//host/x" do not match.
        /// </summary>
        private static readonly Regex AddressScheme = new(@"^([a-z][a-z0-9+.\-]*):", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Inline raster images only; a data: address of any other type, such as an SVG image, does
        /// not match.
        /// </summary>
        private static readonly Regex RasterImageAddress = new(@"^\s*data:image/(png|jpe?g|gif|webp|bmp|x-icon)[;,]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // An "#id" reference as the target of a collapsible component.
        private static readonly Regex CollapseTarget = new(@"^#[A-Za-z][\w-]*$", RegexOptions.Compiled);

        /// <summary>
        /// Pairs a built sanitizer with the JSON of the policy it was built from, so a single
        /// reference swap replaces both together.
        /// </summary>
        private sealed record PreparedSanitizer(string Key, HtmlSanitizer Sanitizer);
        /// <summary>
        /// The one cached sanitizer; For reads and writes it only through Volatile.
        /// </summary>
        private static PreparedSanitizer _prepared;

        public static string Sanitize(string html, ArticleSecurityPolicy policy)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            // A missing policy falls back to the resolver's default, so callers may pass null.
            policy ??= ArticleSecurityPolicyResolver.DefaultPolicy;
            if (!policy.Enabled)
            {
                return ArticleMarkdownComposer.SanitizeHtmlScripts(html);
            }

            try
            {
                return For(policy).Sanitize(html);
            }
            catch (System.Exception ex)
            {
                // Any failure may keep part of the untrusted page unsanitised.
                // Log it and show the Article as text, which is wrong content but not stored XSS.
                GallerelLoggerFactory.CreateLogger(typeof(ArticleHtmlSanitizer))?.LogError(ex, "Could not sanitize Article HTML; it is shown as text.");
                return WebUtility.HtmlEncode(html);
            }
        }

        /// <summary>
        /// Returns the cached sanitizer when the policy's JSON equals the cached key, and builds a
        /// new one otherwise, so two policies with equal settings share an instance. Concurrent
        /// misses may each build a sanitizer; the last write stays cached, and every caller still
        /// gets one that matches its own policy.
        /// </summary>
        private static HtmlSanitizer For(ArticleSecurityPolicy policy)
        {
            // HtmlSanitizer is multithreaded, but its option sets are not: each distinct policy gets its own instance
            // instead of mutating the one the concurrent requests share. Consequentially old policies are replaced,
            // giving no pile-up of sanitisers.
            var key = JsonConvert.SerializeObject(policy);
            var current = System.Threading.Volatile.Read(ref _prepared);
            // The keys are compared ordinally, so any changed setting, even a different list
            // order, gives a new JSON string and a new build.
            if (current is not null && current.Key == key)
            {
                return current.Sanitizer;
            }

            current = new PreparedSanitizer(key, Build(policy));
            System.Threading.Volatile.Write(ref _prepared, current);
            return current.Sanitizer;
        }

        private static HtmlSanitizer Build(ArticleSecurityPolicy policy)
        {
            // With KeepChildNodes, a plain removal unwraps the element and keeps its children.
            // RemoveWithContent and ShowAsText get around this by changing the DOM themselves and
            // then cancelling.
            var sanitizer = new HtmlSanitizer { KeepChildNodes = true };

            // The removals run before the unions, so a policy that lists a removed tag, e.g.
            // "form", adds it back.
            sanitizer.AllowedTags.ExceptWith(RemovedDefaultTags);
            sanitizer.AllowedTags.UnionWith(AddedTags);
            sanitizer.AllowedTags.UnionWith(policy.OtherMarkup.AdditionalElements);

            sanitizer.AllowedAttributes.UnionWith(AddedAttributes);
            sanitizer.AllowedAttributes.UnionWith(policy.OtherMarkup.AdditionalAttributes);
            // CSS operates on Properties ("property: value"), never on CSS selectors.
            sanitizer.AllowedCssProperties.UnionWith(policy.Styles.AdditionalProperties);

            // Clearing the defaults leaves only the schemes the policy lists for HtmlSanitizer's
            // own URL check; with an empty list every address that has a scheme is rejected before
            // DecideUrl runs.
            sanitizer.AllowedSchemes.Clear();
            sanitizer.AllowedSchemes.UnionWith(policy.UnsafeLinks.AllowedSchemes);

            // SVG elements and attributes join the allow lists only when the SVG check is on;
            // unlisted SVG markup then reaches DecideTag and DecideAttribute.
            if (policy.Svg.Enabled)
            {
                sanitizer.AllowedTags.UnionWith(policy.Svg.AllowedElements);
                sanitizer.AllowedAttributes.UnionWith(policy.Svg.AllowedAttributes);
            }

            // The handlers capture this policy, so a changed policy needs a new instance rather
            // than reuse of this one.
            sanitizer.RemovingTag += (_, e) => DecideTag(e, policy);
            sanitizer.RemovingAttribute += (_, e) => DecideAttribute(e, policy);
            sanitizer.FilterUrl += (_, e) => DecideUrl(e, policy);

            // Runs after element and attribute filtering, over the whole document.
            sanitizer.PostProcessDom += (_, e) => RemoveWhatOnlyTheDocumentCanTell(e.Document, policy);

            if (!policy.Styles.Enabled)
            {
                // With the style check off, a style property is kept unless HtmlSanitizer rejected
                // its value itself (RemoveReason.NotAllowedValue), and every at-rule is kept.
                sanitizer.RemovingStyle += (_, e) => e.Cancel = e.Reason != RemoveReason.NotAllowedValue;
                sanitizer.RemovingAtRule += (_, e) => e.Cancel = true;
            }

            if (!policy.OtherMarkup.Enabled)
            {
                // With the other-markup check off, HTML comments are kept.
                sanitizer.RemovingComment += (_, e) => e.Cancel = true;
            }

            return sanitizer;
        }

        /// <summary>
        /// Called for every element HtmlSanitizer is about to remove; setting Cancel keeps it, and
        /// returning without Cancel lets the sanitizer unwrap it. The tests run in priority order:
        /// script, never-kept, style, SVG namespace, other namespaces, then plain HTML.
        /// </summary>
        private static void DecideTag(RemovingTagEventArgs e, ArticleSecurityPolicy policy)
        {
            var element = e.Tag;

            if (string.Equals(element.LocalName, "script", System.StringComparison.OrdinalIgnoreCase))
            {
                // With the script check on, the script and its code are dropped; with it off, the
                // script is not run but is shown as its source text.
                if (policy.Scripts.Enabled)
                {
                    RemoveWithContent(e);
                    return;
                }

                ShowAsText(e);
                return;
            }

            if (NeverKeptElements.Contains(element.LocalName))
            {
                RemoveWithContent(e);
                return;
            }

            if (string.Equals(element.LocalName, "style", System.StringComparison.OrdinalIgnoreCase))
            {
                // A style element stays only when the style check is off; otherwise its rules are
                // dropped with it instead of surviving as bare text.
                KeepOrRemoveWithContent(e, keep: !policy.Styles.Enabled);
                return;
            }

            // NamespaceUri is the element namespace as AngleSharp resolved it at parse time.
            if (element.NamespaceUri is SvgNamespace)
            {
                // Only SVG elements missing from the allow list arrive here. All of them are kept
                // when the SVG check is off, and they go with their content when it is on.
                KeepOrRemoveWithContent(e, keep: !policy.Svg.Enabled);
                return;
            }

            // Elements of any other namespace, such as MathML, follow the other-markup check.
            if (!string.Equals(element.NamespaceUri, HtmlNamespace))
            {
                KeepOrRemoveWithContent(e, keep: !policy.OtherMarkup.Enabled);
                return;
            }

            if (!policy.OtherMarkup.Enabled)
            {
                // Check disabled: the element is kept.
                e.Cancel = true;
                return;
            }

            // With the check on, listed elements go with their content, and any other element
            // falls through uncancelled and is unwrapped, so a "form" vanishes while its text
            // stays.
            if (RemovedWithContent.Contains(element.LocalName))
            {
                RemoveWithContent(e);
            }
        }

        private static void KeepOrRemoveWithContent(RemovingTagEventArgs e, bool keep)
        {
            if (keep)
            {
                e.Cancel = true;
                return;
            }

            RemoveWithContent(e);
        }

        /// <summary>
        /// Detaching the node before cancelling stops HtmlSanitizer from unwrapping it, so its
        /// children go too.
        /// </summary>
        private static void RemoveWithContent(RemovingTagEventArgs e)
        {
            e.Tag.Parent?.RemoveChild(e.Tag);
            e.Cancel = true;
        }

        /// <summary>
        /// The text node holds the element's markup as characters, which the serializer escapes, so
        /// a reader sees the tags without them running.
        /// </summary>
        private static void ShowAsText(RemovingTagEventArgs e)
        {
            // The actual opening and closing tags appear as text.
            e.Tag.Parent?.ReplaceChild(e.Tag.Owner.CreateTextNode(e.Tag.OuterHtml), e.Tag);
            e.Cancel = true;
        }

        /// <summary>
        /// Only attributes rejected for not being on the allow list are reconsidered; removals for
        /// any other reason, such as a refused URL or style, go ahead.
        /// </summary>
        private static void DecideAttribute(RemovingAttributeEventArgs e, ArticleSecurityPolicy policy)
        {
            if (e.Reason != RemoveReason.NotAllowedAttribute)
            {
                return;
            }

            var name = e.Attribute.Name;

            if (NeverKeptAttributes.Contains(name))
            {
                return;
            }

            // Event-handler attributes such as onclick stay only when the event-handler check is
            // off.
            if (name.StartsWith("on", System.StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = !policy.EventHandlers.Enabled;
                return;
            }

            // An address with a refused scheme is dropped even when the other-markup check is off.
            if (AddressAttributes.Contains(name) && !IsAllowedAddress(e.Attribute.Value, e.Tag.LocalName, policy))
            {
                return;
            }

            // Anything else is kept when it is a kept aria or data attribute, sits on an SVG
            // element while the SVG check is off, or the other-markup check is off. For example,
            // data-toggle="collapse" stays and data-foo="1" goes.
            e.Cancel = IsKeptDataAttribute(name, e.Attribute.Value) || (e.Tag.NamespaceUri == SvgNamespace && !policy.Svg.Enabled) || !policy.OtherMarkup.Enabled;
        }

        /// <summary>
        /// Everything counts as allowed while the link check is off. Otherwise a scheme is allowed
        /// when the policy lists it, ignoring case, and an img may also carry a raster data: image.
        /// </summary>
        private static bool IsAllowedAddress(string address, string tagName, ArticleSecurityPolicy policy)
        {
            if (!policy.UnsafeLinks.Enabled)
            {
                return true;
            }

            // Control characters and spaces are removed before the scheme is read, so " ht\ttp:x"
            // is judged as scheme "http".
            var value = Regex.Replace(address ?? string.Empty, @"[\u0000-\u0020]", string.Empty);
            var match = AddressScheme.Match(value);

            if (!match.Success)
            {
                return true; // relative, anchor, query or protocol-relative
            }

            return policy.UnsafeLinks.AllowedSchemes.Contains(match.Groups[1].Value, System.StringComparer.OrdinalIgnoreCase)
                   || (string.Equals(tagName, "img", System.StringComparison.OrdinalIgnoreCase) && RasterImageAddress.IsMatch(value));
        }

        /// <summary>
        /// aria-* attributes and the data-ndi-, data-ndf- and data-nda- attributes are kept
        /// whatever their value, along with a few fixed data attributes. The collapse toggles are
        /// kept only with the value "collapse", and the targets only as a single "#id":
        /// data-target="#faq-1" stays, while "#a, #b" goes.
        /// </summary>
        private static bool IsKeptDataAttribute(string name, string value)
        {
            if (name.StartsWith("aria-", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (name.StartsWith("data-ndi-", System.StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("data-ndf-", System.StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("data-nda-", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            switch (name.ToLowerInvariant())
            {
                case "data-testid":
                case "data-snippet-id":
                    return true;
                case "data-toggle":
                case "data-bs-toggle":
                    return string.Equals(value, "collapse", System.StringComparison.OrdinalIgnoreCase);
                case "data-target":
                case "data-parent":
                    return CollapseTarget.IsMatch(value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// With the link check off, every URL gets its original value back, which undoes
        /// HtmlSanitizer's scheme check. With it on, only a rejected raster data: image on an img
        /// is restored, in line with IsAllowedAddress.
        /// </summary>
        private static void DecideUrl(FilterUrlEventArgs e, ArticleSecurityPolicy policy)
        {
            if (!policy.UnsafeLinks.Enabled)
            {
                e.SanitizedUrl = e.OriginalUrl;
                return;
            }

            if (e.SanitizedUrl is null && e.Tag.LocalName == "img" && RasterImageAddress.IsMatch(e.OriginalUrl))
            {
                e.SanitizedUrl = e.OriginalUrl;
            }
        }

        /// <summary>
        /// ToList takes a snapshot of each query, so removing elements does not change the sequence
        /// being walked.
        /// </summary>
        private static void RemoveWhatOnlyTheDocumentCanTell(AngleSharp.Dom.IDocument document, ArticleSecurityPolicy policy)
        {
            if (policy.Iframes.Enabled)
            {
                foreach (var iframe in document.QuerySelectorAll("iframe").ToList())
                {
                    // With the iframe check on, an iframe stays only when its src points at an
                    // allowed host; one with no src is removed.
                    if (!ShowsAnAllowedSite(iframe.GetAttribute("src"), policy.Iframes.AllowedSites))
                    {
                        iframe.Remove();
                    }
                }
            }

            if (policy.OtherMarkup.Enabled)
            {
                foreach (var input in document.QuerySelectorAll("input").ToList())
                {
                    // While the other-markup check is on, every input except a checkbox is
                    // removed.
                    if (!string.Equals(input.GetAttribute("type"), "checkbox", System.StringComparison.OrdinalIgnoreCase))
                    {
                        input.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// A protocol-relative "//host/path" is read as https. Only absolute http or https
        /// addresses count, and the host must equal a listed site exactly, ignoring case, so a
        /// subdomain needs its own entry. Blank, relative or other-scheme addresses give false.
        /// </summary>
        private static bool ShowsAnAllowedSite(string address, IEnumerable<string> sites)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            var value = address.Trim();
            if (value.StartsWith("//", System.StringComparison.Ordinal))
            {
                value = "https:" + value;
            }

            if (System.Uri.TryCreate(value, System.UriKind.Absolute, out var uri) && (uri.Scheme is "https" or "http"))
            {
                return sites.Contains(uri.Host, System.StringComparer.OrdinalIgnoreCase);
            }

            return false;
        }
    }
}
