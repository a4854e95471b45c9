using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Answers "before you create this, does an existing article already cover it?" from context the
    /// caller already has. Articles of one document type are ranked by a rule engine over shared
    /// tags, names, title words, usage count and recent change.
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
            articleContext = new Articles(databaseConnectionString, currentUser);
        }

        /// <summary>
        /// Ranks existing articles of the given document type for the caller's context. Part rows,
        /// soft-deleted and inactive rows are left out; usage counts ride along with each candidate.
        /// </summary>
        /// <param name="documentType">Which type's articles to rank</param>
        /// <param name="features">Context features the caller extracted</param>
        /// <param name="take">How many ranked hits to return (clamped to 1..25)</param>
        /// <returns>Ranked recommendations with reasons, best first</returns>
        public List<ArticleRecommendation> Recommend(ArticleDocumentType documentType, RecommendationContextFeatures features, int? take = null)
        {
            var usage = articleContext.SelectUsageCounts().ToDictionary(u => u.ArticleId, u => u.UsageCount);

            var candidates = articleContext
                .SelectAll(false, -1, -1, "", "", null, null, documentType, false, null, null, null, null)
                .Where(a => a?.ArticleId is not null && a.ParentId is null && !a.IsDeleted && a.IsActive)
                .Select(a => new RecommendationCandidate
                {
                    ArticleId = a.ArticleId.Value,
                    Slug = a.Slug,
                    Title = a.Title,
                    DocumentType = a.DocumentType,
                    Tags = a.Tags ?? [],
                    UsageCount = usage.TryGetValue(a.ArticleId.Value, out var count) ? count : 0,
                    Changed = a.Changed
                })
                .ToList();

            return Rank(features, candidates, take);
        }

        /// <summary>
        /// The rule engine itself, separated from the data access so ranking over a materialized
        /// candidate set is testable without a database.
        /// </summary>
        public static List<ArticleRecommendation> Rank(RecommendationContextFeatures features, IEnumerable<RecommendationCandidate> candidates, int? take = null)
        {
            ArgumentNullException.ThrowIfNull(features);

            var limit = Math.Clamp(take ?? DefaultTake, 1, MaxTake);
            var recentCutoff = DateTime.UtcNow.AddDays(-RecentDays);
            var scored = new List<(ArticleRecommendation Recommendation, int Usage)>();

            foreach (var candidate in candidates ?? Array.Empty<RecommendationCandidate>())
            {
                if (candidate is null) continue;

                double score = 0;
                var reasons = new List<string>();
                var tagNames = candidate.Tags.Where(t => !string.IsNullOrWhiteSpace(t?.Name)).Select(t => t.Name.Trim()).ToList();
                var title = candidate.Title ?? string.Empty;

                // (a) tags shared with the context carry the most weight.
                foreach (var tag in candidate.Tags.Where(t => t?.TagId is not null && features.TagIds.Contains(t.TagId.Value)))
                {
                    score += 3;
                    reasons.Add($"Shares tag '{tag.Name}'");
                }

                // (b) the caller's names, found in the title or among the tag names.
                foreach (var name in features.Names)
                {
                    var inTitle = title.Contains(name, StringComparison.OrdinalIgnoreCase);
                    var inTags = tagNames.Any(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));

                    if (inTitle || inTags)
                    {
                        score += 2;
                        reasons.Add($"Mentions '{name}'" + (inTags && !inTitle ? " as a tag" : string.Empty));
                    }
                }
                // (c) the context's own words that also appear in the title, at unit weight.
                var titleWords = RecommendationContextFeatures.Tokenize(title).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var word in features.Words.Where(titleWords.Contains).OrderBy(w => w, StringComparer.Ordinal))
                {
                    score += 1;
                    reasons.Add($"Title word '{word}'");
                }

                // (d) usage count: half a unit per use, capped at five uses.
                if (candidate.UsageCount > 0)
                {
                    score += Math.Min(candidate.UsageCount, 5) * 0.5;
                    reasons.Add($"Used {candidate.UsageCount} time{(candidate.UsageCount == 1 ? string.Empty : "s")}");
                }

                // (e) freshness: one unit for a recent change.
                if (candidate.Changed >= recentCutoff)
                {
                    score += 1;
                    reasons.Add($"Changed within {RecentDays} days");
                }

                if (score <= 0) continue;

                scored.Add((new ArticleRecommendation
                {
                    Slug = candidate.Slug ?? string.Empty,
                    Title = title,
                    DocumentType = candidate.DocumentType,
                    Score = Math.Round(score, 1),
                    Reasons = reasons
                }, candidate.UsageCount));
            }

            // Deterministic order: score, then usage, then title.
            return scored
                .OrderByDescending(r => r.Recommendation.Score)
                .ThenByDescending(r => r.Item2)
                .ThenBy(r => r.Recommendation.Title, StringComparer.OrdinalIgnoreCase)
                .Take(limit)
                .Select(r => r.Recommendation)
                .ToList();
        }
    }
}
