/*
 * Models the properties of an Event Grid event subscription as Newtonsoft.Json reads them. They
 * cover the topic, delivery schema, labels, an event filter, a retry policy, a destination and a
 * dead-letter destination, and each nested class maps one JSON object. The class also inherits
 * provisioningState from EventGridStatus.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.EventGrids
{
    public class EventSubscriptionProperties : EventGridStatus
    {
        [JsonProperty("topic")]
        public string Topic { get; set; }

        // JSON EventGridEvent
        [JsonProperty("eventDeliverySchema")]
        public string EventDeliverySchema { get; set; }

        /// <summary>
        /// Use to filter on Event Subscription on related Outgoing Service Bus Queue Port.
        /// </summary>
        [JsonProperty("labels")]
        public List<string> Labels { get; set; }

        [JsonProperty("filter")]
        public Filter Filter { get; set; }

        [JsonProperty("retryPolicy")]
        public RetryPolicy RetryPolicy { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so the key is matched by the name "Destination".
        /// Newtonsoft.Json ignores case when reading and writes the key back as "Destination".
        /// </summary>
        public AzureFunctionEventSubscriptionDestination Destination { get; set; }

        [JsonProperty("deadLetterDestination")]
        public StorageBlobDeadLetterDestination DeadLetterDestination { get; set; }
    }

    #region EventSubscriptionProperties

    #region Filter

    public class Filter
    {
        [JsonProperty("includedEventTypes")]
        public List<string> IncludedEventTypes { get; set; }

        /// <summary>
        /// Held as a string rather than a bool, so callers compare text instead of testing a flag.
        /// </summary>
        [JsonProperty("isSubjectCaseSensitive")]
        public string IsSubjectCaseSensitive { get; set; }

        [JsonProperty("subjectBeginsWith")]
        public string SubjectBeginsWith { get; set; }

        [JsonProperty("subjectEndsWith")]
        public string SubjectEndsWith { get; set; }

        /// <summary>
        /// Each entry tests one event key with an operator against a list of values; an absent key
        /// leaves the list null.
        /// </summary>
        [JsonProperty("advancedFilters")]
        public List<AdvancedFilter> AdvancedFilters { get; set; }
    }

    #endregion Filter

    #region RetryPolicy

    public class RetryPolicy
    {
        /// <summary>
        /// Both ints default to 0 when their keys are missing.
        /// </summary>
        [JsonProperty("maxDeliveryAttempts")]
        public int MaxDeliveryAttempts { get; set; }

        [JsonProperty("eventTimeToLiveInMinutes")]
        public int EventTimeToLiveInMinutes { get; set; }
    }

    #endregion RetryPolicy

    #region Destination

    public class AzureFunctionEventSubscriptionDestination
    {
        [JsonProperty("endpointType")]
        public string EndpointType { get; set; }

        /// <summary>
        /// Like Destination above, this has no attribute and maps by its own name, "Properties".
        /// </summary>
        public DestinationProperties Properties { get; set; }
    }

    public class DestinationProperties
    {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty("maxEventsPerBatch")]
        public int MaxEventsPerBatch { get; set; }

        /// <summary>
        /// Kept as a string, while the batch count above is an int.
        /// </summary>
        [JsonProperty("preferredBatchSizeInKilobytes")]
        public string PreferredBatchSizeInKilobytes { get; set; }
    }

    #endregion Destination

    #region DeadLetterDestination

    /// <summary>
    /// Dead-letter target: an endpoint type plus a nested properties object that names a storage
    /// resource and a blob container. Properties maps by its own name.
    /// </summary>
    public class StorageBlobDeadLetterDestination
    {
        [JsonProperty("endpointType")]
        public string EndpointType { get; set; }

        public DeadLetterDestinationProperties Properties { get; set; }
    }

    public class DeadLetterDestinationProperties
    {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty("blobContainerName")]
        public string BlobContainerName { get; set; }
    }

    #endregion DeadLetterDestination

    #region Other

    public class AdvancedFilter
    {
        [JsonProperty("values")]
        public List<string> Values { get; set; }

        [JsonProperty("operatorType")]
        public string OperatorType { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }
    }

    public class EventSubscriptionStatus
    {
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }
    }

    #endregion Other

    #endregion EventSubscriptionProperties
}
