using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Helpers.Mermaid;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using DisplayField = Gallerel.Libraries.Model.Config.DisplayField;
using FlowSearchResultEvent = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent;
using FlowSearchResultGroupBy = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultGroupBy;
using LogView = Gallerel.Libraries.Model.Config.LogView;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Implementation of <see cref="INonEventsViewModelService"/>: assembles the read-only page view
/// models of the Non-Event and ACK/NAK configurations from fresh searches, always in UTC.
/// </summary>
public class NonEventsViewModelService : INonEventsViewModelService
{
    private readonly IOptionsSnapshot<AgentSettingsModel> _settings;
    private readonly IFlowSearchService _flowSearch;
    private readonly ILogViewService _logViewService;
    private readonly ILogger<NonEventsViewModelService> _logger;
    private readonly TimeProvider _timeProvider;

    // The page sizes the diagnostics view offers its reader, smallest first; an explicitly
    // requested size is added when it is none of these.
    private static readonly int[] DiagnosticsPageSizeOptions = [10, 25, 50, 100];

    private const int DiagnosticsDefaultPageSize = 10;
    private const int DiagnosticsMaxPageSize = 100;

    /// <summary>
    /// Shown instead of the report when the configuration's Log View holds no correlation group:
    /// ACK/NAK correlates the events within a group, so an ungrouped Log View gives it nothing to evaluate.
    /// </summary>
    private const string DiagnosticsGroupByUnavailableMessage =
        "UNAVAILABLE: This Log View configuration does not have an explicit 'Group by' search field. " +
        "ACK/NAK correlates the events within a group, so a Log View without grouping has nothing to correlate. " +
        "Use a Log View with at least one 'Group By' search field.";

    /// <summary>Shown above every diagnostics report, so a reader never reads one as the monitoring verdict.</summary>
    private const string DiagnosticsExperimentalNotice =
        "This is a diagnostic aid, not part of the monitoring contract. "
        + "Every correlation group it lists is listed WHOLE, including the events the Message Type and Endpoint Id filters of this configuration discard, "
        + "so you can see what they remove. Its shape may change.";

    /// <summary>What a group with an empty field set is called — an empty row label would read as "nothing".</summary>
    private const string DiagnosticsValuelessGroupLabel = "(no group-by value)";

    /// <summary>
    /// Shown when a search that returned its groups with their events inline is filtered after
    /// the page was cut, so the page counts are counts of the window's groups, not of the listed ones.
    /// </summary>
    private const string DiagnosticsFilterPaginationNotice =
        "This Log View returns each group's events inline with the groups, so the selection is applied after the page is cut: " +
        "the page links below count the window's correlation groups, not the listed ones — a page can therefore hold fewer rows than the page size.";

    /// <summary>
    /// Shown when a lazy search is filtered afterwards by the "expected events" selection, once
    /// the page was cut.
    /// </summary>
    private const string DiagnosticsChainFilterPaginationNotice =
        "The filter boxes selected this page's correlation groups, so the 'expected events' selection ran afterwards, once the page was cut: " +
        "the page links below count the groups the boxes matched, not the listed ones — a page can therefore hold fewer rows than the page size.";

    /// <summary>
    /// Shown when the filters select none of the window's correlation groups, so the reader is
    /// pointed at clearing the filter rather than at the data being absent.
    /// </summary>
    private const string DiagnosticsNoFilterMatchMessage =
        "No correlation group in this window matches the filter. Clear it, or tick 'Also show groups with no expected events', "
        + "to see more of what the Log View holds — this empty result is the filter's doing, not proof that nothing was logged.";

    /// <summary>
    /// Shown when a lazy search is filtered afterwards by a filter box the server cannot express,
    /// once the page was cut.
    /// </summary>
    private const string DiagnosticsBoxFilterPaginationNotice =
        "The endpoint id box is matched after the page is cut: " +
        "the page links below count the groups the search selected, not the listed ones — a page can therefore hold fewer rows than the page size.";

    private const string DiagnosticsNoChainGroupsMessage =
        "No correlation group in this window holds an event under any Message Type the configuration names. "
        + "Tick 'Also show groups with no expected events' to list every group the Log View holds — "
        + "this empty result is that selection's doing, not proof that nothing was logged.";

    private const string DiagnosticsChainFilterUnavailableMessage =
        "The configuration names no Message Type this report can select correlation groups by "
        + "(see the notice above), so every group in the window is listed whether or not this box is ticked.";

    // The names the diagrams go by in the log; the configuration name is carried separately.
    private const string TimelineKind = "evaluation window timeline";
    private const string FlowchartKind = "evaluation flowchart";

    public NonEventsViewModelService(
        IOptionsSnapshot<AgentSettingsModel> settings,
        IFlowSearchService flowSearch,
        ILogViewService logViewService,
        ILogger<NonEventsViewModelService> logger,
        TimeProvider? timeProvider = null)
    {
        _settings = settings;
        _flowSearch = flowSearch;
        _logViewService = logViewService;
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Assembles the run-time statistics page: the stored query durations of each kind, slowest
    /// first, with the ClearDate each configuration holds today.
    /// </summary>
    public RunTimeStatsViewModel BuildAgentRunTimeStats(string resourceName, DurationStatistics statistics)
    {
        var configuration = _settings.Value;

        // Per configuration Name, the ClearDate the settings hold today.
        var nonEventClearDates = ClearDatesByName(
            configuration.Monitoring.NonEventViews, view => view.ClearDate);
        var ackNakClearDates = ClearDatesByName(
            configuration.Monitoring.AckNackViews, view => view.ClearDateTimeUTC);

        // The global Long running query settings govern the highlighting; the stored rows are then
        // listed slowest first.
        var performance = configuration.Monitoring.AgentPerformance;
        // The warning shows only when the setting is on and at least one row of either kind is
        // slower than the limit.
        var showSlowQueryWarning = performance.LongRunningQueryWarningEnabled
            && statistics.NonEvents.Concat(statistics.AckNaks)
                .AnySlowerThan(performance.LongRunningQueryDurationWarning);

        return new RunTimeStatsViewModel
        {
            Title = "Run-time details",
            Name = resourceName,
            LongRunningQueryWarning = performance.LongRunningQueryWarningEnabled,
            LongRunningQueryDurationWarning = performance.LongRunningQueryDurationWarning,
            ShowSlowQueryWarning = showSlowQueryWarning,
            NonEventsCount = statistics.NonEvents.Count,
            AckNaksCount = statistics.AckNaks.Count,
            NonEvents = Slowest(statistics.NonEvents)
                .ToViewModels(name => nonEventClearDates.GetValueOrDefault(name)),
            AckNaks = Slowest(statistics.AckNaks)
                .ToViewModels(name => ackNakClearDates.GetValueOrDefault(name)),
            NonEventsDiagram = Gallerel.Agent.NonEvents.Helpers.Mermaid.QueryDurationChart.Create(Slowest(statistics.NonEvents), performance.LongRunningQueryWarningEnabled, performance.LongRunningQueryDurationWarning),
            AckNaksDiagram = Gallerel.Agent.NonEvents.Helpers.Mermaid.QueryDurationChart.Create(Slowest(statistics.AckNaks), performance.LongRunningQueryWarningEnabled, performance.LongRunningQueryDurationWarning),
        };
    }

    /// <summary>
    /// Stored rows carry no guaranteed order, so the slowest-first order is applied here.
    /// </summary>
    private static IEnumerable<DurationStatistic> Slowest(List<DurationStatistic> rows) =>
        rows.OrderByDescending(row => row.MaxDuration);

    /// <summary>
    /// Maps each configuration's <c>Name</c> to the <c>ClearDate</c> the settings hold today
    /// (null when none is set).
    /// </summary>
    private static Dictionary<string, DateTimeOffset?> ClearDatesByName<TView>(IEnumerable<TView> views, Func<TView, DateTimeOffset?> clearDateOf) where TView : BaseView
    {
        var dates = new Dictionary<string, DateTimeOffset?>(StringComparer.Ordinal);
        foreach (var view in views)
        {
            if (view.Name is not null)
            {
                // TryAdd keeps the first configuration of a given Name, so a duplicate Name shows
                // the first one's ClearDate, and a view without a Name is left out.
                dates.TryAdd(view.Name, clearDateOf(view));
            }
        }

        return dates;
    }

    /// <summary>
    /// Looks the 'Full Interval' configuration up, queries its current interval and assembles the
    /// read-only <see cref="FullIntervalViewModel"/>.
    /// </summary>
    public async Task<FullIntervalViewModel> BuildFullIntervalDetailsAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindNonEventView(resourceName) ?? throw new InvalidOperationException("Failed to find the configuration for 'Full Interval' '" + resourceName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
        var timeConfiguration = view.TimeConfiguration ?? throw new InvalidOperationException("The 'Full Interval' configuration '" + resourceName + "' has no time configuration.");

        var (count, fromOffset, toOffset, searchJson) = await PrepareNonEventViewAsync(view, cancellationToken).ConfigureAwait(false);
        // The split runs after the main count and reuses its total, so it costs a second search
        // only when the ClearDate falls inside the window.
        var (evaluatedCount, excludedCount) = await SplitFullIntervalCountByClearAsync(view, count, fromOffset, toOffset, cancellationToken).ConfigureAwait(false);

        var viewModel = new FullIntervalViewModel
        {
            Title = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            TimeSpan = TimeSpans.ToReadableString(ParseTimeSpan(timeConfiguration.TimeSpan)),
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
            NumberOfEventsExcludedByClearTime = excludedCount,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel
            {
                FromDateTime = fromOffset.UtcDateTime,
                ToDateTime = toOffset.UtcDateTime
            },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        if (view.ClearDate.HasValue)
        {
            viewModel.ClearDate = view.ClearDate.Value.ToString("o", CultureInfo.InvariantCulture);
        }

        // The window's start day is checked against the ignore dates as both the start and the
        // reference day.
        viewModel.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(timeConfiguration.IgnoreDates, fromOffset, fromOffset);
        PopulateSchedules(viewModel.Schedules, view);

        // The diagrams read the window from the clock at its end.
        var clock = CycleClock.FromUtc(toOffset.UtcDateTime, _timeProvider.LocalTimeZone);
        viewModel.Diagram = CreateDiagram(TimelineKind, viewModel.Title,
            () => IntervalTimelineDiagrams.CreateFullInterval(viewModel.Title, clock, fromOffset, toOffset, view.ClearDate, timeConfiguration.IgnoreDates));
        viewModel.DecisionDiagram = CreateDiagram(FlowchartKind, viewModel.Title,
            () => IntervalDecisionDiagrams.CreateFullInterval(viewModel.Title, clock, fromOffset, toOffset, view.ClearDate, timeConfiguration.IgnoreDates, evaluatedCount, timeConfiguration.Warning, timeConfiguration.Error));
        return viewModel;
    }

    /// <summary>
    /// Builds the read-only edit view model for a 'Full Interval' configuration.
    /// </summary>
    public async Task<FullIntervalEditViewModel> BuildFullIntervalEditAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindNonEventView(resourceName) ?? throw new InvalidOperationException("Failed to find the configuration for 'Full Interval' '" + resourceName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
        var timeConfiguration = view.TimeConfiguration ?? throw new InvalidOperationException("The 'Full Interval' configuration '" + resourceName + "' has no time configuration.");

        long count;
        DateTimeOffset fromOffset;
        DateTimeOffset toOffset;

        try
        {
            (count, fromOffset, toOffset, _) = await PrepareNonEventViewAsync(view, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException("There is a fatal problem with the Log View with Id: " + view.LogViewId + ". Please contact the system administrator. There is additional information in the diagnostics file.", exception);
        }

        return new FullIntervalEditViewModel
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
                ClearDateTimeUTC = view.ClearDate?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
                EvaluationEnabled = view.FullIntervalEvaluationEnabled ? "checked" : string.Empty,
                WarningMin = timeConfiguration.Warning?.Min ?? -1,
                WarningMax = timeConfiguration.Warning?.Max ?? -1,
                WarningLogText = timeConfiguration.Warning?.LogText ?? string.Empty,
                ErrorMin = timeConfiguration.Error?.Min ?? -1,
                ErrorMax = timeConfiguration.Error?.Max ?? -1,
                ErrorLogText = timeConfiguration.Error?.LogText ?? string.Empty
            }
        };
    }

    /// <summary>
    /// Computes (and returns) the Log View URI for the current search and the configuration's Log View id.
    /// </summary>
    public (string LogViewSearchUri, string LogViewSearchResultId) BuildFullIntervalLogViewLink(string resourceName)
    {
        var view = FindNonEventView(resourceName) ?? throw new ArgumentException("Failed to find the configuration for Resource: '" + resourceName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration?.TimeSpan));
        // The link window is computed at a new clock reading, so it can differ slightly from the
        // window the details page counted.
        FlowSearchHelper.FixUri(view, fromOffset, toOffset, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var logViewSearchUri, out _);

        return (logViewSearchUri, view.LogViewId);
    }

