/*
 * Reads and writes the TimeZones table through Dapper, mapping rows to the shared TimeZone storage
 * model. Reads come in sync and async pairs, and the async path hands its CancellationToken to the
 * CommandDefinition. Text queries run through QuerySql or QuerySqlAsync, each opening and
 * disposing its own connection per call, and Query does the same for a named stored procedure.
 * Insert and Update write a row and then select it back in the same batch, so callers get the
 * stored values.
 */
using System.Collections.Generic;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;


namespace Gallerel.MonitoringAgent.BizTalk.DAL.Metrics
{
    public class TimeZonesDataAccess : DataAccessConnect
    {
        public TimeZonesDataAccess(string connectionString) : base(connectionString)
        {
        }

        #region crud

        /// <summary>Select all records in the TimeZones table.</summary>
        /// <returns>A List of TimeZone</returns>
        public List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone> SelectAll()
        {
            // No ORDER BY is given, so row order is whatever the server returns.
            return QuerySql("SELECT * FROM [TimeZones]");
        }

        /// <summary>Select all records in the TimeZones table.</summary>
        /// <returns>A List of TimeZone</returns>
        public async Task<List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone>> SelectAllAsync(int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            // The cancellationToken parameter is passed on to the query, so cancelling it stops a
            // running command.
            return await QuerySqlAsync("SELECT * FROM [TimeZones]", null, commandTimeoutSeconds, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Select a single record specified by primary key(s) from the TimeZones table.</summary>
        /// <param name="timeZoneId">Specifies the key of the record to select.</param>
        /// <returns>One TimeZone</returns>
        public Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone SelectById(int timeZoneId)
        {
            var p = new DynamicParameters();
            p.Add("timeZoneId", timeZoneId);
            // Single throws InvalidOperationException when the id has no row, so an unknown id
            // yields an exception rather than null.
            return QuerySql("SELECT * FROM [TimeZones] WHERE [TimeZoneId] = @timeZoneId", p).Single();
        }

        /// <summary>Select a single record specified by primary key(s) from the TimeZones table.</summary>
        /// <param name="timeZoneId">Specifies the key of the record to select.</param>
        /// <returns>One TimeZone</returns>
        public async Task<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone> SelectByIdAsync(int timeZoneId, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            var p = new DynamicParameters();
            p.Add("timeZoneId", timeZoneId);
            // Does the same lookup as SelectById; a null timeout keeps the default, and cancelling
            // the token stops the command.
            return (await QuerySqlAsync("SELECT * FROM [TimeZones] WHERE [TimeZoneId] = @timeZoneId", p, commandTimeoutSeconds, cancellationToken).ConfigureAwait(false)).Single();
        }

        /// <summary>
        /// The string is executed as a stored procedure name, with parameters bound by name from p.
        /// </summary>
        private List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone> Query(string storedProcedure, DynamicParameters p)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                // Buffered mode reads all rows before the connection is disposed.
                return connection.Query<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone>(
                    storedProcedure, p, null, true, null, System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        private List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone> QuerySql(string sql, DynamicParameters p = null)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                // Dapper maps only the first result set the batch produces. That is why the Insert
                // and Update batches, which begin with a write, still return the row from their
                // trailing SELECT.
                return connection.Query<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone>(
                    sql, p, null, true, null, System.Data.CommandType.Text).ToList();
            }
        }

        private async Task<List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone>> QuerySqlAsync(string sql, DynamicParameters p = null, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                // The list is built before the using block ends, so no reader outlives the
                // connection.
                return (await connection.QueryAsync<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone>(
                    new CommandDefinition(
                        sql,
                        p,
                        commandTimeout: commandTimeoutSeconds,
                        commandType: System.Data.CommandType.Text,
                        cancellationToken: cancellationToken)
                    ).ConfigureAwait(false)).ToList();
            }
        }
        #endregion crud

        #region methods

        internal Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone Insert(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone)
        {
            var p = new DynamicParameters();
            p.Add("name", timeZone.Name);
            p.Add("description", timeZone.Description);
            // Only Name, Description and UtcOffset are written. The id comes from SCOPE_IDENTITY,
            // and the row is read back so the returned model carries it.
            p.Add("utcOffset", timeZone.UtcOffset);
            return QuerySql(@"DECLARE @id INT
INSERT INTO [TimeZones] ([Name],[Description],[UtcOffset]) VALUES (@name,@description,@utcOffset)
SET @id = SCOPE_IDENTITY()
SELECT * FROM [TimeZones] WHERE [TimeZoneId] = @id
", p).Single();
        }

        internal Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone Update(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone)
        {
            var p = new DynamicParameters();
            p.Add("timeZoneId", timeZone.TimeZoneId);
            p.Add("name", timeZone.Name);
            p.Add("description", timeZone.Description);
            p.Add("utcOffset", timeZone.UtcOffset);
            // An unknown TimeZoneId updates no row, so the SELECT returns empty and Single throws.
            return QuerySql(@"UPDATE [TimeZones] SET [Name] = @name, [Description] = @description, [UtcOffset] = @utcOffset WHERE [TimeZoneId] = @timeZoneId
SELECT * FROM [TimeZones] WHERE [TimeZoneId] = @timeZoneId
", p).Single();
        }

        #endregion methods

    }
}
