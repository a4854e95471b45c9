namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Class SpecificTopicSubscription.
    /// Implements the <see cref="SpecificEntity" />
    /// </summary>
    /// <seealso cref="SpecificEntity" />
    public class SpecificTopicSubscription : SpecificEntity
    {
        /// <summary>
        /// Gets or sets a value indicating whether [delete message on resubmit].
        /// </summary>
        /// <value><c>true</c> if [delete message on resubmit]; otherwise, <c>false</c>.</value>
        public bool DeleteMessageOnResubmit { get; set; }

        /// <summary>
        /// Gets or sets the name of the subscription.
        /// </summary>
        /// <value>The name of the subscription.</value>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Gets or sets the name of the topic.
        /// </summary>
        /// <value>The name of the topic.</value>
        public string TopicName { get; set; }
    }
}
