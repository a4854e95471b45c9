namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IBatchProcessor
/// </summary>
public interface IBatchProcessor<T, SOURCETYPE>
    where SOURCETYPE: System.Enum
{
    /// <summary>
    /// Gets the dataType this processor handles.
    /// </summary>
    SOURCETYPE HandledType { get; }

    /// <summary>
    /// Processes a batch of messages.
    /// </summary>
    /// <param name="batch">An array of messages to process.</param>
    /// <param name="cancellationToken">A cancellation token to observe.</param>
    Task ProcessBatchAsync(IList<T> batch, CancellationToken cancellationToken);
}
