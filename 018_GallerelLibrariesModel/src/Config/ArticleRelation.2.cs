namespace Gallerel.Libraries.Model.Config
{
    // One graph edge for the SDD-04 mermaid relationship preview. Carries the kind and
    // direction plus a light endpoint summary (mermaid only needs ids/titles). Composition
    // graphs fill ParentId relations; governance graphs fill the governance kinds. Both
    // orchestrators return the same shape.
    [System.Serializable]
    public class ArticleRelation
    {
        // The relationship kind. Composition is Parent/Child today; the governance kinds mirror
        // SDD-02 ArticleRelationKind. Declaring the composition kinds keeps one graph payload
        // shape for both the composition and governance inspectors.
        public ArticleRelationKind Kind { get; set; }

        // Whether the related article points at the inspected one (Inbound) or the inspected
        // article points at the related one (Outbound). Mermaid renders the arrow accordingly.
        public ArticleRelationDirection Direction { get; set; }

        /// <summary>
        /// Endpoint summary of the related article, not the inspected one.
        /// </summary>
        public int ArticleId { get; set; }

        public string Title { get; set; }

        // The related article's slug — the token the AI/context path (SDD-06) feeds the model:
        // resolving g:<slug> against the governed resource surface returns the same payload the
        // graph drew from. Blank only where the related row carries no governed slug.
        public string Slug { get; set; }

        public ArticleDocumentType DocumentType { get; set; }

        /// <summary>
        /// Lets the preview mark a relation whose related article is soft-deleted.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
