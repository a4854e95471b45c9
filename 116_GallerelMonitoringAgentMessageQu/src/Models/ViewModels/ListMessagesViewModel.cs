using System.Collections.Generic;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class ListMessagesViewModel.
    /// Implements the <see cref="Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels.ListMessagesViewModel" />
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels.ListMessagesViewModel" />
    public class ListMessagesViewModel : Base.Models.ViewModels.ListMessagesViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListMessagesViewModel"/> class.
        /// </summary>
        public ListMessagesViewModel()
        {
            // Starts non-null so views can enumerate Messages without a null check.
            this.Messages = new List<ListQueueMessagesRowViewModel>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [dead lettering on message expiration].
        /// </summary>
        /// <value><c>true</c> if [dead lettering on message expiration]; otherwise, <c>false</c>.</value>
        public bool DeadLetteringOnMessageExpiration { get; set; }

        /// <summary>
        /// Gets the dead lettering on message expiration icon.
        /// </summary>
        /// <value>The dead lettering on message expiration icon.</value>
        public string DeadLetteringOnMessageExpirationIcon => Extensions.Extensions.DeadLetteringOnMessageExpirationIcon(this.DeadLetteringOnMessageExpiration);

        /// <summary>
        /// Gets the dead lettering on message expiration status title.
        /// </summary>
        /// <value>The dead lettering on message expiration status title.</value>
        public string DeadLetteringOnMessageExpirationStatusTitle => Extensions.Extensions.DeadLetteringOnMessageExpirationStatusTitle(this.DeadLetteringOnMessageExpiration);

        /// <summary>
        /// Gets the dead lettering on message expiration title.
        /// </summary>
        /// <value>The dead lettering on message expiration title.</value>
        public string DeadLetteringOnMessageExpirationTitle => Extensions.Extensions.DeadLetteringOnMessageExpirationTitle(this.DeadLetteringOnMessageExpiration);

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public List<ListQueueMessagesRowViewModel> Messages { get; set; }

        /// <summary>
        /// Gets a value indicating whether [queue messages exists].
        /// </summary>
        /// <value><c>true</c> if [queue messages exists]; otherwise, <c>false</c>.</value>
        public bool QueueMessagesExists => this.Messages is {Count: > 0};

        /// <summary>
        /// Gets or sets the name of the resource group.
        /// </summary>
        /// <value>The name of the resource group.</value>
        public string ResourceGroupName { get; set; }

        /// <summary>
        /// Gets or sets the subscription id.
        /// </summary>
        /// <value>The subscription id.</value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the subscription.
        /// </summary>
        /// <value>The name of the subscription.</value>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>The tenant id.</value>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the link to azure portal.
        /// </summary>
        /// <value>The link to azure portal.</value>
        public string LinkToAzurePortal { get; set; }

        /// <summary>
        /// Gets or sets the link to azure portal.
        /// </summary>
        /// <value>The link to azure portal.</value>
        public string TopicLinkToAzurePortal { get; set; }

        /// <summary>
        /// Gets or sets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public string TopicStatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>The name of the queue.</value>
        public string TopicName { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public string StatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public string TopicStatus { get; set; }

        /// <summary>
        /// Gets or sets the default message time to live.
        /// </summary>
        /// <value>The default message time to live.</value>
        public string DefaultMessageTimeToLive { get; set; }

        /// <summary>
        /// Gets a value indicating whether [forward to exists].
        /// </summary>
        /// <value><c>true</c> if [forward to exists]; otherwise, <c>false</c>.</value>
        public bool ForwardToExists => !string.IsNullOrWhiteSpace(this.ForwardTo);

        /// <summary>
        /// Gets a value indicating whether [forward to dlq exists].
        /// </summary>
        /// <value><c>true</c> if [forward to dlq exists]; otherwise, <c>false</c>.</value>
        public bool ForwardToDLQExists => !string.IsNullOrWhiteSpace(this.ForwardDeadLetteredMessagesTo);
    }
}
