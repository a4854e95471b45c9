/*
 * Drains one MSMQ private queue into the log pipeline and moves each message it cannot log to a
 * dead-letter queue. Run hands Pickup to the base RunPickup. Pickup starts max(1, ActiveConsumers)
 * tasks running Consume, waits for all of them and returns the sum of their Transferer counts.
 * Each consumer opens its own queue handle and receives until a receive times out. The
 * Transferer's failure callback and any exception thrown while handling a message both end in
 * MoveToDeadLetterQueue.
 */
using System;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Each run empties the private queue Queue on Server (. for this machine) with ActiveConsumers readers at once,
    /// reading each body as a LogEvent (LogEventJsonMessageFormatter). A message that is not logged, for any reason,
    /// goes to the DeadLetterQueue (the queue's name and .DLQ when none is set) with the reason as its label.
    /// </summary>
    public class MsmqPickupWorkItem : AsyncBasePickupWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("MsmqPickupWorkItem");
        /// <summary>
        /// A consumer that waits this long with no message stops, so a run ends about two seconds
        /// after the queue is empty.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(2);

        private readonly MsmqConfiguration _configuration;

        internal MsmqPickupWorkItem(double interval, string currentUser, MsmqConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"MsmqPickupWorkItem_[{index}]";
            _configuration = configuration;
        }

        protected override void Run()
        {
            RunPickup(_configuration, $"the MSMQ queue '{QueuePath(_configuration.Queue)}'", Pickup);
        }

        private string QueuePath(string queue)
        {
            // A blank Server falls back to "." (this machine); for example Queue "logs" with no
            // Server gives FormatName:DIRECT=OS:.\private$\logs.
            var server = string.IsNullOrWhiteSpace(_configuration.Server) ? "." : _configuration.Server;
            return $@"FormatName:DIRECT=OS:{server}\private$\{queue}";
        }

        private int Pickup(Guid job)
        {
            // At least one consumer runs even when ActiveConsumers is zero or negative.
            var consumers = Enumerable.Range(0, Math.Max(1, _configuration.ActiveConsumers))
                .Select(_ => Task.Run(() => Consume(job)))
                .ToArray();

            // Blocks until every consumer has stopped; an exception from any consumer surfaces
            // here instead of a count.
            return Task.WhenAll(consumers).GetAwaiter().GetResult().Sum();
        }

        private int Consume(Guid job)
        {
            using (var queue = new MessageQueue(QueuePath(_configuration.Queue)) { Formatter = new LogEventJsonMessageFormatter() })
            {
                // Receive has already removed the message, so success needs no action; the id
                // handed to the failure callback is the Message passed to Execute.
                var transferer = new Transferer(_log, _configuration, id => { }, (id, reason) => MoveToDeadLetterQueue((Message)id, reason));

                while (true)
                {
                    Message message;
                    try
                    {
                        message = queue.Receive(ReceiveTimeout);
                    }
                    catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                    {
                        // Only a timeout ends the loop; any other queue error leaves Consume and
                        // fails the whole pickup.
                        return transferer.Count;
                    }

                    try
                    {
                        // Body is deserialized here, so a body that is not a LogEvent throws
                        // inside the try and is dead-lettered below.
                        transferer.Execute(message, (LogEvent)message.Body, job);
                    }
                    catch (Exception ex)
                    {
                        MoveToDeadLetterQueue(message, ex.InnerException?.Message ?? ex.Message);
                    }
                }
            }
        }

        private void MoveToDeadLetterQueue(Message message, string reason)
        {
            var deadLetterQueue = string.IsNullOrWhiteSpace(_configuration.DeadLetterQueue) ? _configuration.Queue + ".DLQ" : _configuration.DeadLetterQueue;
            var body = new MemoryStream();
            // Rewound because reading Body moved the stream; the raw bytes are copied and sent as
            // they are, not formatted again.
            message.BodyStream.Position = 0;
            message.BodyStream.CopyTo(body);
            body.Position = 0;

            // The label is cut to 249 characters because MSMQ limits label length; a null reason
            // stays null.
            using (var queue = new MessageQueue(QueuePath(deadLetterQueue)))
                queue.Send(new Message { BodyStream = body, Label = reason?.Length > 249 ? reason.Substring(0, 249) : reason });

            _log.Error($"The MSMQ message {message.Id} was not logged to Gallerel and is moved to '{deadLetterQueue}': {reason}");
        }
    }
}
