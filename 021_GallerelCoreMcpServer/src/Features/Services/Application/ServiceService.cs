/*
 * Reads the service catalog from AppDbContext and projects rows into ServiceDto or
 * ServiceExplainResult records. Every method creates its own context from the factory and disposes
 * it before returning, so nothing is kept between calls. The name-based methods trim their input
 * and return an empty list or null for a blank value. Paged methods normalize take and skip with
 * PagingHelper before querying. Plain listing, search and exact-name lookup use precompiled
 * queries. The system and integration listings and ExplainAsync build LINQ queries inline, and
 * ExplainAsync loads the service first, then four related sets one after another.
 */
namespace Gallerel.Core.McpServer.Features.Services.Application;

using Abstractions;

using Common;

using Data;

using Data.Entities;
using Data.Entities.Scaffolded;

using Microsoft.EntityFrameworkCore;

using System;

/// <summary>
/// Service implementation for service catalog data access and domain logic.
/// </summary>
/// <remarks>
/// ServiceService creates a new DbContext per call via IDbContextFactory. 
/// Do not share this service across concurrent requests  and do not hold data between calls.
/// </remarks>
internal sealed class ServiceService : IServiceService
{
    /// <summary>
    /// The factory is the only state; each call gets a fresh context, which is what allows
    /// concurrent calls on separate instances.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceService"/> class.
    /// </summary>
    /// <param name="factory">The factory for creating database context instances.</param>
    public ServiceService(IDbContextFactory<AppDbContext> factory)
    {
        _contextFactory = factory;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ServiceDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        // The context is disposed when the method returns, so the compiled query's results must be
        // fully enumerated before that point.
        await using var db = await _contextFactory.CreateDbContextAsync(ct);

        // The compiled query below takes no token, so this is the last point where cancellation is
        // observed.
        ct.ThrowIfCancellationRequested();

        // ToList enumerates synchronously while the context is still alive; returning the lazy
        // sequence would read from a disposed context.
        return ServiceCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ServiceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        // A blank term short-circuits to an empty collection without opening a context.
        if (string.IsNullOrWhiteSpace(term))
            return [];
        // Trimming makes " abc " search for "abc".
        term = term.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _contextFactory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // Materialized with ToList for the same reason as in ListAsync.
        return ServiceCompiledQueries.SearchByName(db, term, skip, take).ToList();
    }

    /// <inheritdoc />
    public async Task<ServiceDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // Blank names yield null rather than an exception, the same result as a name with no
        // match.
        if (string.IsNullOrWhiteSpace(name))
            return null;
        name = name.Trim();

        await using var db = await _contextFactory.CreateDbContextAsync(ct);
        // No token is passed to the compiled query, so only context creation above can be
        // cancelled.
        return ServiceCompiledQueries.GetByName(db, name);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ServiceDto>> ListBySystemAsync(string systemName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(systemName))
            return [];
        systemName = systemName.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _contextFactory.CreateDbContextAsync(ct);

        // Only active, non-deleted services whose system has exactly this name are returned.
        // Ordering by ServiceId before Skip and Take keeps pages stable between calls.
        return await db.Services
            .Where(s => s.IsActive && !s.IsDeleted && s.System != null && s.System.Name == systemName)
            .OrderBy(s => s.ServiceId)
            .Skip(skip)
            .Take(take)
            .Select(s => new ServiceDto(
                s.ServiceId,
                s.Name!,
                s.Description,
                (short)s.Direction,
                s.IsActive,
                s.Created,
                s.System != null ? s.System.Name : null))
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ServiceDto>> ListByIntegrationAsync(string integrationName, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(integrationName))
            return [];
        integrationName = integrationName.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _contextFactory.CreateDbContextAsync(ct);

        // A service matches when at least one of its integrations has exactly this name; because
        // the query starts from Services, each service appears at most once per page.
        return await db.Services
            .Where(s => s.IsActive && !s.IsDeleted && s.Integrations.Any(i => i.Name == integrationName))
            .OrderBy(s => s.ServiceId)
            .Skip(skip)
            .Take(take)
            .Select(s => new ServiceDto(
                s.ServiceId,
                s.Name!,
                s.Description,
                (short)s.Direction,
                s.IsActive,
                s.Created,
                s.System != null ? s.System.Name : null))
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<ServiceExplainResult?> ExplainAsync(string name, CancellationToken ct = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(ct);

        // The result is a nullable value, read through .Value below. The name is used exactly as
        // passed, with no trimming or blank check.
        var service = await ServiceCompiledQueries.ExplainByName(db, name);
        // With no match, none of the related queries run.
        if (service is null) return null;

        // The id is copied into a local so each following query filters on a plain value.
        var serviceId = service.Value.ServiceId;

        // Execute sequential queries - each reads then disposes its SqlDataReader before the next executes.
        // Task.WhenAll would attempt to open 5 simultaneous MARS readers which EF Core does not support, even with IDbContextFactory.

        var integrations = await db.Integrations
            .Where(i => i.IsActive && !i.IsDeleted && i.Sources.Any(s => s.ServiceId == serviceId))
            .OrderBy(i => i.Name)
            .Select(i => new ServiceExplainResult.IntegrationInfo(
                i.IntegrationId,
                i.Name!,
                i.Description,
                i.RuntimeIntegrationType == null ? null : i.RuntimeIntegrationType.Name))
            .ToListAsync(ct);

        // Contracts are filtered only on IsActive and the service id, and are ordered by contract
        // type name, then by contract name.
        var contracts = await db.Contracts
            .Where(c => c.IsActive && c.ServiceId == serviceId)
            .OrderBy(c => c.ContractType != null ? c.ContractType.Name : null)
            .ThenBy(c => c.Name)
            .Select(c => new ServiceExplainResult.ContractInfo(
                c.ContractId,
                c.Name!,
                c.Description,
                c.ContractType != null ? c.ContractType.Name : null))
            .ToListAsync(ct);

        // A relation is included when this service is on either side, so callers must compare
        // LhsServiceId and RhsServiceId with the service id to tell direction.
        var relations = await db.ServiceRelations
            .Where(r => r.IsActive && (r.LhsServiceId == serviceId || r.RhsServiceId == serviceId))
            .OrderBy(r => r.Description)
            .Select(r => new ServiceExplainResult.ServiceRelationInfo(
                r.ServiceRelationId,
                r.LhsServiceId,
                r.RhsServiceId,
                r.Description,
                r.RelationType,
                r.MetadataRelationKey,
                r.MetadataRelationValue))
            .ToListAsync(ct);

        // Metadata has no active or deleted filter; all entries for the service are returned,
        // ordered by key.
        var metadata = await db.ServiceMetadatas
            .Where(m => m.ServiceId == serviceId)
            .OrderBy(m => m.Key)
            .Select(m => new ServiceExplainResult.MetadataEntry(m.Key, m.Value))
            .ToListAsync(ct);

        // Direction is cast to short to match the result record; the four lists are empty rather
        // than null when nothing is related.
        return new ServiceExplainResult(
            service.Value.ServiceId,
            service.Value.Name!,
            service.Value.Description,
            (short)service.Value.Direction,
            service.Value.IsActive,
            service.Value.Created,
            service.Value.SystemId,
            service.Value.SystemName,
            integrations,
            contracts,
            relations,
            metadata);
    }
}
