using VALRITO.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Base;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    /// <summary>
    /// Runs the enabled check statements over a data access object and maps their outcomes to
    /// monitoring resources.
    /// </summary>
    public class StementEvaluator
    {
        /// <summary>
        /// Execute the Statements defined in the input object
        /// </summary> 
        /// <param name="connection">The contract holds all informationen about the SQL Server Database Connection to execute the Query agains</param>     
        internal static List<SqlStatementResult> ExecuteSqlStatements(BaseConnectionDataAccess dataAccess, ConnectionBase connection)
        {
            // One entry per enabled statement, in configuration order. The list is empty when none
            // are enabled.
            var result = new List<SqlStatementResult>();

            // Only send statements that are enabled

            foreach (var statement in connection.SqlStatements.Where(s => s.Enabled))
            {
                result.Add(dataAccess.ExecuteSqlStatement(statement));
            }

            return result;
        }

        /// <summary>
        /// Evalualting statement result
        /// </summary> 
        /// <param name="state">Connection instance holding info on current connections state</param>     
        internal ResourcesApplications EvaluateStatements(ConnectionBaseState state, ConnectionBase connection, int categoryId, Application application)
        {
            var result = new ResourcesApplications();

            // Results are used only when the connection is up and results exist. Otherwise every
            // enabled statement is reported UNAVAILABLE.
            if (state.IsConnectionAvailable && state.SqlStatements != null)
            {
                foreach (var statementResult in state.SqlStatements)
                {
                    // Status starts as NORMAL, and the branches below may change it.
                    var resource = new Resource() { CategoryId = categoryId, ApplicationId = application.ApplicationId, Name = statementResult.Statement.DisplayName, Description = statementResult.Statement.Description, StatusCode = ResourceStatusCode.NORMAL };

                    result.Resources.Add(resource);

                    // A blank command is reported UNAVAILABLE even if the result also carries an
                    // exception, because this test comes first.
                    if (string.IsNullOrWhiteSpace(statementResult.Statement.ExecuteCommand))
                    {
                        resource.LogText = "Empty Statement, no evaluation performed";
                        resource.StatusCode = ResourceStatusCode.UNAVAILABLE;
                    }
                    else if (statementResult.Exception == null)
                    {
                        resource.LogText = statementResult.Result;

                        // ReturnValue sign decides the status: positive is STOPPED, negative is
                        // RUNNING, and zero keeps the NORMAL set when the resource was created.
                        if (statementResult.ReturnValue > 0)
                        {
                            resource.StatusCode = ResourceStatusCode.STOPPED;
                        }
                        else if (statementResult.ReturnValue < 0)
                        {
                            resource.StatusCode = ResourceStatusCode.RUNNING;
                        }
                    }
                    else
                    {
                        // Check if the exception is a SQL Exception
                        if (statementResult.Exception is System.Data.SqlClient.SqlException sqlException)
                        {
                            // Status and log text come from the SQL error numbers in the
                            // exception.
                            resource.StatusCode = GetSQLExceptionResourceStatus(sqlException, out var logText);
                            resource.LogText = logText;
                        }
                        else
                        {
                            // Non-SQL exceptions are always UNAVAILABLE, and the exception message
                            // is used as the log text.
                            resource.StatusCode = ResourceStatusCode.UNAVAILABLE;
                            resource.LogText = statementResult.Exception.Message;
                        }
                    }
                }
            }
            else
            {
                // This covers the enabled statements, the same ones that ExecuteSqlStatements
                // runs.
                foreach (var statement in connection.SqlStatements.Where(s => s.Enabled))
                {
                    var resource = new Resource() { CategoryId = categoryId, ApplicationId = application.ApplicationId, Name = statement.DisplayName, Description = statement.Description, LogText = "Failed to evaluate SQL Statement since there is no connection to the SQL Server", StatusCode = ResourceStatusCode.UNAVAILABLE };
                    result.Resources.Add(resource);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps an exception to the output Resource DataContract contract type.
        /// 
        /// Mapning SQL Internalization SQL Server 2008 -> https://msdn.microsoft.com/en-us/library/ms188754%28v=sql.100%29.aspx
        /// </summary>
        /// <param name="sqlEx"></param>
        /// <param name="logText"></param>
        /// <returns></returns>
        internal static ResourceStatusCode GetSQLExceptionResourceStatus(System.Data.SqlClient.SqlException sqlEx, out string logText)
        {
            // Initial status comes from SqlException.State: 1 gives RUNNING, any other state
            // STOPPED. Any error number listed below overrides it with UNAVAILABLE.
            var status = sqlEx.State == 1 ? ResourceStatusCode.RUNNING : ResourceStatusCode.STOPPED;

            logText = string.Empty;

            foreach (System.Data.SqlClient.SqlError error in sqlEx.Errors)
            {
                // Separates each error's text with a newline. The first error is added without
                // one.
                if (logText != "" && logText.Length > 0)
                {
                    logText = logText + Environment.NewLine;
                }

                // https://docs.microsoft.com/en-us/sql/relational-databases/errors-events/errors-units-21-to-40

                if (error.Number == 229)
                {
                    // 229	The SELECT permission was denied on the object '%.*ls', database '%.*ls', schema '%.*ls'. This error is generated when a SELECT permission check fails.
                    status = ResourceStatusCode.UNAVAILABLE;
                    logText = "Cannot evaluate the resource as access is denied.";
                }

                // Because this is a separate if and not an else-if, an error 229 still takes the
                // else branch below, which appends error.Message to the access-denied text.
                if (error.Number == 53)
                {
                    // 53 The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. 
                    status = ResourceStatusCode.UNAVAILABLE;
                    // Error 53 overwrites logText, so messages from earlier errors in the
                    // collection are dropped.
                    logText = "The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + error.Message;
                }
                else
                {
                    logText = logText + error.Message;
                }

                // Errors 2812, 4060, 18456, -1 and 53 mark the resource UNAVAILABLE. Once set, no
                // later error in the loop resets it.
                if (error.Number == 2812 || error.Number == 4060 || error.Number == 18456 || error.Number == -1
                    || error.Number == 53) // The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. 
                {
                    // Could not find stored procedure 'dba_write_eventlog'.
                    // -- or --
                    // Cannot open database "FOO" requested by the login. The login failed.
                    // -- or --
                    // Login failed for user 'FOO'.
                    // -- or --
                    // connection is broken and recovery is not possible
                    // -- or --
                    // The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect.
                    status = ResourceStatusCode.UNAVAILABLE;
                }
                else if (error.Number == 8115) // Arithmetic overflow error converting expression to data type %ls. 
                {
                    // Sets the monitoring to UNAVAILABLE since this indicates a problem with the query.
                    status = ResourceStatusCode.UNAVAILABLE;
                }
            }

            // When no error forced UNAVAILABLE, the combined per-error text is replaced by the
            // exception's own message.
            if (status != ResourceStatusCode.UNAVAILABLE)
                logText = sqlEx.Message;

            return status;
        }
    }
}
