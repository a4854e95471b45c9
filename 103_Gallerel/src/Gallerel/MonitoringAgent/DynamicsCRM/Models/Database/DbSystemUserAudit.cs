/*
 * Stored audit entry for one system user; its CreatedOn is the time DbSystemUser.LastLogon
 * reports.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database
{
    public class DbSystemUserAudit : DbCreatedChangedItem
    {        
        public DbSystemUserAudit()
        { }
                
        /// <summary>
        /// Holds the owning user's id and pairs with the SystemUser navigation property.
        /// </summary>
        public Guid SystemUserId_Internal { get; set; }

        public Guid SystemUsersAuditId { get; set; }
        public DateTimeOffset CreatedOn { get; set; }
        public int Action { get; set; }
        public int Operation { get; set; }
        public string LogText { get; set; }

        // Navigation property
        public DbSystemUser SystemUser { get; set; }    
     }
}
