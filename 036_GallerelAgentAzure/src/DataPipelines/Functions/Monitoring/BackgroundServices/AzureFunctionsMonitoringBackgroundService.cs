/*
 * Plugs the Azure Functions monitor collector, a settings monitor and a channel writer of
 * MonitorUnionType into the generic DataCollectorBackgroundService. Its own code only supplies the
 * interval between collection runs, taken from the Monitoring settings.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;   

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.BackgroundServices;

public class AzureFunctionsMonitoringBackgroundService : DataCollectorBackgroundService<AzureFunctionsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AzureFunctionsMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureFunctionsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureFunctionsMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The settings object is passed in on each call, so the value is in whole or fractional
        // seconds from configuration; for example, 60 becomes a one-minute TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
