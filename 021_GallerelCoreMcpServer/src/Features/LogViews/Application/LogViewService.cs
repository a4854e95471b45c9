/*
 * Reads log views from the database through a context factory, opening a fresh AppDbContext for
 * each call and disposing it before returning. Listing, searching and lookup by name run
 * precompiled queries and materialise the results before disposal. ExplainAsync first looks the
 * view up by name through GetByNameAsync. It then gathers the view's active, non-deleted members
 * and its endpoints' log-point activity with sequential queries on a second context.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.LogViews.Application;

internal sealed class LogViewService : ILogViewService
{
    /// <summary>
    /// Contexts come from a factory so each call owns a short-lived context that is never shared
    /// between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _factory;

    public LogViewService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<LogViewDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        // The compiled query runs synchronously and without the token, so cancellation is checked
        // once here after the context opens, and not again during the read.
        ct.ThrowIfCancellationRequested();

        // ToList materialises the rows before the await using disposes the context. Returning the
        // lazy query would fail when it was enumerated.
        return LogViewCompiledQueries.ListPaged(dbContext, skip, take).ToList();
    }

    public async Task<IReadOnlyList<LogViewDto>> SearchByNameAsync(
        string term, int take, int skip, CancellationToken ct = default)
    {
        // A null or blank term returns an empty list without opening a context.
        if (string.IsNullOrWhiteSpace(term))
        {
            return [];
        }

        term = term.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return LogViewCompiledQueries.SearchByName(dbContext, term, skip, take).ToList();
    }

    public async Task<LogViewDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // Null or blank names yield null without a database call. Other names are trimmed first,
        // so " Orders " looks up "Orders".
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        // Unlike the list methods, no cancellation check precedes this query, and the token is not
        // passed into it.
        return LogViewCompiledQueries.GetByName(dbContext, name);
    }

    /// <summary>
    /// Reads the view's definition (its member integrations, systems, services, endpoints, message types and log
    /// agent sources) and the activity its endpoints' log points have counted, limited to its message types when it
    /// names any.
    /// </summary>
    public async Task<LogViewExplainResult> ExplainAsync(string name, CancellationToken ct = default)
    {
        var view = await GetByNameAsync(name, ct);
        if (view is null)
        {
            // When no view matches, null is returned despite the non-nullable return type, which
            // the null-forgiving operator hides. Callers must check for it.
            return null!;
        }

        // A second context is needed because GetByNameAsync disposed its own. The queries below
        // are awaited one at a time because a DbContext does not support concurrent operations.
        await using var db = await _factory.CreateDbContextAsync(ct);
        var id = view.Id;
        var description = await db.MessageViews.Where(mv => mv.MessageViewId == id).Select(mv => mv.Description).FirstOrDefaultAsync(ct);

        // Each membership list keeps only active, non-deleted members, and a missing integration
        // description becomes an empty string.
        var integrations = await db.IntegrationsInMessageViews
            .Where(x => x.MessageViewId == id && x.Integration.IsActive && !x.Integration.IsDeleted)
            .Select(x => new LogViewExplainResult.IntegrationInfo(x.Integration.IntegrationId, x.Integration.Name, x.Integration.Description ?? ""))
            .ToListAsync(ct);

        var systems = await (from x in db.SystemsInMessageViews
                             join s in db.Systems on x.SystemId equals s.SystemId
                             where x.MessageViewId == id && s.IsActive && !s.IsDeleted
                             select new LogViewExplainResult.SystemInfo(s.SystemId, s.Name, s.Description ?? "")).ToListAsync(ct);

        // A service with no system gets an empty system name.
        var services = await (from x in db.ServicesInMessageViews
                              join s in db.Services on x.ServiceId equals s.ServiceId
                              where x.MessageViewId == id && s.IsActive && !s.IsDeleted
                              select new LogViewExplainResult.ServiceInfo(s.ServiceId, s.Name, s.Direction, s.System != null ? s.System.Name : "")).ToListAsync(ct);

        // The inner join with EndPointTypes drops any endpoint whose type id has no row there.
        var endPoints = await (from x in db.EndPointsInMessageViews
                               join t in db.EndPointTypes on x.EndPoint.EndPointTypeId equals t.EndPointTypeId
                               where x.MessageViewId == id && x.EndPoint.IsActive && !x.EndPoint.IsDeleted
                               select new LogViewExplainResult.EndPointInfo(x.EndPoint.EndPointId, x.EndPoint.Name, x.EndPoint.URI, t.Name, x.EndPoint.Direction)).ToListAsync(ct);

        var messageTypes = await db.MessageTypesInMessageViews
            .Where(x => x.MessageViewId == id && x.MessageType.IsActive && !x.MessageType.IsDeleted)
            .Select(x => new LogViewExplainResult.MessageTypeInfo(x.MessageType.MessageTypeId, x.MessageType.Name, x.MessageType.DaysToKeepEvents))
            .ToListAsync(ct);

        var sources = await db.LogAgentSourcesInMessageViews
            .Where(x => x.MessageViewId == id && x.LogAgentSource.IsActive && !x.LogAgentSource.IsDeleted)
            .Select(x => new LogViewExplainResult.LogAgentSourceInfo(x.LogAgentSource.LogAgentSourceId, x.LogAgentSource.Name))
            .ToListAsync(ct);

        var endPointIds = endPoints.Select(e => e.Id).ToList();
        var messageTypeIds = messageTypes.Select(m => m.Id).ToList();
        // Covers the log points of the endpoints found above, and an empty message-type list
        // applies no type filter. A null message type counts as id 0, so such points are kept only
        // when the filter is empty or lists 0. For example, endpoints [5, 7] with no message types
        // give every log point of 5 and 7, newest LastSeen first. With types [3], only type-3
        // points remain, and with no endpoints the result is empty.
        var activity = await db.LogPoints
            .Where(lp => endPointIds.Contains(lp.EndPointId) && (messageTypeIds.Count == 0 || messageTypeIds.Contains(lp.MessageTypeId ?? 0)))
            .OrderByDescending(lp => lp.LastSeen)
            .Select(lp => new LogViewExplainResult.LogActivityInfo(lp.EndPoint.Name, lp.MessageType != null ? lp.MessageType.Name : "", lp.Count, lp.FirstSeen, lp.LastSeen))
            .ToListAsync(ct);

        // A missing view description falls back to an empty string. Id, name, status and creation
        // time come from the lookup DTO.
        return new LogViewExplainResult(
            new LogViewExplainResult.LogViewInfo(view.Id, view.Name, description ?? "", view.IsActive, view.CreatedUtc),
            integrations, systems, services, endPoints, messageTypes, sources, activity);
    }
}
