using System.Data;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.LogEvents.Application;

/// <summary>
/// Reads failed log events across the log databases that hold a window (<c>cnfg.LogTable</c>). It either counts them per
/// integration, system or service, or lists the newest ones. Each event is attributed to services through its endpoint and
/// message type.
/// </summary>
/// <remarks>
/// A log database that cannot be read is reported in <c>logDatabases</c>. It is not taken as having no failures.
/// </remarks>
internal sealed partial class LogEventService : ILogEventService
{
    /// <summary>The time one request may spend reading the log databases, all of them together; see <see cref="Deadline"/>.</summary>
    private static readonly TimeSpan Budget = TimeSpan.FromSeconds(60);

    /// <summary>What counts as a failed event, returned with every answer.</summary>
    public const string FailedMeans =
        "Logged events whose log status is Error: a status the log agent's status codes map to Error, " +
        "or, without such a mapping, a negative status. Searched across all log views (not limited to the caller's log views).";

    /// <summary>The hard ceiling on the failed events a list returns.</summary>
    public const int ListHardLimit = 1000;

    /// <summary>The longest activity text a failed event carries: enough to judge a failure, not the whole log event's text.</summary>
    private const int LogTextLimit = 300;

    /// <summary>
    /// The most endpoint/message type pairs one filter may carry. It is also the most failed events (skip + take) a list
    /// pages through.
    /// </summary>
    private const int MaxPairsInFilter = 1000;

    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly ILogger<LogEventService> _logger;

    public LogEventService(IDbContextFactory<AppDbContext> dbFactory, ILogger<LogEventService> logger)
    {
        _dbFactory = dbFactory;
        _logger = logger;
    }

    /// <summary>
    /// The address a log database resolves to: a bracketed database name, optionally prefixed by a bracketed server name
    /// and a dot.
    /// </summary>
    /// <remarks>
    /// Guards a value that reaches SQL Server text.
    /// </remarks>
    [GeneratedRegex(@"^(\[[^\]]+\]\.)?\[[^\]]+\]$")]
    private static partial Regex DatabaseIdentifier();

    /* ---- Summarize: failed events per integration, system or service ---- */
    public async Task<FailureSummary> SummarizeAsync(string groupBy, FailureWindow window, string? name, int take, int skip, CancellationToken ct)
    {
        var group = NormalizeGroup(groupBy);
        (take, skip) = PagingHelper.Normalize(take, skip);

        using var deadline = Deadline(ct);
        try
        {
            return await SummarizeWithinAsync(group, window, name, take, skip, deadline.Token, ct);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw BudgetExceeded();
        }
    }

