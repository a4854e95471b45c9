/*
 * Holds queue monitoring settings for a storage account: the inherited time, count and quota
 * thresholds plus exclusion filters and per-queue overrides. Update copies the general settings
 * from a storage account's queue section onto this instance, then merges that section's specific
 * queues into this instance's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings.Comparers;
using Gallerel.Libraries.Azure.Models.Storage;
using Newtonsoft.Json;

namespace Gallerel.Agent.Azure.Models
{
    public class Queue : QuotaTimeLimit
    {
        public Queue()
        {
            this.Queues = new List<Gallerel.Libraries.Azure.Models.Storage.Queue>();
            this.SpecificQueues = new List<SpecificQueueSettings>();
            this.ExcludeFilters = new List<ExcludeFilter>();
            // Defaults are a warning after one day and an error after two days, since
            // TimeSpan(days, hours, minutes, seconds) is used.
            this.WarningTimeSpan = new TimeSpan(1, 0, 0, 0);
            this.ErrorTimeSpan = new TimeSpan(2, 0, 0, 0);
            this.WarningLimit = 100;
            this.ErrorLimit = 500;
            this.Enabled = true;
        }

        /// <summary>
        /// Enable?
        /// </summary>
        public bool Enabled { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A List over Specific Queues to Monitor with own settings
        /// </summary>
        public List<SpecificQueueSettings> SpecificQueues { get; set; }

        /// <summary>
        /// Exclude queues that contains any of these filters
        /// </summary>
        public List<ExcludeFilter> ExcludeFilters { get; set; }

        /// <summary>
        /// A list of found queues on the current Account. Used for reference. Not part of configuration.
        /// </summary>
        [JsonIgnore]
        public List<Gallerel.Libraries.Azure.Models.Storage.Queue> Queues { get; set; }

        /// <summary>
        /// Requires storage and storage.Queue to be non-null; EvaluationType, WarningQuota and
        /// ErrorQuota are not touched here.
        /// </summary>
        internal void Update(StorageAccountConfiguration storage)
        {
            // Default settings
            this.Enabled = storage.Queue.Enabled;
            this.Description = storage.Queue.Description;
            // Assigns the same list instance, so later edits through either object show in both.
            this.ExcludeFilters = storage.Queue.ExcludeFilters;

            // Threshold limits
            this.WarningTimeSpan = storage.Queue.WarningTimeSpan;
            this.ErrorTimeSpan = storage.Queue.ErrorTimeSpan;

            this.WarningLimit = storage.Queue.WarningLimit;
            this.ErrorLimit = storage.Queue.ErrorLimit;

            UpdateSpecificQueues(storage);
        }

        private void UpdateSpecificQueues(StorageAccountConfiguration storage)
        {
            // Equality of specific queue entries is decided here by SpecificQueueComparer.
            var nameComparer = new SpecificQueueComparer();

            storage.Queue.SpecificQueues = storage.Queue.SpecificQueues.Where(s => storage.Queue.SpecificQueues.Contains(s, nameComparer)).ToList();

            foreach (var specificQueue in storage.Queue.SpecificQueues)
            {
                // SingleOrDefault throws if two entries in this list match one source entry under
                // the comparer.
                var exists = SpecificQueues.SingleOrDefault(ws => nameComparer.Equals(ws, specificQueue));

                // Matching entries are updated in place and new ones appended; entries missing
                // from the source are never removed.
                if (exists != null)
                {
                    exists.Update(specificQueue);
                }
                else
                {
                    // Add from source configuration
                    SpecificQueues.Add(specificQueue);
                }
            }
        }
    }
}
