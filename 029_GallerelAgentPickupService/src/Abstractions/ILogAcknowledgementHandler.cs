/*
 * Per-source acknowledgement contract: each implementation names the SourceType it serves and
 * asynchronously acknowledges a LogUnionType message, given a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.DataPipelines;

namespace Gallerel.Agent.PickupService.Abstractions;

public interface ILogAcknowledgementHandler
{
    /// <summary>
    ///   KeyedService identifier (e.g., SourceType.EventHub, SourceType.File)
    /// </summary>
    SourceType HandledType { get; }

    Task HandleAckAsync(LogUnionType message, CancellationToken token);
}
