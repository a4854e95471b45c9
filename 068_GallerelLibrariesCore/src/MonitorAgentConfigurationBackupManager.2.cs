using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Libraries.Core
{
    public class MonitorAgentConfigurationBackupManager : BaseManager
    {
        private readonly MonitorAgentConfigurationBackups databaseContext;

        public MonitorAgentConfigurationBackupManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
        {
            databaseContext = new MonitorAgentConfigurationBackups(databaseConnectionString, currentUser);
        }

        /// <summary>
        /// Example: a 16-byte MD5 hash becomes 32 uppercase hex characters once dashes are removed.
        /// </summary>
        public string GetHash(byte[] configuration)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(configuration);
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        public MonitorAgentConfigurationBackup Insert(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            // Hash and size are taken from the uncompressed configuration, before compression
            // below.
            if (string.IsNullOrEmpty(sourceConfigurationBackup.Hash))
            {
                sourceConfigurationBackup.Hash = GetHash(sourceConfigurationBackup.Configuration);
            }

            // Size is only filled when not supplied, and reflects the uncompressed length.
            if (sourceConfigurationBackup.Size <= 0 && sourceConfigurationBackup.Configuration != null)
            {
                sourceConfigurationBackup.Size = sourceConfigurationBackup.Configuration.Length;
            }

            // The version is read from the configuration JSON; a configuration without a Version
            // field leaves it null, which later counts as superseded.
            if (sourceConfigurationBackup.Version == null && sourceConfigurationBackup.Configuration != null)
            {
                ConfigVersion configVersion = JsonConvert.DeserializeObject<ConfigVersion>(Encoding.UTF8.GetString(sourceConfigurationBackup.Configuration));

                if (configVersion != null && configVersion.Version != null)
                {
                    sourceConfigurationBackup.Version = configVersion.Version;
                }
            }

            // Stored compressed; the inserted row is decompressed again so callers always receive
            // plain bytes.
            sourceConfigurationBackup.Configuration = Compress(sourceConfigurationBackup.Configuration);

            return DecompressConfiguration(databaseContext.Insert(sourceConfigurationBackup, GetGuid(correlationId)));
        }

        public MonitorAgentConfigurationBackup Save(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            // Unlike Insert, the configuration is passed as is and not compressed here.
            return DecompressConfiguration(databaseContext.Update(sourceConfigurationBackup, GetGuid(correlationId)));
        }

        public void Cleanup(Guid correlationId)
        {
            databaseContext.Cleanup(GetGuid(correlationId));
        }

        /// <summary>
        /// Removes monitor-agent configuration backups whose version is below the supported major version,
        /// as selected by <see cref="MonitorAgentConfigurationVersionRules.SelectSuperseded"/>.
        /// </summary>
        /// <param name="result">Collects what was removed for the caller to report.</param>
        public void CleanupSupersededVersions(MonitorAgentConfigurationBackupCleanupResult result)
        {
            var storedBackups = databaseContext.SelectAllVersionInfo(MonitorAgentConfigurationVersionRules.MinimumSupportedMajorVersion);
            var selection = MonitorAgentConfigurationVersionRules.SelectSuperseded(storedBackups);

            // Nothing to delete, so the data layer is not called.
            if (selection.Superseded.Count == 0)
            {
                return;
            }

            databaseContext.DeleteSuperseded(selection.Superseded, selection.CurrentBackupIdByMonitorAgentId, result);
        }

        public void Delete(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            databaseContext.Delete(sourceConfigurationBackup, GetGuid(correlationId));
        }

        public MonitorAgentConfigurationBackup GetByMonitorAgentConfigurationBackupId(int id)
        {
            return DecompressConfiguration(databaseContext.SelectById(id));
        }

        public List<MonitorAgentConfigurationBackup> GetAllLightLatest()
        {
            return databaseContext.SelectAllLightLatest();
        }

        public List<MonitorAgentConfigurationBackup> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = null, List<int> monitorAgentIds = null, string orderBy = null)
        {
            return databaseContext.SelectAll(includeDeleted, numberOfItems, page, filter, monitorAgentIds, orderBy);
        }

        public int CountAll(bool includeDeleted = false, string filter = null, List<int> monitorAgentIds = null)
        {
            return databaseContext.CountAll(includeDeleted, filter, monitorAgentIds);
        }

        private static byte[] Compress(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return bytes;

            return GZipCompressor.Compress(bytes);
        }

        private MonitorAgentConfigurationBackup DecompressConfiguration(MonitorAgentConfigurationBackup customValues)
        {
            if (customValues != null && customValues.Configuration != null && customValues.Configuration.Length > 0)
            {
                customValues.Configuration = GZipCompressor.Decompress(customValues.Configuration);
            }

            return customValues;
        }

        public class ConfigVersion
        {
            public string Version { get; set; }
        }
    }

    /// <summary>
    /// The outcome of the monitor-agent backup version pass: what to delete and the current backup per agent.
    /// </summary>
    public class MonitorAgentConfigurationBackupSelection
    {
        /// <summary>Backups to delete.</summary>
        public List<MonitorAgentConfigurationBackupVersionInfo> Superseded { get; } = new List<MonitorAgentConfigurationBackupVersionInfo>();

        /// <summary>Per agent, the backup to keep: its first supported row.</summary>
        public Dictionary<int, int> CurrentBackupIdByMonitorAgentId { get; } = new Dictionary<int, int>();
    }

    /// <summary>
    /// The support rule for monitor-agent configuration backups: a backup whose version has a major below
    /// <see cref="MinimumSupportedMajorVersion"/> is superseded and is removed when its agent has a supported
    /// backup or is deleted.
    /// </summary>
    public static class MonitorAgentConfigurationVersionRules
    {
        /// <summary>The major version below which a backup is superseded.</summary>
        public const int MinimumSupportedMajorVersion = 9;

        /// <summary>The minimum supported 3-part version corresponding to <see cref="MinimumSupportedMajorVersion"/>.</summary>
        public static string MinimumSupportedVersion { get { return MinimumSupportedMajorVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".0.0"; } }

        /// <summary>
        /// True if the version is missing, or has at least three parts and a major below the floor.
        /// </summary>
        public static bool IsSuperseded(string version)
        {
            // A missing version is always superseded.
            if (version == null)
            {
                return true;
            }

            string[] parts = version.Split('.');

            // Versions with fewer than three parts are never superseded, e.g. "8.1" is kept even
            // though its major is below 9.
            if (parts.Length < 3)
            {
                return false;
            }

            int major;
            return TryGetMajorVersion(parts, out major) && major < MinimumSupportedMajorVersion;
        }

        /// <summary>True if the version's major is at or above the floor.</summary>
        public static bool IsCurrent(string version)
        {
            if (version == null)
            {
                return false;
            }

            int major;
            // No part count is required here, so "9" or "10.1" is current while "8" is neither
            // current nor superseded.
            return TryGetMajorVersion(version.Split('.'), out major) && major >= MinimumSupportedMajorVersion;
        }

        /// <summary>
        /// Partitions monitor-agent backups into rows to remove and one current backup to protect per agent.
        /// An agent with only unsupported backups that is not deleted is left untouched.
        /// </summary>
        /// <param name="backups">All stored backups (version and agent id per row).</param>
        /// <returns>The backups to delete and, per agent, the supported backup to protect.</returns>
        public static MonitorAgentConfigurationBackupSelection SelectSuperseded(IEnumerable<MonitorAgentConfigurationBackupVersionInfo> backups)
        {
            var selection = new MonitorAgentConfigurationBackupSelection();

            if (backups == null)
            {
                return selection;
            }

            // Two passes: the first finds each agent's first current backup in enumeration order,
            // so the order of the input decides which one is protected.
            foreach (var backup in backups)
            {
                if (IsCurrent(backup.Version) && !selection.CurrentBackupIdByMonitorAgentId.ContainsKey(backup.MonitorAgentId))
                    selection.CurrentBackupIdByMonitorAgentId.Add(backup.MonitorAgentId, backup.MonitorAgentConfigurationBackupId);
            }

            // A superseded backup is removed only if its agent has a current backup or is deleted;
            // otherwise an agent's only backups are kept.
            foreach (var backup in backups)
            {
                if (IsSuperseded(backup.Version) && (selection.CurrentBackupIdByMonitorAgentId.ContainsKey(backup.MonitorAgentId) || backup.MonitorAgentIsDeleted))
                    selection.Superseded.Add(backup);
            }

            return selection;
        }

        private static bool TryGetMajorVersion(string[] parts, out int majorVersion)
        {
            // Only leading spaces and a sign are accepted, so "v9.0.0" fails to parse and is
            // neither current nor superseded.
            return int.TryParse(parts[0].Trim(' '), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out majorVersion);
        }
    }
}
