/*
 * Turns the agent's monitoring configuration and live searches against the log search Web API into
 * the view models of the admin pages. Each public builder looks a configuration up by name in the
 * current options snapshot, resolves a search window from the injected clock and its host time
 * zone, runs count-only or grouped searches through the flow search service, and fills the model.
 * The Log View service supplies the Log View, its display fields and its lazy-loading mode. The
 * missing and delayed reports share one search routine and a paging record. The diagnostics page
 * adds a filter record that either narrows the search on the server or filters the fetched page in
 * the agent. Nothing is kept between calls except the injected services.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.Exceptions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using FlowSearchHelper = Gallerel.Agent.NonEvents.Services.FlowSearchHelper;
using FlowSearchRequestException = Gallerel.Agent.NonEvents.Services.FlowSearchRequestException;
using FlowSearchFailureReason = Gallerel.Agent.NonEvents.Services.FlowSearchFailureReason;
using QueryDurationChart = Gallerel.Agent.NonEvents.Helpers.Mermaid.QueryDurationChart;

namespace Gallerel.Agent.NonEvents.Services;

public partial class NonEventsViewModelService : INonEventsViewModelService
{
    /// <summary>
    /// An options snapshot: within one request every read of Value yields the same settings, so a
    /// configuration found by name and then read again in the same call stays consistent.
    /// </summary>
    private readonly IOptionsSnapshot<AgentSettingsModel> _settings;
    private readonly IFlowSearchService _flowSearch;
    private readonly ILogViewService _logViewService;
    private readonly Microsoft.Extensions.Logging.ILogger<NonEventsViewModelService> _logger;
    /// <summary>
    /// Every 'now' and every host-calendar conversion in this class comes from this provider and
    /// its LocalTimeZone, so replacing the clock moves all search windows, clear-date checks and
    /// monthly periods together.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    // Shown on admin pages when the Log View's display fields cannot be read: the filters then
    // show field and operator ids instead of names.
    private const string FieldNamesUnavailableHint = "The Log View's fields could not be read, so the filters show field and operator ids. The diagnostics file has the details.";

    // Shown when only the Log View itself could not be read: its Name and the data source names
    // stay missing, so the filters show ids.
    private const string LogViewNamesUnavailableHint = "The Log View could not be read, so the Log View and its data sources show ids. The diagnostics file has the details.";
    /// <summary>
    /// Default and maximum page size of the diagnostics page, both passed to the request's Clamp.
    /// </summary>
    private const int DiagnosticsDefaultPageSize = 10;
    private const int DiagnosticsMaxPageSize = 100;

    /// <summary>
    /// Shown, with the page returned early and no groups listed, when the search result reports no
    /// grouping (IsGroupBy is false).
    /// </summary>
    private const string DiagnosticsGroupByUnavailableMessage =
        "UNAVAILABLE: This Log View configuration does not have an explicit 'Group by' search field. ACK/NAK correlates the events within a group, so a Log View without grouping has nothing to correlate. Use a Log View with at least one 'Group By' search field.";

    /// <summary>
    /// Set on every diagnostics view model, before any search outcome is known, so it also appears
    /// on the early-return pages.
    /// </summary>
    private const string DiagnosticsExperimentalNotice =
        "This is a diagnostic aid, not part of the monitoring contract. Every correlation group it lists is shown in full, including the events this configuration's Message Type and Endpoint Id filters leave out, so you can see which events those filters remove.";

    // Label of the single group whose correlation fields hold no value.
    private const string DiagnosticsValuelessGroupLabel = "(no group-by value)";

    // Shown when the selection is applied by the agent after the Web API has cut the page.
    private const string DiagnosticsFilterPaginationNotice =
        "This Log View returns each group's events inline with the groups, so the selection is applied after the page is cut: the page links below count the window's correlation groups, not the listed ones — a page can therefore hold fewer rows than the page size.";

    /// <summary>
    /// Used only for a lazy-loading Log View whose filter boxes narrowed the search on the server,
    /// which leaves the 'expected events' selection as the only one the agent ran on the fetched
    /// page.
    /// </summary>
    private const string DiagnosticsChainFilterPaginationNotice =
        "The filter boxes selected this page's correlation groups, so the 'expected events' selection ran afterwards, once the page was cut: the page links below count the groups the boxes matched, not the listed ones — a page can therefore hold fewer rows than the page size.";

    // Shown when the Endpoint Id filter, which the Web API cannot search on, is checked by the
    // agent one page at a time.
    private const string DiagnosticsEndpointFilterPaginationNotice =
        "The Web API cannot search on an Endpoint Id, so the agent checks that filter itself, one page at a time, after the page is cut: the page links below count the groups before the filter, not the listed ones — a page can therefore hold fewer rows than the page size, or none at all, while a later page still holds matches.";

    /// <summary>
    /// Chosen for an empty listing when the agent filtered this page only and more than one page
    /// exists, so other pages are unexplored.
    /// </summary>
    private const string DiagnosticsNoPageMatchMessage =
        "No correlation group on this page passes the selection. The agent checked this page only, so a later page may still hold matches — use the page links below, clear the filter boxes, or tick 'Also show groups with no expected events'.";

    /// <summary>
    /// Chosen for an empty listing when at least one filter box is filled and the selection covered
    /// everything there was to see, either on the server or on the only page.
    /// </summary>
    private const string DiagnosticsNoFilterMatchMessage =
        "No correlation group in this window matches the filter. Clear it, or tick 'Also show groups with no expected events', to see more of what the Log View holds — this empty result is the filter's doing, not proof that nothing was logged.";

    /// <summary>
    /// Chosen for an empty listing when no box is filled but the 'expected events' selection is on
    /// and covered the whole window.
    /// </summary>
    private const string DiagnosticsNoChainGroupsMessage =
        "No correlation group in this window holds an event under any Message Type the configuration names. Tick 'Also show groups with no expected events' to list every group the Log View holds — this empty result is that selection's doing, not proof that nothing was logged.";

    /// <summary>
    /// Set whenever the 'expected events' selection is ticked but the configuration yields no
    /// Message Type; it depends on the configuration only, never on the search result.
    /// </summary>
    private const string DiagnosticsChainFilterUnavailableMessage =
        "The configuration names no Message Type this report can select correlation groups by (see the notice above), so every group in the window is listed whether or not this box is ticked.";
    /// <summary>
    /// Page sizes offered on the diagnostics page; a requested size outside this list is merged
    /// into the choices by BuildPageSizeOptions rather than dropped.
    /// </summary>
    private static readonly int[] DiagnosticsPageSizeOptions = [10, 25, 50, 100];

    // Page-size options of the delayed and missing transactions report, bounded by
    // ReportMaxPageSize.
    private static readonly int[] ReportPageSizeOptions = [25, 50, 100, 200, 500];

    /// <summary>
    /// Default and upper bound of a missing or delayed report's page size, passed to the request's
    /// Clamp.
    /// </summary>
    const int ReportDefaultPageSize = 100;
    const int ReportMaxPageSize = 500;

    // Lazy-loading groups are fetched this many at a time.
    const int ReportGroupFetchConcurrency = 4;

    public NonEventsViewModelService(IOptionsSnapshot<AgentSettingsModel> settings, IFlowSearchService flowSearch, ILogViewService logViewService, Microsoft.Extensions.Logging.ILogger<NonEventsViewModelService> logger, TimeProvider? timeProvider = null)
    {
        _settings = settings;
        _flowSearch = flowSearch;
        _logViewService = logViewService;
        _logger = logger;
        // The clock is optional so a host can omit it; without one the system clock and the
        // machine's time zone are used.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Builds the run-time statistics of the agent, the configured monitors and the last-clear
    /// date of each monitor measured by <paramref name="statistics" />.
    /// </summary>
    public RunTimeStatsViewModel BuildAgentRunTimeStats(string resourceName, DurationStatistics statistics)
    {
        // Read once so that both last-clear maps and the performance settings come from the same
        // settings instance.
        var settings = _settings.Value;

        // Last-clear dates keyed by configuration name, one map per monitor kind. A statistics row
        // whose name matches no configuration gets default(LastClear) from GetValueOrDefault
        // rather than an exception.
        var nonEventLastClears = LastClearsByName(settings.Monitoring.NonEventViews, view => view.ToLastClear());
        var ackNakLastClears = LastClearsByName(settings.Monitoring.AckNackViews, view => view.ToLastClear());

        var agentPerformance = settings.Monitoring.AgentPerformance;

        // The host clock places each last-clear date on the host calendar.
        CycleClock hostClock = HostClock();

        // The slow-query flag needs the warning to be enabled and at least one row of either
        // monitor kind slower than the configured duration; with the warning disabled the
        // statistics are not inspected at all.
        var hasSlowQuery = agentPerformance.LongRunningQueryWarningEnabled
                           && statistics.NonEvents.Concat(statistics.AckNaks).AnySlowerThan(agentPerformance.LongRunningQueryDurationWarning);

        // Slowest returns a deferred, sorted sequence, so each table and chart below sorts the
        // rows again; all four therefore list the same rows slowest first.
        return new RunTimeStatsViewModel
        {
            Title = "Run-time details",
            Name = resourceName,
            LongRunningQueryWarning = agentPerformance.LongRunningQueryWarningEnabled,
            LongRunningQueryDurationWarning = agentPerformance.LongRunningQueryDurationWarning,
            ShowSlowQueryWarning = hasSlowQuery,
            StatisticsSince = statistics.Since.UtcDateTime.ToString("u"),
            StatisticsSinceTitle = statistics.ClearedSinceStart
                ? "Clear statistics was last run at this time. A restart of the agent also resets the statistics, because they are kept in memory."
                : "The agent started at this time, and the statistics have not been cleared since. A restart of the agent also resets them, because they are kept in memory.",
            NonEventsCount = statistics.NonEvents.Count,
            AckNaksCount = statistics.AckNaks.Count,
            NonEvents = Slowest(statistics.NonEvents).ToViewModels(name => nonEventLastClears.GetValueOrDefault(name), hostClock),
            AckNaks = Slowest(statistics.AckNaks).ToViewModels(name => ackNakLastClears.GetValueOrDefault(name), hostClock),
            NonEventsDiagram = QueryDurationChart.Create(Slowest(statistics.NonEvents), agentPerformance.LongRunningQueryWarningEnabled,
                                   agentPerformance.LongRunningQueryDurationWarning),
            AckNaksDiagram = QueryDurationChart.Create(Slowest(statistics.AckNaks), agentPerformance.LongRunningQueryWarningEnabled,
                                 agentPerformance.LongRunningQueryDurationWarning)
        };
    }

    /// <summary>
    /// Describes the search behind a configuration for the admin details pages: the Log API URI
    /// resolved into readable parts, by Name where the Log View can be read. When the Log View
    /// or its fields cannot be read, the ids are shown and a hint points at the diagnostics file.
    /// </summary>
    private async Task<LogApiSearchViewModel?> DescribeLogApiSearchAsync(IBaseView view, bool showNames, CancellationToken cancellationToken)
    {
        // The filters read the Log View's field ids, so the names need the fields: a Log View
        // that cannot be read keeps the id display and says so in the banner.
        var displayFields = new List<DisplayField>();
        // Both reads below are best-effort: a failure is logged and later turned into a hint on
        // the page. The exception filters only catch while the token is not cancelled, so a
        // cancelled request still ends the page build.
        var fieldsFailed = false;
        try
        {
            // Read whether or not names are requested; on failure the empty list created above
            // stays in place and the describer works from ids.
            displayFields = await _logViewService.GetLogViewFields(view, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            fieldsFailed = true;
            _logger.LogWarning(ex, "The display fields of the Log View for '{Name}' could not be read; its search filters are shown by id.", view.Name);
        }

        // The Log View's Name is only read when names are requested; a Log View that cannot be
        // read falls back to the ids.
        LogView? logView = null;
        var logViewFailed = false;
        if (showNames)
        {
            try
            {
                logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                logViewFailed = true;
                _logger.LogWarning(ex, "The Log View for '{Name}' could not be read; it and its search's data sources are shown by id.", view.Name);
            }
        }

        // A null logView gives the describer the same input as a page that asked for no names. A
        // null result means nothing could be described, and then neither hint is attached.
        var describedSearch = LogApiSearchDescriber.Describe(view.URI, displayFields, logView);

        if (describedSearch is not null && fieldsFailed)
        {
            // The two hints are independent, so a page whose fields and Log View both failed
            // carries both.
            describedSearch.Hints.Add(new LogApiSearchHint { Text = FieldNamesUnavailableHint });
        }

        if (describedSearch is not null && logViewFailed)
        {
            describedSearch.Hints.Add(new LogApiSearchHint { Text = LogViewNamesUnavailableHint });
        }

        return describedSearch;
    }

    // Slowest first, by maximum duration.
    private static IEnumerable<DurationStatistic> Slowest(List<DurationStatistic> rows) => rows.OrderByDescending(row => row.MaxDuration);

    /// <summary>
    /// Maps each named configuration to its last-clear date. Names compare ordinally, so 'A' and
    /// 'a' are separate keys; a configuration without a name is skipped, and of two with the same
    /// name the first wins because TryAdd keeps the existing entry.
    /// </summary>
    private static Dictionary<string, LastClear> LastClearsByName<TView>(IEnumerable<TView> views, Func<TView, LastClear> lastClearOf) where TView : BaseView
    {
        var lastClears = new Dictionary<string, LastClear>(StringComparer.Ordinal);

        foreach (var view in views)
        {
            var name = view.Name;
            if (name is not null)
            {
                lastClears.TryAdd(name, lastClearOf(view));
            }
        }

        return lastClears;
    }

    /// <summary>
    /// Builds the 'Full Interval' details page: resolves the configured Log View search window
    /// ('Search time span' back from the host clock 'now') and asks the Web API for the number of
    /// log events (header only, <c>take=0</c>). A live search against the configured Log View.
    /// </summary>
    public async Task<FullIntervalViewModel> BuildFullIntervalDetailsAsync(string resourceName, bool showNames = false, CancellationToken cancellationToken = default)
    {
        // FindNonEventView matches the name exactly and case-sensitively, and the first
        // configuration with that name wins.
        var view = FindNonEventView(resourceName) ?? throw new InvalidOperationException($"Failed to find the configuration for 'Full Interval' '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        // The time configuration is required: its 'Search time span' sets the window and its
        // thresholds fill the page.
        var timeConfiguration = view.TimeConfiguration ?? throw new InvalidOperationException($"The 'Full Interval' configuration '{resourceName}' has no time configuration.");

        // One count-only search over the window that ends now; the window and its search JSON then
        // feed the page header, the split below and the Log View link.
        var (count, fromOffset, toOffset, searchJson) = await PrepareNonEventViewAsync(view, cancellationToken).ConfigureAwait(false);

        // Of the count only what lies past the 'Clear event date' is evaluated.
        var (evaluatedCount, excludedByClearDate) = await SplitFullIntervalCountByClearAsync(view, count, fromOffset, toOffset, cancellationToken).ConfigureAwait(false);

        // A missing Warning or Error becomes -1, which FormatThresholdMin and FormatThresholdMax
        // render as 'Disabled'. The tooltip keeps the raw configured span, while TimeSpan shows
        // the readable form.
        var model = new FullIntervalViewModel
        {
            Title = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            TimeSpan = Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(ParseTimeSpan(timeConfiguration.TimeSpan), 1),
            TimeSpanToolTip = timeConfiguration.TimeSpan ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            ErrorThresholdMin = FormatThresholdMin(timeConfiguration.Error?.Min ?? -1),
            ErrorThresholdMax = FormatThresholdMax(timeConfiguration.Error?.Max ?? -1),
            ErrorLogText = timeConfiguration.Error?.LogText ?? string.Empty,
            WarningThresholdMin = FormatThresholdMin(timeConfiguration.Warning?.Min ?? -1),
            WarningThresholdMax = FormatThresholdMax(timeConfiguration.Warning?.Max ?? -1),
            WarningLogText = timeConfiguration.Warning?.LogText ?? string.Empty,
            NumberOfEvents = count,
            NumberOfEvaluatedEvents = evaluatedCount,
            NumberOfEventsExcludedByClearTime = excludedByClearDate,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromOffset.UtcDateTime, ToDateTime = toOffset.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        // Filled after the counts so that a failure reading the Log View, which
        // DescribeLogApiSearchAsync logs and turns into a hint, can only change the described
        // search, never the numbers above.
        model.LogApiSearch = await DescribeLogApiSearchAsync(view, showNames, cancellationToken).ConfigureAwait(false);

        if (view.ClearDate.HasValue)
        {
            // The 'o' round-trip format keeps the offset, so the page shows the clear instant
            // exactly as configured.
            model.ClearDate = view.ClearDate.Value.ToString("o", CultureInfo.InvariantCulture);
            // The host-calendar day on which the clear date's effect ends, as yyyy-MM-dd; empty
            // when the host clock returns no such day.
            model.ClearDateUntilMidnight = UntilMidnightDate(HostClock(), view.ClearDate.Value);
        }

        // The window start is passed for both date arguments, so the answer describes the window
        // shown on the page rather than the current moment.
        model.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(timeConfiguration.IgnoreDates, fromOffset, fromOffset);
        PopulateSchedules(model.Schedules, view);

        return model;
    }

    /// <summary>
    /// Builds the edit form for a non-event of type 'Full Interval', with the number of events
    /// in its current 'Search time span' window.
    /// </summary>
    public async Task<FullIntervalEditViewModel> BuildFullIntervalEditAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindNonEventView(resourceName) ?? throw new InvalidOperationException($"Failed to find the configuration for 'Full Interval' '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var timeConfiguration = view.TimeConfiguration ?? throw new InvalidOperationException($"The 'Full Interval' configuration '{resourceName}' has no time configuration.");

        // Declared outside the try so the deconstructing assignment inside it can fill them; the
        // search JSON is discarded because the edit form carries no Log View link.
        long count;
        DateTimeOffset fromOffset;
        DateTimeOffset toOffset;

        try
        {
            (count, fromOffset, toOffset, _) = await PrepareNonEventViewAsync(view, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every failure of the count search, including an unreadable 'Search time span', is
            // logged with the view's URI and rethrown as one message naming the Log View Id, with
            // the original kept as the inner exception.
            _logger.LogError(ex, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException($"There is a fatal problem with the Log View with Id: {view.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.", ex);
        }

        // Flags are carried as the attribute text 'checked' or empty, and missing thresholds as
        // -1, for the form template to place straight into its inputs.
        var model = new FullIntervalEditViewModel
        {
            Title = view.Name ?? string.Empty,
            NumberOfEvents = count,
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            Settings = new FullIntervalEditSettings
            {
                SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromOffset.UtcDateTime, ToDateTime = toOffset.UtcDateTime },
                Name = view.Name ?? string.Empty,
                Description = view.Description ?? string.Empty,
                AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
                TimeSpan = timeConfiguration.TimeSpan ?? string.Empty,
                EvaluationEnabled = view.FullIntervalEvaluationEnabled ? "checked" : string.Empty,
                ClearDateTimeUTC = view.ClearDate?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
                WarningMin = timeConfiguration.Warning?.Min ?? -1,
                WarningMax = timeConfiguration.Warning?.Max ?? -1,
                WarningLogText = timeConfiguration.Warning?.LogText ?? string.Empty,
                ErrorMin = timeConfiguration.Error?.Min ?? -1,
                ErrorMax = timeConfiguration.Error?.Max ?? -1,
                ErrorLogText = timeConfiguration.Error?.LogText ?? string.Empty
            }
        };

        return model;
    }

    /// <summary>
    /// The Log View search link of a 'Full Interval' configuration: the search JSON of its current
    /// 'Search time span' window and the Id of its Log View.
    /// </summary>
    public (string LogViewSearchUrl, string LogViewId) BuildFullIntervalLogViewLink(string resourceName)
    {
        // Unlike the page builders, an unknown name throws ArgumentException here. A configuration
        // without a time configuration reaches ParseTimeSpan with null, which throws
        // InvalidOperationException.
        var view = FindNonEventView(resourceName) ?? throw new ArgumentException($"Failed to find the configuration for Resource: '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration?.TimeSpan));

        // Only the search JSON out value is used; the returned URI and the second out value are
        // discarded.
        FlowSearchHelper.FixUri(view, fromOffset, toOffset, 100, out var soapUrl, out _);

        return (soapUrl, view.LogViewId);
    }

    /// <summary>
    /// Builds the 'Partial Interval' details page: finds the Non-Event configuration view and
    /// the partial interval by name, resolves the configured Log View search window, asks the
    /// Web API for the number of events of the 'Log View time lookback' window (count-only,
    /// header-only search, <c>take=0</c>), and also for the events of the evaluation window,
    /// starting at the clear date when one lies inside the search window.
    /// Live searches against the configured Log View; throws on misconfiguration or an
    /// unreachable Log View.
    /// </summary>
    public async Task<PartialIntervalViewModel> BuildPartialIntervalDetailsAsync(string resourceName, string applicationName, bool showNames = false, CancellationToken cancellationToken = default)
    {
        // FindPartialInterval throws when the view or the interval is missing. It takes the
        // interval from the view's time configuration, so a returned view always has one, which
        // makes the null-forgiving access below hold.
        var (view, interval) = FindPartialInterval(resourceName, applicationName);
        var timeConfiguration = view.TimeConfiguration!;

        // All searches of this page run here, and an interval whose window cannot be resolved
        // throws NonEventsConfigurationException before any count is requested.
        var search = await SearchPartialIntervalDetailsAsync(view, interval, cancellationToken).ConfigureAwait(false);

        // For a sliding-window type this parses the floating span through ReadableFloating, which
        // throws NonEventsConfigurationException when the span is not a valid time span.
        var (partialIntervalType, isSlidingWindow, floatingTimeSpan, selectedWeekdays) = DeterminePartialIntervalTypeInfo(interval);

        // The title joins both names in brackets, for example '[A].[B]' for view A and interval B;
        // the thresholds come from the interval, not from the view's time configuration.
        var model = new PartialIntervalViewModel
        {
            Title = $"[{view.Name}].[{interval.ResolveName()}]",
            Description = view.Description ?? string.Empty,
            TimeSpan = Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(ParseTimeSpan(timeConfiguration.TimeSpan), 1),
            TimeSpanToolTip = timeConfiguration.TimeSpan ?? string.Empty,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            PartialIntervalType = partialIntervalType,
            IsSlidingWindow = isSlidingWindow,
            FloatingTimeSpan = floatingTimeSpan,
            SelectedWeekdays = selectedWeekdays,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            NumberOfEvents = search.LookbackCount,
            NumberOfEvaluatedEvents = search.EvaluatedCount,
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = search.From.UtcDateTime, ToDateTime = search.To.UtcDateTime },
            ErrorThresholdMin = FormatThresholdMin(interval.Error?.Min ?? -1),
            ErrorThresholdMax = FormatThresholdMax(interval.Error?.Max ?? -1),
            ErrorLogText = interval.Error?.LogText ?? string.Empty,
            WarningThresholdMin = FormatThresholdMin(interval.Warning?.Min ?? -1),
            WarningThresholdMax = FormatThresholdMax(interval.Warning?.Max ?? -1),
            WarningLogText = interval.Warning?.LogText ?? string.Empty,
            LogViewIdHrefQuery = BuildLogViewHrefQuery(search.SearchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        model.LogApiSearch = await DescribeLogApiSearchAsync(view, showNames, cancellationToken).ConfigureAwait(false);

        // A partial interval carries its own clear date; the 'Full Interval' page reads the view's
        // instead.
        if (interval.ClearDate.HasValue)
        {
            var clearDate = interval.ClearDate.Value;
            model.ClearDate = clearDate.ToString("o", CultureInfo.InvariantCulture);
            model.ClearDateUntilMidnight = UntilMidnightDate(HostClock(), clearDate);
            // The UTC instant is kept beside the formatted string for the page to use as a date
            // value.
            model.ClearDateTime = clearDate.UtcDateTime;
        }

        // As on the 'Full Interval' page, the window start is passed for both date arguments.
        model.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(timeConfiguration.IgnoreDates, search.From, search.From);
        PopulateSchedules(model.Schedules, view);

        return model;
    }

    /// <summary>
    /// Builds the edit form for a non-event of type 'Partial Interval'. The search behind it is
    /// the partial interval's own current Log API search, resolved like the one the agent runs,
    /// and the Log View Id links to the search of the configured 'Search time span' window.
    /// </summary>
    public async Task<PartialIntervalEditViewModel> BuildPartialIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var (view, interval) = FindPartialInterval(resourceName, applicationName);
        var timeConfiguration = view.TimeConfiguration!;

        (long count, DateTimeOffset fromOffset, DateTimeOffset toOffset, string searchJson) result;
        // reportUnresolvableWindow is false, so an unreadable start, end or floating time leaves
        // the count at 0 and the edit form still opens with the current values.
        try
        {
            result = await SearchPartialIntervalAsync(view, interval, cancellationToken, reportUnresolvableWindow: false).ConfigureAwait(false);
        }
        catch (NonEventsConfigurationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException($"There is a fatal problem with the Log View with Id: {view.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.", ex);
        }

        // A missing start or end falls back to Monday in the day lists and to an empty time.
        // ShowSlidingIntervalTimeSpan and ShowDays follow the interval type, and TypeId is the
        // enum's integer value.
        return new PartialIntervalEditViewModel
        {
            Title = $"Non Event: {view.Name ?? string.Empty}",
            NumberOfEvents = result.count,
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            LogViewIdHrefQuery = BuildLogViewHrefQuery(result.searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId),
            Settings = new PartialIntervalEditSettings
            {
                NonEventName = view.Name ?? string.Empty,
                DisplayName = interval.DisplayName ?? string.Empty,
                TimeSpan = timeConfiguration.TimeSpan ?? string.Empty,
                ClearDate = interval.ClearDate?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
                AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
                Type = GetPartialIntervalTypeName(interval.Type),
                TypeId = (int)interval.Type,
                FloatingTimeSpan = interval.FloatingTimeSpan ?? string.Empty,
                ShowSlidingIntervalTimeSpan = IsSlidingWindowType(interval.Type),
                ShowDays = IsMultipleDaysType(interval.Type),
                DaysOfWeek = ToDaysOfWeekChecked(interval.DaysOfWeek),
                StartDay = BuildDaySelectList(interval.Start?.DayOfWeek ?? DayOfWeek.Monday),
                StartTime = interval.Start?.Time ?? string.Empty,
                EndDay = BuildDaySelectList(interval.End?.DayOfWeek ?? DayOfWeek.Monday),
                EndTime = interval.End?.Time ?? string.Empty,
                WarningMin = interval.Warning?.Min ?? -1,
                WarningMax = interval.Warning?.Max ?? -1,
                WarningLogText = interval.Warning?.LogText ?? string.Empty,
                ErrorMin = interval.Error?.Min ?? -1,
                ErrorMax = interval.Error?.Max ?? -1,
                ErrorLogText = interval.Error?.LogText ?? string.Empty
            }
        };
    }

    /// <summary>
    /// The Log View search link of a partial interval: the search JSON of the configuration's
    /// current 'Search time span' window and the Id of its Log View.
    /// </summary>
    public (string LogViewSearchUrl, string LogViewId) BuildPartialIntervalLogViewLink(string resourceName, string applicationName)
    {
        // Only the view is used, so the link covers the configuration's whole 'Search time span'
        // window, not the partial interval's own window.
        var (view, _) = FindPartialInterval(resourceName, applicationName);

        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration?.TimeSpan));

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, 100, out var soapUrl, out _);

        return (soapUrl, view.LogViewId);
    }

    /// <summary>
    /// Builds the 'Monthly Interval' details page: finds the configuration, resolves the
    /// configured Log View search window of its configured period, asks the Web API for the
    /// number of events in that window (header-only search, <c>take=0</c>), and names the
    /// resolved monthly resource.
    /// </summary>
    public async Task<MonthlyIntervalViewModel> BuildMonthlyIntervalDetailsAsync(string resourceName, string applicationName, bool showNames = false, CancellationToken cancellationToken = default)
    {
        // The view is found by exact name and the monthly entry by its resolved resource name,
        // case-insensitively. The period's window is resolved on the host clock, and an invalid
        // start or end day throws.
        var (view, monthly, window) = FindMonthlyInterval(resourceName, applicationName);

        // The second value is the window's search JSON, used for the link query.
        var (count, soapUrl) = await SearchMonthlyIntervalAsync(view, window, cancellationToken).ConfigureAwait(false);

        // InsideInterval uses strict bounds, so a 'now' exactly on either edge of the window
        // counts as outside.
        var model = new MonthlyIntervalViewModel
        {
            Title = NonEventsHelper.GetMonthlyResourceName(view, monthly),
            ResourceName = resourceName,
            Description = monthly.Description ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            ErrorThresholdMin = FormatThresholdMin(monthly.Error?.Min ?? -1),
            ErrorThresholdMax = FormatThresholdMax(monthly.Error?.Max ?? -1),
            ErrorLogText = monthly.Error?.LogText ?? string.Empty,
            WarningThresholdMin = FormatThresholdMin(monthly.Warning?.Min ?? -1),
            WarningThresholdMax = FormatThresholdMax(monthly.Warning?.Max ?? -1),
            WarningLogText = monthly.Warning?.LogText ?? string.Empty,
            NumberOfEvents = count,
            InsideInterval = _timeProvider.GetUtcNow() is var utcNow && utcNow > window.From && utcNow < window.To,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = window.From.UtcDateTime, ToDateTime = window.To.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(soapUrl),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        model.LogApiSearch = await DescribeLogApiSearchAsync(view, showNames, cancellationToken).ConfigureAwait(false);
        // The period counts as suppressed when its clear instant lies strictly after the period
        // start and before the same instant one host-calendar month later.
        model.SuppressAlertsInPeriod = IsSuppressedInPeriod(monthly, window.From);

        // Only the UTC clear instant is set here; the monthly page gets no formatted or
        // until-midnight clear value.
        if (monthly.ClearDateTime.HasValue)
        {
            model.ClearDateTime = monthly.ClearDateTime.Value.UtcDateTime;
        }

        PopulateSchedules(model.Schedules, view);

        return model;
    }

    /// <summary>
    /// Builds the edit form for a non-event of type 'Monthly Interval'. The search behind is
    /// the configured period's current Log API search, and the Log View Id links to that search.
    /// </summary>
    public async Task<MonthlyIntervalEditViewModel> BuildMonthlyIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var (view, monthly, window) = FindMonthlyInterval(resourceName, applicationName);

        string soapUrl;
        long count;

        // Any failure of the count search is logged and rewrapped with the Log View Id, as on the
        // 'Full Interval' edit form.
        try
        {
            (count, soapUrl) = await SearchMonthlyIntervalAsync(view, window, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException($"There is a fatal problem with the Log View with Id: {view.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.", ex);
        }

        // Derived from the clear instant alone; without one the clear period is empty and both
        // flags are false.
        var (clearPeriod, outDatedClearDateTime, clearDateTimeIsActive) = CalculateClearPeriodInfo(monthly, window);

        return new MonthlyIntervalEditViewModel
        {
            Title = NonEventsHelper.GetMonthlyResourceName(view, monthly),
            NumberOfEvents = count,
            Description = monthly.Description ?? string.Empty,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            LogViewIdHrefQuery = BuildLogViewHrefQuery(soapUrl),
            LogViewIdHref = BuildLogViewHref(view.LogViewId),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = window.From.UtcDateTime, ToDateTime = window.To.UtcDateTime },
            Settings = new MonthlyIntervalEditSettings
            {
                StartDay = monthly.StartDay,
                EndDay = monthly.EndDay,
                ClearDateTime = monthly.ClearDateTime?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
                ClearPeriod = clearPeriod,
                CurrentPeriod = FormatMonthlyPeriod(window.From, window.To),
                NextPeriod = FormatNextMonthlyPeriod(window),
                OutDatedClearDateTime = outDatedClearDateTime,
                ClearDateTimeIsActive = clearDateTimeIsActive,
                WarningMin = monthly.Warning?.Min ?? -1,
                WarningMax = monthly.Warning?.Max ?? -1,
                WarningLogText = monthly.Warning?.LogText ?? string.Empty,
                ErrorMin = monthly.Error?.Min ?? -1,
                ErrorMax = monthly.Error?.Max ?? -1,
                ErrorLogText = monthly.Error?.LogText ?? string.Empty
            }
        };
    }

    /// <summary>
    /// The Log View search link of a monthly period: the search JSON of the period's current
    /// window and the Id of the view's Log View.
    /// </summary>
    public (string LogViewSearchUrl, string LogViewId) BuildMonthlyIntervalLogViewLink(string resourceName, string applicationName)
    {
        // The link covers the current period's window itself, unlike the partial interval link,
        // which covers the configuration's whole search window.
        var (view, _, window) = FindMonthlyInterval(resourceName, applicationName);

        FlowSearchHelper.FixUri(view, window.From, window.To, 100, out var soapUrl, out _);

        return (soapUrl, view.LogViewId);
    }

    /// <summary>
    /// The monthly period following the view's current one, as a
    /// <c>{start} - {end}</c> date range.
    /// </summary>
    public string BuildMonthlyIntervalNextPeriod(string resourceName, string applicationName)
    {
        // Only the current window is needed: the next period shifts both of its ends one month on
        // the host calendar.
        var (_, _, window) = FindMonthlyInterval(resourceName, applicationName);

        return FormatNextMonthlyPeriod(window);
    }

    /// <summary>
    /// Builds the base view model of a group listing page: the configuration's own settings,
    /// the search time span and the links of the report form.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakDetailsAsync(string resourceName, bool showNames = false, CancellationToken cancellationToken = default)
    {
        // FindAckNakView throws InvalidOperationException for an unknown name before any search
        // runs.
        AckNackView view = FindAckNakView(resourceName);

        // only the search time span is needed for the page - no request for group data
        var (_, _, _, searchJson, _, fromDateTime, toDateTime, _) = await RunAckNakReportSearchAsync(view, string.Empty, page: 1, pageSize: 1, cancellationToken, includeGroupEvents: false).ConfigureAwait(false);

        // The window shown comes from the same run as the header search, so it is the window the
        // report pages would search at that moment. A Log View the Web API no longer finds still
        // throws NonEventsConfigurationException from that run.
        var viewModel = new EventGroupListResult
        {
            Title = resourceName,
            LogViewName = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDateTime.UtcDateTime, ToDateTime = toDateTime.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        viewModel.LogApiSearch = await DescribeLogApiSearchAsync(view, showNames, cancellationToken).ConfigureAwait(false);

        // Unlike the report pages, this one places the clear date with a fresh host clock rather
        // than one fixed at the search instant, and shows the info message whenever delayed
        // warnings are disabled.
        ConfigureAckNakViewModel(viewModel, view, HostClock(), !view.DelayedWarningEnabled);
        PopulateSchedules(viewModel.Schedules, view);

        return viewModel;
    }

    /// <summary>
    /// The missing transactions report of a configuration as the view model of its page: a
    /// page of the correlation groups the Log View search of the configuration returns, with
    /// the grouped events of those that miss an expected response.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakMissingAsync(string resourceName, AckNakPageRequest request, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        // Clamp receives the report's default of 100 and its maximum of 500 as the bounds of the
        // requested page size.
        var (page, pageSize) = request.Clamp(ReportDefaultPageSize, ReportMaxPageSize);

        // 'Missing' becomes the heading of a lazy-loaded group whose correlation fields hold no
        // value.
        var (groups, messageTypeUrlFormat, groupByFields, searchJson, reportNow, fromDateTime, toDateTime, reportPage) = await RunAckNakReportSearchAsync(view, "Missing", page, pageSize, cancellationToken).ConfigureAwait(false);

        var viewModel = new EventGroupListResult
        {
            Title = "Missing transactions report",
            LogViewName = view.Name ?? string.Empty,
            MaxNumberOfGroups = view.SearchMaxNumberOfGroups,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            Description = view.Description ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDateTime.UtcDateTime, ToDateTime = toDateTime.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        // Both calls get a clock fixed at the instant the search window ended, so the clear date
        // and the age checks of the builder share the search's 'now'.
        ConfigureAckNakViewModel(viewModel, view, ReportClock(reportNow), showInfoMessage: false);

        // The builder fills viewModel.Groups, which ApplyReportPaging reads to decide on the
        // empty-page message, so paging must come after it.
        AckNakReportBuilder.ProcessMissingGroups(viewModel, groups, view, ReportClock(reportNow), messageTypeUrlFormat, groupByFields, _logger);

        // The phrase completes the empty-page sentence: 'No correlation group on this page has a
        // missing response.'
        ApplyReportPaging(viewModel, reportPage, "a missing response");

        return viewModel;
    }

    /// <summary>
    /// The delayed transactions report of a configuration: a page of the correlation groups
    /// whose response came in past its warning or error threshold. Delayed reporting does not
    /// need to be enabled on the configuration to render this page.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakDelayedAsync(string resourceName, AckNakPageRequest request, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        var (page, pageSize) = request.Clamp(ReportDefaultPageSize, ReportMaxPageSize);

        var (groups, messageTypeUrlFormat, groupByFields, searchJson, reportNow, fromDateTime, toDateTime, reportPage) = await RunAckNakReportSearchAsync(view, "Delayed", page, pageSize, cancellationToken).ConfigureAwait(false);

        var viewModel = new EventGroupListResult
        {
            Title = "Delayed transactions",
            LogViewName = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDateTime.UtcDateTime, ToDateTime = toDateTime.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        // The info message appears when delayed warnings are disabled on the configuration, while
        // the report itself still renders.
        ConfigureAckNakViewModel(viewModel, view, ReportClock(reportNow), showInfoMessage: !view.DelayedWarningEnabled);

        AckNakReportBuilder.ProcessDelayedGroups(viewModel, groups, view, ReportClock(reportNow), messageTypeUrlFormat, groupByFields, _logger);

        ApplyReportPaging(viewModel, reportPage, "a late response");

        return viewModel;
    }

    /// <summary>
    /// The diagnostics page of an ACK/NAK configuration: a page of the correlation groups the
    /// Log View search returns, each with all of its events, optionally selected by the filter
    /// boxes and by the configuration's expected events.
    /// </summary>
    public async Task<AckNakDiagnosticsViewModel> BuildAckNakDiagnosticsAsync(string resourceName, AckNakDiagnosticsRequest request, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        // Clamp receives the diagnostics default of 10 and maximum of 100.
        var (page, pageSize) = request.Clamp(DiagnosticsDefaultPageSize, DiagnosticsMaxPageSize);
        // Resolved once per request. The Endpoint Id box is dropped when the configuration does
        // not match endpoints, so it can neither filter nor block server-side narrowing.
        var filter = DiagnosticsFilter.From(request, view);

        // The window is computed from the provider's UTC now through AckNakQueryHelper, not
        // through PrepareAckNakSearch.
        var (fromDate, toDate) = AckNakQueryHelper.CalculateDateRange(view, _timeProvider.GetUtcNow());
        // The search URI asks for the requested page at the page size; the link JSON below spans
        // the whole window with the configured group cap instead.
        var searchUri = FlowSearchHelper.FixUri(view, fromDate, toDate, pageSize, out _, out _, page);
        var searchJson = FlowSearchHelper.BuildSpanLinkSearchJson(view, fromDate, toDate, view.SearchMaxNumberOfGroups);

        // Declared outside the try so the 404 handler can add the Log View's name when it was read
        // before the failure.
        LogView? logView = null;

        try
        {
            // Lazy loading decides everything that follows: whether groups arrive with their
            // events inline or as queries fetched one at a time, and whether a selection can be
            // narrowed on the server.
            var lazyLoading = await _logViewService.IsGroupByLazyLoadingAsync(view, searchUri, cancellationToken).ConfigureAwait(false);

            logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

            // Built before any group search so that the early returns below still render settings,
            // schedules and the submitted filter. Pagination starts with a total of 0 until the
            // search result replaces it.
            var viewModel = new AckNakDiagnosticsViewModel
            {
                Title = "Diagnose Log Events (experimental)",
                ConfigurationName = resourceName,
                LogViewName = logView?.Name ?? view.Name ?? string.Empty,
                Description = view.Description ?? string.Empty,
                ExperimentalNotice = DiagnosticsExperimentalNotice,
                SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDate.UtcDateTime, ToDateTime = toDate.UtcDateTime },
                LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
                LogViewIdHref = BuildLogViewHref(view.LogViewId),
                Settings = AckNakDiagnosticsBuilder.CreateSettings(view, fromDate, toDate, lazyLoading),
                Pagination = new PaginationViewModel(0, page, pageSize),
                PageSizes = BuildDiagnosticsPageSizes(pageSize),
                Filter = filter.ToViewModel()
            };

            PopulateSchedules(viewModel.Settings.Schedules, view);

            // A Log View time interval preset overrides the agent's search window, so nothing is searched.
            var timeIntervalId = FlowSearchHelper.GetTimeIntervalId(view.URI ?? string.Empty);
            if (PresetTimeIntervalGuardHelper.SelectsPreset(timeIntervalId, logView?.TimeIntervalConfig)
                || PresetTimeIntervalGuardHelper.RefusesAgentWindow(timeIntervalId, logView?.TimeIntervalConfig))
            {
                // The page is marked Unavailable and both counts read 'not searched'; no flow
                // search runs, and the group-by check is skipped.
                viewModel.PresetTimeIntervalNotice = NonEventDiagnosticsBuilder.PresetTimeIntervalNotice(timeIntervalId, logView?.TimeIntervalConfig);
                viewModel.Evaluation = ResourceStatusCodeDto.Unavailable.ToString();
                viewModel.EvaluationIcon = NonEventDiagnosticsBuilder.EvaluationIcon(ResourceStatusCodeDto.Unavailable);
                viewModel.EvaluationLogText = AckNakDiagnosticsBuilder.PresetTimeIntervalLogText();
                viewModel.TotalGroupsDisplay = "not searched";
                viewModel.FilteredGroupsDisplay = "not searched";

                return viewModel;
            }

            // A lazy-loading Log View can apply the selection server-side; otherwise the agent
            // applies it to the fetched page.
            var boxesServerSide = lazyLoading && filter.Active && filter.BoxesExpressibleServerSide;
            // At most one narrowing applies. The boxes take precedence when the server can apply
            // them; the chain selection goes to the server only when the boxes do not. Example:
            // with lazy loading and only the Message Type box filled, the boxes narrow the search
            // and a ticked chain selection then runs on the fetched groups.
            var chainServerSide = lazyLoading && !boxesServerSide && filter.SelectsChainGroups;
            var narrowing = boxesServerSide ? filter.BoxNarrowing : chainServerSide ? filter.ChainNarrowing : null;
            var narrowedUri = narrowing is null ? searchUri : narrowing.Narrow(searchUri);

            // A narrowed search no longer counts the whole window, so it is counted separately.
            long? windowGroups = null;
            if (narrowing is not null)
            {
                try
                {
                    // One group on page 1 suffices, because only the header's total of available
                    // items is read.
                    var countUri = FlowSearchHelper.FixUri(view, fromDate, toDate, 1, out _, out _, 1);
                    var countSearch = await _flowSearch.DoFlowSearch(view, countUri, lazyLoading, false, cancellationToken).ConfigureAwait(false);
                    windowGroups = countSearch.Pagination?.TotalNumberOfItemsAvailable;
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    // A failed count is not fatal: windowGroups stays null, so the total later
                    // displays 'unknown'.
                    _logger.LogWarning(ex, "The ACK/NAK diagnostics report for '{Name}' could not count the window's correlation groups; the report is rendered without the total.", view.Name);
                }
            }

            // Not wrapped like the count: a 404 here becomes a configuration exception in the
            // catch below, and other failures propagate.
            var search = await _flowSearch.DoFlowSearch(view, narrowedUri, lazyLoading, false, cancellationToken).ConfigureAwait(false);

            if (!search.IsGroupBy)
            {
                viewModel.GroupByUnavailable = true;
                viewModel.GroupByUnavailableMessage = DiagnosticsGroupByUnavailableMessage;

                return viewModel;
            }

            // When the Log View locks its group-by fields the display fields are not needed and
            // are not read.
            List<DisplayField> displayFields = AckNakReportBuilder.ShouldUseLockedGroupByFields(logView)
                ? []
                : await _logViewService.GetLogViewFields(view, cancellationToken).ConfigureAwait(false);

            viewModel.GroupByFields = AckNakReportBuilder.GetGroupByFields(view, logView, displayFields);

            // Lazy groups each need an events request; inline groups already carry their events.
            var groups = lazyLoading
                ? await FetchDiagnosticsLazyGroupsAsync(view, search, narrowing, fromDate, toDate, cancellationToken).ConfigureAwait(false)
                : ToDiagnosticsGroups(search.Groups);

            // The index numbers only the listed groups, so filtered-out groups leave no gaps in
            // the numbering.
            var index = 1;
            foreach (var group in groups)
            {
                // The boxes are checked here only when the server did not apply them. A group that
                // may hold more events than were fetched is kept unchecked, because the unseen
                // events could match.
                if (filter.Active && !boxesServerSide && !group.MayHoldMore && !filter.MatchesBoxes(group.Events))
                {
                    continue;
                }

                // The chain selection follows the same rule: applied here only when not sent to
                // the server, and never used to drop a group that may hold more events.
                if (filter.SelectsChainGroups && !chainServerSide && !group.MayHoldMore && !filter.HoldsChainEvent(group.Events))
                {
                    continue;
                }

                viewModel.Groups.Add(AckNakDiagnosticsBuilder.CreateGroup(view, index++, group.Values, viewModel.GroupByFields, group.Events, group.ServerEventCount, viewModel.Settings.ServerSideNarrowingApplied, group.FilledPageSize));
            }

            // Whether the agent rather than the server did each kind of selection on this page.
            var boxesFilteredHere = filter.Active && !boxesServerSide;
            var chainFilteredHere = filter.SelectsChainGroups && !chainServerSide;

            // Counts the groups the search returned, before the agent filtered any of them.
            var returnedGroups = lazyLoading ? search.LazyGroupQueries?.Count ?? 0 : search.Groups?.Count ?? 0;
            // Without a total from the Web API the total is estimated from the page: page 3 of
            // size 10 returning 4 groups gives 2 × 10 + 4 = 24.
            var totalGroups = search.Pagination?.TotalNumberOfItemsAvailable ?? (page - 1L) * pageSize + returnedGroups;

            viewModel.Pagination = new PaginationViewModel(totalGroups, page, pageSize);
            viewModel.Pagination.GeneratePages();

            // With a total, one page or none means a single page. Without a total, only a first
            // page that returned fewer groups than its size is known to be the only one.
            var singlePage = search.Pagination is not null
                ? viewModel.Pagination.NumberOfPages <= 1
                : page == 1 && returnedGroups < pageSize;
            // Agent-side filtering is only 'page only' when other pages exist; on a single page it
            // saw every group.
            var filteredPageOnly = (boxesFilteredHere || chainFilteredHere) && !singlePage;

            // For an inline search the generic notice applies. For a lazy search, boxes filtered
            // here means the Endpoint Id kept them off the server, so the Endpoint notice;
            // otherwise the boxes narrowed the search and only the chain selection ran here.
            if (filteredPageOnly && !lazyLoading)
            {
                viewModel.FilterPaginationNotice = DiagnosticsFilterPaginationNotice;
            }
            else if (filteredPageOnly && boxesFilteredHere)
            {
                viewModel.FilterPaginationNotice = DiagnosticsEndpointFilterPaginationNotice;
            }
            else if (filteredPageOnly)
            {
                viewModel.FilterPaginationNotice = DiagnosticsChainFilterPaginationNotice;
            }

            // The message appears only when a selection could have removed groups; an empty window
            // without any selection gets no message.
            if (viewModel.Groups.Count == 0 && (filter.Active || filter.SelectsChainGroups))
            {
                viewModel.NoGroupsListed = true;
                viewModel.NoGroupsListedMessage = filteredPageOnly
                    ? DiagnosticsNoPageMatchMessage
                    : filter.Active ? DiagnosticsNoFilterMatchMessage : DiagnosticsNoChainGroupsMessage;
            }

            if (filter.ChainFilterUnavailable)
            {
                viewModel.ChainFilterUnavailableMessage = DiagnosticsChainFilterUnavailableMessage;
            }

            // A narrowed search's total counts only matching groups, so the separate window count
            // is shown as the total instead, or 'unknown' when it failed.
            viewModel.TotalGroups = narrowing is null ? totalGroups : windowGroups;
            viewModel.TotalGroupsDisplay = viewModel.TotalGroups?.ToString(CultureInfo.InvariantCulture) ?? "unknown";
            viewModel.FilteredGroupsPageOnly = filteredPageOnly;
            // When the agent filtered, only the listed groups on this page are known to match;
            // otherwise the search total already reflects any server-side narrowing.
            viewModel.FilteredGroups = boxesFilteredHere || chainFilteredHere ? viewModel.Groups.Count : totalGroups;
            viewModel.FilteredGroupsDisplay = filteredPageOnly
                ? $"{viewModel.FilteredGroups} (this page)"
                : viewModel.FilteredGroups.ToString(CultureInfo.InvariantCulture);
            // For example '7 (this page) / 40 correlation group(s). Showing 7 on page 2 of 4.'
            viewModel.GroupCountSummary = $"{viewModel.FilteredGroupsDisplay} / {viewModel.TotalGroupsDisplay} correlation group(s). Showing {viewModel.Groups.Count} on page {page} of {viewModel.Pagination.NumberOfPages}.";
            // Paging stays visible on an empty page when other pages exist, so the user can move
            // on to them.
            viewModel.ShowPaging = viewModel.Groups.Count > 0 || viewModel.Pagination.NumberOfPages > 1;

            // With TotalGroups null after a failed count, the lifted comparison is false and no
            // truncation is reported.
            if (view.SearchMaxNumberOfGroups > 0 && viewModel.TotalGroups > view.SearchMaxNumberOfGroups)
            {
                viewModel.ScanTruncated = true;
                viewModel.ScanTruncatedMessage = $"This window holds {viewModel.TotalGroups} correlation group(s), but this configuration's 'Search max number of groups' is {view.SearchMaxNumberOfGroups} — the agent's own scan stops there. A group missing from the monitoring result is therefore not proof that it does not exist.";
            }

            return viewModel;
        }
        catch (FlowSearchRequestException ex) when (ex.Reason == FlowSearchFailureReason.NotFound)
        {
            throw new NonEventsConfigurationException(BuildAckNakLogViewNotFoundMessage(view, logView), ex);
        }
    }

    /// <summary>
    /// BuildPageSizeOptions merges the current size into the options: options 10, 25, 50 and 100
    /// with a size of 30 give 10, 25, 30, 50, 100, with 30 selected. The SortedSet keeps them
    /// ordered and drops a size that is already listed.
    /// </summary>
    private static List<PageSizeOption> BuildDiagnosticsPageSizes(int pageSize) => BuildPageSizeOptions(DiagnosticsPageSizeOptions, pageSize);

    internal static List<PageSizeOption> BuildPageSizeOptions(int[] options, int pageSize)
    {
        var sizes = new SortedSet<int>(options) { pageSize };

        return sizes.Select(size => new PageSizeOption { Value = size, Selected = size == pageSize }).ToList();
    }

    /// <summary>
    /// The correlation groups of a search that returned each group's events inline.
    /// </summary>
    private static List<DiagnosticsGroup> ToDiagnosticsGroups(List<FlowSearchResultGroupBy>? groups)
        => (groups ?? []).Select(group =>
        {
            // A group without events gets an empty list and a count of 0; the server count of an
            // inline group is always the number of events it carried.
            var events = (group.Events ?? []).Cast<FlowSearchResultEvent>().ToList();

            return new DiagnosticsGroup(DiagnosticsGroupLabel(group.Values), events, events.Count);
        }).ToList();

    /// <summary>
    /// The correlation groups of a lazy-loading search, one events request each - sequential,
    /// so the agent does not put the whole page of requests in flight against the Web API at once.
    /// </summary>
    private async Task<List<DiagnosticsGroup>> FetchDiagnosticsLazyGroupsAsync(AckNackView view, InternalSearchResult search, GroupedSearchNarrowing? narrowing, DateTimeOffset fromDate, DateTimeOffset toDate, CancellationToken cancellationToken)
    {
        var lazyQueries = search.LazyGroupQueries ?? [];
        var groups = new List<DiagnosticsGroup>(lazyQueries.Count);

        foreach (var query in lazyQueries)
        {
            // A narrowed search fetches each group's events widened again, over the whole window.
            var eventsQuery = narrowing is null ? query : WithEventsUri(query, FlowSearchHelper.SetSearchWindow(narrowing.Widen(query.EventsUri), fromDate, toDate));

            // An empty message type list is passed, so the group is fetched unfiltered, matching
            // the diagnostics page's promise to show each group in full.
            var logEvents = await _flowSearch.FetchLazyGroupEvents(view, eventsQuery, [], cancellationToken).ConfigureAwait(false);

            // Without narrowing the larger of the query's own count and the fetched count is used.
            // With narrowing, the query's count came from the narrowed search, so only the widened
            // fetch is counted.
            var serverEventCount = narrowing is null ? Math.Max(query.NumberOfEvents, logEvents.Count) : logEvents.Count;

            // A full page of events on a widened request means the group may hold more events
            // than were shown.
            int? filledPageSize = narrowing is not null
                && FlowSearchHelper.GetNumberOfItems(eventsQuery.EventsUri) is > 0 and var pageSize
                && logEvents.Count >= pageSize
                    ? pageSize
                    : null;

            // The FilledPageSize computed above is only ever set on a widened request; un-narrowed
            // groups leave it null.
            groups.Add(new DiagnosticsGroup(DiagnosticsGroupLabel(query.Values), logEvents, serverEventCount, filledPageSize));
        }

        return groups;
    }

    // A copy of the query with another events URI.
    private static LazyGroupQuery WithEventsUri(LazyGroupQuery query, string eventsUri) => new()
    {
        Values = query.Values,
        EventsUri = eventsUri,
        NumberOfEvents = query.NumberOfEvents,
        LastLogDateTime = query.LastLogDateTime,
        FirstLogDateTime = query.FirstLogDateTime
    };

    /// <summary>
    /// The heading of a correlation group: its values, or the label of the valueless group.
    /// </summary>
    private static string DiagnosticsGroupLabel(IReadOnlyList<string>? values)
        => values is { Count: > 0 } ? string.Join(" | ", values) : DiagnosticsValuelessGroupLabel;

    /// <summary>
    /// The Log View search link of an ACK/NAK configuration: the search JSON of its current
    /// window and the Id of its Log View.
    /// </summary>
    public (string LogViewSearchUrl, string LogViewId) BuildAckNakLogViewLink(string resourceName)
    {
        var view = FindAckNakView(resourceName);

        // The link uses the search JSON built with the configured group cap; the page, the search
        // URI and the window ends are ignored.
        var searchJson = PrepareAckNakSearch(view).SearchJson;

        return (searchJson, view.LogViewId);
    }

    /// <summary>
    /// A clock fixed at the report's search instant in the host zone, so ages and clear dates are
    /// judged against the moment the window ended.
    /// </summary>
    private CycleClock ReportClock(DateTimeOffset utcNow) => CycleClock.FromUtc(utcNow.UtcDateTime, _timeProvider.LocalTimeZone);

    /// <summary>
    /// Exact, case-sensitive name match; among configurations sharing a name the first one wins.
    /// </summary>
    private AckNackView FindAckNakView(string resourceName)
        => _settings.Value.Monitoring.AckNackViews.FirstOrDefault(v => v.Name == resourceName)
           ?? throw new InvalidOperationException($"Failed to find the configuration for 'ACK/NAK' '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

    /// <summary>
    /// The search window of an ACK/NAK configuration ending now: the search URI of the requested
    /// page and the search JSON of the window's link.
    /// </summary>
    private (DateTimeOffset Now, DateTimeOffset From, DateTimeOffset To, string SearchUri, string SearchJson) PrepareAckNakSearch(AckNackView view, int page = 1, int? pageSize = null)
    {
        // The window reaches SearchTimeSpan back from now: with a span of 4 hours, 'from' is now
        // minus 4 hours.
        var now = _timeProvider.GetUtcNow();
        var from = now.Subtract(view.SearchTimeSpan);
        var to = now;

        // Both ends are converted to the host zone before the URIs are built, while the returned
        // from and to stay in UTC.
        var localFrom = TimeZoneInfo.ConvertTime(from, _timeProvider.LocalTimeZone);
        var localTo = TimeZoneInfo.ConvertTime(to, _timeProvider.LocalTimeZone);

        // The link JSON always uses the configured cap as its size, whatever page is shown. The
        // search URI uses the page's size, falling back to the cap.
        FlowSearchHelper.FixUri(view, localFrom, localTo, view.SearchMaxNumberOfGroups, out var searchJson, out _);

        var searchUri = FlowSearchHelper.FixUri(view, localFrom, localTo, pageSize ?? view.SearchMaxNumberOfGroups, page);

        return (now, from, to, searchUri, searchJson);
    }

    /// <summary>
    /// Runs the Log View search of an ACK/NAK report page and fetches the events of the page's
    /// checked correlation groups.
    /// </summary>
    private async Task<(List<AckNakReportGroup> Groups, string MessageTypeUrlFormat, string GroupByFields, string SearchJson, DateTimeOffset Now, DateTimeOffset From, DateTimeOffset To, ReportPage ReportPage)> RunAckNakReportSearchAsync(AckNackView view, string valuelessGroupLabel, int page, int pageSize, CancellationToken cancellationToken, bool includeGroupEvents = true)
    {
        // On the first page, one group past the cap shows whether the cap cut the scan short.
        var take = page == 1 && view.SearchMaxNumberOfGroups > 0 && pageSize > view.SearchMaxNumberOfGroups
            ? view.SearchMaxNumberOfGroups + 1
            : pageSize;

        // Example: with a cap of 50 and a page size of 100, page 1 takes 51 groups. ReportPage.Of
        // still receives the page size, so 51 returned groups give 50 checked and at least 51
        // known. ApplyReportPaging then flags that the cap cut the scan short.
        var (now, from, to, searchUri, searchJson) = PrepareAckNakSearch(view, page, take);

        LogView? logView = null;

        try
        {
            // Asked before the Log View is read; the answer decides how DoFlowSearch returns the
            // groups and which list is counted below.
            var lazyLoading = await _logViewService.IsGroupByLazyLoadingAsync(view, searchUri, cancellationToken).ConfigureAwait(false);

            // Read inside the try so the 404 message can name the Log View when this read
            // succeeded before the search failed.
            logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

            var search = await _flowSearch.DoFlowSearch(view, searchUri, lazyLoading, false, cancellationToken).ConfigureAwait(false);

            List<DisplayField> displayFields = AckNakReportBuilder.ShouldUseLockedGroupByFields(logView)
                ? []
                : await _logViewService.GetLogViewFields(view, cancellationToken).ConfigureAwait(false);

            var groupByFields = AckNakReportBuilder.GetGroupByFields(view, logView, displayFields);
            var messageTypeUrlFormat = AckNakReportBuilder.BuildMessageTypeUrlFormat(view);

            // Counts the groups the search returned, before the cap trims them to the checked
            // ones.
            var returned = lazyLoading ? search.LazyGroups?.Count ?? 0 : search.Groups?.Count ?? 0;

            var reportPage = ReportPage.Of(view, page, pageSize, returned, search.Pagination?.TotalNumberOfItemsAvailable);

            List<AckNakReportGroup> groups;
            if (!includeGroupEvents)
            {
                // The details page needs only the window and the header, so no group events are
                // fetched.
                groups = [];
            }
            else if (lazyLoading)
            {
                // ResponseIndex keeps only the queries that lie before the cap; their events are
                // fetched filtered by the configuration's message types.
                groups = await FetchLazyGroupsAsync(view, (search.LazyGroupQueries ?? []).Where(query => query.ResponseIndex < reportPage.CheckedGroups).ToList(), valuelessGroupLabel, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Inline groups arrive in order, so Take keeps exactly the checked ones.
                groups = ToReportGroups((search.Groups ?? []).Take(reportPage.CheckedGroups).ToList(), valuelessGroupLabel);
            }

            return (groups, messageTypeUrlFormat, groupByFields, searchJson, now, from, to, reportPage);
        }
        catch (FlowSearchRequestException ex) when (ex.Reason == FlowSearchFailureReason.NotFound)
        {
            // Only a 404 is translated, into the message that asks for the Log View URI to be
            // copied again; other search failures propagate unchanged.
            throw new NonEventsConfigurationException(BuildAckNakLogViewNotFoundMessage(view, logView), ex);
        }
    }

    /// <summary>
    /// One correlation group as the diagnostics page shows it: its correlation-field values and
    /// every event the Log View search returned for it, regardless of Message Type or Endpoint Id.
    /// </summary>
    private sealed partial record DiagnosticsGroup(
        string Values,
        List<FlowSearchResultEvent> Events,
        long ServerEventCount,
        int? FilledPageSize = null);

    /// <summary>
    /// The '<see cref="GroupedSearchNarrowing.Narrow" />'/'<see cref="GroupedSearchNarrowing.Widen" />' pair of a server-side selection: the first
    /// narrows a search URI, the second restores it.
    /// </summary>
    private sealed record GroupedSearchNarrowing(Func<string, string> Narrow, Func<string, string> Widen);

    /// <summary>
    /// The request's filter boxes and the configuration's expected message types, resolved once
    /// per search. <see cref="BoxNarrowing" /> selects the groups with the boxes,
    /// <see cref="ChainNarrowing" /> selects them with the configuration's expected events.
    /// </summary>
    private sealed record DiagnosticsFilter(string? MessageType, string? EndpointId, string? InterchangeId, bool ShowNonChainGroups, IReadOnlyList<string> ChainMessageTypes)
    {
        /// <summary>
        /// Only the expected message types are kept from TryGetMessageTypeFilters; its result and
        /// the other outputs are ignored. An empty list turns the chain selection into
        /// ChainFilterUnavailable.
        /// </summary>
        public static DiagnosticsFilter From(AckNakDiagnosticsRequest request, AckNackView view)
        {
            // the message types of the configuration's expected events
            AckNakQueryHelper.TryGetMessageTypeFilters(view, out var chainMessageTypes, out _, out _);

            // The Endpoint Id box is kept only when the configuration matches endpoints, so
            // otherwise it neither filters nor blocks server-side narrowing.
            return new(
                Normalise(request.MessageType),
                view.EndPointMatching ? Normalise(request.EndpointId) : null,
                Normalise(request.InterchangeId),
                request.ShowNonChainGroups,
                chainMessageTypes);
        }

        /// <summary>
        /// Any filled box makes the filter active; the 'expected events' selection is tracked
        /// separately by SelectsChainGroups.
        /// </summary>
        public bool Active
            => MessageType is not null || EndpointId is not null || InterchangeId is not null;

        // The selection only differs from the full window when it is on and there is a chain
        // to select by.
        public bool SelectsChainGroups
            => !ShowNonChainGroups && ChainMessageTypes.Count > 0;

        // The selection is on, but the configuration names no Message Type to select groups by.
        public bool ChainFilterUnavailable
            => !ShowNonChainGroups && ChainMessageTypes.Count == 0;

        // The Web API cannot search on an Endpoint Id.
        public bool BoxesExpressibleServerSide
            => EndpointId is null;

        /// <summary>
        /// The pair adds and then removes exactly the same filter parts, so a widened events query
        /// searches as the base query again.
        /// </summary>
        public GroupedSearchNarrowing BoxNarrowing
            => new(NarrowByBoxes, WidenByBoxes);

        /// <summary>
        /// Narrow adds the configuration's expected message types; Widen removes that same message
        /// type detail filter again.
        /// </summary>
        public GroupedSearchNarrowing ChainNarrowing
            => new(
                uri => FlowSearchHelper.AddMessageTypeFilter(uri, ChainMessageTypes),
                uri => FlowSearchHelper.RemoveEventDetailFilter(uri, FlowSearchHelper.MessageTypeEventDetails, ChainMessageTypes));

        public AckNakDiagnosticsFilter ToViewModel() => new()
        {
            MessageType = MessageType ?? string.Empty,
            EndpointId = EndpointId ?? string.Empty,
            InterchangeId = InterchangeId ?? string.Empty,
            ShowNonChainGroups = ShowNonChainGroups,
            Active = Active
        };

        /// <summary>
        /// Adds a filter for each filled box. The Endpoint Id has no server-side filter, which is
        /// why BoxesExpressibleServerSide requires it to be empty.
        /// </summary>
        private string NarrowByBoxes(string uri)
        {
            if (MessageType is not null)
            {
                uri = FlowSearchHelper.AddMessageTypeFilter(uri, [MessageType]);
            }

            if (InterchangeId is not null)
            {
                uri = FlowSearchHelper.AddEventDetailFilter(uri, [12], [InterchangeId]);
            }

            return uri;
        }

        // Removing the same parts restores the base query.
        private string WidenByBoxes(string uri)
        {
            if (MessageType is not null)
            {
                uri = FlowSearchHelper.RemoveEventDetailFilter(uri, FlowSearchHelper.MessageTypeEventDetails, [MessageType]);
            }

            if (InterchangeId is not null)
            {
                uri = FlowSearchHelper.RemoveEventDetailFilter(uri, [12], [InterchangeId]);
            }

            return uri;
        }

        /// <summary>
        /// A group matches when a single event meets every filled box at once.
        /// </summary>
        public bool MatchesBoxes(IReadOnlyList<FlowSearchResultEvent> events)
            => events.Any(MatchesEvent);

        /// <summary>
        /// A group holds a chain event when any of its events carries any of the expected message
        /// types.
        /// </summary>
        public bool HoldsChainEvent(IReadOnlyList<FlowSearchResultEvent> events)
            => events.Any(logEvent => ChainMessageTypes.Any(name => CarriesMessageType(logEvent, name)));

        /// <summary>
        /// Example: with Message Type 'X' and an Interchange Id filled, one event must carry both.
        /// A group whose 'X' event and interchange event are different events does not match.
        /// </summary>
        private bool MatchesEvent(FlowSearchResultEvent logEvent)
            => (MessageType is null || CarriesMessageType(logEvent, MessageType))
               && (EndpointId is null || MatchesEndpointId(logEvent))
               && (InterchangeId is null || string.Equals(logEvent.ApplicationInterchangeId, InterchangeId, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Case-insensitive, against either the event's current message type name or its original
        /// one.
        /// </summary>
        private static bool CarriesMessageType(FlowSearchResultEvent logEvent, string name)
            => string.Equals(logEvent.MessageType?.Name, name, StringComparison.OrdinalIgnoreCase)
               || string.Equals(logEvent.OriginalMessageTypeName, name, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The Endpoint Id is formatted with the invariant culture and compared ordinally, so a box
        /// holding leading zeros never matches.
        /// </summary>
        private bool MatchesEndpointId(FlowSearchResultEvent logEvent)
            => string.Equals(logEvent.EndpointId.ToString(CultureInfo.InvariantCulture), EndpointId, StringComparison.Ordinal);

        /// <summary>
        /// Blank or whitespace-only boxes count as empty; others are trimmed, so ' X ' selects 'X'.
        /// </summary>
        private static string? Normalise(string? value)
            => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Where a report page stands in the correlation groups of the search window: the groups it
    /// checked, the window's total when the Web API reported one, and the configured cap.
    /// </summary>
    private sealed record ReportPage(
        int Page,
        int PageSize,
        long Offset,
        int CheckedGroups,
        long? WindowGroups,
        long WindowGroupsAtLeast,
        long CoveredGroups,
        bool IsLowerBound,
        long? Cap,
        // the page reaches the cap yet the Web API reported no total: the window may hold more
        // correlation groups than the agent evaluates
        bool MayExceedCap = false)
    {
        // `searchMaxNumberOfGroups` caps the scan, so only the groups before the cap are checked.
        public static ReportPage Of(AckNackView view, int page, int pageSize, int returned, long? windowGroups)
        {
            // A cap of 0 or less means no cap, and the scan limit becomes long.MaxValue.
            var cap = view.SearchMaxNumberOfGroups > 0 ? (long?)view.SearchMaxNumberOfGroups : null;
            var scanLimit = cap ?? long.MaxValue;
            // Calculated in long, so page times size cannot overflow int.
            var offset = (long)(page - 1) * pageSize;
            // Checked groups are those before the cap. Example: cap 250, page 3 of size 100
            // returning 100 gives an offset of 200 and 50 checked; a page lying wholly past the
            // cap checks 0.
            var checkedGroups = (int)Math.Clamp(scanLimit - offset, 0, returned);

            if (windowGroups is { } total)
            {
                // With a total the figures are exact: the covered groups are the total, cut at the
                // cap.
                return new(page, pageSize, offset, checkedGroups, total, total, Math.Min(total, scanLimit), false, cap);
            }

            // A full page below the cap means at least one more correlation group exists.
            var hasFollowOn = returned == pageSize && offset + returned < scanLimit;
            // Example without a total: cap 250, page 2 of size 100 returning 100. The page ends at
            // 200, below the cap, so at least 201 groups exist, 201 are covered, and the figure is
            // a lower bound.
            var atLeast = offset + returned + (hasFollowOn ? 1 : 0);

            // A full page that ends exactly at the cap may have more groups behind it.
            var mayExceedCap = returned == pageSize && offset + returned == scanLimit;

            // WindowGroupsAtLeast counts only the returned groups, without the inferred follow-on
            // one. Example: cap 150 and page 3 of size 50 returning 50 ends exactly at 150, so
            // MayExceedCap is set.
            return new(page, pageSize, offset, checkedGroups, null, offset + returned, Math.Min(atLeast, scanLimit), hasFollowOn, cap, mayExceedCap);
        }
    }

    /// <summary>
    /// Applies the page navigation of a group report to its view model: the page links, the
    /// page-size options, and a summary of the correlation groups the page checked - flagged
    /// when the configured <c>searchMaxNumberOfGroups</c> cut the scan short.
    /// </summary>
    private static void ApplyReportPaging(EventGroupListResult viewModel, ReportPage reportPage, string finding)
    {
        // Pages are counted over the covered groups, so no page link leads past the cap.
        viewModel.Pagination = new PaginationViewModel(reportPage.CoveredGroups, reportPage.Page, reportPage.PageSize);

        viewModel.Pagination.GeneratePages();

        // The report's own size list, with the current size merged in if it is not one of them.
        viewModel.PageSizes = BuildPageSizeOptions(ReportPageSizeOptions, reportPage.PageSize);

        var numberOfPages = viewModel.Pagination.NumberOfPages;
        viewModel.ShowPaging = numberOfPages > 1;

        // With more than one page, the figures of this report count the listed page only.
        viewModel.CountsCoverThisPageOnly = numberOfPages > 1;

        // A lower bound reads like 'at least 201'; an exact count is printed plainly.
        var shownGroups = reportPage.IsLowerBound
            ? $"at least {reportPage.CoveredGroups}"
            : reportPage.CoveredGroups.ToString(CultureInfo.InvariantCulture);

        // Example: offset 200 with 50 checked out of a total of 300 reads 'Checked correlation
        // group(s) 201-250 of 300, on page 3 of …'.
        viewModel.GroupCountSummary = reportPage.CoveredGroups == 0
            ? "No correlation group in this window."
            : reportPage.CheckedGroups == 0
                ? $"Page {reportPage.Page} holds no correlation group; there are {shownGroups} correlation group(s) over {numberOfPages} page(s)."
                : $"Checked correlation group(s) {reportPage.Offset + 1}-{reportPage.Offset + reportPage.CheckedGroups} of {shownGroups}, on page {reportPage.Page} of {numberOfPages}.";

        // Only shown on multi-page reports; on a single page an empty list is already the whole
        // answer.
        if (viewModel.Groups.Count == 0 && numberOfPages > 1)
        {
            viewModel.EmptyPageMessage = $"No correlation group on this page has {finding}. Only this page's groups were checked, so the other pages may still hold some.";
        }

        // A page past the last known group, without a total from the Web API, leaves the total unknown.
        var countedUnitNoTotal = reportPage.WindowGroupsAtLeast == reportPage.Offset;

        // Without a total, the total is 0 only for an empty first page. An empty later page leaves
        // it unknown, and any other page displays 'at least' the known groups.
        var displayedTotal = reportPage.WindowGroups is { } total
            ? (long?)total
            : countedUnitNoTotal && reportPage.Page == 1
                ? 0
                : null;

        var unknownBeyondKnownGroups = displayedTotal is null && countedUnitNoTotal && reportPage.Page > 1;

        viewModel.TotalGroups = displayedTotal;
        viewModel.TotalGroupsDisplay = viewModel.TotalGroups?.ToString(CultureInfo.InvariantCulture)
                                       ?? (unknownBeyondKnownGroups ? "unknown" : $"at least {reportPage.WindowGroupsAtLeast}");

        // The first message needs a known lower bound past the cap and is skipped when the total
        // reads 'unknown'. The second covers a full page that ends exactly at the cap with no
        // total reported.
        if (reportPage.Cap is { } truncatedAt && reportPage.WindowGroupsAtLeast > truncatedAt && !unknownBeyondKnownGroups)
        {
            viewModel.ScanTruncated = true;
            viewModel.ScanTruncatedMessage = $"This window holds {viewModel.TotalGroupsDisplay} correlation group(s), but this configuration's 'Maximum number of groups to evaluate' is {truncatedAt}. This report and the monitoring both stop there, so the groups past it are never checked.";
        }
        else if (reportPage.Cap is { } capped && reportPage.MayExceedCap)
        {
            viewModel.ScanTruncated = true;
            viewModel.ScanTruncatedMessage = $"This page reaches this configuration's 'Maximum number of groups to evaluate' ({capped}), and the Web API reported no total, so the window may hold more correlation groups. This report and the monitoring both stop at {capped}, so any groups past it are never checked.";
        }
    }

    /// <summary>
    /// The message of the 404 the Web API returns for a search whose URI points at a Log View
    /// the API can no longer resolve.
    /// </summary>
    private static string BuildAckNakLogViewNotFoundMessage(AckNackView view, LogView? logView)
    {
        var message = $"The Gallerel Web API returned 404 Not Found for the ACK/NAK configuration: '{view.Name}'. There is a problem with the URI to the Log View, review the current configuration. Rerun the search and copy the API URL in the search result into the current ACK/NAK configuration.";

        // The Log View's name is appended only when it was read before the 404.
        return logView is null ? message : $"{message} Log View Name: '{logView.Name}'.";
    }

    /// <summary>
    /// Values are joined with ' | '; an inline group without values gets the report's label, as
    /// on the lazy path.
    /// </summary>
    private static List<AckNakReportGroup> ToReportGroups(List<FlowSearchResultGroupBy>? groups, string valuelessGroupLabel)
        => (groups ?? [])
            .Select(group => new AckNakReportGroup(
                group.Values is { Count: > 0 } ? string.Join(" | ", group.Values) : valuelessGroupLabel,
                (group.Events ?? []).Cast<FlowSearchResultEvent>().ToList()))
            .ToList();

    /// <summary>
    /// Fetches the events of each lazy-loaded correlation group of a report page, a bounded
    /// number of requests at a time, filtered on the configuration's message types.
    /// </summary>
    private async Task<List<AckNakReportGroup>> FetchLazyGroupsAsync(AckNackView view, List<LazyGroupQuery> queries, string valuelessGroupLabel, CancellationToken cancellationToken)
    {
        // Results are stored by index, so the groups keep the query order even though the fetches
        // finish in any order.
        var fetched = new List<FlowSearchResultEvent>[queries.Count];
        var messageTypeFilter = AckNakQueryHelper.GetMessageTypeFilters(view);

        // At most four fetches run at a time. Cancelling the token stops new fetches, and
        // Parallel.ForEachAsync rethrows the failure.
        await Parallel.ForEachAsync(Enumerable.Range(0, queries.Count), new ParallelOptions { MaxDegreeOfParallelism = ReportGroupFetchConcurrency, CancellationToken = cancellationToken }, async (index, token) =>
        {
            fetched[index] = await _flowSearch.FetchLazyGroupEvents(view, queries[index], messageTypeFilter, token).ConfigureAwait(false);
        }).ConfigureAwait(false);

        var pairs = queries.Zip(fetched, (query, events) => (query, events)).ToList();

        // Logs the size of each fetched group, in query order, before the groups are built.
        AckNakQueryHelper.LogGroupEventDistribution(view, [.. pairs.Select(pair => pair.events.Count)], _logger);

        return pairs
            .Select(pair => new AckNakReportGroup(
                pair.query.Values.Count > 0 ? string.Join(" | ", pair.query.Values) : valuelessGroupLabel,
                pair.events))
            .ToList();
    }

    /// <summary>
    /// Copies the configured warning/error thresholds and the selection options into the
    /// report page - shared by the listing page and both report pages.
    /// <paramref name="hostClock" /> places the clear date's day-roll on the host calendar.
    /// </summary>
    private static void ConfigureAckNakViewModel(EventGroupListResult viewModel, AckNackView view, CycleClock hostClock, bool showInfoMessage)
    {
        // The thresholds are read only when the setting is enabled; otherwise the view model keeps
        // its defaults.
        if (view.MaxEventsInGroupEnabled)
        {
            viewModel.MaxEventsPerGroupSetting.Enabled = true;
            // A missing threshold of an enabled setting is reported as a configuration problem.
            viewModel.MaxEventsPerGroupSetting.WarningCount = RequiredGroupSizeThreshold(view, view.MaxEventsInGroupWarningThreshold, "Warning threshold - Maximum number of allowed events per group");
            viewModel.MaxEventsPerGroupSetting.ErrorCount = RequiredGroupSizeThreshold(view, view.MaxEventsInGroupErrorThreshold, "Error threshold - Maximum number of allowed events per group");
        }

        // The clear instant is shown in round-trip form together with the host day on which its
        // effect ends.
        if (view.ClearDateTimeUTC.HasValue)
        {
            viewModel.ClearDateTimeUTC = view.ClearDateTimeUTC.Value.ToString("o", CultureInfo.InvariantCulture);
            viewModel.ClearDateTimeUntilMidnight = UntilMidnightDate(hostClock, view.ClearDateTimeUTC.Value);
        }

        viewModel.Settings = AckNakReportBuilder.ConvertSettings(view);

        // one more column when the endpoint is shown
        viewModel.ColSpan = view.EndPointMatching ? 5 : 4;
        viewModel.ShowEndPoint = view.EndPointMatching;
        viewModel.ShowInfoMessage = showInfoMessage;

        // A grace that covers the whole search window is shown as an amber warning.
        var graceText = Libraries.Common.Generic.TimeSpans.ToReadableString(view.Grace(), 0);

        // An icon and a tooltip explaining the effect are added when the warning applies;
        // otherwise the display and the tooltip are the same readable text.
        if (GraceExceedsSearchWindow(view))
        {
            viewModel.GraceIcon = "far fa-fw fa-triangle-exclamation text-warning";
            viewModel.GraceDisplay = $"{graceText} - covers the whole search time span";
            viewModel.GraceTitle = BuildAckNakGraceWarning(view);
        }
        else
        {
            viewModel.GraceDisplay = graceText;
            viewModel.GraceTitle = graceText;
        }
    }

    // A null threshold of an enabled setting names the setting to correct.
    private static int RequiredGroupSizeThreshold(AckNackView view, int? threshold, string settingName) => threshold
                                                                                                            ?? throw new NonEventsConfigurationException(
        $"The 'ACK/NAK' configuration '{view.Name}' evaluates the number of events in the group, but the configuration parameter '{settingName}' has no value. Set it to 2 or greater and retry the operation.");

    /// <summary>
    /// Example: a grace of 2 hours with a 'Search time span' of 2 hours triggers the warning; a
    /// zero grace never does.
    /// </summary>
    private static bool GraceExceedsSearchWindow(AckNackView view)
        => view.Grace() > TimeSpan.Zero && view.Grace() >= view.SearchTimeSpan;

    private static string BuildAckNakGraceWarning(AckNackView view)
        => $"The grace period ({Libraries.Common.Generic.TimeSpans.ToReadableString(view.Grace(), 0)}) covers the whole search time span ({Libraries.Common.Generic.TimeSpans.ToReadableString(view.SearchTimeSpan, 0)}), so no first event found by the search is ever old enough for its response to pass the thresholds of the second expected event. A missing or delayed response to the first event can therefore never be detected. Increase the 'Search time span', or lower the Warning/Error thresholds of the second expected event.";

    private (NonEventView View, MonthlyInterval Monthly, (DateTimeOffset From, DateTimeOffset To) Window) FindMonthlyInterval(string resourceName, string applicationName)
    {
        // The application name selects the view by exact name; the resource name then selects the
        // monthly entry case-insensitively by its resolved name.
        var view = _settings.Value.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                   ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var monthly = view.MonthlyIntervals.FirstOrDefault(m => string.Equals(NonEventsHelper.GetMonthlyResourceName(view, m), resourceName, StringComparison.OrdinalIgnoreCase))
                      ?? throw new InvalidOperationException($"Failed to find the 'Monthly Interval' configuration '{resourceName}' in '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        // A null window means the resolver rejected the start or end day on the current host
        // clock.
        var window = MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, HostClock())
                     ?? throw new InvalidOperationException($"The 'Monthly Interval' configuration '{resourceName}' has an invalid 'Start day'/'End day' (0 is not allowed).");

        return (view, monthly, window);
    }

    private async Task<(long Count, string SearchJson)> SearchMonthlyIntervalAsync(NonEventView view, (DateTimeOffset From, DateTimeOffset To) window, CancellationToken cancellationToken)
    {
        // Size 0 on page 1 asks only for the count; the link's search JSON is built separately
        // with a size of 100.
        var countUri = FlowSearchHelper.FixUri(view, window.From, window.To, 0, 1);

        var count = await _flowSearch.DoFlowSearchCount(view, countUri, cancellationToken).ConfigureAwait(false);

        FlowSearchHelper.FixUri(view, window.From, window.To, 100, out var searchJson, out _);

        return (count, searchJson);
    }

    private bool IsSuppressedInPeriod(MonthlyInterval monthly, DateTimeOffset periodStart)
        => monthly.ClearDateTime is { } clear
           && clear > periodStart
           && clear < HostClock().AddMonthsOnHostCalendar(periodStart, 1);

    private (string ClearPeriod, bool OutDatedClearDateTime, bool ClearDateTimeIsActive) CalculateClearPeriodInfo(MonthlyInterval monthly, (DateTimeOffset From, DateTimeOffset To) window)
    {
        if (monthly.ClearDateTime is not { } clear)
        {
            return (string.Empty, false, false);
        }

        // The clear period is the monthly window the resolver finds with the host clock set to the
        // clear instant.
        var clearWindow = MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, HostClock().At(clear.UtcDateTime));

        var clearPeriod = clearWindow is { } resolved ? FormatClearPeriod(resolved.Item1) : string.Empty;
        // Out of date when the clear instant came before the current period started; active when
        // it lies strictly inside the first host-calendar month from the period start. A clear
        // exactly at the period start is neither.
        var outDated = clear < window.From;
        var isActive = clear > window.From && clear < HostClock().AddMonthsOnHostCalendar(window.From, 1);

        return (clearPeriod, outDated, isActive);
    }

    private string FormatClearPeriod(DateTimeOffset start)
    {
        // The period runs from its local start to the day before the same day one month later: a
        // period starting on the 5th ends on the 4th of the next month.
        var startLocal = OnHostCalendar(start).DateTime;

        return FormatMonthlyPeriod(startLocal, startLocal.AddMonths(1).AddDays(-1));
    }

    private string FormatMonthlyPeriod(DateTimeOffset start, DateTimeOffset end)
        => FormatMonthlyPeriod(OnHostCalendar(start).DateTime, OnHostCalendar(end).DateTime);

    /// <summary>
    /// Both ends shift one calendar month. DateTime.AddMonths clamps to the month's last day, so an
    /// end on the 31st becomes the 30th in a 30-day month.
    /// </summary>
    private string FormatNextMonthlyPeriod((DateTimeOffset From, DateTimeOffset To) window)
        => FormatMonthlyPeriod(OnHostCalendar(window.From).DateTime.AddMonths(1), OnHostCalendar(window.To).DateTime.AddMonths(1));

    /// <summary>
    /// Only the dates appear; times and offsets are dropped.
    /// </summary>
    private static string FormatMonthlyPeriod(DateTime startLocal, DateTime endLocal)
        => $"{startLocal:yyyy-MM-dd} - {endLocal:yyyy-MM-dd}";

    private DateTimeOffset OnHostCalendar(DateTimeOffset instant) => TimeZoneInfo.ConvertTime(instant, _timeProvider.LocalTimeZone);

    private (NonEventView View, PartialInterval Interval) FindPartialInterval(string resourceName, string applicationName)
        => FindPartialInterval(_settings.Value, resourceName, applicationName);

    /// <summary>
    /// Static and internal so it can run against a given settings object. The view name must match
    /// exactly, while the interval name matches case-insensitively.
    /// </summary>
    internal static (NonEventView View, PartialInterval Interval) FindPartialInterval(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                   ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var interval = view.TimeConfiguration?.Intervals.FirstOrDefault(i => string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
                       ?? throw new InvalidOperationException($"Failed to find the 'Partial Interval' configuration '{resourceName}' in '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        return (view, interval);
    }

    /// <summary>
    /// The number of events in the partial interval's window, resolved like the monitor resolves
    /// it now, together with the configuration's search window and its search JSON.
    /// </summary>
    private async Task<(long Count, DateTimeOffset From, DateTimeOffset To, string SearchJson)> SearchPartialIntervalAsync(NonEventView view, PartialInterval interval, CancellationToken cancellationToken, bool reportUnresolvableWindow = true)
    {
        // One clock read serves every step, so the search window and the interval's start days
        // share the same 'now'.
        var clock = HostClock();

        var (fromOffset, toOffset) = ComputeSearchWindow(clock.UtcNow, ParseTimeSpan(view.TimeConfiguration!.TimeSpan), clock.Zone);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, 100, out var searchJson, out _);

        // The last start day inside the search window, or default(DateTime) when the interval has
        // no start or no start day falls inside the window.
        DateTime startDay = interval.Start is null
            ? default
            : PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(fromOffset), clock.InstantToLocal(toOffset), clock.Local).LastOrDefault();

        long count = 0;

        // Year > 1 tells a found start day from default(DateTime), whose year is 1. Without a
        // start the check still runs and reports the missing start time; with a start but no start
        // day in the window, nothing is counted and 0 is returned.
        if (interval.Start is null || startDay.Year > 1)
        {
            var problem = DescribePartialIntervalWindowProblem(interval);

            if (problem is not null)
            {
                // With reporting off, the problem is swallowed and the count stays 0.
                if (reportUnresolvableWindow)
                {
                    throw new NonEventsConfigurationException(problem);
                }
            }
            else
            {
                // The interval's own window, built on the same clock from the last start day, is
                // counted with a header-only search.
                var window = PartialIntervalWindowResolver.CreatePartialIntervalSearchData(interval, startDay, clock);
                var countUri = FlowSearchHelper.FixUri(view, window.From, window.To, 0, 1);

                count = await _flowSearch.DoFlowSearchCount(view, countUri, cancellationToken).ConfigureAwait(false);
            }
        }

        return (count, fromOffset, toOffset, searchJson);
    }

    /// <summary>
    /// The counts of the partial interval details page: the events of the 'Log View time
    /// lookback' window, and the events of the evaluation window, which starts at the clear date
    /// when that lies inside the search window.
    /// </summary>
    private async Task<PartialIntervalDetailsSearch> SearchPartialIntervalDetailsAsync(NonEventView view, PartialInterval interval, CancellationToken cancellationToken)
    {
        // One clock serves both counts, so the lookback window and the evaluation window share the
        // same 'now'.
        var clock = HostClock();

        var (fromOffset, toOffset) = ComputeSearchWindow(clock.UtcNow, ParseTimeSpan(view.TimeConfiguration!.TimeSpan), clock.Zone);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, 100, out var searchJson, out _);

        DateTime startDay = interval.Start is null
            ? default
            : PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(fromOffset), clock.InstantToLocal(toOffset), clock.Local).LastOrDefault();

        // The same check as SearchPartialIntervalAsync, except that a problem always throws here.
        if (interval.Start is null || startDay.Year > 1)
        {
            var problem = DescribePartialIntervalWindowProblem(interval);

            if (problem is not null)
            {
                throw new NonEventsConfigurationException(problem);
            }
        }

        // The lookback count covers the whole search window and is requested even when no start
        // day lies inside it.
        var lookbackUri = FlowSearchHelper.FixUri(view, fromOffset, toOffset, 0, 1);
        var lookbackCount = await _flowSearch.DoFlowSearchCount(view, lookbackUri, cancellationToken).ConfigureAwait(false);

        long evaluatedCount = 0;

        // An evaluation count exists only when a start day was found.
        if (startDay.Year > 1)
        {
            // A clear date counts only after the window start. Example with a window of 08:00 to
            // 12:00: a clear at 10:00 starts evaluation at 10:00, a clear at 07:00 is ignored, and
            // a clear at 12:00 or later skips the count, leaving 0.
            DateTimeOffset? clearDate = interval.ClearDate is { } clear && fromOffset < clear ? clear : null;

            if (clearDate is null || toOffset > clearDate)
            {
                var resolution = PartialIntervalWindowResolver.ResolveEvaluationWindow(interval, clock, clearDate ?? fromOffset);

                // An unresolved evaluation window leaves the evaluated count at 0.
                if (resolution.Resolved)
                {
                    var evaluationUri = FlowSearchHelper.FixUri(view, resolution.Window.From, resolution.Window.To, 0, 1);

                    evaluatedCount = await _flowSearch.DoFlowSearchCount(view, evaluationUri, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        return new PartialIntervalDetailsSearch(lookbackCount, evaluatedCount, fromOffset, toOffset, searchJson);
    }

    private static string? DescribePartialIntervalWindowProblem(PartialInterval interval)
    {
        // The checks run in the order start, end, floating span, and the first failure is
        // returned; the floating span is required only for the sliding types.
        if (!TimeSpan.TryParse(interval.Start?.Time, CultureInfo.InvariantCulture, out _))
        {
            return $"The 'Partial Interval' configuration '{interval.ResolveName()}' has no resolvable search window: the configuration parameter 'Start time' does not contain a valid time span (value='{interval.Start?.Time}'). Correct the value and retry the operation.";
        }

        if (!TimeSpan.TryParse(interval.End?.Time, CultureInfo.InvariantCulture, out _))
        {
            return $"The 'Partial Interval' configuration '{interval.ResolveName()}' has no resolvable search window: the configuration parameter 'End time' does not contain a valid time span (value='{interval.End?.Time}'). Correct the value and retry the operation.";
        }

        if (IsSlidingWindowType(interval.Type) && !TimeSpan.TryParse(interval.FloatingTimeSpan, CultureInfo.InvariantCulture, out _))
        {
            return FloatingTimeSpanProblem(interval);
        }

        return null;
    }

    internal static (string TypeName, bool IsSlidingWindow, string FloatingTimeSpan, string SelectedWeekdays) DeterminePartialIntervalTypeInfo(PartialInterval interval)
    {
        var isSlidingWindow = false;
        var floatingTimeSpan = string.Empty;
        var typeName = "Default (evaluate whole interval)";

        // Any other type keeps the default name, with no sliding window and no floating span.
        switch (interval.Type)
        {
            case PartialIntervalType.SlidingWindow:
                typeName = "Sliding Window";
                isSlidingWindow = true;
                floatingTimeSpan = ReadableFloating(interval);
                break;
            case PartialIntervalType.SlidingWindowMultipleDays:
                typeName = "Sliding Window - Multiple Days";
                isSlidingWindow = true;
                floatingTimeSpan = ReadableFloating(interval);
                break;
            case PartialIntervalType.MultipleDays:
                typeName = "Multiple Days";
                break;
        }

        // Passed by ref because the sliding types get their raw floating span appended to the
        // name, as in 'Sliding Window (00:30:00)'.
        var selectedWeekdays = GetSelectedWeekdaysText(interval, ref typeName);

        return (typeName, isSlidingWindow, floatingTimeSpan, selectedWeekdays);
    }

    private static string GetSelectedWeekdaysText(PartialInterval interval, ref string typeName)
    {
        switch (interval.Type)
        {
            case PartialIntervalType.Default:
                return FormatDayRange(interval);
            case PartialIntervalType.MultipleDays:
                return interval.DaysOfWeek?.Selected ?? string.Empty;
            case PartialIntervalType.SlidingWindow:
                typeName = $"{typeName} ({interval.FloatingTimeSpan})";
                return FormatDayRange(interval);
            case PartialIntervalType.SlidingWindowMultipleDays:
                typeName = $"{typeName} ({interval.FloatingTimeSpan})";
                return interval.DaysOfWeek?.Selected ?? string.Empty;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Missing start or end parts render as empty text around the arrow.
    /// </summary>
    private static string FormatDayRange(PartialInterval interval)
        => $"{interval.Start?.DayOfWeek} {interval.Start?.Time} -> {interval.End?.DayOfWeek} {interval.End?.Time}";

    private static string ReadableFloating(PartialInterval interval)
        => Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(ParseFloatingTimeSpan(interval), 1);

    private static TimeSpan ParseFloatingTimeSpan(PartialInterval interval)
    {
        // Invariant-culture parsing; null, empty or unreadable text throws
        // NonEventsConfigurationException, naming the interval and the value.
        if (!TimeSpan.TryParse(interval.FloatingTimeSpan, CultureInfo.InvariantCulture, out var floatingTimeSpan))
        {
            throw new NonEventsConfigurationException(FloatingTimeSpanProblem(interval));
        }

        return floatingTimeSpan;
    }

    private static string FloatingTimeSpanProblem(PartialInterval interval)
        => $"The 'Partial Interval' configuration '{interval.ResolveName()}' uses a sliding window, but the configuration parameter 'Time span - Sliding Window' does not contain a valid time span (value='{interval.FloatingTimeSpan}'). Correct the value and retry the operation.";

    /// <summary>
    /// Unknown values fall back to the default type's name, as in DeterminePartialIntervalTypeInfo.
    /// </summary>
    private static string GetPartialIntervalTypeName(PartialIntervalType type) => type switch
    {
        PartialIntervalType.SlidingWindow => "Sliding Window",
        PartialIntervalType.SlidingWindowMultipleDays => "Sliding Window - Multiple Days",
        PartialIntervalType.MultipleDays => "Multiple Days",
        _ => "Default (evaluate whole interval)"
    };

    private static bool IsSlidingWindowType(PartialIntervalType type)
        => type is PartialIntervalType.SlidingWindow or PartialIntervalType.SlidingWindowMultipleDays;

    internal static bool IsMultipleDaysType(PartialIntervalType type)
        => type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays;

    private static DaysOfWeekChecked ToDaysOfWeekChecked(DaysOfWeek? days) => new()
    {
        Monday = days?.Monday == true ? "checked" : string.Empty,
        Tuesday = days?.Tuesday == true ? "checked" : string.Empty,
        Wednesday = days?.Wednesday == true ? "checked" : string.Empty,
        Thursday = days?.Thursday == true ? "checked" : string.Empty,
        Friday = days?.Friday == true ? "checked" : string.Empty,
        Saturday = days?.Saturday == true ? "checked" : string.Empty,
        Sunday = days?.Sunday == true ? "checked" : string.Empty
    };

    /// <summary>
    /// Listed Monday first. Each value is the enum's integer, so Monday submits 1 and Sunday 0.
    /// </summary>
    private static List<FormSelectValue> BuildDaySelectList(DayOfWeek selectedDay)
    {
        DayOfWeek[] days = [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];
        var values = new List<FormSelectValue>();

        foreach (var day in days)
        {
            var name = day.ToString();
            values.Add(new FormSelectValue
            {
                Value = ((int)day).ToString(CultureInfo.InvariantCulture),
                DisplayValue = name,
                Title = name,
                Attributes = day == selectedDay ? "selected" : string.Empty
            });
        }

        return values;
    }

    private NonEventView? FindNonEventView(string resourceName) => FindNonEventView(_settings.Value, resourceName);

    internal static NonEventView? FindNonEventView(AgentSettingsModel settings, string resourceName)
        => settings.Monitoring.NonEventViews.FirstOrDefault(view => view.Name == resourceName);

    /// <summary>
    /// The number of events in the configuration's current 'Search time span' window, with the
    /// window and its search JSON.
    /// </summary>
    private async Task<(long Count, DateTimeOffset From, DateTimeOffset To, string SearchJson)> PrepareNonEventViewAsync(NonEventView view, CancellationToken cancellationToken)
    {
        // Throws for an unreadable 'Search time span'. Size 0 on page 1 asks only for the count,
        // and the link's search JSON is built afterwards with a size of 100.
        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration!.TimeSpan));

        var countUri = FlowSearchHelper.FixUri(view, fromOffset, toOffset, 0, 1);

        var count = await _flowSearch.DoFlowSearchCount(view, countUri, cancellationToken).ConfigureAwait(false);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, 100, out var searchJson, out _);

        return (count, fromOffset, toOffset, searchJson);
    }

    /// <summary>
    /// Splits the count of a 'Full Interval' window into the events after the clear date, which
    /// are evaluated, and those before it.
    /// </summary>
    private async Task<(long Evaluated, long Excluded)> SplitFullIntervalCountByClearAsync(NonEventView view, long total, DateTimeOffset fromOffset, DateTimeOffset toOffset, CancellationToken cancellationToken)
    {
        // Example with 120 events between 08:00 and 12:00: no clear date, or a clear at or before
        // 08:00, gives (120, 0); a clear at or after 12:00 gives (0, 120); a clear at 10:00 counts
        // 10:00 to 12:00, say 45, and gives (45, 75).
        if (view.ClearDate is not { } clear || clear <= fromOffset)
        {
            return (total, 0);
        }

        if (toOffset <= clear)
        {
            return (0, total);
        }

        // The clear instant is moved into the host zone, the zone the window ends already use.
        var clearLocal = TimeZoneInfo.ConvertTime(clear, _timeProvider.LocalTimeZone);
        var countUri = FlowSearchHelper.FixUri(view, clearLocal, toOffset, 0, 1);

        var evaluated = await _flowSearch.DoFlowSearchCount(view, countUri, cancellationToken).ConfigureAwait(false);

        // Max(0, …) keeps the excluded figure from going negative when events logged between the
        // two searches make the second count exceed the first.
        return (evaluated, Math.Max(0L, total - evaluated));
    }

    private (DateTimeOffset From, DateTimeOffset To) ComputeSearchWindow(TimeSpan span)
        => ComputeSearchWindow(_timeProvider.GetUtcNow(), span, _timeProvider.LocalTimeZone);

    /// <summary>
    /// Built anew on each call, so each call sees the current time in the host zone.
    /// </summary>
    private CycleClock HostClock() => CycleClock.FromUtc(_timeProvider.GetUtcNow().UtcDateTime, _timeProvider.LocalTimeZone);

    private static string UntilMidnightDate(CycleClock hostClock, DateTimeOffset clear)
        => hostClock.HostDayEndedBy(clear)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Both ends are returned in the host zone: the start from the host clock's lookback for the
    /// span, the end as 'now'.
    /// </summary>
    public static (DateTimeOffset From, DateTimeOffset To) ComputeSearchWindow(DateTimeOffset utcNow, TimeSpan span, TimeZoneInfo zone)
        => (TimeZoneInfo.ConvertTime(CycleClock.FromUtc(utcNow.UtcDateTime, zone).GetLookbackStart(span), zone),
            TimeZoneInfo.ConvertTime(utcNow, zone));

    private static TimeSpan ParseTimeSpan(string? timeSpan)
    {
        // Parsed with the invariant culture, so '1.02:00:00' is one day and two hours; null, empty
        // or unreadable text throws.
        if (!TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"The configured 'Search time span' is missing or invalid (value='{timeSpan}').");
        }

        return parsed;
    }

    /// <summary>
    /// A minimum of -1, meaning none configured, or of 0 reads 'Disabled', but only -1 does so for
    /// a maximum, so a maximum of 0 is shown as 0.
    /// </summary>
    private static string FormatThresholdMin(int min)
        => min is -1 or 0 ? "Disabled" : min.ToString(CultureInfo.InvariantCulture);

    private static string FormatThresholdMax(int max)
        => max == -1 ? "Disabled" : max.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Any other authentication type is shown as 'Windows'.
    /// </summary>
    internal static string GetAuthenticationMethodName(AuthenticationType authenticationType) => authenticationType switch
    {
        AuthenticationType.WindowsImpersonation => "Windows Impersonation",
        AuthenticationType.OAuth2ClientCredentials => "OAuth 2.0 Client Credentials",
        _ => "Windows"
    };

    internal static List<EventGroupListResult.IgnoreDate> GetIgnoreDates(List<IgnoreDate>? ignoreDates)
    {
        var result = new List<EventGroupListResult.IgnoreDate>();

        if (ignoreDates is null)
        {
            return result;
        }

        foreach (var ignoreDate in ignoreDates)
        {
            // The index is 1-based, taken from the list length before the add.
            result.Add(new EventGroupListResult.IgnoreDate { Index = result.Count + 1, Date = ignoreDate.Date ?? string.Empty });
        }

        return result;
    }

    internal static void PopulateSchedules(List<ScheduleViewModel> schedules, BaseView view)
    {
        // Appends to the given list, numbering the added schedules from 1 whatever the list
        // already holds.
        var index = 1;

        foreach (var schedule in view.SchedulingIntervals)
        {
            schedules.Add(new ScheduleViewModel
            {
                DisplayName = schedule.DisplayName ?? string.Empty,
                Interval = schedule.Interval,
                Index = index++,
                Name = schedule.AutoGeneratedNameToDisplay()
            });
        }
    }

    /// <summary>
    /// The search JSON sits inside a single-quoted literal, so each single quote is escaped with a
    /// backslash: a'b becomes a\'b.
    /// </summary>
    internal static string BuildLogViewHrefQuery(string searchJson)
        => "{'searchJson':'" + searchJson.Replace("'", "\\'") + "' }";

    /// <summary>
    /// A template expression: the page's template engine evaluates the double braces, combining the
    /// Log View Id with the page's logViewHrefSearchJson value.
    /// </summary>
    internal static string BuildLogViewHref(string logViewId)
        => "{{actionApi.href.logView(" + logViewId + ", logViewHrefSearchJson)}}";

    /// <summary>
    /// The result of SearchPartialIntervalDetailsAsync: both counts together with the search window
    /// and its JSON.
    /// </summary>
    private sealed record PartialIntervalDetailsSearch(long LookbackCount, long EvaluatedCount, DateTimeOffset From, DateTimeOffset To, string SearchJson);
}
