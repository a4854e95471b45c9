/*
 * Reads and writes time interval configurations through stored procedures, including the set of
 * time intervals linked to each configuration. All public reads go through the private Query,
 * which rebuilds each configuration with its intervals from joined rows. Insert and Update wrap
 * the header write and the link rewrites in one TransactionScope, so a failure in any step rolls
 * back the whole change. The link helpers use each configuration's id and the current user passed
 * to the base constructor, so Insert must have set the new id before it writes links.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{

    public class TimeIntervalConfigurations : DataAccess
    {
        public TimeIntervalConfigurations(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile; it only
        /// forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public TimeIntervalConfig SelectByKey(int timeIntervalConfigId)
        {
            return this.SelectById(timeIntervalConfigId);
        }


        public TimeIntervalConfig SelectById(int timeIntervalConfigId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfigId);

            // Returns the first mapped configuration, or null when the procedure yields no rows.
            return this.Query(p, "cnfg_TimeIntervalConfigs_SelectByKey").FirstOrDefault();
        }

        public TimeIntervalConfig SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);

            return this.Query(p, "cnfg_TimeIntervalConfigs_SelectByName").FirstOrDefault();
        }

        public IEnumerable<TimeIntervalConfig> SelectAll(bool? includeDeleted)
        {
            // A null includeDeleted becomes false, and -1 is passed for both numberOfItems and
            // page with empty filter and orderBy, so neither @s nor @orderBy is sent.
            return SelectAll((bool)(includeDeleted ?? false), -1, -1, "", "");
        }

        public IList<TimeIntervalConfig> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // An empty or null filter leaves @s out, but a whitespace-only filter such as " " is
            // still sent.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // Unlike the filter, whitespace-only orderBy is treated as absent, so "  " sends no
            // @orderBy.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return this.Query(p, "cnfg_TimeIntervalConfigs_SelectAll").ToList();
        }

        public int CountAll(bool includeDeleted, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return this.Count(p, "cnfg_TimeIntervalConfigs_CountAll");
        }

        public TimeIntervalConfig SelectByMessageView(int messageViewId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);

            return this.Query(p, "cnfg_TimeIntervalConfigs_SelectByMessageViewId").FirstOrDefault();
        }

        /// <summary>
        /// Mutates and returns the same object passed in, setting its TimeIntervalConfigId from the
        /// inserted row.
        /// </summary>
        public TimeIntervalConfig Insert(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", timeIntervalConfig.Name);
            p.Add("@description", timeIntervalConfig.Description);
            p.Add("@allowDetailedTimeSearch", timeIntervalConfig.AllowDetailedTimeSearch);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Required joins an ambient transaction if one exists, otherwise starts one; the
            // header insert and every link insert share it.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                var insertedTimeIntervalConfig = Query(p, "cnfg_TimeIntervalConfigs_Insert").FirstOrDefault();
                // If the procedure returns no row this dereference throws, and the scope is
                // disposed without Complete, so nothing is kept.
                timeIntervalConfig.TimeIntervalConfigId = insertedTimeIntervalConfig.TimeIntervalConfigId;

                // The new id must be assigned above before links are written, because each link
                // row carries timeIntervalConfig.TimeIntervalConfigId.
                if (timeIntervalConfig.TimeIntervals != null && timeIntervalConfig.TimeIntervals.Count > 0)
                    this.InsertTimeIntervalsInTimeIntervalConfig(timeIntervalConfig, correlationId);

                // Without Complete, disposing the scope rolls back every write made inside it.
                ts.Complete();
            }

            return timeIntervalConfig;
        }

        public TimeIntervalConfig Update(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfig.TimeIntervalConfigId);
            p.Add("@name", timeIntervalConfig.Name);
            p.Add("@description", timeIntervalConfig.Description);
            p.Add("@allowDetailedTimeSearch", timeIntervalConfig.AllowDetailedTimeSearch);
            p.Add("@isDeleted", timeIntervalConfig.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // Links are replaced, not merged: all existing links for this id are removed
                // first, then the object's current list is inserted. An empty or null list leaves
                // the configuration with no intervals.
                this.DeleteTimeIntervalsFromTimeIntervalConfig(timeIntervalConfig, correlationId);

                if (timeIntervalConfig.TimeIntervals != null && timeIntervalConfig.TimeIntervals.Count > 0)
                    this.InsertTimeIntervalsInTimeIntervalConfig(timeIntervalConfig, correlationId);

                // The caller's reference is replaced by the configuration mapped from the update
                // procedure's result, so the returned object and its TimeIntervals come from that
                // result set, or it is null if no row comes back.
                timeIntervalConfig = Query(p, "cnfg_TimeIntervalConfigs_Update").FirstOrDefault();
                ts.Complete();
            }

            return timeIntervalConfig;
        }

        /// <summary>
        /// Sends only the id with the user and correlation id; this class does not touch the link
        /// rows here.
        /// </summary>
        public void Delete(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfig.TimeIntervalConfigId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_TimeIntervalConfigs_Delete");
        }

        /// <summary>
        /// Opens one connection and runs one command per linked interval, each inside the caller's
        /// transaction scope when there is one.
        /// </summary>
        private void InsertTimeIntervalsInTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            foreach (var item in timeIntervalConfig.TimeIntervals)
            {
                // Fresh parameter objects are built each iteration so no parameter instance is
                // reused by two commands.
                SqlParameter timeIntervalConfigIdSqlParameter = new SqlParameter("@timeIntervalConfigId", SqlDbType.Int) { Value = timeIntervalConfig.TimeIntervalConfigId };
                SqlParameter timeIntervalIdSqlParameter = new SqlParameter("@timeIntervalId", SqlDbType.Int) { Value = item.TimeIntervalId };
                SqlParameter domainUserSqlParameter = new SqlParameter("@domainUser", SqlDbType.NVarChar) { Value = currentUser };
                SqlParameter correlationIdSqlParameter = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

                sqlParameters.Clear();
                sqlParameters.Add(timeIntervalConfigIdSqlParameter);
                sqlParameters.Add(timeIntervalIdSqlParameter);
                sqlParameters.Add(domainUserSqlParameter);
                sqlParameters.Add(correlationIdSqlParameter);

                using (var conn = CreateConnection())
                {
                    using (DbCommand cmd = this.GetSqlCommand(conn, "cnfg_TimeIntervalsInTimeIntervalConfigs_Insert", sqlParameters))
                    {
                        cmd.ExecuteNonQuery(); // No need to look at the response
                    }
                }
            }
        }

        private void DeleteTimeIntervalsFromTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            SqlParameter timeIntervalConfigIdSqlParameter = new SqlParameter("@timeIntervalConfigId", SqlDbType.Int) { Value = timeIntervalConfig.TimeIntervalConfigId };
            SqlParameter domainUserSqlParameter = new SqlParameter("@domainUser", SqlDbType.NVarChar) { Value = currentUser };
            SqlParameter correlationIdSqlParameter = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

            using (var conn = CreateConnection())
            {
                using (DbCommand cmd = this.GetSqlCommand(conn, "cnfg_TimeIntervalsInTimeIntervalConfigs_DeleteByTimeIntervalConfigKey", new List<SqlParameter> { timeIntervalConfigIdSqlParameter, domainUserSqlParameter, correlationIdSqlParameter }))
                {
                    cmd.ExecuteNonQuery(); // No need to look at the response
                }
            }
        }

        /// <summary>
        /// Maps joined rows into configurations with their intervals. Rows are expected to arrive
        /// grouped by config id, because only the last config seen is compared. For rows (1,10),
        /// (1,11), (1,10), (2,no interval) the result is config 1 with intervals 10 and 11, then
        /// config 2 with an empty collection.
        /// </summary>
        private IEnumerable<TimeIntervalConfig> Query(DynamicParameters p, string procedureName)
        {
            TimeIntervalConfig timeIntervalConfig = null;
            var timeIntervalConfigs = new List<TimeIntervalConfig>();
            using (var conn = CreateConnection())
            {
                // Each row is split at the named columns into a config part and an interval part
                // and passed to the lambda; Dapper buffers by default, so all rows are read before
                // the connection is disposed.
                conn.Query<TimeIntervalConfig, TimeInterval, TimeIntervalConfig>(
                    procedureName, (tic, ti) =>
                    {
                        // A new config id starts a new entry with an empty collection; a config
                        // whose rows are interleaved with another's would be added a second time.
                        if (timeIntervalConfig == null || !(timeIntervalConfig.TimeIntervalConfigId == tic.TimeIntervalConfigId))
                        {
                            tic.TimeIntervals = new Collection<TimeInterval>();
                            timeIntervalConfigs.Add(tic);
                            timeIntervalConfig = tic;
                        }

                        // ti is null for a row that carries no interval, which leaves the config
                        // with no intervals.
                        if (ti != null)
                        {
                            // Skips an interval already present in this config, so repeated join
                            // rows do not duplicate it.
                            if (!timeIntervalConfig.TimeIntervals.Any(timeInterval => timeInterval.TimeIntervalId == ti.TimeIntervalId))
                                timeIntervalConfig.TimeIntervals.Add(ti);
                        }


                        return tic;
                    },
                    p,
                    splitOn: "TimeIntervalConfigId,TimeIntervalId",
                    commandType: CommandType.StoredProcedure);

                return timeIntervalConfigs;
            }
        }


    }

}
