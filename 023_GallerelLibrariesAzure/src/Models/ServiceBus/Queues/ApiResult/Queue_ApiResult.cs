/*
 * Maps one deserialized Service Bus queue entry to a Queue model. It parses the message
 * time-to-live from an ISO 8601 duration string, copies size, count and status fields, and takes
 * the per-kind message counts from countDetails when present.
 */
using System.Xml;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.Queues.ApiResult
{
    public class Queue_ApiResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public QueueProperties_ApiResult properties { get; set; }

        /// <summary>
        /// Returns null when properties is missing. Otherwise identity comes from the entry and
        /// context comes from the caller.
        /// </summary>
        internal Queue ConvertToQueue(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            if(properties != null)
            {
                var returnValue = new Queue()
                {
                    id = id,
                    resourceGroup = resourceGroup,
                    subscriptionId = subscriptionId,
                    subscriptionName = subscriptionName,
                    name = name,
                    MaxSizeInMegaBytes = properties.maxSizeInMegabytes,
                    defaultMessageTimeToLive = XmlConvert.ToTimeSpan(properties.defaultMessageTimeToLive),
                    sizeInBytes = properties.sizeInBytes,
                    messageCount = properties.messageCount,
                    status = properties.status,
                    IsAnonymousAccessible = properties.isAnonymousAccessible,
                    SupportOrdering = properties.supportOrdering,
                };

                // Without countDetails the active, dead-letter, scheduled and transfer counts keep
                // their default values.
                if(properties.countDetails != null)
                {
                    returnValue.activeMessageCount = properties.countDetails.activeMessageCount;
                    returnValue.deadLetterMessageCount = properties.countDetails.deadLetterMessageCount;
                    returnValue.scheduledMessageCount = properties.countDetails.scheduledMessageCount;
                    returnValue.transferMessageCount = properties.countDetails.transferMessageCount;
                    returnValue.transferMessageCount = properties.countDetails.transferMessageCount;
                }

                // Timestamps are set after the initializer but still come straight from
                // properties.
                returnValue.createdAt = properties.createdAt;
                returnValue.updatedAt = properties.updatedAt;
                returnValue.accessedAt = properties.accessedAt;

                return returnValue;
            }

            return null;
        }
    }
}
