using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.ServiceBus.Messaging;

using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data;

/// <summary>
/// Information about the Service Bus Message
/// </summary>
public class ServiceBusMessage : QueueMessage
{
    /// <summary>
    /// Gets or sets the CorrelationId for the message
    /// </summary>
    public string CorrelationId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets theSessionId for the message
    /// </summary>
    public string SessionId { get; set; } = string.Empty;


    /// <summary>
    /// Instantiates a new instance of the ServiceBusMessage class
    /// </summary>
    public ServiceBusMessage()
    {
    }


    /// <summary>
    ///     Instantiates a new instance of the ServiceBusMessage class
    /// </summary>
    /// <param name="message">Original message within Service Bus, see. Microsoft.ServiceBus.Messaging.BrokeredMessage</param>
    /// <param name="isDeadLetter">Flag, if it is a Dead Letter message</param>
    public ServiceBusMessage(BrokeredMessage message, bool isDeadLetter)
    {
        SequenceNumber = message.SequenceNumber;
        IsDeadLetterMessage = isDeadLetter;

        // Only a message whose broker state is Scheduled is flagged; active and deferred messages
        // stay false even when a scheduled enqueue time is set.
        IsScheduled = message.State == MessageState.Scheduled;
        ScheduledTimeUtc = message.ScheduledEnqueueTimeUtc;

        MessageId = message.MessageId;

        Label = message.Label;
        Size = message.Size;

        Timestamp = message.EnqueuedTimeUtc;

        ContentType = message.ContentType;
        ExpiresAtUtc = message.ExpiresAtUtc;
        CorrelationId = message.CorrelationId;
        SessionId = message.SessionId;
        ForcePersistence = message.ForcePersistence;
        PartitionKey = message.PartitionKey;
        DeadLetterSource = message.DeadLetterSource;
        // Properties are sorted by key so the displayed order is stable across reads; a null
        // dictionary yields an empty list, never null.
        Properties = MapMessageCustomPropertiesToList(message.Properties)?.OrderBy(i => i.Key).ToList();
        ReplyTo = message.ReplyTo;
        ReplyToSessionId = message.ReplyToSessionId;
        ScheduledEnqueueTimeUtc = message.ScheduledEnqueueTimeUtc;
        TimeToLive = message.TimeToLive;
        ViaPartitionKey = message.ViaPartitionKey;
        To = message.To;

        // Dead-letter fields are set only for dead-letter messages; for other messages they keep
        // whatever the base class defaults them to.
        if (isDeadLetter)
        {
            DeadLetterReason = string.Empty;
            DeadLetterErrorDescription = string.Empty;

            // The reason and description are read from custom properties, so a missing key leaves
            // the field as an empty string rather than null.
            if (message.Properties != null)
            {
                if (message.Properties.ContainsKey("DeadLetterReason"))
                {
                    // Formatting with "{0}" turns any value type into text and turns a null value
                    // into an empty string instead of throwing.
                    DeadLetterReason = string.Format("{0}", message.Properties["DeadLetterReason"]);
                }

                if (message.Properties.ContainsKey("DeadLetterErrorDescription"))
                {
                    DeadLetterErrorDescription = string.Format("{0}", message.Properties["DeadLetterErrorDescription"]);
                }
            }
        }
    }

    public DateTime ExpiresAtUtc { get; set; }

    public bool ForcePersistence { get; set; }

    public string PartitionKey { get; set; }

    public string DeadLetterSource { get; set; }

    public List<ServiceBusMessageProperties>? Properties { get; set; }

    public string ReplyTo { get; set; }

    public string ReplyToSessionId { get; set; }

    public DateTime ScheduledEnqueueTimeUtc { get; set; }

    public TimeSpan TimeToLive { get; set; }

    public string ViaPartitionKey { get; set; }

    public string To { get; set; }

    /// <summary>
    /// Copies every custom property, including the dead-letter entries, into a list of key, value
    /// pairs.
    /// </summary>
    private static List<ServiceBusMessageProperties>? MapMessageCustomPropertiesToList(
        IDictionary<string, object> properties)
    {
        var listItems = new List<ServiceBusMessageProperties>();

        if (properties != null)
        {
            // Get all the message properties including the ones we may not care to look through.
            // Map to ViewModel class.
            foreach (var item in properties)
            {
                listItems.Add(new ServiceBusMessageProperties
                {
                    Key = item.Key,
                    Value = item.Value
                });
            }
        }

        return listItems;
    }
}
