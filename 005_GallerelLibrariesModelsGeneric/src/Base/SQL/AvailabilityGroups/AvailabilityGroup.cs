using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    /// <summary>
    /// Model for showing provisionining of (AlwaysOn) Availability Groups
    /// </summary>
    public class AvailabilityGroup
    {
        /// <summary>
        /// Id of the group
        /// </summary>
        public System.Guid AvailabilityGroupId { get; set; }
        /// <summary>
        /// Name of the group
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A value indicating weither Distributed Transaction Coordination (DTC) support is enabled for this availibility group
        /// </summary>
        public bool DtcSupport { get; set; }

        /// <summary>
        /// List of Availaibility Group Listeners.
        /// </summary>
        public List<Listener> Listeners { get; set; }

        /// <summary>
        /// List of Availaibility Group Replicas.
        /// </summary>
        public List<Replica> Replicas { get; set; }

        /// <summary>
        /// Gets the primary Replica for current Availibility Group
        /// </summary>
        /// <returns></returns>
        public Replica GetPrimaryReplica()
        {
            // Single throws unless exactly one replica has IsPrimary set, so zero or several
            // primaries fail here. A null Replicas list also throws.
            return Replicas.Single(ag => ag.IsPrimary);
        }

        /// <summary>
        /// Gets the secondary Replicas for current Availibility Group. If there are no secondary Replicas this will return an empty list.
        /// </summary>
        /// <returns></returns>
        public List<Replica> GetSecondaryReplicas()
        {
            // Every replica not marked primary counts as secondary, in Replicas order. The list is
            // empty when the primary is the only replica.
            return Replicas.Where(ag => ag.IsPrimary == false).ToList();
        }
    }
}
