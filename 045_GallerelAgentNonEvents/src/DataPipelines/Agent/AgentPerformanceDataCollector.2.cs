/*
 * Reads the long-running-query warning settings and the monitoring interval, and hands the
 * configured views to the duration statistics pipeline. Each call to GetDataAsync wraps the
 * current statistics and the settings in one agent message and writes it to the channel for the
 * agent processor. Reload replaces the settings and the configured views between calls. The
 * collector keeps no other state.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent;

/// <summary>
/// Writes the current agent process statistics to the channel at the configured monitoring interval.
/// </summary>
public sealed class AgentPerformanceDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<AgentPerformanceDataCollector> _logger;
    private readonly IDurationStatisticsPipeline _durationStatistics;
    /// <summary>
    /// Serves as the floor for the update interval and also as the default threshold when none is
    /// configured.
    /// </summary>
    private const int MinimumIntervalSeconds = 60;
    /// <summary>
    /// These three fields are set by the constructor and replaced by Reload; GetDataAsync reads
    /// them on every call.
    /// </summary>
    private bool _enabled;
    private int _thresholdSeconds;
    private int _globalIntervalInSeconds;

    /// <summary>
    /// Capture the configured values as a slow-changing publication context.
    /// </summary>
    public AgentPerformanceDataCollector(
        ILogger<AgentPerformanceDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        IDurationStatisticsPipeline durationStatistics)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _durationStatistics = durationStatistics ?? throw new ArgumentNullException(nameof(durationStatistics));

        ArgumentNullException.ThrowIfNull(settings);

        var monitoring = settings.Value;
        // Missing settings fall back to warning enabled, a 60s threshold and a 60s interval.
        _enabled = monitoring?.Monitoring?.AgentPerformance?.LongRunningQueryWarningEnabled ?? true;
        _thresholdSeconds = monitoring?.Monitoring?.AgentPerformance?.LongRunningQueryDurationWarning ?? MinimumIntervalSeconds;
        _globalIntervalInSeconds = monitoring?.Monitoring?.IntervalInSeconds ?? MinimumIntervalSeconds;

        // The pipeline gets the view set at startup, so statistics can be matched to configured
        // views before any reload happens.
        _durationStatistics.SetConfiguredViews(BuildConfiguredViews(monitoring?.Monitoring));
    }

    /// <summary>
    /// Gets the global scanner interval, enforcing the minimum allowed interval.
    /// </summary>
    private TimeSpan EffectiveInterval => TimeSpan.FromSeconds(Math.Max(MinimumIntervalSeconds, _globalIntervalInSeconds));

    /// <inheritdoc />
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        try
        {
            _logger.LogTrace("Writing the agent statistics (enabled {Enabled}, threshold {ThresholdSeconds}s) to the channel", _enabled, _thresholdSeconds);

            // Statistics is whatever the pipeline reports as Current at this moment, so each
            // message shows the state at collection time.
            var payload = new AgentMonitoringUnionType
            {
                Enabled = _enabled,
                ThresholdSeconds = _thresholdSeconds,
                Statistics = _durationStatistics.Current
            };

            var message = new MonitorUnionType
            {
                Type = SourceType.Agent,
                AgentType = payload,
                ResourceUpdateInterval = EffectiveInterval
            };

            // The write honours the stopping token, so a shutdown while waiting on the channel
            // leads to the cancellation branch below.
            await writer.WriteAsync(message, stoppingToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("Agent performance collection cancelled");
            // Both failure branches return false instead of throwing, so the caller gets a result
            // either way.
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during agent performance collection");
            return false;
        }
    }

    /// <inheritdoc />
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // Unlike the constructor, this reads the nested settings directly and applies no defaults.
        _enabled = settings.Monitoring.AgentPerformance.LongRunningQueryWarningEnabled;
        _thresholdSeconds = settings.Monitoring.AgentPerformance.LongRunningQueryDurationWarning;
        _globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;
        // The view set is rebuilt from the new settings and replaces the one given at startup.
        _durationStatistics.SetConfiguredViews(BuildConfiguredViews(settings.Monitoring));
        _logger.LogInformation("Agent performance collector settings reloaded");
    }

    /// <summary>
    /// Builder that creates (ViewType, ViewName) -> MonitoredViewFacts from current settings.
    /// </summary>
    private static Dictionary<(ViewType Type, string ViewName), MonitoredViewFacts> BuildConfiguredViews(Settings.Monitoring? monitoring)
    {
        // A null monitoring section gives an empty map and no views.
        var dict = new Dictionary<(ViewType Type, string ViewName), MonitoredViewFacts>();

        if (monitoring == null)
        {
            return dict;
        }

        foreach (var nonEventView in monitoring.NonEventViews)
        {
            // TryAdd: if two views share a name (misconfiguration), we keep the first and
            // ignore the second here.
            dict.TryAdd((ViewType.NonEvent, nonEventView.Name ?? string.Empty), nonEventView.DescribeFacts());
        }

        foreach (var ackNackView in monitoring.AckNackViews)
        {
            // Ack/nak keys carry their own view type, so a name used by both a non-event view and
            // an ack/nak view gives two separate entries.
            dict.TryAdd((ViewType.AckNak, ackNackView.Name ?? string.Empty), ackNackView.DescribeFacts());
        }

        return dict;
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // No per-resource "last processed" state on the agent-pipeline side: configuration is stateless here.
    }
}
