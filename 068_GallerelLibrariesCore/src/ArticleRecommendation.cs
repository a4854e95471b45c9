using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// The caller's context, turned into match features: tag ids, names (such as tag names) and the
    /// generic words of its text.
    /// </summary>
    public sealed class RecommendationContextFeatures
    {
        private static readonly Regex WordRegex = new Regex(@"[\p{L}\p{Nd}]{3,}", RegexOptions.Compiled);

        /// <summary>Tiny English and Swedish stoplist; kept out of the generic pool.</summary>
        private static readonly HashSet<string> StopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "the", "and", "for", "with", "from", "that", "this", "are", "was", "were", "has", "have",
            "not", "but", "you", "your", "our", "its", "into", "onto", "over", "under", "about",
            "than", "then", "them", "they", "will", "can", "all", "any", "och", "att", "för", "med",
            "som", "den", "det", "ett", "till", "från", "eller", "inte", "kan", "ska", "har"
        };

        /// <summary>Tag ids; a candidate sharing one of them gets the tag weight.</summary>
        public HashSet<int> TagIds { get; } = [];

        /// <summary>Names, matched against a candidate's title and tag names.</summary>
        public HashSet<string> Names { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Generic words; each earns a unit match against a candidate's title words.</summary>
        public HashSet<string> Words { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Human-readable context lines the caller passed.</summary>
        public List<string> Summary { get; } = [];

        public RecommendationContextFeatures AddName(string name)
        {
            if (!string.IsNullOrWhiteSpace(name)) Names.Add(name.Trim());
            return this;
        }

        public RecommendationContextFeatures AddText(string text)
        {
            foreach (var word in Tokenize(text)) Words.Add(word);
            return this;
        }

        public RecommendationContextFeatures AddTags(IEnumerable<int?> tagIds)
        {
            foreach (var id in tagIds ?? Array.Empty<int?>()) if (id is int value) TagIds.Add(value);
            return this;
        }

        public static IEnumerable<string> Tokenize(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Array.Empty<string>();
            return WordRegex.Matches(text).Select(m => m.Value.ToLowerInvariant()).Where(w => !StopWords.Contains(w)).Distinct();
        }
    }

    /// <summary>
    /// One article, pre-read: the inputs the rule engine ranks, with its usage count and tags.
    /// </summary>
    public sealed class RecommendationCandidate
    {
        public int ArticleId { get; set; }
        public string Slug { get; set; }
        public string Title { get; set; }
        public ArticleDocumentType DocumentType { get; set; }
        public int UsageCount { get; set; }
        public DateTime Changed { get; set; }
        public List<Tag> Tags { get; set; } = [];
    }

    /// <summary>
    /// A ranked article recommendation with the human-readable reasons the score is made of.
    /// </summary>
    public sealed class ArticleRecommendation
    {
        public string Slug { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public ArticleDocumentType DocumentType { get; set; }
        public double Score { get; set; }
        public List<string> Reasons { get; set; } = [];
    }
}
