/*
 * Resource is one monitored item a Source reports, tied to its category and application by their
 * ids, with a status, log text and error code; ResourceStatusCode folds the agents' many status
 * spellings onto four values.
 */
namespace Gallerel.Libraries.Contracts.DataContracts
{
    public class Resource
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public int ApplicationId { get; set; }
        public ResourceStatusCode StatusCode { get; set; }
        public string LogText { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// The Monitoring Service reads four numbers: OK 0, WARNING 1, ERROR 2, UNAVAILABLE 3, ordered by
    /// severity (agents take the Max). The other names are the agents' spellings of these four.
    /// </summary>
    public enum ResourceStatusCode
    {
        OK = 0,
        /// <summary>
        /// Every alias equals OK, so a name read by Enum.Parse becomes 0 and comparisons cannot
        /// tell the aliases apart.
        /// </summary>
        Ok = OK, Success = OK, Information = OK, Normal = OK, NORMAL = OK, Online = OK, ONLINE = OK,
        Active = OK, Accessible = OK, Healthy = OK, Green = OK, UpAndRunning = OK, RUNNING = OK,
        /// <summary>
        /// Null is a member name here, not a missing value; it counts as OK.
        /// </summary>
        ReceivingOK = OK, Null = OK,
        WARNING = 1,
        Warning = WARNING, Warn = WARNING, Degraded = WARNING, RequiresAttention = WARNING,
        OperationalWarning = WARNING, Transient = WARNING,
        ERROR = 2,
        Error = ERROR, Failure = ERROR, Failed = ERROR, Fault = ERROR, Critical = ERROR, FatalError = ERROR,
        ErrorPerformance = ERROR, ErrorMalfunction = ERROR, URLFailure = ERROR,
        ReceivingNOK = ERROR, Unhealthy = ERROR, Red = ERROR, Misconfigured = ERROR, Invalid = ERROR,
        UNAVAILABLE = 3,
        /// <summary>
        /// Unavailable and UnAvailable differ only in case; a case-insensitive Enum.Parse maps
        /// either to 3.
        /// </summary>
        Unavailable = UNAVAILABLE, UnAvailable = UNAVAILABLE, Unknown = UNAVAILABLE, UNKNOWN = UNAVAILABLE,
        UNEVALUATED = UNAVAILABLE, Undefined = UNAVAILABLE, Offline = UNAVAILABLE, STOPPED = UNAVAILABLE,
        NotActivated = UNAVAILABLE, NotFound = UNAVAILABLE, Initializing = UNAVAILABLE, UnknowError = UNAVAILABLE
    }
}
