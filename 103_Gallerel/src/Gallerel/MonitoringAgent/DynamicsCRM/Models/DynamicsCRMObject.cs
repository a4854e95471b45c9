using System;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models
{
    /// <summary>
    /// One monitored Dynamics CRM instance: its settings, and (not saved) the state its request
    /// work item keeps: the stored instance row, the run flags and the last error of each step.
    /// </summary>
    public class DynamicsCRMObject
    {
        public string Name { get; set; }
        public string OrganizationUri { get; set; }
        public string Username { get; set; }
        public ProtectedString Password { get; set; }

        /// <summary>
        /// Seconds between two runs of the instance's request work item.
        /// </summary>
        public double PollingInterval { get; set; } = 60;

        public LicenseUsage LicenseUsage { get; set; }
        public WorkflowOptions WorkflowOptions { get; set; }
        public InactiveUserOptions InactiveUserOptions { get; set; }
        public List<SpecificUser> InactiveUserSpecifics { get; set; }
        public List<SpecificTime> WorkflowSpecifics { get; set; }
        public List<SpecificTime> ProcessingStepSpecifics { get; set; }

        [JsonIgnore]
        public int ApplicationId { get; set; }

        [JsonIgnore]
        public Application Application => new Application { ApplicationId = ApplicationId, Name = Name };

        [JsonIgnore]
        public DbDynamicsInstance DynamicsInstance { get; set; }

        [JsonIgnore]
        public string Version => DynamicsInstance?.Version;

        [JsonIgnore]
        public bool IsUpdated { get; set; }

        [JsonIgnore]
        public int RunCount { get; set; }

        [JsonIgnore]
        public string Error { get; set; }

        [JsonIgnore]
        public CrmConnectionError WorkflowsError { get; set; }

        [JsonIgnore]
        public CrmConnectionError ProcessingStepsError { get; set; }

        [JsonIgnore]
        public CrmConnectionError AuditLogUserLoginsError { get; set; }

        [JsonIgnore]
        public CrmConnectionError LicenseInformationError { get; set; }
    }

    /// <summary>
    /// A failed read from CRM: the first failure's time and the latest exception.
    /// </summary>
    public class CrmConnectionError
    {
        public Exception Exception { get; set; }
        public DateTime UtcDateTime { get; set; }
    }

    /// <summary>
    /// The same instance is the same name at the same organization address, both ignoring case.
    /// </summary>
    public class DynamicsCRMObjectComparer : IEqualityComparer<DynamicsCRMObject>
    {
        public bool Equals(DynamicsCRMObject x, DynamicsCRMObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.OrganizationUri, y.OrganizationUri, true) == 0;
        }

        public int GetHashCode(DynamicsCRMObject obj)
        {
            return (obj.Name ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (obj.OrganizationUri ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
