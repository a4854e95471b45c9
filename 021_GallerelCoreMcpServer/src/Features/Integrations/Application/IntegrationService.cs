/*
 * Reads integration records and their related data from an Entity Framework Core database and
 * returns them as DTOs, using a fresh context from the factory for each call. The list, search and
 * get-by-name methods pass normalized paging values or a trimmed name to precompiled queries in
 * IntegrationCompiledQueries and materialize the results before the context is disposed. The
 * metadata listing, relationship and explain methods build LINQ queries themselves, mostly through
 * Select projections, and then join the rows in memory. ExplainAsync first resolves the
 * integration's id by exact name and then keys a series of follow-up queries on that id and on the
 * ids those queries return.
 */
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

using Microsoft.EntityFrameworkCore;

namespace Gallerel.Core.McpServer.Features.Integrations.Application;

/// <summary>
/// Application-layer service for Integration entity operations.
/// </summary>
internal sealed class IntegrationService : IIntegrationService
{
    /// <summary>
    /// Only the factory is kept between calls, so no context or tracked entity is shared between
    /// method calls; each method creates its own context and disposes it on return.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    /// <summary>
    /// The factory comes in through the constructor and is stored unchanged; every method depends
    /// on it to open its context.
    /// </summary>
    public IntegrationService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Lists all integrations with optional paging using compiled query.
    /// </summary>
    public async Task<IReadOnlyList<IntegrationDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        // The await using disposes the context when the method returns, so the compiled query's
        // results must be fully enumerated by ToList before that point; returning the lazy
        // sequence would read from a disposed context.
        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        // The compiled query runs synchronously through ToList and does not receive the token, so
        // this check is the last point after context creation where cancellation is observed.
        ct.ThrowIfCancellationRequested();

