/*
 * Specializes the generic data collector background service to feed LogUnionType items from the
 * file source collector into a channel, with the wait between runs set by the logging settings.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.BackgroundServices;

using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

public class FileLoggingDataCollectorBackgroundService(ILogger<DataCollectorBackgroundService<FileSourceDataCollector, LogUnionType, AgentSettingsModel>> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, FileSourceDataCollector sourceServie, ChannelWriter<LogUnionType> channelWriter) : DataCollectorBackgroundService<FileSourceDataCollector, LogUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceServie, channelWriter)
{
    /// <summary>
    /// Whole seconds only, as given in settings; for example, IntervalInSeconds of 30 yields a
    /// 30-second TimeSpan.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
}
