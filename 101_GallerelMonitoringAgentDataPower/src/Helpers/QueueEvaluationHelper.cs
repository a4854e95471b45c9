/*
 * Grades a queue against configured limits and builds unique display names. EvaluateMessages turns
 * a queue depth and a message timestamp into a status plus a formatted log text.
 * GetUniqueNameAndCount and AppendCount together add a "name [n]" suffix to a name that is already
 * in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    public class QueueEvaluationHelper
    {
        /// <summary>
        /// Depth is checked first and age second. An age result overwrites a depth result's status
        /// and text, but an age warning cannot replace a depth error, because the else-if compares
        /// against ERROR in the enum's order. deepText and timeText are format strings: slot {0}
        /// takes the level word and slot {1} the limit.
        /// </summary>
        public static ResourceStatusCode EvaluateMessages(TimeLimit timeLimit
                    , DateTime timestamp
                    , int? deep
                    , out String logText
                    , string timeText
                    , string deepText)
        {
            logText = "";

            ResourceStatusCode resourceCode = ResourceStatusCode.OK;

            if (timeLimit != null)
            {
                if (deep != null)
                {
                    if (deep > timeLimit.ErrorLimit)
                    {
                        logText = String.Format(deepText, "Error", timeLimit.ErrorLimit);
                        resourceCode = ResourceStatusCode.ERROR;
                    }
                    else if (deep > timeLimit.WarningLimit)
                    {
                        logText = String.Format(deepText, "Warning", timeLimit.WarningLimit);
                        resourceCode = ResourceStatusCode.WARNING;
                    }
                }

                DateTime now = DateTime.UtcNow;

                // timestamp is compared with UtcNow, so it is read as UTC. For example, an
                // ErrorTimeSpan of 10 minutes and a timestamp 15 minutes old gives ERROR.
                if (timestamp < now.Subtract(timeLimit.ErrorTimeSpan))
                {
                    logText = String.Format(timeText, "Error", TimeSpans.ToReadableString(timeLimit.ErrorTimeSpan, fractionsDecimals: 0, displayFormat: TimeSpans.DisplayFormat.Short));
                    resourceCode = ResourceStatusCode.ERROR;
                }
                else if ((resourceCode < ResourceStatusCode.ERROR) && (timestamp < now.Subtract(timeLimit.WarningTimeSpan)))
                {
                    logText = String.Format(timeText, "Warning", TimeSpans.ToReadableString(timeLimit.WarningTimeSpan, fractionsDecimals: 0, displayFormat: TimeSpans.DisplayFormat.Short));
                    resourceCode = ResourceStatusCode.WARNING;
                }
            }
            else
            {
                logText = $"Invalid queue monitor configuration";
                resourceCode = ResourceStatusCode.UNEVALUATED;
            }

            return resourceCode;
        }

        /// <summary>
        /// Counts up from 0 until the name plus AppendCount(cnt) is absent from result, ignoring
        /// case. For result {"Q", "q [1]"} and name "Q" it stops at 2 and returns "Q [2]". If the
        /// bare name is free, it returns null and nameCount is 0.
        /// </summary>
        public static string GetUniqueNameAndCount(IEnumerable<String> result, string resourceName, out int nameCount)
        {
            var cnt = 0;
            while (result.Any(r => string.Compare(r, resourceName + QueueEvaluationHelper.AppendCount(cnt), true) == 0))
            {
                cnt++;
            }

            nameCount = cnt;

            return cnt > 0 ? string.Format("{0} [{1}]", resourceName, cnt) : null;
        }

        public static string AppendCount(int cnt)
        {
            return (cnt > 0) 
                       ? String.Format(" [{0}]", cnt)
                       : String.Empty;
        }
    }
}
