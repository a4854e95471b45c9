using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Types;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains information on when a notification was sent to an adapter.
    /// </summary>
    public class DistributedNotification : Gallerel.Libraries.Model.Log.Interfaces.LogCreatedItem
    {
        /// <summary>
        /// Unique ID of this distribute notification
        /// </summary>
        public System.Guid DistributedNotificationId { get; set; }

        /// <summary>
        /// The type of notification.
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// The ID of the Alarm.
        /// </summary>
        public int? AlarmId { get; set; }

        /// <summary>
        /// The ID of the Monitor View.
        /// </summary>
        public int? MonitorViewId { get; set; }

        /// <summary>
        /// Time the notification was intiated for distribution.
        /// </summary>
        public DateTimeOffset LogDateTime { get; set; }

        /// <summary>
        /// Contains the status of the distribution: Running, Failed, Completed etc.
        /// </summary>
        public NotificationStatusCode StatusCode { get; set; }

        /// <summary>
        /// Detailed Information - depending on statuscode.
        /// </summary>
        public string LogText { get; set; }



        /// <summary>
        /// The item id is DistributedNotificationId. AlarmId and MonitorViewId are not used for
        /// identity.
        /// </summary>
        public override Guid? GetItemId()
        {
            return DistributedNotificationId;
        }
        /// <summary>
        /// Identifies this item as a distributed notification among the log item kinds.
        /// </summary>
        public override Types.LogItemTypes GetLogItemType()
        {
            return LogItemTypes.DistributedNotification;
        }
    }
}
