/*
 * Wires the SSH collector, the agent settings monitor and a channel writer of MonitorUnionType
 * into the generic collector background service base. Its only own logic is the override that
 * turns the monitoring interval setting into a TimeSpan.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.DataPipelines.Ssh;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Threading.Channels;


namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.BackgroundServices;

/// <summary>
/// Shared background service for all SSH endpoints.
/// Single service handles all SSH endpoints defined in CentralMonitoring.
/// </summary>
public sealed class SshDataCollectorBackgroundService : DataCollectorBackgroundService<SshDataCollector,
    MonitorUnionType,
    AgentSettingsModel>
{
    // Constructor
    public SshDataCollectorBackgroundService(ILogger<SshDataCollectorBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        SshDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// The base class passes in the settings model, so the interval comes from the settings rather
    /// than being fixed.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Whole seconds map directly, so an IntervalInSeconds of 60 gives one minute, and 0 gives
        // TimeSpan.Zero.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
