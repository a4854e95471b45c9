/*
 * Holds whether a queue is transactional, its name, and whether it is a system queue.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models
{
    internal class MSMQQueue
    {
        internal bool IsTransactional { get; set; }

        internal string QueueName { get; set; }

        internal bool IsSystemQueue { get; set; }
    }
}
