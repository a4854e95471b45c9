/*
 * Serves read-only article and tag queries. Each public method checks and trims its input,
 * normalizes paging through PagingHelper, opens a short-lived context from the factory and
 * projects the matching rows into DTOs. Article queries keep only root articles (ParentId null)
 * that are active and not deleted. Tag links are matched through TagsInItems rows whose ItemType
 * equals ArticleItemType. Listing and title search go to ArticleCompiledQueries, using the
 * document-type variant when a type is given, while the lookups and the tag and metadata filters
 * build their LINQ here.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

internal sealed class ArticleService : IArticleService
{
    /// <summary>
    /// Each method creates and disposes its own context from this factory, so calls share no change
    /// tracker.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;
    /// <summary>
    /// Used in every tag join and subquery below. The metadata query in ListByCustomMetaDataAsync
    /// compares against the literal 4 instead.
    /// </summary>
    private const int ArticleItemType = 4; // TagsInItem.ItemType for Article

    public ArticleService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<ArticleDto>> ListAsync(int take, int skip, byte? documentType = null, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        // The compiled queries below receive no token and run synchronously through ToList, so
        // this is the last point where a cancelled request stops before querying.
        ct.ThrowIfCancellationRequested();

        if (documentType.HasValue)
        {
            // Use compiled query with static filter
            return ArticleCompiledQueries.ListPagedByDocumentType(db, documentType.Value, skip, take).ToList();
        }

        // No filter - use general compiled query
        return ArticleCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    public async Task<IReadOnlyList<ArticleDto>> SearchByTitleAsync(string term, int take, int skip, byte? documentType = null, CancellationToken ct = default)
    {
        // A blank term returns an empty list without opening a context. Other terms are trimmed,
        // so surrounding spaces take no part in the match.
        if (string.IsNullOrWhiteSpace(term)) return [];
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        if (documentType.HasValue)
        {
            // Use compiled query with static filters
            var typeFilter = documentType.Value;
            return ArticleCompiledQueries.SearchByTitleAndDocumentType(db, term, typeFilter, skip, take).ToList();
        }

        // No type filter - use general compiled query
        return ArticleCompiledQueries.SearchByTitle(db, term, skip, take).ToList();
    }

    public async Task<ArticleDetailDto?> GetByTitleAsync(string title, byte? documentType = null, CancellationToken ct = default)
    {
        // Null or whitespace titles give null at once; otherwise the trimmed title must match
        // exactly.
        if (string.IsNullOrWhiteSpace(title)) return null;
        title = title.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);
        var q = db.Articles
            .Where(a => a.ParentId == null && a.IsActive && !a.IsDeleted && a.Title == title);
        // The byte? argument is lifted to int? for this comparison. It is non-null here, so only
        // articles of that type remain.
        if (documentType is not null)
            q = q.Where(a => ((int)a.DocumentType) == documentType);

        // When several articles share the title, the highest DocumentType wins and the lowest
        // ArticleId breaks ties. For example, with types 1 and 3 matching, the type 3 article is
        // returned. Tag names come back in the same query through the TagsInItems join.
        var article = await q.OrderByDescending(a => a.DocumentType).ThenBy(a => a.ArticleId)
            .Select(a => new
            {
                a.ArticleId,
                a.Title,
                a.Content,
                a.ContentType,
                a.DocumentType,
                a.StartDate,
                a.EndDate,
                a.IsActive,
                a.Created,
                Tags = db.TagsInItems
                    .Where(tii => tii.ItemType == ArticleItemType && tii.ItemId == a.ArticleId)
                    .Join(db.Tags, tii => tii.TagId, t => t.TagId, (tii, t) => t.Name)
                    .ToList()
            })
            .FirstOrDefaultAsync(ct);

        // The anonymous projection is copied positionally, so the argument order must follow the
        // ArticleDetailDto constructor.
        return article is null
            ? null
            : new ArticleDetailDto(
                article.ArticleId,
                article.Title,
                article.Content,
                article.ContentType,
                article.DocumentType,
                article.StartDate,
                article.EndDate,
                article.IsActive,
                article.Created,
                article.Tags);
    }

    public async Task<ArticleDetailDto?> GetBySlugAsync(string slug, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug)) return null;
        slug = slug.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);
        // Uses the same root, active and not-deleted filter as the title lookup, but with no
        // document-type filter or ordering. It also carries Slug, GenerationSource and
        // GenerationKey.
        var article = await db.Articles
            .Where(a => a.ParentId == null && a.IsActive && !a.IsDeleted && a.Slug == slug)
            .Select(a => new
            {
                a.ArticleId,
                a.Title,
                a.Content,
                a.ContentType,
                a.DocumentType,
                a.StartDate,
                a.EndDate,
                a.IsActive,
                a.Created,
            a.Slug,
            a.GenerationSource,
            a.GenerationKey,
                Tags = db.TagsInItems
                    .Where(tii => tii.ItemType == ArticleItemType && tii.ItemId == a.ArticleId)
                    .Join(db.Tags, tii => tii.TagId, t => t.TagId, (tii, t) => t.Name)
                    .ToList()
            })
            .FirstOrDefaultAsync(ct);

        return article is null
            ? null
            : new ArticleDetailDto(
                article.ArticleId,
                article.Title,
                article.Content,
                article.ContentType,
                article.DocumentType,
                article.StartDate,
                article.EndDate,
                article.IsActive,
                article.Created,
                article.Tags,
                article.Slug,
                article.GenerationSource,
                article.GenerationKey);
    }

    public async Task<IReadOnlyList<TagDto>> ListTagsAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        
        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        // Ordering by TagId makes Skip and Take return consistent pages across calls.
        return await db.Tags
            .Where(t => t.IsActive && !t.IsDeleted)
            .OrderBy(t => t.TagId)
            .Skip(skip).Take(take)
            .Select(t => new TagDto(t.TagId, t.Name, t.IsActive))
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<ArticleDto>> ListByTagAsync(int tagId, int take, int skip, byte? documentType = null, CancellationToken ct = default)
    {
        // Non-positive tag ids return an empty list without a database round trip.
        if (tagId <= 0) return [];
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        // The join keeps root, active, non-deleted articles that have a TagsInItems row for this
        // tag with the article item type, then projects back to the article alone.
        var q = db.Articles
            .Where(a => a.ParentId == null && a.IsActive && !a.IsDeleted)
            .Join(db.TagsInItems.Where(tii => tii.ItemType == ArticleItemType && tii.TagId == tagId),
                  a => a.ArticleId, tii => tii.ItemId, (a, tii) => a);

        if (documentType is not null)
            q = q.Where(a => (int)a.DocumentType == documentType);

        // The ordering matches GetByTitleAsync, so page boundaries stay deterministic.
        return await q
            .OrderByDescending(a => a.DocumentType).ThenBy(a => a.ArticleId)
            .Skip(skip).Take(take)
            .Select(a => new ArticleDto(a.ArticleId, a.Title, a.Content, a.ContentType, a.DocumentType, a.StartDate, a.EndDate, a.IsActive, a.Created))
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<ArticleDto>> ListByCustomMetaDataAsync(string customMetaDataName, string? valueContains, int take, int skip, byte? documentType = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(customMetaDataName)) return [];
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        // Joins item-metadata rows to their active, non-deleted definitions with the requested
        // name, then to the active root articles they reference. Each row keeps the article and
        // its metadata Value.
        var results = from cmdi in db.CustomMetaDataInItems
                      where cmdi.ItemType == 4 // 4 = Article in the polymorphic system (ItemType is 'int', not 'int?')
                      join cmd in db.CustomMetaData on cmdi.CustomMetaDataId equals cmd.CustomMetaDataId
                      where cmd.IsActive && !cmd.IsDeleted
                            && cmd.Name == customMetaDataName
                            && cmdi.ItemType == 4 // 4 = Article
                      join art in db.Articles on cmdi.ItemId equals art.ArticleId
                      where art.IsActive && !art.IsDeleted && art.ParentId == null
                      select new { Article = art, cmdi.Value };

        var filtered = results;

        if (!string.IsNullOrWhiteSpace(valueContains))
        {
            // Applied only for a non-blank fragment. Rows with a null Value are then dropped;
            // without a fragment they are kept.
            filtered = filtered.Where(x => x.Value != null && x.Value.Contains(valueContains));
        }

        if (documentType.HasValue)
        {
            filtered = filtered.Where(x => x.Article.DocumentType == documentType.Value);
        }

        // The newest articles by Created come first, and paging is applied after that ordering.
        return await filtered
            .OrderByDescending(x => x.Article.Created)
            .Skip(skip)
            .Take(take)
            .Select(x => new ArticleDto(x.Article.ArticleId, x.Article.Title, x.Article.Content, x.Article.ContentType, x.Article.DocumentType, x.Article.StartDate, x.Article.EndDate, x.Article.IsActive, x.Article.Created))
            .ToListAsync(ct);
    }
}
