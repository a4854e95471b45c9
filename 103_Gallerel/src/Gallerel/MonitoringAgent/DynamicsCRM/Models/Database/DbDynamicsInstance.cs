/*
 * Stored record of one monitored Dynamics instance: its address, its version with the time that
 * version was checked, and its license data with its own check time. LicenseInformation is built
 * from the license fields.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbDynamicsInstance: DbCreatedChangedItem
    {        
        public Guid DynamicsInstanceId { get; set; }
        public string Uri { get; set; }

        public string Version { get; set; }
        public DateTimeOffset? VersionChecked { get; set; }

        public string LicenseTypeId { get; set; }
        /// <summary>
        /// The counts stay null until a license check fills them, and LicenseInformation needs both
        /// to be set.
        /// </summary>
        public int? LicenseAvailableCount { get; set; }
        public int? LicenseUsingCount { get; set; }
        public DateTimeOffset? LicenseChecked { get; set; }

        public DbDynamicsInstance()
        { }        
    }
}
