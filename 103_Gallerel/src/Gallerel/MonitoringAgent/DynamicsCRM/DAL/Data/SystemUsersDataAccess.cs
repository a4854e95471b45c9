/*
 * Stores and reads system users and their audit entries in SQL Server through Dapper stored
 * procedures, each call scoped by the instance's DynamicsInstanceId. The constructor tests the
 * connection once and keeps the outcome in CanConnect, logging the server and database names when
 * the test fails. Most methods build DynamicParameters and hand them to a private helper that
 * opens a connection, runs the procedure and maps rows. Two join queries use multi-mapping, one to
 * group audits under users and one to attach a user to each audit, with any ambient transaction
 * suppressed. Bulk audit inserts need a DataTable from CreateSystemUserAuditTableType, filled with
 * rows from CreateDataRowFromSystemUserAudit and then passed to InsertAudits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

using Dapper;

using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data
{
    public class SystemUsersDataAccess : DataAccess
    {
        /// <summary>
        /// Set only in the constructor and readonly, so it reports whether the connection worked at
        /// construction and never changes afterwards.
        /// </summary>
        private readonly bool _canConnect;
        public bool CanConnect
        {
            get
            {
                return this._canConnect;
            }
        }

        public SystemUsersDataAccess(string connectionString)
            : base(connectionString)
        {
            try
            {
                // The connection is created and disposed at once; any exception from
                // GetSqlConnection marks this instance as unable to connect.
                using (this.GetSqlConnection())
                {
                }

                this._canConnect = true;
            }
            catch (Exception ex)
            {
                this._canConnect = false;
                try
                {
                    // The builder throws on a malformed connection string, which sends control to
                    // the inner catch. Key lookup is case-insensitive, and a missing key leaves
                    // the value null, which prints as empty in the message.
                    DbConnectionStringBuilder selectConnectionString = new DbConnectionStringBuilder { ConnectionString = connectionString };
                    object serverName;
                    selectConnectionString.TryGetValue("server", out serverName);
                    object databaseName;
                    selectConnectionString.TryGetValue("database", out databaseName);

                    SystemUsersDataAccess._log.Error(string.Format("Could not connect to {0} on server {1}", databaseName, serverName), ex);
                }
                catch
                {
                    // Reached only when the connection string itself cannot be parsed, so the
                    // message carries no server or database name.
                    SystemUsersDataAccess._log.Error("ConnectionString is not correct", ex);
                }
            }
        }

        public DbSystemUser Insert(DbDynamicsInstance instance, DbSystemUser systemUser)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            dynamicParameters.Add("@systemUserId", systemUser.SystemUserId);
            dynamicParameters.Add("@username", systemUser.Username);
            dynamicParameters.Add("@fullName", systemUser.FullName);
            dynamicParameters.Add("@createdOn", systemUser.CreatedOn);
            dynamicParameters.Add("@isDisabled", systemUser.IsDisabled);
            dynamicParameters.Add("@isLicensed", systemUser.IsLicensed);
            dynamicParameters.Add("@userLicenseType", systemUser.UserLicenseType);
            dynamicParameters.Add("@calType", systemUser.CALType);
            dynamicParameters.Add("@accessMode", systemUser.AccessMode);

            // Single throws if the procedure returns no row or more than one. The returned object
            // is the stored row, so any values the procedure sets appear in it, not in the
            // argument.
            var systemUsers = this.QueryUsers("SystemUsers_Insert", dynamicParameters).Single();

            return systemUsers;
        }

        internal DbSystemUser Update(DbDynamicsInstance instance, DbSystemUser systemUser)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            dynamicParameters.Add("@systemUserId", systemUser.SystemUserId);
            dynamicParameters.Add("@username", systemUser.Username);
            dynamicParameters.Add("@fullName", systemUser.FullName);
            dynamicParameters.Add("@createdOn", systemUser.CreatedOn);
            dynamicParameters.Add("@isDisabled", systemUser.IsDisabled);
            dynamicParameters.Add("@isLicensed", systemUser.IsLicensed);
            dynamicParameters.Add("@userLicenseType", systemUser.UserLicenseType);
            dynamicParameters.Add("@calType", systemUser.CALType);
            dynamicParameters.Add("@accessMode", systemUser.AccessMode);
            dynamicParameters.Add("@isDeleted", systemUser.IsDeleted);

            var systemUsers = this.QueryUsers("SystemUsers_Update", dynamicParameters).Single();

            return systemUsers;
        }

        public DbSystemUser SelectById(
            DbDynamicsInstance instance,
            Guid systemUserId)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            dynamicParameters.Add("@systemUserId", systemUserId);

            // Returns null when no row matches and throws if more than one row comes back.
            var systemUser = this.QueryUsers("SystemUsers_SelectById", dynamicParameters).SingleOrDefault();

            return systemUser;
        }

        public List<DbSystemUser> Select_ActionLastLogin(DbDynamicsInstance dynamicsInstance)
        {
            List<DbSystemUser> systemUsers = null;

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            // The filter values are fixed here and are not taken from the caller.
            dynamicParameters.Add("@isDisabled", false);
            dynamicParameters.Add("@isLicensed", true);
            dynamicParameters.Add("@numberOfAudits", 1);

            // Suppress runs the query outside any ambient transaction, so a connection opened
            // inside the scope does not enlist in a caller's transaction. Complete only ends this
            // scope and does not commit an outer one.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                systemUsers = this.QueryUsersWithAudits("SystemUsers_SystemUsersAudits_SelectAll", dynamicParameters).ToList();
                scope.Complete();
            }

            return systemUsers;
        }

        internal List<DbSystemUserAudit> Select_ActionLast7Days(DbDynamicsInstance dynamicsInstance)
        {
            List<DbSystemUserAudit> systemUsers = null;

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            dynamicParameters.Add("@isDisabled", false);
            dynamicParameters.Add("@isLicensed", true);
            // Start of the window, in UTC. If it is 15:30 UTC on day D, the value is 00:00 UTC on
            // day D-6, so the window covers today plus the six whole days before it.
            dynamicParameters.Add("@createdOnStart", GetStartOfDay(DateTimeOffset.UtcNow.AddDays(-6)));

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                systemUsers = this.QueryAuditsWithUsers("SystemUsersAudits_SystemUsers_SelectAll", dynamicParameters).ToList();
                scope.Complete();
            }

            return systemUsers;
        }

        /// <summary>
        /// Keeps the input's offset, so midnight is taken in that offset and not converted to UTC.
        /// </summary>
        public static DateTimeOffset GetStartOfDay(DateTimeOffset dateTime)
        {
            var startOfDay = new DateTimeOffset(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, dateTime.Offset);
            return startOfDay;
        }

        public static DateTimeOffset GetEndOfDay(DateTimeOffset dateTime)
        {
            // Last millisecond of the day. Ticks later than 23:59:59.999 within the same day are
            // later than this value.
            var endOfDay = new DateTimeOffset(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59, 999, dateTime.Offset);
            return endOfDay;
        }

        public List<DbSystemUser> SelectAll(DbDynamicsInstance dynamicsInstance)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);

            var systemUsers = this.QueryUsers("SystemUsers_SelectAll", dynamicParameters).ToList();

            return systemUsers;
        }

        public void Delete(DbDynamicsInstance dynamicsInstance, DbSystemUser systemUser)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            dynamicParameters.Add("@systemUserId", systemUser.SystemUserId);
            this.Execute("SystemUsers_Delete", dynamicParameters);
        }

        public DateTimeOffset SelectAuditLastCreatedOn(DbDynamicsInstance dynamicsInstance)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);

            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                // When the procedure returns no row, SingleOrDefault yields
                // default(DateTimeOffset), which is DateTimeOffset.MinValue, and not null.
                var data = sqlConnection
                    .Query<DateTimeOffset>("SystemUsersAudits_SelectLastCreatedOn", dynamicParameters, commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();

                return data;
            }
        }

        internal List<DbSystemUserAudit> SelectAuditsByCreatedOn(DbDynamicsInstance dynamicsInstance, DateTimeOffset createdOn)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            dynamicParameters.Add("@createdOn", createdOn);

            // ToList materializes the audits so the list does not depend on the disposed
            // connection.
            var systeUserAudits = this.QueryAudits("SystemUsersAudits_SelectByCreatedOn", dynamicParameters).ToList();

            return systeUserAudits;
        }

        public void CleanupAudit(DbDynamicsInstance dynamicsInstance, TimeSpan timeSpan)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            // Cutoff is now minus the span. For example, a span of 30 days passes the moment
            // exactly 30 days before the call, in UTC.
            dynamicParameters.Add("@cleanDateTime", DateTimeOffset.UtcNow.Subtract(timeSpan));
            this.Execute("SystemUsersAudits_Cleanup", dynamicParameters);
        }

        public DbSystemUserAudit InsertAudit(DbDynamicsInstance instance, DbSystemUserAudit systemUserAudit)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            // Uses SystemUserId_Internal, not a SystemUserId property, as the user key for the
            // audit row.
            dynamicParameters.Add("@systemUserId", systemUserAudit.SystemUserId_Internal);
            dynamicParameters.Add("@systemUsersAuditId", systemUserAudit.SystemUsersAuditId);
            dynamicParameters.Add("@createdOn", systemUserAudit.CreatedOn);
            dynamicParameters.Add("@action", systemUserAudit.Action);
            dynamicParameters.Add("@operation", systemUserAudit.Operation);
            dynamicParameters.Add("@logText", systemUserAudit.LogText);

            var systemUserAudits = this.QueryAudits("SystemUsersAudits_Insert", dynamicParameters).Single();

            return systemUserAudits;
        }

        /// <summary>
        /// Dapper's Query buffers by default, so the rows are fully read before the connection is
        /// disposed at the end of the using block. Returning the sequence after disposal depends on
        /// that buffering.
        /// </summary>
        private IEnumerable<DbSystemUser> QueryUsers(string storedProcedure, DynamicParameters p)
        {
            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                var data = sqlConnection.Query<DbSystemUser>(storedProcedure, p, commandType: CommandType.StoredProcedure);

                return data;
            }
        }

        /// <summary>
        /// Groups joined rows into users. Grouping only compares each row with the previous user,
        /// so rows for one user must arrive together. For example, rows (U1,A1),(U1,A2),(U2,no
        /// audit) give [U1 with A1 and A2, U2 with an empty list]. If the rows were U1,U2,U1, the
        /// result would hold two separate U1 entries.
        /// </summary>
        private IEnumerable<DbSystemUser> QueryUsersWithAudits(string storedProcedure, DynamicParameters p)
        {
            DbSystemUser current = null;
            var result = new List<DbSystemUser>();

            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                // Columns from SystemUsersAuditId onward map to the audit. Dapper's returned
                // sequence is ignored, and the method returns the list built in the callback.
                sqlConnection
                     .Query<DbSystemUser, DbSystemUserAudit, DbSystemUser>(
                    storedProcedure,
                    (su, sua) =>
                    {
                        // A new user object starts a group. Later rows with the same SystemUserId
                        // only add audits to the current one.
                        if (current == null || (current.SystemUserId != su.SystemUserId))
                        {
                            current = su;
                            current.Audits = new List<DbSystemUserAudit>();
                            result.Add(current);
                        }

                        // Dapper passes a null audit when the audit part of the row is empty, as
                        // for a user without audits. Such a user still gets an empty list.
                        if (sua != null)
                        {
                            current.Audits.Add(sua);
                        }

                        return current;
                    },
                    p,
                    splitOn: "SystemUsersAuditId",
                    commandType: CommandType.StoredProcedure);

                return result;
            }
        }

        /// <summary>
        /// One result per row, with no grouping. Each audit gets the user mapped from its own row,
        /// so two audits of one user hold separate DbSystemUser objects.
        /// </summary>
        private IEnumerable<DbSystemUserAudit> QueryAuditsWithUsers(string storedProcedure, DynamicParameters p)
        {
            DbSystemUserAudit current = null;
            var result = new List<DbSystemUserAudit>();

            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                sqlConnection
                     .Query<DbSystemUserAudit, DbSystemUser, DbSystemUserAudit>(
                    storedProcedure,
                    (sua, su) =>
                    {
                        current = sua;
                        current.SystemUser = su;
                        result.Add(current);
                        return current;
                    },
                    p,
                    splitOn: "SystemUserId",
                    commandType: CommandType.StoredProcedure);

                return result;
            }
        }

        /// <summary>
        /// The table is sent as a table-valued parameter in a single call. SqlClient matches its
        /// columns by position, so the column order from CreateSystemUserAuditTableType must match
        /// the server's table type.
        /// </summary>
        internal void InsertAudits(DbDynamicsInstance dynamicsInstance, DataTable data)
        {
            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@data", data);

                sqlConnection.Execute("SystemUsersAudits_BulkInsert", dynamicParameters, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The column order and types define the bulk-insert shape that InsertAudits sends.
        /// Reordering or adding columns here must match the database table type.
        /// </summary>
        internal static DataTable CreateSystemUserAuditTableType()
        {
            DataTable systemUserAuditTable = new DataTable();

            systemUserAuditTable.Columns.Add(new DataColumn("DynamicsInstanceId", typeof(Guid)));
            systemUserAuditTable.Columns.Add(new DataColumn("SystemUserId", typeof(Guid)));
            systemUserAuditTable.Columns.Add(new DataColumn("SystemUsersAuditId", typeof(Guid)));
            systemUserAuditTable.Columns.Add(new DataColumn("CreatedOn", typeof(DateTimeOffset)));
            systemUserAuditTable.Columns.Add(new DataColumn("Action", typeof(int)));
            systemUserAuditTable.Columns.Add(new DataColumn("Operation", typeof(int)));
            DataColumn logTextColumn = new DataColumn("LogText", typeof(string));
            // LogText is explicitly allowed to hold DBNull, which CreateDataRowFromSystemUserAudit
            // writes for missing text.
            logTextColumn.AllowDBNull = true;
            systemUserAuditTable.Columns.Add(logTextColumn);

            return systemUserAuditTable;
        }

        internal static DataRow CreateDataRowFromSystemUserAudit(DataTable data, Guid dynamicsInstanceId, DbSystemUserAudit systemUserAudit)
        {
            // NewRow only gives a row with the table's schema. The caller still has to add it to
            // data.Rows, or it is not sent.
            DataRow dataRow = data.NewRow();

            dataRow["DynamicsInstanceId"] = dynamicsInstanceId;
            dataRow["SystemUserId"] = systemUserAudit.SystemUserId_Internal;
            dataRow["SystemUsersAuditId"] = systemUserAudit.SystemUsersAuditId;
            dataRow["CreatedOn"] = systemUserAudit.CreatedOn;
            dataRow["Action"] = systemUserAudit.Action;
            dataRow["Operation"] = systemUserAudit.Operation;

            // A DataRow column cannot be assigned a plain null, so a missing log text is stored as
            // DBNull.Value.
            if (systemUserAudit.LogText != null)
            {
                dataRow["LogText"] = systemUserAudit.LogText;
            }
            else
            {
                dataRow["LogText"] = System.DBNull.Value;
            }

            return dataRow;
        }

        /// <summary>
        /// Same buffered pattern as QueryUsers. The rows are read before the connection is
        /// disposed, which lets callers use Single or ToList on the result afterwards.
        /// </summary>
        private IEnumerable<DbSystemUserAudit> QueryAudits(string storedProcedure, DynamicParameters p)
        {
            using (SqlConnection sqlConnection = this.GetSqlConnection())
            {
                var data = sqlConnection.Query<DbSystemUserAudit>(storedProcedure, p, commandType: CommandType.StoredProcedure);

                return data;
            }
        }
    }
}
