namespace Gallerel.Libraries.Model.Config
{
    // One article's live revision count.
    [System.Serializable]
    public class ArticleRevisionCount
    {
        /// <summary>
        /// Key for matching the count back to its article.
        /// </summary>
        public int ArticleId { get; set; }

        public int RevisionCount { get; set; }
    }
}
