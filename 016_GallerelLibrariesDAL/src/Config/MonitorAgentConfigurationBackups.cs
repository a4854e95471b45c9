/*
 * Stores, edits, lists and prunes the configuration backups of monitor agents. It uses stored
 * procedures, and inline SQL against the SourceConfigurationBackups and Sources tables for
 * version-based pruning. Insert, Update, Cleanup and Delete each wrap their database call in a
 * TransactionScope that is completed only after the call returns, so an exception leaves the scope
 * uncompleted and the work is rolled back. Every stored-procedure read goes through the private
 * Query, which splits each row into a backup and its MonitorAgent. Version pruning happens in two
 * steps. SelectAllVersionInfo returns the backups of agents that hold old or unversioned backups.
 * DeleteSuperseded then removes a given set of superseded backups in batches, checks each against
 * a current-backup id per agent, and adds the totals to a result object the caller supplies.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.Config
{
    public class MonitorAgentConfigurationBackups : Gallerel.Libraries.DAL.Base.DataAccess
    {
        public MonitorAgentConfigurationBackups(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #region Save (insert + update)
        /// <summary>
        /// Inserts a new MonitorAgentConfigurationBackup into the database
        /// </summary>
        public Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup Insert(Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, System.Guid correlationId)
        {
            Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup result;

            // Required joins an ambient transaction if one exists and otherwise starts a new one.
            // If Complete is not reached, disposing the scope rolls the work back.
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var parameters = new Dapper.DynamicParameters();

                parameters.Add("@monitorAgentId", monitorAgentConfigurationBackup.MonitorAgent.MonitorAgentId);
                parameters.Add("@configuration", monitorAgentConfigurationBackup.Configuration);
                parameters.Add("@hash", monitorAgentConfigurationBackup.Hash);
                parameters.Add("@size", monitorAgentConfigurationBackup.Size);
                parameters.Add("@version", monitorAgentConfigurationBackup.Version);
                parameters.Add("@comment", monitorAgentConfigurationBackup.Comment);
                parameters.Add("@pinned", monitorAgentConfigurationBackup.Pinned);

                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);
                // FirstOrDefault gives null when the procedure returns no row, so callers must
                // expect a null result.
                result = Query(parameters, "cnfg_MonitorAgentConfigurationBackups_Insert").FirstOrDefault();

                scope.Complete();
            }

            return result;
        }

        /// <summary>
        /// Updates the metadata of an existing MonitorAgentConfigurationBackup (pinned state, version label, comment).
        /// Immutable configuration content and its reference to MonitorAgent are left unchanged.
        /// </summary>
        public Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup Update(Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, System.Guid correlationId)
        {
            Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup result;

            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var parameters = new Dapper.DynamicParameters();

                // Only the id and the three editable fields are sent. Configuration, hash, size
                // and MonitorAgent on the passed object are ignored.
                parameters.Add("@monitorAgentConfigurationBackupId", monitorAgentConfigurationBackup.MonitorAgentConfigurationBackupId);
                parameters.Add("@version", monitorAgentConfigurationBackup.Version);
                parameters.Add("@comment", monitorAgentConfigurationBackup.Comment);
                parameters.Add("@pinned", monitorAgentConfigurationBackup.Pinned);

                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);
                // Returns the backup as read back after the update, or null when no row comes
                // back.
                result = Query(parameters, "cnfg_MonitorAgentConfigurationBackups_Update").FirstOrDefault();

                scope.Complete();
            }

            return result;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Applies the retention and pinning policy in a single SQL operation.
        /// </summary>
        public void Cleanup(System.Guid correlationId)
        {
            // All retention rules are applied by the procedure. This method only supplies the
            // audit user and correlation id, and the whole call rolls back if the procedure
            // throws.
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var parameters = new Dapper.DynamicParameters();

                parameters.Add("@correlationId", correlationId);
                parameters.Add("@domainUser", currentUser);

                using (var connection = CreateConnection())
                {
                    Dapper.SqlMapper.Execute(connection, "cnfg_MonitorAgentConfigurationBackups_Cleanup", parameters, commandTimeout: DefaultCommandTimeoutSeconds, commandType: System.Data.CommandType.StoredProcedure);
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Retrieves version-decision metadata for the backups of all MonitorAgents that have backups that could
        /// be superseded (legacy-versioned or below the minimum major version boundary)
        /// </summary>
        public List<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackupVersionInfo> SelectAllVersionInfo(int minimumCurrentMajorVersion)
        {
            // An agent qualifies if any of its backups has no version, or a version with at least
            // two dots whose part before the first dot casts to an int below the minimum. With a
            // minimum of 4, "3.2.1" gives "3" and qualifies, while "4.0.0" and the one-dot "3.2"
            // do not. A non-numeric prefix makes TRY_CAST return null, so that backup does not
            // qualify.
            using (var connection = CreateConnection())
            {
                // Every backup of a qualifying agent is returned, not only the old ones, so the
                // caller sees the agent's whole lineage. Source columns are aliased to the
                // MonitorAgent names that the model uses, and the agent's IsDeleted flag comes
                // along.
                return Dapper.SqlMapper.Query<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackupVersionInfo>(connection, @"
                    SELECT
                        B.[SourceConfigurationBackupId] AS [MonitorAgentConfigurationBackupId]
                        ,B.[SourceId] AS [MonitorAgentId]
                        ,B.[Version]
                        ,B.[Pinned]
                        ,S.[IsDeleted] AS [MonitorAgentIsDeleted]
                    FROM [SourceConfigurationBackups] B
                    JOIN [Sources] S ON (S.[SourceId] = B.[SourceId])
                    WHERE B.[SourceId] IN (
                        SELECT [SourceId] FROM [SourceConfigurationBackups]
                        WHERE [Version] IS NULL
                           OR ( [Version] LIKE '%[.]%[.]%'
                                AND TRY_CAST(LEFT([Version], CHARINDEX('.', [Version] + '.') - 1) AS int)
                                    < @minimumCurrentMajorVersion ) )", new { minimumCurrentMajorVersion }, commandTimeout: DefaultCommandTimeoutSeconds, commandType: System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Permanently deletes a batch of superseded (non-newest) backups; for MonitorAgents that have
        /// been deleted the whole lineage is removed, including its pinned backups
        /// </summary>
        public void DeleteSuperseded(IReadOnlyCollection<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackupVersionInfo> supersededBackups, IReadOnlyDictionary<int, int> currentBackupIdByMonitorAgentId, Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackupCleanupResult result)
        {
            // With nothing to delete, no connection is opened and result is left unchanged.
            if (supersededBackups == null || supersededBackups.Count == 0)
            {
                return;
            }

            // One connection serves all batches, and each DELETE runs as its own statement. Unless
            // an ambient transaction covers the call, batches already deleted stay deleted if a
            // later batch fails.
            using (var connection = CreateConnection())
            {
                // Dapper expands each IN list into one parameter per id, so batches of at most 500
                // ids keep each statement within SQL Server's parameter limit.
                foreach (var supersededBatch in supersededBackups.Chunk(500))
                {
                    var ids = supersededBatch.Select(backup => backup.MonitorAgentConfigurationBackupId).ToArray();
                    // Looks up the current backup id of each distinct agent in the batch and skips
                    // agents missing from the dictionary. DefaultIfEmpty(0) keeps the list
                    // non-empty so the IN clause stays valid. The 0 only matches a backup whose id
                    // is 0.
                    var currentIds = supersededBatch.Select(backup => backup.MonitorAgentId).Distinct()
                        .Where(currentBackupIdByMonitorAgentId.ContainsKey).Select(monitorAgentId => currentBackupIdByMonitorAgentId[monitorAgentId]).DefaultIfEmpty(0).ToArray();

                    // A listed backup is deleted only if its agent is marked deleted, or if the
                    // same agent's current backup from currentBackupIds is still in the table.
                    // Pinned is not checked here, so pinned backups in the list are removed too.
                    // OUTPUT returns the Pinned flag of each deleted row.
                    var removedPinnedFlags = Dapper.SqlMapper.Query<bool>(connection, @"
                        DELETE B
                        OUTPUT DELETED.[Pinned]
                        FROM [SourceConfigurationBackups] B
                        WHERE B.[SourceConfigurationBackupId] IN @ids
                          AND ( EXISTS (SELECT 1 FROM [Sources] S
                                        WHERE S.[SourceId] = B.[SourceId] AND S.[IsDeleted] = 1)
                             OR EXISTS (SELECT 1 FROM [SourceConfigurationBackups] G
                                        WHERE G.[SourceId] = B.[SourceId]
                                          AND G.[SourceConfigurationBackupId] IN @currentBackupIds) )",
                        new { ids, currentBackupIds = currentIds },
                        commandTimeout: DefaultCommandTimeoutSeconds, commandType: System.Data.CommandType.Text).ToList();

                    // For example, a batch where 3 rows are deleted, 1 of them pinned, adds 3 to
                    // RemovedCount and 1 to PinnedRemovedCount. result is shared across all
                    // batches and must not be null.
                    result.RemovedCount += removedPinnedFlags.Count;
                    result.PinnedRemovedCount += removedPinnedFlags.Count(pinned => pinned);
                }
            }
        }
        /// <summary>
        /// Deletes one backup by its id through the procedure inside a transaction scope. Only the
        /// id is read from the passed object.
        /// </summary>
        public void Delete(Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, System.Guid correlationId)
        {
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var parameters = new Dapper.DynamicParameters();

                parameters.Add("@sourceConfigurationBackupId", monitorAgentConfigurationBackup.MonitorAgentConfigurationBackupId);

                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);

                using (var connection = CreateConnection())
                {
                    Dapper.SqlMapper.Execute(connection, "cnfg_MonitorAgentConfigurationBackups_Delete", parameters, commandTimeout: DefaultCommandTimeoutSeconds, commandType: System.Data.CommandType.StoredProcedure);
                }
                scope.Complete();
            }
        }
        #endregion

        #region Select
        /// <summary>
        /// Retrieves a specific MonitorAgentConfigurationBackup
        /// </summary>
        public Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup SelectById(int monitorAgentConfigurationBackupId)
        {
            var parameters = new Dapper.DynamicParameters();

            parameters.Add("@monitorAgentConfigurationBackupId", monitorAgentConfigurationBackupId);

            // Null when no backup has that id.
            return Query(parameters, "cnfg_MonitorAgentConfigurationBackups_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Retrieves current configuration backup for all MonitorAgents
        /// </summary>
        public List<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup> SelectAllLightLatest()
        {
            // The procedure takes no parameters, so null is passed for them.
            return Query(null, "cnfg_MonitorAgentConfigurationBackups_SelectAllLightLatest");
        }

        /// <summary>
        /// Retrieves all MonitorAgentConfigurationBackups
        /// </summary>
        public List<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = null, List<int> monitorAgentIds = null, string orderBy = null)
        {
            // The base class builds the deleted flag, paging, filter and ordering parameters. The
            // defaults -1 and null are passed through as they are.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // monitorAgentIds is passed to AddIdTable as given, even when null, and becomes the
            // monitorAgentIds table parameter.
            Gallerel.Libraries.DAL.TableTypes.IdArrayTableType.AddIdTable(parameters, monitorAgentIds, "monitorAgentIds");

            return Query(parameters, "cnfg_MonitorAgentConfigurationBackups_SelectAll");
        }

        /// <summary>
        /// Count all MonitorAgentConfigurationBackups in the database
        /// </summary>
        public int CountAll(bool includeDeleted = false, string filter = null, List<int> monitorAgentIds = null)
        {
            // Takes the same deleted flag, filter and agent ids as SelectAll, but no paging or
            // ordering.
            var parameters = GetDefaultCountParameters(includeDeleted, filter);

            Gallerel.Libraries.DAL.TableTypes.IdArrayTableType.AddIdTable(parameters, monitorAgentIds, "monitorAgentIds");

            return Count(parameters, "cnfg_MonitorAgentConfigurationBackups_CountAll");
        }
        #endregion

        #region Query
        /// <summary>
        /// Dapper splits each row at the MonitorAgentId column: earlier columns fill the backup and
        /// the rest fill the MonitorAgent. Consecutive rows with the same backup id fold into one
        /// entry, so the procedure must return a backup's rows next to each other.
        /// </summary>
        List<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup> Query(Dapper.DynamicParameters p, string procedureName)
        {
            Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup current = null;

            var scs = new List<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup>();
            using (var connection = CreateConnection())
            {
                connection.Query<Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup, Gallerel.Libraries.Model.Config.MonitorAgent, Gallerel.Libraries.Model.Config.MonitorAgentConfigurationBackup>(procedureName, (backup, ma) =>
                {
                    // For example, rows with backup ids 7, 7, 9 give two entries, 7 and 9. Rows 7,
                    // 9, 7 give three.
                    if (current == null || current.MonitorAgentConfigurationBackupId != backup.MonitorAgentConfigurationBackupId)
                    {
                        scs.Add(backup);

                        current = backup;
                    }

                    // A null agent leaves in place any agent set from an earlier row of the same
                    // backup.
                    if (ma != null)
                    {
                        current.MonitorAgent = ma;
                    }

                    return current;
                }, p, splitOn: "MonitorAgentId"/*JOIN*/, commandType: System.Data.CommandType.StoredProcedure);
            }

            // The mapped values that Dapper returns are discarded, and scs holds the folded
            // backups in first-seen order.
            return scs;
        }
        #endregion
    }
}
