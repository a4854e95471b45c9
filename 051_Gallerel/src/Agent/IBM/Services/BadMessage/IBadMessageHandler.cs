using Gallerel.Agent.IBM.DataPipelines;

namespace Gallerel.Agent.IBM.Services.BadMessage;

/// <summary>
/// Reports a logged message that failed processing.
/// </summary>
public interface IBadMessageHandler
{
    Task HandleAsync(LogUnionType message, string? errorMessage, CancellationToken cancellationToken);
}