    /// <summary>
    /// Looks the Non-Event configuration and its partial interval up, queries the interval's current
    /// window and assembles the read-only <see cref="PartialIntervalViewModel"/>.
    /// </summary>
    public async Task<PartialIntervalViewModel> BuildPartialIntervalDetailsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var (view, interval) = FindPartialInterval(resourceName, applicationName);
        var timeConfiguration = view.TimeConfiguration;

        var search = await SearchPartialIntervalDetailsAsync(view, interval, cancellationToken).ConfigureAwait(false);

        var (partialIntervalType, isSlidingWindow, floatingTimeSpan, selectedWeekdays) = DeterminePartialIntervalTypeInfo(interval);

        var viewModel = new PartialIntervalViewModel
        {
            Title = $"[{view.Name}].[{interval.ResolveName()}]",
            Description = view.Description ?? string.Empty,
            TimeSpan = TimeSpans.ToReadableString(ParseTimeSpan(timeConfiguration.TimeSpan)),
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
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = search.From.UtcDateTime, ToDateTime = search.To.UtcDateTime },
            ErrorThresholdMin = FormatThresholdMin(interval.Error?.Min ?? -1),
            ErrorThresholdMax = FormatThresholdMax(interval.Error?.Max ?? -1),
            ErrorLogText = interval.Error?.LogText ?? string.Empty,
            WarningThresholdMin = FormatThresholdMin(interval.Warning?.Min ?? -1),
            WarningThresholdMax = FormatThresholdMax(interval.Warning?.Max ?? -1),
            WarningLogText = interval.Warning?.LogText ?? string.Empty,
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            LogViewIdHrefQuery = BuildLogViewHrefQuery(search.SearchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        if (interval.ClearDate.HasValue)
        {
            var clearDate = interval.ClearDate.Value;
            viewModel.ClearDate = clearDate.ToString("o", CultureInfo.InvariantCulture);
            viewModel.ClearDateTime = clearDate.UtcDateTime;
        }

        // The search window's own start day decides the suppression.
        viewModel.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(timeConfiguration.IgnoreDates, search.From, search.From);
        PopulateSchedules(viewModel.Schedules, view);
        viewModel.Diagram = CreateDiagram(TimelineKind, viewModel.Title,
            () => IntervalTimelineDiagrams.CreatePartialInterval(viewModel.Title, interval, search.Clock, search.Evaluation, interval.ClearDate, timeConfiguration.IgnoreDates));
        viewModel.DecisionDiagram = CreateDiagram(FlowchartKind, viewModel.Title,
            () => IntervalDecisionDiagrams.CreatePartialInterval(viewModel.Title, interval, search.Clock, search.From, timeConfiguration.IgnoreDates, search.Evaluation, search.EvaluatedCount));
        return viewModel;
    }

    /// <summary>
    /// Builds the read-only edit view model for a 'Partial Interval'.
    /// </summary>
    public async Task<PartialIntervalEditViewModel> BuildPartialIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var (view, interval) = FindPartialInterval(resourceName, applicationName);

        long count;
        string searchJson;

        try
        {
            (count, _, _, searchJson) = await SearchPartialIntervalAsync(view, interval, cancellationToken, reportUnresolvableWindow: false).ConfigureAwait(false);
        }
        catch (NonEventsConfigurationException)
        {
            // A configuration problem (e.g. an invalid time span) has a precise message of its own;
            // re-wrapping it would point at the Log View instead.
            throw;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException("There is a fatal problem with the Log View with Id: " + view.LogViewId + ". Please contact the system administrator. There is additional information in the diagnostics file.", exception);
        }

        var timeConfiguration = view.TimeConfiguration;

