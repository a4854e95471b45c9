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
        // 068's GeneratedDocumentManager writes Articles and Snippets only: a generated Building Block is a Snippet, an
        // Integration article (BizTalkIntegration, last for the names) an Article. The view's Menu listing is the
        // Document Profiles list (ArticlesPartial: a row adds an Article with ?profileId).
        BuildingBlock = Snippet,
        Menu = DocumentProfile,
        ExampleArticle = Knowledge,
        Standard = Article,
        ProcedureArticle = Document,
        BizTalkError = 9,
        Text = 11,
        Repository = 12,
        DynamicArticle = 13,
        ContentPart = 14,
        ArticleTemplate = Template,
        BizTalkIntegration = Article
    }
}
