using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Shared span parsing for the backup checks; subclasses add their own rules around it.
    /// </summary>
    public abstract class SqlServerBackupBase
    {
        /// <summary>
        /// Gets or sets the time span for the actual check operation. This acts as a "time out"
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the time span for the actual check operation. This acts as a "time out"
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Indicates that the item is valid
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public virtual bool IsValid(List<Error> errors)
        {
            // Parse times
            if (!System.TimeSpan.TryParse(WarningTimeSpan, out _))
            {
                // Both spans are checked independently, so a configuration can get two errors. No
                // check is made that the warning span is shorter than the error span.
                errors.Add(new Error
                {
                    Code = "BAKUP-04",
                    Title = "Invalid configuration",
                    Message = "Invalid backup Warning Time Span: " + WarningTimeSpan
                });
            }

            if (!System.TimeSpan.TryParse(ErrorTimeSpan, out _))
            {
                errors.Add(new Error
                {
                    Code = "BAKUP-05",
                    Title = "Invalid configuration",
                    Message = "Invalid backup Error Time Span: " + ErrorTimeSpan
                });
            }

            // Returns false whenever the shared list is non-empty, not only for errors added here.
            return errors.Count == 0;
        }
    }
}
