using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a alarm on a Gallerel Monitor.
    /// </summary>
    [Serializable]
    public class QueuedAlarm : ConfigCreatedChangedItem
    {
        /// <summary>
        /// The Constructor
        /// </summary>
        public QueuedAlarm() { }

        /// <summary>
        /// The Unique Id of the queued Alarm
        /// </summary>
        public Int32? AlarmQueueId { get; set; }
        /// <summary>
        /// The Unique Id of the Alarm
        /// </summary>
        public Int32 AlarmId { get; set; }

        /// <summary>
        /// The Number of retires
        /// </summary>
        public Int32 Retries { get; set; }

        /// <summary>
        /// The last retry
        /// </summary>
        public DateTime? LastRetry { get; set; }
        /// <summary>
        /// The last Exception
        /// </summary>
        public String LastException { get; set; }

        /// <summary>
        /// The Data
        /// </summary>
        public String Data { get; set; }

        /// <summary>
        /// Gets the ConfigItemTypes of this item.
        /// </summary>
        /// <returns>The CconfigItemTypes of this item.</returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Identifies this item as a queued alarm.
            return ConfigItemTypes.QueuedAlarm;
        }

        /// <summary>
        /// GetField the unique id for the config item
        /// </summary>
        /// <returns></returns>
        public override Int32? GetItemId()
        {
            // The queue entry's own id, not AlarmId; null until the entry is stored.
            return this.AlarmQueueId;
        }
    }
}
