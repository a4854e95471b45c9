using System;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Members before DeleteInformation take implicit values 0 to 4 in declaration order, so
    /// inserting one shifts every later value.
    /// </summary>
    [Serializable]
    public enum LogAuditLevel
    {
        /// <summary>
        /// Debug
        /// </summary>
        Debug,

        /// <summary>
        /// Information
        /// </summary>
        Information,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,

        /// <summary>
        /// Error
        /// </summary>
        Error,

        /// <summary>
        /// Critical
        /// </summary>
        Critical,

        /// <summary>
        /// Log Audit Information was deleted
        /// </summary>
        DeleteInformation = 99,
    }
}
