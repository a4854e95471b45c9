using Gallerel.Libraries.Model.Api.v4.Status;
using Gallerel.Libraries.Model.Config;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Class ActionStatus
    /// </summary>
    public enum ActionStatus
    {
        /// <summary>
        /// Saved
        /// </summary>
        Saved = 0,
        /// <summary>
        /// Deleted
        /// </summary>
        Deleted = 1,
        /// <summary>
        /// Cloned
        /// </summary>
        Cloned = 2,
        Restored = 3,
        Failed = 4,
        Success = 5,
        restored = Restored,
        deleted = Deleted,
        DELETED = Deleted,
        RESTORED = Restored,
        Failure = Failed,
        DBDeleted = 6,
        OK = 7,
        ok = OK,
        removed = Deleted,
        Completed = 8,
        Restore = Restored,
        Delete = Deleted,
        Created = 9,
        RoleDeleted = 10,
        RoleActivated = 11,
        OnHold = 12,
        Active = 13,
        Ok = OK,
        NokTransient = 14
    }

    /// <summary>
    /// Class StatusCategory
    /// </summary>
    public enum StatusCategory
    {
        /// <summary>
        /// The logging service
        /// </summary>
        LoggingService,
        /// <summary>
        /// The monitoring service
        /// </summary>
        MonitoringService,
        /// <summary>
        /// The database
        /// </summary>
        Database,
        /// <summary>
        /// The monitor view error
        /// </summary>
        MonitorViewError,
        /// <summary>
        /// The monitor view warning
        /// </summary>
        MonitorViewWarning,
        /// <summary>
        /// The IntegrationManager Error
        /// </summary>
        IntegrationManagerError,
        /// <summary>
        /// The integration manager warning
        /// </summary>
        IntegrationManagerWarning
    }

    /// <summary>
    /// Class StatusInformation
    /// </summary>
    public class StatusInformation
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public StatusCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public MonitorStatusCode Status { get; set; }

        /// <summary>
        /// Gets or sets the status information.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public List<StatusInformation> Information { get; set; }
    }

    /// <summary>
    /// Class StatusModel
    /// </summary>
    public class StatusModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status information.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public List<StatusInformation> Information { get; set; }
    }    
}
