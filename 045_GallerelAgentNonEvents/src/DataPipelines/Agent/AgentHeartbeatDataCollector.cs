using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent;

using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// Collector that produces a recurring <see cref="AgentMonitoringUnionType"/> heartbeat message
/// carrying the long-running-query warning settings and any pending request to clear duration statistics.
/// </summary>
public sealed class AgentHeartbeatDataCollector : Gallerel.Libraries.Agent.Abstractions.IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private const int MinimumIntervalSeconds = 60;

    private readonly Microsoft.Extensions.Logging.ILogger<AgentHeartbeatDataCollector> _logger;
    private readonly ClearDurationStatisticsService _clearService;
    private bool _enabled;
    private int _thresholdSeconds;
    private int _globalIntervalInSeconds;

    public AgentHeartbeatDataCollector(
        Microsoft.Extensions.Logging.ILogger<AgentHeartbeatDataCollector> logger,
        Microsoft.Extensions.Options.IOptions<AgentSettingsModel> settings,
        ClearDurationStatisticsService clearService)
    {
        _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        _clearService = clearService ?? throw new System.ArgumentNullException(nameof(clearService));
        System.ArgumentNullException.ThrowIfNull(settings);

        var agentSettings = settings.Value;
        // Missing settings fall back to warnings enabled and a 60-second threshold, reusing the
        // interval minimum as the default.
        _enabled = agentSettings?.LongRunningQueryWarningEnabled ?? true;
        _thresholdSeconds = agentSettings?.LongRunningQueryDurationWarning ?? MinimumIntervalSeconds;
        // An interval below 60 here is kept as given; the clamp is applied only when the message
        // is built.
        _globalIntervalInSeconds = agentSettings?.Monitoring?.IntervalInSeconds ?? MinimumIntervalSeconds;
    }

    /// <summary>
    /// Gets the interval between heartbeat evaluations, clamped to a safe minimum.
    /// </summary>
    private System.TimeSpan EffectiveInterval => System.TimeSpan.FromSeconds(System.Math.Max(MinimumIntervalSeconds, _globalIntervalInSeconds));

    /// <summary>
    /// Collects a heartbeat monitoring message for the agent status topic.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> GetDataAsync(System.Threading.Channels.ChannelWriter<MonitorUnionType> writer, System.Threading.CancellationToken stoppingToken)
    {
        try
        {
            // Consuming before the write means a failed or cancelled write drops this request; the
            // operator must request again.
            var clearRequested = _clearService.ConsumeClearRequest();
            if (clearRequested)
            {
                _logger.LogInformation("Clearing Non-Events duration statistics on next evaluation");
            }

            _logger.LogTrace("Writing agent heartbeat (enabled {Enabled}, threshold {ThresholdSeconds}s, clear {Clear}) to the channel", _enabled, _thresholdSeconds, clearRequested);

            var monitorUnionType = new MonitorUnionType
            {
                Type = SourceType.Agent,
                AgentType = new AgentMonitoringUnionType
                {
                    Kind = AgentMessageKind.Heartbeat,
                    Enabled = _enabled,
                    ThresholdSeconds = _thresholdSeconds,
                    Clear = clearRequested
                },
                ResourceUpdateInterval = EffectiveInterval
            };

            // WriteAsync waits when a bounded channel is full, so a stalled consumer delays the
            // heartbeat rather than dropping it.
            await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);
            return true;
        }
        catch (System.OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("Agent heartbeat collection cancelled");
            return false;
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "Error during agent heartbeat collection");
            // Returning false instead of throwing keeps the caller's loop running after a single
            // failed heartbeat.
            return false;
        }
    }

    /// <summary>
    /// Reloads the heartbeat settings from agent settings on remote configuration change.
    /// </summary>
    public void Reload(AgentSettingsModel settings, System.Threading.CancellationToken stoppingToken)
    {
        System.ArgumentNullException.ThrowIfNull(settings);

        // As in the constructor, a missing Monitoring section falls back to the minimum interval.
        _enabled = settings.LongRunningQueryWarningEnabled;
        _thresholdSeconds = settings.LongRunningQueryDurationWarning;
        _globalIntervalInSeconds = settings.Monitoring?.IntervalInSeconds ?? MinimumIntervalSeconds;

        _logger.LogInformation("Agent heartbeat collector settings reloaded");
    }

    /// <summary>
    /// Required by the collector interface; the heartbeat keeps no per-configuration state.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(System.Guid Id)
    {
        // The heartbeat is a single per-instance message, so there is nothing to reset per configuration.
    }
}
