/*
 * Stored system user with licensing and access codes and the audit entries that belong to it. Its
 * last logon time comes from those audits rather than from a stored field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbSystemUser : DbCreatedChangedItem, IUsername
    {        
        public DbSystemUser()
        { }

        public Guid SystemUserId { get; set; }
        public string Username { get; set; }
        public string FullName { get; set; }
        public DateTimeOffset CreatedOn { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsLicensed { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// These codes stay raw nullable ints, so null means no value was recorded.
        /// </summary>
        public int? UserLicenseType { get; set; }
        public int? CALType { get; set; }
        public int? AccessMode { get; set; }

        // Navigation property
        public List<DbSystemUserAudit> Audits { get; set; }
                
        /// <summary>
        /// Returns the CreatedOn of whichever audit sits first in the list. Nothing here sorts the
        /// list, so the result is the latest logon only if the list was filled newest first. With a
        /// null or empty Audits it returns null.
        /// </summary>
        public DateTimeOffset? LastLogon
        {
            get
            {
                if (Audits != null && Audits.Count > 0)
                {
                    return Audits.First().CreatedOn;
                }

                return null;
            }
        }
    }
}
