namespace Gallerel.MonitoringAgent.MessageQueue.Base.Helper
{
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Gallerel.Libraries.Common.Generic;

    /// <summary>
    /// Helpers to evaluate the state of queues.
    /// </summary>
    public class QueueEvaluationHelper
    {
        /// <summary>
        /// Evaluates the message count.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="messageCount">The message count.</param>
        /// <param name="logText">The log text.</param>
        /// <param name="deepText">The deep text.</param>
        /// <param name="evaluationType">The type of the evaluation.</param>
        /// <returns>A <c>ResourceStatusCode</c>.</returns>
        public static ResourceStatusCode EvaluateMessageCount(TimeLimit limit, long messageCount, out string logText, string deepText, EvaluationType evaluationType)
        {
            // Only Fixed and ComesFirst check the count. None and Percent always return OK here.
            if (evaluationType == EvaluationType.Fixed || evaluationType == EvaluationType.ComesFirst)
            {
                // Strictly greater than: with ErrorLimit 100, a count of 100 is not an Error but
                // 101 is. Error is checked before Warning, so it wins when both limits are passed.
                // deepText receives the level as {0} and the limit as {1}.
                if (messageCount > limit.ErrorLimit)
                {
                    logText = string.Format(deepText, "Error", limit.ErrorLimit);
                    return ResourceStatusCode.Error;
                }

                if (messageCount > limit.WarningLimit)
                {
                    logText = string.Format(deepText, "Warning", limit.WarningLimit);
                    return ResourceStatusCode.Warning;
                }
            }

            logText = string.Empty;
            return ResourceStatusCode.OK;
        }

        /// <summary>
        /// Evaluates the messages.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="messageCount">The message count.</param>
        /// <param name="logText">The log text.</param>
        /// <param name="timeText">The time text.</param>
        /// <param name="deepText">The deep text.</param>
        /// <param name="evaluationType">The type of the evaluation.</param>
        /// <returns>A string.</returns>
        public static ResourceStatusCode EvaluateMessages(QuotaTimeLimit limit, DateTime? timestamp, long? messageCount, out string logText, string timeText, string deepText, EvaluationType evaluationType = EvaluationType.Fixed)
        {
            // The starting values give OK with an empty log when there is a limit but neither a
            // count nor a usable timestamp.
            logText = string.Empty;
            ResourceStatusCode statusCode = ResourceStatusCode.OK;

            if (limit != null)
            {
                /* No Need to evaluate if there is no messages */
                if (messageCount.HasValue)
                {
                    // A null count skips the count check, and only the age check below can raise
                    // the status.
                    statusCode = QueueEvaluationHelper.EvaluateMessageCount(limit, messageCount.Value, out logText, deepText, evaluationType);
                }

                // DateTime.MinValue counts as "no timestamp", the same as null.
                if (timestamp.HasValue && timestamp.Value != DateTime.MinValue)
                {
                    // The timestamp is compared with local time, so it must be local time for the
                    // age to come out right.
                    DateTime date = DateTime.Now;
                    // An age past ErrorTimeSpan raises the status to Error whatever the count
                    // gave, and replaces the count's log text. For example, with an ErrorTimeSpan
                    // of 1 hour, a message 2 hours old is an Error.
                    if (timestamp < date.Subtract(limit.ErrorTimeSpan))
                    {
                        logText = string.Format(timeText, "Error", limit.ErrorTimeSpan.ToReadableString());
                        statusCode = ResourceStatusCode.Error;
                    }
                    else if (statusCode < ResourceStatusCode.Error && timestamp < date.Subtract(limit.WarningTimeSpan))
                    {
                        logText = string.Format(timeText, "Warning", limit.WarningTimeSpan.ToReadableString());
                        statusCode = ResourceStatusCode.Warning;
                    }
                }
            }
            else
            {
                // A null limit means the settings could not be applied, so the resource is
                // reported as Unavailable rather than OK.
                logText = "Invalid Monitoring configuration";

                statusCode = ResourceStatusCode.Unavailable;
            }

            return statusCode;
        }

        /// <summary>
        /// Gets the unique name and count.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="nameCount">The name count.</param>
        /// <returns>A string.</returns>
        public static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            int cnt = 0;

            // Case-insensitive. Tries "Name", then "Name [1]", "Name [2]" and so on until one is
            // free. For example, with {"Q", "q [1]"}, the count ends at 2 and the result is "Q
            // [2]".
            while (result.Any(r => string.Compare(r, resourceName + AppendCount(cnt), true) == 0))
            {
                cnt++;
            }

            nameCount = cnt;

            // A count of 0 means the plain name is unused. The method then returns null, not the
            // name, so callers must treat null as "keep the name as it is".
            if (nameCount > 0)
            {
                return string.Format("{0} [{1}]", resourceName, nameCount);
            }

            return null;
        }

        /// <summary>
        /// Append Count.
        /// </summary>
        /// <param name="cnt">The count.</param>
        /// <returns>A String.</returns>
        private static string AppendCount(int cnt)
        {
            // Count 0 adds no suffix, so the first name tried is the plain resource name.
            if (cnt > 0)
            {
                return string.Format(" [{0}]", cnt);
            }

            return string.Empty;
        }
    }
}
