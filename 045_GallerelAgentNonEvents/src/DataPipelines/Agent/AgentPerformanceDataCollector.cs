/*
 * Produces one agent statistics message per collection run and writes it to the shared monitor
 * channel, tagged SourceType.Agent. The warning switch, threshold and interval come from settings
 * at construction and are replaced by Reload. Both the constructor and Reload also hand the
 * configured NonEvent and AckNak views to the duration statistics pipeline. Each message carries
 * the pipeline's Current snapshot together with the settings in force when it is built.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent
{
    /// <summary>
    /// Collects the Agent's own query performance statistics and pushes them to the data
    /// channel for consumption by the monitor processors.
    /// </summary>
    public sealed class AgentPerformanceDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
    {
        /// <summary>
        /// The floor for the reported update interval, and the default when no interval is
        /// configured.
        /// </summary>
        private const int MinimumIntervalSeconds = 60;
        private readonly ILogger<AgentPerformanceDataCollector> _logger;
        private readonly NonEvents.Abstractions.IDurationStatisticsPipeline _durationStatistics;
        private bool _enabled;
        private int _thresholdSeconds;
        private int _globalIntervalInSeconds;

        public AgentPerformanceDataCollector(
            ILogger<AgentPerformanceDataCollector> logger,
            IOptions<AgentSettingsModel> settings,
            NonEvents.Abstractions.IDurationStatisticsPipeline durationStatistics)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _durationStatistics = durationStatistics ?? throw new ArgumentNullException(nameof(durationStatistics));
            ArgumentNullException.ThrowIfNull(settings);

            var current = settings.Value;
            // Fallbacks apply when any settings level is missing: the warning is enabled, the
            // threshold is 60 seconds and the interval is 60 seconds.
            _enabled = current?.Monitoring?.AgentPerformance?.LongRunningQueryWarningEnabled ?? true;
            _thresholdSeconds = current?.Monitoring?.AgentPerformance?.LongRunningQueryDurationWarning ?? 60;
            _globalIntervalInSeconds = current?.Monitoring?.IntervalInSeconds ?? MinimumIntervalSeconds;

            _durationStatistics.SetConfiguredViews(BuildConfiguredViews(current?.Monitoring));
        }

        /// <summary>
        /// The configured interval is raised to the minimum, so 30 gives 60 seconds and 120 stays
        /// 120.
        /// </summary>
        private TimeSpan EffectiveInterval => TimeSpan.FromSeconds(Math.Max(MinimumIntervalSeconds, _globalIntervalInSeconds));

        public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
        {
            try
            {
                _logger.LogTrace("Writing the agent statistics (enabled {Enabled}, threshold {ThresholdSeconds}s) to the channel",
                    _enabled, _thresholdSeconds);

                var message = new MonitorUnionType()
                {
                    Type = SourceType.Agent,
                    AgentType = new Models.AgentMonitoringUnionType
                    {
                        Enabled = _enabled,
                        ThresholdSeconds = _thresholdSeconds,
                        Statistics = _durationStatistics.Current
                    },
                    ResourceUpdateInterval = EffectiveInterval
                };

                // WriteAsync waits while the channel cannot yet accept the item, and the stopping
                // token ends that wait.
                await writer.WriteAsync(message, stoppingToken).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Cancellation from the stopping token is logged as information and returns false
                // instead of rethrowing. Any other failure is logged as an error and also returns
                // false.
                _logger.LogInformation("Agent performance collection cancelled");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during agent performance collection");
                return false;
            }
        }

        public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
        {
            ArgumentNullException.ThrowIfNull(settings);

            // The reloaded values replace the current ones directly, without the constructor's
            // fallbacks, and the next GetDataAsync call uses them.
            _enabled = settings.Monitoring.AgentPerformance.LongRunningQueryWarningEnabled;
            _thresholdSeconds = settings.Monitoring.AgentPerformance.LongRunningQueryDurationWarning;
            _globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;

            // The pipeline receives a freshly built map that reflects the reloaded view lists.
            _durationStatistics.SetConfiguredViews(BuildConfiguredViews(settings.Monitoring));

            _logger.LogInformation("Agent performance collector settings reloaded");
        }

        /// <summary>
        /// Projects the configured views into a name keyed description of what should be
        /// captured, so the statistics pipeline needs no knowledge of the settings.
        /// </summary>
        private static Dictionary<(ViewType Type, string Name), MonitoredViewFacts> BuildConfiguredViews(Gallerel.Agent.NonEvents.Settings.Monitoring monitoring)
        {
            var views = new Dictionary<(ViewType Type, string Name), MonitoredViewFacts>();

            // A missing monitoring section gives an empty map instead of an exception.
            if (monitoring is null)
            {
                return views;
            }

            foreach (var view in monitoring.NonEventViews)
            {
                // TryAdd keeps the first view for a key and drops duplicates. A null name counts
                // as empty, so two unnamed NonEvent views collide and only the first is kept.
                views.TryAdd((ViewType.NonEvent, view.Name ?? string.Empty), view.DescribeFacts());
            }

            // Keys include the ViewType, so an AckNak view may share a name with a NonEvent view.
            foreach (var view in monitoring.AckNackViews)
            {
                views.TryAdd((ViewType.AckNak, view.Name ?? string.Empty), view.DescribeFacts());
            }

            return views;
        }

        public void ResetLastProcessedTimeForConfiguration(Guid Id)
        {
            // Agent statistics have no per-row timestamps to reset.
        }

    }
}
