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
        HtmlSnippet = Snippet,
        Partial = Snippet,
        Standard = Article,
        Profile = DocumentProfile,
        KbArticle = Article,
        Manual = Document,
        ExampleArticle = Knowledge,
        ProcedureArticle = Document,
        BuildingBlock = 6,
        BizTalkIntegration = 7,
        All = Article, // the general listing, the Articles list (type 0: "the general article list", Views_Admin_Articles.cs)
        BizTalkError = 9,
        Menu = 10,
        Text = 11,
        Repository = 12,
        DynamicArticle = 13,
        ContentPart = 14,
        ArticleTemplate = Template
    }
}
