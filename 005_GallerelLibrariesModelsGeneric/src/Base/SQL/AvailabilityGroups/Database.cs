namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    /// <summary>
    /// Model for showing database provisionining
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Id of the database
        /// </summary>
        public System.Guid DatabaseId { get; set; }

        /// <summary>
        /// Name of the database
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// True if the database is local on the Host
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Current synchronization state for the database, only applies when current database is not local on the Host
        /// </summary>
        public SynchronizationState SynchronizationState { get; set; }

        /// <summary>
        /// Current synchronization health for the database, only applies when current database is not local on the host
        /// </summary>
        public SynchronizationHealth SynchronizationHealth { get; set; }

        /// <summary>
        /// The current state of the database.
        /// </summary>
        public DatabaseState? DatabaseState { get; set; }

        /// <summary>
        /// Determines whether or not the database is suspended.
        /// </summary>
        public bool IsSuspended { get; set; }

        /// <summary>
        /// If the database is suspended, shows the reason why the database is suspended
        /// </summary>
        public SuspendedReason? SuspendedReason { get; set; }
    }
}
