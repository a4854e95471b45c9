/*
 * Rates a monitored queue as Ok, Warning, Error or Undefined from its message depth and the
 * timestamp checked against a TimeLimit. It also builds names with a " [n]" counter suffix that do
 * not clash, ignoring case, with names already taken.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using ResourceStatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
    public class QueueEvaluationHelper
    {
        /// <summary>
        /// deepText and timeText are format strings: {0} gets "Error" or "Warning" and {1} the
        /// limit. A null deep fails both depth comparisons, so depth adds nothing.
        /// </summary>
        public static ResourceStatusCode EvaluateMessages(TimeLimit timeLimit, DateTime timestamp, int? deep, out string logText, string timeText, string deepText)
        {
            logText = string.Empty;
            var queueStatusCode = ResourceStatusCode.Ok;
            if (timeLimit != null)
            {
                if (deep > timeLimit.ErrorLimit)
                {
                    logText = string.Format(deepText, "Error", timeLimit.ErrorLimit);
                    queueStatusCode = ResourceStatusCode.Error;
                }
                else if (deep > timeLimit.WarningLimit)
                {
                    logText = string.Format(deepText, "Warning", timeLimit.WarningLimit);
                    queueStatusCode = ResourceStatusCode.Warning;
                }

                // Evaluate time after Deep since time-based is considered more important. Error-SLA break.
                if (timestamp < DateTime.UtcNow.Subtract(timeLimit.ErrorTimeSpan))
                {
                    logText = string.Format(timeText, "Error", timeLimit.ErrorTimeSpan.ToReadableString());
                    queueStatusCode = ResourceStatusCode.Error;
                }
                else if (queueStatusCode < ResourceStatusCode.Error && timestamp < DateTime.UtcNow.Subtract(timeLimit.WarningTimeSpan))
                {
                    logText = string.Format(timeText, "Warning", timeLimit.WarningTimeSpan.ToReadableString());
                    queueStatusCode = ResourceStatusCode.Warning;
                }
            }
            else
            {
                // With no TimeLimit the queue cannot be rated, so the status is Undefined.
                logText = "Invalid queue monitor configuration";
                queueStatusCode = ResourceStatusCode.Undefined;
            }

            return queueStatusCode;
        }

        /// <summary>
        /// Tries "name", "name [1]", "name [2]" and so on until one is not in result. For result
        /// {"Q1", "q1 [1]"} and "Q1", cnt ends at 2 and "Q1 [2]" is returned.
        /// </summary>
        public static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            var found = true;
            var cnt = 0;

            while (found)
            {
                found = result.Any(r => string.Compare(r, resourceName + AppendCount(cnt), ignoreCase: true) == 0);

                if (found) { cnt++; }
            }

            nameCount = cnt;

            if (cnt > 0)
            {
                return string.Format("{0} [{1}]", resourceName, cnt);
            }
            // The bare name is free, so there is no suffixed name and nameCount is 0.
            return null;
        }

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
