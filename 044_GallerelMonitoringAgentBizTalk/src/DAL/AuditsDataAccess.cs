/*
 * Wraps the audit stored procedures behind Dapper calls, each method packing its arguments into
 * DynamicParameters, running one procedure and returning rows mapped by column name. Most methods
 * take a connection from the inherited GetSqlConnection and dispose it when the call ends. The
 * matching queries send a list of overview items as the @data table-valued parameter built by
 * AddAuditsTable. Sync and async pairs call the same procedure with the same parameters and differ
 * only in timeout handling and awaiting.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.Common;
using Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.DAL
{
    internal class AuditsDataAccess : Gallerel.Libraries.Common.Sql.DAL.Base.DataAccessConnect
    {
        public AuditsDataAccess(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Remove old Audits
        /// </summary>
        /// <param name="days">No of days to keep audits.</param>
        public int Cleanup(int days)
        {
            // The caller's day count goes to Audits_Cleanup unchanged; which audits count as old
            // is decided inside the procedure.
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@days", days);

            using (var connection = GetSqlConnection())
            {
                // A 10800-second (three-hour) timeout allows a long purge; the returned int is the
                // affected-row count that Dapper's Execute reports.
                return connection.Execute("Audits_Cleanup", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: 10800);
            }
        }

        /// <summary>
        /// Insert audit.
        /// </summary>
        /// <param name="item">Audit</param>
        public void Insert(Audit item)
        {
            // Only these five Audit fields are sent; any other Audit properties play no part in
            // the insert.
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@name", item.Name);
            dbParameters.Add("@type", item.Type);
            dbParameters.Add("@applicationName", item.ApplicationName);
            dbParameters.Add("@operation", item.Operation);
            dbParameters.Add("@createdBy", item.CreatedBy);

            // Unlike the other methods this goes through the base class Execute, so connection
            // handling for the insert is left to DataAccessConnect.
            base.Execute("Audits_Insert", dbParameters);
        }

        internal List<AuditsTableType> SelectWhenMatch(List<Models.BizTalkOverviewItem> resourcesToMatch)
        {
            var dbParameters = new DynamicParameters();

            // A null or empty list still yields an empty @data table, so the procedure always
            // receives the parameter.
            dbParameters.AddAuditsTable(resourcesToMatch, "data");

            using (var connection = GetSqlConnection())
            {
                // buffered: true reads every row into memory before the using block disposes the
                // connection, so the returned list does not depend on an open reader.
                return connection.Query<AuditsTableType>("Audits_SelectWhenMatch", dbParameters, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        internal async Task<List<AuditsTableType>> SelectWhenMatchAsync(List<Models.BizTalkOverviewItem> resourcesToMatch, int? commandTimeoutSeconds = default, CancellationToken cancellationToken = default)
        {
            var dbParameters = new DynamicParameters();

            dbParameters.AddAuditsTable(resourcesToMatch, "data");

            using (var connection = GetSqlConnection())
            {
                // A null commandTimeoutSeconds keeps Dapper's default timeout;
                // ConfigureAwait(false) lets the continuation run without the caller's
                // synchronization context.
                return (await connection.QueryAsync<AuditsTableType>(new CommandDefinition("Audits_SelectWhenMatch", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: commandTimeoutSeconds))
                    .ConfigureAwait(continueOnCapturedContext: false)).ToList();
            }
        }

        /// <summary>
        /// Selects the last modified audit of a host instance.
        /// </summary>
        internal Models.Database.Audit SelectLastModifiedHostInstance(string name, string applicationName)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@name", name);
            dbParameters.Add("@applicationName", applicationName);

            using (var connection = GetSqlConnection())
            {
                // FirstOrDefault gives null when the procedure returns no rows and keeps only the
                // first row, in the procedure's order, when it returns several.
                return connection.Query<Gallerel.MonitoringAgent.BizTalk.Models.Database.Audit>("Audits_HostInstance_SelectLastModified", dbParameters, buffered: true, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        internal async Task<Models.Database.Audit> SelectLastModifiedHostInstanceAsync(string name, string applicationName, int? commandTimeoutSeconds = default, CancellationToken cancellationToken = default)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@name", name);
            dbParameters.Add("@applicationName", applicationName);

            using (var connection = GetSqlConnection())
            {
                var items = (await connection.QueryAsync<Gallerel.MonitoringAgent.BizTalk.Models.Database.Audit>(new CommandDefinition("Audits_HostInstance_SelectLastModified", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: commandTimeoutSeconds))
                    .ConfigureAwait(continueOnCapturedContext: false));

                // Same null-on-no-rows and first-row-wins rule as the synchronous version.
                return items.FirstOrDefault();
            }
        }
    }
}
