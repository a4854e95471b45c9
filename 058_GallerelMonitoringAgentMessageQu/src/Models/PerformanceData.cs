/*
 * Byte counts for a named queue and for its journal queue.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models
{
    public class PerformanceData
    {
        public string Name { get; set; }

        public long BytesinQueue { get; set; }

        public long BytesinJournalQueue { get; set; }
    }
}
