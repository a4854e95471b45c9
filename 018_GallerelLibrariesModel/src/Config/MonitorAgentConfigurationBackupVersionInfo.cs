using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a version of a <see cref="MonitorAgentConfigurationBackup"/> for transfer between server and client.
    /// </summary>
    [Serializable]
    public class MonitorAgentConfigurationBackupVersionInfo
    {
        /// <summary>
        /// Parameterless constructor so serializers can create the object.
        /// </summary>
        public MonitorAgentConfigurationBackupVersionInfo() { }

        /// <summary>
        /// Unlike the entity, ids here are non-nullable, so an unsaved backup shows as 0.
        /// </summary>
        public int MonitorAgentConfigurationBackupId { get; set; }
        public int MonitorAgentId { get; set; }
        public string Version { get; set; }
        public bool Pinned { get; set; }
        /// <summary>
        /// Lets a client list versions whose agent has been deleted.
        /// </summary>
        public bool MonitorAgentIsDeleted { get; set; }
    }
}
