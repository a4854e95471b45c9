/*
 * Runs the certificate collector inside the shared DataCollectorBackgroundService loop, handing
 * the base class the settings monitor, the collector and the channel writer the collector writes
 * to.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.BackgroundServices;

public class AzureCertificateMonitoringBackgroundService
    : DataCollectorBackgroundService<AzureCertificateMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AzureCertificateMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureCertificateMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureCertificateMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    { }

    /// <summary>
    /// Reads the cycle interval from the monitoring IntervalInSeconds of the settings passed in.
    /// The collector stamps this same value on each message as ResourceUpdateInterval.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
