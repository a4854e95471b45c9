/*
 * Serves read-only article and tag lookups for top-level rows (ParentId null) that are active and
 * not deleted, projecting them into DTOs. Each method opens its own context from the factory and
 * disposes it before returning, so calls share no state beyond the factory. The paged list and
 * title search run through ArticleCompiledQueries, while the detail lookups, tag list, tag filter
 * and metadata filter build their LINQ inline. Paging arguments pass through
 * PagingHelper.Normalize before any query runs.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// Default implementation of <see cref="IArticleService"/>. Reads
/// articles via EF Core, scoped to active, non-deleted rows.
/// </summary>
internal sealed class ArticleService : IArticleService
{
    /// <summary>
    /// A factory rather than a single context, so each call gets a fresh context scoped by its
    /// await using and concurrent calls never share one.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    public ArticleService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<ArticleDto>> ListAsync(
        int take, int skip, byte? documentType = null,
        CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        // The context lives only for this call; results are copied into a collection before it is
        // disposed.
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The compiled queries below take no token, so this check is the last point where a
        // cancelled request stops before the query runs.
        ct.ThrowIfCancellationRequested();

        // A null documentType means every type; any value switches to the filtered compiled query.
        if (documentType is byte dt)
            return [.. ArticleCompiledQueries.ListPagedByDocumentType(
                db, dt, skip, take)];

        // The spread enumerates the compiled query while the context is still open and returns the
        // rows as a collection.
        return [.. ArticleCompiledQueries.ListPaged(
            db, skip, take)];
    }

    public async Task<IReadOnlyList<ArticleDto>> SearchByTitleAsync(
        string term, int take, int skip, byte? documentType = null,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace-only terms return an empty list without opening a context.
        if (string.IsNullOrWhiteSpace(term))
            return [];

        // Leading and trailing whitespace is removed, so the compiled query receives " guide " as
        // "guide".
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        if (documentType is byte dt)
            return [.. ArticleCompiledQueries.SearchByTitleAndDocumentType(
                db, term, dt, skip, take)];

        return [.. ArticleCompiledQueries.SearchByTitle(
            db, term, skip, take)];
    }

    /// <summary>
    /// Matches the title exactly, not by substring. When several rows share a title, the lowest
    /// DocumentType wins, then the lowest ArticleId: "Intro" rows with (type 2, id 10) and (type 1,
    /// id 40) return id 40.
    /// </summary>
    public async Task<ArticleDetailDto?> GetByTitleAsync(
        string title, byte? documentType = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(title))
            return null;
        title = title.Trim();

        // This method makes no explicit cancellation check; the token is passed to context
        // creation and FirstOrDefaultAsync.
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The anonymous projection lets the database build the tag-name list from active tag links
        // only; the conditional then maps the row to ArticleDetailDto, or yields null when nothing
        // matched.
        return await db.Articles
            .Where(a =>
                a.ParentId == null &&
                a.IsActive &&
                !a.IsDeleted &&
                a.Title == title &&
                (documentType == null ||
                    (int?)a.DocumentType == (int?)documentType))

            .OrderBy(a => a.DocumentType).ThenBy(a => a.ArticleId)
            .Select(a => new
            {
                a.ArticleId, a.Title, a.Slug, a.Content, a.ContentType,
                a.DocumentType, a.StartDate, a.EndDate, a.ReviewDate,
                a.IsActive, a.Created,
                a.GenerationSource, a.GenerationKey,
                Tags = a.ArticleTagsInArticles
                    .Where(ata => ata.IsActive)
                    .Select(ata => ata.ArticleTag.Name)
                    .ToList(),
            })
            .FirstOrDefaultAsync(ct) is { } r
                ? new ArticleDetailDto(
                    r.ArticleId, r.Title, r.Content, r.ContentType,
                    r.DocumentType, r.StartDate, r.EndDate, r.ReviewDate,
                    r.IsActive, r.Created, r.Tags, r.Slug,
                    r.GenerationSource, r.GenerationKey)
                : null;
    }

    /// <summary>
    /// Looks up by trimmed slug with no documentType filter. A blank slug returns null without
    /// touching the database.
    /// </summary>
    public async Task<ArticleDetailDto?> GetBySlugAsync(
        string slug, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
            return null;
        slug = slug.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Articles
            .Where(a =>
                a.ParentId == null &&
                a.IsActive &&
                !a.IsDeleted &&
                a.Slug == slug)

            .Select(a => new
            {
                a.ArticleId, a.Title, a.Slug, a.Content, a.ContentType,
                a.DocumentType, a.StartDate, a.EndDate, a.ReviewDate,
                a.IsActive, a.Created,
                a.GenerationSource, a.GenerationKey,
                Tags = a.ArticleTagsInArticles
                    .Where(ata => ata.IsActive)
                    .Select(ata => ata.ArticleTag.Name)
                    .ToList(),
            })
            .FirstOrDefaultAsync(ct) is { } r
                ? new ArticleDetailDto(
                    r.ArticleId, r.Title, r.Content, r.ContentType,
                    r.DocumentType, r.StartDate, r.EndDate, r.ReviewDate,
                    r.IsActive, r.Created, r.Tags, r.Slug,
                    r.GenerationSource, r.GenerationKey)
                : null;
    }

    /// <summary>
    /// Ordering by ArticleTagId gives Skip/Take a fixed sequence. Because of the filter, every
    /// returned DTO has IsActive true.
    /// </summary>
    public async Task<IReadOnlyList<ArticleTagDto>> ListTagsAsync(
        int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return await db.ArticleTags
            .Where(t => t.IsActive && !t.IsDeleted)
            .OrderBy(t => t.ArticleTagId)
            .Skip(skip).Take(take)
            .Select(t => new ArticleTagDto(t.ArticleTagId, t.Name, t.IsActive))

            .ToListAsync(ct);
    }

    /// <summary>
    /// An article qualifies only through an active link to tagId; an inactive link is ignored. An
    /// unknown tagId yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<ArticleDto>> ListByTagAsync(
        int tagId, int take, int skip, byte? documentType = null,
        CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return await db.Articles
            .Where(a => a.ParentId == null &&
                        a.IsActive && !a.IsDeleted &&
                        a.ArticleTagsInArticles.Any(ata =>
                            ata.IsActive && ata.ArticleTagId == tagId) &&
                        (documentType == null ||
                            (int?)a.DocumentType == (int?)documentType))

            .OrderBy(a => a.DocumentType).ThenBy(a => a.ArticleId)
            .Skip(skip).Take(take)
            .Select(a => new ArticleDto(
                a.ArticleId, a.Title, a.ContentType,
                a.DocumentType, a.StartDate, a.EndDate, a.ReviewDate,
                a.IsActive, a.Created,
                null,
                a.GenerationSource, a.GenerationKey))

            .ToListAsync(ct);
    }

    /// <summary>
    /// Starts from the metadata table: the key must equal customMetaDataName exactly and the value
    /// must contain valueContains. One DTO is produced per matching metadata row, so an article
    /// with two matching rows appears twice.
    /// </summary>
    public async Task<IReadOnlyList<ArticleDto>> ListByCustomMetaDataAsync(
        string customMetaDataName, string valueContains,
        int take, int skip, byte? documentType = null,
        CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return await db.ArticleMetaData
            .Where(m => m.ArticleMetaDataKey == customMetaDataName &&
                        m.ArticleMetaDataValue.Contains(valueContains) &&
                        m.Article.IsActive &&
                        !m.Article.IsDeleted &&
                        m.Article.ParentId == null &&
                        (documentType == null ||
                            (int?)m.Article.DocumentType == (int?)documentType))

            .OrderBy(m => m.Article.DocumentType)
            .ThenBy(m => m.ArticleId)
            .Skip(skip).Take(take)
            .Select(m => new ArticleDto(
                m.Article.ArticleId, m.Article.Title,
                m.Article.ContentType, m.Article.DocumentType,
                m.Article.StartDate, m.Article.EndDate, m.Article.ReviewDate,
                m.Article.IsActive, m.Article.Created,
                null,
                m.Article.GenerationSource, m.Article.GenerationKey))

            .ToListAsync(ct);
    }
}
