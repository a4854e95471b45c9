using System;
using System.Net;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Builds HTML for rendering a component type's icon in a UI (admin caption or diagram node).
///     Pure data-to-HTML mapping — no IO, no DB lookups. Callers resolve the route/bundle paths elsewhere.
///     Used by the Portal admin pages and contributed into the Architecture viewer's Node DTO so the custom
///     Mermaid renderer can show the icon overlay on every box shape.
/// </summary>
public static class ComponentTypeIconHtml
{
    /// <summary>
    ///     Default image preferred-size in pixels (matches a Bootstrap fa-fw caption inflate). Subtype icons are
    ///     rendered to 32px in Azure-Icons; the browser downscales cleanly with object-fit: contain.
    /// </summary>
    public const int DefaultSize = 20;

    /// <summary>
    ///     Default CSS class for the icon caption — fa-fw right-margin gives a uniform gap across icon shapes.
    /// </summary>
    public const string DefaultCssClass = "mr-1";

    /// <summary>
    ///     Prefix used when an Azure-Icons reference is stored with the structured "icons/azure/" form
    ///     (matches C4 seeding's category-prefixed scheme; the controller route uses the bare basename).
    /// </summary>
    private const string AzurePrefix = "icons/azure/";

    /// <summary>
    ///     Prefix used when a Mermaid-Icons reference is stored with the structured "icons/mermaid/" form
    ///     (matches Mermaid bundle keys; the controller route uses the bare basename).
    /// </summary>
    private const string MermaidPrefix = "icons/mermaid/";

    /// <summary>
    ///     Builds the icon HTML using defaults (size and CSS class).
    /// </summary>
    /// <param name="iconSource">Source type from the typed component row.</param>
    /// <param name="iconReference">Reference identifier from the typed component row.</param>
    /// <param name="applicationBasePath">Application base path (e.g. "/" or "/gallerel/") used to prefix Portal API URLs.</param>
    /// <returns>HTML string with the icon, or <c>string.Empty</c> when no icon is available.</returns>
    public static string Build(IconSourceType iconSource, string iconReference, string applicationBasePath)
    {
        return Build(iconSource, iconReference, applicationBasePath, DefaultSize, DefaultCssClass, fallbackCube: false);
    }

    /// <summary>
    ///     Builds the icon HTML with explicit size + CSS class control.
    /// </summary>
    /// <param name="iconSource">Source type from the typed component row.</param>
    /// <param name="iconReference">Reference identifier from the typed component row.</param>
    /// <param name="applicationBasePath">Application base path used to prefix Portal API URLs.</param>
    /// <param name="size">Image width/height in pixels (ignored for FontAwesome).</param>
    /// <param name="cssClass">CSS class applied to <c>&lt;img&gt;</c> or <c>&lt;i&gt;</c> (e.g. "mr-1").</param>
    /// <param name="fallbackCube">When <c>true</c>, return a fa-cube placeholder for Unspecified/empty reference; otherwise return empty.</param>
    /// <returns>HTML string with the icon.</returns>
    public static string Build(IconSourceType iconSource, string iconReference, string applicationBasePath, int size, string cssClass, bool fallbackCube)
    {
        // The class gets a leading space, so " mr-1" can be added straight after the other
        // classes. A blank class becomes an empty string.
        var trimmedClass = string.IsNullOrWhiteSpace(cssClass) ? string.Empty : " " + cssClass.Trim();

        if (string.IsNullOrWhiteSpace(iconReference))
        {
            return fallbackCube
                ? "<i class=\"far fa-fw fa-cube" + WebUtility.HtmlEncode(trimmedClass) + "\"></i>"
                : string.Empty;
        }

        // The reference is trimmed once here, so every URL and class string below is built from
        // the trimmed value.
        var reference = iconReference.Trim();
        // An empty base path defaults to root, and a missing trailing slash is added, so "/app"
        // and "/app/" both give "/app/api/icons/...".
        var basePath = string.IsNullOrEmpty(applicationBasePath) ? "/" : applicationBasePath;

        if (!basePath.EndsWith("/", StringComparison.Ordinal))
        {
            basePath += "/";
        }

        switch (iconSource)
        {
            case IconSourceType.FontAwesome:
                // Reference already includes the family prefix (e.g. "far fa-server" for JSON-imported types,
                // or "fab fa-azure" for the new Azure-fonts reference scheme). Legacy values without a family
                // prefix are prepended with "far " here for backwards compatibility with any rows seeded before
                // the prefix was required.
                var faClasses = FontAwesomeStylePrefix.IsMatch(reference)
                    ? reference
                    : "far " + reference;

                // The classes are HTML-encoded, so quotes in a stored reference cannot end the
                // class attribute.
                return "<i class=\"" + WebUtility.HtmlEncode(faClasses) + " fa-fw" + WebUtility.HtmlEncode(trimmedClass) + "\"></i>";

            case IconSourceType.AzureIcons:
                // Both "icons/azure/x" and "x" give the same route, because the prefix is stripped
                // regardless of case.
                return BuildImage(basePath + "api/icons/azure/" + StripPrefix(reference, AzurePrefix), size, trimmedClass);

            case IconSourceType.CustomImage:
                // Custom references are added to the URL without stripping any prefix. BuildImage
                // encodes the full URL.
                return BuildImage(basePath + "api/icons/custom/" + reference, size, trimmedClass);

            case IconSourceType.MermaidIcons:
                return BuildImage(basePath + "api/icons/mermaid/" + StripPrefix(reference, MermaidPrefix), size, trimmedClass);

            default:
                return fallbackCube
                    ? "<i class=\"far fa-fw fa-cube" + WebUtility.HtmlEncode(trimmedClass) + "\"></i>"
                    : string.Empty;
        }
    }

    /// <summary>
    /// The prefix is removed only at the start, ignoring case. Otherwise the reference is returned
    /// unchanged.
    /// </summary>
    private static string StripPrefix(string reference, string prefix)
    {
        return reference.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? reference.Substring(prefix.Length)
            : reference;
    }

    private static string BuildImage(string url, int size, string extraClass)
    {
        var classAttr = string.IsNullOrEmpty(extraClass)
            ? string.Empty
            : " class=\"" + WebUtility.HtmlEncode(extraClass.Trim()) + "\"";

        // Size is set as attributes and as inline style, and object-fit keeps larger source images
        // in proportion. For example, size 20 gives a 20px by 20px box.
        return $"<img src=\"{WebUtility.HtmlEncode(url)}\"{classAttr} width=\"{size}\" height=\"{size}\" style=\"width: {size}px; height: {size}px; object-fit: contain;\" alt=\"\" />";
    }

    /// <summary>
    /// This matches a one-letter family prefix such as "fas ", "far ", "fab " or "fat " followed by
    /// whitespace. Anything else gets "far " in front.
    /// </summary>
    private static readonly Regex FontAwesomeStylePrefix = new Regex(@"^fa[srlbt]\s", RegexOptions.Compiled);
}
