/*
 * Reads categories through precompiled EF Core queries. Each call creates a short-lived DbContext
 * from the injected factory, so no context is kept between calls. Listing and search normalize
 * paging through PagingHelper. Search and name lookup trim their input and return at once on blank
 * text, without touching the database.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.Categories.Application;

internal sealed class CategoryService : ICategoryService
{
    private readonly IDbContextFactory<AppDbContext> factory;

    public CategoryService(IDbContextFactory<AppDbContext> factory)
    {
        this.factory = factory;
    }

    public async Task<IReadOnlyList<CategoryDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await this.factory.CreateDbContextAsync(ct);
        // The compiled query below is enumerated synchronously with no token, so this check is the
        // last point where cancellation is honoured.
        ct.ThrowIfCancellationRequested();
        return CategoryCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    public async Task<IReadOnlyList<CategoryDto>> SearchByNameAsync(string term, int take, int skip,
        CancellationToken ct = default)
    {
        // A blank term returns an empty array rather than matching every category.
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<CategoryDto>();
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await this.factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        return CategoryCompiledQueries.SearchByName(db, term, skip, take).ToList();
    }

    public async Task<CategoryDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // A blank name yields null, the same result as a name that is not found.
        if (string.IsNullOrWhiteSpace(name)) return null;
        name = name.Trim();
        await using var db = await this.factory.CreateDbContextAsync(ct);
        return CategoryCompiledQueries.GetByName(db, name);
    }
}
