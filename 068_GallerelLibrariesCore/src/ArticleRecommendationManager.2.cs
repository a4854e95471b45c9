using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Cheap writing-context features extracted from context that is already loaded:
/// no embeddings.
/// </summary>
public sealed class RecommendationContextFeatures
{
	private static readonly Regex WordRegex = new Regex(@"[\p{L}\p{Nd}]{3,}", RegexOptions.Compiled);

	// High-frequency words that carry no topical signal.
	private static readonly HashSet<string> StopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		"the", "and", "for", "with", "from", "that", "this", "are", "was", "were", "has", "have", "not", "but",
		"you", "your", "our", "its", "into", "onto", "over", "under", "about", "than", "then", "them", "they",
		"will", "can", "all", "any", "och", "att", "för", "med", "som", "den", "det", "ett", "till", "från",
		"eller", "inte", "kan", "ska", "har",
	};

	/// <summary>Tag ids already on the document (direct signal).</summary>
	public HashSet<int> TagIds { get; } = new HashSet<int>();

	/// <summary>Significant names — component, product, tool (direct signal).</summary>
	public HashSet<string> Names { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>Lowercased significant words (title matching).</summary>
	public HashSet<string> Words { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>Internal key=value features.</summary>
	public List<string> Summary { get; } = new List<string>();

	/// <summary>Contributes a naming convention or product/tool/system name.</summary>
	public RecommendationContextFeatures AddName(string name)
	{
		if (!string.IsNullOrWhiteSpace(name))
		{
			Names.Add(name.Trim());
		}

		return this;
	}

	/// <summary>Contributes significant words of free text (titles, headings).</summary>
	public RecommendationContextFeatures AddText(string text)
	{
		foreach (var word in Tokenize(text))
		{
			Words.Add(word);
		}

		return this;
	}

	/// <summary>Contributes resolved tag ids.</summary>
	public RecommendationContextFeatures AddTags(IEnumerable<int?> tagIds)
	{
		foreach (var id in tagIds ?? Array.Empty<int?>())
		{
			if (id.HasValue)
			{
				TagIds.Add(id.Value);
			}
		}

		return this;
	}

	/// <summary>Lowercased significant words of free text (the title-match vocabulary).</summary>
	public static IEnumerable<string> Tokenize(string text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return Array.Empty<string>();
		}

		return WordRegex.Matches(text)
			.Select(m => m.Value.ToLowerInvariant())
			.Where(w => !StopWords.Contains(w))
			.Distinct();
	}
}

/// <summary>
/// One candidate the ranker scores — a published Snippet or any shareable Article.
/// </summary>
public sealed class RecommendationCandidate
{
	public int ArticleId { get; set; }

	public string Slug { get; set; }

	public string Title { get; set; }

	public ArticleDocumentType DocumentType { get; set; }

	/// <summary>Include-token usage count (usage bias).</summary>
	public int UsageCount { get; set; }

	/// <summary>Last change (recency bias).</summary>
	public DateTime Changed { get; set; }

	public List<ArticleTag> Tags { get; set; } = new List<ArticleTag>();
}

/// <summary>
/// One ranked suggestion — still a candidate, never an automatic edit.
/// </summary>
public sealed class ArticleRecommendation
{
	public string Slug { get; set; } = string.Empty;

	public string Title { get; set; } = string.Empty;

	public ArticleDocumentType DocumentType { get; set; }

	/// <summary>Why it ranked — human-readable.</summary>
	public List<string> Reasons { get; set; } = new List<string>();

	public double Score { get; set; }
}

/// <summary>
/// Cheap recommendation / suggestion flow: matching uses only already-loaded
/// context — selected tags/names and significant words.
/// Never embeddings, never a model call.
/// </summary>
public class ArticleRecommendationManager : BaseManager
{
	public const int DefaultTake = 10;

	public const int MaxTake = 25;

	private const int RecentDays = 90;
	private readonly Articles articleContext;

	public ArticleRecommendationManager(string databaseConnectionString, string currentUser)
		: base(databaseConnectionString, currentUser)
	{
		this.articleContext = new Articles(databaseConnectionString, currentUser);
	}

