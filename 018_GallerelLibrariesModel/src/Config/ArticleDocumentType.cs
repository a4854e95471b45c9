namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// What an Article is, orthogonal to <see cref="ArticleContentType"/> which says how the body is authored.
    /// </summary>
    public enum ArticleDocumentType : byte
    {
        /// <summary>The default kind, a long-form document.</summary>
        Article = 0,

        /// <summary>A reusable documentation snippet.</summary>
        Snippet = 1,

        /// <summary>A reusable documentation template.</summary>
        Template = 2,

        /// <summary>A documentation profile that composes templates and snippets.</summary>
        DocumentProfile = 3, Knowledge = 4, Document = 5,
        // The aliases stand in this order so that a value's name (ToString, as the MCP server's search shows it) stays
        // Article, Snippet, Template, DocumentProfile and Document: .NET picks among equal values by their sorted places.
        HtmlSnippet = Snippet,
        Partial = Snippet,
        Profile = DocumentProfile,
        KbArticle = Article,
        Manual = Document,
        All = Article, // the general listing, the Articles list (type 0: "the general article list", Views_Admin_Articles.cs)
        ExampleArticle = Knowledge,
        Standard = Article,
        ProcedureArticle = Document,
        BuildingBlock = 6,
        BizTalkIntegration = 7,
        BizTalkError = 9,
        Menu = 10,
        Text = 11,
        Repository = 12,
        DynamicArticle = 13,
        ContentPart = 14,
        ArticleTemplate = Template
    }
}
