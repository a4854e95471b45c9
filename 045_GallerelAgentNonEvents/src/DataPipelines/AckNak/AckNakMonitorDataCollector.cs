/*
 * Evaluates one acknowledgment view per call and returns a single result that carries one outcome:
 * skipped, paused, endpoint-name problems, a group-by configuration error, correlation groups, or
 * a search failure. CollectAsync runs a fixed sequence: the active-dates gate, then endpoint-name
 * validation, then the group-by search and projection. Endpoint-name lookups are shared within a
 * cycle through a dictionary that is replaced at each cycle start. Healthy groups stay in a health
 * cache across cycles, and the cache is cleared on a settings reload or a day change. Query
 * durations are measured across every search for a view and reported once per call.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Evaluates configured <see cref="AckNackView"/>s once per collection interval and emits one
/// <see cref="AckNakMonitoringUnionType"/> result per configured view through the
/// <see cref="MonitorViewCollectorBase{TView,TRuleset}"/> pipeline.
/// </summary>
public sealed class AckNakMonitorDataCollector : MonitorViewCollectorBase<AckNackView, AckNakMonitoringUnionType>
{
    /// <summary>
    /// Holds healthy groups across cycles. Entries are dropped all at once on a settings reload or
    /// a local day change, and one by one when a group goes over the error threshold or gets a
    /// verdict that cannot be cached.
    /// </summary>
    private readonly IAckNakGroupHealthCache _groupHealth;
    /// <summary>
    /// Performs the endpoint-name lookups. Its own state is reset on every settings reload.
    /// </summary>
    private readonly IEndpointNameCheckService _endpointNameCheck;
    /// <summary>
    /// Stays null until the first cycle, so the first cycle never counts as a day change.
    /// </summary>
    private DateTime? _lastCycleLocalDate;

    // Reset at every cycle (OnCycleStarting): deduplicates the endpoint-name lookups within one cycle.
    private ConcurrentDictionary<string, Lazy<Task<EndpointNameCheckOutcome>>> _cycleEndpointNameChecks = new(StringComparer.Ordinal);

    // A missing configured endpoint name is reported every cycle, but the log message is produced once per
    // service day: one entry per view and endpoint name, cleared at the day change (OnCycleStarting) and on a
    // settings reload.
    private readonly ConcurrentDictionary<string, byte> _loggedEndpointNameProblems = new(StringComparer.Ordinal);

    /// <summary>
    /// Initializes a new instance of the <see cref="AckNakMonitorDataCollector"/> class.
    /// </summary>
    public AckNakMonitorDataCollector(
        ILogger<AckNakMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        IFlowSearchService flowSearch,
        ILogViewService logViewService,
        IResourceLifecycleTracker<ResourceKey> resourceLifecycleTracker,
        CategoryTypeService categoryTypes,
        TimeProvider timeProvider,
        IScheduleLifecycleService scheduleLifecycle,
        IOAuthTokenService oAuthTokenService,
        IMonitoredViewReporter durationStatistics,
        IAckNakGroupHealthCache groupHealth,
        IEndpointNameCheckService endpointNameCheck)
        : base(logger, settings, flowSearch, logViewService, resourceLifecycleTracker,
            categoryTypes, timeProvider, scheduleLifecycle, oAuthTokenService, durationStatistics)
    {
        // Both dependencies are required, because the collect paths call them without null checks.
        _groupHealth = groupHealth ?? throw new ArgumentNullException(nameof(groupHealth));
        _endpointNameCheck = endpointNameCheck ?? throw new ArgumentNullException(nameof(endpointNameCheck));
    }

    /// <inheritdoc />
    /// <remarks>A <c>SaveSettings</c> (or restart) may add, remove or re-point views: invalidate the whole
    /// per-view group-health cache so it is never consulted across a configuration change, and clear the
    /// endpoint-name result cache and dedupe state so retained/modified views re-check once and a corrected endpoint
    /// name leads to a fresh lookup.</remarks>
    protected override void OnSettingsReloaded()
    {
        _groupHealth.InvalidateAll();
        _endpointNameCheck.Reset();
        _loggedEndpointNameProblems.Clear();
    }

    /// <inheritdoc />
    /// <remarks>At a day change the per-group health cache is invalidated and the logged endpoint-name problems
    /// are cleared; the per-cycle endpoint-name lookups are reset every cycle.</remarks>
    protected override void OnCycleStarting(CycleClock clock)
    {
        var day = clock.Local.Date;

        // The pattern only matches once a previous cycle has stored a date. For example, a
        // previous local date of the 3rd and a current one of the 4th clears the cache, while two
        // cycles on the 4th do not.
        if (_lastCycleLocalDate is { } previous && previous != day)
        {
            _groupHealth.InvalidateAll();
            _loggedEndpointNameProblems.Clear();
        }

        _lastCycleLocalDate = day;
        // The dictionary is replaced rather than cleared. A CheckEndpointNamesAsync call still
        // running from the previous cycle keeps the instance it captured, and the new cycle starts
        // with no cached tasks, faulted ones included.
        _cycleEndpointNameChecks = new ConcurrentDictionary<string, Lazy<Task<EndpointNameCheckOutcome>>>(StringComparer.Ordinal);
    }

    /// <inheritdoc/>
    protected override ViewType ViewType => ViewType.AckNak;

    /// <inheritdoc/>
    protected override string DisplayName => "ACK/NAK";

    /// <inheritdoc/>
    protected override int CategoryId => CategoryTypes.AckNak.CategoryId;

    /// <inheritdoc/>
    protected override IReadOnlyList<SourceType> HandledSourceTypes => [SourceType.AckNak];

    /// <inheritdoc/>
    protected override IReadOnlyList<AckNackView> GetViews(Monitoring config) => config.AckNackViews;

    /// <inheritdoc/>
    protected override ViewParallelismSetting MaxParallelismSetting => ViewParallelism.AckNak;

    /// <inheritdoc/>
    protected override MonitorUnionType CreateMessage(AckNakMonitoringUnionType result, TimeSpan interval, SourceType type) =>
        new()
        {
            Type = type,
            AckNakType = result,
            ResourceUpdateInterval = interval
        };

    /// <inheritdoc/>
    protected override SourceType MapToSourceType(int categoryId) => SourceType.AckNak;

    /// <inheritdoc />
    /// <remarks>
    /// Sequencing: the active dates gate, then the endpoint-name check — an unknown configured endpoint name yields
    /// an <see cref="AckNakMonitoringUnionType"/> carrying <see cref="AckNakMonitoringUnionType.EndpointNameProblems"/>
    /// — then the group-by flow search and projection.
    /// </remarks>
    protected override async Task<IReadOnlyList<AckNakMonitoringUnionType>> CollectAsync(
        AckNackView view, CycleClock clock, CollectionMode mode, CancellationToken token)
    {
        // A null view name becomes empty, so the result fields and log templates never receive
        // null.
        var name = view.Name ?? string.Empty;

        // In SkipQuery mode no query runs: a view that has already been evaluated returns nothing, and a view that
        // suppresses the restart/save trigger reports StartupTriggerSuppressed.
        if (mode == CollectionMode.SkipQuery)
        {
            // A view that already has evaluated state returns an empty list. The pipeline
            // therefore gets no result for it in this mode rather than a placeholder.
            if (HasEvaluatedState(view.ConfigurationId))
            {
                return [];
            }

            if (SuppressesRestartAndSaveTrigger(view))
            {
                return
                [
                    new AckNakMonitoringUnionType
                    {
                        // The view description fills both description fields here, while the
                        // normal result below sets only Description.
                        Application = name, Name = name, ConfigurationId = view.ConfigurationId, Description = view.Description,
                        ApplicationDescription = view.Description, CategoryId = CategoryId,
                        Outcome = CollectorOutcome.StartupTriggerSuppressed
                    }
                ];
            }
        }

        // Each path below sets at most one outcome field on this shared result: PausedUntilUtc,
        // EndpointNameProblems, GroupByConfigError, Groups or FlowSearchException.
        var result = new AckNakMonitoringUnionType
        {
            Application = name,
            Name = name,
            ConfigurationId = view.ConfigurationId,
            Description = view.Description,
            CategoryId = CategoryId
        };

        // The cycle time is converted to DateTimeOffset once, so the clear-date comparison and the
        // date-range calculation use the same instant.
        var now = (DateTimeOffset)clock.Utc;

        // Active dates gate: a clear date still ahead of the current processing UTC pauses the view until then.
        if (view.ClearDateTimeUTC is { } overrideStart && overrideStart > now)
        {
            // The comparison is strict. A clear date equal to the current time does not pause the
            // view, and the query runs.
            Logger.LogDebug("ACK/NAK view '{Name}' not queried: its override start date time {OverrideStart} is still ahead",
                name, FormatLocal(overrideStart));
            result.PausedUntilUtc = overrideStart; // suppress the query until the start point passes
            return [result];
        }

        // Endpoint-name validation: an unknown configured endpoint name suppresses the query for this cycle and is
        // reported on the result.
        var problems = await CheckEndpointNamesAsync(view, token).ConfigureAwait(false);
        // Any problem stops the call before a date range is built or a search runs, so an unknown
        // name never costs a flow search.
        if (problems.Count > 0)
        {
            result.EndpointNameProblems = problems;
            return [result];
        }

        // The computed range feeds both the search URI and the debug log below.
        var (fromDate, toDate) = AckNakQueryHelper.CalculateDateRange(view, now);

        var uri = FlowSearchHelper.FixUri(view, fromDate, toDate, view.SearchMaxNumberOfGroups,
            1);
        var (convertedClearDate, clearDateEvaluation) = FormatClearDate(view.ClearDateTimeUTC, fromDate);

        Logger.LogDebug("ACK/NAK view '{Name}' active dates {From} => {To}, ClearDateTime: {ClearDateTime} ({ClearDateTimeEvaluation})",
            name, FormatLocal(fromDate), FormatLocal(toDate), convertedClearDate, clearDateEvaluation);

        // The lazy flag decides which projection runs later: per-group event fetches or a direct
        // projection of the returned groups.
        var lazy = await LogViewService.IsGroupByLazyLoadingAsync(view, uri, token).ConfigureAwait(false);

        // A preset time interval selected on the log view is refused before the search runs.
        await PresetTimeIntervalGuardHelper.ThrowIfPresetSelectedAsync(
            () => LogViewService.GetLogView(view, token), view).ConfigureAwait(false);

        // The query durations of this view are measured and reported in the finally below, whichever return or
        // exception path leaves the block.
        var measured = NewQueryDurationAccumulator();

        // The outer try/finally also covers exceptions the inner filter lets through when
        // cancellation is requested, so the duration is reported on those paths too.
        try
        {
            InternalSearchResult search;

            try
            {
                search = await measured.MeasureAsync(() => FlowSearch.DoFlowSearch(view, uri, lazy, false, token))
                    .ConfigureAwait(false);

                // A search that does not come back grouped sets the configuration-error flag and
                // returns without Groups or View.
                if (!search.IsGroupBy)
                {
                    result.GroupByConfigError = true;
                    return [result];
                }

                // View is attached only once the search has succeeded and is grouped.
                result.View = view;

                // The lazy path can run one extra measured search per group. The non-lazy path
                // projects the groups already returned by the search.
                result.Groups = lazy
                    ? await ProjectLazyGroupsAsync(view, search, clock, measured, token).ConfigureAwait(false)
                    : AckNakQueryHelper.Project(search.Groups);

                Logger.LogDebug("ACK/NAK view '{Name}' found {GroupCount} correlation group(s) with {EventCount} log event(s)",
                    name, result.Groups.Count, result.Groups.Sum(g => g.EventCount));
                return [result];
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                // The exception filter lets failures during cancellation propagate unlogged. Every
                // other failure is logged and then stored on the result rather than rethrown.
                Logger.LogError(ex, "Failed to evaluate ACK/NAK view '{Name}'", name);

                // Unless the failure already is a FlowSearchRequestException, a refused window on the log view
                // replaces the original failure.
                Exception failure = ex;

                // If the window helper returns normally, the original exception stays as the
                // reported failure. Only a FlowSearchRequestException it throws replaces that
                // failure.
                if (ex is not FlowSearchRequestException)
                {
                    try
                    {
                        await PresetTimeIntervalGuardHelper.ThrowIfWindowRefusedAsync(
                            () => LogViewService.GetLogView(view, token), view, ex).ConfigureAwait(false);
                    }
                    catch (FlowSearchRequestException requestFailure)
                    {
                        failure = requestFailure;
                    }
                }

                // The failure travels on the result, so the pipeline still receives one result for
                // this view.
                result.FlowSearchException = failure;
                return [result];
            }
        }
        finally
        {
            // This runs after early returns as well, including the config-error and success paths.
            ReportQueryDuration(view, clock, measured);
        }
    }

    /// <summary>
    /// Validates every endpoint name configured on the view's matching events against the Repository Model. The
    /// checks are deduplicated per cycle through a per-name lazy task; every name that is not found is returned as a
    /// problem.
    /// </summary>
    private async Task<IReadOnlyList<EndpointNameProblem>> CheckEndpointNamesAsync(
        AckNackView view, CancellationToken token)
    {
        // Views without endpoint matching skip validation entirely and return no problems.
        if (!view.EndPointMatching)
        {
            return [];
        }

        // Names are deduplicated without regard to case, so "Orders" and "ORDERS" are checked and
        // reported once, under the first spelling.
        var distinctNames = view.MatchingEvents
            .SelectMany(expectedEvent => EndpointReferences.Parse(expectedEvent.EndPointId).Names)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (distinctNames.Count == 0)
        {
            return [];
        }

        // Captured once, so a cycle start that swaps the field mid-call does not split this view's
        // lookups across two dictionaries.
        var checks = _cycleEndpointNameChecks;
        var root = EndpointNameCheckService.ServiceRoot(view);
        var credentials = LogApiClientFactory.CredentialFingerprint(view);
        var problems = new List<EndpointNameProblem>();

        foreach (var endpointName in distinctNames)
        {
            // The key combines service root, credential fingerprint and the upper-cased name. Two
            // views pointing at the same root with the same credentials and the name "Orders"
            // therefore share one lookup per cycle.
            var key = $"{root}|{credentials}|{endpointName.ToUpperInvariant()}";
            // The Lazy wrapper means only one CheckAsync starts per key even when GetOrAdd races.
            // The winning caller's view and token are used, and its task, faulted or not, serves
            // every view for the rest of the cycle.
            var check = checks.GetOrAdd(key, _ => new Lazy<Task<EndpointNameCheckOutcome>>(
                () => _endpointNameCheck.CheckAsync(view, endpointName, token)));

            // Only NotFound counts as a problem. Any other outcome lets the view proceed.
            var outcome = await check.Value.ConfigureAwait(false);

            if (outcome == EndpointNameCheckOutcome.NotFound)
            {
                problems.Add(new EndpointNameProblem(endpointName));
                LogEndpointNameNotFoundOncePerDay(view, endpointName);
            }
        }

        return problems;
    }

    /// <summary>
    /// Logs the not-found problem once per service day per view and endpoint name: the check itself runs every cycle (so a
    /// corrected endpoint name leads to a fresh lookup), but a missing name is reported every cycle and the
    /// message repeated that often was pure noise.
    /// </summary>
    private void LogEndpointNameNotFoundOncePerDay(AckNackView view, string endpointName)
    {
        // TryAdd returns false once this view and upper-cased name have been logged since the last
        // clear, so the warning is skipped.
        if (!_loggedEndpointNameProblems.TryAdd($"{view.ConfigurationId}|{endpointName.ToUpperInvariant()}", 0))
        {
            return;
        }

        Logger.LogWarning(
            "ACK/NAK view '{Name}' is not evaluated: Endpoint name '{EndpointName}' was not found in the Gallerel Repository Model.",
            view.Name, endpointName);
    }

    /// <summary>
    /// Projects the lazy group-by search results: groups verified healthy are skipped, a group over the error threshold
    /// is returned alone, groups on ignored dates are dropped, and every remaining group has its events fetched and
    /// evaluated until one evaluates Error.
    /// </summary>
    private async Task<IReadOnlyList<AckNakCorrelationGroup>> ProjectLazyGroupsAsync(
        AckNackView view, InternalSearchResult search, CycleClock clock,
        QueryDurationAccumulator measured, CancellationToken token)
    {
        var name = view.Name ?? string.Empty;
        // A missing query list becomes empty, so the method returns no groups and logs an empty
        // distribution.
        var queries = search.LazyGroupQueries ?? [];

        // Group-health cache lookup: a group verified healthy with the same correlation values, event count and
        // last log date time needs no event search.
        var evaluableQueries = queries.Where(query => !_groupHealth.IsHealthy(
            name, AckNakHelper.GetGroupByValues(query.Values), query.NumberOfEvents, query.LastLogDateTime)).ToList();

        // A group whose count exceeds the error threshold already classifies Error: its health entry is invalidated
        // and only that group is returned, so the per-group event queries are skipped this cycle.
        var overThreshold = evaluableQueries.FirstOrDefault(query =>
            AckNakEvaluator.ExceedsMaxEventsError(view, query.NumberOfEvents));

        // The first over-threshold query in search order wins. The skipped-queries count in the
        // log is every evaluable query, including this one.
        if (overThreshold is not null)
        {
            _groupHealth.Invalidate(name, AckNakHelper.GetGroupByValues(overThreshold.Values));
            Logger.LogDebug(
                "ACK/NAK view '{Name}' group '{GroupByValues}' holds {EventCount} log event(s), over the error threshold {ErrorThreshold}: {SkippedQueries} per-group event queries skipped this cycle.",
                name, AckNakHelper.GetGroupByValues(overThreshold.Values), overThreshold.NumberOfEvents,
                view.MaxEventsInGroupErrorThreshold, evaluableQueries.Count);

            return
            [
                new AckNakCorrelationGroup
                {
                    // The group is returned without Events, because no per-group fetch ran for it.
                    Values = overThreshold.Values,
                    EventCount = overThreshold.NumberOfEvents,
                    FirstLogDateTime = overThreshold.FirstLogDateTime,
                    LastLogDateTime = overThreshold.LastLogDateTime
                }
            ];
        }

        // Groups that fall wholly on an ignored date skip their per-group events query.
        evaluableQueries = SkipGroupsOnIgnoreDates(view, evaluableQueries, clock);

        // Holds groups in fetch order. When a group evaluates Error, that group is the last entry.
        var groups = new List<AckNakCorrelationGroup>();

        // Every fetched group's event count, in fetch order, for the event distribution log.
        var eventCounts = new List<int>();

        // Counts cache writes only for the summary log below.
        var recorded = 0;

        // Filters are computed once and reused for every group fetch.
        var messageTypeFilters = AckNakQueryHelper.GetMessageTypeFilters(view);

        foreach (var query in evaluableQueries)
        {
            // Each fetch adds to the same accumulator as the main search, so the reported duration
            // covers all of them.
            var events = await measured.MeasureAsync(
                () => FlowSearch.FetchLazyGroupEvents(view, query, messageTypeFilters, token)).ConfigureAwait(false);
            eventCounts.Add(events.Count);

            var group = new AckNakCorrelationGroup
            {
                Values = query.Values,
                Events = AckNakQueryHelper.ProjectEvents(events),
                EventCount = query.NumberOfEvents,
                FirstLogDateTime = query.FirstLogDateTime,
                LastLogDateTime = query.LastLogDateTime
            };

            // The group is added before evaluation, so an Error group is part of the returned
            // list.
            groups.Add(group);

            var verdict = AckNakEvaluator.EvaluateGroup(view, group, clock);

            // A cacheable verdict stores the event count and last log date time. The lookup at the
            // top of this method matches only while both stay unchanged. For example, an entry
            // stored with 3 events is bypassed next cycle if the group reports 4.
            if (verdict.IsCacheable)
            {
                _groupHealth.MarkHealthy(name, AckNakHelper.GetGroupByValues(group), query.NumberOfEvents, query.LastLogDateTime);
                recorded++;
            }
            else
            {
                // A previously healthy group that no longer evaluates Healthy must not linger in the cache
                // (the next cycle would re-verify it as healthy through the health shortcut).
                _groupHealth.Invalidate(name, AckNakHelper.GetGroupByValues(group));
            }

            // Remaining queries are neither fetched nor evaluated. With five queries and the third
            // evaluating Error, three groups are returned and three counts are logged.
            if (verdict.StatusCode == ResourceStatusCodeDto.Error)
            {
                break;
            }
        }

        // The distribution is logged even when no group was fetched.
        AckNakQueryHelper.LogGroupEventDistribution(view, eventCounts, Logger);

        // The caching summary is only logged when at least one group was stored.
        if (recorded > 0)
        {
            Logger.LogDebug("ACK/NAK view '{Name}' cached {HealthyGroups} healthy correlation group(s) for {Lifetime}.",
                name, recorded, AckNakGroupHealthCache.EntryLifetime);
        }

        return groups;
    }

    /// <summary>
    /// Drops the lazy queries whose whole group falls on an ignored date, skipping their per-group events query, and
    /// logs the view's ignore dates and the skipped groups when any group is skipped.
    /// </summary>
    private List<LazyGroupQuery> SkipGroupsOnIgnoreDates(
        AckNackView view, List<LazyGroupQuery> queries, CycleClock clock)
    {
        // Without ignore dates, the same list instance is returned untouched.
        if (view.IgnoreDates.Count == 0)
        {
            return queries;
        }

        // A lookup returns an empty sequence for a missing key, so both the true and false lookups
        // below are safe when every group falls on one side.
        var groups = queries.ToLookup(query =>
            NonEventsHelper.IsOnIgnoreDate(query.FirstLogDateTime, query.LastLogDateTime, view.IgnoreDates));
        var skipped = groups[true].Select(query => AckNakHelper.GetGroupByValues(query.Values)).ToList();

        // When nothing falls on an ignored date, the original list is returned and nothing is
        // logged.
        if (skipped.Count == 0)
        {
            return queries;
        }

        Logger.LogDebug(
            "ACK/NAK view '{Name}' ignore dates: {IgnoreDates}, skipped {SkippedGroups} of {GroupCount} correlation group(s) before fetching their events — the whole group falls on the ignored date{ExampleGroups}",
            view.Name,
            string.Join(", ", view.IgnoreDates.Select(igd => NonEventsHelper.DescribeIgnoreDate(igd, clock.LocalNow))),
            skipped.Count, queries.Count,
            AckNakHelper.DescribeSkippedGroups(skipped));

        // The lookup preserves the input order within the false key, so the fetch order stays the
        // search order.
        return groups[false].ToList();
    }
}
