using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.Logging;

/// <summary>
/// Class used to hold ActivityId GUIDs to correlate all  LogWrite calls into a 
/// full Service Instance.
/// </summary>
public class LogEventCorrelation
{
    /// <summary>
    /// ActivityId or EventTraceActivity (ETW) for an Event Hub call processing 
    /// a Workflow Event.
    /// </summary>
    public Guid LocalInterchangeId { get; }

    /// <summary>
    /// The Workflow Service Instance Id (Activity Id) for the Workflow Invoke as the Top level Service Instance.
    /// </summary>
    public Guid RunServiceInstanceActivityId { get; }

    /// <summary>
    /// ActivityId for Trigger Execution
    /// </summary>
    public Guid TriggerServiceInstanceActivityId { get; }

    /// <summary>
    /// ActivityId for Action Execution
    /// </summary>
    public SequentialGuid ActionServiceInstanceActivityId { get; }
    
    /// <summary>
    /// Starts at 0, so the first call to GetNextSequenceNumber returns 1.
    /// </summary>
    private long serviceInstanceSequenceNumber = 0;

    /// <summary>
    /// All four IDs are generated once per instance. One correlation object therefore ties together
    /// every log write of a single run.
    /// </summary>
    public LogEventCorrelation()
    {
        LocalInterchangeId = (Guid)SequentialGuid.NewSequentialGuid();
        RunServiceInstanceActivityId = (Guid)SequentialGuid.NewSequentialGuid();
        TriggerServiceInstanceActivityId = (Guid)SequentialGuid.NewSequentialGuid();
        // This ID is kept as a SequentialGuid while the other three are cast to Guid.
        ActionServiceInstanceActivityId = SequentialGuid.NewSequentialGuid();
    }

    /// <summary>
    /// GetNextSequenceNumber
    /// </summary>
    /// <returns>UniqueSequenceNumber as long</returns>
    public long GetNextSequenceNumber()
    {
        // Plain increment with no locking. After 3 calls the counter is 3.
        serviceInstanceSequenceNumber = serviceInstanceSequenceNumber + 1;

        return serviceInstanceSequenceNumber;
    }

    /// <summary>
    /// Used when the same Action instance ID shows up after an iteration rollover "2,000 requests per iteration". Mostly for triggers.
    /// </summary>
    internal void ResetSequenceNumber()
    {
        // After a reset the next number handed out is 1 again.
        serviceInstanceSequenceNumber = 0;
    }
}
