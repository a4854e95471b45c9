/*
 * Carries the JSON options for acting on a set of messages: plain identifier lists or per-session
 * groups, paging values, an encoding and flags for deleting, dead-lettering, purging by session
 * and using sessions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data
{
    public class ResubmitOptions
    {
        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// Identifiers are long values with no session attached; session-scoped ones go in
        /// WithSessionIdentifiers.
        /// </summary>
        [JsonProperty("identifiers")]
        public List<long> Identifiers { get; set; }

        [JsonProperty("numberOfItems")]
        public int NumberOfItems { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("deadLetterSource")]
        public string DeadLetterSource { get; set; }

        [JsonProperty("tab")]
        public string Tab { get; set; }

        [JsonProperty("deleteMessageOnResubmit")]
        public bool DeleteMessageOnResubmit { get; set; }

        [JsonProperty("sendToDeadLetter")]
        public bool SendToDeadLetter { get; set; }

        [JsonProperty("purgeBySessionID")]
        public bool PurgeBySessionID { get; set; }

        [JsonProperty("useSession")]
        public bool UseSession { get; set; }

        /// <summary>
        /// Each entry pairs one session id with its own identifier list, so identifiers from
        /// several sessions can be sent in one request.
        /// </summary>
        [JsonProperty("withSessionIdentifiers")]
        public List<WithSessionData> WithSessionIdentifiers { get; set; }
    }

    /// <summary>
    /// Groups identifiers under a single session id inside ResubmitOptions.
    /// </summary>
    public class WithSessionData
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("identifiers")]
        public List<long> Identifiers { get; set; }
    }
}
