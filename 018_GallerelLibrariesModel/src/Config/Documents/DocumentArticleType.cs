namespace Gallerel.Libraries.Model.Config.Documents;

/// <summary>
/// The ArticleDocumentType values as ints, for views that carry the document type as an int.
/// </summary>
public static class DocumentArticleType
{
    public const int ArticleDocumentType = (int)global::Gallerel.Libraries.Model.Config.ArticleDocumentType.Article;
    public const int TemplateDocumentType = (int)global::Gallerel.Libraries.Model.Config.ArticleDocumentType.Template;
    public const int DocumentProfileDocumentType = (int)global::Gallerel.Libraries.Model.Config.ArticleDocumentType.DocumentProfile;
}
