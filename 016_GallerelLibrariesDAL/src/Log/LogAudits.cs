/*
 * Reads, counts, purges, records and moves audit entries through stored procedures on the log
 * database, opening one short-lived connection per call. Search and count share
 * CreateDefaultParameters, which turns the search filters and the list of log databases into
 * table-valued and scalar parameters, so both apply the same filters; search adds only paging and
 * ordering. Both Insert overloads send currentUser as the domain user. When a write fails, they
 * hand a message to RecordLostAudit, which tries the logger and then the Application event log and
 * swallows its own failures before the error is rethrown. MovePending runs outside any ambient
 * transaction.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Api.v4.LogAuditSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Log;

public class LogAudits(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// RecordLostAudit writes to the event log only when this source is already registered on the
    /// machine; it never registers it.
    /// </summary>
    private const string EventLogSource = "Gallerel - Log Audit";

    /// <summary>
    /// Returns one page of matches with the same filters CountBySearch builds, so a page and its
    /// total count describe the same result set.
    /// </summary>
    public List<LogAudit> SelectBySearch(LogAuditSearchJson searchJson, List<LogDatabase> databases)
    {
        // Create Dapper params
        DynamicParameters parameters = CreateDefaultParameters(searchJson, databases);

        parameters.Add("@numberOfItems", searchJson.NumberOfItems);
        parameters.Add("@page", searchJson.Page);
        parameters.Add("@orderBy", searchJson.OrderBy);

        return Query(parameters, "Log_LogAudits_SelectBySearch").ToList();
    }

    public int CountBySearch(LogAuditSearchJson searchJson, List<LogDatabase> databases)
    {
        // An empty database list throws here, before any parameters are built or any connection is
        // opened.
        if (databases.Count == 0)
        {
            throw new Exception("No Log databases found");
        }

        // Create Dapper params
        DynamicParameters parameters = CreateDefaultParameters(searchJson, databases);

        return Count(parameters, "Log_LogAudits_CountBySearch");
    }

    /// <summary>
    /// Each of the three lookups runs one procedure keyed by server and database name on its own
    /// connection and returns the single string column as a list; no rows gives an empty list.
    /// </summary>
    public List<string> SelectUsers(string logServerName, string logDatabaseName)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logServerName", logServerName);
        parameters.Add("@logDatabaseName", logDatabaseName);

        using (var connection = CreateConnection())
        {
            return connection.Query<string>("Log_LogAudits_SelectUsers",
                                      parameters,
                                      commandType: CommandType.StoredProcedure).ToList();
        }
    }

    public List<string> SelectFunctions(string server, string database)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logServerName", server);
        parameters.Add("@logDatabaseName", database);

        using (var connection = CreateConnection())
        {
            return connection.Query<string>("Log_LogAudits_SelectFunctions",
                                      parameters,
                                      commandType: CommandType.StoredProcedure).ToList();
        }
    }

    public List<string> SelectSources(string server, string database)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logServerName", server);
        parameters.Add("@logDatabaseName", database);

        using (var connection = CreateConnection())
        {
            return connection.Query<string>("Log_LogAudits_SelectSources",
                                      parameters,
                                      commandType: CommandType.StoredProcedure).ToList();
        }
    }

    // Used from scripts and we need native Sql datatype parameters
    public int DeleteByDays(int days, string server, string database, Guid correlationId)
    {
        try
        {
            int rows = 0;

            // Create Sql parameters
            var paramId = new SqlParameter("@days", SqlDbType.Int)
            {
                Value = days
            };

            var serverName = new SqlParameter("@logServerName", SqlDbType.VarChar)
            {
                Value = server
            };

            var databaseName = new SqlParameter("@logdatabaseName", SqlDbType.VarChar)
            {
                Value = database
            };

            var domainUser = new SqlParameter("@domainUser", SqlDbType.NVarChar)
            {
                Value = currentUser
            };

            var correlation = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
            {
                Value = correlationId
            };

            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection,
                                                  "Log_LogAudits_DeleteByDays",
                                                  new List<SqlParameter>
                                                  {
                                                      paramId,
                                                      serverName,
                                                      databaseName,
                                                      domainUser,
                                                      correlation
                }))
                {
                    // ExecuteScalar returns the first column of the first row the procedure
                    // yields, taken here as the number of rows deleted; a null result converts to
                    // 0.
                    rows += Convert.ToInt32(command.ExecuteScalar());
                }
            }

            return rows;
        }
        catch (Exception ex)
        {
            // Every failure, including parameter and connection errors, is rewrapped with the
            // server and database names, so a script purging several databases can tell which one
            // failed; the original stays as the inner exception.
            throw new Exception($"There is a problem to delete LogAudis from database instance: '{database}' on server: '{server}'", ex);
        }
    }

    /// <summary>
    /// Sends only text, level, correlation id and user; the status, source, function, request
    /// source and duration that the other overload sends are not passed.
    /// </summary>
    public virtual void Insert(string auditLogText, LogAuditLevel level, Guid correlationId)
    {
        try
        {
            // Create Dapper params
            var parameters = new DynamicParameters();
            parameters.Add("@operation", auditLogText);
            parameters.Add("@level", level);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "Log_LogAudits_Insert");
        }
        catch (Exception ex)
        {
            // Build a clear message with enough context for humans reading the logs
            string lostAuditMessage = $"Failed to insert Log Audit to Gallerel log database. Level='{level}', Operation='{auditLogText}', Exception='{ex.Message}', correlationId='{correlationId}'";

            // The lost entry is recorded before throwing, so it is kept even if the caller
            // swallows the exception.
            RecordLostAudit(lostAuditMessage, ex);

            // A new exception carries the same message, with the original as inner, so the level,
            // text and correlation id appear in the top-level message.
            throw new Exception(lostAuditMessage, ex);
        }
    }

    /// <summary>
    /// Writes a full entry. On failure it records a multi-line detail message and then rethrows the
    /// original exception unchanged, so callers catch the database error itself rather than a
    /// wrapper.
    /// </summary>
    public virtual void Insert(LogAudit auditLog)
    {
        try
        {
            // Create Dapper params
            var parameters = new DynamicParameters();
            parameters.Add("@operation", auditLog.Operation);
            parameters.Add("@level", auditLog.Level);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", auditLog.CorrelationId);
            parameters.Add("@status", auditLog.Status);
            parameters.Add("@source", auditLog.Source);
            parameters.Add("@function", auditLog.Function);
            parameters.Add("@requestSource", auditLog.RequestSource);
            parameters.Add("@duration", auditLog.Duration);

            Execute(parameters, "Log_LogAudits_Insert");
        }
        catch (Exception ex)
        {
            // Record to the logger and the Windows Event Log
            RecordLostAudit(FormatLostAuditMessage(auditLog, ex), ex);

            // Rethrow so the caller can handle the failure
            throw;
        }
    }

    /// <summary>
    /// Asks the procedure to move up to maxRows pending entries and returns the count in the first
    /// column of its first row; QueryFirst throws if the procedure returns no row.
    /// </summary>
    public virtual int MovePending(int maxRows)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@maxRows", maxRows);

        // Suppress ambient transaction so this opens a fresh connection outside
        // the caller's transaction scope.
        using var scope = new TransactionScope(TransactionScopeOption.Suppress);

        // Opened inside the suppressing scope, so the connection does not enlist in the caller's
        // transaction, and the move stands even if the caller's transaction later rolls back.
        using var connection = CreateConnection();

        int movedRows = connection.QueryFirst<int>("Log_LogAudits_MovePending", parameters, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure);

        // Completing a Suppress scope only ends it cleanly; no transaction belongs to it, so
        // nothing is committed here.
        scope.Complete();

        return movedRows;
    }

    /// <summary>
    /// Best-effort output for lost audit logs: first to the logger, then to the
    /// Windows Event Log if the event source exists.
    /// 
    /// IMPORTANT: Never throw exceptions from this method to avoid infinite retry loops.
    /// </summary>
    private void RecordLostAudit(string message, Exception exception)
    {
        // First: Best-effort ILogger output.
        try
        {
            // The class holds no logger of its own, so one is created from the static factory on
            // each failure.
            Microsoft.Extensions.Logging.ILogger logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(LogAudits));

            // The message goes in as an argument to a fixed template rather than as the template
            // itself, so braces in audit text, such as '{id}', are not read as placeholders.
            logger.LogError(exception, "{LostAudit}", message);
        }
        catch
        {
            // Silently fail - we cannot risk creating infinite loops trying to log logging failures
        }

        // Second: Windows Event Log - for local diagnostics if configured.
        try
        {
            // The source is checked first because WriteEntry would otherwise try to register it,
            // which needs administrative rights; if the check itself throws, the catch below
            // absorbs it.
            if (!EventLog.SourceExists(EventLogSource))
            {
                return;
            }

            EventLog theEventLog = new EventLog("Application")
            {
                Source = EventLogSource
            };

            using (theEventLog)
            {
                // Writes an Error entry with event id 1000 to the Application log; the using block
                // disposes the handle even if the write throws.
                theEventLog.WriteEntry(message, EventLogEntryType.Error, 1000);
            }
        }
        catch
        {
            // Silently fail - we cannot risk creating infinite loops trying to log logging failures
        }
    }

    /// <summary>
    /// Formats a detailed message about the lost audit entry
    /// </summary>
    private string FormatLostAuditMessage(LogAudit auditLog, Exception exception)
    {
        // Lists the entry's fields and the exception one per line; RequestSource and Duration are
        // not included.
        var message = new StringBuilder();
        message.AppendLine("Failed to insert Log Audit entry to Gallerel log database.");
        message.AppendLine();
        message.AppendLine("Audit Entry Details:");
        message.AppendLine($"  Operation: {auditLog.Operation}");
        message.AppendLine($"  Level: {auditLog.Level}");
        message.AppendLine($"  Status: {auditLog.Status}");
        message.AppendLine($"  Source: {auditLog.Source}");
        message.AppendLine($"  Function: {auditLog.Function}");
        message.AppendLine($"  CorrelationId: {auditLog.CorrelationId}");
        message.AppendLine($"  User: {currentUser}");
        message.AppendLine();
        message.AppendLine("Exception Details:");
        message.AppendLine($"  Type: {exception.GetType().Name}");
        message.AppendLine($"  Message: {exception.Message}");

        // For SQL Server errors, the error number, class and server name are appended, so the
        // specific server-side error can be identified from the log alone.
        if (exception is SqlException sqlEx)
        {
            message.AppendLine($"  SQL Error Number: {sqlEx.Number}");
            message.AppendLine($"  SQL Error Class: {sqlEx.Class}");
            message.AppendLine($"  SQL Server: {sqlEx.Server}");
        }

        return message.ToString();
    }

    /// <summary>
    /// The database list and the level, function, source and user lists go in as table-valued
    /// parameters through the TableTypes extensions; the rest are scalars.
    /// </summary>
    private static DynamicParameters CreateDefaultParameters(LogAuditSearchJson searchJson, List<LogDatabase> databases)
    {
        // Create Dapper params
        var parameters = new DynamicParameters();

        parameters.AddDatabaseTable(databases, "logDatabases");
        parameters.AddIntTable(searchJson.Levels, "levels");
        parameters.AddStringTable(searchJson.Functions, "functions");
        parameters.AddStringTable(searchJson.Sources, "sources");
        parameters.AddStringTable(searchJson.Users, "users");

        // Null or whitespace-only text becomes an empty string, so '   ' is sent as ''; the
        // procedure then gets a single value meaning no text filter.
        parameters.Add("@operation", string.IsNullOrWhiteSpace(searchJson.Operation) ? string.Empty : searchJson.Operation);

        if (searchJson.From != null)
        {
            // Offsets are normalised to UTC before sending, so a From of 10:00 at +02:00 is sent
            // as 08:00 and the bound does not depend on the caller's offset.
            parameters.Add("@fromDateTime", searchJson.From.Value.UtcDateTime);
        }
        else
        {
            // A missing bound is still added, with a null value, so the procedure always receives
            // both date parameters.
            parameters.Add("@fromDateTime", null);
        }

        if (searchJson.To != null)
        {
            parameters.Add("@toDateTime", searchJson.To.Value.UtcDateTime);
        }
        else
        {
            parameters.Add("@toDateTime", null);
        }

        parameters.Add("@correlationId", searchJson.CorrelationId);

        return parameters;
    }

    private IEnumerable<LogAudit> Query(DynamicParameters p, string procedureName)
    {
        using (var connection = CreateConnection())
        {
            // Dapper buffers results by default, so all rows are read before the using block
            // disposes the connection, and the returned sequence stays usable afterwards.
            return connection.Query<LogAudit>(procedureName,
                                            p,
                                            commandType: CommandType.StoredProcedure);
        }
    }

    /// <summary>
    /// Clears log audits in database
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="correlationId"></param>
    public virtual void Purge(string userName, Guid correlationId)
    {
        // Purge records the user passed in, unlike DeleteByDays and Insert, which use the
        // instance's current user.
        var userNameParam = new SqlParameter("@domainUser", SqlDbType.NVarChar)
        { Value = userName };
        var correlationIdparam = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
        { Value = correlationId };

        try
        {
            // Suppress keeps the purge out of any ambient transaction, so a caller's rollback
            // cannot undo it and its failure does not doom the caller's transaction.
            using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                using (var conn = CreateConnection())
                {
                    using System.Data.Common.DbCommand cmd = this.GetSqlCommand(conn, "Log_LogAudits_PurgeAll", new List<SqlParameter>() { userNameParam, correlationIdparam });
                    cmd.ExecuteNonQuery();
                }

                // Without Complete the suppressed scope still disposes cleanly, but Complete
                // is required for the pattern and must come after the command has run.
                scope.Complete();
            }
        }
        catch (Exception ex)
        {
            // Only ex.Message goes into the text; the full original exception is kept as the
            // inner exception for the stack trace.
            throw new Exception(
                $"Failed to purge LogAudits in current active Log Database using the following configuration database: '{this.DatabaseName} on database server instance: '{this.DatabaseServerName}'. \r\nException details: {ex.Message}",
                ex);
        }
    }
}
