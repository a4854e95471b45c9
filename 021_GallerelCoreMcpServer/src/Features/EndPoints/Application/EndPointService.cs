/*
 * Reads endpoint records through precompiled EF Core queries, creating a new AppDbContext from the
 * factory for each call and disposing it when the call ends. Take and skip are normalized by
 * PagingHelper before a query runs. A blank term or name returns an empty array or null and never
 * opens a context.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.EndPoints.Application;

/// <summary>
/// Read-only endpoint service. Uses compiled queries for performance and strong parameterization.
/// </summary>
internal sealed class EndPointService : IEndPointService
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public EndPointService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<EndPointDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var context = await _factory.CreateDbContextAsync(ct);
        // The compiled queries are called without a token, so cancellation is checked once before
        // the query starts.
        ct.ThrowIfCancellationRequested();

        // ToList materializes the rows while the context is still alive; it is disposed when the
        // method returns.
        return EndPointCompiledQueries.ListPaged(context, skip, take).ToList();
    }

    public async Task<IReadOnlyList<EndPointDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term))
        {
            return Array.Empty<EndPointDto>();
        }

        // Trimming keeps leading or trailing spaces in the term from affecting the substring
        // match.
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var context = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return EndPointCompiledQueries.SearchByName(context, term, skip, take).ToList();
    }

    public async Task<EndPointDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        await using var context = await _factory.CreateDbContextAsync(ct);
        return EndPointCompiledQueries.GetByName(context, name);
    }
}
