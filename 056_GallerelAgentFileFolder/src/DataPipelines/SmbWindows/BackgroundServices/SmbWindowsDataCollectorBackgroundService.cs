/*
 * Runs the SMB Windows data collector as a background service by passing the logger, settings
 * monitor, collector and channel writer to the shared base class and supplying the interval it
 * asks for.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Settings;
using System.Threading.Channels;
namespace Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.BackgroundServices;
public sealed class SmbWindowsDataCollectorBackgroundService(
    ILogger<SmbWindowsDataCollectorBackgroundService> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    SmbWindowsDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter) : Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<SmbWindowsDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval comes from the settings object passed in, so an IntervalInSeconds of 30
        // yields a 30-second TimeSpan and 0 yields TimeSpan.Zero.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