	/// <summary>
	/// Gathers the candidates (active + not deleted, of the wanted
	/// document type, no versions) with their tags and usage counts, and ranks them.
	/// </summary>
	public List<ArticleRecommendation> Recommend(
		ArticleDocumentType documentType,
		RecommendationContextFeatures features,
		int? take = null)
	{
		var usage = this.articleContext.SelectUsageCounts().ToDictionary(u => u.ArticleId, u => u.UsageCount);

		var candidates = this.articleContext
			.SelectAll(
				false, -1, -1, string.Empty, string.Empty, null, null, documentType, false, null)
			.Where(a => a?.ArticleId != null && a.ParentId == null && !a.IsDeleted && a.IsActive)
			.Select(a => new RecommendationCandidate
			{
				ArticleId = a.ArticleId.Value,
				Slug = a.Slug,
				Title = a.Title,
				DocumentType = a.DocumentType,
				Tags = a.ArticleTags ?? new List<ArticleTag>(),
				UsageCount = usage.TryGetValue(a.ArticleId.Value, out var count) ? count : 0,
				Changed = a.Changed,
			})
			.ToList();

		return Rank(features, candidates, take);
	}

	/// <summary>
	/// Ranks candidates against the features: tag and name matches outrank
	/// title-word matches. Deterministic for fixed input; ties break by most used,
	/// then title.
	/// </summary>
	public static List<ArticleRecommendation> Rank(
		RecommendationContextFeatures features,
		IEnumerable<RecommendationCandidate> candidates,
		int? take = null)
	{
		ArgumentNullException.ThrowIfNull(features);

		var count = Math.Clamp(take ?? DefaultTake, 1, MaxTake);
		var recentCutoff = DateTime.UtcNow.AddDays(-RecentDays);
		var scored = new List<(ArticleRecommendation Reco, int Usage)>();

		foreach (var candidate in candidates ?? Array.Empty<RecommendationCandidate>())
		{
			if (candidate == null)
			{
				continue;
			}

			double score = 0;
			var reasons = new List<string>();
			var candidateTagNames = candidate.Tags.Where(t => !string.IsNullOrWhiteSpace(t?.Name)).Select(t => t.Name.Trim()).ToList();
			var title = candidate.Title ?? string.Empty;

			// Direct signal: a tag already on the document.
			foreach (var tag in candidate.Tags.Where(t => t?.ArticleTagId != null && features.TagIds.Contains(t.ArticleTagId.Value)))
			{
				score += 3;
				reasons.Add($"Shares tag '{tag.Name}'");
			}

			// Direct signal: a product/tool/system name in the title or the tags.
			foreach (var name in features.Names)
			{
				var inTitle = title.Contains(name, StringComparison.OrdinalIgnoreCase);
				var inTags = candidateTagNames.Any(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
				if (inTitle || inTags)
				{
					score += 2;
					reasons.Add($"Mentions '{name}'" + (inTags && !inTitle ? " as a tag" : string.Empty));
				}
			}

			// Topic signal: significant context words reappearing in the title.
			var titleWords = new HashSet<string>(RecommendationContextFeatures.Tokenize(title), StringComparer.OrdinalIgnoreCase);
			foreach (var word in features.Words.Where(titleWords.Contains).OrderBy(w => w, StringComparer.Ordinal))
			{
				score += 1;
				reasons.Add($"Title word '{word}'");
			}

			// Bias by usage and recency.
			if (candidate.UsageCount > 0)
			{
				score += Math.Min(candidate.UsageCount, 5) * 0.5;
				reasons.Add($"Used {candidate.UsageCount} time{(candidate.UsageCount == 1 ? string.Empty : "s")}");
			}

			if (candidate.Changed >= recentCutoff)
			{
				score += 1;
				reasons.Add("Changed within 90 days");
			}

			if (score <= 0)
			{
				continue;
			}

			scored.Add((new ArticleRecommendation
			{
				Slug = candidate.Slug ?? string.Empty,
				Title = title,
				DocumentType = candidate.DocumentType,
				Score = Math.Round(score, 1),
				Reasons = reasons,
			}, candidate.UsageCount));
		}

		return scored
			.OrderByDescending(r => r.Reco.Score)
			.ThenByDescending(r => r.Usage)
			.ThenBy(r => r.Reco.Title, StringComparer.OrdinalIgnoreCase)
			.Take(count)
			.Select(r => r.Reco)
			.ToList();
	}
}
