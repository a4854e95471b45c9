using Azure.Messaging.EventHubs.Processor;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models
{
    /// <summary>
    /// One event read from a hub, with its partition and sequence number.
    /// </summary>
    public class EventHubMessageType
    {
        public long SequenceNumber { get; set; }
        public DateTimeOffset EnqueuedTime { get; set; }
        public string Body { get; set; }
        public string PartitionId { get; set; }

        /// <summary>
        /// The processor's args of this event, stored for checkpointing once it is acknowledged.
        /// </summary>
        public ProcessEventArgs EventArgs { get; set; }
    }
}
