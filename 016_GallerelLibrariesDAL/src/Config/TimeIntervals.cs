/*
 * Reads and writes standalone time intervals through stored procedures, each call building Dapper
 * parameters and sending them through the private Query, apart from Delete and CountAll, which use
 * the base class's Execute and Count. Unlike time interval configurations, intervals are mapped
 * flat, one object per row, with no child collection and no transaction scope.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{

    public class TimeIntervals : DataAccess
    {
        public TimeIntervals(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Obsolete with error set to true, so calls fail to compile; it only forwards to
        /// SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public TimeInterval SelectByKey(int timeIntervalId)
        {
            return this.SelectById(timeIntervalId);
        }


        public TimeInterval SelectById(int timeIntervalId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeIntervalId);

            // Yields the first row mapped to a TimeInterval, or null when none is returned.
            return this.Query(p, "cnfg_TimeIntervals_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Looks an interval up by its quantity and unit pair, returning the first match or null.
        /// </summary>
        public TimeInterval SelectByQuantityUnit(int quantity, int unit)
        {
            var p = new DynamicParameters();
            p.Add("@quantity", quantity);
            p.Add("@unit", unit);

            return this.Query(p, "cnfg_TimeIntervals_SelectByQuantityUnit").FirstOrDefault();
        }

        public IEnumerable<TimeInterval> SelectAll(bool? includeDeleted)
        {
            var p = new DynamicParameters();
            // The nullable value is passed through as is, so a null includeDeleted is sent as a
            // database null rather than defaulting to false.
            p.Add("@includeDeleted", includeDeleted);

            return this.Query(p, "cnfg_TimeIntervals_SelectAll");
        }

        public IList<TimeInterval> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // An empty or null filter omits @s, while a whitespace-only filter is still sent.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // Whitespace-only orderBy is treated as absent and not sent.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return this.Query(p, "cnfg_TimeIntervals_SelectAll").ToList();
        }

        public int CountAll(bool includeDeleted, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return this.Count(p, "cnfg_TimeIntervals_CountAll");
        }

        public TimeInterval Insert(TimeInterval timeInterval, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@quantity", timeInterval.Quantity);
            p.Add("@unit", timeInterval.Unit);
            p.Add("@description", timeInterval.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Returns the row the insert procedure yields, a new object rather than the one passed
            // in, or null if no row comes back.
            return this.Query(p, "cnfg_TimeIntervals_Insert").FirstOrDefault();
        }

        public TimeInterval Update(TimeInterval timeInterval, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeInterval.TimeIntervalId);
            p.Add("@quantity", timeInterval.Quantity);
            p.Add("@unit", timeInterval.Unit);
            p.Add("@description", timeInterval.Description);
            p.Add("@isDeleted", timeInterval.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Returns the updated row as mapped from the procedure's result, or null if none is
            // returned.
            return this.Query(p, "cnfg_TimeIntervals_Update").FirstOrDefault();
        }

        public void Delete(TimeInterval timeInterval, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeInterval.TimeIntervalId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_TimeIntervals_Delete");
        }

        private IEnumerable<TimeInterval> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = CreateConnection())
            {
                // Dapper buffers results by default, so the rows are read into a list before the
                // connection is disposed by the using block.
                return conn.Query<TimeInterval>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }



    }

}
