/*
 * Computes how much longer a caller may wait on a monitoring task: a fixed 300000 ms budget
 * counted from startTime, minus the time already elapsed, never below 1000 ms.
 * HelperBase.HandleTaskTimeout passes the result to Task.WaitAny.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using System;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    public static class WorkerItemsHelper
    {
        /// <summary>
        /// Calculates timeout for task execution based on start time
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="timeoutMessage"></param>
        /// <param name="elapsedTime"></param>
        /// <returns></returns>
        internal static int GetTaskTimeoutFromStartTime(DateTime startTime, out string timeoutMessage, out int elapsedTime)
        {
            var timeout = 0;
            var minTime = 300000;
            var oneSec = 1000;

            var taskExecutionTimeoutMs = minTime;
            var minimumDurationIfTimeoutMs = oneSec;

            var now = DateTime.Now;
            // Elapsed time is rounded up to whole milliseconds; Convert.ToInt32 throws
            // OverflowException if it exceeds int.MaxValue.
            elapsedTime = Convert.ToInt32(Math.Ceiling((now - startTime).TotalMilliseconds));
            if (elapsedTime < taskExecutionTimeoutMs)
            {
                // Started 120000 ms ago gives 180000; past the budget, timeout stays 0 and the
                // floor below applies.
                timeout = taskExecutionTimeoutMs - elapsedTime;
            }

            // Started 299500 ms ago gives 500, which is raised to 1000.
            if (timeout < minimumDurationIfTimeoutMs)
            {
                // Make sure the process always lasts at least 1 second.
                timeout = minimumDurationIfTimeoutMs;
            }

            timeoutMessage = "Task did not complete within the allotted time. One or more resources are taking too long to respond";

            return timeout;
        }
    }

}
