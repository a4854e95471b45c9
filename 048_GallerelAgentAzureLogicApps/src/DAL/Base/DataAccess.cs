/*
 * Base for data access classes that run SQL Server stored procedures. Each method opens its own
 * connection through GetSqlConnection and disposes it before returning. Two styles sit side by
 * side: ADO.NET commands built from SqlParameter lists by the GetSqlCommand overloads, and Dapper
 * calls taking DynamicParameters. Timeouts differ: GetSqlCommand and ExecuteWithNoTimeout use 0,
 * Execute uses 300 seconds, and the others keep the default. Subclasses pass a connection string,
 * or else set DatabaseServerName and DatabaseName before the first call.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.DAL.Base
{
    public abstract class DataAccess
    {
        /// <summary>
        /// One static logger is shared by every subclass.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (DataAccess)");

        protected SqlDataReader SqlDataReader;
        /// <summary>
        /// Used only when connectionString is null or empty, to build the fallback connection
        /// string in GetSqlConnection.
        /// </summary>
        protected string DatabaseServerName;
        protected string DatabaseName;
        protected readonly string connectionString;
        /// <summary>
        /// Stays null when the single-argument constructor is used.
        /// </summary>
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

        protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            using (var connection = GetSqlConnection())
            {
                using (var command = GetSqlCommand(connection, storedProcedureName, sqlParameters))
                {
                    // The affected-row count is discarded.
                    _ = command.ExecuteNonQuery();
                }
            }
        }

        protected void ExecuteWithNoTimeout(string procedureName, DynamicParameters param)
        {
            using var conn = GetSqlConnection();
            _ = conn.Execute(procedureName, param, commandTimeout: 0, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Maps the first column of the first returned row to int; First throws
        /// InvalidOperationException when the procedure returns no rows.
        /// </summary>
        protected int Count(string procedureName, DynamicParameters param)
        {
            var results = 0;

            using (var connection = GetSqlConnection())
                results = connection.Query<int>(procedureName, param, commandType: CommandType.StoredProcedure).First();

            return results;
        }

        protected void Execute(string procedureName, DynamicParameters p)
        {
            using (var connection = GetSqlConnection())
                _ = connection.Execute(procedureName, p, commandTimeout: 300, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns Dapper's affected-row count, which is -1 when the procedure sets NOCOUNT ON.
        /// </summary>
        protected int ExecuteAndCount(DynamicParameters p, string procedureName)
        {

            using var conn = GetSqlConnection();
            var result = conn.Execute(procedureName, p, commandType: CommandType.StoredProcedure);
            return result;

        }

        /// <summary>
        /// Builds its own command, so the default command timeout applies rather than
        /// GetSqlCommand's 0. Every row is read but only column 0 of the last row is kept. Returns
        /// an empty string when there are no rows, and GetString throws on a NULL value.
        /// </summary>
        protected string ExecuteReader(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            var results = "";

            using (var connection = GetSqlConnection())
            {
                using (var command = new SqlCommand())
                {
                    command.CommandText = storedProcedureName;
                    command.CommandType = CommandType.StoredProcedure;

                    foreach (var item in sqlParameters)
                    {
                        _ = command.Parameters.Add(item);
                    }

                    command.Connection = connection;

                    using (var sqlDataReader = command.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            results = sqlDataReader.GetString(0);
                        }
                    }
                }
            }

            return results;
        }

        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

            // A SqlParameter can belong to only one command's collection at a time, so the same
            // list cannot be added to a second command while this one holds it.
            foreach (SqlParameter sqlParameter in sqlParameters)
            {
                _ = sqlCommand.Parameters.Add(sqlParameter);
            }

            return sqlCommand;
        }

        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

            // A null parameter builds a command with no parameters.
            if (sqlParameter != null)
            {
                _ = sqlCommand.Parameters.Add(sqlParameter);
            }

            return sqlCommand;
        }

        private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
        {
            // A CommandTimeout of 0 lets the command wait without limit.
            var sqlCommand = new SqlCommand
            {
                CommandText = storedProcedureName,
                CommandType = CommandType.StoredProcedure,
                Connection = sqlConnection,
                CommandTimeout = 0
            };

            return sqlCommand;
        }

        protected virtual SqlConnection GetSqlConnection()
        {
            // With an empty connectionString, server SRV1 and database Db, this gives "Data
            // Source=SRV1;Initial Catalog=Db;Integrated Security=SSPI", which uses Windows
            // authentication.
            var conn = string.IsNullOrEmpty(connectionString) ? new SqlConnection($"Data Source={DatabaseServerName};Initial Catalog={DatabaseName};Integrated Security=SSPI") : new SqlConnection(connectionString);

            // The connection is returned already open, and the caller owns its disposal.
            conn.Open();

            return conn;
        }

        /// <summary>
        /// A null Value makes ADO.NET treat the parameter as not supplied, so null is replaced with
        /// DBNull.Value to send SQL NULL.
        /// </summary>
        protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
        {
            sqlParameter.IsNullable = true;

            if (value == null)
            {
                sqlParameter.Value = DBNull.Value;

                return;
            }

            sqlParameter.Value = value;
        }

        /// <summary>
        /// Applies the same null-to-DBNull mapping for callers that assign Value themselves.
        /// </summary>
        protected virtual object GetDBNullableValue(object value)
        {
            return value == null ? DBNull.Value : value;
        }
    }
}
