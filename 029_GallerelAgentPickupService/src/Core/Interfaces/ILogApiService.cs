namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Contracts.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Abstracts the HTTP interaction with the Gallerel LogAPI.
/// </summary>
public interface ILogApiService
{
    /// <summary>
    /// Takes a bare URL, so liveness can be checked without a full LogApi config.
    /// </summary>
    Task<bool> IsLogApiAliveAsync(string logApiUrl);
    Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, LogApi logApi, CancellationToken ct);
}
