/*
 * Acknowledges a handled message for the single source type named by HandledType.
 */
namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Agent.PickupService.Core.Models;

public interface ILogAcknowledgementHandler
{
    SourceType HandledType { get; }
    Task HandleAckAsync(UnionType message, CancellationToken token);
}
