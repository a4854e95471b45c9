/*
 * Runs the shared background data-collector loop for the AI diagnostics collector. It pushes
 * MonitorUnionType items into a channel. This class only picks the collector, the settings type
 * and how often it runs.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.Mule.DataPipelines;
using Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.Mule.BackgroundServices
{
    public class AIDiagnosticsBackgroundService : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>
    {
        public AIDiagnosticsBackgroundService(ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger, IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor, AiDiagnosticsMonitoringDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
        {
        }

        protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
        {
            // The seconds value from the settings becomes a TimeSpan, so 30 gives a 30-second
            // interval.
            return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
        }
    }
}
