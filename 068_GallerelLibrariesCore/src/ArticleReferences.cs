/*
 * Lists the distinct snippet, article, image, file and custom icon references in article content
 * and marks the ones that appear only inside link definitions that nothing cites. References are
 * first gathered from the full text. If stripping unused definitions changes the text, they are
 * gathered again from the stripped text, and any reference missing there is flagged Unused.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public sealed record ArticleReference(ArticleReferenceKind Kind, string Token, bool Unused = false);

public static partial class ArticleReferenceTokens
{
	public static IReadOnlyList<ArticleReference> ExtractReferences(string content)
	{
		var references = ExtractDistinctReferences(content);
		var withoutUnusedDefinitions = RemoveUnusedLinkDefinitions(content);
		if (references.Count == 0 ||
			string.Equals(withoutUnusedDefinitions, content, StringComparison.Ordinal))
		{
			return references;
		}

		// Keys are compared without regard to case, matching the de-duplication in AddReferences,
		// so a token that differs only in case still counts as shown.
		var shown = ExtractDistinctReferences(withoutUnusedDefinitions)
			.Select(ReferenceKey)
			.ToHashSet(StringComparer.OrdinalIgnoreCase);
		return references
			.Select(reference => shown.Contains(ReferenceKey(reference)) ? reference : reference with { Unused = true })
			.ToList();
	}

	private static string ReferenceKey(ArticleReference reference) =>
		$"{reference.Kind}:{reference.Token}";

	private static string RemoveUnusedLinkDefinitions(string content)
	{
		if (string.IsNullOrEmpty(content) || !content.Contains("]:", StringComparison.Ordinal))
		{
			return content;
		}

		// A label's use is tested against text with every definition removed, so a definition
		// never counts as using itself; "[logo]: {ndi}/logo" is dropped unless "[logo]" appears
		// elsewhere.
		var definitionsRemoved = LinkDefinitionRegex.Replace(content, string.Empty);
		return LinkDefinitionRegex.Replace(content, match =>
		{
			var label = $"[{match.Groups["label"].Value.Trim()}]";
			return definitionsRemoved.Contains(label, StringComparison.OrdinalIgnoreCase)
				? match.Value
				: string.Empty;
		});
	}

	private static List<ArticleReference> ExtractDistinctReferences(string content)
	{
		var references = new List<ArticleReference>();
		if (string.IsNullOrWhiteSpace(content))
		{
			return references;
		}

		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// Kinds are added in a fixed order, so the result lists snippets first and icons last,
		// each kind in order of first appearance.
		AddReferences(references, seen, ArticleReferenceKind.Snippet, ArticleSnippetTokens.TokenRegex.Matches(content).Select(match => match.Groups[1].Value));
		AddReferences(references, seen, ArticleReferenceKind.Snippet, LegacySnippetTokenRegex.Matches(content).Select(match => match.Groups[1].Value));
		AddReferences(references, seen, ArticleReferenceKind.Article, NdaTokenRegex.Matches(content).Select(match => match.Groups[1].Value));
		AddReferences(references, seen, ArticleReferenceKind.Image, NdiTokenRegex.Matches(content).Select(match => match.Groups[1].Value));
		AddReferences(references, seen, ArticleReferenceKind.File, NdfTokenRegex.Matches(content).Select(match => match.Groups[1].Value));
		// Only custom icons become references; font, azure and mermaid icons are parsed and then
		// dropped here.
		AddReferences(references, seen, ArticleReferenceKind.Icon,
			NdxTokenRegex.Matches(content)
				.Select(match => ParseNdxToken(match))
				.Where(icon => icon is not null && icon.Source == IconSourceType.Custom)
				.Select(icon => icon!.Reference));
		return references;
	}

	private static void AddReferences(
		List<ArticleReference> references,
		HashSet<string> seen,
		ArticleReferenceKind kind,
		IEnumerable<string> tokens)
	{
		foreach (var raw in tokens)
		{
			var token = raw.Trim();
			// Duplicates are keyed by kind plus the trimmed token, ignoring case, so "Logo" and
			// "logo" as images count once, while the same text as an image and as a file counts
			// twice.
			if (token.Length == 0 || !seen.Add($"{kind}:{token}"))
			{
				continue;
			}
			references.Add(new ArticleReference(kind, token, false));
		}
	}
}
