using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Base;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    public class StatementEvaluator
    {
        /// <summary>
        /// Only enabled statements run; each result comes back in the same order as the enabled
        /// statements. An empty or all-disabled list gives an empty result.
        /// </summary>
        internal static List<SqlStatementResult> ExecuteSqlStatements(BaseConnectionDataAccess dataAccess, ConnectionBase connection)
        {
            List<SqlStatementResult> result = new List<SqlStatementResult>();

            foreach (var statement in connection.SqlStatements.Where(s => s.Enabled))
            {
                result.Add(dataAccess.ExecuteSqlStatement(statement));
            }

            return result;
        }

        /// <summary>
        /// Builds one resource per statement result. When the connection is down or no results
        /// exist, it still lists every enabled statement as Unknown, the same ones ExecuteSqlStatements runs.
        /// </summary>
        internal ResourcesApplications EvaluateStatements(ConnectionBaseState state, ConnectionBase connection, int categoryId, Application application)
        {
            ResourcesApplications applicationResources = new ResourcesApplications();

            if (state.IsConnectionAvailable && state.SqlStatements != null)
                foreach (var r in state.SqlStatements)
                {
                    Resource resource = new Resource()
                    {
                        CategoryId = categoryId,
                        ApplicationId = application.ApplicationId,
                        Name = r.Statement.DisplayName,
                        Description = r.Statement.Description,
                        StatusCode = ResourceStatusCode.ReceivingOK
                    };

                    applicationResources.Resources.Add(resource);

                    if (string.IsNullOrWhiteSpace(r.Statement.ExecuteCommand))
                    {
                        resource.LogText = "Empty Statement, no evaluation performed";
                        resource.StatusCode = ResourceStatusCode.Unknown;
                    }
                    else if (r.Exception == null)
                    {
                        resource.LogText = r.Result;

                        // Return value sign sets the state: positive is ReceivingNOK, negative is
                        // Warning, zero keeps ReceivingOK.
                        if (r.ReturnValue > 0)
                            resource.StatusCode = ResourceStatusCode.ReceivingNOK;
                        else if (r.ReturnValue < 0)
                            resource.StatusCode = ResourceStatusCode.Warning;
                    }
                    else
                    {
                        // SQL errors are mapped by error number and state; any other exception
                        // becomes Unknown with its message.
                        if (r.Exception is SqlException sqlEx)
                        {
                            resource.StatusCode = GetSQLExceptionResourceStatus(sqlEx, out string logtext);
                            resource.LogText = logtext;
                        }
                        else
                        {
                            resource.StatusCode = ResourceStatusCode.Unknown;
                            resource.LogText = r.Exception.Message;
                        }
                    }
                }
            else
                foreach (var r in connection.SqlStatements.Where(s => s.Enabled))
                {
                    Resource resource = new Resource()
                    {
                        CategoryId = categoryId,
                        ApplicationId = application.ApplicationId,
                        Name = r.DisplayName,
                        Description = r.Description,
                        LogText = "Failed to evaluate SQL Statement since there is no connection to the SQL Server",
                        StatusCode = ResourceStatusCode.Unknown
                    };

                    applicationResources.Resources.Add(resource);
                }

            return applicationResources;
        }

        /// <summary>
        /// Starts from the exception state (1 gives Warning, anything else ReceivingNOK), then any
        /// matched error number forces Unknown. The log text is only kept when the result ends as
        /// Unknown; otherwise the exception message replaces it.
        /// </summary>
        internal static ResourceStatusCode GetSQLExceptionResourceStatus(SqlException sqlEx, out string logText)
        {
            ResourceStatusCode result = sqlEx.State == 1 ? ResourceStatusCode.Warning : ResourceStatusCode.ReceivingNOK;
            logText = string.Empty;

            foreach (SqlError error in sqlEx.Errors)
            {
                // Separates the messages of multiple errors with a newline.
                if (logText != "" && logText.Length > 0)
                    logText = logText + Environment.NewLine;

                // Access denied replaces any text gathered so far. The check that follows then
                // appends this error's own message, since 229 falls into the else branch.
                if (error.Number == 229)
                {
                    result = ResourceStatusCode.Unknown;
                    logText =
                        "Cannot evaluate the resource as access is denied.";
                }

                // Here too the gathered text is replaced rather than appended.
                if (error.Number == 53)
                {
                    result = ResourceStatusCode.Unknown;
                    logText =
                        "The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + error.Message;
                }
                else
                {
                    logText = logText + error.Message;
                }

                //Let's increase resourceStatusCode if we find critical error messages https://www.mssqltips.com/sqlservertip/3315/common-sql-server-errors-and-how-to-resolve-them/
                if (error.Number == 2812 || // Could not find a stored procedure with the name '{0}' - Debug                    
                    error.Number == 4060 || // Cannot open database "{0}" requested by the login. Provide a server name with sufficient connection information, or specify the user name or a valid database name in the connection string. - Debug                    
                    error.Number == 18456 || // Login failed for user '{0}'. Reason: Failed to open the explicitly specified database 'master'. [CLIENT: {1}] - Admin
                    error.Number == -1 || // The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. - Admin                    
                    error.Number == 53) // Admin
                {
                    result = ResourceStatusCode.Unknown;
                }
                else if (error.Number == 8115) //Errors about a Datatype. Changing Resource, but not entire SQLServer - User
                {
                    result = ResourceStatusCode.Unknown;
                }
            }

            // For Warning and ReceivingNOK the joined per-error text is discarded in favour of the
            // exception message.
            if (result != ResourceStatusCode.Unknown)
                logText = sqlEx.Message;

            return result;
        }
    }
}
