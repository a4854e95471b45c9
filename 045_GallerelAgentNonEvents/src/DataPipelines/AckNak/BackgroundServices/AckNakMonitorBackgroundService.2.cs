using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.BackgroundServices;

/// <summary>
/// The Acknowledgement/Negative Acknowledgement monitor's background service, per ADR-025.
/// Collects at the configured interval, never more often than once a minute.
/// </summary>
public sealed class AckNakMonitorBackgroundService(
	ILogger<AckNakMonitorBackgroundService> logger,
	IOptionsMonitor<AgentSettingsModel> optionsMonitor,
	AckNakMonitorDataCollector dataCollector,
	ChannelWriter<MonitorUnionType> channelWriter) : DataCollectorBackgroundService<AckNakMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
	/// <summary>
	/// Intervals below 60 seconds, including zero or negative ones, are raised to 60. For example,
	/// 30 gives 60 seconds and 300 gives 300.
	/// </summary>
	protected override TimeSpan GetInterval(AgentSettingsModel settings) => TimeSpan.FromSeconds(Math.Max(60, settings.Monitoring.IntervalInSeconds));
}
