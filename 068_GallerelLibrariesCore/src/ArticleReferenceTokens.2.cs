/*
 * Finds and rewrites the short reference tokens embedded in article content: icon tokens ({ndx}),
 * image and file tokens ({ndi}, {ndf}), article links ({nda}) and snippet tokens.
 * ExtractReferences collects the distinct references by kind, while the Resolve methods replace
 * tokens with URLs or icon HTML, and ResolveAll chains them in the order image, file, article,
 * icon. Icon tokens go through ParseNdxToken on both paths, so extraction and rendering accept the
 * same tokens.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public sealed record ArticleIconReference(IconSourceType Source, string Reference, string SizeName, int Size);

public sealed record ArticleReference(ArticleReferenceKind Kind, string Token);

public static class ArticleReferenceTokens
{
  public const string IconSourceFontAwesome = "fa";
  public const string IconSourceAzure = "azure";
  public const string IconSourceMermaid = "mermaid";
  public const string IconSourceCustom = "custom";
  public const string IconCssClass = "ndx-icon";

  /// <summary>
  /// Pixel sizes for the optional [size] suffix; the keys match the regex alternatives, so lookups
  /// on a matched size name always succeed.
  /// </summary>
  private static readonly IReadOnlyDictionary<string, int> IconSizes =
    new Dictionary<string, int>(StringComparer.Ordinal)
    {
      ["xxs"] = 12,
      ["xs"] = 16,
      ["s"] = 24,
      ["m"] = 32,
      ["l"] = 48,
      ["xl"] = 64,
      ["xxl"] = 96
    };

  private static readonly IReadOnlyDictionary<string, string> FontAwesomeSizeClasses =
    new Dictionary<string, string>(StringComparer.Ordinal)
    {
      ["xxs"] = "fa-2xs",
      ["xs"] = "fa-xs",
      ["s"] = "fa-sm",
      ["m"] = "fa-lg",
      ["l"] = "fa-xl",
      ["xl"] = "fa-2xl",
      ["xxl"] = "fa-3x"
    };

  /// <summary>
  /// Group 1 is the source, group 2 the path and group 3 the optional size. The path class also
  /// allows '.', '/' and ')', so sentence punctuation right after a token is captured and trimmed
  /// later by TrailingPunctuation.
  /// </summary>
  public static readonly Regex NdxTokenRegex = new(
    @"\{ndx\}/(fa|azure|mermaid|custom)/([A-Za-z0-9_.%()+/-]+)(?:\[(xxs|xs|s|m|l|xl|xxl)\])?",
    RegexOptions.Compiled);

  public static readonly Regex NdiTokenRegex = new(
    @"\{ndi\}/([a-zA-Z0-9_-]+)",
    RegexOptions.Compiled);

  public static readonly Regex NdfTokenRegex = new(
    @"\{ndf\}/([a-zA-Z0-9_-]+)",
    RegexOptions.Compiled);

  public static readonly Regex NdaTokenRegex = new(
    @"\{nda\}/([a-zA-Z0-9_-]+)",
    RegexOptions.Compiled);

  public static readonly Regex LegacySnippetTokenRegex = new(
    @"\{\{\s*snippet\s*:\s*([^}\s:]+)\s*\}\}",
    RegexOptions.IgnoreCase | RegexOptions.Compiled);

  /// <summary>
  /// Returns an empty list for null or blank content; otherwise references are listed in scan
  /// order: snippets (new, then legacy syntax), articles, images, files, icons.
  /// </summary>
  public static IReadOnlyList<ArticleReference> ExtractReferences(string content)
  {
    var references = new List<ArticleReference>();
    if (string.IsNullOrWhiteSpace(content))
      return references;

    var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    AddReferences(references, seen, ArticleReferenceKind.Snippet, ArticleSnippetTokens.TokenRegex.Matches(content)
      .Select(match => match.Groups[1].Value));
    AddReferences(references, seen, ArticleReferenceKind.Snippet, LegacySnippetTokenRegex.Matches(content)
      .Select(match => match.Groups[1].Value));
    AddReferences(references, seen, ArticleReferenceKind.Article, NdaTokenRegex.Matches(content)
      .Select(match => match.Groups[1].Value));
    AddReferences(references, seen, ArticleReferenceKind.Image, NdiTokenRegex.Matches(content)
      .Select(match => match.Groups[1].Value));
    AddReferences(references, seen, ArticleReferenceKind.File, NdfTokenRegex.Matches(content)
      .Select(match => match.Groups[1].Value));
    // Only custom icons, which point at positive numeric content part ids, count as references;
    // other icon sources are not tracked.
    AddReferences(references, seen, ArticleReferenceKind.Icon, NdxTokenRegex.Matches(content)
      .Select(match => ParseNdxToken(match))
      .Where(icon => icon is { Source: IconSourceType.ContentPart })
      .Select(icon => icon.Reference));
    return references;
  }

  private static void AddReferences(List<ArticleReference> references, HashSet<string> seen,
    ArticleReferenceKind kind, IEnumerable<string> tokens)
  {
    foreach (var rawToken in tokens)
    {
      var token = rawToken.Trim();
      if (token.Length == 0)
        continue;
      // The key combines kind and trimmed token and is compared case-insensitively, so "Logo" and
      // "logo" as images count once, but the same token as image and as file counts twice.
      if (!seen.Add(kind + ":" + token))
        continue;
      references.Add(new ArticleReference(kind, token));
    }
  }

  public static string ResolveNdiTokens(string content, string urlBase = "")
  {
    return ResolveSharedAssetTokens(NdiTokenRegex, content, urlBase);
  }

  public static string ResolveNdfTokens(string content, string urlBase = "")
  {
    return ResolveSharedAssetTokens(NdfTokenRegex, content, urlBase);
  }

  public static string ResolveNdaTokens(string content, string urlBase = "")
  {
    if (string.IsNullOrEmpty(content))
      return content;

    var trimmedBase = TrimBase(urlBase);
    return NdaTokenRegex.Replace(content, match =>
    {
      var reference = match.Groups[1].Value;
      // A numeric reference such as "42" becomes /Repository/Article/42; anything else is passed
      // as a slug query.
      return int.TryParse(reference, out _)
        ? trimmedBase + "/Repository/Article/" + reference
        : trimmedBase + "/Repository/ArticleBySlug?slug=" + reference;
    });
  }

  public static string ResolveNdxTokens(string content, string urlBase = "")
  {
    if (string.IsNullOrEmpty(content))
      return content;

    var basePath = TrimBase(urlBase);
    return NdxTokenRegex.Replace(content, match =>
    {
      // With a size suffix the path ends before '[', so there is nothing to trim; otherwise
      // "{ndx}/fa/house." keeps "." as trailing text.
      var trailing = match.Groups[3].Success ? string.Empty : TrailingPunctuation(match.Groups[2].Value);
      var icon = ParseNdxToken(match, trailing.Length);
      // Tokens that fail to parse are left in the content unchanged.
      if (icon == null)
        return match.Value;

      var cssClass = icon.Source == IconSourceType.FontAwesome && icon.SizeName != null
        ? IconCssClass + " " + FontAwesomeSizeClasses[icon.SizeName]
        : IconCssClass;

      var html = ComponentTypeIconHtml.Build(icon.Source, icon.Reference, basePath, icon.Size, cssClass, false);
      // Trimmed punctuation goes back after the HTML so the sentence around the icon keeps its
      // period or closing parenthesis.
      return html + trailing;
    });
  }

  public static ArticleIconReference ParseNdxToken(Match match)
  {
    // A null match yields a trailing length of 0, and the private overload then returns null.
    return ParseNdxToken(match, trailingLength: match == null || match.Groups[3].Success ? 0 : TrailingPunctuation(match.Groups[2].Value).Length);
  }

  public static string ResolveAll(string content, string urlBase = "")
  {
    return ResolveNdxTokens(
      ResolveNdaTokens(
        ResolveNdfTokens(
          ResolveNdiTokens(content, urlBase),
          urlBase),
        urlBase),
      urlBase);
  }

  private static ArticleIconReference ParseNdxToken(Match match, int trailingLength)
  {
    if (match is not { Success: true })
      return null;

    var prefix = match.Groups[1].Value;
    var reference = match.Groups[2].Value;
    // The path is decoded before the segment check, so percent-encoded empty, "." or ".." segments
    // are rejected as well.
    reference = reference[..^trailingLength];
    if (prefix == "azure" || prefix == "mermaid")
      reference = DecodeIconPath(reference);
    if (string.IsNullOrEmpty(reference) || reference.Split('/').Any(segment => segment.Length == 0 || segment == "." || segment == ".."))
      return null;

    var sizeName = match.Groups[3].Success ? match.Groups[3].Value : null;
    // Without a size suffix the size is 20 and the size name stays null.
    var size = sizeName == null ? 20 : IconSizes[sizeName];

    switch (prefix)
    {
      case IconSourceFontAwesome:
        // Font Awesome paths turn slashes into spaces, so "solid/house" becomes "solid house".
        return new ArticleIconReference(IconSourceType.FontAwesome,
          reference.Replace('/', ' '), sizeName, size);
      case IconSourceAzure:
        return new ArticleIconReference(IconSourceType.CdnSource, reference, sizeName, size);
      case IconSourceMermaid:
        return new ArticleIconReference(IconSourceType.MermaidIcon, reference, sizeName, size);
      case IconSourceCustom:
        // Custom icons need a positive integer id; "0", "-3" or "abc" give null.
        return int.TryParse(reference, out var iconPartId) && iconPartId > 0
          ? new ArticleIconReference(IconSourceType.ContentPart, reference, sizeName, size)
          : null;
      default:
        return null;
    }
  }

  /// <summary>
  /// Strips trailing '.' and '/' characters, plus ')' only while closing parentheses outnumber
  /// opening ones: "arrow(x))." returns ")." and keeps the balanced "arrow(x)".
  /// </summary>
  private static string TrailingPunctuation(string reference)
  {
    var end = reference.Length;
    var opens = reference.Count(character => character == '(');
    var closes = reference.Count(character => character == ')');
    while (end > 0)
    {
      var character = reference[end - 1];
      if (character == '.' || character == '/')
      {
        end--;
        continue;
      }
      if (character == ')' && closes > opens)
      {
        end--;
        closes--;
        continue;
      }
      break;
    }
    return reference[end..];
  }

  private static string DecodeIconPath(string reference)
  {
    return Uri.UnescapeDataString(reference);
  }

  private static string ResolveSharedAssetTokens(Regex regex, string content, string urlBase)
  {
    if (string.IsNullOrEmpty(content))
      return content;

    var trimmedBase = TrimBase(urlBase);
    return regex.Replace(content, match =>
    {
      var reference = match.Groups[1].Value;
      // A numeric reference uses the id route; a name uses the /name/ route, both ending in /File.
      return int.TryParse(reference, out _)
        ? trimmedBase + "/api/SharedAssets/" + reference + "/File"
        : trimmedBase + "/api/SharedAssets/name/" + reference + "/File";
    });
  }

  private static string TrimBase(string urlBase)
  {
    // A null base becomes empty and trailing slashes are removed, so appending paths that start
    // with '/' never doubles the slash.
    return (urlBase ?? string.Empty).TrimEnd('/');
  }
}
