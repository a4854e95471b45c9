/*
 * Declares the article persistence the write service needs: lookups by slug or id, title and slug
 * availability checks, slug generation, relation listing, and save, update, duplicate, delete and
 * restore calls that each take a correlation id.
 */
namespace Gallerel.Core.McpServer.Features.Articles.Application;

using Gallerel.Libraries.Model.Config;

/// <summary>Narrow article persistence used by the MCP write service (not the full article repository surface).</summary>
public interface IArticleWriteStore
{
    Article? GetBySlug(string slug);

    Article? GetByIdWithLinks(int articleId);

    bool IsTitleAvailable(string title, ArticleDocumentType documentType);

    bool IsSlugAvailable(string slug);

    string NewUniqueSlug(string baseSlug);

    string ResolveNewSlug(string? requestedSlug, string title);

    Article SaveWithAssignments(Article article, IReadOnlyList<int> customValueIds, Guid correlationId);

    /// <summary>
    /// storedDocumentProfileId is passed separately from the article itself.
    /// </summary>
    Article UpdateWithAssignments(
        Article article,
        int? storedDocumentProfileId,
        IReadOnlyList<int> customValueIds,
        Guid correlationId);

    Article Duplicate(int articleId, string title, Guid correlationId, ArticleDocumentType? targetDocumentType = null);

    void Delete(int articleId, Guid correlationId);

    void Restore(int articleId, Guid correlationId);

    List<ArticleRelation> GetRelations(int articleId);
}
