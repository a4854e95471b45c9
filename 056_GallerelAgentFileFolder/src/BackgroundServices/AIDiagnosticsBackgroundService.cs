/*
 * Periodic AI diagnostics collection built on the library's generic data collector base class. The
 * constructor only hands the logger, options monitor, collector and channel writer to the base
 * class, and this subclass supplies just the wait interval. The logger is typed with the base
 * class, so log entries carry the base's category name.
 */
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.FileFolder.DataPipelines;
using Gallerel.Agent.FileFolder.Settings;

using Microsoft.Extensions.Options;

using System.Threading.Channels;

namespace Gallerel.Agent.FileFolder.BackgroundServices;

/// <summary>
/// Background service for AI Diagnostics monitoring.
/// Periodically collects diagnostic data from Ollama and OpenAI providers.
/// </summary>
public class AIDiagnosticsBackgroundService(
	ILogger<Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
	IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
	AiDiagnosticsMonitoringDataCollector sourceService,
	ChannelWriter<MonitorUnionType> channelWriter)
		: Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(
			logger,
			optionsMonitor,
			sourceService,
			channelWriter)
{
	/// <inheritdoc />
	protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
	{
		// Seconds come from the settings instance the base passes in; for example, 30 yields a
		// 30-second TimeSpan.
		return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
	}
}