    private async Task<FailureSummary> SummarizeWithinAsync(
        string group, FailureWindow window, string? name, int take, int skip, CancellationToken budget, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(budget);

        var databases = await SelectDatabasesAsync(db, window, budget);
        var repository = await LoadRepositoryAsync(db, budget);

        // Per log database: the events in the window and the failed ones, grouped by endpoint and message type.
        var (coverage, perDatabase) = await QueryEachAsync(db, databases, budget, ct, async (connection, address, _, token) =>
        {
            var rows = new List<((int? EndPointId, int? MessageTypeId) Pair, long Total, long Failed, DateTimeOffset? First, DateTimeOffset? Last)>();
            await using var command = new SqlCommand(LogEventSql.CountsByEndPointAndMessageType(address), connection);
            AddWindow(command, window);
            await using var reader = await command.ExecuteReaderAsync(token);
            while (await reader.ReadAsync(token))
            {
                rows.Add((
                    (reader.IsDBNull(0) ? null : reader.GetInt32(0),
                     reader.IsDBNull(1) ? null : reader.GetInt32(1)),
                    reader.GetInt64(2),
                    // The failed count is converted rather than read as bigint; its SQL type follows the query's SUM.
                    Convert.ToInt64(reader.GetValue(3)),
                    reader.IsDBNull(4) ? null : reader.GetFieldValue<DateTimeOffset>(4),
                    reader.IsDBNull(5) ? null : reader.GetFieldValue<DateTimeOffset>(5)));
            }
            return rows;
        });

        var counts = new Dictionary<(int? EndPointId, int? MessageTypeId), Counts>();
        foreach (var row in perDatabase.SelectMany(static x => x))
        {
            // The same pair can come from several log databases, and their rows are summed into
            // one Counts.
            if (!counts.TryGetValue(row.Pair, out var count)) counts[row.Pair] = count = new Counts();
            count.Add(row.Total, row.Failed, row.First, row.Last);
        }

        // Resolve the (endpoint, message type) pairs to services. A pair that lacks either column, or that no service is
        // configured for, is attributed to no service and counts as unattributed.
        var byEntity = new Dictionary<int, Counts>(); // entity id -> counts, for the groups the pairs attribute to
        long totalEvents = 0, unattributed = 0;
        foreach (var (pair, count) in counts)
        {
            // Despite its name, totalEvents sums failed events over all pairs, both attributed and
            // unattributed. The per-entity TotalEvents is the all-events count instead.
            totalEvents += count.Failed;
            if (pair.EndPointId is not { } endPointId || pair.MessageTypeId is not { } messageTypeId ||
                !repository.ServicesByPair.TryGetValue((endPointId, messageTypeId), out var services))
            {
                unattributed += count.Failed;
                continue;
            }

            // With the integration or system grouping, one pair can reach several entities. Its
            // counts are then added to each of them, so the item counts can add up to more than
            // totalEvents.
            foreach (var entityId in EntitiesOf(group, services, repository))
            {
                if (!byEntity.TryGetValue(entityId, out var entity)) byEntity[entityId] = entity = new Counts();
                entity.Add(count.Total, count.Failed, count.First, count.Last);
            }
        }

        var entities = EntitiesFor(group, repository);
        string? note = null;
        List<FailureSummaryItem> items;
        if (!string.IsNullOrWhiteSpace(name))
        {
            var entity = entities.Values.FirstOrDefault(x => string.Equals(x.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
            // A named entity is returned even when it has no failures in the window. It then
            // carries the zero counts from EntitiesFor.
            items = entity is null ? [] : new(1) { WithCounts(entity, byEntity) };
            // The window and coverage already travel in the summary's window and logDatabases (easy to see and skip); the note
            // is only for the exceptional cases (a single name that matches nothing, nothing readable), never for the common case.
            note = entity is null ? $"No {group} named '{name}'." : null;
        }
        else
        {
            // Failed events descending, name order within. Entities without a failure in the window are left out, and so are
            // ids the repository does not know.
            items = byEntity
                .Where(x => x.Value.Failed > 0 && entities.ContainsKey(x.Key))
                .Select(x => WithCounts(entities[x.Key], byEntity))
                .OrderByDescending(static x => x.FailedEvents).ThenBy(static x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        return new FailureSummary(
            Info(window), FailedMeans, group, items.Skip(skip).Take(take).ToList(), items.Count, skip + take < items.Count, totalEvents, unattributed, coverage,
            note is null ? IncompleteNote(coverage) : Combine(note, IncompleteNote(coverage)));
    }

    /* ---- List: the newest failed events, optionally one integration, system or service ---- */
    public async Task<FailedEventPage> ListAsync(
        FailureWindow window, string? integrationName, string? systemName, string? serviceName, int take, int skip, CancellationToken ct)
    {
        var names = new[] { ("integration", integrationName), ("system", systemName), ("service", serviceName) }
            .Where(static x => !string.IsNullOrWhiteSpace(x.Item2)).ToList();
        if (names.Count > 1) throw new ArgumentException("Give at most one of integrationName, systemName and serviceName.");
        (take, skip) = PagingHelper.Normalize(take, skip);
        // Each database returns up to skip + take + 1 rows, so this bound also caps the rows held
        // in memory per database. For example, skip 990 and take 20 is refused.
        if (skip + take > MaxPairsInFilter)
            throw new ArgumentException($"At most {MaxPairsInFilter} failed events can be paged through (skip + take); narrow the window or the entity instead.");

        using var deadline = Deadline(ct);
        try
        {
            return await ListWithinAsync(window, names, take, skip, deadline.Token, ct);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw BudgetExceeded();
        }
    }

    private async Task<FailedEventPage> ListWithinAsync(
        FailureWindow window, List<(string Group, string Name)> names, int take, int skip, CancellationToken budget, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(budget);

        var databases = await SelectDatabasesAsync(db, window, budget);

        var repository = await LoadRepositoryAsync(db, budget);

        // The requested entity's endpoint/message type pairs filter the query; most of the time there is one pair. The filter
        // is pushed into the query as a VALUES table, and each log database returns at most skip + take + 1 rows.
        List<(int EndPointId, int MessageTypeId)>? filter = null;
        if (names.Count == 1)
        {
            var (group, entityName) = names[0];
            var entity = EntitiesFor(group, repository).Values.FirstOrDefault(x =>
                string.Equals(x.Name, (entityName ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            if (entity is null) return new(Info(window), FailedMeans, [], false, new([], [], []), $"No {group} named '{entityName}'.");
            // The filter is every pair configured for at least one service that maps to the
            // entity. For a service, that is its own pairs. For a system or integration, it is the
            // pairs of all its services.
            filter = repository.ServicesByPair.Where(x => EntitiesOf(group, x.Value, repository).Contains(entity.Id)).Select(static x => x.Key).ToList();
            if (filter.Count == 0)
                return new(Info(window), FailedMeans, [], false, new([], [], []), $"The {group} '{entity.Name}' has no endpoint and message type in a transport contract, so no logged event can be attributed to it.");
            if (filter.Count > MaxPairsInFilter)
                throw new ArgumentException($"The {group} '{entity.Name}' spans more than {MaxPairsInFilter} endpoint/message type pairs; ask per service instead.");
        }

        // Every database must return skip + take + 1 rows, because the global page can draw from
        // any of them. Paging inside each database would drop rows. For example, skip 10 and take
        // 5 asks each database for 16 rows.
        var limit = skip + take + 1; // + 1 to know whether there are more
        var (coverage, perDatabase) = await QueryEachAsync(db, databases, budget, ct, async (connection, address, database, token) =>
        {
            var rows = new List<(Guid Id, long LogID, DateTimeOffset TimeStamp, int? EndPointId, int? MessageTypeId, long LogStatus, string? Text, string? Activity, DateTime Start)>();
            var start = database.StartDate;
            await using var command = new SqlCommand(LogEventSql.FailedEvents(address, PairFilter(filter)), connection);
            AddWindow(command, window);
            command.Parameters.AddWithValue("@limit", limit);
            if (filter is not null)
                for (var i = 0; i < filter.Count; i++)
                {
                    command.Parameters.AddWithValue($"@e{i}", filter[i].EndPointId);
                    command.Parameters.AddWithValue($"@m{i}", filter[i].MessageTypeId);
                }
            await using var reader = await command.ExecuteReaderAsync(token);
            while (await reader.ReadAsync(token))
                rows.Add((
                    reader.GetGuid(0), reader.GetInt64(1), reader.GetFieldValue<DateTimeOffset>(2),
                    reader.IsDBNull(3) ? null : reader.GetInt32(3), reader.IsDBNull(4) ? null : reader.GetInt32(4),
                    reader.GetInt64(5), reader.IsDBNull(6) ? null : reader.GetString(6),
                    reader.IsDBNull(7) ? null : reader.GetString(7), start));
            return rows;
        });

        // A timestamp tie is broken by the database's StartDate and then by LogID. A LogID is only
        // unique within one database, so the newer database sorts first, which keeps the page
        // order stable across calls.
        var ordered = perDatabase.SelectMany(static x => x)
            .OrderByDescending(static r => r.TimeStamp).ThenByDescending(static r => r.Start).ThenByDescending(static r => r.LogID).ToList();
        var page = ordered.Skip(skip).Take(take).ToList();
        var endPointIds = page.Select(static r => r.EndPointId).OfType<int>().Distinct().ToList();
        var messageTypeIds = page.Select(static r => r.MessageTypeId).OfType<int>().Distinct().ToList();
        var endPointNames = await db.EndPoints.Where(x => endPointIds.Contains(x.EndPointId)).ToDictionaryAsync(static x => x.EndPointId, static x => x.Name, ct);
        var messageTypeNames = await db.MessageTypes.Where(x => messageTypeIds.Contains(x.MessageTypeId)).ToDictionaryAsync(static x => x.MessageTypeId, static x => x.Name, ct);

        var events = page
            .Select(r =>
            {
                // The services, systems and integrations that the event's endpoint/message type pair is configured for. A
                // message type belongs to several integrations and usually to several services.
                List<int> serviceIds = r.EndPointId is { } epId && r.MessageTypeId is { } mtId &&
                    repository.ServicesByPair.TryGetValue((epId, mtId), out var ids) ? ids : [];
                return new FailedEvent(
                    r.Id.ToString(),
                    r.TimeStamp,
                    r.EndPointId is { } endPointId ? endPointNames.GetValueOrDefault(endPointId) : null,
                    r.MessageTypeId is { } messageTypeId ? messageTypeNames.GetValueOrDefault(messageTypeId) : null,
                    r.LogStatus,
                    r.Text,
                    Cut(r.Activity),
                    serviceIds.Select(x => repository.Services[x].Name).Distinct().ToList(),
                    EntitiesOf("system", serviceIds, repository).Select(x => repository.Systems[x].Name).ToList(),
                    EntitiesOf("integration", serviceIds, repository).Select(x => repository.Integrations[x].Name).ToList());
            })
            .ToList();

        // If more rows survive the merge than skip + take, there is another page. The extra row
        // from each database makes this possible.
        return new FailedEventPage(Info(window), FailedMeans, events, ordered.Count > skip + take, coverage, IncompleteNote(coverage));
    }

    /// <summary>The whole sweep's deadline: one <see cref="Budget"/> across all the log databases, cancelled with the caller's token.</summary>
    private static CancellationTokenSource Deadline(CancellationToken ct)
    {
        var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(Budget);
        return deadline;
    }

    /// <summary>
    /// The refusal when the budget ran out rather than the caller cancelling. It is reported as a timeout, not as "no failures
    /// in that window", because not all the log databases in scope were read.
    /// </summary>
    private static TimeoutException BudgetExceeded() => new(
        $"Reading the log databases took longer than {Budget.TotalSeconds:0} seconds; ask for a shorter window or a single integration, system or service.");

    private static string NormalizeGroup(string groupBy)
    {
        var normalized = (groupBy ?? "").Trim().ToLowerInvariant();
        if (normalized is not ("integration" or "system" or "service"))
            throw new ArgumentException($"groupBy must be integration, system or service (got '{groupBy}').");
        return normalized;
    }

    private static FailureWindowInfo Info(FailureWindow window) => new(window.FromUtc, window.ToUtc, window.TimeZone, DateTimeOffset.UtcNow);

    /// <summary>
    /// The cut keeps LogTextLimit - 1 characters and adds an ellipsis, so the result is never
    /// longer than LogTextLimit. For example, a 500-character text becomes 299 characters plus "…",
    /// which is 300.
    /// </summary>
    private static string? Cut(string? text) => text is { Length: > LogTextLimit } ? text[..(LogTextLimit - 1)] + "…" : text;

    private static string? Combine(string? first, string? second) => first is null ? second : second is null ? first : first + " " + second;

    private static string? IncompleteNote(LogDatabaseCoverage coverage)
    {
        // Both unreadable and skipped databases count as missing.
        var missing = coverage.Unavailable.Count + coverage.NotQueried.Count;
        return missing == 0 ? null : $"Incomplete: {missing} log database(s) in this window could not be read (see logDatabases); the counts cover the others only.";
    }

    /// <summary>
    /// Builds the endpoint/message type filter as a VALUES table. Only parameter names are concatenated; the callers bind the
    /// ids.
    /// </summary>
    private static string PairFilter(List<(int EndPointId, int MessageTypeId)>? filter)
    {
        // With no filter, an empty string is spliced into the query, so all pairs in the window
        // are listed.
        if (filter is null) return "";
        var values = new StringBuilder("JOIN (VALUES ");
        // Parameters are numbered from 0 in the same order as the binding loop in ListWithinAsync.
        // For example, two pairs give (@e0,@m0),(@e1,@m1).
        for (var i = 0; i < filter.Count; i++) values.Append(i == 0 ? "" : ",").Append($"(@e{i},@m{i})");
        return values.Append(") P([EndPointId],[MessageTypeId]) ON P.[EndPointId] = E.[EndPointId] AND P.[MessageTypeId] = E.[MessageTypeId]").ToString();
    }

    /// <summary>Binds the window as <c>@from</c> and <c>@to</c>, both as <c>datetimeoffset</c> instants.</summary>
    private static void AddWindow(SqlCommand command, FailureWindow window)
    {
        command.Parameters.Add("@from", SqlDbType.DateTimeOffset).Value = window.FromUtc;
        command.Parameters.Add("@to", SqlDbType.DateTimeOffset).Value = window.ToUtc;
    }

    private static FailureSummaryItem WithCounts(FailureSummaryItem entity, Dictionary<int, Counts> byEntity) =>
        byEntity.TryGetValue(entity.Id, out var counts)
            ? entity with { FailedEvents = counts.Failed, TotalEvents = counts.Total, FirstFailureUtc = counts.First, LastFailureUtc = counts.Last }
            : entity;

    private static IEnumerable<int> EntitiesOf(string group, List<int> services, Repository repository) => group switch
    {
        "service" => services.Distinct(),
        "system" => services.Select(s => repository.Services[s].SystemId).OfType<int>().Where(repository.Systems.ContainsKey).Distinct(),
        _ => services.SelectMany(s => repository.IntegrationsByService.GetValueOrDefault(s) ?? []).Distinct(),
    };

    private static Dictionary<int, FailureSummaryItem> EntitiesFor(string group, Repository repository) => group switch
    {
        "service" => repository.Services.Values.ToDictionary(static s => s.Id, static s => new FailureSummaryItem(s.Id, s.Name, s.IsActive, 0, 0, null, null)),
        "system" => repository.Systems,
        _ => repository.Integrations,
    };

    /* ---- which log databases hold a window ---- */

    /// <summary>
    /// Returns the log databases whose <c>StartDate</c>..<c>EndDate</c> range intersects the window. <c>EndDate</c> is null
    /// while a database still takes the writes. The oldest database also answers a window that ends before it starts.
    /// </summary>
    /// <returns>One entry per log database, newest first.</returns>
    private static async Task<List<LogDb>> SelectDatabasesAsync(AppDbContext db, FailureWindow window, CancellationToken ct)
    {
        // One row per log database, which is small next to the log.
        var all = await db.LogTables.AsNoTracking().OrderBy(x => x.StartDate).ToListAsync(ct);
        // With no log database configured, both callers still answer, with empty coverage and no
        // results.
        if (all.Count == 0) return [];
        var from = window.FromUtc.UtcDateTime;
        var to = window.ToUtc.UtcDateTime;
        var oldest = all[0];
        return all
            .Where(t => t.LogTableId == oldest.LogTableId && to <= t.StartDate ||
                t.EndDate is { } end && (from <= t.StartDate && to > end || from > t.StartDate && from <= end || to > t.StartDate && to <= end) ||
                t.EndDate is null && to > t.StartDate)
            .OrderByDescending(static t => t.StartDate)
            .Select(static t => new LogDb(t.Database, t.Server, t.StartDate))
            .ToList();
    }

    /* ---- one query per log database, in turn, reported per database ---- */

    /// <summary>
    /// Runs <paramref name="query"/> against each log database in turn, over the config database's connection string. Each
    /// database's address is resolved with <c>dbo.cnfg_ufnOptimizeServerNameDatabaseName</c>.
    /// <para>
    /// A database that the budget leaves no time for is reported in <c>logDatabases.notQueried</c>. A database that cannot be
    /// opened, resolved or read is reported in <c>logDatabases.unavailable</c>. The caller's cancellation propagates.
    /// </para>
    /// </summary>
    private async Task<(LogDatabaseCoverage Coverage, List<T> Results)> QueryEachAsync<T>(
        AppDbContext db, List<LogDb> databases, CancellationToken budget, CancellationToken ct,
        Func<SqlConnection, string, LogDb, CancellationToken, Task<T>> query)
    {
        List<string> queried = [], unavailable = [], notQueried = [];
        var results = new List<T>();
        var started = DateTime.UtcNow;
        var connectionString = db.Database.GetConnectionString() ?? throw new InvalidOperationException("The config database connection string is not configured.");

        // Sequential on purpose: one connection at a time, all under one budget.
        foreach (var database in databases)
        {
            // Once the budget has run out, every remaining database goes to notQueried without a
            // connection being opened, so the sweep ends fast. If the caller cancelled instead,
            // the exception propagates and no partial answer is built.
            if (budget.IsCancellationRequested) { ct.ThrowIfCancellationRequested(); notQueried.Add(database.Name); continue; }
            try
            {
                await using var connection = new SqlConnection(connectionString);
                try
                {
                    await connection.OpenAsync(budget);
                }
                catch (InvalidOperationException ex) when (!budget.IsCancellationRequested)
                {
                    _logger.LogWarning(ex, "No connection for log database {Database}; reported as unavailable", database.Name);
                    unavailable.Add(database.Name);
                    continue;
                }

                await using var resolve = new SqlCommand("SELECT dbo.cnfg_ufnOptimizeServerNameDatabaseName(@server, @database);", connection);
                resolve.Parameters.AddWithValue("@server", database.Server);
                resolve.Parameters.AddWithValue("@database", database.Name);
                // The address reaches SQL text, so it has to match DatabaseIdentifier. A log database whose address is missing or
                // malformed joins the others in logDatabases.unavailable instead of failing the whole sweep.
                var scalar = await resolve.ExecuteScalarAsync(budget);
                // A non-string scalar (DBNull when the function returns NULL) fails the pattern
                // check just as a malformed address does. Only an address shaped like [db] or
                // [server].[db] is spliced into the query text.
                if (scalar is not string address || !DatabaseIdentifier().IsMatch(address))
                {
                    _logger.LogWarning("Log database {Database} has no usable address ({Address}); reported as unavailable", database.Name, scalar as string);
                    unavailable.Add(database.Name);
                    continue;
                }

                // The query gets the budget token, not the caller's. Because the budget is linked
                // to the caller's token, either cancellation stops the read.
                results.Add(await query(connection, address, database, budget));
                queried.Add(database.Name);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                notQueried.Add(database.Name);
            }
            catch (SqlException ex) when (!ct.IsCancellationRequested)
            {
                _logger.LogWarning(ex, "Log database {Database} could not be read; reported as unavailable", database.Name);
                unavailable.Add(database.Name);
            }
        }

        _logger.LogDebug("Failure query over {Count} log database(s) took {Elapsed}", databases.Count, DateTime.UtcNow - started);
        return (new(queried, unavailable, notQueried), results);
    }

    private sealed record LogDb(string Name, string Server, DateTime StartDate);

    private sealed record ServiceInfo(int Id, string Name, bool IsActive, int? SystemId);

    private sealed record Repository(
        Dictionary<(int EndPointId, int MessageTypeId), List<int>> ServicesByPair,
        Dictionary<int, ServiceInfo> Services,
        Dictionary<int, FailureSummaryItem> Systems,
        Dictionary<int, FailureSummaryItem> Integrations,
        Dictionary<int, List<int>> IntegrationsByService);

    private sealed class Counts
    {
        public long Total;
        public long Failed;
        public DateTimeOffset? First;
        public DateTimeOffset? Last;

        public void Add(long total, long failed, DateTimeOffset? first, DateTimeOffset? last)
        {
            Total += total;
            Failed += failed;
            // A null first or last never replaces a known value. Merging across databases keeps
            // the earliest First and the latest Last.
            First = first is not null && (First is null || first < First) ? first : First;
            Last = last is not null && (Last is null || last > Last) ? last : Last;
        }
    }
}
