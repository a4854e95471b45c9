/*
 * Holds the records that shape a change-impact answer: one per dependent document, plus a header
 * for the changed document with totals. It also holds an adapter that resolves a slug and reads
 * impact entries from the article and impact managers.
 */
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

public record ChangeImpactEntryDto(
    int ArticleId,
    string Title,
    string Slug,
    byte DocumentType,
    int Depth,
    string Kind,
    bool Advisory,
    IReadOnlyList<string> Path);

public record ChangeImpactDto(
    int Id,
    string Slug,
    string Title,
    byte DocumentType,
    int Depth,
    int Total,
    int AdvisoryCount,
    IReadOnlyList<ChangeImpactEntryDto> Entries);

public sealed class ManagerChangeImpactSource : IChangeImpactSource
{
    private readonly ArticleManager _articles;
    private readonly ArticleImpactManager _impact;

    public ManagerChangeImpactSource(ArticleManager articles, ArticleImpactManager impact)
    {
        _articles = articles;
        _impact = impact;
    }

    public Gallerel.Libraries.Model.Config.Article? GetBySlug(string slug) => _articles.GetBySlug(slug);

    /// <summary>
    /// Depth is passed through as given; a null value is left to ArticleImpactManager to resolve.
    /// </summary>
    public List<ArticleImpactEntry> GetImpact(int articleId, int? depth) => _impact.GetImpact(articleId, depth);
}
