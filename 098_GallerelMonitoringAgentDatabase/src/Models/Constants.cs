/*
 * Supplies fixed message texts for SQL job checks: a job missing its time frame, running too long,
 * missing schedules at error or warning level, still running past a threshold, and a statement
 * left empty so no evaluation runs.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public static class Constants
    {
        public static readonly string GLOBAL_LASTSCHEDULEDTIMEEVALUATION_ERROR = $"Error occurred while evaluating last scheduled time";
        public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_TIME_FRAME = "SQL Job has NOT run within the expected time frame";
        public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_DURATION = "SQL Job took too long time to execute";

        /// <summary>
        /// Error level state
        /// </summary>
        public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_SCHEDULED_TIME_FRAME = "Error, SQL Job has one or more schedule(s) did not run within the expected scheduled time";
        public static readonly string WARNING_SQLJOB_NOT_IN_EXPECTED_SCHEDULED_TIME_FRAME = "Warning, SQL Job has one or more schedule(s) did not run within the expected scheduled time";
        /// <summary>
        /// These are const, so their text is copied into referencing code when that code is
        /// compiled, unlike the static readonly fields above, which are read at run time.
        /// </summary>
        public const string StillRunningJob_Message = "SQL Job still Running";
        public const string StillRunningJob_ErrorThresholdMessage = "SQL Job still Running and has breached the Error threshold";
        public const string StillRunningJob_WarningThresholdMessage = "SQL Job still Running and has breached the Warning threshold";

        public const string STATEMENT_IS_EMPTY = "Empty Statement, no evaluation performed";
    }
}
