/*
 * Tells the monitoring service, in a single request, that a monitoring agent registration changed,
 * and never lets a failure reach the caller. The service's address comes from the product
 * artifacts system parameter. The call first checks that the service answers, then posts the agent
 * id to the SyncMonitorAgent action. Every failure path, whether the service is unavailable,
 * rejects the request or throws, ends in a warning log and a normal return, leaving the change to
 * the next poll.
 */
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;

namespace Gallerel.WebAPICore.Services;

/// <summary>
///  Best-effort, single-request "As soon as possible" hook for Monitoring Agent registration changes.
///  Implements <see cref="IMonitorAgentSyncNotifier"/>.
/// </summary>
public sealed class MonitorAgentSyncNotifier : IMonitorAgentSyncNotifier
{
	private readonly ILogger<MonitorAgentSyncNotifier> _logger;
	private readonly IHttpClientFactory _httpClientFactory;
	private readonly SystemParameterManager _systemParameterManager;

	public MonitorAgentSyncNotifier(ILogger<MonitorAgentSyncNotifier> logger, IHttpClientFactory httpClientFactory, SystemParameterManager systemParameterManager)
	{
		_logger = logger;
		_httpClientFactory = httpClientFactory;
		_systemParameterManager = systemParameterManager;
	}

	public async Task TrySyncAsync(int monitorAgentId, CancellationToken cancellationToken)
	{

		try
		{
			// The token is checked once here; a cancelled call does nothing and logs nothing.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			var productArtifactsPath = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
			var artifact = productArtifactsPath.Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

			var apiConnectionMonitoring = new ApiConnectionManagerCore(_httpClientFactory, artifact)
			{
				Timeout = 10 // the sync should answer quickly
			};

			// Checking liveness first means an unreachable service costs one warning and no post.
			if (!await apiConnectionMonitoring.IsAlive())
			{
				_logger.LogWarning("The Monitoring Service is not available; skipped the post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId}. It will be picked up by the next poll.", monitorAgentId);

				return;
			}

			var response = await apiConnectionMonitoring.PostAction("SyncMonitorAgent", new { monitorAgentId });


			// Both a transport exception and any status of 400 or above count as rejection; for
			// example a 404 is logged, while a 3xx answer passes silently.
			if (response.Exception != null || (int)response.StatusCode >= 400)
			{
				_logger.LogWarning(response.Exception,
					"The post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId} was rejected (HTTP {MonitorAgentSyncNotifier_StatusCode}). It will be picked up by the next poll.",
					monitorAgentId, (int)response.StatusCode);
			}

		}
		catch (Exception ex)
		{
			// Catches everything, including errors while reading the artifacts parameter, so the
			// method always completes normally.
			_logger.LogWarning(ex, "Best-effort post-registration sync of Monitoring Agent {MonitorAgentSyncNotifier_MonitorAgentId} failed: {MonitorAgentSyncNotifier_ErrorMessage}. It will be picked up by the next poll.", monitorAgentId, ex.Message);
		}
	}
}
