using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// SQL SPID Locks View.
    /// </summary>
    public class SqlSPIDLocksView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlSPIDLocksView"/> class.
        /// </summary>
        public SqlSPIDLocksView()
        {
            // An empty list is set so that views can enumerate SPIDLocks without a null check.
            this.SPIDLocks = new List<SPIDLock>();
        }

        /// <summary>
        /// Gets or sets the SPID locks.
        /// </summary>
        /// <value>The SPID locks.</value>
        public List<SPIDLock> SPIDLocks { get; set; }

        public bool Status { get; set; }
    }
}
