/*
 * Serves read-only source lookups. Each method trims its input or normalizes paging, opens its own
 * AppDbContext from the factory, and runs a query from SourceCompiledQueries. Blank terms or names
 * return an empty list or null without opening a context.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.Sources.Application;

/// <summary>
/// Query service implementation for source-related operations.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="SourceService"/> class.
/// </remarks>
/// <param name="factory">The database context factory.</param>
internal sealed class SourceService(IDbContextFactory<AppDbContext> factory) : ISourceService
{

    /// <inheritdoc />
    public async Task<IReadOnlyList<SourceDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        // Each call gets its own context, disposed when the method returns.
        await using AppDbContext db = await factory.CreateDbContextAsync(ct);
        // The query call below takes no token, so cancellation is checked here instead.
        ct.ThrowIfCancellationRequested();
        // The spread enumerates the results now, while the context is still open.
        return [.. SourceCompiledQueries.ListPaged(db, skip, take)];
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SourceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term))
        {
            return Array.Empty<SourceDto>();
        }

        // Trimming makes "  abc " search as "abc".
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using AppDbContext db = await factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        return [.. SourceCompiledQueries.SearchByName(db, term, skip, take)];
    }

    /// <inheritdoc />
    public async Task<SourceDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        // No cancellation check follows here; the token only reaches context creation.
        await using AppDbContext db = await factory.CreateDbContextAsync(ct);
        return SourceCompiledQueries.GetByName(db, name);
    }
}
