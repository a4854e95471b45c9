/*
 * Shared text constants for the database agent: titles for the monitored categories (agent,
 * blocking, size check, backup, jobs, SSIS), messages for failed job timing and duration checks,
 * messages for jobs still running past thresholds, the empty-statement message, and the agent type
 * that SourceInformation reports.
 */
namespace Gallerel.Agent.Database.Models;

public static class Constants
{
    public static string SqlServerAgent = "SQL Server Agent (UNKNOWN NAME)";

    public static string SqlBlocking = "SQL Server blocked processes";

    public static string SqlSizeCheck = "Size Check";

    public static string SqlBackup = "Backup";

    public static string SqlJobs = "Jobs";

    public static string SSISInstance = "SSIS";

    public static readonly string GLOBAL_LASTSCHEDULEDTIMEEVALUATION_ERROR = "Error occurred while evaluating last scheduled time";
    public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_TIME_FRAME = "SQL Job has NOT run within the expected time frame";       

    public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_DURATION = "SQL Job took too long time to execute";

    /// <summary>
    /// These two messages differ only in their leading "Error," or "Warning," word, so the text
    /// itself carries the severity.
    /// </summary>
    public static readonly string ERROR_SQLJOB_NOT_IN_EXPECTED_SCHEDULED_TIME_FRAME = "Error, SQL Job has one or more schedule(s) did not run within the expected scheduled time";   

    public static readonly string WARNING_SQLJOB_NOT_IN_EXPECTED_SCHEDULED_TIME_FRAME = "Warning, SQL Job has one or more schedule(s) did not run within the expected scheduled time";   

    /// <summary>
    /// The plain message has no threshold wording, while the two variants name which threshold was
    /// breached.
    /// </summary>
    public static string StillRunningJob_Message = "SQL Job still Running";

    public static string StillRunningJob_ErrorThresholdMessage = "SQL Job still Running and has breached the Error threshold";

    public static string StillRunningJob_WarningThresholdMessage = "SQL Job still Running and has breached the Warning threshold";

    /// <summary>
    /// Message returned when statement is empty.
    /// </summary>
    public static string STATEMENT_IS_EMPTY = "Empty Statement, no evaluation performed";

    /// <summary>
    /// The Agent type
    /// </summary>
    public static string AgentType = "Database";
}