        // Use compiled query instead of EF Core LINQ translation
        return IntegrationCompiledQueries.ListPaged(context, skip, take).ToList();
    }

    /// <summary>
    /// Searches integrations by name substring using compiled query.
    /// </summary>
    public async Task<IReadOnlyList<IntegrationDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        // A null, empty or whitespace-only term returns an empty array without opening a context,
        // rather than matching every row.
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<IntegrationDto>();

        // Leading and trailing whitespace is removed before the substring match, so " abc "
        // searches for "abc"; paging is normalized only after the term has passed validation.
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // Use compiled query instead of EF Core LINQ translation
        return IntegrationCompiledQueries.SearchByName(context, term, skip, take).ToList();
    }

    /// <summary>
    /// Gets an integration by exact name using compiled query.
    /// </summary>
    public async Task<IntegrationDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // Blank names return null without touching the database, which callers receive the same
        // way as a name with no match.
        if (string.IsNullOrWhiteSpace(name)) return null;

        // The compiled query matches the trimmed name, so "  Orders " looks up "Orders".
        name = name.Trim();

        // Unlike the two list methods, there is no cancellation check after the context is
        // created; the token reaches only CreateDbContextAsync, and the synchronous compiled query
        // then runs to completion.
        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        // Use compiled query instead of EF Core LINQ translation
        return IntegrationCompiledQueries.GetByName(context, name);
    }

    /// <summary>
    /// Lists all integrations with optional metadata filtering and paging using EF Core LINQ.
    /// </summary>
    public async Task<IReadOnlyList<IntegrationWithMetadataDto>> ListWithMetadataAsync(
        string? metadataValueSubstring,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        // Two queries run on this one context: the first selects a page of integrations and the
        // second loads the metadata of exactly that page.
        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        // Only active, non-deleted integrations are candidates, and the optional metadata filter
        // below narrows this base query further.
        IQueryable<Integration> queryable = context.Integrations
            .Where(i => i.IsActive && !i.IsDeleted);

        // Apply metadata filter if provided
        if (!string.IsNullOrWhiteSpace(metadataValueSubstring))
        {
            // After trimming, an integration matches when any of its metadata rows has the
            // substring in its value, in the metadata's name or in its description; the null
            // checks keep nullable names and descriptions out of the comparison.
            metadataValueSubstring = metadataValueSubstring.Trim();

            // Query integrations that have metadata values matching the substring
            queryable = queryable.Where(i =>
                i.MetadataValuesOnIntegrations.Any(mv =>
                    mv.Value.Contains(metadataValueSubstring) ||
                    (mv.Metadata.Name != null && mv.Metadata.Name.Contains(metadataValueSubstring)) ||
                    (mv.Metadata.Description != null && mv.Metadata.Description.Contains(metadataValueSubstring))));
        }

        // Ordering by Name and then IntegrationId gives a total order even when names repeat, so
        // Skip and Take return stable, non-overlapping pages. Only five scalar columns are
        // fetched, not whole entities.
        var integrations = await queryable
            .OrderBy(i => i.Name)
            .ThenBy(i => i.IntegrationId)
            .Skip(skip)
            .Take(take)
            .Select(i => new
            {
                i.IntegrationId,
                i.Name,
                i.IsActive,
                i.Created,
                i.Description
            })
            .ToListAsync(ct);

        // Fetch metadata for all integrations
        List<int> integrationIds = integrations.Select(i => i.IntegrationId).ToList();
        // This loads every value whose metadata definition is active for the ids on the page, not
        // only the values that matched the filter. If the page is empty, the id list is empty and
        // the query returns no rows.
        var values = await context.MetadataValuesOnIntegrations
            .Where(mv => integrationIds.Contains(mv.IntegrationId) && mv.Metadata.IsActive)
            .Select(mv => new
            {
                mv.IntegrationId,
                mv.Metadata.Name,
                mv.Value,
                mv.Metadata.Description
            })
            .ToListAsync(ct);

        // Map to DTOs using metadata cache
        List<IntegrationWithMetadataDto> result = integrations.Select(i =>
        {
            // Values are grouped in memory by scanning the whole list once per integration; an
            // integration with no active metadata gets an empty list rather than null.
            List<MetadataValueDto> metadata = values
                .Where(v => v.IntegrationId == i.IntegrationId)
                .Select(v => new MetadataValueDto(v.Name, v.Value, v.Description))
                .ToList();

            // Because the outer Select walks the ordered page, the DTO list keeps the Name,
            // IntegrationId order set by the first query.
            return new IntegrationWithMetadataDto(
                i.IntegrationId,
                i.Name,
                i.IsActive,
                i.Created,
                i.Description,
                metadata);
        }).ToList();

        // The DTO list is fully built before the context is disposed, so no lazy query outlives
        // it.
        return result;
    }

    /// <summary>
    /// Gets an integration with all its related entities (services, systems, contracts) using EF Core LINQ.
    /// </summary>
    public async Task<IntegrationWithRelationshipsDto?> GetWithRelationshipsAsync(string name, CancellationToken ct = default)
    {
        // Blank names short-circuit to null before a context is opened.
        if (string.IsNullOrWhiteSpace(name)) return null;

        // The exact-name comparison below uses the trimmed value.
        name = name.Trim();

        // A single projected query loads the integration together with its active services, its
        // systems and its active contracts, without loading full entities. Systems are reached
        // through the services and must be active and non-deleted themselves, and Distinct
        // collapses identical projected rows, so a system used by two services appears once. With
        // no OrderBy, FirstOrDefaultAsync takes whichever matching row the database returns first.
        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        // Use EF Core LINQ with Select projection to avoid loading full entities
        var result = await context.Integrations
            .Where(i => i.IsActive && !i.IsDeleted && i.Name == name)
            .Select(i => new
            {
                i.IntegrationId,
                i.Name,
                i.Description,
                i.IsActive,
                i.Created,
                Services = i.ServicesInIntegrations
                    .Where(si => si.Service.IsActive && !si.Service.IsDeleted)
                    .Select(si => new IntegrationServiceSummaryDto(
                        si.Service.ServiceId,
                        si.Service.Name,
                        si.Service.Direction,
                        si.Service.IsActive))
                    .ToList(),
                Systems = i.ServicesInIntegrations
                    .Where(si => si.Service.IsActive && !si.Service.IsDeleted
                        && si.Service.System != null && si.Service.System.IsActive && !si.Service.System.IsDeleted)
                    .Select(si => new IntegrationSystemSummaryDto(
                        si.Service.System!.SystemId,
                        si.Service.System.Name,
                        si.Service.System.IsActive))
                    .Distinct()
                    .ToList(),
                Contracts = i.ContractsInIntegrations
                    .Where(ci => ci.Contract.IsActive && !ci.Contract.IsDeleted)
                    .Select(ci => new IntegrationContractSummaryDto(
                        ci.Contract.ContractId,
                        ci.Contract.Name,
                        ci.Contract.IsActive))
                    .ToList()
            })
            .FirstOrDefaultAsync(ct);

        // Null means no active, non-deleted integration has exactly this name.
        if (result == null) return null;

        // The anonymous projection is copied field by field into the public DTO, with the three
        // materialized lists passed through unchanged.
        return new IntegrationWithRelationshipsDto(
            result.IntegrationId,
            result.Name,
            result.Description,
            result.IsActive,
            result.Created,
            result.Services,
            result.Systems,
            result.Contracts);
    }

    /// <summary>
    /// Compact overview of an integration: systems, services, contracts (with endpoints/message types),
    /// monitor views, linked flows with logging, and metadata. Optimized for LLM context-window efficiency.
    /// </summary>
    public async Task<IntegrationExplainResult?> ExplainAsync(string name, CancellationToken ct = default)
    {
        // As in the other name lookups, a blank name returns null without a query.
        if (string.IsNullOrWhiteSpace(name)) return null;

        // Every later step depends on the integration found by this trimmed name.
        name = name.Trim();

        // One context serves all of the sequential queries below; each query is awaited before the
        // next one starts.
        await using AppDbContext context = await _factory.CreateDbContextAsync(ct);

        // 1. Integration basic info (single row)
        var integration = await context.Integrations
            .Where(i => i.IsActive && !i.IsDeleted && i.Name == name)
            .Select(i => new
            {
                i.IntegrationId,
                i.Name,
                i.Description,
                i.IsActive,
                i.Created
            })
            .FirstOrDefaultAsync(ct);

        // If no active, non-deleted integration has the name, the method stops here and none of
        // the follow-up queries run.
        if (integration is null) return null;

        // All later queries are keyed on this id. Systems are derived in memory from the services
        // query: services without a system are skipped, and DistinctBy keeps the first service's
        // row for each system id. Each contract reports only the first transport's service and
        // transport contract id, and the first transport contract name and description found
        // across its transports.
        int integrationId = integration.IntegrationId;

        // 2. Services
        var services = await context.ServicesInIntegrations
            .Where(si => si.IntegrationId == integrationId
                && si.Service.IsActive && !si.Service.IsDeleted)
            .Select(si => new
            {
                si.Service.ServiceId,
                si.Service.Name,
                si.Service.Direction,
                ServiceDescription = (string?)si.Service.Description,
                SystemId = si.Service.System != null ? (int?)si.Service.System.SystemId : null,
                SystemName = (string?)(si.Service.System != null ? si.Service.System.Name : null),
                SystemIsActive = si.Service.System != null && si.Service.System.IsActive,
                SystemDescription = (string?)(si.Service.System != null ? si.Service.System.Description : null),
                SystemWebSite = (string?)(si.Service.System != null ? si.Service.System.WebSite : null)
            })
            .ToListAsync(ct);

        // 3. Systems (derived from services with distinct dedup)
        List<IntegrationExplainResult.SystemInfo> systems = services
            .Where(s => s.SystemId.HasValue)
            .Select(s => new IntegrationExplainResult.SystemInfo(
                s.SystemId!.Value, s.SystemName, s.SystemIsActive, s.SystemDescription, s.SystemWebSite))
            .DistinctBy(s => s.Id)
            .ToList();

        // 4. Contracts with Transports (EndPoints + MessageTypes)
        var contracts = await context.ContractsInIntegrations
            .Where(ci => ci.IntegrationId == integrationId
                && ci.Contract.IsActive && !ci.Contract.IsDeleted)
            .Select(ci => new
            {
                ci.Contract.ContractId,
                ci.Contract.Name,
                Description = (string?)ci.Contract.Description,
                ci.Contract.IsActive,
                SystemName = (string?)(ci.Contract.System != null ? ci.Contract.System.Name : null),
                ServiceName = (string?)(ci.Contract.Transports.Select(t => t.Service.Name).FirstOrDefault()),
                TransportContractId = (int?)(ci.Contract.Transports.Select(t => t.TransportContractId).FirstOrDefault()),
                TransportContractName = (string?)(ci.Contract.Transports.SelectMany(t => t.TransportContracts.Select(tc => tc.Name)).FirstOrDefault()),
                TransportContractDescription = (string?)(ci.Contract.Transports.SelectMany(t => t.TransportContracts.Select(tc => tc.Description)).FirstOrDefault())
            })
            .ToListAsync(ct);

        // Bulk-load endpoints for these transport contracts
        var tcIds = contracts
            .Where(c => c.TransportContractId.HasValue)
            .Select(c => c.TransportContractId!.Value)
            .Distinct()
            .ToList();

        // Endpoints are bulk-loaded once for all distinct transport contract ids and matched to
        // contracts in memory when the result is built; when no contract has a transport contract
        // id, the query is skipped and an empty collection is used instead.
        var tcEndPoints = tcIds.Count > 0
            ? await context.EndPointsOnTransports
                .Where(e => tcIds.Contains(e.TransportContractId))
                .Select(e => new { e.TransportContractId, Name = (string?)e.EndPoint.Name })
                .ToListAsync(ct)
            : [];

        // Message types follow the same pattern as the endpoints: one bulk query or an empty
        // collection, then an in-memory match per contract.
        var tcMessageTypes = tcIds.Count > 0
            ? await context.MessageTypesOnTransports
                .Where(m => tcIds.Contains(m.TransportContractId))
                .Select(m => new { m.TransportContractId, Name = (string?)m.MessageType.Name })
                .ToListAsync(ct)
            : [];

        // 5. Monitor Views via this integration
        var monitorViews = await context.MonitorViewFilters
            .Where(f => f.FilterKey == "IntegrationId" && f.FilterValue != null)
            .Select(f => new
            {
                f.MessageView.MessageViewId,
                f.MessageView.Name,
                IntegId = f.FilterValue != null ? int.Parse(f.FilterValue) : 0
            })
            .Where(mv => mv.IntegId == integrationId)
            .Select(mv => new { mv.MessageViewId, mv.Name })
            .ToListAsync(ct);

        // 6. Alarm counts per monitor view
        var monitorViewIds = monitorViews.Select(mv => mv.MessageViewId).ToList();
        // Monitor views are those whose filter has the key "IntegrationId" and a value that parses
        // to this integration's id. Views with no counted messages have no entry in this map, so
        // GetValueOrDefault reports 0 for them.
        Dictionary<int, int> alarmCountMap = new();
        // With no monitor views, the grouped count query is skipped and the map stays empty.
        if (monitorViewIds.Count > 0)
        {
            // Counts the messages whose AlarmStateChanged flag is false for each view, with one
            // grouped row per view that has at least one such message.
            var counts = await context.Messages
                .Where(m => monitorViewIds.Contains(m.MessageViewId) && m.AlarmStateChanged == false)
                .GroupBy(m => m.MessageViewId)
                .Select(g => new { MessageViewId = g.Key, Count = g.Count() })
                .ToListAsync(ct);
            // GroupBy makes each MessageViewId a distinct key, so ToDictionary cannot hit a
            // duplicate key here.
            alarmCountMap = counts.ToDictionary(a => a.MessageViewId, a => a.Count);
        }

        // 7. Resources for related services
        var serviceIds = services.Select(s => s.ServiceId).ToList();
        // Resources are loaded for every service of the integration; if it has no services,
        // Contains matches nothing. Writing IsDeleted != true also keeps rows whose flag is null
        // when the column allows null. The service relation query matches either end of a
        // relation, so a relation between two of the integration's services comes back once, not
        // twice. Endpoint and message-type names are then attached to each contract by matching
        // its transport contract id.
        var resources = await context.Resources
            .Where(r => serviceIds.Contains(r.ServiceId) && r.IsActive && r.IsDeleted != true)
            .Select(r => new
            {
                r.ResourceId,
                r.Name,
                Description = (string?)r.Description,
                r.StatusCode,
                ErrorCode = r.ErrorCode,
                PreviousStatusCode = (int?)r.PreviousStatusCode,
                LogText = (string?)r.LogText,
                ApplicationName = (string?)(r.ProcessLog != null && r.ProcessLog.Application != null ? r.ProcessLog.Application.Name : null),
                CategoryName = (string?)(r.ProcessLog != null && r.ProcessLog.Category != null ? r.ProcessLog.Category.Name : null)
            })
            .ToListAsync(ct);

        // 8. Metadata entries
        List<IntegrationExplainResult.MetadataEntry> metadataEntries = await context.MetadataValuesOnIntegrations
            .Where(mv => mv.IntegrationId == integrationId && mv.Metadata.IsActive)
            .Select(mv => new IntegrationExplainResult.MetadataEntry(
                mv.Metadata.Name,
                mv.Value,
                mv.Metadata.Description))
            .ToListAsync(ct);

        // 9. ServiceRelations (bidirectional service-to-service associations)
        List<IntegrationExplainResult.ServiceRelationInfo> relations = await context.ServiceRelations
            .Where(r => serviceIds.Contains(r.ServiceId) || serviceIds.Contains(r.RelatedServiceId))
            .Select(r => new IntegrationExplainResult.ServiceRelationInfo(
                r.Service.Name,
                r.RelatedService.Name,
                r.WhereUsedInformation))
            .ToListAsync(ct);

        // ── Build DTO ──────────────────────────────────────────────────────
        return new IntegrationExplainResult(
            integration.Name,
            integration.Description,
            integration.IsActive,
            integration.Created,
            systems,
            services.Select(s => new IntegrationExplainResult.ServiceInfo(
                s.ServiceId, s.Name, s.ServiceDescription, s.Direction, s.SystemName)).ToList(),
            contracts.Select(c => new IntegrationExplainResult.ContractInfo(
                c.ContractId,
                c.Name,
                c.Description,
                c.IsActive,
                c.SystemName,
                c.ServiceName,
                c.TransportContractId.HasValue
                    ? new IntegrationExplainResult.TransportContractInfo(
                        c.TransportContractId.Value,
                        c.TransportContractName,
                        c.TransportContractDescription,
                        tcEndPoints.Where(e => e.TransportContractId == c.TransportContractId!.Value).Select(e => e.Name!).ToList(),
                        tcMessageTypes.Where(m => m.TransportContractId == c.TransportContractId!.Value).Select(m => m.Name!).ToList())
                    : null)).ToList(),
            monitorViews.Select(mv => new IntegrationExplainResult.MonitorViewInfo(
                mv.MessageViewId,
                mv.Name,
                alarmCountMap.GetValueOrDefault(mv.MessageViewId))).ToList(),
            resources.Select(r => new IntegrationExplainResult.ResourceInfo(
                r.ResourceId, r.Name, r.StatusCode, r.Description, r.ErrorCode, r.PreviousStatusCode,
                r.LogText, r.ApplicationName, r.CategoryName)).ToList(),
            metadataEntries,
            relations);
    }
}
