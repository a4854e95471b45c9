namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Delivers waiting duration statistics signals to the worker that folds them.
/// </summary>
public interface IDurationSignalPump
{
    /// <summary>
    /// Waits until signals are waiting.
    /// </summary>
    /// <param name="cancellationToken">Cancels the wait.</param>
    /// <returns>
    /// <see langword="true"/> when signals are waiting;
    /// <see langword="false"/> when there is nothing more to do.
    /// </returns>
    ValueTask<bool> WaitForSignalsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Folds the gathered signals in as synchronous work.
    /// </summary>
    /// <returns>
    /// The count reported by the pump for the batch.
    /// </returns>
    int Pump();
}
