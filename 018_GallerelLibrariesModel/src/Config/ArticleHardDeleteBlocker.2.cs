namespace Gallerel.Libraries.Model.Config
{
    // One reason the guarded hard-delete endpoint refuses to remove an article:
    // a live (non-deleted) reference found by the inbound inspector. Reason is a
    // free-form label (constants, not enforced) so the orchestrator can grow new
    // checks without schema changes.
    [System.Serializable]
    public class ArticleHardDeleteBlocker
    {
        /// <summary>
        /// Identifies the article named in this blocker. Title and DocumentType come along so the
        /// refusal can be shown without another lookup.
        /// </summary>
        public int ArticleId { get; set; }

        public string Title { get; set; }

        public ArticleDocumentType DocumentType { get; set; }

        public string Reason { get; set; }
    }
}
