/*
 * Displays a queue's properties as plain settable values. Four read-only properties turn the
 * creation and last-modified times into display text.
 */
using System;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.ViewModels
{
    public class QueuePropertiesViewModel
    {
        public string AccessMode { get; set; }
        public bool Authenticate { get; set; }
        public int BasePriority { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public Guid Category { get; set; }
        public int Count { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// "u" gives the sortable yyyy-MM-dd HH:mm:ssZ pattern. It only formats the value: it does
        /// not convert it to UTC, and the Z is a literal.
        /// </summary>
        public string CreatedDateTime => Created.ToString("u");
        /// <summary>
        /// An empty format string gives the current culture's general date and time pattern, the
        /// same as ToString(), with no UTC conversion.
        /// </summary>
        public string CreatedDateTimeUTC => Created.ToString("");
        public string CurrentFormatter { get; set; }
        public string EncryptionRequired { get; set; }
        public string FormatName { get; set; }
        public bool HasQueueLimit { get; set; }
        public bool IsTransactional { get; set; }
        public string JournalLimit { get; set; }
        public DateTime LastModified { get; set; }
        public string LastModifiedDateTime => LastModified.ToString("u");
        public string LastModifiedDateTimeUTC => LastModified.ToString();
        public string MulticastAddress { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string QueueLimit { get; set; }
        public string Site { get; set; }
        public string Subject { get; set; }
        public Guid TypeId { get; set; }
        public bool UseJournalQueue { get; set; }
    }
}
