/*
 * Runs one collection cycle at a time for every configured monitor view of a single view type, and
 * turns each view's results into channel messages. Each call to GetDataAsync does the following in
 * order: it applies any settings reload that Reload left pending, opens a lifecycle cycle over the
 * enabled views, and runs CollectViewAsync for those views in parallel. CollectViewAsync asks the
 * schedule service whether the view is due, then either queries the source or only re-evaluates
 * prior state, and hands the results to EmitResultsAsync. EmitResultsAsync marks each key as seen,
 * records which configuration produced which key, and force-expires keys that have vanished. After
 * the views, the first finished cycle writes one sentinel per source type; every later successful
 * cycle turns missing resources into deletion messages. Reload runs outside the cycle and shares
 * the same dictionaries, the configuration and the snapshot; its timing reset only takes effect at
 * the start of the next GetDataAsync.
 */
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

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Shared lifecycle for the agent's monitor-view collectors: schedule evaluation, bounded parallel collection, resource lifecycle,
/// evaluation errors and settings reloads.
/// Each concrete collector supplies only <see cref="GetViews"/>, <see cref="CollectAsync"/> and the per-view mapping - it never
/// re-implements the timing, the enabled filter, the resource sync or the error wiring.
/// </summary>
/// <typeparam name="TView">The monitor view configuration type.</typeparam>
/// <typeparam name="TResult">The lifecycle <see cref="MonitoringResultBase"/> type this collector emits.</typeparam>
public abstract class MonitorViewCollectorBase<TView, TResult> : IDataCollector<MonitorUnionType, AgentSettingsModel>
    where TView : BaseView
    where TResult : MonitoringResultBase, new()
{
    private readonly ILogger _logger;
    private readonly IResourceLifecycleTracker<ResourceKey> _resourceLifecycleTracker;
    /// <summary>
    /// Holds the per-configuration throttle timers and window state that decide whether a view is
    /// due; it is cleared, forgotten or rekeyed whenever Reload changes which configurations exist.
    /// </summary>
    private readonly IScheduleLifecycleService _schedule;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Every cached token is dropped on a reload that changes more than clear dates, so the next
    /// query fetches fresh tokens under the new settings.
    /// </summary>
    private readonly IOAuthTokenService _oAuthTokenService;
    /// <summary>
    /// Receives one duration sample per view per cycle through ReportQueryDuration, and only when a
    /// query was actually timed.
    /// </summary>
    private readonly IMonitoredViewReporter _durationStatistics;

    /// <summary>The agent build version written into the collector's start-up log line - resolved once for the process.</summary>
    /// <remarks>
    /// Read from the entry assembly's file, not the collector base's, with any build metadata after a '+' cut away.
    /// </remarks>
    private static readonly string AgentVersion = ResolveAgentVersion();

    /// <summary>The clear-date property of each configuration type - left out by <see cref="WithoutClearDatesOptions"/> so that a
    /// configuration that differs from the running one only in its clear dates can be recognised.</summary>
    private static readonly Dictionary<Type, string> ClearDateProperties = new()
    {
        [typeof(NonEventView)] = nameof(NonEventView.ClearDate),
        [typeof(PartialInterval)] = nameof(PartialInterval.ClearDate),
        [typeof(MonthlyInterval)] = nameof(MonthlyInterval.ClearDateTime),
        [typeof(AckNackView)] = nameof(AckNackView.ClearDateTimeUTC),
    };

    /// <summary>Serialiser options that leave every clear date out - nothing else is removed, so every other edit still
    /// counts as a change.</summary>
    private static readonly JsonSerializerOptions WithoutClearDatesOptions = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { typeInfo =>
            {
                // Runs once per type contract the resolver builds. For NonEventView it drops the
                // ClearDate property, so two configurations that differ only in that value
                // serialise to identical text. Types that are not in the dictionary are left
                // untouched.
                if (ClearDateProperties.TryGetValue(typeInfo.Type, out var clearDateProperty))
                {
                    // Matches the JSON property name against the CLR name taken from nameof. The
                    // two only agree while no naming policy or rename applies to that property.
                    var property = typeInfo.Properties.FirstOrDefault(property => property.Name == clearDateProperty);
                    // When no property matches, the contract keeps every property, and clear-date
                    // edits on that type then count as ordinary changes.
                    if (property is not null)
                        typeInfo.Properties.Remove(property);
                }
            }},
        },
    };

    /// <summary>The configuration the last reload acted on - the whole configuration, the configuration without its clear dates, and
    /// the configurations that carry one - so a repeat reload, and one changing only clear dates, are recognised.</summary>
    /// <param name="Full">The whole configuration.</param>
    /// <param name="WithoutClearDates">The configuration with its clear dates left out.</param>
    /// <param name="Cleared">Which configurations carry a clear date.</param>
    private sealed record ConfigurationSnapshot(string? Full, string? WithoutClearDates, IReadOnlySet<Guid> Cleared)
    {
        /// <summary>Snapshots a configuration: in full, without its clear dates, and which configurations carry a clear date.</summary>
        public static ConfigurationSnapshot Of(Monitoring monitoring)
        {
            // Full detects an exact repeat. WithoutClearDates detects an edit that touches only
            // clear dates. Cleared catches an edit that removes a clear date, which would
            // otherwise look identical once clear dates are left out.
            return new ConfigurationSnapshot(
                Serialize(monitoring, options: null),
                Serialize(monitoring, WithoutClearDatesOptions),
                ConfigurationsWithAClearDate(monitoring));
        }

        /// <summary>Whether <paramref name="incoming"/> differs from this one only in set clear dates - anything else, a shape that
        /// could not be serialised, or one that removes a clear date this one carried, is not.</summary>
        public bool OnlySetsClearDates(ConfigurationSnapshot incoming) =>
            incoming.WithoutClearDates is not null && incoming.WithoutClearDates == WithoutClearDates && Cleared.IsSubsetOf(incoming.Cleared);

        /// <summary>Every configuration carrying a clear date: non-event views, their partial and monthly intervals, and ack/nack views.</summary>
        private static HashSet<Guid> ConfigurationsWithAClearDate(Monitoring monitoring)
        {
            // The snapshot covers the whole Monitoring model, not just this collector's view type.
            // Example: view A has a ClearDate and its interval B has none, so the result is {A};
            // an incoming set without A fails the IsSubsetOf test in OnlySetsClearDates.
            var configurations = new HashSet<Guid>();
            configurations.UnionWith(monitoring.NonEventViews
                .Where(view => view.ClearDate.HasValue)
                .Select(view => view.ConfigurationId));
            // A view with no TimeConfiguration adds no partial intervals. Only intervals whose own
            // ClearDate is set contribute their ids.
            configurations.UnionWith(monitoring.NonEventViews
                .SelectMany(view => view.TimeConfiguration?.Intervals ?? [])
                .Where(interval => interval.ClearDate.HasValue)
                .Select(interval => interval.ConfigurationId));
            configurations.UnionWith(monitoring.NonEventViews
                .SelectMany(view => view.MonthlyIntervals)
                .Where(interval => interval.ClearDateTime.HasValue)
                .Select(interval => interval.ConfigurationId));
            // Ack/nack views are gathered even in collectors of other view types, so one
            // collector's snapshot reflects clear dates across every view type.
            configurations.UnionWith(monitoring.AckNackViews
                .Where(view => view.ClearDateTimeUTC.HasValue)
                .Select(view => view.ConfigurationId));
            return configurations;
        }

        /// <summary>Serialises the loaded configuration model, or nothing for a shape the serialiser does not support - what cannot
        /// be serialised cannot be compared, so the reload will not be treated as a known one.</summary>
        private static string? Serialize(Monitoring monitoring, JsonSerializerOptions? options)
        {
            // A null return makes the equality test in Reload fail and makes OnlySetsClearDates
            // return false, so an unserialisable configuration always takes the full reload path.
            try
            {
                return JsonSerializer.Serialize(monitoring, options);
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }

    /// <summary>The resource keys each view emitted on its last cycle.</summary>
    private readonly ConcurrentDictionary<Guid, IReadOnlyList<ResourceKey>> _lastEmittedKeysByView = new();

    /// <summary>The last resource each configuration produced, and whether that result was an actual evaluation.</summary>
    private readonly ConcurrentDictionary<Guid, ConfigurationEmission> _lastEmissionByConfiguration = new();

    /// <summary>Configurations already warned about - <c>WarnIfScheduleCanNeverOpen</c> sits on the per-cycle collect path, and
    /// a warning every cycle would be noise.</summary>
    private readonly ConcurrentDictionary<Guid, byte> _warnedNeverOpenable = new();

    /// <summary>
    /// Replaced wholesale by Reload; GetDataAsync reads it once per cycle into a local, so a swap
    /// mid-cycle only affects the next cycle.
    /// </summary>
    private Monitoring _monitoringConfig;
    /// <summary>
    /// Written both at the start of each cycle and by Reload. Reload reads it once into a local
    /// before comparing.
    /// </summary>
    private volatile ConfigurationSnapshot _monitoringConfigSnapshot;
    /// <summary>
    /// Touched only in the finally block of GetDataAsync; it turns true on the first cycle that is
    /// not cancelled, whether or not that cycle succeeded.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// Set by Reload and consumed at the top of the next GetDataAsync. A second reload before then
    /// finds it still set and leaves it as it is.
    /// </summary>
    private volatile bool _reloadPending;

    /// <summary>The last configured <see cref="MaxParallelismSetting"/> value a cycle reconciled - <see langword="null"/> until then, so
    /// the first cycle always reconciles.</summary>
    /// <remarks>Reconciled only when the configured value changes, so the log is not repeated every cycle.</remarks>
    private int? _lastConfiguredParallelism;

    /// <summary>The configured <see cref="MaxParallelismSetting"/> value the last load applied, which a later setting is reported as
    /// changed <b>from</b>.</summary>
    private int _appliedParallelismSetting;

    /// <summary>The monitor view type this collector handles.</summary>
    protected abstract ViewType ViewType { get; }

    /// <summary>The pretty name used in log messages ("Pipeline", "VirtualAcknowledgment", "Action").</summary>
    protected abstract string DisplayName { get; }

    /// <summary>The category every result this collector emits is reported under when a result leaves its own at zero, and when an
    /// evaluation error needs a resource of its own to attach to.</summary>
    protected abstract int CategoryId { get; }

    /// <summary>The views of this collector's type in <paramref name="config"/>.</summary>
    protected abstract IReadOnlyList<TView> GetViews(Monitoring config);

    /// <summary>The setting that bounds how many of this collector's views are evaluated at once.</summary>
    protected abstract ViewParallelismSetting MaxParallelismSetting { get; }

    /// <summary>Collects the results of one view - querying the source, or only re-evaluating prior state, as <paramref name="mode"/> says.</summary>
    protected abstract Task<IReadOnlyList<TResult>> CollectAsync(TView view, CycleClock clock, CollectionMode mode, CancellationToken token);

    /// <summary>The source types this collector reports for.</summary>
    protected abstract IReadOnlyList<SourceType> HandledSourceTypes { get; }

    /// <summary>The source type a category is reported as.</summary>
    protected abstract SourceType MapToSourceType(int categoryId);

    /// <summary>Builds the channel message for one result.</summary>
    protected abstract MonitorUnionType CreateMessage(TResult result, TimeSpan interval, SourceType type);

    /// <summary>The highest parallelism a collector applies; a larger setting is capped with a warning.</summary>
    internal const int MaxParallelismCeiling = 4;

    /// <summary>The parallelism currently applied - kept when a configured value is invalid.</summary>
    private int _maxParallelism = 2;

    /// <summary>Initialises the shared collaborators every monitor-view collector needs.
    /// Concrete collectors inject their own services on top of these.</summary>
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
        // GetViews and MaxParallelismSetting are abstract members called below from this
        // constructor, so their overrides run before the derived constructor body and must not
        // depend on state it sets.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(settings);

        // Missing settings fall back to an empty Monitoring model, which gives an empty view list
        // and a global interval of 60 seconds.
        _monitoringConfig = settings.Value?.Monitoring ?? new Monitoring();
        _schedule = scheduleLifecycle ?? throw new ArgumentNullException(nameof(scheduleLifecycle));
        _schedule.SetGlobalInterval(settings.Value?.Monitoring?.IntervalInSeconds ?? 60);

        // Every configured view gets its ConfigurationId on the way in, so all state below is keyed by it.
        EnsureConfigurationIds(GetViews(_monitoringConfig));
        // Taken after ids are assigned. If the settings carried no ids, a reload of the same
        // settings gets different new GUIDs, so Full differs and the views are matched by name
        // instead.
        _monitoringConfigSnapshot = ConfigurationSnapshot.Of(_monitoringConfig);
        // Stores the raw configured value, even if it is below 1 or above the ceiling; it feeds
        // only the reload log, while ResolveMaxParallelism decides what is applied.
        _appliedParallelismSetting = MaxParallelismSetting.Read(_monitoringConfig);

        FlowSearch = flowSearch ?? throw new ArgumentNullException(nameof(flowSearch));
        LogViewService = logViewService ?? throw new ArgumentNullException(nameof(logViewService));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        CategoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _oAuthTokenService = oAuthTokenService ?? throw new ArgumentNullException(nameof(oAuthTokenService));
        _durationStatistics = durationStatistics ?? throw new ArgumentNullException(nameof(durationStatistics));

        _logger.LogInformation("The {DisplayName} collector started (agent version {AgentVersion})",
            DisplayName, AgentVersion);
    }

    /// <summary>The entry assembly's version with build metadata removed - see <see cref="AgentVersion"/>.</summary>
    private static string ResolveAgentVersion()
    {
        // GetEntryAssembly can return null, and Location is empty for a single-file app; either
        // case yields "unknown". A ProductVersion of X+Y yields X.
        var path = Assembly.GetEntryAssembly()?.Location;
        return string.IsNullOrEmpty(path)
            ? "unknown"
            : FileVersionInfo.GetVersionInfo(path).ProductVersion?.Split('+')[0] ?? "unknown";
    }

    /// <summary>The monitor-type string used when building a <see cref="ResourceKey"/> - the view type name.</summary>
    protected string MonitorType => ViewType.ToString();

    /// <summary>The flow search service available to concrete collectors.</summary>
    protected IFlowSearchService FlowSearch { get; }

    /// <summary>The log view service available to concrete collectors.</summary>
    protected ILogViewService LogViewService { get; }

    /// <summary>The category type service available to concrete collectors.</summary>
    protected CategoryTypeService CategoryTypes { get; }

    /// <summary>The collector's logger.</summary>
    protected ILogger Logger => _logger;

    /// <summary>Formats an instant in local time for log and description text.</summary>
    protected static string FormatLocal(DateTimeOffset instant) =>
        instant.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>Formats an optional instant in local time, or "Not set".</summary>
    protected static string FormatLocal(DateTimeOffset? instant) =>
        instant is { } value ? FormatLocal(value) : "Not set";

    /// <summary>Formats a clear date together with whether it is still in effect relative to <paramref name="from"/>.</summary>
    protected static (string Text, string State) FormatClearDate(DateTimeOffset? clearDate, DateTimeOffset from) =>
        clearDate is { } value
            ? (FormatLocal(value), value < from ? "outdated" : "in effect")
            : ("Not set", "no effect");

    /// <summary>Whether the configuration has emitted a resource.</summary>
    protected bool HasEmittedResource(Guid configurationId) =>
        configurationId != Guid.Empty && _lastEmissionByConfiguration.ContainsKey(configurationId);

    /// <summary>Whether the configuration's last emitted result was an actual evaluation.</summary>
    protected bool HasEvaluatedState(Guid configurationId) =>
        configurationId != Guid.Empty
            && _lastEmissionByConfiguration.TryGetValue(configurationId, out var emission)
            && emission.Evaluated;

    /// <summary>Whether <paramref name="result"/> is a verdict on the configuration rather than an evaluation, so it does not count as
    /// evaluated state.</summary>
    protected virtual bool IsConfigurationVerdict(TResult result) => false;

    /// <summary>Whether <paramref name="view" /> has scheduling enabled and suppresses the restart-and-save trigger.</summary>
    protected static bool SuppressesRestartAndSaveTrigger(TView view) =>
        view.SchedulingEnabled && view.SuppressRestartAndSaveTrigger;

    /// <summary>Runs one cycle: applies a pending settings reload, evaluates whether each configured view is due, fetches the configured
    /// views in parallel (bounded by <c>MaxDegreeOfParallelism</c>), then synchronises resource lifecycle.
    ///
    /// On the first cycle that is not cancelled it writes an <c>InitialCollectionComplete</c> control message for every
    /// <see cref="SourceType"/> the collector handles instead of processing missing resources.</summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Opened over no views so the finally block always has a session to hand over, even when
        // something throws before the real cycle is opened below.
        var cycle = _resourceLifecycleTracker.NewCycle(Array.Empty<TView>(), view => view.ConfigurationId);
        var success = false;

        // Consumed before the try: every throttle timer is cleared first so each view is due
        // again, then the derived hook re-reads the new settings, and the never-open warnings are
        // reset so a still-broken schedule warns once more.
        if (_reloadPending)
        {
            _schedule.ClearAll();
            OnSettingsReloaded();
            _warnedNeverOpenable.Clear();
            _reloadPending = false;
            _logger.LogDebug("Cleared all {DisplayName} throttle timers after settings reload", DisplayName);
        }

        try
        {
            // One clock for the whole cycle, so every view in it evaluates its schedule and stamps
            // durations against the same instant.
            var clock = CycleClock.FromTimeProvider(_timeProvider);
            OnCycleStarting(clock);
            var configSnapshot = _monitoringConfigSnapshot;
            var config = _monitoringConfig;
            // Disabled views never enter the lifecycle cycle, so they are neither collected nor
            // marked as seen.
            var views = GetViews(config).Where(v => v.Enabled).ToList();
            var maxParallelism = ResolveMaxParallelism(config);

            // Replaces the placeholder session; from here on, every view's keys are recorded
            // against this cycle.
            cycle = _resourceLifecycleTracker.NewCycle(views, view => view.ConfigurationId);
            // Re-taken every cycle from the configuration this cycle actually uses, so Reload
            // compares against what is running.
            Interlocked.CompareExchange(ref _monitoringConfigSnapshot, ConfigurationSnapshot.Of(config), configSnapshot);

            // An empty view list still counts as success. The finally block then sends the
            // first-cycle sentinels, or on later cycles hands this empty cycle to the
            // missing-resource pass.
            if (views.Count == 0)
            {
                _logger.LogDebug("No enabled {DisplayName} views configured", DisplayName);
                success = true;
                return true;
            }

            _logger.LogInformation("Starting {DisplayName} collection cycle for {ViewCount} enabled views, at most {MaxParallelism} at a time",
                DisplayName, views.Count, maxParallelism);

            // The pairs carry an index only for the trace lines. The loop's own token is ignored,
            // so every view receives stoppingToken, and CollectViewAsync returns at once once it
            // is cancelled.
            await Parallel.ForEachAsync(views.Select((view, index) => (view, index)),
                new ParallelOptions { MaxDegreeOfParallelism = maxParallelism },
                async (item, _) =>
                {
                    _logger.LogTrace("{DisplayName} view {Index} started: {ConfigName}", DisplayName, item.Item2, item.Item1.Name);
                    try
                    {
                        await CollectViewAsync(writer, item.Item1, clock, cycle, stoppingToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        _logger.LogTrace("{DisplayName} view {Index} stopped: {ConfigName}", DisplayName, item.Item2, item.Item1.Name);
                    }
                }).ConfigureAwait(false);
            // A cycle cancelled part way through reports failure even though no exception escaped,
            // which keeps the missing-resource pass from running on a partial cycle.
            success = !stoppingToken.IsCancellationRequested;

            return success;
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("{DisplayName} collection cancelled", DisplayName);
            return false;
        }
        catch (Exception ex)
        {
            // Any other failure leaves success false, so resources that went unmarked in a broken
            // cycle are not turned into deletions.
            _logger.LogError(ex, "Error during {DisplayName} data collection", DisplayName);
            return false;
        }
        finally
        {
            // A cancelled cycle writes nothing more to the channel: neither the sentinels nor
            // deletions.
            if (!stoppingToken.IsCancellationRequested)
            {
                // The first finished cycle sends sentinels instead of running the missing-resource
                // pass, even when that cycle failed; deletion processing starts from the second
                // cycle.
                if (!_initialCollectionComplete)
                {
                    await SendInitialCollectionCompleteAsync(writer, stoppingToken).ConfigureAwait(false);
                    _initialCollectionComplete = true;
                    _logger.LogInformation("{DisplayName} initial collection cycle completed", DisplayName);
                }
                else if (success)
                {
                    // The tracker decides which keys are missing from this cycle, and each of
                    // those becomes a deletion message written by SendDeletionMessageAsync.
                    await _resourceLifecycleTracker.ProcessMissingResourcesAsync(cycle,
                        async (deletedKey, ct) => await SendDeletionMessageAsync(writer, deletedKey, ct).ConfigureAwait(false),
                        stoppingToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>Resolves the parallelism a cycle applies from the configured setting: at least 1, capped at
    /// <see cref="MaxParallelismCeiling"/>, and logged only when the configured value changes.</summary>
    private int ResolveMaxParallelism(Monitoring monitoring)
    {
        // Worked values: a setting of 6 applies 4 with one warning, and later cycles at 6 return 4
        // silently. A setting of 0 logs an error and keeps the current limit, which starts at 2. A
        // later setting of 3 applies 3.
        var configured = MaxParallelismSetting.Read(monitoring);

        if (configured == _lastConfiguredParallelism)
        {
            return _maxParallelism;
        }

        // Recorded before validation, so an invalid value is logged once rather than on every
        // cycle it stays configured.
        _lastConfiguredParallelism = configured;

        if (configured < 1)
        {
            _logger.LogError("'{Setting}' is {ConfiguredValue}, but must be at least {Minimum}. The {DisplayName} collector keeps its limit of {EffectiveValue}, and the agent will refuse to start on this value at the next restart.",
                MaxParallelismSetting.Name, configured, 1, DisplayName, _maxParallelism);
            return _maxParallelism;
        }

        // Only a value of at least 1 reaches this line, so the applied limit always lies between 1
        // and the ceiling.
        _maxParallelism = Math.Min(configured, MaxParallelismCeiling);

        if (configured > MaxParallelismCeiling)
        {
            _logger.LogWarning("'{Setting}' is {ConfiguredValue}, above the maximum of {Maximum}. The {DisplayName} collector uses {EffectiveValue}.",
                MaxParallelismSetting.Name, configured, MaxParallelismCeiling, DisplayName, _maxParallelism);
        }
        return _maxParallelism;
    }

    private async Task CollectViewAsync(ChannelWriter<MonitorUnionType> writer, TView view, CycleClock clock, ICycleSession<ResourceKey> cycle, CancellationToken stoppingToken)
    {
        // Lets views not yet started finish at once after shutdown begins, because the parallel
        // loop itself is not cancellable.
        if (stoppingToken.IsCancellationRequested)
        {
            return;
        }

        var name = view.Name ?? string.Empty;
        var now = clock.Utc;
        // Marked before evaluation, so a view whose evaluation throws is still recorded as having
        // run this cycle.
        cycle.RanThisCycle(view.ConfigurationId);

        try
        {
            // One evaluation per view per cycle, so the log line, the collect/skip branch and the interval stamped on every result agree.
            var evaluation = _schedule.Evaluate(view, clock, _lastEmittedKeysByView.ContainsKey(view.ConfigurationId));
            // Also used as the interval written into each message, so a message reports the same
            // pacing the schedule decided on.
            var effectiveInterval = evaluation.EffectiveInterval;
            LogScheduleDecision(view, name, evaluation);
            WarnIfScheduleCanNeverOpen(view, name, evaluation.Decision);

            IReadOnlyList<TResult> results;

            if (!evaluation.Collects)
            {
                // A suppressed query counts as run, so the schedule paces from now.
                if (evaluation.Decision is ScheduleDecision.SkipStartupSuppressed
                    or ScheduleDecision.InvalidSettingsSuppressed
                    or ScheduleDecision.SkipSettingsChangeSuppressed)
                {
                    _schedule.MarkAsRun(view.ConfigurationId, now);
                }

                // A skipped cycle still re-evaluates the view's results, it only declines the source query.
                var reevaluated = await ReevaluateWithoutQueryAsync(view, clock, stoppingToken).ConfigureAwait(false);
                // Re-evaluation swallows its own errors and returns nothing, so a failure there
                // lands in the empty-results branch rather than in the catch below.
                results = reevaluated;

                // A schedule that can never open is reported as invalid settings rather than a suppressed startup trigger.
                if (evaluation.Decision is ScheduleDecision.SkipNeverInWindow or ScheduleDecision.InvalidSettingsSuppressed)
                {
                    // Only startup-suppressed outcomes are rewritten; all other outcomes from the
                    // re-evaluation pass through unchanged.
                    foreach (var result in reevaluated.Where(result => result.Outcome == CollectorOutcome.StartupTriggerSuppressed))
                    {
                        result.Outcome = CollectorOutcome.InvalidSettingsSuppressed;
                    }
                }

                if (results.Count == 0)
                {
                    // Nothing to report: the keys the view emitted last are kept alive for this cycle.
                    ReassertSeen(view.ConfigurationId, cycle);
                    return;
                }

                // Emitted in skip mode, so keys missing from a re-evaluation are not
                // force-expired.
                await EmitResultsAsync(writer, view, results, cycle, effectiveInterval, CollectionMode.SkipQuery, stoppingToken).ConfigureAwait(false);
                return;
            }

            // The source is queried only on a collecting decision. MarkAsRun follows the emit, so
            // if collecting or emitting throws, the view is marked as run from the catch instead.
            results = await CollectAsync(view, clock, CollectionMode.QuerySource, stoppingToken).ConfigureAwait(false);
            await EmitResultsAsync(writer, view, results, cycle, effectiveInterval, CollectionMode.QuerySource, stoppingToken).ConfigureAwait(false);
            _schedule.MarkAsRun(view.ConfigurationId, now);
        }
        catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
        {
            // The filter lets cancellation exceptions escape to the parallel loop, where they end
            // the cycle as cancelled rather than producing error resources.
            _logger.LogError(ex, "Error evaluating {DisplayName} view '{Name}'", DisplayName, name);
            // Stamped on every resource the failed evaluation would have produced, so the error is visible per resource.
            var errors = BuildEvaluationErrors(view, EvaluationErrorText.ReasonOf(ex), EvaluationErrorText.LogApiMessageOf(ex));
            // The interval is fetched again because Evaluate itself may have thrown. Skip mode
            // keeps the previous keys alive while the error results replace them.
            await EmitResultsAsync(writer, view, errors, cycle, _schedule.EffectiveIntervalFor(view), CollectionMode.SkipQuery, stoppingToken).ConfigureAwait(false);
            // A failing view is paced like a successful one, so it is retried on its schedule
            // rather than on every cycle.
            _schedule.MarkAsRun(view.ConfigurationId, now);
        }
    }

    /// <summary>One evaluation error per resource the view last emitted - or a single error under the view's own name when the view
    /// has emitted nothing yet (the very first cycle failed).</summary>
    private IReadOnlyList<TResult> BuildEvaluationErrors(TView view, FlowSearchFailureReason? reason, string? logApiMessage)
    {
        // An empty previous list is treated like no list, so the view falls back to a single error
        // under its own name.
        if (_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out var lastEmittedKeys) && lastEmittedKeys.Count > 0)
        {
            var results = new List<TResult>();
            // Each error carries the previous key's application, name and category, so KeyFor
            // rebuilds the same key. Example: (App, Orders, 7) is answered by an error at (App,
            // Orders, 7), which replaces that resource instead of adding a new one.
            results.AddRange(lastEmittedKeys.Select(key => new TResult
            {
                Application = key.Application,
                Name = key.Name,
                Description = view.Description,
                ApplicationDescription = view.Description,
                CategoryId = key.CategoryId,
                Outcome = CollectorOutcome.EvaluationError,
                EvaluationErrorReason = reason,
                EvaluationErrorLogApiMessage = logApiMessage,
            }));
            return results;
        }

        // Keyed under the view name for both application and name, with this collector's category,
        // since there is no earlier key to reuse.
        return new[] { BuildEvaluationError(view, reason, logApiMessage) };
    }

    /// <summary>The single error reported when a view could not be evaluated before it produced any result, reported under this
    /// collector's <see cref="CategoryId" />.</summary>
    private TResult BuildEvaluationError(TView view, FlowSearchFailureReason? reason, string? logApiMessage) => new()
    {
        Application = view.Name ?? string.Empty,
        Name = view.Name ?? string.Empty,
        Description = view.Description,
        ApplicationDescription = view.Description,
        CategoryId = CategoryId,
        Outcome = CollectorOutcome.EvaluationError,
        EvaluationErrorReason = reason,
        EvaluationErrorLogApiMessage = logApiMessage,
    };

    /// <summary>Writes one cycle's results for a view: stamps the polling interval into each description, records what the
    /// configuration emitted, marks each key as seen and writes the message to the channel. Then force-expires any key the view
    /// emitted last time that it no longer produces, and remembers the keys emitted now.</summary>
    private async Task EmitResultsAsync(ChannelWriter<MonitorUnionType> writer, TView view, IReadOnlyList<TResult> results, ICycleSession<ResourceKey> cycle, TimeSpan interval, CollectionMode mode, CancellationToken token)
    {
        // Results are written one at a time in list order, and each write is awaited, so one
        // view's messages keep their order on the channel.
        var emittedKeys = new List<ResourceKey>(results.Count);
        foreach (var result in results)
        {
            var key = KeyFor(result);

            // The effective interval is truncated to whole seconds, so 90.7 seconds is stamped as
            // 90.
            result.Description = ResourceDescriptionText.WithPollingInterval(result.Description, view.IntervalInSeconds, (int)interval.TotalSeconds);
            // Recorded before the write, so a key change force-expires the old resource even if
            // the write below is then cancelled.
            RecordEmission(result, key);
            cycle.MarkResourceAsSeen(key, view.ConfigurationId);
            emittedKeys.Add(key);

            _logger.LogDebug("Writing {DisplayName} {Resource} ({Category}, outcome {Outcome}) to the channel", DisplayName, key.ToDisplayString(), key.CategoryName, result.Outcome);
            await writer.WriteAsync(CreateMessage(result, interval, MapToSourceType(key.CategoryId)), token).ConfigureAwait(false);
        }

        // Must run before the list below is overwritten, because it compares against the keys from
        // the previous emit.
        ExpireVanishedKeys(view, emittedKeys, mode);

        // Replaced on skip cycles too, so whatever the view emitted last becomes the baseline for
        // the next comparison.
        _lastEmittedKeysByView[view.ConfigurationId] = emittedKeys;
    }

    /// <summary>Force-expires every key the view emitted last time but not now - on query cycles only, because a skipped cycle's results
    /// are a re-evaluation and its silence does not mean a resource is gone.</summary>
    private void ExpireVanishedKeys(TView view, List<ResourceKey> emittedKeys, CollectionMode mode)
    {
        // Skip cycles only re-evaluate, so a missing key there does not mean the resource is gone.
        if (mode != CollectionMode.QuerySource) return;
        // A view that has never emitted has nothing to compare against, so nothing is expired on
        // its first emit.
        if (!_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out var previouslyEmitted)) return;

        // Example: previously {A, B}, now {A}: B is force-expired, and the tracker reports it
        // deleted on a later cycle.
        var live = new HashSet<ResourceKey>(emittedKeys);
        foreach (var key in previouslyEmitted.Where(key => !live.Contains(key)))
        {
            _resourceLifecycleTracker.ForceExpire(key);
            _logger.LogInformation("{DisplayName} view '{Name}' no longer produces {Resource} - force-expired it for next-cycle deletion", DisplayName, view.Name ?? string.Empty, key.ToDisplayString());
        }
    }

    /// <summary>Remembers that <paramref name="result" />'s configuration now has a current resource, expiring the old resource when
    /// its key changed.</summary>
    private void RecordEmission(TResult result, ResourceKey key)
    {
        // Results that carry no configuration id are not tracked, so they never count as emitted
        // or evaluated state.
        if (result.ConfigurationId == Guid.Empty) return;

        // The key changes when the result's application, name or effective category changes; only
        // then is the old resource expired.
        if (_lastEmissionByConfiguration.TryGetValue(result.ConfigurationId, out var previous) &&
            !previous.Key.Equals(key))
        {
            _resourceLifecycleTracker.ForceExpire(previous.Key);
            _logger.LogInformation("{DisplayName} configuration {ConfigurationId} now produces {Resource} - force-expired its previous resource {PreviousResource}",
                DisplayName, result.ConfigurationId, key.ToDisplayString(), previous.Key.ToDisplayString());
        }

        // Startup-suppressed results, evaluation errors and configuration verdicts are stored with
        // Evaluated false, which is what HasEvaluatedState reports to the derived collectors.
        _lastEmissionByConfiguration[result.ConfigurationId] = new ConfigurationEmission(
            key,
            result.Outcome is not (CollectorOutcome.StartupTriggerSuppressed or CollectorOutcome.InvalidSettingsSuppressed or CollectorOutcome.EvaluationError)
                && !IsConfigurationVerdict(result));
    }

    /// <summary>
    /// A category of zero or below falls back to the collector's own category; for example, a
    /// result with category 0 is keyed under CategoryId.
    /// </summary>
    private ResourceKey KeyFor(TResult result) => new(MonitorType, result.Application, result.Name, result.CategoryId > 0 ? result.CategoryId : CategoryId);

    /// <summary>Starts a <see cref="QueryDurationAccumulator"/> against this collector's <see cref="TimeProvider"/>.</summary>
    protected QueryDurationAccumulator NewQueryDurationAccumulator() => new(_timeProvider);

    /// <summary>Times <paramref name="query"/> and reports the elapsed time for <paramref name="view"/> - for collectors whose every result
    /// derives from one query. A throwing query reports nothing.</summary>
    protected async Task<T> MeasureAndReportQueryAsync<T>(TView view, CycleClock clock, Func<Task<T>> query)
    {
        // Measured against the injected TimeProvider, so a test clock also controls the reported
        // duration.
        var measured = NewQueryDurationAccumulator();
        var result = await measured.MeasureAsync(query).ConfigureAwait(false);
        // Reached only if the query completed; an exception from MeasureAsync skips the report and
        // propagates to the caller.
        ReportQueryDuration(view, clock, measured);
        return result;
    }

    /// <summary>Reports the time one view's queries took this cycle to the duration statistics.
    ///
    /// A no-op for a cycle whose accumulator measured nothing.</summary>
    protected void ReportQueryDuration(TView view, CycleClock clock, QueryDurationAccumulator measured)
    {
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(measured);

        // A view whose queries were all skipped this cycle reports no sample, rather than a zero
        // duration.
        if (!measured.HasMeasurement)
        {
            return;
        }

        var viewName = view.Name ?? string.Empty;
        _logger.LogDebug("Reporting {DisplayName} query duration {DurationMs}ms for view '{ConfigName}'", DisplayName, measured.ElapsedMilliseconds, viewName);
        // The sample is stamped with the cycle's clock, not with the time the report is made, so
        // every view reported in one cycle shares a timestamp.
        _durationStatistics.ReportDuration(CreateDurationSample(view, viewName, measured.ElapsedMilliseconds, clock.Utc));
    }

    /// <summary>Builds one view's duration sample, with the facts that describe the view's configuration.</summary>
    private QueryDurationSample CreateDurationSample(TView view, string viewName, long durationMs, DateTime nowUtc) =>
        new(ViewType, viewName, durationMs, nowUtc, view.DescribeFacts());

    /// <summary>Says once per configuration, at Warning, when a schedule can never open. Until that configuration is corrected, the
    /// view is not evaluated and its resources keep their current state.</summary>
    private void WarnIfScheduleCanNeverOpen(TView view, string name, ScheduleDecision decision)
    {
        // Only the two never-open decisions warn; every other skip is an ordinary pacing decision.
        if (decision is not (ScheduleDecision.SkipNeverInWindow or ScheduleDecision.InvalidSettingsSuppressed)) return;
        // TryAdd fails for an id already warned about, so the warning appears once per
        // configuration until the next reload clears the set.
        if (!_warnedNeverOpenable.TryAdd(view.ConfigurationId, 0)) return;

        _logger.LogWarning("Scheduling is enabled for {DisplayName} view '{ConfigName}' but no configured schedule can ever open (an unusable time range, or no day selected); the view will not be evaluated and its Resources keep their current state until the configuration is corrected",
            DisplayName, name);
    }

    /// <summary>Logs at Debug which schedule decision the view took this cycle and why - one line per resource the view last emitted,
    /// or one under the view's own name when it emitted nothing.</summary>
    private void LogScheduleDecision(TView view, string name, ScheduleEvaluation evaluation)
    {
        // The local function's parameter shadows the outer evaluation; both refer to the same
        // value at every call.
        void LogDecision(ScheduleEvaluation evaluation, string reason, ResourceKey key) =>
            _logger.LogDebug("Schedule Decision: {Decision} for {DisplayName} {Resource} - {Reason}",
                evaluation.Decision, DisplayName, key.ToDisplayString(), reason);

        // Returns before the reason is built and the keys are walked, so the per-key loop costs
        // nothing when Debug is off.
        if (!_logger.IsEnabled(LogLevel.Debug)) return;

        // Every decision maps to one fixed phrase; a decision not listed here is logged as
        // unrecognised rather than throwing.
        var reason = evaluation.Decision switch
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

        // One line per previously emitted key, so the decision can be found by searching for any
        // resource's display string.
        if (_lastEmittedKeysByView.TryGetValue(view.ConfigurationId, out var emitted) && emitted.Count > 0)
        {
            foreach (var key in emitted)
            {
                LogDecision(evaluation, reason, key);
            }
            return;
        }

        // Nothing emitted yet: the line names the view under the category it was attempted for.
        LogDecision(evaluation, reason, new ResourceKey(MonitorType, name, string.Empty, CategoryId));
    }

    /// <summary>Re-evaluates a view's results on a cycle its schedule skipped - without querying the source. An error is logged and
    /// yields no results.</summary>
    private async Task<IReadOnlyList<TResult>> ReevaluateWithoutQueryAsync(TView view, CycleClock clock, CancellationToken token)
    {
        // Called only on skipped cycles, and always in skip mode, so the derived collector must
        // not query the source here.
        try
        {
            return await CollectAsync(view, clock, CollectionMode.SkipQuery, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            _logger.LogError(ex, "Error re-evaluating {DisplayName} view '{Name}' on a cycle its schedule skipped", DisplayName, view.Name ?? string.Empty);
            // An empty list makes the caller re-mark the view's previous keys as seen, so a failed
            // re-evaluation keeps existing resources alive.
            return [];
        }
    }

    /// <summary>
    /// Marks the previously emitted keys as seen so the missing-resource pass does not delete
    /// resources of a view that reported nothing this cycle.
    /// </summary>
    private void ReassertSeen(Guid configurationId, ICycleSession<ResourceKey> cycle)
    {
        // A view that has never emitted has nothing to keep alive, and it contributes no seen
        // keys.
        if (!_lastEmittedKeysByView.TryGetValue(configurationId, out var lastEmittedKeys)) return;

        foreach (var key in lastEmittedKeys)
        {
            cycle.MarkResourceAsSeen(key, configurationId);
        }
    }

    /// <summary>Gives every configuration the views own a unique ConfigurationId - a missing or duplicate id is replaced by a new one.</summary>
    private void EnsureConfigurationIds(IReadOnlyList<TView> views)
    {
        // Ids are checked across every view and child together, and the first occurrence keeps its
        // id. Example: [X, empty, X] becomes [X, G1, G2]. The configuration objects are changed in
        // place.
        var seen = new HashSet<Guid>();
        foreach (var configuration in views.SelectMany(OwnedConfigurations))
        {
            if (configuration.ConfigurationId == Guid.Empty || !seen.Add(configuration.ConfigurationId))
            {
                configuration.ConfigurationId = Guid.NewGuid();
                // The new id is added to the set as well, so a later configuration cannot keep the
                // same value.
                seen.Add(configuration.ConfigurationId);
            }
        }
    }

    /// <summary>Writes an <c>InitialCollectionComplete</c> control message for each <see cref="SourceType"/> in <see cref="HandledSourceTypes"/>, signalling to the
    /// server that the agent's first cycle of this source type has finished.</summary>
    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        // One sentinel per handled source type, each carrying an empty name and the global
        // interval.
        foreach (var type in HandledSourceTypes)
        {
            _logger.LogDebug("Writing {DisplayName} initial-collection-complete sentinel for {SourceType} to the channel", DisplayName, type);
            // The sentinel is a fresh result marked only as complete, so it carries no resource
            // key and is not recorded as an emission.
            await writer.WriteAsync(CreateMessage(new TResult { Name = string.Empty, InitialCollectionComplete = true }, _schedule.GlobalInterval, type), ct).ConfigureAwait(false);
        }
    }

    /// <summary>Writes a lifecycle deletion message: a result stamped for deletion and nothing else to report.</summary>
    private async Task SendDeletionMessageAsync(ChannelWriter<MonitorUnionType> writer, ResourceKey key, CancellationToken ct)
    {
        // Deletion messages can arrive from the tracker after Reload has dropped the view, so they
        // use only the key's fields and never look up a view.
        _logger.LogDebug("Writing {DisplayName} {Resource} deletion ({Category}) to the channel", DisplayName, key.ToDisplayString(), key.CategoryName);
        // Only the key fields and the Delete flag are set; the description and outcome keep
        // whatever defaults the result type has.
        await writer.WriteAsync(CreateMessage(new TResult
        {
            Application = key.Application,
            Name = key.Name,
            CategoryId = key.CategoryId,
            Delete = true,
        }, _schedule.GlobalInterval, MapToSourceType(key.CategoryId)), ct).ConfigureAwait(false);
    }

    /// <summary>Applies reloaded settings. A configuration already in effect is ignored; one that only sets clear dates is swapped in
    /// with collection timing kept. Any other change forgets, expires or rekeys the views that were removed, disabled, renamed or
    /// re-identified, swaps in the new configuration and has every throttle timer cleared on the next cycle.</summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // The incoming views get their ids before the snapshot, so the snapshot text and the
        // reconciliation below see the same ids.
        var incomingViews = GetViews(settings.Monitoring);
        EnsureConfigurationIds(incomingViews);
        var incoming = ConfigurationSnapshot.Of(settings.Monitoring);
        // Read once, so both comparisons below test against the same snapshot even if a cycle
        // replaces it meanwhile.
        var applied = _monitoringConfigSnapshot;
        // A null Full never matches, so an unserialisable configuration is never treated as a
        // repeat.
        if (incoming.Full is not null && incoming.Full == applied.Full)
        {
            if (_reloadPending)
            {
                // A second save before the next cycle: the timing reset of the first is still pending.
                _logger.LogDebug("{DisplayName} collector settings reloaded again with the configuration already applied - every view is still collected on the next cycle", DisplayName);
                return;
            }

            _logger.LogDebug("{DisplayName} collector settings reloaded with the monitoring configuration already in effect - collection timing left as it is", DisplayName);
            return;
        }

        // The global interval and all other settings are part of the compared text, so on this
        // path nothing but clear dates can differ. Timers, tokens and the pending flag are left
        // alone.
        if (applied.OnlySetsClearDates(incoming))
        {
            // Only clear dates changed: each view applies them at its next evaluation, so collection timing is kept.
            _monitoringConfig = settings.Monitoring;
            _monitoringConfigSnapshot = incoming;
            _logger.LogInformation("{DisplayName} collector settings reloaded - only clear dates changed, so collection timing is kept and each view applies its clear at its next evaluation", DisplayName);
            return;
        }

        // ToDictionary throws on a duplicate key; EnsureConfigurationIds above makes every id
        // unique.
        var incomingById = incomingViews.ToDictionary(v => v.ConfigurationId);
        // Names are compared case-insensitively, and a missing name counts as empty; if several
        // enabled views share a name, the first one wins.
        var incomingEnabledByName = incomingViews.Where(v => v.Enabled).GroupBy(v => v.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Only views that were enabled before are reconciled. A view enabled for the first time
        // needs no cleanup and simply joins the next cycle.
        foreach (var view in GetViews(_monitoringConfig).Where(v => v.Enabled))
        {
            var configurationId = view.ConfigurationId;
            var name = view.Name ?? string.Empty;

            var exists = incomingById.TryGetValue(configurationId, out var replacement);
            // Applied whether or not the replacement is enabled, so children dropped from a
            // surviving view lose their emission records.
            if (exists)
                ForgetRemovedNestedConfigurations(view, replacement!);

            // A case-only change such as Orders to orders is not a rename, so its keys stay as
            // they are.
            if (exists && replacement!.Enabled)
            {
                // The view's name is part of its resource keys, so a rename expires the keys emitted under the old name.
                if (!string.Equals(name, replacement.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    ExpireEmittedKeys(configurationId);
                    _logger.LogInformation("{DisplayName} view renamed from '{OldName}' to '{NewName}' (configuration {ConfigurationId}) - old resource keys force-expired for next-cycle deletion",
                        DisplayName, name, replacement.Name, configurationId);
                }

                continue;
            }

            // Disabling drops the emitted keys, the schedule slot and every owned emission record,
            // the same as a removal.
            if (exists && !replacement!.Enabled)
            {
                ForgetConfiguration(view);
                _logger.LogInformation("{DisplayName} view '{Name}' disabled - force-expired its resources for next-cycle deletion", DisplayName, name);
                continue;
            }

            // A disabled view with the same name does not save it; only an enabled one with a
            // matching name counts as the same view.
            if (!exists && !incomingEnabledByName.ContainsKey(name))
            {
                ForgetConfiguration(view);
                _logger.LogInformation("{DisplayName} view '{Name}' removed/disabled - force-expired its resources for next-cycle deletion", DisplayName, name);
            }
            else if (!exists && incomingEnabledByName.TryGetValue(name, out var moved))
            {
                // A settings file whose id no longer matches the configuration carrying the same name: the view keeps its identity by
                // name, and its state moves to the loaded id.
                Rekey(configurationId, moved.ConfigurationId);
                // After the rekey, the old id is not among the new view's ids, so its emission
                // record is removed along with any children the new view lacks. Example: emitted
                // keys and timers move from O to N, while O's emission record is dropped.
                ForgetRemovedNestedConfigurations(view, moved);
                _logger.LogDebug("{DisplayName} view '{Name}' kept its name but changed configuration id {OldId} -> {NewId} (settings file predates the ConfigurationId migration) - collector state carried over",
                    DisplayName, name, configurationId, moved.ConfigurationId);
            }
        }

        // The new settings may carry new credentials, so every cached token is dropped.
        _oAuthTokenService.InvalidateAll();

        // The raw setting is only logged here; ResolveMaxParallelism validates and applies it on
        // the next cycle.
        var previous = _appliedParallelismSetting;
        var configured = MaxParallelismSetting.Read(settings.Monitoring);
        _appliedParallelismSetting = configured;

        if (previous == configured)
        {
            _logger.LogInformation("{DisplayName} view parallelism setting: {MaxParallelism}",
                DisplayName, configured);
        }
        else
        {
            _logger.LogInformation("{DisplayName} view parallelism setting: {PreviousMaxParallelism} => {MaxParallelism}",
                DisplayName, previous, configured);
        }

        // The configuration and snapshot are swapped before the pending flag is set, so the cycle
        // that clears the timers already runs against the new views.
        _monitoringConfig = settings.Monitoring;
        _monitoringConfigSnapshot = incoming;
        // Taken directly from the incoming settings, so the new global interval applies from the
        // next cycle, including to sentinel and deletion messages.
        _schedule.SetGlobalInterval(settings.Monitoring.IntervalInSeconds);
        _reloadPending = true;

        _logger.LogInformation("{DisplayName} collector settings reloaded", DisplayName);
    }

    /// <summary>Runs once per reload, on the next collection cycle - after every throttle timer has been cleared.
    ///
    /// Point it at anything that must be re-read off the new settings.</summary>
    protected virtual void OnSettingsReloaded() { }

    /// <summary>Runs once per collection cycle, before a single view is evaluated.</summary>
    protected virtual void OnCycleStarting(CycleClock clock) { }

    /// <summary>The configuration objects whose IDs this collector keys state by under <paramref name="view" />. The view itself is always
    /// included; a collector with child configurations returns each child as well.</summary>
    protected virtual IEnumerable<IIdentifiedConfiguration> OwnedConfigurations(TView view) => [view];

    /// <summary>The one expiry gesture shared by every forget branch (removal, disable, rename): the keys this configuration last emitted are force-expired, so the next collection cycle reports them away once.</summary>
    private void ExpireEmittedKeys(Guid configurationId)
    {
        // TryRemove makes a repeat call do nothing. It also makes Evaluate, LogScheduleDecision
        // and BuildEvaluationErrors treat the view as one that has not emitted yet.
        if (!_lastEmittedKeysByView.TryRemove(configurationId, out var keys)) return;

        foreach (var key in keys)
        {
            _resourceLifecycleTracker.ForceExpire(key);
        }
    }

    /// <summary>Forgets a configuration the collector no longer configures - removed or disabled: its emitted keys are expired, its
    /// schedule slot is dropped, and the emission record of every configuration it owns is removed.</summary>
    private void ForgetConfiguration(TView view)
    {
        // Keys are expired before the schedule slot and emission records are dropped, so every
        // resource the view produced is handed to the tracker for deletion.
        ExpireEmittedKeys(view.ConfigurationId);
        _schedule.Forget(view.ConfigurationId);

        // Child configurations are forgotten too; otherwise HasEmittedResource would keep
        // reporting them.
        foreach (var configuration in OwnedConfigurations(view))
            _lastEmissionByConfiguration.TryRemove(configuration.ConfigurationId, out _);
    }

    /// <summary>Forgets the emission records of configurations the old view owned but its replacement no longer owns.</summary>
    private void ForgetRemovedNestedConfigurations(TView old, TView replacement)
    {
        // Example: the old view owns {V, I1, I2} and the replacement owns {V, I1}, so only I2's
        // emission record is removed.
        var surviving = OwnedConfigurations(replacement).Select(configuration => configuration.ConfigurationId).ToHashSet();
        foreach (var configuration in OwnedConfigurations(old).Where(configuration => !surviving.Contains(configuration.ConfigurationId)))
            _lastEmissionByConfiguration.TryRemove(configuration.ConfigurationId, out _);
    }

    /// <summary>Moves the emitted-key list and the schedule timers of one configuration from its old id to its new one.</summary>
    private void Rekey(Guid oldId, Guid newId)
    {
        // Equal ids leave the state in place; otherwise the TryRemove below would delete the list
        // before writing it back under the same id.
        if (oldId == newId) return;

        // Only the emitted keys and the schedule move to the new id; emission records stay under
        // the old id, where the caller removes them.
        if (_lastEmittedKeysByView.TryRemove(oldId, out var keys))
            _lastEmittedKeysByView[newId] = keys;

        _schedule.Rekey(oldId, newId);
    }

    /// <summary>Clears the throttle timer of one configuration, so the next cycle is unconditionally due.</summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // A false return is left silent, and nothing else changes.
        if (!_schedule.ClearThrottle(Id))
        {
            return;
        }

        _logger.LogDebug("Cleared the {DisplayName} throttle timer for configuration {ConfigurationId}", DisplayName, Id);
    }

    /// <summary>
    /// Compared by value, so two emissions with equal keys and the same Evaluated flag are equal.
    /// </summary>
    private readonly record struct ConfigurationEmission(ResourceKey Key, bool Evaluated);
}
