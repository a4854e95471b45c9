/*
 * Reads monitor views, which are rows of MessageViewSet, through EF Core. Each call creates and
 * disposes its own context from the injected factory, so calls share nothing but the factory.
 * Listing, searching and single lookup trim their input and normalize paging with PagingHelper,
 * then delegate to MonitorViewCompiledQueries. Blank input returns an empty list or null without
 * opening a context. ListWithIntegrationMetadataAsync runs two queries: it pages the distinct
 * matching views in memory, then loads the matching metadata for that page only. ExplainAsync
 * finds one view by exact name, runs a series of queries for integrations, resources,
 * applications, categories, sources and alarms, and groups their rows in memory into one
 * MonitorViewExplainResult.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Models;

namespace Gallerel.Core.McpServer.Features.MonitorViews.Application;

/// <summary>
/// EF-based service for MonitorView entities.
/// </summary>
internal sealed class MonitorViewService : IMonitorViewService
{
    /// <summary>
    /// The factory is the only field, so concurrent calls on one instance never share a context or
    /// change tracker.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    /// <summary>Creates a new MonitorViewService.</summary>
    public MonitorViewService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<MonitorViewDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        // Normalize returns (take, skip), while the compiled queries take skip before take, which
        // is why the arguments are swapped below.
        var (t, s) = PagingHelper.Normalize(take, skip);

        await using var ctx = await _factory.CreateDbContextAsync(ct);

        // Cancellation is checked once here, because the compiled query runs synchronously through
        // ToList and receives no token.
        ct.ThrowIfCancellationRequested();

        var result = MonitorViewCompiledQueries.ListPaged(ctx, s, t).ToList();

        return result;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<MonitorViewDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        // A null or whitespace term gives an empty list without touching the database.
        if (string.IsNullOrWhiteSpace(term))
            return [];

        // Trimming lets input such as " Orders " search for "Orders".
        term = term.Trim();

        var (t, s) = PagingHelper.Normalize(take, skip);

        await using var ctx = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        var result = MonitorViewCompiledQueries.SearchByName(ctx, term, s, t).ToList();

        return result;
    }

    /// <inheritdoc/>
    public async Task<MonitorViewDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // A blank name returns null, which callers cannot tell apart from "not found".
        if (string.IsNullOrWhiteSpace(name))
            return null;

        name = name.Trim();

        await using var ctx = await _factory.CreateDbContextAsync(ct);
        // The token is used only while creating the context, and the compiled lookup itself takes
        // none.
        return MonitorViewCompiledQueries.GetByName(ctx, name);
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<MonitorViewWithIntegrationsDto>> ListWithIntegrationMetadataAsync(string metadataValueSubstring, int take, int skip, CancellationToken ct = default)
    {
        // A blank substring gives an empty list before any context is created.
        if (string.IsNullOrWhiteSpace(metadataValueSubstring))
            return [];

        metadataValueSubstring = metadataValueSubstring.Trim();
        var (t, s) = PagingHelper.Normalize(take, skip);

        await using var ctx = await _factory.CreateDbContextAsync(ct);

        ct.ThrowIfCancellationRequested();

        // Step 1: Find distinct MonitorView IDs that have integrations with matching metadata
        const int searchMaxValueLengthChars = 220;

        ct.ThrowIfCancellationRequested();

        // Link rows join to their view by MessageView id and to IntegrationInformation rows by
        // integration id. Only non-null values shorter than 220 characters that contain the
        // substring through SQL LIKE '%term%' are kept. Characters such as % or _ in the substring
        // keep their LIKE meaning.
        var query = from mvi in ctx.MonitorViewInIntegrationSet
                    join mv in ctx.MessageViewSet on mvi.MessageView.Id equals mv.Id
                    join ii in ctx.IntegrationInformationSet on mvi.Integration.Id equals ii.Integration.Id
                    where ii.MetadataValue != null &&
                          ii.MetadataValue.Length < searchMaxValueLengthChars &&
                          EF.Functions.Like(ii.MetadataValue, "%" + metadataValueSubstring + "%")
                    select new
                    {
                        // The projection holds only view columns, so the Distinct below collapses
                        // several matching integrations or metadata rows into one row per view.
                        // For example, view 7 with two matching integrations gives two joined rows
                        // but one distinct row.
                        MessageViewId = mv.Id,
                        mv.Name,
                        mv.Created,
                        mv.MessageViewType
                    };

        query = query.Distinct();

        // The whole distinct set is loaded into memory, and ordering and paging happen afterwards.
        var monitorViews = await query
            .ToListAsync(ct);

        // Paging runs after ordering by view id, so pages are stable between calls. With s = 50
        // and t = 50, the 51st to 100th distinct views by id are returned.
        ct.ThrowIfCancellationRequested();

        // Step 2: Apply paging at application level (after distinct)
        monitorViews = monitorViews
            .OrderBy(mv => mv.MessageViewId)
            .Skip(s)
            .Take(t)
            .ToList();

        ct.ThrowIfCancellationRequested();

        // An empty page returns early and skips the metadata query.
        if (monitorViews.Count == 0)
            return [];

        // Step 2: For each MonitorView, fetch its integrations and matching metadatas
        var monitorViewIds = monitorViews.Select(mv => mv.MessageViewId).ToList();

        // monitorViewIds holds only the current page's ids, and Contains becomes an SQL IN list.
        ct.ThrowIfCancellationRequested();

        // The same length and LIKE filter is repeated here, so each view receives only the
        // metadata rows that matched and not every metadata row of its integrations.
        var data = await ctx.MonitorViewInIntegrationSet
            .Where(mi => monitorViewIds.Contains(mi.MessageView.Id))
            .Join(
                ctx.IntegrationInformationSet,
                mi => mi.Integration.Id,
                ii => ii.Integration.Id,
                (mi, ii) => new
                {
                    MessageViewId = mi.MessageView.Id,
                    IntegrationId = mi.Integration.Id,
                    MetadataName = ii.Name,
                    Value = ii.MetadataValue,
                    ii.Description,
                    mi.Integration.Name
                })
            .Where(x => x.Value != null &&
                       x.Value.Length < searchMaxValueLengthChars &&
                       EF.Functions.Like(x.Value, "%" + metadataValueSubstring + "%"))
            .ToListAsync(ct);

        // Views keep their page order by id. Each view's rows are grouped by integration id and
        // name into IntegrationInViewDto lists. The non-null assertion on Value relies on the null
        // filter in the query.
        ct.ThrowIfCancellationRequested();

        // Step 3: Transform to DTO structure
        return monitorViews.Select(mv => new MonitorViewWithIntegrationsDto(
            mv.MessageViewId,
            mv.Name,
            mv.MessageViewType,
            mv.Created,
            data
                .Where(d => d.MessageViewId == mv.MessageViewId)
                .GroupBy(d => new { d.IntegrationId, d.Name })
                .Select(g => new IntegrationInViewDto(
                    g.Key.IntegrationId,
                    g.Key.Name,
                    g.Select(x => new MetadataValueDto(x.MetadataName, x.Value!, x.Description)).ToList()))
                .ToList()))
            .ToList();
    }

    /// <inheritdoc/>
    public async Task<MonitorViewExplainResult?> ExplainAsync(string name, CancellationToken ct = default)
    {
        // The name is used as given, with no trimming or blank check, and an unmatched name
        // returns null below.
        await using var ctx = await _factory.CreateDbContextAsync(ct);

        // Step 1 — Find the monitor view by name.

        ct.ThrowIfCancellationRequested();

        // Only the needed columns are fetched. If several views share the name, no ordering
        // decides which one FirstOrDefault returns.
        var view = await ctx.MessageViewSet
            .Where(mv => mv.Name == name)
            .Select(mv => new { mv.Id, mv.Name, mv.MessageViewType, mv.Description, mv.Created, mv.Persist })
            .FirstOrDefaultAsync(ct);

        // With no view found, every later query is skipped.
        if (view == null) return null;
        // viewId ties every later query to this view.
        var viewId = view.Id;

        // Step 2 — Integrations (metadata linked through menu).

        ct.ThrowIfCancellationRequested();

        // For each link row of the view, its WhenWatchResourceProperty rows of Integration
        // metadata type with a ResourceId are taken, and ResourceId is matched against
        // IntegrationInformation ids. Left joins to the information row, the integration and the
        // metadata type keep a row even when a target is missing, filling in "(Unknown)" or
        // "(Missing)". Rows come ordered by link id, then property id.
        var integrationRows = await (
            from mvi in ctx.MonitorViewInIntegrationSet
            where mvi.MessageView.Id == viewId
            from rm in mvi.WhenWatchResourcePropertySet
            where rm.MetadataType == (int)MetadataType.Integration && rm.ResourceId != null
            from im in ctx.IntegrationInformationSet
                .Where(i => i.Id == rm.ResourceId)
                .DefaultIfEmpty()
            from ig in ctx.IntegrationSet
                .Where(i => i.Id == (im != null ? (int?)im.IntegrationId : null))
                .DefaultIfEmpty()
            from inm in ctx.MetadataTypeInformationSet
                .Where(m => m.Id == (im != null ? (int?)im.MetadataTypeId : null))
                .DefaultIfEmpty()
            orderby mvi.Id, rm.Id
            select new
            {
                // IntegrationId is null when no integration row was joined.
                IntegrationId = (int?)(ig != null ? ig.Id : null),
                IntegrationName = ig != null ? ig.Name : "(Unknown)",
                ig!.Direction,
                MetadataName = inm != null ? inm.Name : "(Unknown)",
                Value = im != null ? im.MetadataValue : "(Missing)",
                ValueSetAt = im != null ? (DateTime?)im.ChangedDateTime : null
            }).ToListAsync(ct);

        // Each distinct (id, name, direction) becomes one IntegrationInfo with its metadata in
        // query order. Rows whose integration is missing all fall into the null / "(Unknown)"
        // group.
        var integrations = integrationRows
            .GroupBy(r => new { r.IntegrationId, r.IntegrationName, r.Direction })
            .Select(g => new MonitorViewExplainResult.IntegrationInfo(
                g.Key.IntegrationId,
                g.Key.IntegrationName,
                g.Key.Direction,
                g.Select(r => new MonitorViewExplainResult.AppliedMetadata(r.MetadataName, r.Value, r.ValueSetAt)).ToList()))
            .ToList();

        // Step 2.5 — Resources whose MatchSettings target this view.

        ct.ThrowIfCancellationRequested();

        // A resource matches when its included MatchValue equals the requested name or the name of
        // this view when it is the view linked to the resource.
        var resourceRows = await (
            from r in ctx.ResourceSet
            from ms in r.MatchSettings
            from lmv in ctx.MessageViewSet
                .Where(mv => mv.Id == r.MessageViewId)
                .DefaultIfEmpty()
            where r.Deleted == false
                && ms.Include == true
                && (
                    ms.MatchValue == name
                    || (ms.MatchValue == lmv!.Name && lmv.Id == viewId)
                )
            orderby r.Id
            select new
            {
                // LogText is cut to its first 150 characters in SQL. ApplicationName is always
                // null, and CategoryName carries MonitorState.
                ResourceId = r.Id,
                r.Name,
                Description = (string?)null, // Resource.Description is not scaffolded
                StatusCode = r.Status,
                PreviousStatusCode = r.PreviousStatus,
                r.ErrorCode,
                LogText = r.LogText.Length > 150 ? r.LogText.Substring(0, 150) : r.LogText,
                ApplicationName = (string?)null,
                CategoryName = r.MonitorState,
            }).ToListAsync(ct);

        // Rows are not deduplicated, so a resource with several matching included settings appears
        // once per match.
        var resources = resourceRows
            .Select(r => new MonitorViewExplainResult.ResourceInfo(
                r.ResourceId, r.Name, r.Description,
                r.StatusCode, r.PreviousStatusCode, r.ErrorCode,
                r.LogText, r.ApplicationName, r.CategoryName))
            .ToList();

        // Step 3 — Applications: apply per (IntegrationInformation, Application) metadata.

        ct.ThrowIfCancellationRequested();

        // This mirrors step 2 for Application metadata. ResourceId points into InformationSet,
        // which leads through ClientInformation to an IntegrationInformation row, then its
        // metadata type and integration, all left-joined.
        var appRows = await (
            from mvi in ctx.MonitorViewInIntegrationSet
            where mvi.MessageView.Id == viewId
            from rm in mvi.WhenWatchResourcePropertySet
            where rm.MetadataType == (int)MetadataType.Application && rm.ResourceId != null
            from client in ctx.InformationSet
                .Where(i => i.Id == rm.ResourceId)
                .DefaultIfEmpty()
            from cim in ctx.ClientInformationSet
                .Where(c => c.Id == (client != null ? client.ClientInformationId : null))
                .DefaultIfEmpty()
            from integrationInfo in ctx.IntegrationInformationSet
                .Where(i => i.Id == (cim != null ? cim.IntegrationInformationId : null))
                .DefaultIfEmpty()
            from metadataType in ctx.MetadataTypeInformationSet
                .Where(m => m.Id == integrationInfo!.MetadataTypeId)
                .DefaultIfEmpty()
            from integration in ctx.IntegrationSet
                .Where(i => i.Id == integrationInfo!.IntegrationId)
                .DefaultIfEmpty()
            orderby rm.Id
            select new
            {
                // ResourceId and ClientInformationId are null when the corresponding rows are
                // missing.
                ResourceId = (int?)(client != null ? client.Id : null),
                ResourceName = client != null ? client.Name : "(Unknown)",
                ClientInformationId = (int?)(cim != null ? cim.Id : null),
                IntegrationId = (int?)integration!.Id,
                IntegrationName = integration != null ? integration.Name : "(Unknown)",
                MetadataName = metadataType != null ? metadataType.Name : "(Unknown)",
                MetadataValue = integrationInfo != null ? integrationInfo.MetadataValue : "(Missing)"
            }).ToListAsync(ct);

        // Rows are grouped per application, keeping ClientInformationId on the record so step 4
        // can look up categories and sources.
        var applications = appRows
            .GroupBy(r => new { r.ResourceId, r.ResourceName, r.ClientInformationId })
            .Select(g => new MonitorViewExplainResult.ApplicationInfo(
                g.Key.ResourceId,
                g.Key.ResourceName,
                g.Select(r => new MonitorViewExplainResult.AppliedIntegration(r.IntegrationId, r.IntegrationName, r.MetadataName, r.MetadataValue)).ToList(),
                g.Key.ClientInformationId))
            .ToList();

        // Step 4 — Categories and sources per application.

        ct.ThrowIfCancellationRequested();

        // Only applications with a ClientInformationId feed steps 4's lookups. With none, the
        // queries are skipped and empty row lists are used.
        var clientIds = applications.Where(a => a.ClientInformationId.HasValue).Select(a => a.ClientInformationId!.Value).ToList();

        ct.ThrowIfCancellationRequested();

        // Inner joins to MessageViewType, through MonitorViewId, and to ClientInformation drop
        // registrations missing either. The category name comes from the view type and the rule
        // name from the registration.
        var catRows = clientIds.Count == 0 ? [] : await (from cr in ctx.CategoryRegistrationSet
            where cr.Client != null && clientIds.Contains(cr.Client.Id)
            from mvt in ctx.MessageViewTypeSet.Where(t => t.Id == cr.MonitorViewId)
            from cim in ctx.ClientInformationSet.Where(c => c.Id == cr.Client!.Id)
            orderby cr.Id
            select new { ClientId = cim.Id, CategoryName = mvt.Name, RuleName = cr.Name }).ToListAsync(ct);

        // The key is ClientInformation id, matching ApplicationInfo.ClientInformationId.
        var categoriesByApp = catRows
            .GroupBy(r => r.ClientId)
            .ToDictionary(g => g.Key, g => g.Select(r => new MonitorViewExplainResult.CategoryInfo(r.CategoryName, r.RuleName)).ToList());

        // These are the same ClientInformation ids as clientIds, used here to find sources.
        var resourceIdsForSources = applications.Where(a => a.ClientInformationId.HasValue).Select(a => a.ClientInformationId!.Value).ToList();

        ct.ThrowIfCancellationRequested();

        // Collection groupings for those clients are left-joined to containers in their group that
        // are offline and have both a port and a drop folder. A grouping without such a container
        // still yields one row with a null folder.
        var srcRows = resourceIdsForSources.Count == 0 ? [] : await (
            from cg in ctx.CollectionGroupingSet
            where cg.ClientInformation != null && resourceIdsForSources.Contains(cg.ClientInformation.Id)
            from ac in ctx.ActionContainerSet
                .Where(a => a.ActionContainerGroupId == cg.ActionContainerGroupId
                    && a.Online == false && a.Port != null && a.Dropfolder != null)
                .DefaultIfEmpty()
            orderby cg.ClientInformationId, ac.Id
            select new { ClientId = cg.ClientInformationId, cg.ClientInformation!.Name, ReceiveFolder = ac != null ? ac.Dropfolder : null, ac!.Port })
            .ToListAsync(ct);

        // Sources are keyed by ClientInformationId, in grouping and container id order.
        var sourcesByApp = srcRows
            .GroupBy(r => r.ClientId)
            .ToDictionary(g => g.Key, g => g.Select(r => new MonitorViewExplainResult.SourceInfo(r.Name, r.ReceiveFolder, r.Port)).ToList());

        // Each application record is copied with `with`. An application with no dictionary entry
        // gets null categories or sources, not an empty list.
        var appsWithExtras = applications.Select(a =>
        {
            var cats = a.ClientInformationId != null && categoriesByApp.TryGetValue(a.ClientInformationId.Value, out var c) ? c : null!;
            var srcs = a.ClientInformationId != null && sourcesByApp.TryGetValue(a.ClientInformationId.Value, out var s) ? s : null!;
            return a with { Categories = cats, Sources = srcs };
        }).ToList();

        // Step 5 — Alarms with rules and resolved state.

        ct.ThrowIfCancellationRequested();

        // AlarmDestination rows whose MessageViewType id equals viewId are left-joined to their
        // message, alarm type, rule matches and metadata type. This yields one row per rule match,
        // or a single row when there is none.
        var alarmRows = await (
            from ad in ctx.AlarmDestinationSet
            where ad.MessageViewType != null && ad.MessageViewType.Id == viewId
            from am in ctx.AlarmMessageSet.Where(m => m.Id == ad.AlarmMessageId).DefaultIfEmpty()
            from at in ctx.AlarmTypeSet.Where(t => t.Id == (am != null ? (int?)am.AlarmTypeIdentifier : null)).DefaultIfEmpty()
            from arm in ctx.AlarmRuleMatchSet.Where(m => m.AlarmRule != null && m.AlarmRule.Id == ad.AlarmRuleId).DefaultIfEmpty()
            from md in ctx.MetadataTypeInformationSet.Where(m => m.Id == (arm != null ? (int?)arm.MetadataId : null)).DefaultIfEmpty()
            orderby ad.Id, arm != null ? (int?)arm.Id : null
            select new
            {
                // Nullable fields stay null when the left-joined alarm type, rule match or
                // metadata row is absent.
                AlarmId = ad.Id,
                AlarmName = at != null ? at.Name : "(Unknown)",
                AlarmRuleId = ad.AlarmRuleId,
                IsResolved = ad.Resolved,
                RuleId = (int?)(arm != null ? arm.Id : null),
                arm!.MatchValue,
                arm.MatchOperator,
                MetadataName = md != null ? md.Name : null,
                AlarmType = at != null ? at.Description : null
            }).ToListAsync(ct);

        // Each alarm becomes one AlarmInfo. Its identifier is the rule Guid when that is set and
        // not Guid.Empty, otherwise the destination id, and the flag records whether such a Guid
        // exists. Rows without a rule match are left out of the rule list, and missing names or
        // values fall back to "Name" or "". For example, destination 12 with Guid.Empty and no
        // matches gives id "12", flag false and an empty rule list.
        var alarms = alarmRows
            .GroupBy(r => new { r.AlarmId, r.AlarmName, r.AlarmRuleId, r.IsResolved, r.AlarmType })
            .Select(g => new MonitorViewExplainResult.AlarmInfo(
                (g.Key.AlarmRuleId != null && g.Key.AlarmRuleId != Guid.Empty) ? g.Key.AlarmRuleId!.Value.ToString() : g.Key.AlarmId.ToString(),
                g.Key.AlarmName,
                g.Key.AlarmRuleId is { } ruleGuid && ruleGuid != Guid.Empty,
                g.Key.IsResolved,
                g.Key.AlarmType,
                g.Where(r => r.RuleId != null)
                 .Select(r => new MonitorViewExplainResult.AlarmRuleInfo(
                     r.MetadataName ?? "Name", r.MatchValue ?? "", r.MatchOperator ?? ""))
                 .ToList()))
            .ToList();

        // The context is released before the result is assembled from the in-memory lists.
        await ctx.DisposeAsync();

        // The applications passed in are the enriched copies carrying categories and sources.
        return new MonitorViewExplainResult(view.Name, view.MessageViewType, view.Description,
            view.Persist, true, view.Created, integrations, appsWithExtras, resources, alarms);
    }
}
