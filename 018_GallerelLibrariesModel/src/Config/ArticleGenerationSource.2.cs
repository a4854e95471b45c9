using System;

namespace Gallerel.Libraries.Model.Config
{
    // Canonical values for Article.GenerationSource. Empty means editorial content;
    // any non-empty value names a Gallerel-owned, shipped, system-locked artifact.
    public static class ArticleGenerationSource
    {
        public const string Gallerel = "Gallerel";

        public const string BizTalk = "BizTalk";

        /// <summary>
        /// Case-insensitive match on Gallerel only, so "gallerel" counts and BizTalk does not.
        /// </summary>
        public static bool IsShipped(string generationSource)
        {
            return string.Equals(generationSource, ArticleGenerationSource.Gallerel, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any non-blank value counts, including BizTalk. Null, empty and whitespace-only values
        /// mean editorial content.
        /// </summary>
        public static bool IsSystemOwned(string generationSource)
        {
            return !string.IsNullOrWhiteSpace(generationSource);
        }
    }
}
