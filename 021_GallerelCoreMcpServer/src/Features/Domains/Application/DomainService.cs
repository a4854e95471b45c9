/*
 * Reads domains from the database for paged listing, name search and lookup by exact name,
 * returning DomainDto results. Each call opens its own AppDbContext from the factory and disposes
 * it when the method returns, so no context is shared between calls. Queries run through
 * DomainCompiledQueries, and list results are materialized before the context is disposed.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Abstractions;

namespace Gallerel.Core.McpServer.Features.Domains.Application;

internal sealed class DomainService : IDomainService
{
    /// <summary>
    /// Creates a fresh context per operation rather than holding one for the service's lifetime.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainService" /> class.
    /// </summary>
    /// <param name="factory">The <see cref="IDbContextFactory{AppDbContext}"/> used to create database contexts per operation.</param>
    public DomainService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<DomainDto>> ListAsync(
        int take,
        int skip,
        CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using AppDbContext db = await _factory.CreateDbContextAsync(ct);
        // Checked after creating the context so a request cancelled meanwhile stops before
        // querying; the compiled query call itself takes no token.
        ct.ThrowIfCancellationRequested();

        // The spread materializes the query while the context is alive; returning the lazy
        // sequence would fail once db is disposed at method exit.
        return [.. DomainCompiledQueries.ListPaged(db, skip, take)];
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<DomainDto>> SearchByNameAsync(
        string term,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        // Blank or whitespace terms return an empty list without touching the database, rather
        // than matching every domain.
        if (string.IsNullOrWhiteSpace(term))
        {
            return [];
        }

        // Trimmed so " web " searches as "web".
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using AppDbContext db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return [.. DomainCompiledQueries.SearchByName(db, term, skip, take)];
    }

    public async Task<DomainDto?> GetByNameAsync(
        string name,
        CancellationToken ct = default)
    {
        // Blank names give null, the same result a caller sees for a name with no match.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var normalizedName = name.Trim();

        await using AppDbContext db = await _factory.CreateDbContextAsync(ct);
        return DomainCompiledQueries.GetByName(db, normalizedName);
    }
}
