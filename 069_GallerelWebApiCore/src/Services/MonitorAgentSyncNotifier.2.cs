using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Artifacts;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Asks the Monitoring Service to sync a freshly-registered Monitoring Agent right away.
/// </summary>
/// <remarks>
/// Best effort: any failure is logged as a warning and never surfaces to the caller;
/// the agent is picked up by the next poll.
/// </remarks>
public sealed class MonitorAgentSyncNotifier : IMonitorAgentSyncNotifier
{
	private readonly ILogger<MonitorAgentSyncNotifier> _logger;
	private readonly IHttpClientFactory _httpClientFactory;
	private readonly SystemParameterManager _systemParameterManager;

	public MonitorAgentSyncNotifier(
		ILogger<MonitorAgentSyncNotifier> logger,
		IHttpClientFactory httpClientFactory,
		SystemParameterManager systemParameterManager)
	{
		_logger = logger;
		_httpClientFactory = httpClientFactory;
		_systemParameterManager = systemParameterManager;
	}

	/// <inheritdoc/>
	public async Task TrySyncAsync(int monitorAgentId, CancellationToken cancellationToken)
	{
		try
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			var monitoringSysParam = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
			var monitoringArtifact = monitoringSysParam.Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

			// A small per-call timeout (10s) so a slow or absent Monitoring Service can't stall
			// the agent's registration round-trip.
			var apiConnectionMonitoring = new ApiConnectionManagerCore(_httpClientFactory, monitoringArtifact)
			{
				Timeout = 10
			};

			var isAlive = await apiConnectionMonitoring.IsAlive();

			if (!isAlive)
			{
				_logger.LogWarning(
					"The Monitoring Service is not available; skipped the post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId}. It will be picked up by the next poll.", monitorAgentId);

				return;
			}

			var response = await apiConnectionMonitoring.PostAction("SyncMonitorAgent", new
			{
				monitoringAgentId = monitorAgentId
			});

			if (response.Exception != null || response.StatusCode >= System.Net.HttpStatusCode.BadRequest)
			{
				_logger.LogWarning(
					response.Exception,
					"The post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId} was rejected (HTTP {MonitorAgentSyncNotifier_StatusCode}). It will be picked up by the next poll.", monitorAgentId, (int)response.StatusCode);
			}
		}
		catch (Exception ex)
		{
			// Benign by design — the agent is picked up by the next poll.
			_logger.LogWarning(
				ex,
				"Best-effort post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId} failed: {MonitorAgentSyncNotifier_ErrorMessage}. It will be picked up by the next poll.", monitorAgentId, ex.Message);
		}
	}
}
