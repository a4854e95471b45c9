namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// View model for listing messages in a Service Bus queue.
/// </summary>
public class ListMessagesViewModel : Gallerel.Agent.MessageQueue.Models.ViewModels.ListMessagesViewModel
{
    /// <summary>
    /// Indicates whether the local timezone is used for display.
    /// </summary>
    public string IgnoreDateTimeLocal { get; set; } = string.Empty;

    /// <summary>
    /// Default constructor to initialize the view model.
    /// </summary>
    public ListMessagesViewModel() : base()
    {
        // This assigns the Messages declared in this class, which hides the base one. Code holding
        // a base-typed reference reads the base property instead.
        Messages = [];
    }

    /// <summary>
    /// The ignore date time UTC.
    /// </summary>
    public DateTimeOffset? IgnoreDateTimeUtc { get; set; }

    /// <summary>
    /// Indicates if the queue is configured to dead letter messages on expiration.
    /// </summary>
    public bool DeadLetteringOnMessageExpiration { get; set; }

    /// <summary>
    /// Icon classes for the dead-letter on message expiration setting.
    /// </summary>
    public string DeadLetteringOnMessageExpirationIcon
    {
        get
        {
            // Without dead-lettering on expiration, expired messages do not reach the dead letter
            // sub queue, so this shows the warning icon and "Possible data loss".
            if (!DeadLetteringOnMessageExpiration)
            {
                return "fa-bell-exclamation text-warning";
            }
            else
            {
                return "fa-check-circle text-success";
            }
        }
    }

    /// <summary>
    /// Status title for dead lettering on message expiration.
    /// </summary>
    public string DeadLetteringOnMessageExpirationStatusTitle
    {
        get
        {
            if (!DeadLetteringOnMessageExpiration)
            {
                return "Possible data loss";
            }
            else
            {
                return "DeadLetteringOnMessageExpiration is true";
            }
        }
    }

    /// <summary>
    /// Tooltip text for the dead-letter on message expiration setting.
    /// </summary>
    public string DeadLetteringOnMessageExpirationTitle
    {
        get
        {
            if (!DeadLetteringOnMessageExpiration)
            {
                return "Undeliverable and expired messages will NOT arrive to the dead letter sub queue";
            }
            else
            {
                return "Undeliverable and expired messages will arrive to the dead letter sub queue";
            }
        }
    }

    /// <summary>
    /// The list of messages to display.
    /// </summary>
    public new List<ListQueueMessagesRowViewModel> Messages { get; set; }

    /// <summary>
    /// Indicates whether queue messages exist.
    /// </summary>
    public new bool QueueMessagesExists
    {
        get
        {
            // This also hides the base member. It counts only this class's Messages, so a null or
            // empty list gives false.
            return Messages is not null && Messages.Count > 0;
        }
    }

    /// <summary>
    /// The resource group name.
    /// </summary>
    public string ResourceGroupName { get; set; }

    /// <summary>
    /// The subscription ID.
    /// </summary>
    public string SubscriptionId { get; set; }

    /// <summary>
    /// The subscription name.
    /// </summary>
    public string SubscriptionName { get; set; }

    /// <summary>
    /// The tenant ID.
    /// </summary>
    public string TenantId { get; set; }

    /// <summary>
    /// The Azure Portal link for the queue.
    /// </summary>
    public string LinkToAzurePortal { get; set; }

    /// <summary>
    /// The Azure Portal link for the topic.
    /// </summary>
    public string TopicLinkToAzurePortal { get; set; }

    /// <summary>
    /// The icon for the topic status.
    /// </summary>
    public string TopicStatusIcon { get; set; }

    /// <summary>
    /// The topic name.
    /// </summary>
    public string TopicName { get; set; }

    /// <summary>
    /// The entity status.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// The icon for the entity status.
    /// </summary>
    public string StatusIcon { get; set; }

    /// <summary>
    /// The topic status.
    /// </summary>
    public string TopicStatus { get; set; }

    /// <summary>
    /// The default time to live for messages on the topic / created messages.
    /// </summary>
    public string DefaultMessageTimeToLive { get; set; }

    /// <summary>
    /// Indicates whether the ForwardTo entity is specified.
    /// </summary>
    public bool ForwardToExists
    {
        get
        {
            // True only when a name is configured; it does not check that the target entity
            // exists. Whitespace counts as not set.
            return !string.IsNullOrWhiteSpace(ForwardTo);
        }
    }

    /// <summary>
    /// Indicates whether the dead letter forward entity is specified.
    /// </summary>
    public bool ForwardToDLQExists
    {
        get
        {
            // The same rule applies to the dead-letter forward target.
            return !string.IsNullOrWhiteSpace(ForwardDeadLetteredMessagesTo);
        }
    }
}
