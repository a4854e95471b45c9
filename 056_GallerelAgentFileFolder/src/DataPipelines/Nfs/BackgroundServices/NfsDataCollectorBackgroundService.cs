/*
 * Runs NfsDataCollector as a background service: the generic base gets the logger, settings
 * monitor, collector and MonitorUnionType channel writer, and this class only supplies the
 * interval.
 */
using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Settings;

namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs.BackgroundServices;

public class NfsDataCollectorBackgroundService : Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<NfsDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public NfsDataCollectorBackgroundService(
        ILogger<NfsDataCollectorBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        NfsDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// The interval comes from the settings argument rather than a stored field; an
    /// IntervalInSeconds of 30 gives a 30-second TimeSpan.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel settings)
        => TimeSpan.FromSeconds(settings.Monitoring.IntervalInSeconds);
}
