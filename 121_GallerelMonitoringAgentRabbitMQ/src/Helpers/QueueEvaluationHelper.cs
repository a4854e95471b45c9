/*
 * Rates queues by message depth and message age against time limits, and makes resource names
 * unique by adding a numbered suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.RabbitMQ.Utils.Model;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Data;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
    public class QueueEvaluationHelper
    {
        /// <summary>
        /// The depth is checked first, and the age check may then replace the status and text.
        /// deepText and timeText are format strings, with {0} for the severity word and {1} for the
        /// limit. A null deep skips the depth check. A null timeLimit gives Unknown.
        /// </summary>
        public static ResourceStatusCode EvaluateMessages(TimeLimit timeLimit, DateTime timestamp, int? deep, out string logText, string timeText, string deepText)
        {
            logText = "";
            ResourceStatusCode statusCodev = ResourceStatusCode.Ok;

            if (timeLimit != null)
            {
                if (deep.HasValue)
                {
                    if (deep > timeLimit.ErrorLimit)
                    {
                        logText = string.Format(deepText, "Error", timeLimit.ErrorLimit);
                    
                        statusCodev = ResourceStatusCode.Error;
                    }
                    else if (deep > timeLimit.WarningLimit)
                    {
                        logText = string.Format(deepText, "Warning", timeLimit.WarningLimit);
                    
                        statusCodev = ResourceStatusCode.Warn;
                    }
                }

                // The timestamp is compared with UTC now, so it is expected in UTC.
                DateTime now = DateTime.UtcNow;
                if (timestamp < now.Subtract(timeLimit.ErrorTimeSpan))
                {
                    logText = string.Format(timeText, "Error", TimeSpans.ToReadableString(timeLimit.ErrorTimeSpan));

                    statusCodev = ResourceStatusCode.Error;
                }
                else if (statusCodev < ResourceStatusCode.Error && timestamp < now.Subtract(timeLimit.WarningTimeSpan))
                {
                    logText = string.Format(timeText, "Warning", TimeSpans.ToReadableString(timeLimit.WarningTimeSpan));

                    statusCodev = ResourceStatusCode.Warn;
                }
            }
            else
            {
                logText = "Invalid queue monitor configuration";
                statusCodev = ResourceStatusCode.Unknown;
            }

            return statusCodev;
        }

        /// <summary>
        /// Counts up until the name, with " [n]" added when n is above 0, is absent from the list,
        /// compared without regard to case. For example, with "q" and "Q [1]" present, it returns
        /// "q [2]" and nameCount 2. It returns null if the bare name is free.
        /// </summary>
        public static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            var cnt = 0;
            while (result.Any(r => string.Compare(r, resourceName + AppendCount(cnt), true) == 0))
            {
                cnt++;
            }

            nameCount = cnt;

            if (cnt > 0)
            {
                return string.Format("{0} [{1}]", resourceName, cnt);
            }
            return null;
        }

        /// <summary>
        /// Zero or a negative count gives no suffix.
        /// </summary>
        public static string AppendCount(int cnt)
        {
            if (cnt > 0)
            {
                return string.Format(" [{0}]", cnt);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
