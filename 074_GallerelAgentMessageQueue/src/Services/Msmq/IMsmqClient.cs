namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using System;

/// <summary>
/// Defines operations for reading and writing MSMQ messages.
/// </summary>
public interface IMsmqClient : IDisposable
{
    /// <summary>
    /// Controls which message properties are read when messages are peeked or received.
    /// </summary>
    MessagePropertyFilter MessageReadPropertyFilter { get; }

    /// <summary>
    /// Enumerates messages without removing them from the queue.
    /// </summary>
    MessageEnumerator GetMessageEnumerator2();

    int CountMessages();

    /// <summary>
    /// Peeks at the next message, waiting up to the specified timeout.
    /// </summary>
    /// <param name="timeout">The timeout.</param>
    Message Peek(TimeSpan timeout);

    /// <summary>
    /// Sends the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Send(Message message);

    /// <summary>
    /// Sends the specified message within the given transaction.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="transaction">The transaction.</param>
    void Send(Message message, MessageQueueTransaction transaction);

    /// <summary>
    /// Removes all messages from the queue.
    /// </summary>
    void Purge();

    /// <summary>
    /// Removes only the message with the given id, waiting up to the timeout.
    /// </summary>
    Message ReceiveById(string id, TimeSpan timeout);

    /// <summary>
    /// Tells the caller whether sends must use the overload that takes a transaction.
    /// </summary>
    bool Transactional { get; }
    bool UseJournalQueue { get; }

    long MaximumQueueSize { get; }
    long MaximumJournalSize { get; }

    QueueAccessMode AccessMode { get; }

    bool CanRead { get; }
    bool CanWrite { get; }

    bool Authenticate { get; }

    int BasePriority { get; }

    Guid Category { get; }

    DateTime CreateTime { get; }
    DateTime LastModifyTime { get; }

    string MulticastAddress { get; }

    string QueueName { get; }
    string FormatName { get; }
    string Path { get; }

    Guid Id { get; }
    EncryptionRequired EncryptionRequired { get; }
    string Label { get; }
    /// <summary>
    /// Settable so that callers can change how message bodies are serialized before sending or
    /// reading.
    /// </summary>
    IMessageFormatter Formatter { get; set; }
}
