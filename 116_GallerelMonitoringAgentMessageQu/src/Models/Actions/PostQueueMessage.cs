/*
 * Adds to PostMessage a queue name, a message property list and a RemoveMsgFromDLQ flag, shaped
 * for JSON serialization.
 */
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Actions
{
    using System;

    public class PostQueueMessage : PostMessage
    {
        [JsonProperty("queueName")]
        public String QueueName { get; set; }

        /// <summary>
        /// Unlike its siblings, this has no JsonProperty attribute, so the serializer's default
        /// naming picks its JSON key.
        /// </summary>
        public List<ServiceBusMessageProperties> Properties { get; set; }

        [JsonProperty("removeMsgFromDLQ")]
        public Boolean RemoveMsgFromDLQ { get; set; }
    }
}
