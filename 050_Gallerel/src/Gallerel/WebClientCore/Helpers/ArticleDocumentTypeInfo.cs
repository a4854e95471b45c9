/*
 * Maps each article document type to its singular and plural labels, its route segment and its
 * Font Awesome icon classes, with any unmatched value falling back to the Article wording. The int
 * overloads first turn a raw number into the enum through ToType, so that stored numeric values
 * reach the same switches.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Helpers;

public static class ArticleDocumentTypeInfo
{
    public static string DisplayName(ArticleDocumentType documentType) => documentType switch
    {
        ArticleDocumentType.Snippet => "Snippet",
        ArticleDocumentType.Template => "Template",
        ArticleDocumentType.DocumentProfile => "Document Profile",
        _ => "Article"
    };

    public static string PluralName(ArticleDocumentType documentType) => documentType switch
    {
        ArticleDocumentType.Snippet => "Snippets",
        ArticleDocumentType.Template => "Templates",
        ArticleDocumentType.DocumentProfile => "Document Profiles",
        _ => "Articles"
    };

    /// <summary>
    /// Unlike DisplayName, the DocumentProfile value has no space, which lets it serve as a route
    /// segment.
    /// </summary>
    public static string RouteName(ArticleDocumentType documentType) => documentType switch
    {
        ArticleDocumentType.Snippet => "Snippet",
        ArticleDocumentType.Template => "Template",
        ArticleDocumentType.DocumentProfile => "DocumentProfile",
        _ => "Article"
    };

    public static string IconClass(ArticleDocumentType documentType) => documentType switch
    {
        ArticleDocumentType.Snippet => "far fa-fw fa-block-quote",
        ArticleDocumentType.Template => "far fa-fw fa-book-blank",
        ArticleDocumentType.DocumentProfile => "far fa-fw fa-book-sparkles",
        _ => "far fa-fw fa-newspaper"
    };

    public static string DisplayName(int documentType) => DisplayName(ToType(documentType));

    public static string PluralName(int documentType) => PluralName(ToType(documentType));

    public static string IconClass(int documentType) => IconClass(ToType(documentType));

    /// <summary>
    /// The number is checked as a defined enum value after the byte cast. Undefined numbers become
    /// Article rather than reaching the switches as unnamed enum values.
    /// </summary>
    private static ArticleDocumentType ToType(int documentType)
        => Enum.IsDefined(typeof(ArticleDocumentType), (byte)documentType) ? (ArticleDocumentType)(byte)documentType : ArticleDocumentType.Article;
}
