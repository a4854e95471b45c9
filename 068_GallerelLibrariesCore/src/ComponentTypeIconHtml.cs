/*
 * Turns a component type's stored icon source and reference into one HTML fragment: a Font Awesome
 * i element or an img element pointing at the application's icon API. Blank or unusable references
 * produce either nothing or a generic cube icon, depending on fallbackCube. Class and URL values
 * are HTML-encoded, and Azure references are also URL-escaped.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Builds HTML for a ComponentType icon.
/// </summary>
public static class ComponentTypeIconHtml
{
  public const int DefaultSize = 20;
  public const string DefaultCssClass = "mr-1";

  private const string AzurePrefix = "icons/azure/";
  private const string MermaidPrefix = "icons/mermaid/";

  public static string Build(IconSourceType iconSource, string iconReference, string applicationBasePath)
  {
    // Default icon: 20 pixels, CSS class mr-1, and an empty string rather than a cube when nothing
    // usable is stored.
    return Build(iconSource, iconReference, applicationBasePath, DefaultSize, DefaultCssClass, fallbackCube: false);
  }

  public static string Build(
    IconSourceType iconSource,
    string iconReference,
    string applicationBasePath,
    int size,
    string cssClass,
    bool fallbackCube = false)
  {
    // A non-blank cssClass is trimmed and gets a leading space so it can be appended to a class
    // list; for example, " mr-1 " becomes " mr-1".
    string extraClass = string.IsNullOrWhiteSpace(cssClass) ? string.Empty : " " + cssClass.Trim();
    if (string.IsNullOrWhiteSpace(iconReference))
    {
      return fallbackCube
        ? "<i class=\"far fa-fw fa-cube" + WebUtility.HtmlEncode(extraClass) + "\"></i>"
        : string.Empty;
    }

    string ref_ = iconReference.Trim();
    if (!IsUsableReference(iconSource, ref_))
    {
      return fallbackCube
        ? "<i class=\"far fa-fw fa-cube" + WebUtility.HtmlEncode(extraClass) + "\"></i>"
        : string.Empty;
    }

    // The base path always ends with a slash: empty becomes "/" and "app" becomes "app/".
    string basePath = string.IsNullOrEmpty(applicationBasePath) ? "/" : applicationBasePath;
    if (!basePath.EndsWith("/", StringComparison.Ordinal)) basePath += "/";

    switch (iconSource)
    {
      case IconSourceType.FontAwesome:
        // Stored reference may already include a style prefix such as "far " / "fas ",
        // pass it through verbatim. For bare class names prepend the "far " default.
        string faClass = FontAwesomeStylePrefix.IsMatch(ref_) ? ref_ : "far " + ref_;
        // With the default class, "fa-user" yields class="far fa-user fa-fw mr-1", while "fas
        // fa-user" keeps its own style prefix.
        return "<i class=\"" + WebUtility.HtmlEncode(faClass) + " fa-fw" + WebUtility.HtmlEncode(extraClass) + "\"></i>";
      case IconSourceType.AzureIcon:
        return BuildImage(basePath + AzureIconPath(ref_), size, extraClass);
      case IconSourceType.CustomIcon:
        // Custom references are appended as stored, and the whole URL is HTML-encoded in
        // BuildImage.
        return BuildImage(basePath + "api/icons/custom/" + ref_, size, extraClass);
      case IconSourceType.MermaidIcon:
        return BuildImage(basePath + "api/icons/mermaid/" + StripPrefix(ref_, MermaidPrefix), size, extraClass);
      default:
        // Any other enum value gets the same fallback as a blank reference.
        return fallbackCube
          ? "<i class=\"far fa-fw fa-cube" + WebUtility.HtmlEncode(extraClass) + "\"></i>"
          : string.Empty;
    }
  }

  /// <summary>
  /// Guard against placeholders accidentally baked into a reference by C# interpolation.
  /// </summary>
  private static bool IsUsableReference(IconSourceType iconSource, string reference)
  {
    // Font Awesome references may contain only letters, digits, spaces, underscores and hyphens;
    // other sources are rejected only when they contain "{{".
    if (iconSource == IconSourceType.FontAwesome)
    {
      return FontAwesomeClasses.IsMatch(reference);
    }
    return !reference.Contains("{{", StringComparison.Ordinal);
  }

  private static readonly Regex FontAwesomeStylePrefix = new Regex(@"^fa[srlbt]\s", RegexOptions.Compiled);
  private static readonly Regex FontAwesomeClasses = new Regex(@"^[A-Za-z0-9 _-]+$", RegexOptions.Compiled);

  /// <summary>
  /// Resolve a stored Azure icon reference (possibly carrying the <c>icons/azure/</c> prefix)
  /// into the matching <c>api/icons/...</c> URL.
  /// </summary>
  public static string AzureIconPath(string reference)
  {
    // For example, "icons/azure/web/app.svg" becomes
    // "api/icons/azure/file?reference=web%2Fapp.svg"; the prefix match ignores case.
    return "api/icons/azure/file?reference=" + Uri.EscapeDataString(StripPrefix(reference.Trim(), AzurePrefix));
  }

  private static string StripPrefix(string reference, string prefix)
  {
    return reference.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
      ? reference.Substring(prefix.Length)
      : reference;
  }

  private static string BuildImage(string url, int size, string extraClass)
  {
    // The class attribute is left out when there is no extra class. Size fills both the width and
    // height attributes and the inline style, so 20 gives width="20" and width: 20px.
    string cls = string.IsNullOrEmpty(extraClass) ? string.Empty : " class=\"" + WebUtility.HtmlEncode(extraClass.Trim()) + "\"";
    return "<img src=\"" + WebUtility.HtmlEncode(url) + "\"" + cls
      + " width=\"" + size + "\" height=\"" + size + "\""
      + " style=\"width: " + size + "px; height: " + size + "px; object-fit: contain;\" alt=\"\" />";
  }
}
