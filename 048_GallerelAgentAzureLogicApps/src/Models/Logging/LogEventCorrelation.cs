/*
 * Gives one logging scope a fixed set of four correlation ids and a counter that numbers the
 * events of that scope. Each id is drawn once from SequentialGuid.NewSequentialGuid in the
 * constructor and is never reassigned.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Logging;

/// <summary>
/// Represents the LogEventCorrelation.
/// </summary>
public class LogEventCorrelation
{
    /// <summary>
    /// Gets the local interchange id.
    /// </summary>
    public Guid LocalInterchangeId { get; }

    /// <summary>
    /// Gets the run service instance activity id.
    /// </summary>
    public Guid RunServiceInstanceActivityId { get; }

    /// <summary>
    /// Gets the trigger service instance activity id.
    /// </summary>
    public Guid TriggerServiceInstanceActivityId { get; }

    /// <summary>
    /// Gets the action service instance activity id.
    /// </summary>
    public SequentialGuid ActionServiceInstanceActivityId { get; }

    private long serviceInstanceSequenceNumber = 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogEventCorrelation"/> class.
    /// </summary>
    public LogEventCorrelation()
    {
        LocalInterchangeId = SequentialGuid.NewSequentialGuid();
        RunServiceInstanceActivityId = SequentialGuid.NewSequentialGuid();
        TriggerServiceInstanceActivityId = SequentialGuid.NewSequentialGuid();
        ActionServiceInstanceActivityId = SequentialGuid.NewSequentialGuid();
    }

    public long GetNextSequenceNumber()
    {
        // The pre-increment from the starting value of 0 makes the first call return 1, then 2, 3
        // and so on.
        return ++serviceInstanceSequenceNumber;
    }

    internal void ResetSequenceNumber()
    {
        // After a reset the next GetNextSequenceNumber call returns 1 again, while the four ids
        // keep their values.
        this.serviceInstanceSequenceNumber = 0;
    }
}
