/*
 * Base class for stored-procedure data access: each helper opens its own SqlConnection through
 * GetSqlConnection and runs one stored procedure on it. The Dapper-based helpers (Execute,
 * ExecuteWithNoTimeout, Count, ExecuteAndCount) dispose the connection before returning, and
 * commands built by GetSqlCommand have no timeout. ExecuteReader is the exception: it hands the
 * open connection to the returned reader, so the caller must dispose the reader to release it. The
 * connection string comes from the constructor, and when it is null or empty the server and
 * database fields are used instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base
{
    public abstract class DataAccess
    {
        /// <summary>
        /// Static, so every derived class and instance logs under this one logger name.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitor Agent - (DataAccess)");

        protected SqlDataReader SqlDataReader;
        /// <summary>
        /// These are read only when connectionString is null or empty (see GetSqlConnection); they
        /// are protected so derived classes can set them.
        /// </summary>
        protected string DatabaseServerName;
        protected string DatabaseName;
        protected readonly string connectionString;
        protected readonly string currentUser;

        protected DataAccess(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected DataAccess(string connectionString, string currentUser)
        {
            this.connectionString = connectionString;
            this.currentUser = currentUser;
        }

        /// <summary>
        /// The command comes from GetSqlCommand, so it has no timeout; both the command and the
        /// connection are disposed whether the statement finishes or throws.
        /// </summary>
        protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                using (SqlCommand sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName, sqlParameters))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A timeout of 0 lets the procedure run with no time limit, unlike Execute, which stops
        /// waiting after 300 seconds.
        /// </summary>
        protected void ExecuteWithNoTimeout(string procedureName, DynamicParameters param)
        {
            using (var conn = GetSqlConnection())
            {
                conn.Execute(procedureName, param, null, 0, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Query&lt;int&gt; maps the first column, and First takes the first row; any further rows
        /// are ignored, and First throws InvalidOperationException if the procedure returns no
        /// rows.
        /// </summary>
        protected int Count(string procedureName, DynamicParameters param)
        {
            int items = 0;
            using (var conn = GetSqlConnection())
            {
                items = conn.Query<int>(procedureName, param, null, false, null, CommandType.StoredProcedure).First();
            }
            return items;
        }

        protected void Execute(string procedureName, DynamicParameters p)
        {
            using (var conn = GetSqlConnection())
            {
                conn.Execute(procedureName, p, null, 300, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Note that the parameters come first here, the reverse of Execute. A null timeout keeps
        /// the provider default, and the result is the affected-row count that Dapper reports from
        /// ExecuteNonQuery.
        /// </summary>
        protected int ExecuteAndCount(DynamicParameters p, string procedureName)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Execute(procedureName, p, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// On success the connection is not disposed here: CommandBehavior.CloseConnection ties it
        /// to the returned reader, so disposing the reader closes it. If building or running the
        /// command throws, the catch disposes the connection and rethrows. Unlike the commands from
        /// GetSqlCommand, this one keeps the default timeout.
        /// </summary>
        protected virtual SqlDataReader ExecuteReader(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            SqlConnection sqlConnection = GetSqlConnection();
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand())
                {
                    sqlCommand.CommandText = storedProcedureName;
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    foreach (SqlParameter sqlParameter in sqlParameters)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                    sqlCommand.Connection = sqlConnection;

                    return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch
            {
                sqlConnection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Adds every parameter in list order, and a null list throws from the foreach. The caller
        /// owns the returned command and must dispose it.
        /// </summary>
        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            SqlCommand command = GetSqlCommand(sqlConnection, storedProcedureName);
            foreach (SqlParameter sqlParameter in sqlParameters)
            {
                command.Parameters.Add(sqlParameter);
            }
            return command;
        }

        /// <summary>
        /// A null parameter is skipped, which gives a command with no parameters.
        /// </summary>
        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
        {
            SqlCommand command = GetSqlCommand(sqlConnection, storedProcedureName);
            if (sqlParameter != null)
                command.Parameters.Add(sqlParameter);

            return command;
        }

        /// <summary>
        /// Shared by both public overloads, so every command they build is a stored-procedure call
        /// on the given, already opened connection.
        /// </summary>
        private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
        {
            SqlCommand command = new SqlCommand()
            {
                CommandText = storedProcedureName,
                CommandType = CommandType.StoredProcedure,
                Connection = sqlConnection,
                CommandTimeout = 0 // 0 Means never cancel. // 30 is default value
            };

            return command;
        }

        /// <summary>
        /// Returns a connection that is already open, so callers never call Open. Open throws when
        /// the server can't be reached, and ProcessingStepDataAccess uses this for its CanConnect
        /// probe.
        /// </summary>
        protected virtual SqlConnection GetSqlConnection()
        {
            SqlConnection sqlConnection;

            // Fallback example: with an empty string, DatabaseServerName "srv" and DatabaseName
            // "db", the builder yields Data Source=srv;Initial Catalog=db;Integrated
            // Security=True, which connects as the Windows identity of the process. Null names
            // become empty strings.
            if (String.IsNullOrEmpty(connectionString))
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = DatabaseServerName ?? string.Empty,
                    InitialCatalog = DatabaseName ?? string.Empty,
                    IntegratedSecurity = true
                };
                sqlConnection = new SqlConnection(builder.ConnectionString);
            }
            else
            {
                sqlConnection = new SqlConnection(connectionString);
            }

            sqlConnection.Open();

            return sqlConnection;
        }

        /// <summary>
        /// Marks the parameter as nullable and maps a C# null to DBNull.Value, because ADO.NET
        /// needs DBNull.Value, not null, to send SQL NULL.
        /// </summary>
        protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
        {
            sqlParameter.IsNullable = true;
            if (value == null)
                sqlParameter.Value = DBNull.Value;
            else
                sqlParameter.Value = value;
        }

        /// <summary>
        /// Applies the same null-to-DBNull mapping as SetDBNullableValue, but returns the value for
        /// the caller to place.
        /// </summary>
        protected virtual object GetDBNullableValue(object value) {
            if (value == null)
                return DBNull.Value;
            else
                return value;
        }
    }
}
