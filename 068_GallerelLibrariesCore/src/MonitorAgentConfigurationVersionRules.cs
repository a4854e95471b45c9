/*
 * Sorts configuration backups into superseded and current versions using the first dot-separated
 * number of each version string. SelectSuperseded walks the backups twice. The first pass records
 * one current backup per agent, and the second marks superseded backups of agents that either have
 * such a current backup or are deleted. MonitorAgentConfigurationBackupManager hands the resulting
 * selection to the data context for deletion.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Globalization;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Cleanup selection for the outcome of one superseded-version purge.
    /// </summary>
    public class MonitorAgentConfigurationBackupSelection
    {
        /// <summary>
        /// The superseded Monitor-Agent configuration versions that should be purged.
        /// </summary>
        public List<MonitorAgentConfigurationBackupVersionInfo> Superseded { get; } = new List<MonitorAgentConfigurationBackupVersionInfo>();

        /// <summary>
        /// The current configuration backup id per Monitor-Agent (deleted or not), used to keep
        /// the latest backup as the reinstall fallback.
        /// </summary>
        public Dictionary<int, int> CurrentBackupIdByMonitorAgentId { get; } = new Dictionary<int, int>();
    }

    /// <summary>
    /// Defines which Monitor-Agent configuration backup versions Gallerel supports. Configuration
    /// backups of superseded versions are purged; Gallerel does not parse the stored JSON, and the
    /// Monitor-Agents already ignore fields they do not recognize.
    /// </summary>
    public static class MonitorAgentConfigurationVersionRules
    {
        /// <summary>
        /// The lowest supported Monitor-Agent configuration major version.
        /// </summary>
        public const int MinimumSupportedMajorVersion = 9;

        /// <summary>
        /// The lowest supported configuration version shown in UI messages.
        /// </summary>
        public static string MinimumSupportedVersion { get; } = MinimumSupportedMajorVersion.ToString(CultureInfo.InvariantCulture) + ".0.0";

        /// <summary>
        /// Returns true when the version is below the supported range.
        /// </summary>
        public static bool IsSuperseded(string version)
        {
            // A backup with no version is always treated as superseded.
            if (version == null)
            {
                return true;
            }

            var parts = version.Split('.');

            // Requires at least three parts: "8.1.0" is superseded, while "8", "8.1" and "9.0.0"
            // are not. A major part that does not parse gives false.
            return parts.Length >= 3 && TryGetMajorVersion(parts, out var majorVersion) && majorVersion < MinimumSupportedMajorVersion;
        }

        /// <summary>
        /// Returns true when the version is within the supported range.
        /// </summary>
        public static bool IsCurrent(string version)
        {
            // There is no three-part rule here, so "9" and "10.2" count as current. A version such
            // as "8.1" or "x.1.0" is neither current nor superseded, so it is never purged.
            return version != null && TryGetMajorVersion(version.Split('.'), out var majorVersion) && majorVersion >= MinimumSupportedMajorVersion;
        }

        /// <summary>
        /// Selects the configuration backups to purge: every superseded version of a Monitor-Agent
        /// that also has a current version (the latest current backup is kept as the reinstall
        /// fallback), and every superseded version of a Monitor-Agent that has been deleted. The
        /// superseded version of an active Monitor-Agent is normally superseded by a later current
        /// version, so agents upgraded from a superseded version are cleaned up after upgrading.
        /// </summary>
        /// <param name="backups">The configuration backup version information.</param>
        public static MonitorAgentConfigurationBackupSelection SelectSuperseded(IEnumerable<MonitorAgentConfigurationBackupVersionInfo> backups)
        {
            var result = new MonitorAgentConfigurationBackupSelection();

            if (backups == null)
            {
                return result;
            }

            foreach (var backup in backups)
            {
                // Only the first current backup per agent in enumeration order is recorded; later
                // ones are skipped.
                if (IsCurrent(backup.Version) && !result.CurrentBackupIdByMonitorAgentId.ContainsKey(backup.MonitorAgentId))
                {
                    result.CurrentBackupIdByMonitorAgentId.Add(backup.MonitorAgentId, backup.MonitorAgentConfigurationBackupId);
                }
            }

            // This second pass needs the complete map from the first, which is why backups is
            // enumerated twice.
            foreach (var backup in backups)
            {
                // Example: agent 3 has backup 10 at "9.1.0" and backup 7 at "8.2.0", so backup 7
                // is selected. Agent 5 has only "8.0.0" and is kept unless the agent is deleted.
                if (IsSuperseded(backup.Version) && (result.CurrentBackupIdByMonitorAgentId.ContainsKey(backup.MonitorAgentId) || backup.MonitorAgentIsDeleted))
                {
                    result.Superseded.Add(backup);
                }
            }

            return result;
        }

        private static bool TryGetMajorVersion(string[] parts, out int majorVersion)
        {
            // Spaces around the first part are trimmed and a leading sign is allowed. So " 9"
            // gives 9, and "-1" gives -1, which counts as superseded.
            return int.TryParse(parts[0].Trim(' '), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out majorVersion);
        }
    }
}
