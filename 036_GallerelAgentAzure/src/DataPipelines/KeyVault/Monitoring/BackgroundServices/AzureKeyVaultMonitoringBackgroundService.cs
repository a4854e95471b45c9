using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.BackgroundServices;

/// <summary>
/// Background service for monitoring Azure Key Vaults.
/// </summary>
public class AzureKeyVaultMonitoringBackgroundService : DataCollectorBackgroundService<AzureKeyVaultMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Creates a new background service instance.
    /// </summary>
    /// <param name="logger">The logger instance for this background service.</param>
    /// <param name="optionsMonitor">The options monitor for the agent settings.</param>
    /// <param name="dataCollector">The data collector instance.</param>
    /// <param name="channelWriter">The channel writer for output.</param>
    public AzureKeyVaultMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureKeyVaultMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureKeyVaultMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <inheritdoc/>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval is read on each call from the current options snapshot, so a changed
        // IntervalInSeconds may apply without a restart, depending on when the base class calls
        // this. A value of 0 gives a zero interval, and a negative value gives a negative
        // TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
