namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

/// <summary>
/// Represents MSMQ computer configuration parameters collected from Windows Registry.
/// These are the actual settings configured on the computer in MSMQ service.
/// </summary>
public class MsmqMachineProperties
{
    /// <summary>
    /// Maximum size (in KB) for the computer quota.
    /// Nullable to distinguish between:
    /// - null: Computer quota data not available (Windows doesn't store this)
    /// - 0: Computer has unlimited quota
    /// - >0: Computer has specific quota limit in KB
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\MachineQuota.
    /// </summary>
    public long? MachineQuota { get; set; }

    /// <summary>
    /// Maximum size (in KB) for the computer journal quota.
    /// Nullable to distinguish between "not available" and "unlimited (0)".
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\MachineJournalQuota.
    /// </summary>
    public long? MachineJournalQuota { get; set; }

    /// <summary>
    /// Path to the storage folder for journal messages.
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\Journal_Directory.
    /// </summary>
    public string? StoreJournalPath { get; set; }

    /// <summary>
    /// Path to the log storage folder for messaging operations.
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\Storage_Path.
    /// </summary>
    public string? StoreLogPath { get; set; }

    /// <summary>
    /// Path to the storage folder for message logs used by transactional queues.
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\Storage_XPath.
    /// </summary>
    public string? StoreXactLogPath { get; set; }

    /// <summary>
    /// Indicates whether Microsoft message queuing installation is hardened (Hardened_MSMQ).
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\Hardened_MSMQ.
    /// </summary>
    public bool? Hardened_MSMQ { get; set; }

    /// <summary>
    /// Indicates whether reception of network packets from old Windows 95/NT 4.0
    /// systems is prevented (DenyOldRemoteRead).
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\DenyOldRemoteRead.
    /// </summary>
    public bool? DenyOldRemoteRead { get; set; }

    /// <summary>
    /// Indicates whether MSMQ must authenticate each network request (AllowNonauthenticatedRpc).
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\AllowNonauthenticatedRpc.
    /// </summary>
    public bool? AllowNonauthenticatedRpc { get; set; }

    /// <summary>
    /// Indicates whether dependent client support for message queuing is disabled (MQS_DepClients).
    /// Source: HKLM\SOFTWARE\Microsoft\MSMQ\Setup\MQS_DepClients.
    /// </summary>
    public bool? MQS_DepClients { get; set; }
}
