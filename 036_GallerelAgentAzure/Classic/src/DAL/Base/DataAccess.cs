/*
 * Gives derived data classes shared ways to run SQL Server stored procedures, either as ADO.NET
 * commands built from SqlParameter lists or through Dapper with DynamicParameters. Every path
 * starts at GetSqlConnection, which returns an already opened connection. Most helpers open and
 * dispose their own connection per call, while ExecuteReader hands the connection to the returned
 * reader. Time limits differ: the command builders and ExecuteWithNoTimeout wait without limit,
 * Execute allows 300 seconds, and Count and ExecuteAndCount pass no timeout.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dapper;

namespace Gallerel.Agent.Azure.DAL.Base
{
    /// <summary>
    /// Base class for common functionality involving the SQL Database
    /// </summary>
    public abstract class DataAccess
    {
        protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (DataAccess)");

        /// <summary>
        /// DatabaseServerName and DatabaseName are read only when connectionString is null or
        /// empty, to build the integrated-security fallback connection.
        /// </summary>
        protected string DatabaseServerName;

        protected string DatabaseName;

        protected SqlDataReader SqlDataReader;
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

        protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            // Connection and command are both disposed when the call ends, so the connection
            // closes even if the procedure throws.
            using (var sqlConnection = GetSqlConnection())
            {
                using (var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName, sqlParameters))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        protected void ExecuteWithNoTimeout(string procedureName, DynamicParameters param)
        {
            using var conn = this.GetSqlConnection();
            // Timeout 0 lets the procedure run with no time limit, and the using declaration
            // disposes the connection when the method returns.
            conn.Execute(procedureName, param, commandTimeout: 0, commandType: CommandType.StoredProcedure);
        }

        protected int Count(string procedureName, DynamicParameters param)
        {
            int retval = 0;
            using (var conn = this.GetSqlConnection())
            {
                // Takes the first column of the first row as an int; First throws
                // InvalidOperationException when the procedure returns no rows.
                retval = conn.Query<int>(procedureName, param, commandType: CommandType.StoredProcedure).First();
            }
            return retval;
        }

        protected void Execute(string procedureName, DynamicParameters p)
        {
            using (var conn = this.GetSqlConnection())
            {
                conn.Execute(procedureName, p, commandTimeout: 300, commandType: CommandType.StoredProcedure);
            }
        }

        protected int ExecuteAndCount(DynamicParameters p, string procedureName)
        {
            using (var conn = this.GetSqlConnection())
            {
                // Returns the affected-row count that Dapper reports for the procedure.
                return conn.Execute(
                    procedureName,
                    p,
                    commandType: CommandType.StoredProcedure);
            }
        }

        protected virtual SqlDataReader ExecuteReader(string storedProcedureName,
            List<SqlParameter> sqlParameters)
        {
            // Not in a using block: the connection must outlive this method, and
            // CommandBehavior.CloseConnection closes it when the caller closes the reader.
            var sqlConnection = GetSqlConnection();
            using (var sqlCommand = new SqlCommand())
            {
                sqlCommand.CommandText = storedProcedureName;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                foreach (var sqlParameter in sqlParameters)
                    sqlCommand.Parameters.Add(sqlParameter);

                sqlCommand.Connection = sqlConnection;
                try
                {
                    return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch
                {
                    // No reader exists yet, so nothing else would close the connection; dispose it
                    // before rethrowing.
                    sqlConnection.Dispose();
                    throw;
                }
            }
        }

        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName,
            List<SqlParameter> sqlParameters)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);
            foreach (var sqlParameter in sqlParameters)
            {
                sqlCommand.Parameters.Add(sqlParameter);
            }

            return sqlCommand;
        }

        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);
            // A null parameter is allowed and yields a command without parameters.
            if (sqlParameter != null)
                sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
        {
            // CommandTimeout 0 means no time limit, so commands built here, including those run by
            // ExecuteNonQuery, can run indefinitely.
            var sqlCommand = new SqlCommand
            {
                CommandText = storedProcedureName,
                CommandType = CommandType.StoredProcedure,
                Connection = sqlConnection,
                CommandTimeout = 0
            };
            return sqlCommand;
        }

        [SuppressMessage("Microsoft.Security.Database", "CA2100:Review SQL queries for security vulnerabilities")]
        protected virtual SqlConnection GetSqlConnection()
        {
            SqlConnection sqlConnection;
            // With no connection string, uses Windows integrated security against
            // DatabaseServerName and DatabaseName, turning null names into empty strings.
            if (string.IsNullOrEmpty(connectionString))
                sqlConnection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = this.DatabaseServerName ?? string.Empty, InitialCatalog = this.DatabaseName ?? string.Empty, IntegratedSecurity = true }.ConnectionString); // Använder standardinstillningen
            else
                sqlConnection = new SqlConnection(this.connectionString);
            // Opened here, so callers receive an open connection and must dispose it.
            sqlConnection.Open();
            return sqlConnection;
        }

        protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
        {
            sqlParameter.IsNullable = true;
            // ADO.NET treats a null Value as a parameter not supplied, so null is mapped to
            // DBNull.Value to send SQL NULL.
            if (value == null)
                sqlParameter.Value = DBNull.Value;
            else
                sqlParameter.Value = value;
        }

        protected virtual object GetDBNullableValue(object value)
        {
            if (value == null)
                return DBNull.Value;

            return value;
        }
    }
}
