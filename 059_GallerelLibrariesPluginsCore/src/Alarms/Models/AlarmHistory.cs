/*
 * One log entry for an alarm run, covering one or more monitor views. The OK, Warning and Error
 * factories differ only in the status code they set.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models
{
    public class AlarmHistory
    {
        public DateTimeOffset LogDateTime { get; set; }
        public AlarmHistoryStatusCode StatusCode { get; set; }
        public string LogText { get; set; }

        public List<int> MonitorViewIds { get; set; }

        /// <summary>
        /// LogDateTime is stamped with the current UTC time when the entry is built. The given id
        /// list is stored as is, not copied.
        /// </summary>
        public static AlarmHistory OK(string logText, List<int> monitorViewIds)
        {
            return new AlarmHistory
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.OK,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }

        public static AlarmHistory Warning(string logText, List<int> monitorViewIds)
        {
            return new AlarmHistory
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.Warning,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }

        public static AlarmHistory Error(string logText, List<int> monitorViewIds)
        {
            return new AlarmHistory
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.Error,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }
    }

    public enum AlarmHistoryStatusCode
    {
        /// <summary>
        /// OK is 0, so an entry built without a factory reads as OK and keeps the default
        /// LogDateTime.
        /// </summary>
        OK,
        Warning,
        Error,
        BLOCKED
    }
}
