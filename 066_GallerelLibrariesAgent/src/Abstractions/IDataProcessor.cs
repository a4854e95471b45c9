namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// IDataProcessor Handles the data.
/// </summary>
public interface IDataProcessor<T, SOURCETYPE>
    where SOURCETYPE: System.Enum
{
    /// <summary>
    /// SOURCETYPE is constrained to System.Enum, so any enum type qualifies.
    /// </summary>
    SOURCETYPE HandledType
    { get; }

    Task ProcessAsync(T message, CancellationToken token);
}
