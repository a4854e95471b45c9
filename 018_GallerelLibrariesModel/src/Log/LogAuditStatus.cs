/*
 * Lifecycle status of an audited action, where every member has a fixed number that stays put if
 * members are reordered.
 */
namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Status of an action taken by user in UI or API
    /// Validation error results in Accepted (1)
    /// Failed validation or action results in Failed (3)
    /// Action success results in Succeeded (2).
    /// </summary>
    [System.Serializable]
    public enum LogAuditStatus
    {
        /// <summary>
        /// Zero value, so an unset status reads as Started.
        /// </summary>
        Started = 0,
        Accepted = 1,
        Succeeded = 2,
        Failed = 3,
        Error = Failed,
        ErrorOccurred = Failed,
        Failure = Failed,
        Unknown = 4,
        Pending = 5,
        Warning = 6,
        Success = Succeeded,
        Completed = Succeeded,
        Start = Started,
        Fail = Failed,
        Info = 7,
        None = 8,
        Ok = Succeeded,
        Executing = 9,
        Succeded = Succeeded,
        Undefined = Unknown
    }
}
