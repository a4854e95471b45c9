/*
 * Kind codes that each log entity reports through ILogItem.GetLogItemType, numbered 0 to 5 with
 * fixed values.
 */
namespace Gallerel.Libraries.Model.Log.Types
{
    /// <summary>
    /// Type of Log item
    /// </summary>
    public enum LogItemTypes
    {
        /// <summary>
        /// Zero member, so a default or unset value reads as Unknown rather than as any real kind
        /// of log item.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Comment
        /// </summary>
        Comment = 1,

        /// <summary>
        /// EventMonitor
        /// </summary>
        MonitorEvent = 2,

        /// <summary>
        /// Event
        /// </summary>
        Event = 3,

        /// <summary>
        /// LogAudit
        /// </summary>
        LogAudit = 4,

        /// <summary>
        /// DistributedNotification
        /// </summary>
        DistributedNotification = 5
    }
}
