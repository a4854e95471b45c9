using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a configuration backup of a <see cref="MonitorAgent"/>.
    /// </summary>
    [Serializable]
    public class MonitorAgentConfigurationBackup : ConfigCreatedChangedItem
    {
        /// <summary>
        /// The unique id of this backup entry.
        /// </summary>
        public Int32? MonitorAgentConfigurationBackupId { get; set; }

        /// <summary>
        /// The configuration as a byte array.
        /// </summary>
        public byte[]? Configuration { get; set; }

        /// <summary>
        /// The hash of the configuration.
        /// </summary>
        public string? Hash { get; set; }

        /// <summary>
        /// The size of the configuration in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Reference back to the parent MonitorAgent.
        /// </summary>
        public MonitorAgent? MonitorAgent { get; set; }

        /// <summary>
        /// The configuration version of the monitor at the time of the backup.
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// User comment for the backup.
        /// </summary>
        public string? Comment { get; set; }

        /// <summary>
        /// Indicates if this backup is pinned.
        /// </summary>
        public bool Pinned { get; set; }

        /// <summary>
        /// Returns null until the backup has been stored and given an id.
        /// </summary>
        public override Int32? GetItemId()
        {
            return MonitorAgentConfigurationBackupId;
        }

        /// <summary>
        /// Identifies the item type for config handling shared with other items.
        /// </summary>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorAgentConfigurationBackup;
        }
    }
}
