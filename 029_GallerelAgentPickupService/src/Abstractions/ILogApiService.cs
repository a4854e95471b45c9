using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.Models;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService.Abstractions;

/// <summary>
///   Sends a batch of LogEvent to Gallerel Log API.
/// </summary>
public interface ILogApiService
{
	/// <summary>
	/// Check reachability here before sending a batch to the given URL.
	/// </summary>
	Task<bool> IsLogApiAliveAsync(string logApiUrl);

	/// <summary>
	///   POST the given batch to the LogApi.
	///   Returns one LogReceiptDto for every LogEvent
	///   — those not accepted get a rejectReason populated.
	/// </summary>
	Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, LogApi logApi, CancellationToken ct);
}
