using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.Contracts.Application;

/// <summary>
/// Contract discovery and search queries against Gallerel database.
/// Provides listing (all contracts), search by name, lookup by name, and listing by service or system.
/// </summary>
internal sealed class ContractService : IContractService
{
    /// <summary>
    /// A new context is created per call, so concurrent tool calls never share a DbContext.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    public ContractService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<ContractDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = Common.PagingHelper.Normalize(take, skip);

        // Create a scoped DbContext to avoid concurrency issues with the singleton factory
        await using var db = await _factory.CreateDbContextAsync(ct);

        // The compiled query call takes no token, so this is the last point where cancellation is
        // observed.
        ct.ThrowIfCancellationRequested();

        // Use compiled query
        var items = ContractCompiledQueries.ListPaged(db, skip, take);

        // The compiled query returns an enumerable that reads from db, so it is materialized here,
        // before the context is disposed at the end of the method.
        return items.ToList();
    }

    public async Task<IReadOnlyList<ContractDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        // Blank or whitespace-only input returns an empty list rather than matching everything.
        // Surrounding spaces are trimmed before matching.
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<ContractDto>();
        term = term.Trim();

        (take, skip) = Common.PagingHelper.Normalize(take, skip);

        // Create a scoped DbContext to avoid concurrency issues with the singleton factory
        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // Use compiled query
        var items = ContractCompiledQueries.SearchByName(db, term, skip, take);

        // Materialize before returning; the results are read while db is still alive.
        return items.ToList();
    }

    public async Task<ContractDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // Blank names yield null, the same as "not found". There is no cancellation check after
        // the context is created, because the compiled lookup takes no token.
        if (string.IsNullOrWhiteSpace(name)) return null;
        name = name.Trim();

        // Create a scoped DbContext to avoid concurrency issues with the singleton factory
        await using var db = await _factory.CreateDbContextAsync(ct);

        // Use compiled query
        return ContractCompiledQueries.GetByName(db, name);
    }

    /// <summary>
    /// Filters on the service's name and active, non-deleted flags as well as the contract's, so a
    /// contract is dropped if its service is inactive or deleted. Ordering by ContractId before
    /// Skip/Take keeps pages stable across calls.
    /// </summary>
    public async Task<IReadOnlyList<ContractDto>> ListByServiceAsync(string serviceName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(serviceName)) return Array.Empty<ContractDto>();
        serviceName = serviceName.Trim();

        (take, skip) = Common.PagingHelper.Normalize(take, skip);

        // Create a scoped DbContext to avoid concurrency issues with the singleton factory
        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // LINQ join: first filter to get the Service, then filter Contracts
        var items = await (
            from c in db.Contracts
            join s in db.Services on c.ServiceId equals s.ServiceId
            where s.Name == serviceName && c.IsActive && !c.IsDeleted && s.IsActive && !s.IsDeleted
            orderby c.ContractId
            select new ContractDto(
                c.ContractId,
                c.Name,
                c.Description,
                c.IsActive,
                c.Created))
            .Skip(skip)
            .Take(take)
            .ToListAsync(ct);

        return items;
    }

    /// <summary>
    /// Same shape as ListByServiceAsync but joined through SystemId; a contract whose system is
    /// inactive or deleted is excluded even if the contract itself is active.
    /// </summary>
    public async Task<IReadOnlyList<ContractDto>> ListBySystemAsync(string systemName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(systemName)) return Array.Empty<ContractDto>();
        systemName = systemName.Trim();

        // Normalize paging parameters
        (take, skip) = Common.PagingHelper.Normalize(take, skip);

        // Create a scoped DbContext to avoid concurrency issues with the singleton factory
        await using var db = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // LINQ join: first filter to get the System, then filter Contracts
        var items = await (
            from c in db.Contracts
            join sys in db.Systems on c.SystemId equals sys.SystemId
            where sys.Name == systemName && c.IsActive && !c.IsDeleted && sys.IsActive && !sys.IsDeleted
            orderby c.ContractId
            select new ContractDto(
                c.ContractId,
                c.Name,
                c.Description,
                c.IsActive,
                c.Created))
            .Skip(skip)
            .Take(take)
            .ToListAsync(ct);

        return items;
    }
}
