namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// The flavour of a <see cref="DocumentProfilePart"/>.
    /// </summary>
    public enum DocumentProfilePartKind : byte
    {
        /// <summary>Ordinary authored content lifted from a template part at export.</summary>
        Content = 0,

        /// <summary>An inclusion of a snippet document.</summary>
        Snippet = 1,

        /// <summary>A generated part.</summary>
        Generated = 2,
        Standard = Content,
        ContentPart = Content,
        ContentSnippet = Snippet,
        GeneratedContent = Generated,
        GeneratedSection = Generated,
        Container = 3,
        Section = 4,
    }
}
