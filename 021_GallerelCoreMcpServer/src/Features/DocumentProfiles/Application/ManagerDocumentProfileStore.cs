/*
 * Exposes document profiles through IDocumentProfileStore. Listing profiles is a direct EF Core
 * query on a fresh AppDbContext from the factory. Parts, composites and creation calls are
 * forwarded unchanged to the part, composite and article managers, so any validation or
 * persistence lives there. Article writes come from the ManagerArticleWriteStore base, which gets
 * the same ArticleManager instance.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

public sealed class ManagerDocumentProfileStore : ManagerArticleWriteStore, IDocumentProfileStore
{
    private readonly ArticleManager _articleManager;
    private readonly DocumentProfilePartManager _partManager;
    private readonly DocumentProfileCompositeManager _compositeManager;
    private readonly IDbContextFactory<AppDbContext> _factory;

    public ManagerDocumentProfileStore(
        ArticleManager articleManager,
        DocumentProfilePartManager partManager,
        DocumentProfileCompositeManager compositeManager,
        IDbContextFactory<AppDbContext> factory)
        : base(articleManager)
    {
        _articleManager = articleManager;
        _partManager = partManager;
        _compositeManager = compositeManager;
        _factory = factory;
    }

    public Article GetById(int articleId) => _articleManager.GetById(articleId);

    public async Task<IReadOnlyList<DocumentProfileSummaryDto>> ListProfilesAsync(
        string? search, CancellationToken ct)
    {
        var term = (search ?? string.Empty).Trim();
        // Each call creates its own context and disposes it when the method returns, so no tracked
        // state carries over between calls.
        await using var db = await _factory.CreateDbContextAsync(ct);
        var query = db.Articles
            .Where(a => a.ParentId == null && !a.IsDeleted && a.DocumentType == 3);
        // A null or whitespace-only search trims to an empty term, so the filter is skipped and
        // every profile is returned.
        if (term.Length > 0)
        {
            // A term such as "invoice" matches when it appears anywhere in either the title or the
            // slug.
            query = query.Where(a => a.Title.Contains(term) || a.Slug.Contains(term));
        }

        // Projection to the summary record happens in the query, so only id, title and slug are
        // read.
        return await query.OrderBy(a => a.Title)
            .Select(a => new DocumentProfileSummaryDto(a.ArticleId, a.Title, a.Slug))
            .ToListAsync(ct);
    }

    public List<DocumentProfilePart> GetParts(int profileId)
        => _partManager.GetByProfileId(profileId);

    public List<DocumentProfilePart> SaveParts(
        int profileId, List<DocumentProfilePartSaveItem> items, Guid correlationId)
        => _partManager.SaveParts(profileId, items, correlationId);

    public DocumentProfileComposite Compose(int articleId) => _compositeManager.Compose(articleId);

    public DocumentProfileComposite Preview(int articleId, int? targetProfileId)
        => _compositeManager.Preview(articleId, targetProfileId);

    public DocumentProfileComposite SaveComposite(
        int articleId, DocumentProfileCompositeSaveRequest request, Guid correlationId)
        => _compositeManager.SaveComposite(articleId, request, correlationId);

    public Article CreateDocumentProfile(
        Article profile, List<DocumentProfilePartSaveItem> items, Guid correlationId)
        => _articleManager.CreateDocumentProfile(profile, items, correlationId);

    public Article CreateArticleFromProfile(
        Article article, List<DocumentProfileContentPartSave> contentParts, Guid correlationId)
        => _articleManager.CreateFromProfile(article, contentParts, correlationId);
}
