namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Loads and saves articles for content replace.
/// </summary>
public interface IContentReplaceStore
{
    /// <summary>
    /// Loads the replaceable document of an article.
    /// </summary>
    ReplaceableDocument Load(int articleId);

    /// <summary>
    /// Saves the replaced texts of a document.
    /// </summary>
    void Save(ReplaceableDocument document, IReadOnlyDictionary<string, string> texts, Guid correlationId);

    /// <summary>
    /// Counts the articles that include a snippet article.
    /// </summary>
    int CountIncludedBy(int snippetArticleId);
}
