// Stand-in for Microsoft.Azure.EventHubs.Processor (not served): the event processor host, handing the reading, the partition leases and the checkpoints on to Azure.Messaging.EventHubs.Processor's EventProcessorClient.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;
using Azure.Storage.Blobs;

namespace Microsoft.Azure.EventHubs.Processor
{
    public enum CloseReason { LeaseLost, Shutdown }

    public interface IEventProcessor
    {
        Task OpenAsync(PartitionContext context);
        Task CloseAsync(PartitionContext context, CloseReason reason);
        Task ProcessEventsAsync(PartitionContext context, IEnumerable<Microsoft.Azure.EventHubs.EventData> messages);
        Task ProcessErrorAsync(PartitionContext context, Exception error);
    }

    public interface IEventProcessorFactory
    {
        IEventProcessor CreateEventProcessor(PartitionContext context);
    }

    /// <summary>One partition the host reads; CheckpointAsync records the last event handed to its processor.</summary>
    public class PartitionContext
    {
        internal ProcessEventArgs LastEvent;

        internal PartitionContext(string partitionId) { PartitionId = partitionId; }

        /// <summary>
        /// This stub's context gives only the partition id and checkpoints only the last event
        /// handed over; the library's PartitionContext also has EventHubPath, ConsumerGroupName and
        /// a CheckpointAsync overload taking an event.
        /// </summary>
        public string PartitionId { get; }

        public Task CheckpointAsync() => LastEvent.HasEvent ? LastEvent.UpdateCheckpointAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Reads every partition of an event hub for one consumer group, keeping leases and checkpoints in a blob container of the
    /// storage account, and hands each partition's events to a processor the registered factory creates for it.
    /// </summary>
    public class EventProcessorHost
    {
        private readonly string _eventHubPath;
        private readonly string _consumerGroupName;
        private readonly string _eventHubConnectionString;
        private readonly string _storageConnectionString;
        private readonly string _leaseContainerName;
        private readonly ConcurrentDictionary<string, (IEventProcessor Processor, PartitionContext Context)> _partitions = new ConcurrentDictionary<string, (IEventProcessor, PartitionContext)>();
        private EventProcessorClient _client;

        public EventProcessorHost(string eventHubPath, string consumerGroupName, string eventHubConnectionString, string storageConnectionString, string leaseContainerName)
        {
            _eventHubPath = eventHubPath;
            _consumerGroupName = consumerGroupName;
            _eventHubConnectionString = eventHubConnectionString;
            _storageConnectionString = storageConnectionString;
            _leaseContainerName = leaseContainerName;
        }

        /// <summary>With a proxy the host talks AMQP over web sockets through it.</summary>
        public IWebProxy WebProxy { get; set; }

        public async Task RegisterEventProcessorFactoryAsync(IEventProcessorFactory factory)
        {
            var options = new EventProcessorClientOptions();
            if (WebProxy != null)
            {
                options.ConnectionOptions.TransportType = EventHubsTransportType.AmqpWebSockets;
                options.ConnectionOptions.Proxy = WebProxy;
            }

            _client = new EventProcessorClient(new BlobContainerClient(_storageConnectionString, _leaseContainerName), _consumerGroupName, _eventHubConnectionString, _eventHubPath, options);

            _client.PartitionInitializingAsync += args =>
            {
                var context = new PartitionContext(args.PartitionId);
                var processor = factory.CreateEventProcessor(context);
                _partitions[args.PartitionId] = (processor, context);
                return processor.OpenAsync(context);
            };
            _client.PartitionClosingAsync += args =>
                _partitions.TryRemove(args.PartitionId, out var partition)
                    ? partition.Processor.CloseAsync(partition.Context, args.Reason == ProcessingStoppedReason.Shutdown ? CloseReason.Shutdown : CloseReason.LeaseLost)
                    : Task.CompletedTask;
            _client.ProcessEventAsync += args =>
            {
                if (!args.HasEvent || !_partitions.TryGetValue(args.Partition.PartitionId, out var partition))
                    return Task.CompletedTask;

                partition.Context.LastEvent = args;
                // Each call hands over one event with only its body, unlike the library's host,
                // which passes events in batches and keeps their properties, sequence number and
                // offset on EventData.
                return partition.Processor.ProcessEventsAsync(partition.Context, new[] { new Microsoft.Azure.EventHubs.EventData(args.Data.EventBody.ToArray()) });
            };
            _client.ProcessErrorAsync += args =>
                args.PartitionId != null && _partitions.TryGetValue(args.PartitionId, out var partition)
                    ? partition.Processor.ProcessErrorAsync(partition.Context, args.Exception)
                    : Task.CompletedTask;

            await _client.StartProcessingAsync().ConfigureAwait(false);
        }

        public Task UnregisterEventProcessorAsync() => _client?.StopProcessingAsync() ?? Task.CompletedTask;
    }
}
