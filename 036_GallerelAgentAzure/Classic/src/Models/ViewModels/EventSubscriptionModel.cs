using Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Gallerel.Libraries.Common.Generic;

using System;
using System.Linq;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Models an Azure Event Subscription.
	/// </summary>
	public class EventSubscriptionModel
    {
        private readonly EventSubscription eventSubscription;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EventSubscriptionModel"/> class.
        /// </summary>
        /// <param name="eventSubscription">The event subscription.</param>
        public EventSubscriptionModel(EventSubscription eventSubscription)
        {
            // The subscription is kept and read on demand. Properties and Filter must be non-null
            // for most members below.
            this.eventSubscription = eventSubscription;
        }
        
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => eventSubscription.Name;

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <value>
        /// The endpoint.
        /// </value>
        public string Endpoint => eventSubscription.Properties.Destination != null ? eventSubscription.Properties.Destination.EndpointType : string.Empty;

        /// <summary>
        /// Gets the prefix filter.
        /// </summary>
        /// <value>
        /// The prefix filter.
        /// </value>
        public string PrefixFilter => this.eventSubscription.Properties.Filter.SubjectBeginsWith;

        /// <summary>
        /// Gets the suffix filter.
        /// </summary>
        /// <value>
        /// The suffix filter.
        /// </value>
        public string SuffixFilter => this.eventSubscription.Properties.Filter.SubjectEndsWith;

        /// <summary>
        /// Gets a value indicating whether [event filternabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [event filternabled]; otherwise, <c>false</c>.
        /// </value>
        public bool EventFilternabled
        {
            get
            {
                // Filtering counts as disabled only when both prefix and suffix are empty. If
                // either is set, the result is true.
                if ((string.IsNullOrEmpty(this.PrefixFilter)) && (string.IsNullOrEmpty(this.SuffixFilter)))
                {
                    return false;
                }

                return (!string.IsNullOrEmpty(this.PrefixFilter)) || (!string.IsNullOrEmpty(this.SuffixFilter)) || (!string.IsNullOrEmpty(this.eventSubscription.Properties.Filter.IsSubjectCaseSensitive));
            }
        }

        /// <summary>
        /// Gets the is event filternabled.
        /// </summary>
        /// <value>
        /// The is event filternabled.
        /// </value>
        public string IsEventFilternabled
        {
            get
            {
                if (!this.EventFilternabled)
                {
                    // A single space is the unchecked token; "Checked" is inserted into the markup
                    // as the checkbox attribute.
                    return " ";
                }

                return "Checked";
            }
        }

        /// <summary>
        /// Gets a value indicating whether [event filter is subject case sensitive].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [event filter is subject case sensitive]; otherwise, <c>false</c>.
        /// </value>
        public bool EventFilterIsSubjectCaseSensitive
        {
            get
            {
                var result = false;

                // Case sensitivity is reported only when the filter counts as enabled.
                if (this.EventFilternabled)
                {
                    // TryParse leaves false for null or unparseable text and ignores case, so
                    // "True" and "true" both count.
                    bool.TryParse(this.eventSubscription.Properties.Filter.IsSubjectCaseSensitive, out result);
                    return result;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the is event filter is subject case sensitive.
        /// </summary>
        /// <value>
        /// The is event filter is subject case sensitive.
        /// </value>
        public string IsEventFilterIsSubjectCaseSensitive
        {
            get
            {
                if (!this.EventFilterIsSubjectCaseSensitive)
                {
                    return " ";
                }

                return "Checked";
            }
        }

        /// <summary>
        /// Gets the event types.
        /// </summary>
        /// <value>
        /// The event types.
        /// </value>
        public string EventTypes
        {
            get
            {
                // Two or more types are joined with commas and no spaces; for example, A, B and C
                // become "A,B,C".
                if (this.eventSubscription?.Properties?.Filter?.IncludedEventTypes != null && this.eventSubscription?.Properties?.Filter?.IncludedEventTypes.Count > 1)
                {
                    return this.eventSubscription.Properties.Filter.IncludedEventTypes.Aggregate((a, b) => a + "," + b);
                }
                else if (this.eventSubscription?.Properties?.Filter?.IncludedEventTypes != null && this.eventSubscription?.Properties?.Filter?.IncludedEventTypes.Count == 1)
                {
                    // A single type is returned unchanged. A null or empty list yields an empty
                    // string.
                    return this.eventSubscription.Properties.Filter.IncludedEventTypes[0];
                }
                
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [event dead letter enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [event dead letter enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool EventDeadLetterEnabled => this.eventSubscription.Properties.DeadLetterDestination != null;

        /// <summary>
        /// Gets the is event dead letter checked.
        /// </summary>
        /// <value>
        /// The is event dead letter checked.
        /// </value>
        public string IsEventDeadLetterChecked
        {
            get
            {
                if (!this.EventDeadLetterEnabled)
                {
                    return " ";
                }

                return "Checked";
            }
        }

        /// <summary>
        /// Gets the type of the event dead letter endpoint.
        /// </summary>
        /// <value>
        /// The type of the event dead letter endpoint.
        /// </value>
        public string EventDeadLetterEndpointType
        {
            get
            {
                if (!this.EventDeadLetterEnabled)
                {
                    return string.Empty;
                }

                return this.eventSubscription.Properties.DeadLetterDestination.EndpointType;
            }
        }

        /// <summary>
        /// Gets the name of the event dead letter container.
        /// </summary>
        /// <value>
        /// The name of the event dead letter container.
        /// </value>
        public string EventDeadLetterContainerName
        {
            get
            {
                if (!this.EventDeadLetterEnabled)
                {
                    return string.Empty;
                }

                // DeadLetterDestination.Properties must be non-null once a destination exists.
                return this.eventSubscription.Properties.DeadLetterDestination.Properties.BlobContainerName;
            }
        }

        /// <summary>
        /// Gets the event dead letter container resource identifier.
        /// </summary>
        /// <value>
        /// The event dead letter container resource identifier.
        /// </value>
        public string EventDeadLetterContainerResourceId
        {
            get
            {
                if (!this.EventDeadLetterEnabled)
                {
                    return string.Empty;
                }

                return this.eventSubscription.Properties.DeadLetterDestination.Properties.ResourceId;
            }
        }

        /// <summary>
        /// Gets the maximum event delivery attempts.
        /// </summary>
        /// <value>
        /// The maximum event delivery attempts.
        /// </value>
        public int MaxEventDeliveryAttempts => this.eventSubscription.Properties.RetryPolicy.MaxDeliveryAttempts;

        /// <summary>
        /// Gets the event time to live.
        /// </summary>
        /// <value>
        /// The event time to live.
        /// </value>
        public string EventTimeToLive => TimeSpan.FromMinutes(this.eventSubscription.Properties.RetryPolicy.EventTimeToLiveInMinutes).ToReadableString();
    }
}
