/*
 * Holds workflow monitor statuses for an integration. IntegrationMonitorStatus carries one status
 * code for one log view. IntegrationMonitorStatuses holds a list of MonitorStatus items and
 * derives a count for each status from it. The counts are not stored: every read scans the list
 * again, so a count always matches the list's current contents and costs one pass over it.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Status in Workflow monitoring for an Integration.
    /// </summary>
    public class IntegrationMonitorStatus
    {
        public IntegrationMonitorStatus()
        {
        }

        /// <summary>
        /// Gets or Sets Integration Id.
        /// </summary>
        public int IntegrationId { get; set; }

        /// <summary>
        /// Gets or Sets Log View Id.
        /// </summary>
        public int MessageViewId { get; set; }

        /// <summary>
        /// Gets or Sets Status Code.
        /// </summary>
        public MonitorStatusCode? StatusCode { get; set; }
    }

    /// <summary>
    /// Status in Workflow monitoring for an Integration - Represents a collection of monitor statuses for all Log Views.
    /// </summary>
    public class IntegrationMonitorStatuses
    {
        public IntegrationMonitorStatuses()
        {
        }

        /// <summary>
        /// Gets or Sets Integration Id.
        /// </summary>
        public int IntegrationId { get; set; }

        /// <summary>
        /// Statuses for the integration's log views; may be null, in which case every count below
        /// is 0.
        /// </summary>
        public List<MonitorStatus> MonitorStatuses { get; set; }

        /// <summary>
        /// Get number of views with OK status.
        /// </summary>
        public int ViewsOk
        {
            get
            {
                // Each status matches at most one count property, since each property tests for a
                // different code and only ViewsNothingToMonitor counts a null code.
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.OK) : 0;
            }
        }

        /// <summary>
        /// Get number of views with ERROR status.
        /// </summary>
        public int ViewsError
        {
            get
            {
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.ERROR) : 0;
            }
        }

        /// <summary>
        /// Get number of views with WARNING status.
        /// </summary>
        public int ViewsWarning
        {
            get
            {
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.WARNING) : 0;
            }
        }

        /// <summary>
        /// Get number of views with UNAVAILABLE status.
        /// </summary>
        public int ViewsUnavailable
        {
            get
            {
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.UNAVAILABLE) : 0;
            }
        }

        /// <summary>
        /// Get number of views with CONNECTION_ERROR status.
        /// </summary>
        public int ViewsConnectionError
        {
            get
            {
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.CONNECTION_ERROR) : 0;
            }
        }

        /// <summary>
        /// Get number of views with nothing to monitor status.
        /// </summary>
        public int ViewsNothingToMonitor
        {
            get
            {
                // A missing status code counts the same as NOTHING_TO_MONITOR; for example
                // statuses [null, NOTHING_TO_MONITOR, OK] give 2 here and 1 in ViewsOk.
                return this.MonitorStatuses != null ? this.MonitorStatuses.Count(i => !i.StatusCode.HasValue || i.StatusCode == MonitorStatusCode.NOTHING_TO_MONITOR) : 0;
            }
        }
    }
}
