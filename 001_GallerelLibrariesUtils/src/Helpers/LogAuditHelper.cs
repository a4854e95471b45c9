using System;
using System.Diagnostics;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Utils.Helpers
{
    /// <summary>
    /// One instance per logical operation: every entry shares the CorrelationId made here. The
    /// stopwatch accumulates across Start/Stop pairs until ResetTimer.
    /// </summary>
    public class LogAuditHelper
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public SequentialGuid CorrelationId { get; set; }
        public string Source { get; set; }
        public string Function { get; set; }
        public string RequestSource { get; set; }


        public LogAuditHelper(string source, string function, string requestSource = null)
        {
            Source = source;
            Function = function;
            RequestSource = requestSource;
            CorrelationId = SequentialGuid.NewSequentialGuid();
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        public void StartTimer()
        {
            _stopwatch.Start();
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void StopTimer()
        {
            _stopwatch.Stop();
        }

        /// <summary>
        /// Reset the timer
        /// </summary>
        public void ResetTimer()
        {
            _stopwatch.Reset();
        }

        /// <summary>
        /// Return a log object
        /// </summary>
        /// <param name="logOperation"></param>
        /// <param name="logAuditStatus"></param>
        /// <param name="logAuditLevel"></param>
        /// <returns>Without status and level: Info and Information.</returns>
        public LogAudit CreateLog(string logOperation, LogAuditStatus logAuditStatus = LogAuditStatus.Info, LogAuditLevel logAuditLevel = LogAuditLevel.Information)
        {
            // Duration is the elapsed time in milliseconds at this call. If the timer is still
            // running, it is a snapshot.
            LogAudit logAudit = new LogAudit
            {
                CorrelationId = CorrelationId,
                Source = Source,
                Function = Function,
                RequestSource = RequestSource,
                Operation = logOperation,
                LogAuditLevel = logAuditLevel,
                LogAuditStatus = logAuditStatus,
                Duration = _stopwatch.Elapsed.TotalMilliseconds
            };

            return logAudit;
        }

        /// <summary>
        /// Convert string by adding CorrelationId. 
        /// 
        /// This can be used to log to Trace files.
        /// </summary>
        /// <param name="logText"></param>
        /// <returns>String with inserted CorrelationId.</returns>
        public string ToString(string logText)
        {
            // Overload, not an override of object.ToString. Example: 12.34 ms elapsed gives "[id]
            // text, 12.3 ms".
            return $"[{CorrelationId}] {logText}, {_stopwatch.Elapsed.TotalMilliseconds:0.#} ms";
        }
    }
}
