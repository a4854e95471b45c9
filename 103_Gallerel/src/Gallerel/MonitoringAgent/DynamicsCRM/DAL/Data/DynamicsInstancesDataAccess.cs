/*
 * Reads and writes Dynamics instance records through stored procedures using Dapper. The
 * constructor tests the connection once and stores the result in CanConnect. No method here checks
 * that flag itself, so callers must look at it before they query. Each operation puts its
 * arguments into DynamicParameters and passes them to the private Query helper. That helper takes
 * its own connection for each call and maps the rows to DbDynamicsInstance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Dapper;

using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data
{
    public class DynamicsInstancesDataAccess : DataAccess
    {
        /// <summary>
        /// Set only in the constructor. It is true when a connection could be obtained and disposed
        /// without throwing.
        /// </summary>
        private readonly bool canConnect;
        public bool CanConnect
        {
            get { return this.canConnect; }
        }

        public DynamicsInstancesDataAccess(string connectionString) : base(connectionString)
        {
            // Tests connectivity by obtaining a connection and releasing it at once. Any exception
            // from that lands in the catch below, including one from a malformed connection
            // string.
            try
            {
                this.GetSqlConnection().Dispose();
                this.canConnect = true;
            }
            catch (System.Exception e)
            {
                this.canConnect = false;

                try
                {
                    // The string is parsed again only to name the server and database in the log.
                    // The builder throws on a malformed string, which sends control to the inner
                    // catch.
                    System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };

                    object server, database;
                    // The generic builder matches these key names literally, ignoring case. A
                    // string that uses other names, such as Data Source, leaves the value null,
                    // and it then prints as empty.
                    builder.TryGetValue("server", out server);
                    builder.TryGetValue("database", out database);

                    _log.Error($"Could not connect to {database} on server {server}", e);
                }
                catch
                {
                    _log.Error("ConnectionString is not correct formated", e);
                }
            }
        }

        /// <summary>
        /// Returns the row the procedure sends back. Single throws on zero rows or on more than
        /// one, so the procedure must return exactly one record.
        /// </summary>
        public DbDynamicsInstance Insert(DbDynamicsInstance item)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@uri", item.Uri);
            parameters.Add("@version", item.Version);

            return Query("DynamicsInstances_Insert", parameters).Single();
        }

        internal DbDynamicsInstance Update(DbDynamicsInstance item)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", item.DynamicsInstanceId);
            parameters.Add("@uri", item.Uri);
            parameters.Add("@version", item.Version);

            return Query("DynamicsInstances_Update", parameters).Single();
        }

        /// <summary>
        /// Only the id is taken from item. The version and check time come from the arguments, so
        /// item.Version plays no part here.
        /// </summary>
        internal DbDynamicsInstance UpdateVersion(DbDynamicsInstance item, string version, DateTimeOffset versionChecked)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", item.DynamicsInstanceId);
            parameters.Add("@version", version);
            parameters.Add("@versionChecked", versionChecked);

            return Query("DynamicsInstances_UpdateVersion", parameters).Single();
        }

        /// <summary>
        /// Like UpdateVersion, this uses item only for its id and needs exactly one returned row,
        /// or Single throws.
        /// </summary>
        internal DbDynamicsInstance UpdateLicense(DbDynamicsInstance item, string licenseTypeId, int licenseAvailableCount, int licenseUsingCount, DateTimeOffset licenseChecked)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", item.DynamicsInstanceId);
            parameters.Add("@licenseTypeId", licenseTypeId);
            parameters.Add("@licenseAvailableCount", licenseAvailableCount);
            parameters.Add("@licenseUsingCount", licenseUsingCount);
            parameters.Add("@licenseChecked", licenseChecked);

            return Query("DynamicsInstances_UpdateLicense", parameters).Single();
        }

        /// <summary>
        /// Returns null when no row matches, and throws when more than one row matches.
        /// </summary>
        public DbDynamicsInstance SelectById(System.Guid dynamicsInstanceId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstanceId);

            return Query("DynamicsInstances_SelectById", parameters).SingleOrDefault();
        }
        public DbDynamicsInstance SelectByUri(string uri)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@uri", uri);

            return Query("DynamicsInstances_SelectByUri", parameters).SingleOrDefault();
        }

        /// <summary>
        /// Dapper buffers results by default. All rows are therefore read before the using block
        /// disposes the connection, and the returned sequence can still be enumerated afterwards.
        /// </summary>
        private IEnumerable<DbDynamicsInstance> Query(string storedProcedure, DynamicParameters p)
        {
            using(SqlConnection conn = this.GetSqlConnection())
            {
                return conn.Query<DbDynamicsInstance>(storedProcedure, p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
