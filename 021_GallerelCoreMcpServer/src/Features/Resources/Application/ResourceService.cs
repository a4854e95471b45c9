/*
 * Serves paged, read-only lookups of resources as ResourceDto rows. Each call opens its own
 * short-lived AppDbContext from the factory and disposes it before returning. Listing, name search
 * and single-name lookup use precompiled queries from ResourceCompiledQueries, while the category
 * and application listings build LINQ joins inline. Text inputs are trimmed and paging values pass
 * through PagingHelper.Normalize before any database work, and blank text returns an empty list or
 * null without opening a context.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Core.McpServer.Features.Resources.Application;

internal sealed class ResourceService : IResourceService
{
    /// <summary>
    /// A factory instead of one context, so every call gets a fresh context and no tracking state
    /// carries over between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public ResourceService(IDbContextFactory<AppDbContext> factory)
    {
        _dbFactory = factory;
    }

    public async Task<IReadOnlyList<ResourceDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        // The normalized values overwrite the parameters, so the query below only sees the range
        // PagingHelper allows.
        var (t, s) = PagingHelper.Normalize(take, skip); take = t; skip = s;

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // The compiled query is not given the token, so cancellation is checked once here, after
        // the context exists.
        ct.ThrowIfCancellationRequested();
        // ToList materializes the rows while the context is still open; returning the lazy
        // sequence would enumerate after disposal.
        var rows = ResourceCompiledQueries.ListPaged(db, skip, take).ToList();
        return rows;
    }

    public async Task<IReadOnlyList<ResourceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term))
            return Array.Empty<ResourceDto>();

        // Trimming makes "  lamp " search the same as "lamp".
        term = term.Trim();
        var (takeNorm, skipNorm) = PagingHelper.Normalize(take, skip);
        take = takeNorm; skip = skipNorm;

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        var rows = ResourceCompiledQueries.SearchByName(db, term, skip, take).ToList();
        return rows;
    }

    public async Task<ResourceDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        name = name.Trim();
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Here the token only reaches context creation; the lookup itself takes none.
        var dto = ResourceCompiledQueries.GetByName(db, name);
        return dto;
    }

    public async Task<IReadOnlyList<ResourceDto>> ListByCategoryAsync(string categoryName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return Array.Empty<ResourceDto>();

        categoryName = categoryName.Trim();
        var (takeNorm, skipNorm) = PagingHelper.Normalize(take, skip);
        take = takeNorm; skip = skipNorm;

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        // The inner join drops resources whose CategoryId has no matching category. A null
        // IsDeleted counts as live, and both the resource and its category must be live. Ordering
        // by ResourceId before Skip and Take keeps pages stable: skip 20, take 10 returns the 21st
        // to 30th matches by id.
        var rows = await db.Resources
            .Join(db.Categories,
                r => r.CategoryId,
                c => c.CategoryId,
                (r, c) => new { r, c })
            .Where(x => x.c.Name == categoryName
                     && (x.r.IsDeleted == null || x.r.IsDeleted == false)
                     && (x.c.IsDeleted == null || x.c.IsDeleted == false))
            .OrderBy(x => x.r.ResourceId)
            .Select(x => new ResourceDto(
                x.r.ResourceId, x.r.Name, x.r.Description, x.r.StatusCode, x.r.Created))
            .Skip(skip).Take(take)
            .ToListAsync(ct);

        return rows;
    }

    public async Task<IReadOnlyList<ResourceDto>> ListByApplicationAsync(string applicationName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
            return Array.Empty<ResourceDto>();

        applicationName = applicationName.Trim();
        var (takeNorm, skipNorm) = PagingHelper.Normalize(take, skip);
        take = takeNorm; skip = skipNorm;

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        // Same shape as the category listing, joined on ApplicationId, with both the resource and
        // its application required to be live.
        var rows = await db.Resources
            .Join(db.Applications,
                r => r.ApplicationId,
                a => a.ApplicationId,
                (r, a) => new { r, a })
            .Where(x => x.a.Name == applicationName
                     && (x.r.IsDeleted == null || x.r.IsDeleted == false)
                     && (x.a.IsDeleted == null || x.a.IsDeleted == false))
            .OrderBy(x => x.r.ResourceId)
            .Select(x => new ResourceDto(
                x.r.ResourceId, x.r.Name, x.r.Description, x.r.StatusCode, x.r.Created))
            .Skip(skip).Take(take)
            .ToListAsync(ct);

        return rows;
    }
}
