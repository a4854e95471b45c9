/*
 * Per-source error handling contract: each implementation names its SourceType and asynchronously
 * handles a LogUnionType message with its error text.
 */
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.DataPipelines;

namespace Gallerel.Agent.PickupService.Abstractions;

public interface IErrorHandler
{
	/// <summary>
	///   KeyedService identifier (e.g., SourceType.Amqp, SourceType.File)
	/// </summary>
	SourceType HandledType { get; }

	Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token);
}
