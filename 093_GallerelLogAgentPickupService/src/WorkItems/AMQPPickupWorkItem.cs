/*
 * Drains one AMQP 1.0 queue per run. RunPickup first checks the receiver of the events, then
 * Pickup opens a connection, a session and a receiver link and takes messages until one Receive
 * waits without a result. Each message goes to a Transferer built for that run: its success
 * callback accepts the message, and its failure callback sends a copy to the dead letter queue and
 * then accepts the original. The connection is closed on every path out of Pickup.
 */
using System;
using System.Text;
using Amqp;
using Amqp.Framing;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Each run empties one AMQP 1.0 queue (ConnectionString amqp://host:port or amqps://). A message is accepted
    /// once logged, or once sent on to the DeadLetterQueue (the queue's name and .DLQ when none is set) with the
    /// reason in its "PickupService DLQ reason" application property; one whose transfer failed is released to the
    /// broker and ends the run.
    /// </summary>
    public class AMQPPickupWorkItem : AsyncBasePickupWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("AMQPPickupWorkItem");
        /// <summary>
        /// A wait of this length that brings no message ends the run, so a queue that stays idle
        /// for two seconds counts as empty.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(2);

        private readonly AMQPConfiguration _configuration;

        internal AMQPPickupWorkItem(double interval, string currentUser, AMQPConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"AMQPPickupWorkItem_[{index}]";
            _configuration = configuration;
        }

        protected override void Run()
        {
            RunPickup(_configuration, $"the AMQP queue '{_configuration.Queue}'", Pickup);
        }

        private int Pickup(Guid job)
        {
            var uri = new Uri(_configuration.ConnectionString);
            var secure = uri.Scheme.Equals("amqps", StringComparison.OrdinalIgnoreCase);
            // Credentials go into the address only when a username is set; with no username, both
            // user and password are null.
            var hasUser = !string.IsNullOrEmpty(_configuration.Username);
            var address = new Address(uri.Host, uri.Port > 0 ? uri.Port : secure ? 5671 : 5672,
                hasUser ? _configuration.Username : null, hasUser ? (string)_configuration.Password : null, "/", secure ? "AMQPS" : "AMQP");

            var connection = new Connection(address);
            try
            {
                var session = new Session(connection);
                // The GUID in the link name gives each run a link name of its own.
                var receiver = new ReceiverLink(session, WorkItemName + "-" + Guid.NewGuid().ToString("N"), _configuration.Queue);
                // On failure the copy is sent first and the original is accepted only afterwards;
                // if the send throws, the exception passes up through Execute to the catch below.
                var transferer = new Transferer(_log, _configuration,
                    id => receiver.Accept((Message)id),
                    (id, reason) =>
                    {
                        MoveToDeadLetterQueue(session, (Message)id, reason);
                        receiver.Accept((Message)id);
                    });

                Message message;
                while ((message = receiver.Receive(ReceiveTimeout)) != null)
                {
                    try
                    {
                        // A body that Text turns into null or non-JSON is reported by Execute as
                        // failed, so it goes to the dead letter queue.
                        transferer.Execute(message, Text(message), job);
                    }
                    catch
                    {
                        // Any exception, such as a TransferException from the log database or a
                        // failed dead letter send, releases the message and rethrows, which ends
                        // the loop; RunPickup logs the error.
                        receiver.Release(message);
                        throw;
                    }
                }

                // This counts only the current run, because a new Transferer is made for every
                // run.
                return transferer.Count;
            }
            finally
            {
                connection.Close();
            }
        }

        private void MoveToDeadLetterQueue(Session session, Message message, string reason)
        {
            // With no dead letter queue set, a Queue of "orders" gives "orders.DLQ".
            var deadLetterQueue = string.IsNullOrWhiteSpace(_configuration.DeadLetterQueue) ? _configuration.Queue + ".DLQ" : _configuration.DeadLetterQueue;
            // A new sender link is opened for each failed message and closed in the finally block,
            // even when Send throws.
            var sender = new SenderLink(session, WorkItemName + "-dlq-" + Guid.NewGuid().ToString("N"), deadLetterQueue);
            try
            {
                // The copy carries only the body text and the reason; no other properties of the
                // original are copied.
                var deadLetter = new Message(Text(message)) { ApplicationProperties = new ApplicationProperties() };
                deadLetter.ApplicationProperties[Constants.DeadLetterReasonProperty] = reason;
                sender.Send(deadLetter);
            }
            finally
            {
                sender.Close();
            }

            // This line is reached only after the send succeeded.
            _log.Error($"An AMQP message was not logged to Gallerel and is moved to '{deadLetterQueue}': {reason}");
        }

        private static string Text(Message message)
        {
            // Binary bodies are decoded as UTF-8, any other body uses ToString, and a missing body
            // gives null.
            return message.Body is byte[] bytes ? Encoding.UTF8.GetString(bytes) : message.Body?.ToString();
        }
    }
}