        return new PartialIntervalEditViewModel
        {
            Title = "Non Event: " + (view.Name ?? string.Empty),
            NumberOfEvents = count,
            IgnoreDates = GetIgnoreDates(timeConfiguration.IgnoreDates),
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId),
            Settings = new PartialIntervalEditSettings
            {
                NonEventName = view.Name ?? string.Empty,
                DisplayName = interval.DisplayName ?? string.Empty,
                TimeSpan = timeConfiguration.TimeSpan ?? string.Empty,
                ClearDate = interval.ClearDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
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
                ErrorLogText = interval.Error?.LogText ?? string.Empty,
            }
        };
    }

    /// <summary>
    /// Computes (and returns) the Log View URI for the partial interval's current search and the
    /// configuration's Log View id.
    /// </summary>
    public (string LogViewSearchUri, string LogViewSearchResultId) BuildPartialIntervalLogViewLink(string resourceName, string applicationName)
    {
        var (view, _) = FindPartialInterval(resourceName, applicationName);

        // The link uses the configuration's whole search window, not the interval's own window.
        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration?.TimeSpan));
        FlowSearchHelper.FixUri(view, fromOffset, toOffset, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var logViewSearchUri, out _);

        return (logViewSearchUri, view.LogViewId);
    }

    /// <summary>
    /// Looks the 'Monthly Interval' configuration up and queries its current window.
    /// </summary>
    public async Task<MonthlyIntervalViewModel> BuildMonthlyIntervalDetailsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // One reading for the whole query, so the window and the diagrams agree.
        var clock = HostClock();
        var (view, monthly, window) = FindMonthlyInterval(resourceName, applicationName, clock);
        var (count, searchJson) = await SearchMonthlyIntervalAsync(view, window, cancellationToken).ConfigureAwait(false);
        var now = _timeProvider.GetUtcNow();

        var viewModel = new MonthlyIntervalViewModel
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
            InsideInterval = now > window.From && now < window.To,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = window.From.UtcDateTime, ToDateTime = window.To.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId),
            SuppressAlertsInPeriod = IsSuppressedInPeriod(monthly, window.From)
        };

        if (monthly.ClearDateTime.HasValue)
        {
            var clearDateTime = monthly.ClearDateTime.Value;
            viewModel.ClearDateTime = clearDateTime.UtcDateTime;
        }

        PopulateSchedules(viewModel.Schedules, view);
        viewModel.Diagram = CreateDiagram(TimelineKind, viewModel.Title,
            () => IntervalTimelineDiagrams.CreateMonthlyInterval(viewModel.Title, monthly, clock, window, viewModel.SuppressAlertsInPeriod));
        viewModel.DecisionDiagram = CreateDiagram(FlowchartKind, viewModel.Title,
            () => IntervalDecisionDiagrams.CreateMonthlyInterval(viewModel.Title, monthly, clock, window, viewModel.SuppressAlertsInPeriod, count));
        return viewModel;
    }

    /// <summary>
    /// Builds the read-only edit view model for a 'Monthly Interval'.
    /// </summary>
    public async Task<MonthlyIntervalEditViewModel> BuildMonthlyIntervalEditAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // The edit page reads its own clock inside FindMonthlyInterval, since it draws no diagrams
        // that would need to match.
        var (view, monthly, window) = FindMonthlyInterval(resourceName, applicationName);

        long count;
        string searchJson;

        try
        {
            (count, searchJson) = await SearchMonthlyIntervalAsync(view, window, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "There is a problem evaluating the Non-Event configuration '{Name}', Log View URI: '{Uri}'.", view.Name, view.URI);
            throw new InvalidOperationException("There is a fatal problem with the Log View with Id: " + view.LogViewId + ". Please contact the system administrator. There is additional information in the diagnostics file.", exception);
        }

        var (clearPeriod, outDatedClearDateTime, clearDateTimeIsActive) = CalculateClearPeriodInfo(monthly, window);

        return new MonthlyIntervalEditViewModel
        {
            Title = NonEventsHelper.GetMonthlyResourceName(view, monthly),
            NumberOfEvents = count,
            Description = monthly.Description ?? string.Empty,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = window.From.UtcDateTime, ToDateTime = window.To.UtcDateTime },
            Settings = new MonthlyIntervalEditSettings
            {
                StartDay = monthly.StartDay,
                EndDay = monthly.EndDay,
                ClearDateTime = monthly.ClearDateTime?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
                ClearPeriod = clearPeriod,
                CurrentPeriod = FormatMonthlyPeriod(window.From, window.To),
                NextPeriod = FormatMonthlyPeriod(OnHostCalendar(window.From).DateTime.AddMonths(1), OnHostCalendar(window.To).DateTime.AddMonths(1)),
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
    /// Computes (and returns) the Log View URI for the monthly interval's current search and the
    /// configuration's Log View id.
    /// </summary>
    public (string LogViewSearchUri, string LogViewSearchResultId) BuildMonthlyIntervalLogViewLink(string resourceName, string applicationName)
    {
        var (view, _, window) = FindMonthlyInterval(resourceName, applicationName);

        FlowSearchHelper.FixUri(view, window.From, window.To, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var logViewSearchUri, out _);

        return (logViewSearchUri, view.LogViewId);
    }

    /// <summary>
    /// Assembles the ACK/NAK details page for the configuration's current search window.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakDetailsAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        // Only the search json and the window are used; the details page lists no groups.
        var (_, _, _, searchJson, _, fromDate, toDate) = await RunAckNakReportSearchAsync(view, valuelessGroupLabel: string.Empty, cancellationToken, includeGroupEvents: false).ConfigureAwait(false);

        var viewModel = new EventGroupListResult
        {
            Title = resourceName,
            LogViewName = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            AuthenticationMethod = GetAuthenticationMethodName(view.AuthenticationType),
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDate.UtcDateTime, ToDateTime = toDate.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        ConfigureAckNakViewModel(viewModel, view, showInfoMessage: !view.DelayedWarningEnabled);
        PopulateSchedules(viewModel.Schedules, view);

        return viewModel;
    }

    /// <summary>
    /// Assembles the 'Missing transactions report' for <paramref name="resourceName"/> over its
    /// current monitoring window.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakMissingAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        var (groups, messageTypeUrlFormat, groupByFields, searchJson, utcNow, fromDate, toDate) =
            await RunAckNakReportSearchAsync(view, valuelessGroupLabel: "Missing", cancellationToken).ConfigureAwait(false);

        var viewModel = new EventGroupListResult
        {
            Title = "Missing transactions report",
            LogViewName = view.Name ?? string.Empty,
            MaxNumberOfGroups = view.SearchMaxNumberOfGroups,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            Description = view.Description ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDate.UtcDateTime, ToDateTime = toDate.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        ConfigureAckNakViewModel(viewModel, view, showInfoMessage: false);
        // Both reports take their clock from the reading the search window was cut from, so ages
        // agree with the window.
        AckNakReportBuilder.ProcessMissingGroups(viewModel, groups, view, ReportClock(utcNow), messageTypeUrlFormat, groupByFields, _logger);

        return viewModel;
    }

    /// <summary>
    /// Assembles the 'Delayed transactions' report for <paramref name="resourceName"/> over its
    /// current monitoring window.
    /// </summary>
    public async Task<EventGroupListResult> BuildAckNakDelayedAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);

        var (groups, messageTypeUrlFormat, groupByFields, searchJson, utcNow, fromDate, toDate) =
            await RunAckNakReportSearchAsync(view, valuelessGroupLabel: "Delayed", cancellationToken).ConfigureAwait(false);

        var viewModel = new EventGroupListResult
        {
            Title = "Delayed transactions",
            LogViewName = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            HasSchedule = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            IgnoreDates = GetIgnoreDates(view.IgnoreDates),
            SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDate.UtcDateTime, ToDateTime = toDate.UtcDateTime },
            LogViewIdHrefQuery = BuildLogViewHrefQuery(searchJson),
            LogViewIdHref = BuildLogViewHref(view.LogViewId)
        };

        ConfigureAckNakViewModel(viewModel, view, showInfoMessage: !view.DelayedWarningEnabled);
        AckNakReportBuilder.ProcessDelayedGroups(viewModel, groups, view, ReportClock(utcNow), messageTypeUrlFormat, groupByFields, _logger);

        return viewModel;
    }

    /// <summary>
    /// Assembles the diagnostics report of the agent's own correlation: the groups of the
    /// configuration's search over its monitoring window, paged and filtered by the reader.
    /// </summary>
    /// <remarks>
    /// EXPERIMENTAL: nothing here belongs to the monitoring contract; the report shows what the
    /// agent sees.
    /// </remarks>
    public async Task<AckNakDiagnosticsViewModel> BuildAckNakDiagnosticsAsync(string resourceName, AckNakDiagnosticsRequest request, CancellationToken cancellationToken = default)
    {
        var view = FindAckNakView(resourceName);
        var page = request.Page < 1 ? 1 : request.Page;
        // A size of 0 or less falls back to 10, and anything above 100 is capped at 100; the page
        // number is only kept at 1 or more and has no upper limit.
        var pageSize = request.PageSize < 1 ? DiagnosticsDefaultPageSize : Math.Min(request.PageSize, DiagnosticsMaxPageSize);
        var filter = DiagnosticsFilter.From(request, view);

        var utcNow = _timeProvider.GetUtcNow();
        var (fromDate, toDate) = AckNakQueryHelper.CalculateDateRange(view, utcNow);

        // The viewed search pages the groups.
        var uri = FlowSearchHelper.FixUri(view, fromDate, toDate, maximumNumberOfGroups: pageSize, out _, out _, pageNumber: page);

        // The Log View link always carries the configuration's own search, never a reader's filter.
        FlowSearchHelper.FixUri(view, fromDate, toDate, maximumNumberOfGroups: view.SearchMaxNumberOfGroups, out var linkSearchJson, out _);

        LogView? logView = null;

        try
        {
            var lazy = await _logViewService.IsGroupByLazyLoadingAsync(view, uri, cancellationToken).ConfigureAwait(false);

            // The configuration's own Log View names the page and decides the group-by fields.
            logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

            // A lazy search carries the filter boxes to the server when it can express them, else
            // the "expected events" selection.
            var pushBoxes = lazy && filter.Active && filter.BoxesExpressibleServerSide;
            // The chain selection is sent only when the boxes are not, because one narrowing at a
            // time can be undone for each group's events.
            var pushChain = lazy && !pushBoxes && filter.SelectsChainGroups;

            // The pushed selection belongs on the page request too, since the page is cut at the server.
            var narrowing = pushBoxes ? filter.BoxNarrowing
                : pushChain ? filter.ChainNarrowing
                : null;
            // Without a narrowing the paged search goes out unchanged.
            var pageUri = narrowing is null ? uri : narrowing.Narrow(uri);

            var search = await _flowSearch.DoFlowSearch(view, pageUri, lazy, false, cancellationToken).ConfigureAwait(false);

            var viewModel = new AckNakDiagnosticsViewModel
            {
                Title = "Diagnose Log Events (experimental)",
                ConfigurationName = resourceName,
                LogViewName = logView?.Name ?? view.Name ?? string.Empty,
                Description = view.Description ?? string.Empty,
                ExperimentalNotice = DiagnosticsExperimentalNotice,
                SearchTimeSpan = new SearchTimeSpanViewModel { FromDateTime = fromDate.UtcDateTime, ToDateTime = toDate.UtcDateTime },
                LogViewIdHrefQuery = BuildLogViewHrefQuery(linkSearchJson),
                LogViewIdHref = BuildLogViewHref(view.LogViewId),
                Settings = AckNakDiagnosticsBuilder.CreateSettings(view, fromDate, toDate, lazy),
                Pagination = new PaginationViewModel(0, page, pageSize),
                PageSizes = BuildDiagnosticsPageSizes(pageSize),
                Filter = filter.ToViewModel()
            };

            PopulateSchedules(viewModel.Settings.Schedules, view);

            // A Log View without grouping has no correlation to evaluate; the report stops here,
            // before the fields are fetched.
            if (!search.IsGroupBy)
            {
                viewModel.GroupByUnavailable = true;
                viewModel.GroupByUnavailableMessage = DiagnosticsGroupByUnavailableMessage;
                return viewModel;
            }

            // A locked group-by search never asks the Log View for its fields.
            List<DisplayField> fields;
            if (AckNakReportBuilder.ShouldUseLockedGroupByFields(logView))
            {
                fields = [];
            }
            else
            {
                fields = await _logViewService.GetLogViewFields(view, cancellationToken).ConfigureAwait(false);
            }

            viewModel.GroupByFields = AckNakReportBuilder.GetGroupByFields(view, logView, fields);

            // A lazy search returns its groups without events, so each group's events are fetched.
            var groups = lazy
                ? await FetchDiagnosticsLazyGroupsAsync(view, search, narrowing, cancellationToken).ConfigureAwait(false)
                : ToDiagnosticsGroups(search.Groups);

            var groupNumber = 1;

            foreach (var group in groups)
            {
                // A box filter that was not sent to the server runs here, on the groups already on
                // the page.
                if (filter.Active && !pushBoxes && !filter.MatchesBoxes(group.Events))
                {
                    continue;
                }

                // A chain selection that was not sent also runs here; with both run client-side a
                // group must pass both.
                if (filter.SelectsChainGroups && !pushChain && !filter.HoldsChainEvent(group.Events))
                {
                    continue;
                }

                var item = AckNakDiagnosticsBuilder.CreateGroup(
                    view,
                    groupNumber++,
                    group.Values,
                    viewModel.GroupByFields,
                    group.Events,
                    group.ServerEventCount,
                    viewModel.Settings.ServerSideNarrowingApplied,
                    // The page's work time: every relative mark (age, threshold delta) falls out of it.
                    utcNow);

                viewModel.Groups.Add(item);
            }

            // A selection that ran here, after the page was cut, is announced.
            var boxesCutPage = filter.Active && !pushBoxes;
            var chainCutPage = filter.SelectsChainGroups && !pushChain;

            // A non-lazy search filters every selection after the cut; a lazy search cuts after
            // the sent selection, so a selection that was not sent needs a lazy notice.
            if (!lazy && (boxesCutPage || chainCutPage))
            {
                viewModel.FilterPaginationNotice = DiagnosticsFilterPaginationNotice;
            }
            else if (lazy && chainCutPage && !boxesCutPage)
            {
                viewModel.FilterPaginationNotice = DiagnosticsChainFilterPaginationNotice;
            }
            else if (lazy && boxesCutPage)
            {
                viewModel.FilterPaginationNotice = DiagnosticsBoxFilterPaginationNotice;
            }

            // An empty result the filter made is said so; an empty, unfiltered page needs no sentence.
            if (viewModel.Groups.Count == 0 && (filter.Active || filter.SelectsChainGroups))
            {
                viewModel.NoGroupsListed = true;
                viewModel.NoGroupsListedMessage =
                    filter.Active ? DiagnosticsNoFilterMatchMessage : DiagnosticsNoChainGroupsMessage;
            }

            if (filter.ChainFilterUnavailable)
            {
                viewModel.ChainFilterUnavailableMessage = DiagnosticsChainFilterUnavailableMessage;
            }

            // Without a total from the search, the groups seen so far stand in for it.
            var totalGroups = search.Pagination?.TotalNumberOfItemsAvailable ?? ((page - 1L) * pageSize + viewModel.Groups.Count);

            viewModel.Pagination = new PaginationViewModel(totalGroups, page, pageSize);
            viewModel.Pagination.GeneratePages();

            // The agent's own scan stops at the Search max number of groups: announce the
            // truncation when the search reached past it, so "missing" is never read as a verdict.
            if (view.SearchMaxNumberOfGroups > 0 && totalGroups > view.SearchMaxNumberOfGroups)
            {
                viewModel.ScanTruncated = true;
                viewModel.ScanTruncatedMessage =
                    $"This report's search returned {totalGroups} correlation group(s), but this configuration's 'Search max number of groups' is {view.SearchMaxNumberOfGroups} "
                    + "— the agent's own scan stops there. A group missing from the monitoring result is therefore not proof that it does not exist.";
            }

            return viewModel;
        }
        catch (System.Net.Http.HttpRequestException httpRequestException) when (httpRequestException.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Name the configuration's Log View so the operator can act.
            throw new NonEventsConfigurationException(BuildAckNakLogViewNotFoundMessage(view, logView), httpRequestException);
        }
    }

    /// <summary>The report's page-size links: the offered options, with the shown size among them.</summary>
    private static List<AckNakDiagnosticsPageSize> BuildDiagnosticsPageSizes(int pageSize) =>
        new SortedSet<int>(DiagnosticsPageSizeOptions) { pageSize }
            .Select(size => new AckNakDiagnosticsPageSize { Value = size, Selected = size == pageSize })
            .ToList();

    /// <summary>
    /// Projects groups that already carry their events inline into the diagnostics shape.
    /// </summary>
    private static List<DiagnosticsGroup> ToDiagnosticsGroups(
        List<FlowSearchResultGroupBy>? groups) =>
        (groups ?? [])
        .Select(group =>
        {
            var events = (group.Events ?? []).Cast<FlowSearchResultEvent>().ToList();
            return new DiagnosticsGroup(DiagnosticsGroupLabel(group.Values), events, events.Count);
        })
        .ToList();

    /// <summary>
    /// Fetches a lazy search's events per group (one request per group) and labels them.
    /// </summary>
    private async Task<List<DiagnosticsGroup>> FetchDiagnosticsLazyGroupsAsync(AckNackView view, InternalSearchResult search, GroupedSearchNarrowing? narrowing, CancellationToken cancellationToken)
    {
        var queries = search.LazyGroupQueries ?? [];
        var groups = new List<DiagnosticsGroup>(queries.Count);
        foreach (var query in queries)
        {
            // The narrowing is taken off each group's events request again, so the group is listed whole.
            var fetchQuery = narrowing is null ? query : WithEventsUri(query, narrowing.Widen(query.EventsUri));
            var events = await _flowSearch.FetchLazyGroupEvents(view, fetchQuery, Array.Empty<string>(), cancellationToken).ConfigureAwait(false);

            // The larger of the group's own count and the events returned.
            var serverEventCount = Math.Max(query.NumberOfEvents, events.Count);
            groups.Add(new DiagnosticsGroup(DiagnosticsGroupLabel(query.Values), events, serverEventCount));
        }

        return groups;
    }

    private static LazyGroupQuery WithEventsUri(LazyGroupQuery query, string eventsUri) =>
        new()
        {
            Values = query.Values,
            EventsUri = eventsUri,
            NumberOfEvents = query.NumberOfEvents,
            LastLogDateTime = query.LastLogDateTime,
            FirstLogDateTime = query.FirstLogDateTime
        };

    /// <summary>
    /// Several values are joined with " | ", the same separator the report groups use.
    /// </summary>
    private static string DiagnosticsGroupLabel(IReadOnlyList<string> values) =>
        values is { Count: > 0 } ? string.Join(" | ", values) : DiagnosticsValuelessGroupLabel;

    /// <summary>
    /// One correlation group as the diagnostics page is assembled: its values, the events it
    /// holds, and the size the server reported.
    /// </summary>
    private sealed record DiagnosticsGroup(string Values, List<FlowSearchResultEvent> Events, long ServerEventCount);

    /// <summary>
    /// The reversible pair of URI rewrites for a lazy search: <see cref="Narrow"/> adds the
    /// selection to the groups request, <see cref="Widen"/> removes it again from a group's
    /// events request.
    /// </summary>
    private sealed record GroupedSearchNarrowing(
        Func<string, string> Narrow,
        Func<string, string> Widen);

    /// <summary>
    /// The diagnostics filters after normalisation: a blank box is no constraint at all. A
    /// correlation group holds events of many message types at once, so matching is per event and
    /// a group qualifies when some event does.
    /// </summary>
    /// <remarks>
    /// EXPERIMENTAL, like the whole diagnostics page: a reader's narrowing of what is shown, never
    /// part of the monitoring contract.
    /// </remarks>
    private sealed record DiagnosticsFilter(string? MessageType, string? EndpointId, string? InterchangeId, bool ShowNonChainGroups, IReadOnlyList<string> ChainMessageTypes)
    {
        /// <summary>
        /// Builds the filter from the request. An endpoint box on a configuration without
        /// endpoint matching is ignored.
        /// </summary>
        public static DiagnosticsFilter From(AckNakDiagnosticsRequest request, AckNackView view)
        {
            // The result is ignored; when the configuration has no usable Message Types the list
            // is empty, and that empty list is what marks the chain filter unavailable.
            _ = AckNakQueryHelper.TryGetMessageTypeFilters(view, out var chainMessageTypes, out _, out _);

            return new DiagnosticsFilter(
                Normalise(request.MessageType),
                view.EndPointMatching ? Normalise(request.EndpointId) : null,
                Normalise(request.InterchangeId),
                request.ShowNonChainGroups,
                chainMessageTypes);
        }

        /// <summary>At least one usable filter box carries a value.</summary>
        public bool Active => MessageType is not null || EndpointId is not null || InterchangeId is not null;

        /// <summary>
        /// The "expected events" selection runs: on, and there is at least one Message Type to
        /// select groups by.
        /// </summary>
        public bool SelectsChainGroups => !ShowNonChainGroups && ChainMessageTypes.Count > 0;

        /// <summary>The "expected events" selection is asked for but has no Message Type to select by.</summary>
        public bool ChainFilterUnavailable => !ShowNonChainGroups && ChainMessageTypes.Count == 0;

        // The endpoint box is matched client-side only; the other boxes can be pushed to the server.
        public bool BoxesExpressibleServerSide => EndpointId is null;

        /// <summary>The URI rewrite pair that carries the message type and interchange id boxes.</summary>
        public GroupedSearchNarrowing BoxNarrowing =>
            new(NarrowByBoxes, WidenByBoxes);

        /// <summary>
        /// The URI rewrite pair for the "expected events" selection: the configuration's own
        /// Message Types as a filter.
        /// </summary>
        public GroupedSearchNarrowing ChainNarrowing => new(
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

        private string NarrowByBoxes(string uri)
        {
            if (MessageType is not null)
            {
                uri = FlowSearchHelper.AddMessageTypeFilter(uri, [MessageType]);
            }

            if (InterchangeId is not null)
            {
                // 12: the Interchange Id event detail.
                uri = FlowSearchHelper.AddEventDetailFilter(
                    uri,
                    [12],
                    [InterchangeId]);
            }

            return uri;
        }

        private string WidenByBoxes(string uri)
        {
            if (MessageType is not null)
            {
                // The Message Type is removed from the same event details that
                // AddMessageTypeFilter writes to, with the same value, so the widen is exact.
                uri = FlowSearchHelper.RemoveEventDetailFilter(uri, FlowSearchHelper.MessageTypeEventDetails, [MessageType]);
            }

            if (InterchangeId is not null)
            {
                uri = FlowSearchHelper.RemoveEventDetailFilter(uri, [12], [InterchangeId]);
            }

            return uri;
        }

        /// <summary>
        /// Whether ANY of the group's events satisfies the filters. Message type matching accepts
        /// either the Log View's message type name or the original message type name; the
        /// interchange id is compared whole.
        /// </summary>
        public bool MatchesBoxes(IReadOnlyList<FlowSearchResultEvent> events) =>
            events.Any(MatchesEvent);

        /// <summary>
        /// Whether ANY of the group's events was sent under one of the Message Types this
        /// configuration expects.
        /// </summary>
        public bool HoldsChainEvent(IReadOnlyList<FlowSearchResultEvent> events) =>
            events.Any(logEvent => ChainMessageTypes.Any(name => CarriesMessageType(logEvent, name)));

        private bool MatchesEvent(FlowSearchResultEvent logEvent)
        {
            // All the set boxes must hold for one and the same event; a group whose events meet
            // them separately does not match.
            if (MessageType is not null && !CarriesMessageType(logEvent, MessageType))
            {
                return false;
            }

            if (EndpointId is not null && !MatchesEndpointId(logEvent))
            {
                return false;
            }

            // The interchange id is compared whole but without case, while the endpoint id is
            // compared exactly as text.
            return InterchangeId is null || string.Equals(logEvent.ApplicationInterchangeId, InterchangeId, StringComparison.OrdinalIgnoreCase);
        }

        private static bool CarriesMessageType(FlowSearchResultEvent logEvent, string name) =>
            string.Equals(logEvent.MessageType?.Name, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(logEvent.OriginalMessageTypeName, name, StringComparison.OrdinalIgnoreCase);

        private bool MatchesEndpointId(FlowSearchResultEvent logEvent) =>
            // The event's endpoint id is a number; it is compared as text.
            string.Equals(logEvent.EndpointId.ToString(CultureInfo.InvariantCulture), EndpointId, StringComparison.Ordinal);

        /// <summary>Trims a box's text; null and whitespace alone are no constraint at all.</summary>
        private static string? Normalise(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// The outcome of a partial interval's details searches: the count over the whole search
    /// window, the count over the evaluation window, and what they were computed from.
    /// </summary>
    private sealed record PartialIntervalDetailsSearch(
        long LookbackCount,
        long EvaluatedCount,
        DateTimeOffset From,
        DateTimeOffset To,
        string SearchJson,
        CycleClock Clock,
        PartialIntervalWindowResolver.PartialWindowResolution? Evaluation);

    /// <summary>Computes the Log View URI of the ACK/NAK configuration's current search and its Log View id.</summary>
    public (string LogViewSearchUri, string LogViewSearchResultId) BuildAckNakLogViewLink(string resourceName)
    {
        var view = FindAckNakView(resourceName);
        var (_, _, _, _, linkSearchUri) = PrepareAckNakSearch(view);

        return (linkSearchUri, view.LogViewId);
    }

    /// <summary>Projects the agent's clock into the ACK/NAK grouping rule's <see cref="CycleClock"/>.</summary>
    private CycleClock ReportClock(DateTimeOffset utcNow) =>
        CycleClock.FromUtc(utcNow.UtcDateTime, _timeProvider.LocalTimeZone);

    /// <summary>
    /// The first configuration with that exact Name wins; a duplicate Name is never reached.
    /// </summary>
    private AckNackView FindAckNakView(string resourceName) =>
        _settings.Value.Monitoring.AckNackViews.FirstOrDefault(v => v.Name == resourceName) ?? throw new InvalidOperationException("Failed to find the configuration for 'ACK/NAK' '" + resourceName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

    private (DateTimeOffset UtcNow, DateTimeOffset FromDate, DateTimeOffset ToDate, string SearchUri, string LinkSearchUri) PrepareAckNakSearch(AckNackView view)
    {
        var utcNow = _timeProvider.GetUtcNow();
        // The window is the plain elapsed span back from now, unlike the Non-Event windows, which
        // step back on the local calendar.
        var fromDate = utcNow.Subtract(view.SearchTimeSpan);
        var toDate = utcNow;

        // Convert to local time for the API; the window end is held back by the grace period.
        var fromDateLocal = TimeZoneInfo.ConvertTime(fromDate, _timeProvider.LocalTimeZone);
        // Only the end is held back by the grace period, so events newer than the grace cut-off
        // are not searched; the from and to returned below are still the unshifted window, and
        // those are what the pages show.
        var toDateLocal = TimeZoneInfo.ConvertTime(toDate.Subtract(view.Grace()), _timeProvider.LocalTimeZone);

        var searchUri = FlowSearchHelper.FixUri(
            view,
            fromDateLocal,
            toDateLocal,
            maximumNumberOfGroups: view.SearchMaxNumberOfGroups,
            out var linkSearchUri,
            out _);

        // The link search is the search json FixUri returns as its out value, so the report link
        // shows the same grace-shortened window.
        return (utcNow, fromDate, toDate, searchUri, linkSearchUri);
    }

    /// <summary>
    /// Executes the ACK/NAK search and builds the per-group event list, the shared precondition of
    /// every on-demand ACK/NAK report (the details view and both the missing and the delayed report).
    /// </summary>
    /// <remarks>
    /// A lazy search's groups arrive without events, and the report's grouping rule
    /// (<see cref="AckNakReportBuilder"/>) needs every group's events, so each lazy group's events
    /// are fetched with a follow-up request per group.
    /// </remarks>
    private async Task<(List<AckNakReportGroup> Groups, string MessageTypeUrlFormat, string GroupByFields, string SearchJson, DateTimeOffset UtcNow, DateTimeOffset FromDate, DateTimeOffset ToDate)>
        RunAckNakReportSearchAsync(AckNackView view, string valuelessGroupLabel, CancellationToken cancellationToken, bool includeGroupEvents = true)
    {
        var (utcNow, fromDate, toDate, searchUri, searchJson) = PrepareAckNakSearch(view);
        LogView? logView = null;

        try
        {
            // Lazy loading is asked before the search, because it decides both how DoFlowSearch
            // runs and whether the events are fetched afterwards.
            var lazy = await _logViewService.IsGroupByLazyLoadingAsync(view, searchUri, cancellationToken).ConfigureAwait(false);

            // The configuration's own Log View decides the group-by fields.
            logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

            var search = await _flowSearch.DoFlowSearch(view, searchUri, lazy, false, cancellationToken).ConfigureAwait(false);

            // A locked group-by search never asks the Log View for its fields.
            List<DisplayField> fields;
            // The locked case returns an empty field list, and GetGroupByFields must then take the
            // fields from the Log View itself.
            if (AckNakReportBuilder.ShouldUseLockedGroupByFields(logView))
            {
                fields = [];
            }
            else
            {
                fields = await _logViewService.GetLogViewFields(view, cancellationToken).ConfigureAwait(false);
            }

            var messageTypeUrlFormat = AckNakReportBuilder.BuildMessageTypeUrlFormat(view);

            var groupByFields = AckNakReportBuilder.GetGroupByFields(view, logView, fields);

            // A lazy search result carries no events per group, so each lazy group is fetched
            // before the grouping pass. Non-lazy results already carry theirs.
            var groups = !includeGroupEvents
                ? new List<AckNakReportGroup>()
                : lazy
                    ? await FetchLazyGroupsAsync(view, search, valuelessGroupLabel, cancellationToken).ConfigureAwait(false)
                    : ToReportGroups(search.Groups, valuelessGroupLabel);

            return (groups, messageTypeUrlFormat, groupByFields, searchJson, utcNow, fromDate, toDate);
        }
        catch (System.Net.Http.HttpRequestException httpRequestException) when (httpRequestException.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A 404 here points at a configuration whose URI targets the wrong Log View, or a
            // folder/permission problem; the operator is told which configuration to fix.
            throw new NonEventsConfigurationException(BuildAckNakLogViewNotFoundMessage(view, logView), httpRequestException);
        }
    }

    /// <summary>
    /// The reader-facing message for an ACK/NAK 404. Names the configuration and, when the Log
    /// View was already fetched, the Log View's name.
    /// </summary>
    private static string BuildAckNakLogViewNotFoundMessage(AckNackView view, LogView? logView)
    {
        var message = $"The Gallerel Log API returned 404 Not Found for the ACK/NAK configuration: '{view.Name}'."
            + " There is a problem with the URI to the Log View, review the current configuration. Rerun the search and copy the API URL in the search result into the current ACK/NAK configuration.";

        if (logView is not null)
        {
            // The Log View's name often shows the mis-binding at a glance.
            message += $" Log View Name: '{logView.Name}'.";
        }

        return message;
    }

    private static List<AckNakReportGroup> ToReportGroups(List<FlowSearchResultGroupBy>? groups, string valuelessGroupLabel) =>
        (groups ?? [])
        .Select(group => new AckNakReportGroup(
            (group.Values ?? []).Any() ? string.Join(" | ", group.Values ?? []) : valuelessGroupLabel,
            (group.Events ?? []).Cast<FlowSearchResultEvent>().ToList()))
        .ToList();

    /// <summary>
    /// Fetches each lazy group's events (one request per group) and returns the complete groups
    /// the grouping rule evaluates.
    /// </summary>
    /// <remarks>
    /// Each events request carries the configuration's own Message Type selection.
    /// </remarks>
    private async Task<List<AckNakReportGroup>> FetchLazyGroupsAsync(AckNackView view, InternalSearchResult search, string valuelessGroupLabel, CancellationToken cancellationToken)
    {
        var queries = search.LazyGroupQueries ?? [];
        var pairs = new List<(LazyGroupQuery Query, List<FlowSearchResultEvent> Events)>(queries.Count);
        // Unlike the diagnostics fetch, the report narrows each group's events to the
        // configuration's Message Types, so the grouping rule sees only those events.
        var messageTypeFilter = AckNakQueryHelper.GetMessageTypeFilters(view);
        foreach (var query in queries)
        {
            var events = await _flowSearch.FetchLazyGroupEvents(view, query, messageTypeFilter, cancellationToken).ConfigureAwait(false);
            pairs.Add((query, events));
        }

        // One log line for the whole report: how the groups' events are spread.
        AckNakQueryHelper.LogGroupEventDistribution(
            view,
            [.. pairs.Select(pair => pair.Events.Count)],
            _logger);

        return pairs
            .Select(pair => new AckNakReportGroup(
                pair.Query.Values.Count > 0 ? string.Join(" | ", pair.Query.Values) : valuelessGroupLabel,
                pair.Events))
            .ToList();
    }

    /// <summary>
    /// Applies the view properties, metadata and display settings that are identical between the
    /// ACK/NAK details view and its missing and delayed report pages.
    /// </summary>
    private static void ConfigureAckNakViewModel(EventGroupListResult viewModel, AckNackView view, bool showInfoMessage)
    {
        // The per-group event limits are opt-in; nothing of them shows otherwise.
        if (view.MaxEventsInGroupEnabled)
        {
            viewModel.MaxEventsPerGroupSetting.Enabled = true;
            // Either threshold missing while the setting is on throws, and the whole page fails
            // with the configuration message instead of showing an empty limit.
            viewModel.MaxEventsPerGroupSetting.WarningCount = RequiredGroupSizeThreshold(
                view, view.MaxEventsInGroupWarningThreshold, "Warning threshold - Maximum number of allowed events per group");
            viewModel.MaxEventsPerGroupSetting.ErrorCount = RequiredGroupSizeThreshold(
                view, view.MaxEventsInGroupErrorThreshold, "Error threshold - Maximum number of allowed events per group");
        }

        if (view.ClearDateTimeUTC.HasValue)
        {
            var clearDateTimeUTC = view.ClearDateTimeUTC.Value;
            viewModel.ClearDateTimeUTC = clearDateTimeUTC.ToString("o", CultureInfo.InvariantCulture);
        }

        viewModel.Settings = AckNakReportBuilder.ConvertSettings(view);
        // One more column is shown when the endpoint is shown.
        viewModel.ColSpan = view.EndPointMatching ? 5 : 4;
        viewModel.ShowEndPoint = view.EndPointMatching;
        viewModel.ShowInfoMessage = showInfoMessage;

        var gracePeriod = TimeSpans.ToReadableString(view.Grace(), 0);

        // A grace period that covers the whole search window leaves nothing to detect; it is flagged.
        if (GraceExceedsSearchWindow(view))
        {
            viewModel.GraceIcon = "far fa-fw fa-triangle-exclamation text-warning";
            viewModel.GraceDisplay = $"{gracePeriod} - covers the whole search time span";
            viewModel.GraceTitle = BuildAckNakGraceWarning(view);
        }
        else
        {
            viewModel.GraceDisplay = gracePeriod;
            viewModel.GraceTitle = gracePeriod;
        }
    }

    /// <summary>
    /// The group-size warning and error thresholds are required while the setting is on; a
    /// missing one is reported as a configuration problem.
    /// </summary>
    private static int RequiredGroupSizeThreshold(AckNackView view, int? threshold, string settingName) =>
        threshold ?? throw new NonEventsConfigurationException(
            $"The 'ACK/NAK' configuration '{view.Name}' evaluates the number of events in the group, but the configuration parameter '{settingName}' has no value. Set it to 2 or greater and retry the operation.");

    /// <summary>True when the grace period spans at least the whole search window.</summary>
    private static bool GraceExceedsSearchWindow(AckNackView view) =>
        view.Grace() > TimeSpan.Zero && view.Grace() >= view.SearchTimeSpan;

    private static string BuildAckNakGraceWarning(AckNackView view) =>
        $"The grace period ({TimeSpans.ToReadableString(view.Grace(), 0)}) covers the whole search time span "
        + $"({TimeSpans.ToReadableString(view.SearchTimeSpan, 0)}), so no event found by the search is ever old enough to pass its threshold. "
        + "Missing and delayed responses can therefore never be detected. Increase the 'Search time span', or lower the Warning/Error "
        + "thresholds of the responding message type.";

    /// <summary>
    /// Resolves the 'Monthly Interval' named <paramref name="resourceName"/> inside the Non-Event
    /// configuration <paramref name="applicationName"/>, and its current window.
    /// </summary>
    private (NonEventView View, MonthlyInterval Monthly, (DateTimeOffset From, DateTimeOffset To) Window) FindMonthlyInterval(
        string resourceName, string applicationName, CycleClock? clock = null)
    {
        var view = _settings.Value.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
            ?? throw new InvalidOperationException("Failed to find the Non-Event configuration '" + applicationName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var monthly = view.MonthlyIntervals
            .FirstOrDefault(m => string.Equals(NonEventsHelper.GetMonthlyResourceName(view, m), resourceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Failed to find the 'Monthly Interval' configuration '{resourceName}' in '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        // A StartDay/EndDay of 0 resolves no window.
        var window = MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, clock ?? HostClock())
            ?? throw new InvalidOperationException("The 'Monthly Interval' configuration '" + resourceName + "' has an invalid 'Start day'/'End day' (0 is not allowed).");

        return (view, monthly, window);
    }

    /// <summary>
    /// Counts the events of one monthly interval's window and returns the count together with the
    /// Log View search of the same window.
    /// </summary>
    private async Task<(long Count, string SearchJson)> SearchMonthlyIntervalAsync(NonEventView view, (DateTimeOffset From, DateTimeOffset To) window, CancellationToken cancellationToken)
    {
        var searchUri = FlowSearchHelper.FixUri(view, window.From, window.To, 0, 1);
        var count = await _flowSearch.DoFlowSearchCount(view, searchUri, cancellationToken).ConfigureAwait(false);

        FlowSearchHelper.FixUri(view, window.From, window.To, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var logViewSearchUri, out _);

        return (count, logViewSearchUri);
    }

    /// <summary>
    /// True when the configured ClearDateTime falls within the month that starts at
    /// <paramref name="periodStart"/>.
    /// </summary>
    private bool IsSuppressedInPeriod(MonthlyInterval monthly, DateTimeOffset periodStart)
    {
        // Both ends are open: a ClearDateTime exactly at the period start or exactly one
        // host-calendar month later does not suppress.
        if (monthly.ClearDateTime is { } clearDateTime
            && clearDateTime > periodStart
            && clearDateTime < HostClock().AddMonthsOnHostCalendar(periodStart, 1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The clear period text and the ClearDateTime's state relative to the current window. No
    /// ClearDateTime at all is an empty text and neither state.
    /// </summary>
    /// <param name="monthly">The configuration.</param>
    /// <param name="window">The current window.</param>
    /// <returns>The clear period, whether the ClearDateTime is out-dated, and whether it is active.</returns>
    private (string ClearPeriod, bool OutDatedClearDateTime, bool ClearDateTimeIsActive) CalculateClearPeriodInfo(
        MonthlyInterval monthly, (DateTimeOffset From, DateTimeOffset To) window)
    {
        if (monthly.ClearDateTime is not { } clearDateTime)
        {
            return (string.Empty, OutDatedClearDateTime: false, ClearDateTimeIsActive: false);
        }

        // The clear period is the monthly window resolved at the ClearDateTime.
        var period = MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, HostClock().At(clearDateTime.UtcDateTime));
        var clearPeriod = period.HasValue ? FormatClearPeriod(period.Value.Item1) : string.Empty;

        // Out-dated when the ClearDateTime falls before the current window; active when it falls
        // within the month from the current window's start.
        var outDatedClearDateTime = clearDateTime < window.From;
        var clearDateTimeIsActive = clearDateTime > window.From && clearDateTime < HostClock().AddMonthsOnHostCalendar(window.From, 1);

        return (clearPeriod, outDatedClearDateTime, clearDateTimeIsActive);
    }

    /// <summary>
    /// The clear period as one month from its start, in the page's own style ("2026-05-01 - 2026-05-31").
    /// </summary>
    private string FormatClearPeriod(DateTimeOffset start)
    {
        var startLocal = OnHostCalendar(start).DateTime;
        // The end day is one month on minus a day, so a start of 2026-05-01 shows as "2026-05-01 -
        // 2026-05-31".
        return FormatMonthlyPeriod(startLocal, startLocal.AddMonths(1).AddDays(-1));
    }

    /// <summary>A window as "yyyy-MM-dd - yyyy-MM-dd" on the host calendar.</summary>
    private string FormatMonthlyPeriod(DateTimeOffset start, DateTimeOffset end) =>
        FormatMonthlyPeriod(OnHostCalendar(start).DateTime, OnHostCalendar(end).DateTime);

    private static string FormatMonthlyPeriod(DateTime startLocal, DateTime endLocal) =>
        $"{startLocal:yyyy-MM-dd} - {endLocal:yyyy-MM-dd}";

    /// <summary>
    /// Projects an absolute instant onto the host's local calendar.
    /// </summary>
    private DateTimeOffset OnHostCalendar(DateTimeOffset instant) =>
        TimeZoneInfo.ConvertTime(instant, _timeProvider.LocalTimeZone);

    /// <summary>
    /// Resolves the partial interval named <paramref name="resourceName"/> inside the Non-Event
    /// configuration <paramref name="applicationName"/>.
    /// </summary>
    private (NonEventView View, PartialInterval Interval) FindPartialInterval(string resourceName, string applicationName)
    {
        var view = _settings.Value.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
            ?? throw new InvalidOperationException("Failed to find the Non-Event configuration '" + applicationName + "'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        var interval = view.TimeConfiguration?.Intervals
            .FirstOrDefault(i => string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Failed to find the 'Partial Interval' configuration '{resourceName}' in '{applicationName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

        return (view, interval);
    }

    /// <summary>
    /// Counts the events of the partial interval's last start day within the configuration's
    /// search window, and returns the window and its Log View search. An unresolvable interval is
    /// reported when <paramref name="reportUnresolvableWindow"/> is set, and counts zero otherwise.
    /// </summary>
    private async Task<(long Count, DateTimeOffset From, DateTimeOffset To, string SearchJson)> SearchPartialIntervalAsync(
        NonEventView view, PartialInterval interval, CancellationToken cancellationToken,
        bool reportUnresolvableWindow = true)
    {
        // One reading for the whole query: every boundary it carries comes from the same instant.
        var clock = HostClock();
        // The window is taken from this one clock reading and not from _timeProvider again, so the
        // start days below and the window agree even across a second boundary.
        var (fromOffset, toOffset) = ComputeSearchWindow(new DateTimeOffset(clock.Utc, TimeSpan.Zero), ParseTimeSpan(view.TimeConfiguration.TimeSpan), clock.Zone);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var searchJson, out _);
        // Of the start days inside the window only the last one is counted, that is, the most
        // recent occurrence of the interval.
        var startDay = interval.Start is null
            ? default
            : PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(fromOffset), clock.InstantToLocal(toOffset), clock.Local).LastOrDefault();
        long count = 0;

        // Both a missing Start and a resolved start day lead here; a day of Year 1 is the default,
        // meaning no start day fell in the window, and that case counts zero without asking for a
        // problem.
        if (interval.Start is null || startDay.Year > 1)
        {
            var problem = DescribePartialIntervalWindowProblem(interval);

            if (problem is not null)
            {
                // The edit page passes false, so an invalid interval still opens the form with a
                // count of 0 and the reader can correct it there.
                if (reportUnresolvableWindow)
                {
                    throw new NonEventsConfigurationException(problem);
                }
            }
            else
            {
                // The count covers only the interval's own window on that start day, not the whole
                // search window.
                var searchData = PartialIntervalWindowResolver.CreatePartialIntervalSearchData(interval, startDay, clock);
                var searchUri = FlowSearchHelper.FixUri(view, searchData.From, searchData.To, 0, 1);
                count = await _flowSearch.DoFlowSearchCount(view, searchUri, cancellationToken).ConfigureAwait(false);
            }
        }

        return (count, fromOffset, toOffset, searchJson);
    }

    /// <summary>
    /// The details page's searches: the count over the configuration's whole search window, and
    /// the count over the interval's evaluation window, which starts no earlier than the
    /// ClearDate and is not evaluated when the ClearDate lies at or past the window end.
    /// </summary>
    private async Task<PartialIntervalDetailsSearch> SearchPartialIntervalDetailsAsync(
        NonEventView view, PartialInterval interval, CancellationToken cancellationToken)
    {
        // One reading for the whole query: every boundary it carries comes from the same instant.
        var clock = HostClock();
        // Same rule as the edit search: one clock reading carries the window, the start days and
        // the evaluation window.
        var (fromOffset, toOffset) = ComputeSearchWindow(new DateTimeOffset(clock.Utc, TimeSpan.Zero), ParseTimeSpan(view.TimeConfiguration.TimeSpan), clock.Zone);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var searchJson, out _);
        var startDay = interval.Start is null
            ? default
            : PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(fromOffset), clock.InstantToLocal(toOffset), clock.Local).LastOrDefault();

        // A missing Start is checked for a problem as well, so an interval without a Start time
        // throws here rather than drawing a page with no evaluation.
        if (interval.Start is null || startDay.Year > 1)
        {
            var problem = DescribePartialIntervalWindowProblem(interval);

            if (problem is not null)
            {
                throw new NonEventsConfigurationException(problem);
            }
        }

        var lookbackSearchUri = FlowSearchHelper.FixUri(view, fromOffset, toOffset, 0, 1);
        var lookbackCount = await _flowSearch.DoFlowSearchCount(view, lookbackSearchUri, cancellationToken).ConfigureAwait(false);
        long evaluatedCount = 0;
        PartialIntervalWindowResolver.PartialWindowResolution? evaluation = null;

        // Only a resolved start day gets an evaluation search; with no Start the evaluation stays
        // null and the evaluated count stays 0, while the whole-window count above still runs.
        if (startDay.Year > 1)
        {
            // A ClearDate inside the search window is where the evaluation starts.
            DateTimeOffset? clearFrom = interval.ClearDate is { } clearDate && fromOffset < clearDate ? clearDate : null;

            // A ClearDate at or past the window end leaves nothing to evaluate; the count stays 0
            // and the evaluation stays null, which the diagrams must accept.
            if (!clearFrom.HasValue || toOffset > clearFrom.Value)
            {
                // The evaluation window is resolved from the later of the ClearDate and the window
                // start, on the same clock reading as the search window.
                var resolution = PartialIntervalWindowResolver.ResolveEvaluationWindow(interval, clock, clearFrom ?? fromOffset);
                evaluation = resolution;

                // An unresolved evaluation is still handed to the diagrams so they can draw why,
                // but it is never counted.
                if (resolution.Resolved)
                {
                    var evaluationSearchUri = FlowSearchHelper.FixUri(view, resolution.Window.From, resolution.Window.To, 0, 1);
                    evaluatedCount = await _flowSearch.DoFlowSearchCount(view, evaluationSearchUri, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        return new PartialIntervalDetailsSearch(lookbackCount, evaluatedCount, fromOffset, toOffset, searchJson, clock, evaluation);
    }

    /// <summary>
    /// Why a configured <c>PartialInterval</c> has no resolvable search window, or <c>null</c>
    /// when its time parameters are valid.
    /// </summary>
    private static string? DescribePartialIntervalWindowProblem(PartialInterval interval)
    {
        // The start and end times are checked before the sliding span, so a reader sees the first
        // bad setting first.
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

    private static string FloatingTimeSpanProblem(PartialInterval interval) =>
        $"The 'Partial Interval' configuration '{interval.ResolveName()}' uses a sliding window, but the configuration parameter 'Time span - Sliding Window' does not contain a valid time span (value='{interval.FloatingTimeSpan}'). Correct the value and retry the operation.";

    /// <summary>
    /// Derives the displayed type, the sliding-window flag, the readable floating time span and
    /// the selected weekdays from the configured <c>PartialIntervalType</c>.
    /// </summary>
    /// <param name="interval">The configured partial interval.</param>
    /// <returns>The displayed type, the sliding-window flag, the floating time span, and the selected weekdays.</returns>
    private static (string PartialIntervalType, bool IsSlidingWindow, string FloatingTimeSpan, string SelectedWeekdays) DeterminePartialIntervalTypeInfo(PartialInterval interval)
    {
        var isSlidingWindow = false;
        var floatingTimeSpan = string.Empty;
        var typeName = "Default (evaluate whole interval)";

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

        // For the sliding types the span's raw text is added to the type name, after
        // ReadableFloating has already thrown on an invalid span.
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
                typeName += " (" + interval.FloatingTimeSpan + ")";
                return FormatDayRange(interval);
            case PartialIntervalType.SlidingWindowMultipleDays:
                typeName += " (" + interval.FloatingTimeSpan + ")";
                return interval.DaysOfWeek?.Selected ?? string.Empty;
            default:
                return string.Empty;
        }
    }

    private static string FormatDayRange(PartialInterval interval) =>
        $"{interval.Start?.DayOfWeek} {interval.Start?.Time} -> {interval.End?.DayOfWeek} {interval.End?.Time}";

    private static string ReadableFloating(PartialInterval interval) =>
        TimeSpans.ToReadableString(ParseFloatingTimeSpan(interval));

    /// <summary>Parses the partial interval's configured <c>Time span - Sliding Window</c>.</summary>
    /// <param name="interval">The configured partial interval.</param>
    /// <exception cref="NonEventsConfigurationException">When the configured value is missing or invalid.</exception>
    private static TimeSpan ParseFloatingTimeSpan(PartialInterval interval)
    {
        if (!TimeSpan.TryParse(interval.FloatingTimeSpan, CultureInfo.InvariantCulture, out var floating))
        {
            throw new NonEventsConfigurationException(FloatingTimeSpanProblem(interval));
        }

        return floating;
    }

    private static string GetPartialIntervalTypeName(PartialIntervalType type) => type switch
    {
        PartialIntervalType.SlidingWindow => "Sliding Window",
        PartialIntervalType.SlidingWindowMultipleDays => "Sliding Window - Multiple Days",
        PartialIntervalType.MultipleDays => "Multiple Days",
        _ => "Default (evaluate whole interval)"
    };

    private static bool IsSlidingWindowType(PartialIntervalType type) =>
        type is PartialIntervalType.SlidingWindow or PartialIntervalType.SlidingWindowMultipleDays;

    private static bool IsMultipleDaysType(PartialIntervalType type) =>
        type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays;

    private static DaysOfWeekChecked ToDaysOfWeekChecked(DaysOfWeek? days) =>
        new()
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
    /// Builds the Monday..Sunday day-name select list with <paramref name="selectedDay"/> pre-selected.
    /// </summary>
    private static List<FormSelectValue> BuildDaySelectList(DayOfWeek selectedDay)
    {
        // Monday comes first although DayOfWeek counts from Sunday; the values sent are still the
        // enum numbers, so Sunday is "0".
        ReadOnlySpan<DayOfWeek> shownDays = [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

        var days = new List<FormSelectValue>();
        foreach (var day in shownDays)
        {
            var name = day.ToString();
            days.Add(new FormSelectValue
            {
                Value = ((int)day).ToString(CultureInfo.InvariantCulture),
                DisplayValue = name,
                Title = name,
                Attributes = day == selectedDay ? "selected" : string.Empty
            });
        }

        return days;
    }

    private NonEventView? FindNonEventView(string resourceName) =>
        _settings.Value.Monitoring.NonEventViews.FirstOrDefault(view => view.Name == resourceName);

    /// <summary>
    /// Computes the search window, the count and the Log View search for a Non-Event
    /// configuration, shared by the details and edit views.
    /// </summary>
    private async Task<(long Count, DateTimeOffset From, DateTimeOffset To, string SearchJson)> PrepareNonEventViewAsync(NonEventView view, CancellationToken cancellationToken)
    {
        var (fromOffset, toOffset) = ComputeSearchWindow(ParseTimeSpan(view.TimeConfiguration.TimeSpan));

        var searchUri = FlowSearchHelper.FixUri(view, fromOffset, toOffset, 0, 1);
        var count = await _flowSearch.DoFlowSearchCount(view, searchUri, cancellationToken).ConfigureAwait(false);

        FlowSearchHelper.FixUri(view, fromOffset, toOffset, maximumNumberOfGroups: DiagnosticsMaxPageSize, out var logViewSearchUri, out _);

        return (count, fromOffset, toOffset, logViewSearchUri);
    }

    /// <summary>
    /// Splits the 'Full Interval' count by the configuration's ClearDate: the events from the
    /// ClearDate on are evaluated, the earlier ones are excluded.
    /// </summary>
    private async Task<(long EvaluatedCount, long ExcludedCount)> SplitFullIntervalCountByClearAsync(NonEventView view, long total, DateTimeOffset fromOffset, DateTimeOffset toOffset, CancellationToken cancellationToken)
    {
        // No ClearDate, or one at or before the window start, means every event in the window is
        // evaluated.
        if (view.ClearDate is not { } clearDate || clearDate <= fromOffset)
        {
            return (total, 0);
        }

        // A ClearDate at or past the window end excludes every event, so no extra search is made.
        if (toOffset <= clearDate)
        {
            return (0, total);
        }

        // The ClearDate is put into local time to match the window's own end, which is already
        // local.
        var clearDateLocal = TimeZoneInfo.ConvertTime(clearDate, _timeProvider.LocalTimeZone);
        var searchUri = FlowSearchHelper.FixUri(view, clearDateLocal, toOffset, 0, 1);
        var countFromClearDate = await _flowSearch.DoFlowSearchCount(view, searchUri, cancellationToken).ConfigureAwait(false);

        // The two counts come from two separate searches, so the clamp keeps the excluded count
        // from going negative if events arrive between them; for example, total 40 and 43 counted
        // from the ClearDate gives 43 evaluated and 0 excluded.
        return (countFromClearDate, Math.Max(0, total - countFromClearDate));
    }

    /// <summary>
    /// Builds the diagram with <paramref name="create"/>, keeping it optional: the view model is
    /// still assembled when the diagram could not be built (<see cref="MermaidDiagram.None"/>).
    /// <paramref name="kind"/> names the diagram in the log; <paramref name="name"/> is the
    /// configuration the drawing belongs to.
    /// </summary>
    private MermaidDiagram CreateDiagram(string kind, string name, Func<MermaidDiagram> create)
    {
        try
        {
            // Cancellation is not caught and passes through, so a cancelled request is not logged
            // as a broken drawing.
            return create();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The details page must still open; this entry says why the chart is missing.
            _logger.LogWarning(exception, "The {Kind} for '{Name}' could not be drawn; its Details view is shown without it.", kind, name);
            return MermaidDiagram.None;
        }
    }

    /// <summary>
    /// Computes the search window from the agent's clock and time zone.
    /// </summary>
    private (DateTimeOffset From, DateTimeOffset To) ComputeSearchWindow(TimeSpan span) =>
        ComputeSearchWindow(_timeProvider.GetUtcNow(), span, _timeProvider.LocalTimeZone);

    /// <summary>The agent's clock on the host's local calendar.</summary>
    private CycleClock HostClock() =>
        CycleClock.FromUtc(_timeProvider.GetUtcNow().UtcDateTime, _timeProvider.LocalTimeZone);

    /// <summary>
    /// Computes a configuration's search window: it ends at <paramref name="utcNow"/> and starts
    /// <paramref name="span"/> earlier on the local calendar of <paramref name="zone"/>, with both
    /// ends expressed in that zone.
    /// </summary>
    public static (DateTimeOffset From, DateTimeOffset To) ComputeSearchWindow(DateTimeOffset utcNow, TimeSpan span, TimeZoneInfo zone)
    {
        // The start is found on the local calendar, so a span across a daylight-saving change
        // keeps local clock time rather than elapsed hours; for example, 1.00:00:00 back from
        // 10:00 local the day after a spring change starts at 10:00 the day before, only 23
        // elapsed hours earlier.
        var cycle = CycleClock.FromUtc(utcNow.UtcDateTime, zone);
        // Subtracting from the local wall-clock time can land in a local hour that does not exist
        // or occurs twice; LocalToInstant decides which instant that is.
        var localFrom = cycle.Local - span;

        // Both ends come back with the zone's offset, which is the form the Log API search is
        // given.
        return (TimeZoneInfo.ConvertTime(cycle.LocalToInstant(localFrom), zone), TimeZoneInfo.ConvertTime(utcNow, zone));
    }

    private static TimeSpan ParseTimeSpan(string? timeSpan)
    {
        if (!TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out var span))
        {
            throw new InvalidOperationException($"The configured 'Search time span' is missing or invalid (value='{timeSpan}').");
        }

        return span;
    }

    /// <summary>
    /// A minimum of 0 or -1 shows as disabled, while a maximum is disabled only at -1, so a maximum
    /// of 0 is still shown.
    /// </summary>
    private static string FormatThresholdMin(int min) => min is -1 or 0 ? "Disabled" : min.ToString(CultureInfo.InvariantCulture);

    private static string FormatThresholdMax(int max) => max is -1 ? "Disabled" : max.ToString(CultureInfo.InvariantCulture);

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
            // The index counts from 1 in list order, and a missing date becomes an empty text
            // rather than a skipped row.
            result.Add(new EventGroupListResult.IgnoreDate { Index = result.Count + 1, Date = ignoreDate.Date ?? string.Empty });
        }

        return result;
    }

    /// <summary>
    /// Renders the configured <c>SchedulingIntervals</c> into display rows, each with its
    /// configured display name and its auto-generated name.
    /// </summary>
    private static void PopulateSchedules(List<ScheduleViewModel> schedules, BaseView view)
    {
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

    private static string BuildLogViewHrefQuery(string searchJson) =>
        "{'searchJson':'" + searchJson.Replace("'", "\\'") + "' }";

    private static string BuildLogViewHref(string logViewId) =>
        "{{actionApi.href.logView(" + logViewId + ", logViewHrefSearchJson)}}";
}
