/*
 * Turns a message of its declared source type into a log event paired with a source configuration.
 */
namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Libraries.Contracts.LogRestApi;

public interface ILogProcessor
{
    SourceType HandledType { get; }
    Task<(LogEvent Log, LogSourceConfig Config)> ProcessAsync(UnionType message, CancellationToken token);
}
