/*
 * Plain data holder for one queue message, carrying its identifier, timestamp, numeric size, label
 * and body text as settable properties.
 */
using System;
using IM.Libraries.Azure.Utils.QueueMgmt;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data
{
    public class QueueMessage
    {
        public string MessageId { get; set; }

        public DateTime Timestamp { get; set; }

        public double Size { get; set; }

        public string Label { get; set; }

        public string Body { get; set; }
    }
}
