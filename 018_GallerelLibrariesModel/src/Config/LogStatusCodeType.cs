namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the log status code types of an <see cref="Event">Event</see> object.
    /// </summary>
    /// <remarks>
    /// Each <see cref="LogStatusCodeType">LogStatusCodeType</see> is mapped to a color representation as below:
    /// - None: Informational, Blue
    /// - Information: Informational, Blue
    /// - Success: Successful, Green
    /// - Warning: Warning, Yellow
    /// - Error: Error, Red
    /// </remarks>
    public enum LogStatusCodeType
    {
        /// <summary>
        /// Non-existing status
        /// </summary>
        None = 0,
        /// <summary>
        /// Information, nothing wrong here
        /// </summary>
        Information = 1,
        /// <summary>
        /// Success
        /// </summary>
        Success = 2,
        /// <summary>
        /// There was a warning, something may have gone wrong.
        /// </summary>
        Warning = 3,
        /// <summary>
        /// There was an error, something has gone wrong.
        /// </summary>
        Error = 4,
        Unknown = None,
        Warning_NotOK = Warning,
        Information_OK = Information,
        NotSet = None,
        AlmostFailedProcess = 5,
        FailedProcess = 6,
        OutOfSequence = 7,
        Debug = 8
    }
}
