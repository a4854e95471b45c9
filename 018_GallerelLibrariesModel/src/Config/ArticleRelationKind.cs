namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Values are stored as bytes. Keep existing numbers when adding kinds.
    /// </summary>
    public enum ArticleRelationKind : byte
    {
        /// <summary>
        /// An articel adds n snippet.
        /// </summary>
        SnippetInclusion = 0,

        /// <summary>
        /// A profile uses a specific part.
        /// </summary>
        ProfilePartUsage = 1,

        /// <summary>
        /// A profile adds an articel.
        /// </summary>
        ProfileAssignment = 2,

        /// <summary>
        /// An article form a template.
        /// </summary>
        TemplateLineage = 3,

        /// <summary>
        /// An article form another artile. 
        /// </summary>
        CloneLineage = 4,
        Normal = 5,
        Excerpt = 6,
        ExcerptAll = 7,
        UsesSnippet = SnippetInclusion,
        UsesDocumentProfile = ProfileAssignment,
        Include = SnippetInclusion,
        SnippetPart = ProfilePartUsage,
        DocumentProfile = ProfileAssignment,
        Template = TemplateLineage,
        CloneSource = CloneLineage,
        ProfileElement = ProfileAssignment,
        DocumentedBy = 8,
    }
}
