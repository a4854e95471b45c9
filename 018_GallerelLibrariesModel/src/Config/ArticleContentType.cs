namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// The authoring/render format of <see cref="Article.ContentHTML"/>.
    /// </summary>
    public enum ArticleContentType : byte
    {
        /// <summary>HTML source stored verbatim.</summary>
        HTML = 0,

        /// <summary>Markdown source.</summary>
        Markdown = 1,
        Html = HTML,
        PlainText = 2,
        Asciidoc = 3,
        MarkDown = Markdown
    }
}
