/*
 * Runs a fixed set of administrative report stored procedures and returns their rows as dynamic
 * objects. Each public report method builds the same two parameters, @server and @database, and
 * passes them with a procedure name to the private Query helper. Query opens a connection from the
 * base class, runs the procedure and returns the materialized rows. The report methods differ only
 * in the procedure they name, so a new report is another method of the same shape.
 */
using System.Collections.Generic;
using Dapper;
using System.Data;


using Gallerel.Libraries.DAL.Extensions;
using Gallerel.Libraries.DAL.Base;

#pragma warning disable CS1591

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Deals with Admin reports.
    /// </summary>
    public class AdminReports : DataAccess
    {        
        /// <summary>
        /// Initializes a new instance of the AdminReports class.
        /// </summary>
        /// <param name="currentUser">User identifier.</param>
        /// <param name="connectionString">Connectionstring for ADO.Net connection.</param>
        public AdminReports(string connectionString, string currentUser)
        : base(connectionString, currentUser)
        {
        }

        public IEnumerable<dynamic> Indexes_Not_In_Index_FileGroup(string server, string database)
        {
            // Dapper binds these parameters by name, so "@server" and "@database" must match the
            // parameter names declared by each report procedure.
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Indexes_Not_In_Index_FileGroup");
        }

        public IEnumerable<dynamic> Indexes_With_Fragmentation_Gt_10(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Indexes_With_Fragmentation_Gt_10");
        }

        public IEnumerable<dynamic> Last_Backup_Taken(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Last_Backup_Taken");
        }

        public IEnumerable<dynamic> Most_Blocked_Queries(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Most_Blocked_Queries");
        }

        public IEnumerable<dynamic> Most_Expensive_Queries(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Most_Expensive_Queries");
        }

        public IEnumerable<dynamic> Server_Resources(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Server_Resources");
        }

        public IEnumerable<dynamic> Unused_Indexes(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_Unused_Indexes");
        }

        public IEnumerable<dynamic> System_Properties(string server, string database)
        {
            DynamicParameters p = new();
            p.Add("@server", server);
            p.Add("@database", database);

            return Query(p, "cnfg_Admin_Reports_System_Properties");
        }

        /// <summary>
        /// Every report method goes through this helper. procedureName is executed as a stored
        /// procedure rather than as SQL text, so it must name an existing procedure.
        /// </summary>
        private IEnumerable<dynamic> Query(
            DynamicParameters p,
            string procedureName)
        {
            using var conn = this.CreateConnection();

            // buffered: true reads all rows into memory before returning. This is needed because
            // the using declaration disposes the connection as soon as this method exits, and an
            // unbuffered sequence would only be enumerated after that.
            return conn.Query(
                procedureName,
                p,
                commandType: CommandType.StoredProcedure,
                buffered: true);
        }
    }
}
