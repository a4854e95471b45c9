/*
 * Records one server's collected applications and resources, along with the collection time, the
 * configuration revision and the polling interval. It also stores the server's primary application
 * id and its certificate application ids. The constructor copies every sequence into an array
 * once, so the snapshot no longer depends on the caller's collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots
{
    internal sealed class ServerSourceSnapshot
    {
        internal ServerSourceSnapshot(
            ServerSnapshotKey key,
            IEnumerable<Application> applications,
            IEnumerable<Resource> resources,
            DateTime collectedUtc,
            long configurationRevision,
            int pollingIntervalSeconds,
            int primaryApplicationId,
            IEnumerable<int> certificateApplicationIds)
        {
            // Key, applications and resources are required and throw ArgumentNullException when
            // null, while a null list of certificate ids becomes empty.
            this.Key = key ?? throw new ArgumentNullException(nameof(key));
            this.Applications = (applications ?? throw new ArgumentNullException(nameof(applications))).ToArray();
            this.Resources = (resources ?? throw new ArgumentNullException(nameof(resources))).ToArray();
            // CollectedUtc is stored as passed; its Kind is not checked.
            this.CollectedUtc = collectedUtc;
            this.ConfigurationRevision = configurationRevision;
            this.PollingIntervalSeconds = pollingIntervalSeconds;
            this.PrimaryApplicationId = primaryApplicationId;
            this.CertificateApplicationIds = (certificateApplicationIds ?? Enumerable.Empty<int>()).ToArray();
        }

        internal Application[] Applications { get; }

        internal int[] CertificateApplicationIds { get; }

        internal DateTime CollectedUtc { get; }

        internal long ConfigurationRevision { get; }

        internal ServerSnapshotKey Key { get; }

        internal int PollingIntervalSeconds { get; }

        internal int PrimaryApplicationId { get; }

        /// <summary>
        /// The arrays are exposed directly, so a holder can still replace their elements.
        /// </summary>
        internal Resource[] Resources { get; }
    }
}
