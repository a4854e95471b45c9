using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Template-method base shared by the non-event data pipelines. Owns the collection cycle -
/// enumerate the configured views, consult the schedule, query through the collaborator
/// services, then emit the results and track their resources. A concrete collector supplies
/// only the monitor-specific pieces (<see cref="GetViews"/>, <see cref="CollectAsync"/>,
/// <see cref="CreateMessage"/> and <see cref="MapToSourceType"/>).
/// </summary>
public abstract class MonitorViewCollectorBase<TView, TResult> : IDataCollector<MonitorUnionType, AgentSettingsModel>
    where TView : BaseView
    where TResult : MonitoringResultBase, new()
{
    private static readonly string AgentVersion = ResolveAgentVersion();

    private readonly ILogger _logger;
    private readonly IResourceLifecycleTracker<ResourceKey> _resourceLifecycleTracker;
    private readonly IScheduleLifecycleService _schedule;
    private readonly TimeProvider _timeProvider;
    private readonly IOAuthTokenService _oAuthTokenService;
    private readonly IMonitoredViewReporter _durationStatistics;

    private Monitoring _monitoringConfig;

    /// <summary>
    /// The <c>Monitoring</c> section as of the last applied settings, kept as a comparable snapshot.
    /// <c>Reload</c> leaves the collector state untouched when this configuration did not change.
    /// </summary>
    private volatile string? _monitoringConfigSnapshot;

    private bool _initialCollectionComplete;

    /// <summary>
    /// Set when a reload applied changed settings.
    /// </summary>
    private volatile bool _reloadPending;

    /// <summary>
    /// The resources each view emitted on its last emission, keyed by configuration id. A
    /// skipped cycle re-asserts them as seen so nothing ages out, and a full query that no longer
    /// produces one force-expires only the vanished one.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IReadOnlyList<ResourceKey>> _lastEmittedKeysByView = new();

    /// <summary>
    /// Each configuration's current emission: the resource key it last produced and whether that
    /// entry is a placeholder (an evaluation error or a suppressed startup trigger) rather than an
    /// evaluated state. When a configuration starts producing a different key, the old one is
    /// force-expired at once.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ConfigurationEmission> _lastEmissionByConfiguration = new();

    /// <summary>
    /// Configurations already warned once that their schedule window can never open, so a
    /// collector serving many views stays quiet once the operator has been told.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, byte> _warnedNeverOpenable = new();

    /// <summary>Create an instance of the MonitorViewCollectorBase class.</summary>
    protected MonitorViewCollectorBase(
        ILogger logger,
        IOptions<AgentSettingsModel> settings,
        IFlowSearchService flowSearch,
        ILogViewService logViewService,
        IResourceLifecycleTracker<ResourceKey> resourceLifecycleTracker,
        CategoryTypeService categoryTypes,
        TimeProvider timeProvider,
        IScheduleLifecycleService scheduleLifecycle,
        IOAuthTokenService oAuthTokenService,
        IMonitoredViewReporter durationStatistics)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(settings);
        _monitoringConfig = settings.Value?.Monitoring ?? new Monitoring();
        _schedule = scheduleLifecycle ?? throw new ArgumentNullException(nameof(scheduleLifecycle));
        // When the Monitoring section or its interval is absent, the global interval defaults to
        // 60 seconds.
        _schedule.SetGlobalInterval(settings.Value?.Monitoring?.IntervalInSeconds ?? 60);

        // Ids are assigned before the snapshot so that the stored snapshot already contains every
        // assigned id.
        EnsureConfigurationIds(GetViews(_monitoringConfig));
        _monitoringConfigSnapshot = Snapshot(_monitoringConfig);

        FlowSearch = flowSearch ?? throw new ArgumentNullException(nameof(flowSearch));
        LogViewService = logViewService ?? throw new ArgumentNullException(nameof(logViewService));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        CategoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _oAuthTokenService = oAuthTokenService ?? throw new ArgumentNullException(nameof(oAuthTokenService));
        _durationStatistics = durationStatistics ?? throw new ArgumentNullException(nameof(durationStatistics));

        _logger.LogInformation("The {DisplayName} collector started (agent version {AgentVersion})", DisplayName, AgentVersion);
    }

    /// <summary>
    /// The product version of the entry assembly, without build metadata, or <c>unknown</c>.
    /// </summary>
    private static string ResolveAgentVersion()
    {
        string? location = Assembly.GetEntryAssembly()?.Location;
        if (string.IsNullOrEmpty(location))
        {
            return "unknown";
        }

        // Build metadata after '+' is dropped, so "1.4.2+abc" becomes "1.4.2".
        return FileVersionInfo.GetVersionInfo(location).ProductVersion?.Split('+')[0] ?? "unknown";
    }

    /// <summary>The view type covered by this collector - the reported view type.</summary>
    protected abstract ViewType ViewType { get; }

    /// <summary>
    /// Monitor type a Resource created from one of this collector's results is stamped with.
    /// </summary>
    protected string MonitorType => ViewType.ToString();

    /// <summary>Formats an instant in local time for log output.</summary>
    protected static string FormatLocal(DateTimeOffset instant) =>
        instant.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>Formats an optional instant in local time for log output, or <c>Not set</c>.</summary>
    protected static string FormatLocal(DateTimeOffset? instant) =>
        instant is { } value ? FormatLocal(value) : "Not set";

    /// <summary>
    /// Formats a clear date for log output: <c>Not set</c> when absent, <c>outdated</c> when it lies
    /// before <paramref name="from"/>, otherwise the local time.
    /// </summary>
    protected static string FormatClearDate(DateTimeOffset? clearDate, DateTimeOffset from)
    {
        if (clearDate is not { } value)
        {
            return "Not set";
        }

        // A clear date earlier than `from` is shown as outdated rather than as a time.
        return value < from ? "outdated" : FormatLocal(value);
    }

    /// <summary>
    /// <c>true</c> when this configuration produced <em>at least one</em> Resource, evaluated
    /// state or placeholder.
    /// </summary>
    protected bool HasEmittedResource(Guid configurationId) =>
        configurationId != Guid.Empty && _lastEmissionByConfiguration.ContainsKey(configurationId);

    /// <summary>
    /// <c>true</c> when this configuration's last emission was an <em>evaluated</em> state rather
    /// than a placeholder. A placeholder-only configuration and one that emitted nothing both
    /// read <c>false</c>.
    /// </summary>
    protected bool HasEvaluatedState(Guid configurationId) =>
        configurationId != Guid.Empty
        && _lastEmissionByConfiguration.TryGetValue(configurationId, out ConfigurationEmission emission)
        && !emission.Placeholder;

    /// <summary>
    /// <c>true</c> when the view has scheduling enabled and asks to suppress the trigger on restart and save.
    /// </summary>
    protected static bool SuppressesRestartAndSaveTrigger(TView view) =>
        view.SchedulingEnabled && view.SuppressRestartAndSaveTrigger;

    /// <summary>
    /// Template method: runs one non-event collection cycle for every configured view. A view is
    /// only queried when its schedule decides so; otherwise its resources are kept alive. The
    /// concrete collector supplies the monitor-specific query and message shape.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        ArgumentNullException.ThrowIfNull(writer);

        CancellationToken token = stoppingToken;

        // When no view is enabled the pass returns before a cycle session opens, so no removed
        // configuration is reaped and the initial-collection-complete sentinel is not sent until
        // some view is enabled.
        if (!GetViews(_monitoringConfig).Any(v => v.Enabled))
        {
            return true;
        }

        // One clock per whole pass so its deliveries share a point in time.
        CycleClock clock = CycleClock.StartNew(_timeProvider);
        // The session is disposed at the end of the whole pass, after the removed configurations
        // are reaped and the sentinel is written, so every key marked as seen below belongs to
        // this one cycle.
        await using ICycleSession<ResourceKey> cycle = _resourceLifecycleTracker.StartCycle(MonitorType);

        // This is read once before the loop, so every view's schedule is evaluated against the
        // same earlier instant while `now` is re-read per view.
        DateTime previousClock = clock.Local;
        foreach (TView view in GetViews(_monitoringConfig))
        {
            if (token.IsCancellationRequested)
            {
                break;
            }

            // Once the session's cost cap is reached, the remaining views are neither queried nor
            // re-asserted as seen in this pass.
            if (cycle.IsCapReached)
            {
                break;
            }

            if (!view.Enabled)
            {
                continue;
            }

            DateTime now = clock.Local;
            ScheduleEvaluation evaluation = _schedule.Evaluate(view, previousClock, now);
            string name = view.Name ?? string.Empty;
            LogScheduleDecision(view, name, evaluation);

            // A query that returned nothing must not consume the view's last-processed stamp, so
            // the next pass queries again.
            bool consumeThrottle = true;

            try
            {
                // Each `continue` in this branch skips the re-assertion at the end of the loop
                // body. The finally block still runs and stamps the view as processed.
                if (evaluation.Decision == ScheduleDecision.SkipThrottled)
                {
                    // The last attempt failed: the resources hold as they are and the next cycle
                    // retries once the polling interval has passed.
                    if (evaluation.AttemptFailed)
                    {
                        continue;
                    }

                    if (evaluation.WindowPending)
                    {
                        _schedule.ExtendWindow(view);
                    }

                    // This is called explicitly because the `continue` below bypasses the
                    // re-assertion at the end of the loop body.
                    ReassertSeen(view.ConfigurationId, cycle);
                    continue;
                }

                if (evaluation.Decision is ScheduleDecision.CollectFirstCycle
                    or ScheduleDecision.CollectAfterReset
                    or ScheduleDecision.CollectSchedulingDisabled
                    or ScheduleDecision.CollectInWindow
                    or ScheduleDecision.CollectWindowEdge
                    or ScheduleDecision.CollectMissedWindow)
                {
                    IReadOnlyList<TResult> results;
                    try
                    {
                        // The same cycle clock is passed to every view so their query timestamps
                        // share one point in time.
                        results = await CollectAsync(view, clock, CollectionMode.Query, token).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The attempt leaves its mark even when the query throws.
                        _schedule.NoteQueryAttempt(view.ConfigurationId, clock.Utc);
                    }

                    // An empty query still emits something: an evaluation error for each key the
                    // view last emitted, or one placeholder named after the configuration. Because
                    // these are written in SkipQuery mode, none of the view's earlier keys are
                    // force-expired.
                    if (!results.Any())
                    {
                        consumeThrottle = false;

                        // An empty result counts as an interruption only when the cap was hit and
                        // the clock has run past the cost cap. The reason then depends on whether
                        // an evaluated state existed before, so a view that never produced a state
                        // is not reported as interrupted mid-evaluation.
                        if (cycle.IsCapReached && clock.Elapsed >= cycle.CostCap)
                        {
                            await EmitResultsAsync(writer,
                                                   view,
                                                   BuildEvaluationErrors(view, HasEvaluatedState(view.ConfigurationId)
                                                       ? FlowSearchFailureReason.CycleInterruptedDuringEvaluation
                                                       : FlowSearchFailureReason.CycleInterrupted),
                                                   cycle,
                                                   evaluation.Interval,
                                                   CollectionMode.SkipQuery,
                                                   token).ConfigureAwait(false);
                            continue;
                        }

                        await EmitResultsAsync(writer,
                                               view,
                                               BuildEvaluationErrors(view, null),
                                               cycle,
                                               evaluation.Interval,
                                               CollectionMode.SkipQuery,
                                               token).ConfigureAwait(false);

                        continue;
                    }

                    // Any non-empty result consumes the stamp here, including one that carries a
                    // suppressed startup trigger.
                    _schedule.MarkLastProcessed(view.ConfigurationId, evaluation.Interval);

                    // A single suppressed result turns the whole emission into placeholders that
                    // reuse the view's previous keys, and it runs in SkipQuery mode so nothing
                    // expires.
                    if (results.Any(r => r.Outcome == CollectorOutcome.StartupTriggerSuppressed))
                    {
                        await EmitResultsAsync(writer,
                                               view,
                                               BuildEvaluationErrors(view, FlowSearchFailureReason.StartupTriggerSuppressed),
                                               cycle,
                                               evaluation.Interval,
                                               CollectionMode.SkipQuery,
                                               token).ConfigureAwait(false);
                        continue;
                    }

                    // Only this path runs in Query mode, so it is the only one that can
                    // force-expire keys the view stopped producing.
                    await EmitResultsAsync(writer, view, results, cycle, evaluation.Interval, CollectionMode.Query, token).ConfigureAwait(false);
                    continue;
                }

                // The `continue` also skips the re-assertion at the end of the loop body, so these
                // resources are not marked as seen in this cycle.
                if (evaluation.Decision == ScheduleDecision.SkipSettingsChangeSuppressed)
                {
                    // Deliberately not reasserted: the previous state stays visible with its
                    // original timestamps.
                    continue;
                }

                if (evaluation.Decision == ScheduleDecision.SkipNeverInWindow)
                {
                    // The warning is logged once per configuration id. Its decision check also
                    // accepts InvalidSettingsSuppressed, but only this decision reaches it here.
                    WarnIfScheduleCanNeverOpen(view, name, evaluation.Decision);

                    // The results are emitted in SkipQuery mode, so an empty re-evaluation expires
                    // nothing. It does replace the view's last-emitted set with an empty list,
                    // though, which leaves nothing for later re-assertions or error placeholders.
                    IReadOnlyList<TResult> reevaluated = await ReevaluateWithoutQueryAsync(view, clock, stoppingToken).ConfigureAwait(false);
                    await EmitResultsAsync(writer, view, reevaluated, cycle, evaluation.Interval, CollectionMode.SkipQuery, token).ConfigureAwait(false);
                }
                else
                {
                    // Re-evaluate without a query, isolated so a reader failure cannot skip the
                    // resources' re-assertion below.
                    try
                    {
                        // The results of this re-evaluation are discarded. Only its side effects
                        // in the concrete collector matter here.
                        await CollectAsync(view, clock, CollectionMode.SkipQuery, token).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (!token.IsCancellationRequested)
                    {
                        _logger.LogError(ex,
                        "Error re-evaluating {DisplayName} view '{Name}' on a cycle its schedule skipped",
                            DisplayName, view.Name ?? string.Empty);
                    }
                }
            }
            finally
            {
                // This runs for every decision that did not take the empty-query path, skipped
                // decisions included.
                if (consumeThrottle)
                {
                    _schedule.MarkLastProcessed(view.ConfigurationId, evaluation.Interval);
                }
            }

            // A skipped cycle keeps the view's resources alive.
            ReassertSeen(view.ConfigurationId, cycle);
        }

        // Announce any configuration removed since the last cycle and drop its schedule
        // bookkeeping, so the server marks its resources deleted.
        _schedule.ReapRemoved(
            GetViews(_monitoringConfig).Select(v => v.ConfigurationId),
            (deletedKey, ct) => SendDeletionMessageAsync(writer, deletedKey, ct),
            CancellationToken.None);

        // This flag is set only after the sentinel has been written. If the write throws, the
        // sentinel is retried on the next pass. It is sent even when the loop above stopped early
        // because of cancellation or the cap.
        if (!_initialCollectionComplete)
        {
            await SendInitialCollectionCompleteAsync(writer, stoppingToken).ConfigureAwait(false);
            _initialCollectionComplete = true;
        }

        return true;
    }

    /// <summary>
    /// Builds evaluation errors for a view: one per resource its last emission produced, or a
    /// single configuration-named error when it has emitted nothing yet.
    /// </summary>
    private IReadOnlyList<TResult> BuildEvaluationErrors(TView view, FlowSearchFailureReason? reason)
    {
        // Name the resources the view's last emission produced, stamped with the failure reason.
        // Empty on the first cycle, which falls through to the configuration-named placeholder.
        if (_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out IReadOnlyList<ResourceKey>? lastEmittedKeys)
            && lastEmittedKeys.Count > 0)
        {
            List<TResult> errors = new(lastEmittedKeys.Count);
            errors.AddRange(lastEmittedKeys.Select(key => new TResult
            {
                Application = key.Application,
                Name = key.Name,
                Description = view.Description,
                ApplicationDescription = view.Description,
                CategoryId = key.CategoryId,
                Outcome = CollectorOutcome.EvaluationError,
                EvaluationErrorReason = reason
            }));

            return errors;
        }

        // A configuration-named placeholder uses the view name as both its application and its
        // name, and the collector's default category.
        return [BuildEvaluationError(view, reason)];
    }

    private TResult BuildEvaluationError(TView view, FlowSearchFailureReason? reason) => new()
    {
        Application = view.Name ?? string.Empty,
        Name = view.Name ?? string.Empty,
        Description = view.Description,
        ApplicationDescription = view.Description,
        CategoryId = CategoryId,
        Outcome = CollectorOutcome.EvaluationError,
        EvaluationErrorReason = reason
    };

    /// <summary>
    /// Emits a view's results, records each emitted key as seen for this cycle and as the view's
    /// last emission. A full query expires only the keys it stopped emitting; a skipped one never expires.
    /// </summary>
    private async Task EmitResultsAsync(
        ChannelWriter<MonitorUnionType> writer,
        TView view,
        IReadOnlyList<TResult> results,
        ICycleSession<ResourceKey> cycle,
        TimeSpan interval,
        CollectionMode mode,
        CancellationToken token)
    {
        List<ResourceKey> emittedKeys = new(results.Count);
        foreach (TResult result in results)
        {
            ResourceKey key = KeyFor(result);

            // The interval is truncated to whole seconds, so 90.7 s appears as 90.
            result.Description = ResourceDescriptionText.WithPollingInterval(result.Description, view.IntervalInSeconds, (int)interval.TotalSeconds);

            // The emission is recorded before the write, so a write that throws still leaves the
            // key recorded against its configuration.
            RecordEmission(result, key);
            cycle.MarkResourceAsSeen(key, view.ConfigurationId);
            emittedKeys.Add(key);

            _logger.LogDebug("Writing {DisplayName} {Resource} ({Category}, outcome {Outcome}) to the channel",
                DisplayName, key.ToDisplayString(), key.CategoryName, result.Outcome);
            await writer.WriteAsync(CreateMessage(result, interval, MapToSourceType(key.CategoryId)), token).ConfigureAwait(false);
        }

        // This must run before the view's last-emitted set is overwritten below, because the
        // comparison is made against the previous set.
        ExpireVanishedKeys(view, emittedKeys, mode);

        // An empty result list is stored as an empty set, so a later cycle has no keys to
        // re-assert for this view.
        _lastEmittedKeysByView[view.ConfigurationId] = emittedKeys;
    }

    /// <summary>
    /// A full query stopped reporting something: only what vanished since the last emitted set is
    /// expired for next-cycle deletion.
    /// </summary>
    private void ExpireVanishedKeys(TView view, List<ResourceKey> emittedKeys, CollectionMode mode)
    {
        // When a view has no previous set, as on its first emission, there is nothing to compare
        // against and nothing is expired.
        if (mode != CollectionMode.Query
            || !_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out IReadOnlyList<ResourceKey>? lastEmittedKeys))
        {
            return;
        }

        HashSet<ResourceKey> live = new(emittedKeys);
        foreach (ResourceKey vanished in lastEmittedKeys.Where(key => !live.Contains(key)))
        {
            _resourceLifecycleTracker.ForceExpire(vanished);
            _logger.LogInformation("{DisplayName} view '{Name}' no longer produces {Resource} - force-expired it for next-cycle deletion",
                DisplayName, view.Name ?? string.Empty, vanished.ToDisplayString());
        }
    }

    /// <summary>
    /// Records the resource a configuration now stands behind. When the key changed, the previous
    /// key is force-expired at once. Placeholders are remembered as well, so a later state can
    /// expire the configuration's placeholder resource.
    /// </summary>
    private void RecordEmission(TResult result, ResourceKey key)
    {
        // A result without a configuration id is never recorded, so HasEmittedResource and
        // HasEvaluatedState stay false for it.
        if (result.ConfigurationId == Guid.Empty)
        {
            return;
        }

        // A change of key expires the old key immediately, whatever the mode, including a move
        // from a placeholder key to an evaluated one.
        if (_lastEmissionByConfiguration.TryGetValue(result.ConfigurationId, out ConfigurationEmission previous)
            && !previous.Key.Equals(key))
        {
            _resourceLifecycleTracker.ForceExpire(previous.Key);
            _logger.LogInformation("{DisplayName} configuration {ConfigurationId} now produces {Resource} - force-expired its previous resource {PreviousResource}",
                DisplayName, result.ConfigurationId, key.ToDisplayString(), previous.Key.ToDisplayString());
        }

        _lastEmissionByConfiguration[result.ConfigurationId] = new ConfigurationEmission(key,
            result.Outcome is CollectorOutcome.EvaluationError or CollectorOutcome.StartupTriggerSuppressed);
    }

    /// <summary>
    /// The Resource a result names, stamped with this collector's <see cref="MonitorType"/>.
    /// </summary>
    private ResourceKey KeyFor(TResult result) => new(
        MonitorType,
        result.Application,
        result.Name,
        result.CategoryId > 0 ? result.CategoryId : CategoryId);

    /// <summary>
    /// The source type an emission for a resource of category <paramref name="categoryId"/> is reported under.
    /// </summary>
    protected abstract SourceType MapToSourceType(int categoryId);

    /// <summary>
    /// The source types this collector announces initial collection completion for.
    /// </summary>
    protected abstract IReadOnlyList<SourceType> HandledSourceTypes { get; }

    /// <summary>Category used for a result that carries none.</summary>
    protected abstract int CategoryId { get; }

    /// <summary>
    /// The name this collector is reported under in its log output.
    /// </summary>
    protected abstract string DisplayName { get; }

    /// <summary>Create a monitor-specific message wrapping <paramref name="result"/> for the outbound channel.</summary>
    protected abstract MonitorUnionType CreateMessage(TResult result, TimeSpan interval, SourceType type);

    /// <summary>The monitor-specific views to collect, taken from the monitoring configuration.</summary>
    protected abstract IReadOnlyList<TView> GetViews(Monitoring config);

    /// <summary>Run the monitor-specific query for <paramref name="view"/> under <paramref name="mode"/>.</summary>
    protected abstract Task<IReadOnlyList<TResult>> CollectAsync(TView view, CycleClock clock, CollectionMode mode, CancellationToken token);

    /// <summary>Flow search service the concrete collector queries through.</summary>
    protected IFlowSearchService FlowSearch { get; }

    /// <summary>Log-view service the concrete collector queries through.</summary>
    protected ILogViewService LogViewService { get; }

    /// <summary>Category translation service (<see cref="CategoryTypeService"/>).</summary>
    protected CategoryTypeService CategoryTypes { get; }

    /// <summary>Per-collector logger.</summary>
    protected ILogger Logger => _logger;

    /// <summary>Create an accumulator for measuring the query a non-event check runs.</summary>
    protected QueryDurationAccumulator NewQueryDurationAccumulator() => new(_timeProvider);

    /// <summary>
    /// Runs <paramref name="query"/> once, measures its round trip and reports the duration.
    /// </summary>
    protected async Task<T> MeasureAndReportQueryAsync<T>(TView view, CycleClock clock, Func<Task<T>> query)
    {
        QueryDurationAccumulator measured = NewQueryDurationAccumulator();

        T result = await measured.MeasureAsync(query).ConfigureAwait(false);

        ReportQueryDuration(view, clock, measured);

        return result;
    }

    /// <summary>
    /// Reports a measured query duration, if any was measured.
    /// </summary>
    protected void ReportQueryDuration(TView view, CycleClock clock, QueryDurationAccumulator measured)
    {
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(measured);

        if (!measured.HasMeasurement)
        {
            return;
        }

        string name = view.Name ?? string.Empty;
        _logger.LogDebug("Reporting {DisplayName} query duration {DurationMs}ms for view '{ConfigName}'",
            DisplayName, measured.ElapsedMilliseconds, name);
        _durationStatistics.ReportDuration(CreateDurationSample(view, name, measured.ElapsedMilliseconds, clock.Utc));
    }

    private QueryDurationSample CreateDurationSample(TView view, string viewName, long durationMs, DateTime nowUtc)
        => new(ViewType, viewName, durationMs, nowUtc, view.DescribeFacts());

    /// <summary>
    /// A schedule that can never open leaves the view unevaluated by design - say so <em>once</em>
    /// per configuration.
    /// </summary>
    private void WarnIfScheduleCanNeverOpen(TView view, string name, ScheduleDecision decision)
    {
        bool neverOpenable = decision is
            ScheduleDecision.SkipNeverInWindow
            or ScheduleDecision.InvalidSettingsSuppressed;
        if (neverOpenable && _warnedNeverOpenable.TryAdd(view.ConfigurationId, 0))
        {
            _logger.LogWarning("Scheduling is enabled for {DisplayName} view '{ConfigName}' but no configured schedule can ever open (an unusable time range, or no day selected); the view will not be evaluated and its Resources keep their current state until the configuration is corrected",
                DisplayName, name);
        }
    }

    private void LogScheduleDecision(TView view, string name, ScheduleEvaluation evaluation)
    {
        if (!_logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        string message = evaluation.Decision switch
        {
            ScheduleDecision.CollectFirstCycle => "collecting - first cycle, before any schedule or throttle",
            ScheduleDecision.CollectAfterReset => "collecting - timing state reset (a save, or a throttle reset), so there is no last run to pace from",
            ScheduleDecision.CollectSchedulingDisabled => "collecting - scheduling is off, so only the polling interval paces it",
            ScheduleDecision.CollectInWindow => "collecting - in window, schedule interval and polling interval both elapsed",
            ScheduleDecision.CollectWindowEdge => "collecting - the window opened after the last run, so the schedule's own interval is not applied",
            ScheduleDecision.CollectMissedWindow => "collecting - a window shorter than the polling cadence opened and closed unevaluated",
            ScheduleDecision.SkipStartupSuppressed => "waiting for the schedule - the startup query is suppressed for this configuration",
            ScheduleDecision.InvalidSettingsSuppressed => "misconfigured - the startup query is suppressed and no configured schedule can ever open",
            ScheduleDecision.SkipSettingsChangeSuppressed => "waiting for the schedule - the re-query after a settings change is suppressed for this configuration",
            ScheduleDecision.SkipOutOfWindow => "reusing prior state - outside its schedule window",
            ScheduleDecision.SkipNeverInWindow => "reusing prior state - no configured schedule can ever open, so it is not evaluated",
            ScheduleDecision.SkipScheduleThrottle => "reusing prior state - in window, but the schedule's own interval has not elapsed",
            ScheduleDecision.SkipThrottled => "reusing prior state - the polling interval has not elapsed",
            ScheduleDecision.SkipThrottledAtWindowEdge => "reusing prior state - a window is pending, but the polling interval has not elapsed",
            _ => "unrecognised decision",
        };

        // Name the resources the view's last emission produced so the log can be followed per
        // resource; empty on the first cycle, which falls through to the configuration name.
        if (_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out IReadOnlyList<ResourceKey>? lastEmittedKeys) && lastEmittedKeys.Count > 0)
        {
            foreach (ResourceKey key in lastEmittedKeys)
            {
                LogDecision(evaluation, message, key);
            }
        }
        else
        {
            // With no earlier emission, the log names the configuration, using an empty resource
            // name and the default category.
            LogDecision(evaluation, message, new ResourceKey(MonitorType, name, string.Empty, CategoryId));
        }
    }

    private void LogDecision(ScheduleEvaluation evaluation, string reason, ResourceKey key)
    {
        _logger.LogDebug("Schedule Decision: {Decision} for {DisplayName} {Resource} - {Reason}",
                            evaluation.Decision, DisplayName, key.ToDisplayString(), reason);
    }

    /// <summary>
    /// Re-runs evaluation for a view the schedule skipped, without the query. A failure is logged
    /// and yields no results.
    /// </summary>
    private async Task<IReadOnlyList<TResult>> ReevaluateWithoutQueryAsync(TView view, CycleClock clock, CancellationToken token)
    {
        try
        {
            return await CollectAsync(view, clock, CollectionMode.SkipQuery, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            _logger.LogError(ex,
                "Error re-evaluating {DisplayName} view '{Name}' on a cycle its schedule skipped",
                DisplayName, view.Name ?? string.Empty);

            return [];
        }
    }

    /// <summary>
    /// Re-asserts every key the view's last emission produced as seen in this cycle, so nothing
    /// ages out through a skipped cycle.
    /// </summary>
    private void ReassertSeen(Guid configurationId, ICycleSession<ResourceKey> cycle)
    {
        if (!_lastEmittedKeysByView.TryGetValue(configurationId, out IReadOnlyList<ResourceKey>? lastEmittedKeys))
        {
            return;
        }

        foreach (ResourceKey key in lastEmittedKeys)
        {
            cycle.MarkResourceAsSeen(key, configurationId);
        }
    }

    /// <summary>
    /// Ensures every configuration carries a <see cref="IIdentifiedConfiguration.ConfigurationId"/>.
    /// An entry without one, or one sharing an id with an earlier entry, gets a fresh id.
    /// </summary>
    private void EnsureConfigurationIds(IReadOnlyList<TView> views)
    {
        HashSet<Guid> seen = [];
        foreach (IIdentifiedConfiguration configuration in views.SelectMany(OwnedConfigurations))
        {
            // The first entry keeps a duplicated id and every later one gets a fresh id. Ids are
            // written back onto the configuration objects, so the snapshot taken afterwards
            // includes them.
            if (configuration.ConfigurationId == Guid.Empty || !seen.Add(configuration.ConfigurationId))
            {
                configuration.ConfigurationId = Guid.NewGuid();
                seen.Add(configuration.ConfigurationId);
            }
        }
    }

    /// <summary>
    /// Emits the initial-collection-complete sentinel: one message per
    /// <see cref="SourceType"/> this collector handles.
    /// </summary>
    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        foreach (SourceType sourceType in HandledSourceTypes)
        {
            _logger.LogDebug("Writing {DisplayName} initial-collection-complete sentinel for {SourceType} to the channel", DisplayName, sourceType);
            // The sentinel carries an empty name and the global interval, and one is written for
            // each handled source type.
            await writer.WriteAsync(CreateMessage(new TResult { Name = string.Empty, InitialCollectionComplete = true }, _schedule.GlobalInterval, sourceType), ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends a deletion message for one resource of a removed configuration.
    /// </summary>
    private async Task SendDeletionMessageAsync(ChannelWriter<MonitorUnionType> writer, ResourceKey key, CancellationToken ct)
    {
        _logger.LogDebug("Writing {DisplayName} {Resource} deletion ({Category}) to the channel",
                            DisplayName, key.ToDisplayString(), key.CategoryName);

        TResult deletion = new()
        {
            Application = key.Application,
            Name = key.Name,
            CategoryId = key.CategoryId,
            Delete = true
        };

        // A deletion carries the global interval rather than any per-view interval, since the view
        // is gone.
        await writer.WriteAsync(CreateMessage(deletion, _schedule.GlobalInterval, MapToSourceType(key.CategoryId)), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Hot-reloads the monitor-specific configuration: swaps the monitoring configuration, resets
    /// the global polling interval, and force-expires the resources of any view removed, disabled
    /// or renamed since the last reload. Nothing changes when this collector's configuration is
    /// unchanged.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        IReadOnlyList<TView> newViews = GetViews(settings.Monitoring);
        // Ids are made unique before the dictionary below is built, which would otherwise throw on
        // a duplicate id.
        EnsureConfigurationIds(newViews);

        string? newSnapshot = Snapshot(settings.Monitoring);

        // A null snapshot never matches, so a configuration the serializer cannot handle is always
        // applied as changed.
        if (newSnapshot is not null && newSnapshot == _monitoringConfigSnapshot)
        {
            _logger.LogDebug("{DisplayName} collector settings reloaded with no change to its own configuration - collection timing left as it is", DisplayName);
            return;
        }

        Dictionary<Guid, TView> incomingViews = newViews.ToDictionary(v => v.ConfigurationId);
        // Names are compared case-insensitively here, and the first enabled view with a given name
        // is the one used for it.
        Dictionary<string, TView> incomingEnabledViewsByName = newViews
            .Where(v => v.Enabled)
            .GroupBy(v => v.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // A configuration is identified by ConfigurationId; the name is only used to carry state
        // over for an entry whose id changed.
        foreach (TView oldView in GetViews(_monitoringConfig).Where(v => v.Enabled))
        {
            Guid id = oldView.ConfigurationId;
            string oldName = oldView.Name ?? string.Empty;

            // A view disabled before this reload is not in the old enabled set, so nothing is
            // expired for it again.
            bool matched = incomingViews.TryGetValue(id, out TView? replacement);

            // A replacement that no longer owns a nested entry must not keep its emission record.
            if (matched)
            {
                // Nested entries the replacement dropped lose their emission records whether the
                // replacement is enabled or not.
                ForgetRemovedNestedConfigurations(oldView, replacement!);
            }

            if (matched && replacement!.Enabled)
            {
                // When the same id keeps the same name, ignoring case, its state carries over
                // untouched.
                if (string.Equals(oldName, replacement.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A rename expires only the emitted keys. The schedule state and emission records
                // stay under the same id.
                ExpireEmittedKeys(id);
                _logger.LogInformation("{DisplayName} view renamed from '{OldName}' to '{NewName}' (configuration {ConfigurationId}) - old resource keys force-expired for next-cycle deletion",
                    DisplayName, oldName, replacement.Name, id);
            }
            else if (matched)
            {
                ForgetConfiguration(oldView);
                _logger.LogInformation("{DisplayName} view '{Name}' disabled - force-expired its resources for next-cycle deletion", DisplayName, oldName);
            }
            else if (!incomingEnabledViewsByName.ContainsKey(oldName))
            {
                ForgetConfiguration(oldView);
                _logger.LogInformation("{DisplayName} view '{Name}' removed/disabled - force-expired its resources for next-cycle deletion", DisplayName, oldName);
            }
            else if (incomingEnabledViewsByName.TryGetValue(oldName, out TView? sameName))
            {
                // The same name with a new id keeps the old keys alive under the new id instead of
                // deleting them.
                Rekey(id, sameName.ConfigurationId);
                ForgetRemovedNestedConfigurations(oldView, sameName);
                _logger.LogDebug("{DisplayName} view '{Name}' kept its name but changed configuration id {OldId} -> {NewId} (settings file predates the ConfigurationId migration) - collector state carried over",
                    DisplayName, oldName, id, sameName.ConfigurationId);
            }
        }

        // Cached tokens are dropped on any changed reload, even when only unrelated monitoring
        // settings changed.
        _oAuthTokenService.InvalidateAll();
        _monitoringConfig = settings.Monitoring;
        _monitoringConfigSnapshot = newSnapshot;
        // The global interval is reset only after the new configuration is in place.
        _schedule.SetGlobalInterval(settings.Monitoring.IntervalInSeconds);

        _reloadPending = true;

        _logger.LogInformation("{DisplayName} collector settings reloaded", DisplayName);
    }

    /// <summary>
    /// A comparable snapshot of the <c>Monitoring</c> section, compared across reloads. A
    /// configuration the serializer cannot handle yields <c>null</c> and so reports as changed.
    /// </summary>
    private static string? Snapshot(Monitoring monitoring)
    {
        try
        {
            return System.Text.Json.JsonSerializer.Serialize(monitoring);
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Per-collector reload hook. Default no-op; collectors override to clear additional caches
    /// that must reset on a settings save.
    /// </summary>
    protected virtual void OnSettingsReloaded()
    {
    }

    /// <summary>
    /// Every configuration object the view carries state for - the view itself plus any nested
    /// config entry that owns its own state. Default: the view itself.
    /// </summary>
    protected virtual IEnumerable<IIdentifiedConfiguration> OwnedConfigurations(TView view) => [view];

    /// <summary>
    /// Force-expires every resource the configuration last emitted.
    /// </summary>
    private void ExpireEmittedKeys(Guid configurationId)
    {
        if (!_lastEmittedKeysByView.TryRemove(configurationId, out IReadOnlyList<ResourceKey>? lastEmittedKeys))
        {
            return;
        }

        foreach (ResourceKey key in lastEmittedKeys)
        {
            _resourceLifecycleTracker.ForceExpire(key);
        }
    }

    /// <summary>
    /// Drops everything held for a configuration that is gone: its emitted keys (force-expired),
    /// its schedule bookkeeping, and the emission records of every configuration it owned.
    /// </summary>
    private void ForgetConfiguration(TView view)
    {
        ExpireEmittedKeys(view.ConfigurationId);
        _schedule.Forget(view.ConfigurationId);
        foreach (IIdentifiedConfiguration owned in OwnedConfigurations(view))
        {
            _lastEmissionByConfiguration.TryRemove(owned.ConfigurationId, out _);
        }
    }

    /// <summary>
    /// Drops the emission records of owned configurations the replacement view no longer
    /// carries.
    /// </summary>
    private void ForgetRemovedNestedConfigurations(TView old, TView replacement)
    {
        HashSet<Guid> surviving = OwnedConfigurations(replacement)
            .Select(configuration => configuration.ConfigurationId)
            .ToHashSet();

        foreach (IIdentifiedConfiguration removed in OwnedConfigurations(old)
            .Where(configuration => !surviving.Contains(configuration.ConfigurationId)))
        {
            _lastEmissionByConfiguration.TryRemove(removed.ConfigurationId, out _);
        }
    }

    /// <summary>
    /// Moves id-keyed state from one id to another, for a configuration whose id changed without
    /// its name changing.
    /// </summary>
    private void Rekey(Guid oldId, Guid newId)
    {
        // Rekeying onto the same id would remove the entry and add it straight back, so this exits
        // early.
        if (oldId == newId)
        {
            return;
        }

        // Only the emitted keys and the schedule state move to the new id. Emission records stay
        // keyed by the ids of the owned configurations.
        if (_lastEmittedKeysByView.TryRemove(oldId, out IReadOnlyList<ResourceKey>? lastEmittedKeys))
        {
            _lastEmittedKeysByView[newId] = lastEmittedKeys;
        }

        _schedule.Rekey(oldId, newId);
    }

    /// <summary>
    /// Clears the schedule's throttle timer for the named configuration.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Nothing is logged when the schedule held no throttle timer for this id.
        if (!_schedule.ClearThrottle(Id))
        {
            return;
        }

        _logger.LogDebug("Cleared the {DisplayName} throttle timer for configuration {ConfigurationId}", DisplayName, Id);
    }

    /// <summary>
    /// One configuration's emission: the resource it now produces (<see cref="Key"/>)
    /// and whether that key is a placeholder rather than an evaluated state
    /// (<see cref="Placeholder"/>).
    /// </summary>
    private readonly record struct ConfigurationEmission(ResourceKey Key, bool Placeholder);
}
