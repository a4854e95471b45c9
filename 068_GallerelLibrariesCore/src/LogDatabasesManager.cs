/*
 * Service layer for log databases over the LogDatabases data context. Records, reports and
 * maintenance operations such as shrink, consistency checks and access grants pass straight
 * through to the context. The full list and the active database are cached for one minute and
 * availability per server and database for twenty seconds, and Save and Delete clear every key
 * starting with LogDatabasesManager_. SelectLogDatabasesInInterval builds on the cached list to
 * pick the databases whose time span touches a requested interval, optionally keeping only
 * reachable ones. GetByServerAndName searches that same cached list.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;
using Gallerel.Libraries.Model.Config;

public class LogDatabasesManager(string connectionString, string domainUser) : BaseManager(connectionString, domainUser)
{
    /// <summary>
    /// The context is built once per manager from the same connection string and user as the base
    /// manager, and every read and write here goes through it.
    /// </summary>
    private readonly LogDatabases logDatabasesContext = new(connectionString, domainUser);

    /// <summary>
    /// All three keys begin with LogDatabasesManager_, the prefix InvalidateCache passes, so Save
    /// and Delete drop the list, the active database and the availability results together.
    /// </summary>
    private const string cacheKey_GetAll = "LogDatabasesManager_GetAll";
    private const string cacheKey_GetActive = "LogDatabasesManager_GetActive";
    private const string cacheKey_IsAvailable = "LogDatabasesManager_IsAvailable";

    /// <summary>
    ///     Gets all LogDatabases
    /// </summary>
    /// <returns></returns>
    public List<LogDatabase> GetAll()
    {
        // The full list is cached for one minute and SelectAll runs only on a miss, whereas the
        // paged overload below always goes to the context.
        return this._cache.GetOrAdd(LogDatabasesManager.cacheKey_GetAll, () =>
        {
            return this.logDatabasesContext.SelectAll();
        }, DateTimeOffset.Now.AddMinutes(1));
    }

    /// <summary>
    ///     Gets the With information specified.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns></returns>
    public List<LogDatabase> GetAll(int numberOfItems, int page, string filter, string orderBy = "") => this.logDatabasesContext.SelectAll(numberOfItems, page, filter, orderBy);

    /// <summary>
    ///     Returns one LogDatabase object based on LogDatabaseId
    /// </summary>
    /// <returns></returns>
    public LogDatabase GetById(int logDatabaseId) => this.logDatabasesContext.SelectById(logDatabaseId);

    /// <summary>
    ///     Gets the archive time for given LogDatabase.
    /// </summary>
    /// <returns></returns>
    public LogDatabase GetArchiveTime(LogDatabase logDatabase) => this.logDatabasesContext.SelectArchiveTime(logDatabase);

    /// <summary>
    /// </summary>
    /// <returns></returns>
    public virtual int CountAll(string filter) => this.logDatabasesContext.CountAll(filter);

    /// <summary>
    ///     Gets the properties for given LogDatabase.
    /// </summary>
    /// <param name="logDatabase"></param>
    /// <returns></returns>
    public List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase) => this.logDatabasesContext.GetPropertiesForLogDatabase(logDatabase);

    /// <summary>
    ///     Gets the log database report.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public LogDatabaseReport LogDatabaseReport(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReport(logDatabase);

    /// <summary>
    ///     Logs the database report indexes.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public List<LogDatabaseReportIndex> LogDatabaseReport_Indexes(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReportIndexes(logDatabase);

    /// <summary>
    ///     Logs the database report backups.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public List<LogDatabaseReportBackup> LogDatabaseReport_Backups(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReportBackups(logDatabase);

    /// <summary>
    ///     Logs the database report server.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public LogDatabaseReportServer LogDatabaseReport_Server(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReportServer(logDatabase);

    /// <summary>
    ///     Gets the log database report information.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public LogDatabaseReportInformation LogDatabaseReport_Information(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReportInformation(logDatabase);

    /// <summary>
    ///     Gets the log database report event count.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public List<LogDatabaseReportEventCount> LogDatabaseReport_EventCount(LogDatabase logDatabase) => this.logDatabasesContext.GetLogDatabaseReportEventCount(logDatabase);

    /// <summary>
    ///     Saves or updates the specified LogDatabase.
    /// </summary>
    /// <param name="logDatabase">The LogDatabases.</param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public LogDatabase Save(LogDatabase logDatabase, Guid correlationId)
    {
        LogDatabase returnValue;

        // A LogDatabaseId with a value means an existing record, which is updated as given; the
        // archive date lookup below applies only to new records.
        if (logDatabase.LogDatabaseId.HasValue)
        {
            returnValue = this.logDatabasesContext.Update(logDatabase, BaseManager.GetGuid(correlationId));
        }
        else
        {
            // Special handling for new LogDatabases
            if (logDatabase.DatabaseProperties != null)
            {
                // When there is no Archive entry, FirstOrDefault yields a default entry whose Key
                // is null, and the next check filters that out.
                var archiveValue = logDatabase.DatabaseProperties.FirstOrDefault(k => k.Key == "Archive");

                // bool.TryParse accepts True in any letter case, so Archive set to true triggers
                // the lookup. Values such as yes or 1 fail to parse and leave the submitted dates
                // untouched.
                if (archiveValue.Key != null && bool.TryParse(archiveValue.Value, out bool isArchiveBool) && isArchiveBool)
                {
                    // If this properties was submitted and Archive = True, find and set the proper StartDate and EndDate of that Archive
                    var archiveLogDatabase = this.logDatabasesContext.SelectArchiveTime(logDatabase);
                    // The dates from the context's archive lookup replace whatever StartDate and
                    // EndDate the caller supplied, before the insert stores them.
                    logDatabase.StartDate = archiveLogDatabase.StartDate;
                    logDatabase.EndDate = archiveLogDatabase.EndDate;
                }
            }

            returnValue = this.logDatabasesContext.Insert(logDatabase, BaseManager.GetGuid(correlationId));
        }

        // The cache is cleared after both the update and the insert paths, so the next reads
        // reload the list, the active database and availability.
        InvalidateCache();

        return returnValue;
    }

    /// <summary>
    ///     Deletes the specified LogDatabase.
    /// </summary>
    /// <param name="logDatabaseId">The logdatabase identifier.</param>
    /// <param name="correlationId"></param>
    public void Delete(int logDatabaseId, Guid correlationId)
    {
        this.logDatabasesContext.Delete(logDatabaseId, BaseManager.GetGuid(correlationId));
        // Clearing after the delete stops GetAll, and through it SelectLogDatabasesInInterval and
        // GetByServerAndName, from returning the removed database.
        InvalidateCache();
    }

    /// <summary>
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <param name="onlyAvailable"></param>
    /// <returns></returns>
    public virtual List<LogDatabase> SelectLogDatabasesInInterval(DateTime fromDate, DateTime toDate, bool onlyAvailable = false)
    {
        var returnValue = new List<LogDatabase>();

        // This works on the one-minute cached list, ordered by StartDate ascending, so the first
        // element is the database that starts earliest.
        var logDatabases = this.GetAll().OrderBy(t => t.StartDate).ToList();

        if (logDatabases == null || logDatabases.Count == 0)
        {
            // With no log databases, the result is an empty list, not null.
            return returnValue;
        }

        // Despite its name, this is simply the earliest-starting database, and it is the only one
        // that can match an interval lying wholly before its start.
        var activeLogDatabase = logDatabases.First();

        foreach (var logDatabase in logDatabases)
        {
            // A database matches in one of three ways. First, it is the earliest one and toDate is
            // before its start. Second, it has an EndDate and the interval contains it, or
            // fromDate or toDate falls in its span, with the start excluded and the end included.
            // Third, it has no EndDate (DateTime.MinValue) and toDate is after its start. For
            // example, if A spans day 1 to day 30 and B is open from day 30, days 10 to 20 match
            // only A, while days 25 to 40 match A through fromDate and B through toDate.
            if (logDatabase.LogDatabaseId == activeLogDatabase.LogDatabaseId && toDate < logDatabase.StartDate ||
                logDatabase.EndDate != DateTime.MinValue && (fromDate <= logDatabase.StartDate && toDate > logDatabase.EndDate ||
                                                             fromDate > logDatabase.StartDate && fromDate <= logDatabase.EndDate ||
                                                             toDate > logDatabase.StartDate && toDate <= logDatabase.EndDate) ||
                logDatabase.EndDate == DateTime.MinValue && toDate > logDatabase.StartDate)
                if (!onlyAvailable || this.IsAvailable(logDatabase))
                {
                    // This if is the whole body of the condition above, so only a matching
                    // database reaches it; the availability probe runs only when onlyAvailable is
                    // set, and each probe reuses IsAvailable's twenty-second cache.
                    returnValue.Add(logDatabase);
                }
        }

        return returnValue;
    }

    /// <summary>
    ///     Selects the active log database.
    /// </summary>
    /// <returns></returns>
    public LogDatabase SelectActiveLogDatabase()
    {
        // The active database is cached for one minute, and SelectActive runs only on a cache
        // miss.
        return this._cache.GetOrAdd(LogDatabasesManager.cacheKey_GetActive, () =>
        {
            return this.logDatabasesContext.SelectActive();
        }, DateTimeOffset.Now.AddMinutes(1));
    }

    /// <summary>
    ///     Select all available (none active) log databases
    /// </summary>
    /// <returns></returns>
    public List<LogDatabase> SelectAllNoneActive(bool includeReadOnly) => this.logDatabasesContext.SelectAllNoneActive(includeReadOnly);

    /// <summary>
    ///     Checks the availability.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public bool IsAvailable(LogDatabase logDatabase)
    {
        // Unique Cachekey for this operation
        var cachekey = $"{LogDatabasesManager.cacheKey_IsAvailable}_[{logDatabase.Server}].[{logDatabase.Database}]";

        // The key is built from server and database, for example
        // LogDatabasesManager_IsAvailable_[S1].[D1], so records pointing at the same server and
        // database share one result, which is kept for twenty seconds whether the check passed or
        // failed.
        return this._cache.GetOrAdd(cachekey, () =>
        {
            return this.logDatabasesContext.CheckAvailability(logDatabase);
        }, DateTimeOffset.Now.AddSeconds(20));
    }

    /// <summary>
    ///     Determines whether the specified log database is available to store event in (During Creation of new).
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns>
    ///     <c>true</c> if the specified log database is available; otherwise, <c>false</c>.
    /// </returns>
    public bool IsAvailableOnCreate(LogDatabase logDatabase) => this.logDatabasesContext.CheckAvailabilityOnCreate(logDatabase);

    /// <summary>
    ///     Checks the database consistency.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    public bool IsConsistent(LogDatabase logDatabase) => this.logDatabasesContext.CheckConsistency(logDatabase);

    /// <summary>
    ///     Shrinks the specified log database.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    public void Shrink(LogDatabase logDatabase)
    {
        this.logDatabasesContext.Shrink(logDatabase);
    }

    public int IndexesReorganize(LogDatabase logDatabase) => this.logDatabasesContext.IndexesReorganize(logDatabase);

    /// <summary>
    ///     Returns the Size In Megabyte for given LogDatabase.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <returns></returns>
    public int SizeInMegabyte(LogDatabase logDatabase) => this.logDatabasesContext.SizeInMegabyte(logDatabase);

    /// <summary>
    ///     Gets the log database by server and database name.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="databaseName">Name of the database.</param>
    /// <returns></returns>
    public LogDatabase GetByServerAndName(string server, string databaseName)
    {
        // This matches server and database name, ignoring case under the current culture, against
        // the cached list. SingleOrDefault returns null when nothing matches and throws
        // InvalidOperationException when more than one record matches, so
        // IsServerAndDatabaseNameAvailable is true only when no record matches.
        return this.GetAll().SingleOrDefault(l =>
                 string.Compare(l.Server, server, StringComparison.CurrentCultureIgnoreCase) == 0
                 && string.Compare(l.Database, databaseName, StringComparison.CurrentCultureIgnoreCase) == 0
                 );
    }

    /// <summary>
    ///     Grants the given role on the LogDatabase <paramref name="logDatabase" /> to the service user.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <param name="serviceUser">The service user.</param>
    /// <param name="role">The role.</param>
    /// <param name="correlationId"></param>
    public void GrantServicesAccess(LogDatabase logDatabase, string serviceUser, string role, Guid correlationId) => this.logDatabasesContext.GrantServicesAccess(logDatabase, serviceUser, role, BaseManager.GetGuid(correlationId));

    /// <summary>
    ///     Determines whether [is server and database name available] [the specified server].
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="database">The database.</param>
    /// <returns>
    ///     <c>true</c> if [is server and database name available] [the specified server]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsServerAndDatabaseNameAvailable(string server, string database) => this.GetByServerAndName(server, database) == null;

    #region Linked Servers

    /// <summary>
    /// Verifies the linked server.
    /// </summary>
    /// <param name="linkedServerName">Name of the linked server.</param>
    public void VerifyLinkedServer(string linkedServerName) => this.logDatabasesContext.VerifyLinkedServer(linkedServerName);

    #endregion

    /// <summary>
    /// The prefix passed here is shared by every cache key in this class.
    /// </summary>
    public void InvalidateCache()
    {
        _cache.Invalidate(["LogDatabasesManager_"]);
    }
}
