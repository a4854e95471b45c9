/*
 * Handles a failed message of its declared source type, given the error text.
 */
namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Agent.PickupService.Core.Models;

public interface IErrorHandler
{
    SourceType HandledType { get; }
    Task HandleErrorAsync(UnionType message, string error, CancellationToken token);
}
