namespace Gallerel.Libraries.Model.Config
{
    // One article's inbound-usage count — the totals the Articles query endpoint
    // attaches for a small set of named article ids, so the view can gate a Permanent
    // Destroy without loading the whole corpus to count relationship endpoints.
    [System.Serializable]
    public class ArticleUsageCount
    {
        public int ArticleId { get; set; }

        /// <summary>
        /// Zero means no inbound references were counted for this article.
        /// </summary>
        public int UsageCount { get; set; }
    }
}
