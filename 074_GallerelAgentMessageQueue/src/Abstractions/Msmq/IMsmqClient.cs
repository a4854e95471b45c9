/*
 * Abstraction over one opened MSMQ queue built on the MsmqLibrary messaging types: peeking,
 * enumerating, counting, sending, receiving by id and purging messages, plus read-only queue
 * properties. It extends IDisposable, so whoever obtains an instance must dispose it.
 */
using System;
using Gallerel.Agent.MessageQueue.Models;
using MsmqMessaging = Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

namespace Gallerel.Agent.MessageQueue.Abstractions.Msmq
{
    public interface IMsmqClient : IDisposable
    {
        MsmqMessaging.MessagePropertyFilter MessageReadPropertyFilter { get; }

        MsmqMessaging.MessageEnumerator GetMessageEnumerator2();

        int CountMessages();

        MsmqMessaging.Message Peek(TimeSpan timeout);

        void Send(MsmqMessaging.Message message);

        /// <summary>
        /// Sends the message as part of a transaction the caller creates and completes.
        /// </summary>
        void Send(MsmqMessaging.Message message, MsmqMessaging.MessageQueueTransaction transaction);

        void Purge();

        /// <summary>
        /// Two ReceiveById overloads: this one bounds the wait with a timeout, the next one takes a
        /// transaction type instead.
        /// </summary>
        MsmqMessaging.Message ReceiveById(string id, TimeSpan timeout);

        MsmqMessaging.Message ReceiveById(string id, MsmqMessaging.MessageQueueTransactionType transactionType);

        bool Transactional { get; }
        bool UseJournalQueue { get; }
        long MaximumQueueSize { get; }
        long MaximumJournalSize { get; }

        MsmqMessaging.QueueAccessMode AccessMode { get; }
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

        MsmqMessaging.EncryptionRequired EncryptionRequired { get; }

        string Label { get; }
        /// <summary>
        /// Formatter is the only writable member of the interface.
        /// </summary>
        MsmqMessaging.IMessageFormatter Formatter { get; set; }
    }
}
