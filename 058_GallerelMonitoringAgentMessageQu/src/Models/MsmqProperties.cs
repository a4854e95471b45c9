using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models
{
    /// <summary>
    /// Server-wide queuing settings; the JsonProperty names fix the wire keys, so renaming a C#
    /// property does not change the serialized JSON.
    /// </summary>
    public class MsmqProperties
    {
        /// <summary>
        /// Gets or sets the machine quota.
        /// </summary>
        /// <value>Machine Quota.</value>
        [JsonProperty("machineQuota")]
        public long MachineQuota { get; set; }

        /// <summary>
        /// Gets or sets the machine journal quota.
        /// </summary>
        /// <value>Machine Journal Quota.</value>
        [JsonProperty("machineJournalQuota")]
        public long MachineJournalQuota { get; set; }

        /// <summary>
        /// Gets or sets the store journal path.
        /// </summary>
        /// <value>Store Journal Path.</value>
        [JsonProperty("storeJournalPath")]
        public string StoreJournalPath { get; set; }

        /// <summary>
        /// Gets or sets the store log path.
        /// </summary>
        /// <value>Store Log Path.</value>
        [JsonProperty("storeLogPath")]
        public string StoreLogPath { get; set; }

        /// <summary>
        /// Gets or sets the store transaction log path.
        /// </summary>
        /// <value>Store Transaction Log Path.</value>
        [JsonProperty("storeXactLogPath")]
        public string StoreXactLogPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow non authenticated RPC].
        /// </summary>
        /// <value><c>true</c> if [allow non authenticated RPC]; otherwise, <c>false</c>.</value>
        [JsonProperty("allowNonauthenticatedRpc")]
        public bool AllowNonauthenticatedRpc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [deny old remote read].
        /// </summary>
        /// <value><c>true</c> if [deny old remote read]; otherwise, <c>false</c>.</value>
        [JsonProperty("denyOldRemoteRead")]
        public bool DenyOldRemoteRead { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hardened MSMQ].
        /// </summary>
        /// <value><c>true</c> if [hardened MSMQ]; otherwise, <c>false</c>.</value>
        [JsonProperty("hardened_MSMQ")]
        public bool Hardened_MSMQ { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [MQ server is dependent client].
        /// </summary>
        /// <value><c>true</c> if [mm qs depclients]; otherwise, <c>false</c>.</value>
        [JsonProperty("mQS_DepClients")]
        public bool MQS_DepClients { get; set; }
    }
}
