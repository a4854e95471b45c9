/*
 * Drains one ActiveMQ queue per run through Apache NMS. Pickup opens a single started connection
 * and runs Math.Max(1, ActiveConsumers) Consume tasks on it, then sums their counts. Each task has
 * its own session in individual-acknowledge mode, its own consumer and its own Transferer. A task
 * stops once a Receive waits two seconds without a message. Logged messages are acknowledged,
 * while failed ones are copied to the dead letter queue and then acknowledged.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Each run empties one ActiveMQ queue with ActiveConsumers consumers at once, each on a session of its own. A
    /// message is acknowledged once logged, or once copied to the DeadLetterQueue (the queue's name and .DLQ when none
    /// is set) with the reason in its "PickupService DLQ reason" property; one whose transfer failed is not
    /// acknowledged, so the broker hands it out again, and ends that consumer's run.
    /// </summary>
    public class ActiveMqPickupWorkItem : AsyncBasePickupWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("ActiveMqPickupWorkItem");
        /// <summary>
        /// Each consumer uses this timeout on its own, so each task ends separately once it meets
        /// an empty wait.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(2);

        private readonly ActiveMqConfiguration _configuration;

        internal ActiveMqPickupWorkItem(double interval, string currentUser, ActiveMqConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"ActiveMqPickupWorkItem_[{index}]";
            _configuration = configuration;
        }

        protected override void Run()
        {
            RunPickup(_configuration, $"the ActiveMQ queue '{_configuration.Queue}'", Pickup);
        }

        private int Pickup(Guid job)
        {
            var factory = new ConnectionFactory(new Uri(_configuration.ConnectionString))
            {
                UserName = _configuration.Username,
                Password = _configuration.Password
            };

            using (var connection = factory.CreateConnection())
            {
                // Messages are delivered only on a started connection; without Start, every
                // Receive would time out and each run would log nothing.
                connection.Start();

                // An ActiveConsumers of zero or less still gives one consumer, and 3 gives three
                // tasks that share this connection.
                var consumers = Enumerable.Range(0, Math.Max(1, _configuration.ActiveConsumers))
                    .Select(_ => Task.Run(() => Consume(connection, job)))
                    .ToArray();

                // This blocks until every task has ended. If any task throws, GetResult rethrows
                // the first exception, the other tasks' counts are lost, and RunPickup logs the
                // error; the connection is then disposed.
                return Task.WhenAll(consumers).GetAwaiter().GetResult().Sum();
            }
        }

        private int Consume(IConnection connection, Guid job)
        {
            // A session is made per task because NMS sessions are single-threaded.
            // IndividualAcknowledge lets each message be acknowledged on its own rather than
            // together with every message received before it.
            using (var session = connection.CreateSession(AcknowledgementMode.IndividualAcknowledge))
            using (var consumer = session.CreateConsumer(SessionUtil.GetDestination(session, _configuration.Queue)))
            {
                // The Transferer and its Count belong to this task only, so Pickup adds up the
                // separate totals.
                var transferer = new Transferer(_log, _configuration,
                    id => ((IMessage)id).AcknowledgeAsync().GetAwaiter().GetResult(),
                    (id, reason) => MoveToDeadLetterQueue(session, (IMessage)id, reason));

                IMessage message;
                while ((message = consumer.Receive(ReceiveTimeout)) != null)
                {
                    // An exception from Execute leaves this message unacknowledged and ends only
                    // this task; the other tasks run until their own empty wait.
                    transferer.Execute(message, Text(message), job);
                }

                return transferer.Count;
            }
        }

        private void MoveToDeadLetterQueue(ISession session, IMessage message, string reason)
        {
            // With no dead letter queue set, a Queue of "orders" gives "orders.DLQ".
            var deadLetterQueue = string.IsNullOrWhiteSpace(_configuration.DeadLetterQueue) ? _configuration.Queue + ".DLQ" : _configuration.DeadLetterQueue;
            var destination = SessionUtil.GetDestination(session, deadLetterQueue);
            // The copy is always a text message holding only the body text and the reason, so the
            // original's other properties are dropped.
            var deadLetter = session.CreateTextMessage(Text(message));
            deadLetter.Properties.SetString(Constants.DeadLetterReasonProperty, reason);

            // A producer is created for each failed message and disposed right after its send.
            using (var producer = session.CreateProducer(destination))
                producer.Send(destination, deadLetter);

            // The original is acknowledged only after the send has returned, so a failed send
            // leaves it unacknowledged.
            message.AcknowledgeAsync().GetAwaiter().GetResult();
            _log.Error($"The message {message.NMSMessageId} was not logged to Gallerel and is moved to '{deadLetterQueue}': {reason}");
        }

        private static string Text(IMessage message)
        {
            // Message types other than text and bytes give null, which Execute reports as invalid
            // JSON, so such a message goes to the dead letter queue.
            return message is ITextMessage textMessage ? textMessage.Text
                : message is IBytesMessage bytesMessage ? Encoding.UTF8.GetString(bytesMessage.Content)
                : null;
        }
    }
}
