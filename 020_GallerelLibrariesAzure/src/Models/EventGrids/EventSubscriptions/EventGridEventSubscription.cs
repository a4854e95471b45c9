/*
 * Binds the parts of an Event Grid event subscription: the subject and event type Filter with its
 * AdvancedFilter list, the RetryPolicy, an Azure Function destination, a storage blob dead-letter
 * destination and the provisioning status. Each destination pairs an endpointType string with a
 * Properties object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    public class Filter
    {
        [JsonProperty("includedEventTypes")]
        public List<string> IncludedEventTypes { get; set; }

        /// <summary>
        /// Typed as string, not bool, so callers compare text instead of testing a flag.
        /// </summary>
        [JsonProperty("isSubjectCaseSensitive")]
        public string IsSubjectCaseSensitive { get; set; }

        [JsonProperty("subjectBeginsWith")]
        public string SubjectBeginsWith { get; set; }

        [JsonProperty("subjectEndsWith")]
        public string SubjectEndsWith { get; set; }

        [JsonProperty("advancedFilters")]
        public List<AdvancedFilter> AdvancedFilters { get; set; }
    }

    public class RetryPolicy
    {
        /// <summary>
        /// Both limits are non-nullable ints, so missing values read as 0.
        /// </summary>
        [JsonProperty("maxDeliveryAttempts")]
        public int MaxDeliveryAttempts { get; set; }

        [JsonProperty("eventTimeToLiveInMinutes")]
        public int EventTimeToLiveInMinutes { get; set; }
    }

    public class AzureFunctionEventSubscriptionDestination
    {
        [JsonProperty("endpointType")]
        public string EndpointType { get; set; }

        /// <summary>
        /// No JsonProperty here, so this member is named Properties with a capital P when
        /// serialized, while its siblings use camel-case keys.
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
        /// Kept as a string, while MaxEventsPerBatch is an int whose missing value reads as 0.
        /// </summary>
        [JsonProperty("preferredBatchSizeInKilobytes")]
        public string PreferredBatchSizeInKilobytes { get; set; }
    }

    public class StorageBlobDeadLetterDestination
    {
        [JsonProperty("endpointType")]
        public string EndpointType { get; set; }

        /// <summary>
        /// Same as the function destination: Properties has no JsonProperty and is named as
        /// written.
        /// </summary>
        public DeadLetterDestinationProperties Properties { get; set; }
    }

    public class DeadLetterDestinationProperties
    {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty("blobContainerName")]
        public string BlobContainerName { get; set; }
    }
    
    /// <summary>
    /// Values is a list of strings whatever the OperatorType, so any other value kind must be
    /// converted by the caller.
    /// </summary>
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
}
