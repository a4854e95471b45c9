/*
 * Runs the AI diagnostics collector as a hosted background job by deriving from the shared
 * data-collector background service. The base class receives the collector, the settings monitor
 * and a channel writer for MonitorUnionType items. This subclass only supplies the polling
 * interval.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.DataPipelines;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using System.Threading.Channels;

namespace Gallerel.Agent.MessageQueue.BackgroundServices
{
    /// <summary>
    /// Background Service that is responsible for sending Gallerel AI Diagnostics.
    /// </summary>
    public class AIDiagnosticsBackgroundService(
        ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
        IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
        AiDiagnosticsMonitoringDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter)
        : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
    {
        /// <summary>
        /// Converts the configured seconds into a TimeSpan, so a value of 30 gives 00:00:30.
        /// </summary>
        protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
        {
            return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
        }
    }
}
