/*
 * Reads custom metadata through compiled queries, opening a fresh AppDbContext from the factory
 * per call and disposing it when the call ends. List and search normalize paging with PagingHelper
 * first. A blank search term returns an empty list and a blank name returns null, without touching
 * the database.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using System.Linq;

namespace Gallerel.Core.McpServer.Features.CustomMetadata.Application;

internal sealed class CustomMetadataService : ICustomMetadataService
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public CustomMetadataService(IDbContextFactory<AppDbContext> factory) => _factory = factory;

    public async Task<IReadOnlyList<CustomMetaDataDto>> ListAsync(
        int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        
        await using var db = await _factory.CreateDbContextAsync(ct);

        // The compiled query runs synchronously and takes no token, so this is the last point
        // where cancellation is honoured.
        ct.ThrowIfCancellationRequested();

        // ToList reads all rows while the context is still open; otherwise the lazy sequence would
        // be enumerated after disposal.
        return CustomMetadataCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    public async Task<IReadOnlyList<CustomMetaDataDto>> SearchByNameAsync(
        string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<CustomMetaDataDto>();
        // Trimming lets padded input match, e.g. "  Env " searches for "Env".
        term = term.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        return CustomMetadataCompiledQueries.SearchByName(db, term, skip, take).ToList();
    }

    public async Task<CustomMetaDataDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        name = name.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);

        return CustomMetadataCompiledQueries.GetByName(db, name);
    }
}
