/*
 * Carries one server's MSMQ computer-level state: whether the service runs, a discovery error, a
 * delete flag, machine and journal quotas in KB, and any public-queue enumeration error. Strings
 * default to empty rather than null, except PublicQueueEnumerationError, where null means no error
 * was recorded. The quotas use null for "not available" and 0 for unlimited, so readers must check
 * for a value before using one.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

/// <summary>
/// Union type for MSMQ computer-level monitoring, combining discovery and service status data collected from a single server.
/// </summary>
public class MsmqComputerMonitoringUnionType
{
    /// <summary>
    /// Undocumented flag that starts false; nothing in this type sets it, so its value depends
    /// entirely on the code that fills the object.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Gets or sets the name of the computer (e.g., server name or IP).
    /// </summary>
    public string ComputerName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the MSMQ service (MSMQ) is running on the computer.
    /// </summary>
    public bool MsmqServiceRunning { get; set; }

    /// <summary>
    /// Gets or sets the error message if discovery failed.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether to delete the computer from Gallerel.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// Gets or sets MSMQ quota for the entire computer in KB.
    /// Nullable to distinguish between:
    /// - null: Computer quota data not available (Windows doesn't store this)
    /// - 0: Computer has unlimited quota
    /// - >0: Computer has specific quota limit in KB
    /// Note: Windows computer quota is metadata only - not enforced by MSMQ.
    /// </summary>
    public long? MachineQuota { get; set; }

    /// <summary>
    /// Gets or sets journal quota for the entire computer in KB.
    /// Nullable to distinguish between "not available" and "unlimited (0)".
    /// Windows does not store this - metadata only, not enforced.
    /// </summary>
    public long? MachineJournalQuota { get; set; }

    /// <summary>
    /// Gets or sets the error message if enumeration of public queues failed.
    /// </summary>
    public string? PublicQueueEnumerationError { get; set; }
}
