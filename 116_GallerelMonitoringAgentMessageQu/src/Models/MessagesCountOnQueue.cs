/*
 * Holds three 64-bit message counts for one queue: active, dead-letter and scheduled.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    public struct MessagesCountOnQueue
    {
        public long CountActive { get; set; }

        public long CountDeadLetter { get; set; }

        public long CountScheduled { get; set; }
    }
}
