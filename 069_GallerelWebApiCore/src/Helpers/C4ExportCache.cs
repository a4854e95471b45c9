/*
 * Builds one cache key per export format and diagram id, and removes the keys for every cached
 * format when a diagram changes.
 */
using LazyCache;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// The cache keys for an exported diagram. One per diagram and format.
    /// </summary>
    public static class C4ExportCache
    {
        public const string KeyPrefix = "c4export:";

        public const int CacheSeconds = 60;

        /// <summary>
        /// Format "svg" with diagram 42 gives "c4export:svg:42".
        /// </summary>
        public static string Key(string format, int diagramId) => $"{KeyPrefix}{format}:{diagramId}";

        /// <summary>
        /// Drops a diagram's exports after anything that changed it, so edits show right away instead
        /// of waiting the cache out.
        /// </summary>
        public static void InvalidateForDiagram(IAppCache cache, int diagramId)
        {
            // Only the formats listed in CachedFormats are removed, so an export cached under any
            // other format name is not dropped here.
            foreach (var format in CachedFormats)
            {
                cache.Remove(Key(format, diagramId));
            }
        }

        private static readonly string[] CachedFormats = ["svg", "png"];
    }
}
