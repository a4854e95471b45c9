namespace Gallerel.Libraries.DAL.Log
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Linq;
    using System.Transactions;

    using Dapper;

    using Microsoft.Data.SqlClient;

    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.DAL.TableTypes;
    using Gallerel.Libraries.Model.Api.v4.LogAuditSearch;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Log;

    #endregion

    #region Class: LogAudits

    /// <summary>
    /// The connection string and current user are passed to the base class; every write here
    /// records that user unless a method takes its own.
    /// </summary>
    public class LogAudits(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
    {
        /// <summary>
        /// Select Log audits based on search parameters
        /// </summary>
        /// <param name="searchJson"></param>
        /// <param name="databases"></param>
        /// <returns></returns>
        public List<LogAudit> SelectBySearch(LogAuditSearchJson searchJson,
            List<LogDatabase> databases)
        {
            var p = CreateDefaultParameters(searchJson, databases);
            // Paging and ordering go only to the select; the count uses the same filters without
            // them so the total matches every page.
            p.Add("@numberOfItems", searchJson.NumberOfItems);
            p.Add("@page", searchJson.Page);
            p.Add("@orderBy", searchJson.OrderBy);

            return Query(p, "Log_LogAudits_SelectBySearch").ToList();
        }

        /// <summary>
        /// Count LogAudits based on filters
        /// </summary>
        /// <param name="searchJson"></param>
        /// <param name="databases"></param>
        /// <returns></returns>
        public int CountBySearch(LogAuditSearchJson searchJson,
            List<LogDatabase> databases)
        {
            // An empty database list is rejected only when counting; SelectBySearch passes an
            // empty table through to the procedure.
            if (databases.Count == 0)
            {
                throw new Exception("No Log databases found");
            }

            var p = CreateDefaultParameters(searchJson, databases);

            return Count(p, "Log_LogAudits_CountBySearch");
        }

        /// <summary>
        /// Select distinct LogUsers
        /// </summary>
        /// <param name="logServerName"></param>
        /// <param name="logDatabaseName"></param>
        /// <returns></returns>
        public List<string> SelectUsers(string logServerName, string logDatabaseName)
        {
            var p = new DynamicParameters();
            p.Add("@logServerName", logServerName);
            p.Add("@logDatabaseName", logDatabaseName);

            using var conn = CreateConnection();
            return conn.Query<string>("Log_LogAudits_SelectUsers", p, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Select distinct LogFunctions
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public List<string> SelectFunctions(string server, string database)
        {
            var p = new DynamicParameters();
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);

            using var conn = CreateConnection();
            return conn.Query<string>("Log_LogAudits_SelectFunctions", p, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Select distinct LogSources
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public List<string> SelectSources(string server, string database)
        {
            var p = new DynamicParameters();
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);

            using var conn = CreateConnection();
            return conn.Query<string>("Log_LogAudits_SelectSources", p, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Deletes LogAudits based on how many days of logs to delete.
        /// </summary>
        /// <param name="days"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public int DeleteByDays(int days, string server, string database, Guid correlationId)
        {
            try
            {
                var returnData = 0;

                // FROM
                var daysParam = new SqlParameter("@days", SqlDbType.Int) { Value = days };

                // Where Log Database instance
                var serverParam = new SqlParameter("@logServerName", SqlDbType.VarChar) { Value = server };
                var dbParam = new SqlParameter("@logdatabaseName", SqlDbType.VarChar) { Value = database };
                // The deleting user is the one this instance was built with, not a parameter of
                // the call.
                var userParam = new SqlParameter("@domainUser", SqlDbType.NVarChar) { Value = this.currentUser };
                var correlationIdParam = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
                { Value = correlationId };

                using (var conn = this.CreateConnection())
                {
                    using DbCommand cmd = this.GetSqlCommand(conn, "Log_LogAudits_DeleteByDays", new() { daysParam, serverParam, dbParam, userParam, correlationIdParam });
                    // ExecuteScalar returns the first column of the first row; a null or DBNull
                    // result converts to 0.
                    returnData += Convert.ToInt32(cmd.ExecuteScalar());
                }

                return returnData;
            }
            catch (Exception ex)
            {
                throw new Exception($"There is a problem to delete LogAudis from database instance: '{database}' on server: '{server}'", ex);
            }
        }

        /// <summary>
        /// Use this method to add an Audit Log entry
        /// </summary>
        public virtual void Insert(string auditLogText,
            LogAuditLevel level,
            Guid correlationId)
        {
            try
            {
                var p = new DynamicParameters();
                p.Add("@operation", auditLogText);
                p.Add("@level", level);
                p.Add("@correlationId", correlationId);
                p.Add("@domainUser", this.currentUser);
                // This overload sends no status, source, function, request source or duration, so
                // the procedure's defaults apply to them.
                Execute(p, "Log_LogAudits_Insert");
            }
            catch (Exception ex)
            {
                var message = $"Failed to insert Log Audit to Gallerel log database. " +
                              $"Level='{level}', Operation='{auditLogText}', Exception='{ex.Message}', correlationId='{correlationId}'";

                // Writing with this source needs it registered or rights to create it; if
                // WriteEntry throws here, that exception is ignored so the wrapped one below is kept.
                try
                {
                    using (EventLog log = new EventLog("Application")
                    {
                        Source = "Gallerel - Log Audit"
                    })
                    {
                        log.WriteEntry(message, EventLogEntryType.Error);
                    }
                }
                catch
                {
                    // Event Log errors must not replace the original exception
                }

                // Callers always get a plain Exception whose message repeats the audit text, level
                // and correlation id, with the database error as the inner exception.
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Use this method to add an Audit Log entry
        /// </summary>
        public virtual void Insert(LogAudit auditLog)
        {
            try
            {
                var p = new DynamicParameters();
                p.Add("@operation", auditLog.Operation);
                p.Add("@level", auditLog.Level);
                // The user always comes from this instance; any user set on auditLog is ignored.
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", auditLog.CorrelationId);
                p.Add("@status", auditLog.Status);
                p.Add("@source", auditLog.Source);
                p.Add("@function", auditLog.Function);
                p.Add("@requestSource", auditLog.RequestSource);
                p.Add("@duration", auditLog.Duration);

                Execute(p, "Log_LogAudits_Insert");
            }
            catch (SqlException ex)
            {
                // Log SQL-specific errors to Windows Event Log before rethrowing
                TryLogToEventLog(auditLog, ex);
                // A bare throw keeps the original SqlException type and stack, unlike the other
                // Insert overload, which wraps in a new Exception.
                throw; // Rethrow to preserve stack trace
            }
            catch (Exception ex)
            {
                // Log general errors to Windows Event Log before rethrowing
                TryLogToEventLog(auditLog, ex);
                throw; // Rethrow to preserve stack trace
            }
        }

        /// <summary>
        /// Attempts to log audit creation failure to Windows Event Log without throwing exceptions.
        /// This method is designed to be resilient and never throw, ensuring the caller's
        /// exception handling is not interrupted.
        /// </summary>
        /// <param name="auditLog">The audit log that failed to insert (may be partially populated)</param>
        /// <param name="exception">The exception that occurred during insert</param>
        private void TryLogToEventLog(LogAudit auditLog, Exception exception)
        {
            // Wrap the entire method in a try-catch to ensure we never throw from this method
            try
            {
                // Check if the Event Log source exists
                if (!EventLog.SourceExists("Gallerel - Log Audit"))
                {
                    // Use Application log with the Gallerel source, which WriteEntry registers if rights allow
                    using (EventLog log = new EventLog("Application")
                    {
                        Source = "Gallerel - Log Audit"
                    })
                    {
                        // If the source cannot be registered, WriteEntry throws and the surrounding
                        // catch swallows it, so this entry may not be written.
                        var message = FormatEventLogMessage(auditLog, exception, "Event source not registered");
                        log.WriteEntry(message, EventLogEntryType.Error);
                    }
                    return;
                }

                // Log to Windows Event Log with the Gallerel source
                using (EventLog log = new EventLog("Application")
                {
                    Source = "Gallerel - Log Audit"
                })
                {
                    var message = FormatEventLogMessage(auditLog, exception, null);
                    // Event ID 1000 is written only on this path; the unregistered-source path
                    // writes with the default ID.
                    log.WriteEntry(message, EventLogEntryType.Error, 1000); // Event ID 1000
                }
            }
            catch
            {
                // Silently ignore any errors when logging to Event Log
                // This ensures we never throw from this error handler
                // The original exception will be rethrown by the caller
            }
        }

        /// <summary>
        /// Formats a detailed error message for the Windows Event Log
        /// </summary>
        private string FormatEventLogMessage(LogAudit auditLog, Exception exception, string additionalInfo)
        {
            var message = new System.Text.StringBuilder();
            message.AppendLine("Failed to insert Log Audit entry to Gallerel log database.");
            message.AppendLine();

            // A null or empty additionalInfo leaves out the line and its blank separator.
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                message.AppendLine($"Additional Info: {additionalInfo}");
                message.AppendLine();
            }

            message.AppendLine("Audit Entry Details:");
            message.AppendLine($"  Operation: {auditLog.Operation}");
            message.AppendLine($"  Level: {auditLog.Level}");
            message.AppendLine($"  Status: {auditLog.Status}");
            message.AppendLine($"  Source: {auditLog.Source}");
            message.AppendLine($"  Function: {auditLog.Function}");
            message.AppendLine($"  CorrelationId: {auditLog.CorrelationId}");
            message.AppendLine($"  User: {this.currentUser}");
            message.AppendLine();

            message.AppendLine("Exception Details:");
            message.AppendLine($"  Type: {exception.GetType().Name}");
            message.AppendLine($"  Message: {exception.Message}");

            // Number, class and server are added only for SqlException, since other exception
            // types have no such fields.
            if (exception is SqlException sqlEx)
            {
                message.AppendLine($"  SQL Error Number: {sqlEx.Number}");
                message.AppendLine($"  SQL Error Class: {sqlEx.Class}");
                message.AppendLine($"  SQL Server: {sqlEx.Server}");
            }

            return message.ToString();
        }

        /// <summary>
        /// Create default parameter collection with the table types logDatabases,
        /// levels, functions, sources and users.
        /// </summary>
        /// <param name="searchJson"></param>
        /// <param name="databases"></param>
        /// <returns></returns>
        private static DynamicParameters CreateDefaultParameters(LogAuditSearchJson searchJson, List<LogDatabase> databases)
        {
            var p = new DynamicParameters();
            // Each list becomes a table-valued parameter, and the names must match the procedure's
            // parameters.
            p.AddDatabaseTable(databases, "logDatabases");
            p.AddIntTable(searchJson.Levels, "levels");
            p.AddStringTable(searchJson.Functions, "functions");
            p.AddStringTable(searchJson.Sources, "sources");
            p.AddStringTable(searchJson.Users, "users");

            // Null, empty and whitespace-only operations all become an empty string, so the
            // procedure sees one value meaning no operation filter.
            p.Add("@operation", string.IsNullOrWhiteSpace(searchJson.Operation) ? string.Empty : searchJson.Operation);

            if (searchJson.From.HasValue)
            {
                // Offsets are converted to UTC before sending, e.g. 10:00 at +02:00 becomes 08:00,
                // so the procedure must compare against UTC times.
                p.Add("@fromDateTime", searchJson.From.Value.UtcDateTime);
            }
            else
            {
                // A null bound is still added so the parameter always exists; the procedure treats
                // it as an open-ended range.
                p.Add("@fromDateTime", null);
            }

            if (searchJson.To.HasValue)
            {
                p.Add("@toDateTime", searchJson.To.Value.UtcDateTime);
            }
            else
            {
                p.Add("@toDateTime", null);
            }

            // The correlation id is passed as given, so whether an unset value filters or not
            // depends on the procedure.
            p.Add("@correlationId", searchJson.CorrelationId);

            return p;
        }

        /// <summary>
        /// Query for LogAudits using a stored procedure.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        private IEnumerable<LogAudit> Query(DynamicParameters p, string procedureName)
        {
            using var conn = CreateConnection();
            // Dapper buffers results by default, so the rows are read before the using disposes
            // the connection and the caller gets a complete sequence.
            return conn.Query<LogAudit>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }

    #endregion
}
