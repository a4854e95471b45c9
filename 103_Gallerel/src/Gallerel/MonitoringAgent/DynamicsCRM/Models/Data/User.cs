using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
    /// <summary>
    /// A CRM user and the time of the latest login found in the audit log.
    /// </summary>
    public class User
    {
        public Guid UserId { get; set; }
        public DateTime? LastLogon { get; set; }
    }
}
