/*
 * Rewrites shorthand tokens in article text into links and inline icon markup under a URL base
 * supplied by the caller. Image and file tokens become shared-asset download paths, and article
 * tokens become lookups by id or by slug. Icon tokens are parsed by ParseNdxToken before their
 * markup is built. ResolveAll chains the four passes, and each pass works on the previous pass's
 * output; ParseNdxToken is also used on its own when references are listed.
 */
using Gallerel.Libraries.Model.Config.Types;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

public static partial class ArticleReferenceTokens
{
	/// <summary>
	/// Convert <c>{ndi}/&lt;id|name&gt;</c> tokens to absolute SharedAssets paths.
	/// </summary>
	public static string ResolveNdiTokens(string? content, string? urlBase = "") =>
		ResolveSharedAssetTokens(NdiTokenRegex, content, urlBase);

	/// <summary>
	/// Convert <c>{ndf}/&lt;id|name&gt;</c> tokens to absolute SharedAssets paths.
	/// </summary>
	public static string ResolveNdfTokens(string? content, string? urlBase = "") =>
		ResolveSharedAssetTokens(NdfTokenRegex, content, urlBase);

	/// <summary>
	/// Convert <c>{nda}/&lt;id|slug&gt;</c> tokens to absolute Article REST paths.
	/// </summary>
	public static string ResolveNdaTokens(string? content, string? urlBase = "")
	{
		if (string.IsNullOrEmpty(content))
		{
			return content!;
		}

		var trimmedBase = TrimBase(urlBase);
		return NdaTokenRegex.Replace(content!, match =>
		{
			var reference = match.Groups[1].Value;
			// A reference that parses as an int, such as "42", goes to the id route; anything
			// else, such as "setup-guide", is treated as a slug.
			return int.TryParse(reference, out _)
				? $"{trimmedBase}/Repository/Article/{reference}"
				: $"{trimmedBase}/Repository/ArticleBySlug?slug={reference}";
		});
	}

	/// <summary>
	/// Convert <c>{ndx}/&lt;fa|azure&gt;/&lt;reference&gt;[m]</c> icon tokens to inline icon HTML.
	/// </summary>
	public static string ResolveNdxTokens(string? content, string? urlBase = "")
	{
		if (string.IsNullOrEmpty(content))
		{
			return content!;
		}

		var basePath = TrimBase(urlBase);
		return NdxTokenRegex.Replace(content!, match =>
		{
			// Trailing punctuation is split off only when there is no size suffix, because a
			// bracketed size already marks where the reference ends; the split text is added back
			// after the markup.
			var trailing = match.Groups[3].Success ? string.Empty : TrailingPunctuation(match.Groups[2].Value);
			var icon = ParseNdxToken(match, trailing.Length);
			if (icon is null)
			{
				return match.Value;
			}

			// Font Awesome icons with a size get a size class from FontAwesomeSizeClasses; all
			// other icons keep the plain class and rely on the numeric size.
			var cssClass = icon.Source == IconSourceType.FontAwesome && icon.SizeName is not null
				? $"ndx-icon {FontAwesomeSizeClasses[icon.SizeName]}"
				: IconCssClass;
			return ComponentTypeIconHtml.Build(icon.Source, icon.Reference, basePath, icon.Size, cssClass) + trailing;
		});
	}

	public static ArticleIconReference? ParseNdxToken(Match match)
	{
		return ParseNdxToken(match, match is null || match.Groups[3].Success ? 0 : TrailingPunctuation(match.Groups[2].Value).Length);
	}

	private static ArticleIconReference? ParseNdxToken(Match? match, int trailingLength)
	{
		if (match is null || !match.Success)
		{
			return null;
		}

		var sourceToken = match.Groups[1].Value;
		var reference = match.Groups[2].Value;
		// With a trailing length of zero, "..^0" keeps the whole reference.
		reference = reference[..^trailingLength];
		if (sourceToken == IconSourceAzure || sourceToken == IconSourceMermaid)
		{
			// Azure and mermaid paths are unescaped before validation, so an escaped ".." segment
			// is rejected just like a literal one.
			reference = DecodeIconPath(reference);
		}

		if (string.IsNullOrEmpty(reference) ||
			reference.Split('/').Any(segment => segment.Length == 0 || segment == "." || segment == ".."))
		{
			return null;
		}

		var sizeName = match.Groups[3].Success ? match.Groups[3].Value : null;
		var size = sizeName is null ? 20 : IconSizes[sizeName];

		switch (sourceToken)
		{
			case IconSourceFontAwesome:
				// Path segments become class names separated by spaces, so "solid/house" becomes
				// "solid house".
				return new ArticleIconReference(IconSourceType.FontAwesome, reference.Replace('/', ' '), sizeName!, size);
			case IconSourceAzure:
				return new ArticleIconReference(IconSourceType.AzureIcons, reference, sizeName!, size);
			case IconSourceMermaid:
				return new ArticleIconReference(IconSourceType.MermaidIcon, reference, sizeName!, size);
			case IconSourceCustom:
				// Custom references must be positive integers; "0" or "abc" yields null.
				return int.TryParse(reference, out var id) && id > 0
					? new ArticleIconReference(IconSourceType.Custom, reference, sizeName!, size)
					: null;
			default:
				return null;
		}
	}

	private static string TrailingPunctuation(string reference)
	{
		var end = reference.Length;
		// Closing parentheses are stripped only while they outnumber opening ones, so
		// "{ndx}/fa/solid/house)." yields the trailing text ")." while a balanced "(x)" stays in
		// the reference.
		var openParens = reference.Count(character => character == '(');
		var closeParens = reference.Count(character => character == ')');
		while (end > 0)
		{
			var character = reference[end - 1];
			if (character is '.' or '/')
			{
				end--;
				continue;
			}

			if (character == ')' && closeParens > openParens)
			{
				end--;
				closeParens--;
				continue;
			}

			break;
		}

		return reference[end..];
	}

	private static string DecodeIconPath(string reference) =>
		Uri.UnescapeDataString(reference);

	public static string ResolveAll(string? content, string? urlBase = "")
	{
		return ResolveNdxTokens(
			ResolveNdaTokens(
				ResolveNdfTokens(
					ResolveNdiTokens(content, urlBase),
					urlBase),
				urlBase),
			urlBase);
	}

	private static string ResolveSharedAssetTokens(Regex regex, string? content, string? urlBase)
	{
		if (string.IsNullOrEmpty(content))
		{
			return content!;
		}

		var trimmedBase = TrimBase(urlBase);
		return regex.Replace(content!, match =>
		{
			var reference = match.Groups[1].Value;
			return int.TryParse(reference, out _)
				? $"{trimmedBase}/api/SharedAssets/{reference}/File"
				: $"{trimmedBase}/api/SharedAssets/name/{reference}/File";
		});
	}

	/// <summary>
	/// Trailing slashes are dropped so that joined paths have a single slash: "/kb/" gives
	/// "/kb/api/SharedAssets/...", and null gives a root-relative path.
	/// </summary>
	private static string TrimBase(string? urlBase) =>
		(urlBase ?? string.Empty).TrimEnd('/');
}
