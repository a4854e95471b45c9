using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Collects the evaluation input for ACK/NAK resources from one Log View
/// search per view, grouped by the view's Group By fields.
/// Errors and configuration problems travel as data, never as exceptions.
/// </summary>
public sealed class AckNakMonitorDataCollector(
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
    IAckNakGroupHealthCache groupHealth)
    : MonitorViewCollectorBase<AckNackView, AckNakMonitoringUnionType>(logger, settings, flowSearch, logViewService,
        resourceLifecycleTracker, categoryTypes, timeProvider, scheduleLifecycle, oAuthTokenService, durationStatistics)
{
    /// <summary>
    /// Fails at construction rather than on the first cycle that reaches the health cache.
    /// </summary>
    readonly IAckNakGroupHealthCache _groupHealth = groupHealth ?? throw new ArgumentNullException(nameof(groupHealth));

    /// <summary>
    /// Cached health verdicts were reached under the old thresholds and ignore dates, so a settings
    /// reload drops all of them.
    /// </summary>
    protected override void OnSettingsReloaded() => _groupHealth.InvalidateAll();

    protected override ViewType ViewType => ViewType.AckNak;
    protected override string DisplayName => "ACK/NAK";
    protected override int CategoryId => CategoryTypes.AckNak.CategoryId;

    protected override IReadOnlyList<SourceType> HandledSourceTypes => [SourceType.AckNak];

    protected override IReadOnlyList<AckNackView> GetViews(Monitoring config) => config.AckNackViews;

    protected override MonitorUnionType CreateMessage(AckNakMonitoringUnionType result, TimeSpan interval, SourceType type)
    {
        return new MonitorUnionType
        {
            Type = type,
            AckNakType = result,
            ResourceUpdateInterval = interval
        };
    }

    protected override SourceType MapToSourceType(int categoryId) => SourceType.AckNak;

    protected override async Task<IReadOnlyList<AckNakMonitoringUnionType>> CollectAsync(
        AckNackView view, CycleClock clock, CollectionMode mode, CancellationToken token)
    {
        // A missing view name becomes an empty string. That string is then used both as the
        // resource name and as the health-cache key for this view.
        string name = view.Name ?? string.Empty;

        // When the query is skipped and the view already has an evaluated
        // state, no new message is produced for this cycle.
        if (mode == CollectionMode.SkipQuery)
        {
            if (HasEvaluatedState(view.ConfigurationId))
            {
                return [];
            }

            // This path is reached only in SkipQuery mode for a view with no evaluated state yet.
            // The message carries an outcome but no View or Groups.
            if (SuppressesRestartAndSaveTrigger(view))
            {
                return
                [
                    new AckNakMonitoringUnionType
                    {
                        Application = name,
                        Name = name,
                        ConfigurationId = view.ConfigurationId,
                        Description = view.Description,
                        ApplicationDescription = view.Description,
                        CategoryId = CategoryId,
                        Outcome = CollectorOutcome.StartupTriggerSuppressed
                    }
                ];
            }
        }

        // From here on, exactly one result is returned per view, whether the search succeeds, hits
        // a configuration problem or throws.
        AckNakMonitoringUnionType result = new()
        {
            Application = name,
            Name = name,
            ConfigurationId = view.ConfigurationId,
            Description = view.Description,
            CategoryId = CategoryId
        };

        // One instant from the cycle clock drives the date range, so the range and the ignore-date
        // checks agree within a cycle.
        DateTimeOffset now = clock.Utc;
        (DateTimeOffset fromDateTime, DateTimeOffset toDateTime) = AckNakQueryHelper.CalculateDateRange(view, now);
        string uri = FlowSearchHelper.FixUri(view, fromDateTime, toDateTime, view.SearchMaxNumberOfGroups);
        Logger.LogDebug("ACK/NAK view '{Name}' active dates {From} => {To}, ClearDateTime: {ClearDateTime}",
            name, FormatLocal(fromDateTime), FormatLocal(toDateTime), FormatClearDate(view.ClearDateTimeUTC, fromDateTime));

        // Whether groups arrive lazily decides how Groups is built below.
        bool lazy = await LogViewService.IsGroupByLazyLoadingAsync(view, uri, token).ConfigureAwait(false);

        // The whole cycle decomposes into measurable parts: the overview search
        // plus every lazy per-group event fetch. All of them together are the
        // view's query duration — tracked below in finally, even on cancel/error.
        QueryDurationAccumulator measured = NewQueryDurationAccumulator();

        try
        {
            InternalSearchResult fullResult = await measured.MeasureAsync(() => FlowSearch.DoFlowSearch(view, uri, lazy, false, token)).ConfigureAwait(false);

            // A search without grouping cannot be correlated. Groups and View stay unset, and the
            // processor reports the Group By error.
            if (!fullResult.IsGroupBy)
            {
                result.GroupByConfigError = true;
                return [result];
            }

            result.View = view;
            // Lazy results hold only per-group counts and need the extra fetching step. Eager
            // results already contain their events.
            result.Groups = lazy
                ? await ProjectLazyGroupsAsync(view, fullResult, clock, measured, token).ConfigureAwait(false)
                : AckNakQueryHelper.Project(fullResult.Groups);

            Logger.LogDebug("ACK/NAK view '{Name}' found {GroupCount} correlation group(s) with {EventCount} log event(s)",
                name, result.Groups.Count, result.Groups.Sum(g => g.EventCount));
        }
        catch (Exception exception) when (!token.IsCancellationRequested)
        {
            Logger.LogError(exception, "Failed to evaluate ACK/NAK view '{Name}'", name);
            result.FlowSearchException = exception;
        }
        finally
        {
            // Every attempt contributes its duration — including ones aborted
            // by cancellation, because a slow query that gets cut off is
            // exactly the one worth seeing in monitoring statistics.
            ReportQueryDuration(view, clock, measured);
        }

        return [result];
    }

    /// <summary>
    /// Lazy loading delivers, per group, only the event count. A group that
    /// already holds more events than the Error threshold is turned into a
    /// correlation group without events and without running its event query —
    /// transferring ten thousand events to count them past a threshold of a few
    /// hundred is wasted work.
    /// A healthy group whose overview numbers match a recent evaluation is
    /// served from the agent's health cache and skips its event query too.
    /// </summary>
    async Task<IReadOnlyList<AckNakCorrelationGroup>> ProjectLazyGroupsAsync(
        AckNackView view, InternalSearchResult search, CycleClock clock,
        QueryDurationAccumulator measured, CancellationToken token)
    {
        string name = view.Name ?? string.Empty;
        // A missing lazy-query list is treated as no groups, which yields an empty Groups list
        // rather than an error.
        List<LazyGroupQuery> lazyQueries = search.LazyGroupQueries ?? [];

        // Groups the cache vouches for are projected from the overview numbers
        // without the per-group round trip; everything else keeps its query.
        ILookup<bool, LazyGroupQuery> cached = lazyQueries
            .ToLookup(query => _groupHealth.IsHealthy(name, AckNakHelper.GetGroupByValues(query.Values), query.NumberOfEvents, query.LastLogDateTime));
        List<LazyGroupQuery> queries = cached[false].ToList();

        // The first query group that is already past the Error threshold decides
        // the evaluation, before a response is even fetched for it. Its health
        // entry is dropped — it is the group most recently seen unhealthy.
        LazyGroupQuery? exceeding = queries
            .FirstOrDefault(query => AckNakEvaluator.ExceedsMaxEventsError(view, query.NumberOfEvents));
        // Only the first exceeding group is returned, with no events. Every other group, fetched
        // or not, is absent from this cycle's result.
        if (exceeding is not null)
        {
            _groupHealth.Invalidate(name, AckNakHelper.GetGroupByValues(exceeding.Values));
            Logger.LogDebug("ACK/NAK view '{Name}' group '{GroupByValues}' holds {EventCount} log event(s), over the error threshold {ErrorThreshold}: {SkippedQueries} per-group event queries skipped this cycle.",
                name, AckNakHelper.GetGroupByValues(exceeding.Values), exceeding.NumberOfEvents, view.MaxEventsInGroupErrorThreshold, queries.Count);

            return [new AckNakCorrelationGroup
            {
                Values = exceeding.Values,
                EventCount = exceeding.NumberOfEvents,
                FirstLogDateTime = exceeding.FirstLogDateTime,
                LastLogDateTime = exceeding.LastLogDateTime
            }];
        }

        // Ignore dates are applied after the threshold check. A group on an ignored date that is
        // over the Error threshold still decides the view.
        queries = SkipGroupsOnIgnoreDates(view, queries, clock);

        List<AckNakCorrelationGroup> groups = cached[true]
            .Select(query => new AckNakCorrelationGroup
            {
                Values = query.Values,
                EventCount = query.NumberOfEvents,
                FirstLogDateTime = query.FirstLogDateTime,
                LastLogDateTime = query.LastLogDateTime
            })
            .ToList();
        List<int> eventCounts = [];
        int recorded = 0;

        // The message-type filter applies to every per-group event query.
        IReadOnlyList<string> messageTypeFilters = AckNakQueryHelper.GetMessageTypeFilters(view);

        foreach (LazyGroupQuery query in queries)
        {
            List<Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent> events =
                await measured.MeasureAsync(() => FlowSearch.FetchLazyGroupEvents(view, query, messageTypeFilters, token)).ConfigureAwait(false);
            // This is the number of events actually fetched. It feeds only the distribution log
            // and can differ from the overview's NumberOfEvents.
            eventCounts.Add(events.Count);

            AckNakCorrelationGroup group = new()
            {
                Values = query.Values,
                Events = AckNakQueryHelper.ProjectEvents(events),
                EventCount = query.NumberOfEvents,
                FirstLogDateTime = query.FirstLogDateTime,
                LastLogDateTime = query.LastLogDateTime
            };
            groups.Add(group);

            // Only a cacheable classification is remembered; all others drop
            // the group's health entry.
            AckNakGroupVerdict verdict = AckNakEvaluator.EvaluateGroup(view, group, clock);
            if (verdict.IsCacheable)
            {
                // The key stores the overview count and last log time. A later overview that
                // differs in either is not served from the cache.
                _groupHealth.MarkHealthy(name, AckNakHelper.GetGroupByValues(group), query.NumberOfEvents, query.LastLogDateTime);
                recorded++;
            }
            else
            {
                // An unhealthy or uncacheable group must be re-fetched next cycle, so its stale
                // healthy entry is removed.
                _groupHealth.Invalidate(name, AckNakHelper.GetGroupByValues(group));
            }

            // A failed group ends the evaluation: the remaining groups' event
            // queries would not change that.
            if (verdict.StatusCode == ResourceStatusCodeDto.Failed)
            {
                // Groups after the failed one are neither fetched nor evaluated, and their cache
                // entries are left as they were.
                break;
            }
        }

        // This runs even when the loop stopped early, so the distribution covers only the groups
        // actually fetched.
        AckNakQueryHelper.LogGroupEventDistribution(view, eventCounts, Logger);

        if (recorded > 0)
        {
            Logger.LogDebug("ACK/NAK view '{Name}' cached {HealthyGroups} healthy correlation group(s) for {Lifetime}.",
                name, recorded, AckNakGroupHealthCache.EntryLifetime);
        }

        return groups;
    }

    /// <summary>
    /// Splits off the groups whose every event falls on an ignored date, and
    /// logs why those event queries will not run. An empty configuration
    /// costs nothing: the queries come back untouched.
    /// </summary>
    List<LazyGroupQuery> SkipGroupsOnIgnoreDates(AckNackView view, List<LazyGroupQuery> queries, CycleClock clock)
    {
        // With no ignore dates, the same list instance is returned without evaluating any dates.
        if (view.IgnoreDates.Count == 0)
        {
            return queries;
        }

        // Only FirstLogDateTime is tested. The summary's "every event" rule therefore rests on how
        // the evaluator judges that single time.
        ILookup<bool, LazyGroupQuery> split = queries.ToLookup(
            query => AckNakEvaluator.ShouldIgnoreAckNackEvaluationForDateTime(view, query.FirstLogDateTime, clock));
        List<string> skippedValues = split[true].Select(query => AckNakHelper.GetGroupByValues(query.Values)).ToList();

        if (skippedValues.Count == 0)
        {
            return queries;
        }

        Logger.LogDebug("ACK/NAK view '{Name}' ignore dates: {IgnoreDates}, skipped {SkippedGroups} of {GroupCount} correlation group(s) before fetching their events — the whole group falls on the ignored date{ExampleGroups}",
            view.Name, string.Join(", ", view.IgnoreDates.Select(igd => NonEventsHelper.DescribeIgnoreDate(igd, clock.LocalNow))), skippedValues.Count, queries.Count, AckNakHelper.DescribeSkippedGroups(skippedValues));

        // ILookup yields an empty sequence for a missing key, so a result where every group was
        // skipped still returns an empty list.
        return split[false].ToList();
    }
}
