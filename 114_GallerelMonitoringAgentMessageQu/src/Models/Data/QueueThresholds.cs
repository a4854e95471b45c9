using System;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    /// <summary>
    ///     Alert thresholds Azure Service Bus Queue or Azure Blob Storage Active.
    /// </summary>
    public class QueueThresholds
    {
        /// <summary>
        ///     Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     WarningTimeSpan.
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        ///     ErrorTimeSpan.
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        ///     MessageQueue.
        /// </summary>
        public QueueThreshold MessageQueue { get; set; }

        /// <summary>
        ///     Journal.
        /// </summary>
        public QueueThreshold Journal { get; set; }

        /// <summary>
        ///     Outbound Subscription Identifier in Azure stored as a setting on Integration Service Environment Instance resource.
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        ///     Delete Message if using Resubmit?
        /// </summary>
        [JsonProperty("deleteMessageOnResubmit")]
        public bool DeleteMessageOnResubmit { get; set; }
    }
}
