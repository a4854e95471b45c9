/*
 * Holds the shared vocabulary for article shorthand: the regular expressions that find icon,
 * image, file, article and legacy snippet tokens, the tables for icon sizes, and the record that
 * carries a parsed icon token.
 */
using Gallerel.Libraries.Model.Config.Types;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

public static partial class ArticleReferenceTokens
{
	public const string IconSourceFontAwesome = "fa";
	public const string IconSourceAzure = "azure";
	public const string IconSourceMermaid = "mermaid";
	public const string IconSourceCustom = "custom";
	public const string IconCssClass = "ndx-icon";

	/// <summary>
	/// Keyed by the same size names that the icon regex accepts, so ParseNdxToken can index it
	/// directly; a token without a size uses 20 instead.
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
	/// Group 1 is the source, group 2 is the reference path, which may contain '/' and percent
	/// escapes, and the optional group 3 is the bracketed size name.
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
	/// Matches a whole reference-style link definition line such as "[logo]: {ndi}/logo", indented
	/// by at most three spaces, including its line break.
	/// </summary>
	private static readonly Regex LinkDefinitionRegex = new(
		@"^ {0,3}\[(?<label>[^\]\r\n]+)\]:[ \t]*\S[^\n]*(?:\n|$)",
		RegexOptions.Multiline | RegexOptions.Compiled);
}

public sealed record ArticleIconReference(
	IconSourceType Source,
	string Reference,
	string SizeName,
	int Size);
