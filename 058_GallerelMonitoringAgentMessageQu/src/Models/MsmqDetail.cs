/*
 * Holds what was read about one queue: its depth and oldest-message timestamp, size limits, the
 * same figures for its journal, and two Exception slots. Nullable fields let a reading be absent
 * rather than zero. Most setters are internal, so only this assembly fills those values, while
 * UseJournalQueue and IsRemoteServer can be set by any caller.
 */
using System;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models
{
    public class MsmqDetail
    {
        public Exception Exception { get; internal set; }
        public DateTime? MinTimestamp { get; internal set; }
        public MsmqType MsmqQueueType { get; internal set; }
        public string Name { get; internal set; }
        public string Path { get; internal set; }
        public int? QueueDepth { get; internal set; }
        public string Server { get; internal set; }
        public bool Enabled { get; internal set; }
        public long MaxSizeInKBytes { get; internal set; }
        public long MaxJournalSizeInKBytes { get; internal set; }
        public DateTime? JournalMinTimestamp { get; internal set; }
        public int? JournalQueueDepth { get; internal set; }
        public Exception ExceptionQuota { get; internal set; }

        public bool UseJournalQueue { get; set; }
        public bool? IsRemoteServer { get; set; }
    }
}
