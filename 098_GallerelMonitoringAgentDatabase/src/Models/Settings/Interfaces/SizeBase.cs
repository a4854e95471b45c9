using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces
{
    /// <summary>
    /// Class SizeBase.
    /// Abstract base class used as a base for size checks.
    /// </summary>
    public abstract class SizeBase : ISizeBase
    {
        /// <summary>
        /// Gets or sets the warning size in megabytes.
        /// </summary>
        /// <value>The warning size in megabytes.</value>
        public long WarningSizeMB { get; set; }

        /// <summary>
        /// Gets or sets the error size in megabytes.
        /// </summary>
        /// <value>The error size in megabytes.</value>
        public long ErrorSizeMB { get; set; }

        /// <summary>
        /// Gets or sets the transaction log warning size in megabytes.
        /// </summary>
        /// <value>The transaction log warning size in megabytes.</value>
        public long TransactionLogWarningSizeMB { get; set; }

        /// <summary>
        /// Gets or sets the transaction log error size in megabytes.
        /// </summary>
        /// <value>The transaction log error size in megabytes.</value>
        public long TransactionLogErrorSizeMB { get; set; }

    }

}
