/*
 * Flag-style status codes; UNAVAILABLE (16+4=20) and CONNECTION_ERROR (32+4=36) both carry the
 * ERROR bit, and mixed-case names alias uppercase values.
 */
namespace Gallerel.Libraries.Model.Api.v4.Status
{
    /// <summary>
    ///     The status types
    /// </summary>
    [System.Flags]
    public enum PartStatusCode
    {
        NOTHING_TO_MONITOR = -1,
        OK = 0,
        INFORMATION = 1,
        WARNING = 2,
        ERROR = 4,
        CRITICAL = 8,
        UNAVAILABLE = 16 + ERROR,
        CONNECTION_ERROR = 32 + ERROR,
        Critical = CRITICAL,
        Warning = WARNING,
        Error = ERROR,
        None = 64,
        Unavailable = UNAVAILABLE,
        Failed = ERROR
    };
}
