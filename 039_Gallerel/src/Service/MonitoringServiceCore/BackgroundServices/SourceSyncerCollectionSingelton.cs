/*
 * Holds an integer-keyed dictionary of SourceSyncer instances that starts empty.
 */
using System.Collections.Generic;

using Gallerel.Service.MonitoringServiceCore.Syncers;


namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices
{
    public class SourceSyncerCollectionSingelton
    {
        /// <summary>
        /// Adding a duplicate key with Add throws, while the indexer overwrites the existing entry.
        /// </summary>
        public Dictionary<int, SourceSyncer> SourceSyncers { get; set; } = new Dictionary<int, SourceSyncer>();
    }
}
