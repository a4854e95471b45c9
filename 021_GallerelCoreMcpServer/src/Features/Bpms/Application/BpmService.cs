/*
 * Reads BPM records through compiled queries, creating and disposing a fresh database context for
 * each call. Listing and name search normalize paging first. A blank term or name returns an empty
 * list or null before any context is created. Inputs are trimmed before they reach the query.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.Bpms.Application;

internal sealed class BpmService : IBpmService
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public BpmService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<BpmDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // ToList materializes the results while the context is still alive, since the context is
        // disposed when the method returns.
        return BpmCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    public async Task<IReadOnlyList<BpmDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<BpmDto>();

        term = term.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        return BpmCompiledQueries.SearchByName(db, term, skip, take).ToList();
    }

    public async Task<BpmDetailDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;

        name = name.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);

        return BpmCompiledQueries.GetByName(db, name);
    }
}
