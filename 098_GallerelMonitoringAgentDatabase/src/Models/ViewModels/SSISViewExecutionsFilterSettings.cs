using Gallerel.MonitoringAgent.Database.Models.SSIS;

using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// Filter settings for list SSIS Executions.
    /// </summary>
    public class SSISViewExecutionsFilterSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SSISViewExecutionsFilterSettings" /> class.
        /// </summary>
        public SSISViewExecutionsFilterSettings()
        {
            // Null means no filter on that field; paging starts at 1, not 0.
            DateTimeFrom = null;
            DateTimeTo = null;
            Page = 1;
            MachineName = null;
            PackageName = null;
            Status = null;
        }

        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        public string PackageName { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public ExecutionStatus? Status { get; set; }

        /// <summary>
        /// Gets or sets the date time from.
        /// </summary>
        /// <value>The date time from.</value>
        public DateTime? DateTimeFrom { get; set; }

        /// <summary>
        /// Gets or sets the date time to.
        /// </summary>
        /// <value>The date time to.</value>
        public DateTime? DateTimeTo { get; set; }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>The page.</value>
        public int Page { get; set; }
    }
}
