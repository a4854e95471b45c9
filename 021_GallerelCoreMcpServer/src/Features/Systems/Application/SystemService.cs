/*
 * Reads systems and their related data through a database context factory, and returns them as
 * DTOs. Each method creates its own context, disposes it before returning, and shares no state
 * beyond the factory. Listing, searching and exact-name lookup call the compiled queries in
 * SystemCompiledQueries, with paging normalized by PagingHelper first. GetWithServicesAsync builds
 * a single projected query. ExplainAsync first finds the active system, then runs five more
 * queries keyed on its id and its service ids, and assembles them into a SystemExplainResult.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Systems.Application;

/// <summary>
/// EF Core implementation of <see cref="ISystemService"/>.
/// Uses the scaffolded <see cref="System"/> entity for compiled queries, then shapes results into DTOs.
/// </summary>
internal sealed class SystemService : ISystemService
{
    /// <summary>
    /// Every method creates a fresh context from this factory, and the await using statement
    /// disposes it when that method ends, so no context is shared between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    public SystemService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SystemDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The compiled query below runs synchronously and takes no token, so this check is the
        // last chance to observe cancellation before the database is hit.
        ct.ThrowIfCancellationRequested();

        // ToList materializes the rows while the context is still alive; a lazily enumerated
        // result would be read after the context is disposed.
        return SystemCompiledQueries.ListPaged(db, skip, take).ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SystemDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term))
        {
            // A blank or whitespace term returns an empty list without opening a context or
            // touching the database.
            return [];
        }

        // Trimming means an input such as "  Billing " is matched as "Billing" in the search.
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return SystemCompiledQueries.SearchByName(db, term, skip, take).ToList();
    }

    /// <inheritdoc />
    public async Task<SystemDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            // A blank name returns null, which the caller sees the same way as a system that does
            // not exist.
            return null;
        }

        name = name.Trim();
        // Hot path: compiled query by exact indexed name
        await using var db = await _factory.CreateDbContextAsync(ct);
        return SystemCompiledQueries.GetByName(db, name);
    }

    /// <inheritdoc />
    public async Task<SystemWithServicesDto?> GetWithServicesAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        // The projection below is a single query; the system must be active and not deleted, and
        // only its active, non-deleted services are nested into the result.
        await using var db = await _factory.CreateDbContextAsync(ct);

        // Projection: SystemDto fields + nested list of active ServiceDtos
        var projection = db.Systems
            .Where(s => s.IsActive && !s.IsDeleted && s.Name == name)
            .Select(s => new SystemWithServicesDto(
                s.SystemId,
                s.Name,
                s.Description,
                s.IsActive,
                s.Created,
                s.WebSite,
                s.Services
                 .Where(svc => svc.IsActive && !svc.IsDeleted)
                 .Select(svc => new SystemServiceSummaryDto(
                     svc.ServiceId,
                     svc.Name,
                     svc.Direction,
                     svc.IsActive))
                 .ToList()));

        // Returns null when no active, non-deleted system has exactly this name.
        return await projection.FirstOrDefaultAsync(ct);
    }

    /// <inheritdoc />
    public async Task<SystemExplainResult?> ExplainAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        // All six queries below share this one context and are awaited one after another, because
        // a DbContext does not support concurrent operations.
        await using var db = await _factory.CreateDbContextAsync(ct);

        // 1. Find the system
        var systemRow = await db.Systems
            .AsNoTracking()
            .Where(s => s.IsActive && !s.IsDeleted && s.Name == name)
            .Select(s => new { s.SystemId, s.Name, s.Description, s.IsActive, s.Created })
            .FirstOrDefaultAsync(ct);

        // Returning here skips the five dependent queries, since they all need the system id.
        if (systemRow is null)
        {
            return null;
        }

        // 2. Services for this system
        var serviceRows = await db.Services
            .AsNoTracking()
            .Where(sv => sv.SystemId == systemRow.SystemId && sv.IsActive && !sv.IsDeleted)
            .Select(sv => new { sv.ServiceId, sv.Name, sv.Description, sv.Direction })
            .ToListAsync(ct);

        // These ids drive the Contains filters for contracts, integrations and resources. For a
        // system with no active services, the list is empty, so all three of those queries return
        // nothing, while metadata is still loaded by system id. Contracts use an inner join on
        // MessageId, so a contract row with no matching message is dropped. An integration counts
        // only when this system and one of its services sit on the same side, from or to.
        var serviceIds = serviceRows.Select(s => s.ServiceId).ToList();

        // 3. Contracts via _SystemServices
        var contractRows = await db.SystemServices
            .AsNoTracking()
            .Where(ss => serviceIds.Contains(ss.ServiceId) && ss.IsContract == true)
            .Join(db.Messages.AsNoTracking(),
                ss => ss.MessageId,
                m => m.MessageId,
                (ss, m) => new SystemExplainResult.ContractInfo(
                    ss.ServiceId,
                    ss.MessageId,
                    m.Name,
                    ss.MessageType,
                    ss.ProcessingDescription))
            .ToListAsync(ct);

        // 4. Integrations in/out of system services
        var integrationRows = await db.Integrations
            .AsNoTracking()
            .Where(i => i.IsActive && !i.IsDeleted &&
                        (
                            (i.FromSystem == systemRow.SystemId && serviceIds.Contains(i.FromService!.Value)) ||
                            (i.ToSystem == systemRow.SystemId && serviceIds.Contains(i.ToService!.Value))
                        ))
            .Select(i => new { i.IntegrationId, i.Name, i.Description })
            .ToListAsync(ct);

        // 5. Resources picked up / delivered by this system's services
        var resourceRows = await db.Resources
            .AsNoTracking()
            .Where(r =>
                r.IsActive && r.IsDeleted != true &&
                (
                    (r.PickUpFrom != null && serviceIds.Contains(r.PickUpFrom.Value)) ||
                    (r.DeliverTo != null && serviceIds.Contains(r.DeliverTo.Value))
                ))
            .Select(r => new
            {
                r.ResourceId,
                r.Name,
                StatusCode = r.StatusCode,
                r.Description,
                ApplicationName = r.Application!.Name,
                CategoryName = r.EndpointCategory
            })
            .ToListAsync(ct);

        // 6. Optional metadata
        var metadataEntries = await db.SystemMetadata
            .AsNoTracking()
            .Where(m => m.SystemId == systemRow.SystemId && m.IsActive)
            .Select(m => new SystemExplainResult.MetadataEntry(
                m.SystemMetadataId,
                m.Key,
                m.IsEncrypted ? "***ENCRYPTED***" : m.Value,
                m.IsEncrypted,
                m.Description,
                m.Category,
                m.Created))
            .ToListAsync(ct);

        // The anonymous rows are mapped into the nested result records in memory. Encrypted
        // metadata values were already replaced with the "***ENCRYPTED***" marker inside the
        // query, so the real value never leaves the database.
        return new SystemExplainResult(
            System: new SystemDto(systemRow.SystemId, systemRow.Name, systemRow.Description, systemRow.IsActive, systemRow.Created),
            Services: serviceRows.Select(s => new SystemExplainResult.ServiceInfo(s.ServiceId, s.Name, s.Description, s.Direction)).ToList(),
            Contracts: contractRows,
            Integrations: integrationRows.Select(i => new SystemExplainResult.IntegrationInfo(i.IntegrationId, i.Name, i.Description)).ToList(),
            Resources: resourceRows.Select(r => new SystemExplainResult.ResourceInfo(r.ResourceId, r.Name, r.StatusCode, r.Description, r.ApplicationName, r.CategoryName)).ToList(),
            Metadata: metadataEntries
        );
    }
}
