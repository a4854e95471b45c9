/*
 * Stores monitor-agent configuration backups with their bytes GZip-compressed in the database and
 * kept plain in memory. Insert fills in hash, size and version from the uncompressed bytes before
 * compressing them, and every read that returns a full backup decompresses it again. The cleanup
 * methods delegate to the data context, and CleanupSupersededVersions asks
 * MonitorAgentConfigurationVersionRules which versions to remove.
 */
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
    public class MonitorAgentConfigurationBackupManager : Interfaces.BaseManager
    {
        private readonly MonitorAgentConfigurationBackups databaseContext;

        /// <summary>
        /// Target type for reading only the Version property out of a configuration JSON; other
        /// fields are ignored.
        /// </summary>
        public class ConfigVersion
        {
            public string Version { get; set; }
        }

        public MonitorAgentConfigurationBackupManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
        {
            this.databaseContext = new MonitorAgentConfigurationBackups(databaseConnectionString, currentUser);
        }

        public string GetHash(Byte[] configuration)
        {
            using (var md5 = MD5.Create())
            {
                // Produces the MD5 of the bytes as 32 uppercase hex characters. BitConverter
                // returns the bytes as hex pairs joined by dashes, and the dashes are removed.
                var hash = BitConverter.ToString(md5.ComputeHash(configuration)).Replace("-", "");

                return hash;
            }
        }

        public MonitorAgentConfigurationBackup Insert(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            // Hash, size and version are all taken before the bytes are compressed further down,
            // so they describe the plain configuration. A caller-supplied hash is kept.
            if (string.IsNullOrEmpty(sourceConfigurationBackup.Hash))
            {
                sourceConfigurationBackup.Hash = this.GetHash(sourceConfigurationBackup.Configuration);
            }

            // A positive size from the caller is kept. Otherwise the size is the byte count of the
            // uncompressed configuration.
            if (sourceConfigurationBackup.Size <= 0 && sourceConfigurationBackup.Configuration != null)
            {
                sourceConfigurationBackup.Size = (long)sourceConfigurationBackup.Configuration.Length;
            }

            // Only a missing version is read from the configuration itself: the bytes are decoded
            // as UTF-8 JSON and a Version property is taken if present. Otherwise Version stays
            // null.
            if (sourceConfigurationBackup.Version == null && sourceConfigurationBackup.Configuration != null)
            {
                // Try to pick it up...
                var configVersion = JsonConvert.DeserializeObject<ConfigVersion>(Encoding.UTF8.GetString(sourceConfigurationBackup.Configuration));

                if (configVersion != null && configVersion.Version != null)
                {
                    sourceConfigurationBackup.Version = configVersion.Version;
                }
            }

            // A null or empty configuration is stored as it is.
            sourceConfigurationBackup.Configuration = Compress(sourceConfigurationBackup.Configuration);

            // The inserted row comes back compressed, so it is decompressed before returning and
            // the caller gets plain bytes.
            return this.DecompressConfiguration(this.databaseContext.Insert(sourceConfigurationBackup, GetGuid(correlationId)));
        }

        /// <summary>
        /// Updates an existing MonitorAgentConfigurationBackup (typically used to update the Note after creation).
        /// </summary>
        public MonitorAgentConfigurationBackup Save(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            // Update receives the object as given. The returned row is decompressed as in Insert.
            return this.DecompressConfiguration(this.databaseContext.Update(sourceConfigurationBackup, GetGuid(correlationId)));
        }

        /// <summary>
        /// Cleanup MonitorAgentConfigurationBackup rows (keep only the latest x messages per source system).
        /// </summary>
        public void Cleanup(Guid correlationId)
        {
            this.databaseContext.Cleanup(GetGuid(correlationId));
        }

        /// <summary>
        /// Purges the configuration backups for Monitor-Agent versions below the current
        /// supported range, as declared by <see cref="MonitorAgentConfigurationVersionRules"/>.
        /// </summary>
        /// <param name="result">Receives the per-version purge counts.</param>
        public void CleanupSupersededVersions(MonitorAgentConfigurationBackupCleanupResult result)
        {
            // The minimum major version is passed into the query, and the rules then pick the
            // superseded backups and one current backup id per agent.
            var selection = MonitorAgentConfigurationVersionRules.SelectSuperseded(this.databaseContext.SelectAllVersionInfo(MonitorAgentConfigurationVersionRules.MinimumSupportedMajorVersion));

            // When there is nothing to purge, DeleteSuperseded is not called and result is left
            // untouched.
            if (selection.Superseded.Count == 0)
            {
                return;
            }

            // Deletion gets the current backup id per agent along with the list, and the data
            // context fills in result.
            this.databaseContext.DeleteSuperseded(selection.Superseded, selection.CurrentBackupIdByMonitorAgentId, result);
        }

        /// <summary>
        /// Deletes a MonitorAgentConfigurationBackup.
        /// </summary>
        public void Delete(MonitorAgentConfigurationBackup sourceConfigurationBackup, Guid correlationId)
        {
            this.databaseContext.Delete(sourceConfigurationBackup, GetGuid(correlationId));
        }

        public MonitorAgentConfigurationBackup GetByMonitorAgentConfigurationBackupId(int id)
        {
            return this.DecompressConfiguration(this.databaseContext.SelectById(id));
        }

        public List<MonitorAgentConfigurationBackup> GetAllLightLatest()
        {
            return this.databaseContext.SelectAllLightLatest();
        }

        public List<MonitorAgentConfigurationBackup> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = null, List<int> monitorAgentIds = null, string orderBy = null)
        {
            return this.databaseContext.SelectAll(includeDeleted, numberOfItems, page, filter, monitorAgentIds, orderBy);
        }

        public int CountAll(bool includeDeleted = false, string filter = null, List<int> monitorAgentIds = null)
        {
            return this.databaseContext.CountAll(includeDeleted, filter, monitorAgentIds);
        }
        private static Byte[] Compress(Byte[] bytes)
        {
            // Null and empty arrays pass through untouched. DecompressConfiguration skips the same
            // cases, so both round-trip unchanged.
            return bytes == null || bytes.Length == 0 ? bytes : GZipCompressor.Compress(bytes);
        }

        private MonitorAgentConfigurationBackup DecompressConfiguration(MonitorAgentConfigurationBackup customValues)
        {
            if (customValues != null && customValues.Configuration != null && customValues.Configuration.Length > 0)
            {
                // Replaces the bytes on the same object and returns it. A null backup returns
                // null.
                customValues.Configuration = GZipCompressor.Decompress(customValues.Configuration);
            }

            return customValues;
        }
    }
}
