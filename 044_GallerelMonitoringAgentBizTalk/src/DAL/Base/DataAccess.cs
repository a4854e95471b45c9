using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using log4net;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.Base
{
    /// <summary>
    ///A simple base class to support the data access layer.
    /// </summary>
    public abstract class DataAccess
    {
        /// <summary>
        /// The DATA access logging helper
        /// </summary>
        protected readonly static log4net.ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (DataAccess)");

        /// <summary>
        /// The SQL data reader
        /// </summary>
        protected SqlDataReader SqlDataReader;

        /// <summary>
        /// The database server name
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected string DatabaseServerName;

        /// <summary>
        /// The database name
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected string DatabaseName;

        /// <summary>
        /// The connection string
        /// </summary>
        protected readonly string connectionString;

        /// <summary>
        /// To construct an instance the data connection string has to be specified.
        /// </summary>
        protected DataAccess(string connectionString)
        {
            // May be null or empty, in which case GetSqlConnection builds an integrated-security
            // connection from the server and database fields.
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Set only by the two-argument constructor; otherwise it stays null.
        /// </summary>
        protected readonly string currentUser;

        /// <summary>
        /// To construct an instance the data connection string has to be specified.
        /// </summary>
        /// <param name="connectionString">Valid connection string for the underlying data tier</param>
        /// <param name="currentUser">A reference to the current user</param>
        protected DataAccess(string connectionString, string currentUser)
        {
            this.connectionString = connectionString;
            this.currentUser = currentUser;
        }

        /// <summary>
        /// Executes the non query.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="sqlParameters">The SQL parameters.</param>
        protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            // The command is disposed before the connection, as using statements unwind in reverse
            // order.
            using (SqlConnection sqlConnection = GetSqlConnection())
            using (SqlCommand sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName, sqlParameters))
            {
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes a storedProc and returns the number of matching rows
        /// </summary>
        /// <param name="procedureName">Name of the storedProc</param>
        /// <param name="parameters">Parameters for the storedProc</param>
        /// <returns>The count of matching rows</returns>
        protected int Count(string procedureName, List<SqlParameter> parameters = null)
        {
            object result = ExecuteScalar(procedureName, parameters);

            if (result != null)
            {
                // ExecuteScalar yields DBNull.Value, not null, when the first column of the first
                // row is SQL NULL; that formats as an empty string and int.Parse throws. A
                // non-integer or out-of-range value also throws, e.g. a bigint of 3000000000.
                return int.Parse(string.Format("{0}", result));
            }
            else
            {
                // A null result means the procedure returned no rows at all, which is counted as
                // zero.
                return 0;
            }
        }

        /// <summary>
        /// Executes a storedProc using Dapper
        /// </summary>
        /// <param name="procedureName">Name of the storedProc</param>
        /// <param name="p"></param>
        protected void Execute(string procedureName, DynamicParameters p)
        {
            // Execute, returning no data
            using (var conn = GetSqlConnection())
                conn.Execute(procedureName, p, commandTimeout: 300, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="sqlParameters">The SQL parameters.</param>
        /// <returns></returns>
        protected virtual object ExecuteScalar(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            using (SqlConnection sqlConneection = GetSqlConnection())
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // set command text
                sqlCommand.CommandText = storedProcedureName;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // set inputparameters
                if (sqlParameters != null && sqlParameters.Count > 0)
                {
                    // A null or empty list adds nothing and runs the procedure without parameters.
                    foreach (SqlParameter sqlParameter in sqlParameters)
                    {
                        // The caller's parameter objects are attached to this command, so output
                        // parameters can be read from the caller's list after the call returns.
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                }

                // set connection
                sqlCommand.Connection = sqlConneection;
                // The connection is set only after the parameters are added; the connection is
                // already open, so no extra step is needed before executing.
                return sqlCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Gets the SQL command.
        /// </summary>
        /// <param name="sqlConnection">The SQL connection.</param>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="sqlParameters">The SQL parameters.</param>
        /// <returns></returns>
        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            SqlCommand sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);
            // Throws if sqlParameters is null; use the single-parameter overload, which accepts
            // null, when there are no parameters.
            foreach (SqlParameter sqlParameter in sqlParameters)
            {
                // A SqlParameter belongs to one command at a time, so the same parameter objects
                // cannot be reused for another call while this command is alive.
                sqlCommand.Parameters.Add(sqlParameter);
            }
            return sqlCommand;
        }

        /// <summary>
        /// Gets the SQL command.
        /// </summary>
        /// <param name="sqlConnection">The SQL connection.</param>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="sqlParameter">The SQL parameter.</param>
        /// <returns></returns>
        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
        {
            SqlCommand sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);
            if (sqlParameter != null)
            {
                sqlCommand.Parameters.Add(sqlParameter);
            }
            return sqlCommand;
        }

        /// <summary>
        /// Gets the SQL command.
        /// </summary>
        /// <param name="sqlConnection">The SQL connection.</param>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <returns></returns>
        private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
        {
            return new SqlCommand
                {
                    CommandText = storedProcedureName,
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection,
                    CommandTimeout = 0,
                };
        }

        /// <summary>
        /// Gets the SQL connection.
        /// </summary>
        /// <returns></returns>
        protected virtual SqlConnection GetSqlConnection()
        {

            SqlConnection sqlConnection;
            // An empty or null connection string falls back to Windows sign-in against
            // DatabaseServerName and DatabaseName, so derived classes must set both fields before
            // the first call in that case.
            if (connectionString == null || connectionString == "")
                sqlConnection = new SqlConnection("Data Source="
                    + DatabaseServerName + ";Initial Catalog="
                    + DatabaseName + ";Integrated Security=SSPI");

            else
                sqlConnection = new SqlConnection(connectionString);

            // Every connection is handed out already open; callers must dispose it, which closes
            // it, and must not call Open again.
            sqlConnection.Open();
            return sqlConnection;
        }

        /// <summary>
        /// Sets the DB nullable value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="sqlParameter">The SQL parameter.</param>
        protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
        {
            // Marks the parameter as accepting NULL before the value is set.
            sqlParameter.IsNullable = true;

            // ADO.NET does not send a C# null as SQL NULL; DBNull.Value must be used instead, or
            // the parameter is treated as missing.
            if (value == null)
                sqlParameter.Value = DBNull.Value;
            else
                sqlParameter.Value = value;
        }

        /// <summary>
        /// Gets the DB nullable value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected virtual object GetDBNullableValue(object value)
        {
            // Same rule as SetDBNullableValue, for callers that build parameters inline, e.g. new
            // SqlParameter("@x", GetDBNullableValue(x)).
            if (value == null)
                return DBNull.Value;
            else
                return value;
        }
    }
}
