/*
 * Drains one Azure Service Bus queue synchronously for the base RunPickup. PickupAsync creates a
 * client and a receiver, then takes batches until one comes back empty and returns the
 * Transferer's count. The Transferer settles messages through the receiver in its two callbacks,
 * and each settle call is waited on before the callback returns. If Execute throws, the message is
 * abandoned and the exception rethrown; the client is disposed either way.
 */
using System;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Each run empties one Service Bus queue, up to 100 messages a receive. A message is completed once logged,
    /// or dead-lettered with the reason as its error description; one whose transfer failed is abandoned, so the
    /// queue hands it out again, and ends the run.
    /// </summary>
    public class ServiceBusQueuePickupWorkItem : AsyncBasePickupWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("ServiceBusQueuePickupWorkItem");

        private readonly ServiceBusQueueConfiguration _configuration;

        internal ServiceBusQueuePickupWorkItem(double interval, string currentUser, ServiceBusQueueConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"ServiceBusQueuePickupWorkItem_[{index}]";
            _configuration = configuration;
        }

        protected override void Run()
        {
            RunPickup(_configuration, $"the Service Bus queue '{_configuration.Queue}'", job => PickupAsync(job).GetAwaiter().GetResult());
        }

        private async Task<int> PickupAsync(Guid job)
        {
            // A new client for each run; disposing it in the finally block also closes the
            // receiver created from it.
            var client = new ServiceBusClient(_configuration.ConnectionString);
            try
            {
                var receiver = client.CreateReceiver(_configuration.Queue);
                var transferer = new Transferer(_log, _configuration,
                    id => receiver.CompleteMessageAsync((ServiceBusReceivedMessage)id).GetAwaiter().GetResult(),
                    (id, reason) => receiver.DeadLetterMessageAsync((ServiceBusReceivedMessage)id, Constants.DeadLetterReasonProperty, reason).GetAwaiter().GetResult());

                while (true)
                {
                    // Waits at most five seconds, and a batch may hold fewer than 100 messages.
                    var messages = await receiver.ReceiveMessagesAsync(100, TimeSpan.FromSeconds(5));
                    if (messages.Count == 0)
                        return transferer.Count;

                    foreach (var message in messages)
                    {
                        try
                        {
                            // Body.ToString decodes the body bytes as UTF-8 text.
                            transferer.Execute(message, message.Body.ToString(), job);
                        }
                        catch
                        {
                            // Abandon makes the message available again at once; the throw skips
                            // the rest of the batch, whose locks lapse on their own.
                            await receiver.AbandonMessageAsync(message);
                            throw;
                        }
                    }
                }
            }
            finally
            {
                await client.DisposeAsync();
            }
        }
    }
}
