/*
 * Plugs BlobContainersDataCollector into the generic DataCollectorBackgroundService, passing it
 * the settings monitor and a ChannelWriter of LogUnionType. It overrides only the collection
 * interval, which it reads from Logging.IntervalInSeconds of the AgentSettingsModel it is given;
 * for example, a value of 30 yields a 30-second TimeSpan.
 */
using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.BackgroundServices;

public class BlobContainersLoggingDataCollectorBackgroundService(
	ILogger<DataCollectorBackgroundService<BlobContainersDataCollector, LogUnionType, AgentSettingsModel>> logger,
	IOptionsMonitor<AgentSettingsModel> optionsMonitor,
	BlobContainersDataCollector sourceService,
	ChannelWriter<LogUnionType> channelWriter)
	: DataCollectorBackgroundService<BlobContainersDataCollector, LogUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
	/// <summary>
	///   Gets the interval at which the service should collect and transfer data items.
	/// </summary>
	protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
}
