using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    /// <summary>
    /// Model for showing Availability Group Replicas
    /// </summary>
    public class Replica
    {
        /// <summary>
        /// Id of the Replica
        /// </summary>
        public System.Guid ReplicaId { get; set; }

        /// <summary>
        /// The name of the server part of node name
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Determines if the current node is the Primary node
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// The availability mode of the node, synchronous or asynchronous. Mode does not apply to secondary node.
        /// </summary>
        public AvailabilityMode AvailabilityMode { get; set; }

        /// <summary>
        /// Sets the failover mode to choose for databases on specific availability replica. The failover mode does not apply to secondary node.
        /// </summary>
        public FailoverMode FailoverMode { get; set; }

        /// <summary>
        /// Used to specify whether the databases on the current primary availability replica will accept connections from clients.
        /// </summary>
        public AllowConnection PrimaryRoleAllowConnections { get; set; }

        /// <summary>
        /// Used to specify whether the databases on the secondary availability replica will accept connections from clients.
        /// </summary>
        public AllowConnection SecondaryRoleAllowConnections { get; set; }

        /// <summary>
        /// Used to specify the database seeding mode for an Availability Group.
        /// Manual seeding requires that you manually copy the primary database to the secondary replica.
        /// Automatic seeding requires the database to be in Full recovery mode and will forcefully replace the secondary database during join and synchronizing operation.
        /// </summary>
        public SeedingMode SeedingMode { get; set; }

        /// <summary>
        /// List of Databases in the Availaibility Group for the different nodes.
        /// </summary>
        public List<Database> Databases { get; set; }
    }
}
