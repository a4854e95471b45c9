using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Api.v4.LogAuditSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Log audits BL.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />
    public class AuditManager : BaseManager
    {
#pragma warning disable IDE0052 // Remove unread private members
        private readonly LogAudits _logAuditsContext;
#pragma warning restore IDE0052 // Remove unread private members

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditManager" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public AuditManager(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _logAuditsContext = new LogAudits(_connectionString, _currentUser);
        }

        /// <summary>
        /// Saves the specified audit log text.
        /// </summary>
        /// <param name="auditLogText">The audit log text.</param>
        /// <param name="logAuditLevel">The log audit level.</param>
        public void Save(string auditLogText, LogAuditLevel logAuditLevel)
        {
            // The correlation id is created once outside the retry delegate, so every retry of the
            // insert below reuses the same id instead of minting a new one per attempt.
            SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

            // The insert runs through the retry policy from the base manager; a failed attempt may
            // be repeated, so the insert must tolerate being called more than once.
            policy.Execute(() =>
            {
                _logAuditsContext.Insert(auditLogText, logAuditLevel, correlationId);
            });
        }

        /// <summary>
        /// Saves the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="function">The function.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="duration">The duration in ms.</param>
        /// <param name="logAuditLevel">The log audit level.</param>
        public void Save(string source, string function, string operation, double duration, LogAuditLevel logAuditLevel)
        {
            SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

            // The duration is interpolated with the current culture, so the decimal separator in
            // the stored text follows the thread culture.
            var auditLogText = $"{source} - {function}: {operation} | Time elapsed: {duration} ms";

            policy.Execute(() =>
            {
                _logAuditsContext.Insert(auditLogText, logAuditLevel, correlationId);
            });
        }

        /// <summary>
        /// Saves the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="function">The function.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="duration">The duration in ms.</param>
        /// <param name="logAuditLevel">The log audit level.</param>
        public void Save(string source, string function, string operation, Guid correlationId, double duration, LogAuditLevel logAuditLevel)
        {
            var auditLogText = $"{source} - {function}: {operation} | Time elapsed: {duration} ms";

            policy.Execute(() =>
            {
                // The caller's correlation id goes through GetGuid before it reaches the insert,
                // as in the other methods taking a Guid.
                _logAuditsContext.Insert(auditLogText, logAuditLevel, GetGuid(correlationId));
            });
        }

        /// <summary>
        /// Saves the specified log audit.
        /// </summary>
        /// <param name="logAudit">The log audit.</param>
        public virtual void Save(LogAudit logAudit)
        {
            policy.Execute(() =>
            {
                _logAuditsContext.Insert(logAudit);
            });
        }

        /// <summary>
        /// Moves up to maxRows pending audit rows on; the number moved comes back.
        /// </summary>
        public int MovePending(int maxRows) => _logAuditsContext.MovePending(maxRows);

        /// <summary>
        /// Purges the specified correlation identifier.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        public void Purge(Guid correlationId)
        {
            // Unlike the Save overloads, the purge is not wrapped in the retry policy, so a
            // transient failure surfaces to the caller at once.
            _logAuditsContext.Purge(_currentUser, GetGuid(correlationId));
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetUsers()
        {
            // The merged list is cached for five minutes under a fixed key, so users written after
            // the first call may not appear until the entry expires.
            return _cache.GetOrAdd($"AuditManager_GetUsers", () =>
            {
                return GetUsersInternal();
            }, DateTimeOffset.Now.AddMinutes(5));
        }

        /// <summary>
        /// Only databases that IsAvailable accepts are queried; a database that is down is skipped
        /// silently and its users are missing from the result.
        /// </summary>
        private List<string> GetUsersInternal()
        {
            // A HashSet removes users that appear in several log databases; the order of the
            // returned list is not defined.
            var users = new HashSet<string>();

            LogDatabasesManager logDatabasesManager = new(_connectionString, _currentUser);

            var logDatabases = logDatabasesManager.GetAll().Where(lt => logDatabasesManager.IsAvailable(lt)).ToList();

            foreach (LogDatabase logDatabase in logDatabases)
            {
                List<string> usersForDatabase = _logAuditsContext.SelectUsers(logDatabase.Server, logDatabase.Database);

                foreach (string user in usersForDatabase)
                {
                    users.Add(user);
                }
            }

            return users.ToList();
        }

        /// <summary>
        /// Gets the functions
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetFunctions()
        {
            return _cache.GetOrAdd($"AuditManager_GetFunctions", () =>
            {
                return GetFunctionsInternal();
            }, DateTimeOffset.Now.AddMinutes(5));
        }

        /// <summary>
        /// Same merge as for users: available databases only, duplicates removed, no defined order.
        /// </summary>
        private List<string> GetFunctionsInternal()
        {
            var functions = new HashSet<string>();

            LogDatabasesManager logDatabasesManager = new(_connectionString, _currentUser);

            var logDatabases = logDatabasesManager.GetAll().Where(lt => logDatabasesManager.IsAvailable(lt)).ToList();

            foreach (LogDatabase logDatabase in logDatabases)
            {
                List<string> functionsForDatabase = _logAuditsContext.SelectFunctions(logDatabase.Server, logDatabase.Database);

                foreach (string function in functionsForDatabase)
                {
                    functions.Add(function);
                }
            }

            return functions.ToList();
        }

        /// <summary>
        /// Gets the sources. 
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetSources()
        {
            return _cache.GetOrAdd($"AuditManager_GetSources", () =>
            {
                return GetSourcesInternal();
            }, DateTimeOffset.Now.AddMinutes(5));
        }

        /// <summary>
        /// Same merge as for users: available databases only, duplicates removed, no defined order.
        /// </summary>
        private List<string> GetSourcesInternal()
        {
            var sources = new HashSet<string>();

            LogDatabasesManager logDatabasesManager = new(_connectionString, _currentUser);

            var logDatabases = logDatabasesManager.GetAll().Where(lt => logDatabasesManager.IsAvailable(lt)).ToList();

            foreach (LogDatabase logDatabase in logDatabases)
            {
                List<string> sourcesForDatabase = _logAuditsContext.SelectSources(logDatabase.Server, logDatabase.Database);

                foreach (string source in sourcesForDatabase)
                {
                    sources.Add(source);
                }
            }

            return sources.ToList();
        }

        /// <summary>
        /// Gets the count by search
        /// </summary>
        /// <param name="searchJson">The search JSON filter.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.Exception">Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: {string.Join(", ", dbs)}.</exception>
        public int CountBySearch(LogAuditSearchJson searchJson)
        {
            // The databases are chosen before the try block, so errors while resolving them are
            // not rewrapped by the SqlException handling.
            List<LogDatabase> logDatabases = GetLogDatabasesByDate(searchJson.From, searchJson.To);

            try
            {
                return _logAuditsContext.CountBySearch(searchJson, logDatabases);
            }
            catch (SqlException e)
            {
                // The list of databases searched is built only on failure, to name every candidate
                // in the error because the failing one is not known.
                string dbs = string.Join(", ", logDatabases.Select(db => $"[{db.Server}].[{db.Database}]").ToList());

                // SQL Server error 208 means an object name could not be resolved, which happens
                // when a listed database or its table is missing.
                if (e.Number == 208)
                {
                    throw new Exception("Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: " + dbs + ".", e);
                }
                // SqlClient reports a command timeout with number -2.
                if (e.Number == -2)
                {
                    throw new Exception("Search failed due to a timeout in one of the following databases: " + dbs + ".", e);
                }

                // Any other SQL error is rethrown unchanged, keeping its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Gets the by search.
        /// </summary>
        /// <param name="searchJson">The search JSON filter.</param>
        /// <returns>List&lt;LogAudit&gt;.</returns>
        /// <exception cref="System.Exception">Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: {string.Join(", ", dbs)}.</exception>
        public List<LogAudit> GetBySearch(LogAuditSearchJson searchJson)
        {
            // Same database resolution and error mapping as CountBySearch, so a count and its page
            // of results use the same database set.
            List<LogDatabase> logDatabases = GetLogDatabasesByDate(searchJson.From, searchJson.To);

            try
            {
                return _logAuditsContext.SelectBySearch(searchJson, logDatabases);
            }
            catch (SqlException e)
            {
                string dbs = string.Join(", ", logDatabases.Select(db => $"[{db.Server}].[{db.Database}]").ToList());

                if (e.Number == 208)
                {
                    throw new Exception("Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: " + dbs + ".", e);
                }
                if (e.Number == -2)
                {
                    throw new Exception("Search failed due to a timeout in one of the following databases: " + dbs + ".", e);
                }

                throw;
            }
        }

        /// <summary>
        /// Gets the log databases by date.
        /// </summary>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <returns>List&lt;LogDatabase&gt;.</returns>
        private List<LogDatabase> GetLogDatabasesByDate(DateTimeOffset? fromDate, DateTimeOffset? toDate)
        {
            LogDatabasesManager logDatabasesManager = new(_connectionString, _currentUser);

            List<LogDatabase> logDatabases;

            // With no start date every available database is searched; a To date alone is ignored.
            if (fromDate != null)
            {
                // An open-ended range runs up to the current UTC time.
                toDate ??= DateTime.UtcNow;

                // DateTime drops the offset, so the interval is passed as the clock time of each
                // DateTimeOffset, not converted to UTC. The MinValue fallbacks cannot apply here
                // because both values are set.
                logDatabases = logDatabasesManager.SelectLogDatabasesInInterval(fromDate?.DateTime ?? DateTime.MinValue, toDate?.DateTime ?? DateTime.MinValue, true);
            }
            else
            {
                logDatabases = logDatabasesManager.GetAll().Where(lt => logDatabasesManager.IsAvailable(lt)).ToList();
            }

            return logDatabases;
        }
    }
}
