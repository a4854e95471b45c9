/*
 * Copies the identifying fields and body text of a received Service Bus message into a plain
 * object for error reporting. If the body cannot be read, a dedicated exception is thrown.
 */
using System;
using Azure.Messaging.ServiceBus;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Understanding the ServiceBusReceivedMessage in the context of an error.
/// </summary>
public class ServiceBusReceivedMessageDao
{
    public DateTimeOffset EnqueuedTime { get; set; }

    public long SequenceNumber { get; set; }

    public string MessageId { get; set; }

    public int DeliveryCount { get; set; }

    public string Body { get; set; }

    public ServiceBusReceivedMessageDao(){}

    public ServiceBusReceivedMessageDao(ServiceBusReceivedMessage message)
    {
        if (message == null)
        {
            // A null message returns early and leaves every property at its default, the same as
            // the parameterless constructor.
            return;
        }

        EnqueuedTime = message.EnqueuedTime;
        SequenceNumber = message.SequenceNumber;
        MessageId = message.MessageId;
        DeliveryCount = message.DeliveryCount;  

        try
        {
            // BinaryData.ToString decodes the body bytes as UTF-8 text. Any failure is rethrown
            // with the original as the inner exception.
            Body = message.Body?.ToString();
        }
        catch (Exception e)
        {
            throw new ServiceBusReceivedMessageBodyException("Failed to read the message body.", e);
        }
    }
}


[Serializable]
internal class ServiceBusReceivedMessageBodyException : Exception
{
    public ServiceBusReceivedMessageBodyException()
    {
    }

    public ServiceBusReceivedMessageBodyException(string message) : base(message)
    {
    }

    public ServiceBusReceivedMessageBodyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
