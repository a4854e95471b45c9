using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService.Abstractions;

/// <summary>
/// Callers should expect one receipt per event, with conflicts reported per event and not thrown.
/// </summary>
public interface ILogDatabaseService
{
	/// <summary>
	///   INSERT all the passed-in log events as a batch,
	///   handling conflicts and returning per-event processing status
	/// </summary>
	Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, string connectionString, CancellationToken token);
}
