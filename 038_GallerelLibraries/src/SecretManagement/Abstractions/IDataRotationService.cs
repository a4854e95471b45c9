namespace Gallerel.Libraries.SecretManagement.Abstractions;
/// <summary>
/// Represents a service that rotates data to improve security.
/// </summary>
public interface IDataRotationService
{
    /// <summary>
    /// Rotate the data asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task RotateDataAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Determines whether data rotation is needed asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if data rotation is needed, false otherwise.</returns>
    Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken);
}
