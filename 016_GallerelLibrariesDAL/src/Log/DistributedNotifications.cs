/*
 * Writes distributed notification log entries and searches them across several log databases.
 * Insert calls a stored procedure. The search and count methods build one SELECT per log database
 * with GetNotificationSearchWhereFilter, join them with UNION, and put the alarm and monitor view
 * id declarations from AddAlarmsAndMonitorViews in front before running the text through Dapper.
 * Both search paths share the time range parameters from DefaultLogDateTimeParameters, which can
 * widen the To value of the caller's SearchParameters in place. The count sums per-database
 * counts, and the list query pages the union newest first.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Api.v4.NotificationSearchResult;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.NotificationSearch;
using Gallerel.Libraries.StaticLoggerFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.DAL.Log
{
    public class DistributedNotifications : DataAccess
    {
        public DistributedNotifications(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public Guid? Insert(DistributedNotification distributedNotification, Guid correlationId)
        {
            // Core logic
            // ==========
            // 1. Insert into sub-table DistributedNotifications
            //    Capture IDENTITY(PK) from sub-table DistributedNotifications
            var p = new DynamicParameters();
            p.Add("@notificationType", distributedNotification.NotificationType);
            // AlarmId and MonitorViewId are added only when non-null, so the procedure gets no
            // value for them rather than an explicit one.
            if (distributedNotification.AlarmId != null) p.Add("@alarmId", distributedNotification.AlarmId);
            if (distributedNotification.MonitorViewId != null) p.Add("@monitorViewId", distributedNotification.MonitorViewId);
            p.Add("@logDateTime", distributedNotification.LogDateTime, DbType.DateTimeOffset);
            p.Add("@statusCode", distributedNotification.StatusCode);
            p.Add("@logText", distributedNotification.LogText);
            p.Add("@correlationId", correlationId);
            // currentUser comes from the base class constructor and is recorded as the domain user
            // of the entry.
            p.Add("@domainUser", currentUser);

            using var con = base.CreateConnection();

            // Returns the first Guid the procedure selects, or null when it returns no rows.
            var result = con.Query<Guid?>("Log_DistributedNotifications_Insert", p,
                commandType: CommandType.StoredProcedure).FirstOrDefault();
            return result;
        }

        public NotificationSearchCount NotificationSearchCount(SearchParameters searchParameters)
        {
            // With no log databases there is nothing to UNION, so zero and an empty list are
            // returned without opening a connection.
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return new NotificationSearchCount
                {
                    TotalNumberOfItemsAvailable = 0,
                    SearchCountInLogDatabases = []
                };
            }

            // This call may move searchParameters.To forward, so the value logged in the catch
            // block is the widened one.
            var p = DefaultLogDateTimeParameters(searchParameters);

            var helper = new NotificationSearchHelper(connectionString, currentUser);

            var counter = 0;
            var sql = string.Empty;

            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                var filter = GetNotificationSearchWhereFilter(searchParameters, helper, logDatabase, CountType.Basic);

                // The first database's SELECT is only wrapped in parentheses, and each later one
                // is appended as UNION plus its own parenthesised SELECT. For two databases A and
                // B this gives "(A)" newline "UNION" newline "(B)".
                if (counter == 0)
                {
                    sql = $"({filter})\r\n";
                }
                else
                {
                    sql = $"{sql}UNION\r\n({filter})";
                }

                counter++; // Atomic Count
            }

            try
            {
                var notificationSearchCount = new NotificationSearchCount();
                var allDatabasesSearchCount = RawQuery_Count(sql, p, searchParameters);
                // Each row carries its LogDatabaseId, and databases without hits are dropped. For
                // example, counts 5, 0 and 3 leave two entries with a total of 8.
                notificationSearchCount.SearchCountInLogDatabases = allDatabasesSearchCount.Where(db => db.TotalNumberOfItemsAvailable > 0).ToList();

                notificationSearchCount.TotalNumberOfItemsAvailable = notificationSearchCount.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);

                return notificationSearchCount;
            }
            catch (Exception ex)
            {
                // The three trailing arguments fill the template placeholders by position, so sql
                // appears where {logDatabases} stands.
                GallerelLoggerFactory.CreateLogger(typeof(DistributedNotifications)).LogError(ex, "SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'\r\n{logDatabases}\r\n'", searchParameters.From, searchParameters.To, sql);

                throw;
            }
        }

        public List<NotificationSearchResultDistributedNotification> NotificationSearch(SearchParameters searchParameters)
        {
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return [];
            }

            var helper = new NotificationSearchHelper(connectionString, currentUser);

            var p = DefaultLogDateTimeParameters(searchParameters);

            // Page is 1-based. With NumberOfItems 20 and Page 3, firstRow is 41 and lastRow is 60,
            // while Page 1 gives rows 1 to 20.
            var firstRow = ((searchParameters.NumberOfItems * (searchParameters.Page - 1)) + 1);
            var lastRow = firstRow - 1 + searchParameters.NumberOfItems;
            var counter = 0;
            var query = string.Empty;

            // LogDatabases is checked for null or empty at the start, as in
            // NotificationSearchCount.
            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                var filter = GetNotificationSearchWhereFilter(searchParameters, helper, logDatabase, CountType.None);

                if (counter == 0)
                {
                    query = "(" + filter.ToString() + ")\r\n";
                }
                else
                {
                    query = $"{query}UNION\r\n({filter})";
                }

                counter++; // Atomic Count
            }

            // Apply Paging
            // ============
            var sql = @$";WITH [SearchResult] AS (SELECT ROW_NUMBER() OVER (ORDER BY [LogDateTime] DESC) AS [RowNumber], *";
            sql += $" FROM ({query}) AS [SRLogs])\r\n\r\n";
            // BETWEEN is inclusive, so both boundary rows are returned, and ordering by RowNumber
            // keeps the page newest first.
            sql += $"SELECT \r\n[SR].[DistributedNotificationId],\r\n[SR].[NotificationType],\r\n[SR].[AlarmId],\r\n[SR].[MonitorViewId],\r\n[SR].[LogDateTime],\r\n[SR].[StatusCode],\r\n[SR].[LogText],\r\n[SR].[CorrelationId],\r\n[SR].[CreatedBy],\r\n[SR].[Created],\r\n[SR].[LogDatabaseId]\r\nFROM \r\n[SearchResult] SR\r\nWHERE [RowNumber] BETWEEN {firstRow} AND {lastRow}\r\nORDER BY [SR].[RowNumber]\r\n";

            try
            {
                return RawQuery_Select(sql, p, searchParameters);
            }
            catch (Exception ex)
            {
                // Rebuilds the same declaration prefix RawQuery_Select used, so the logged script
                // can be rerun as a whole.
                var managementDatabaseSearch = AddAlarmsAndMonitorViews(searchParameters);

                managementDatabaseSearch.AppendLine(sql);

                var queryDebug = $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME2(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME2(7) = '{searchParameters.To}'\r\n{managementDatabaseSearch}\r\n'";

                GallerelLoggerFactory.CreateLogger(typeof(DistributedNotifications)).LogError(ex, queryDebug);

                throw;
            }
        }

        /// <summary>
        /// Runs the declarations plus the UNION of per-database counts with
        /// DefaultCommandTimeoutSeconds, returning one row per database SELECT.
        /// </summary>
        List<NotificationSearchCountLogDatabase> RawQuery_Count(string sql, DynamicParameters p, SearchParameters searchParameters)
        {
            var managementDatabaseSearch = AddAlarmsAndMonitorViews(searchParameters);

            managementDatabaseSearch.AppendLine(sql);

            using var con = base.CreateConnection();

            var result = con.Query<NotificationSearchCountLogDatabase>(
                managementDatabaseSearch.ToString(),
                p,
                commandType: CommandType.Text,
                commandTimeout: DefaultCommandTimeoutSeconds
                ).ToList();

            return result;
        }

        static StringBuilder AddAlarmsAndMonitorViews(SearchParameters searchParameters)
        {
            var managementDatabaseSearch = new StringBuilder();

            if (searchParameters.Alarms != null && searchParameters.Alarms.Count > 0)
            {
                var alarmsIds = IdArrayTableType.CreateRaw(searchParameters.Alarms.GetUniqueItemIds(), "@alarmIds");

                managementDatabaseSearch.AppendLine(alarmsIds.ToString());
            }

            if (searchParameters.MonitorViews != null && searchParameters.MonitorViews.Count > 0)
            {
                var monitorViewIds = IdArrayTableType.CreateRaw(searchParameters.MonitorViews.GetUniqueItemIds(), "@monitorViewIds");

                managementDatabaseSearch.AppendLine(monitorViewIds.ToString());
            }

            return managementDatabaseSearch;
        }

        static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
        {
            var p = new DynamicParameters();
            p.Add("@logDateTimeFrom", searchParameters.From, DbType.DateTimeOffset);

            // A To value with no sub-second part gets 9,999,999 ticks (one tick short of a
            // second), so 12:00:00 becomes 12:00:00.9999999 and covers that whole second. The
            // change is written back to searchParameters, and a second call leaves it alone
            // because the fraction is then non-zero.
            if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microsecond == 0 && searchParameters.To.Nanosecond == 0)
            {
                searchParameters.To = searchParameters.To.AddTicks(9999999);
            }

            p.Add("@logDateTimeTo", searchParameters.To, DbType.DateTimeOffset);

            return p;
        }

        /// <summary>
        /// Only None (row listing) and Basic (counting) are passed by the methods here.
        /// </summary>
        enum CountType
        {
            None = 0,
            Basic = 1,
            GroupBy = 2,
            LazyGroupBy = 3
        }

        static StringBuilder GetNotificationSearchWhereFilter(SearchParameters searchParameters, NotificationSearchHelper helper, Model.Config.LogDatabase logDatabase, CountType countType)
        {
            var filter = new StringBuilder();

            // Listing selects the columns with DISTINCT and adds the database id as a constant, so
            // rows from different databases stay apart after UNION.
            if (countType == CountType.None)
            {
                // No counting, only list
                filter.Append($"SELECT DISTINCT {logDatabase.LogDatabaseId} AS [LogDatabaseId],[DistributedNotificationId],[NotificationType],[AlarmId],[MonitorViewId],[LogDateTime],[StatusCode],[LogText],[CorrelationId],[CreatedBy],[Created]");
            }

            if (countType == CountType.Basic)
            {
                // When GroupBy has entries, every joined row is counted with COUNT_BIG(1).
                // Otherwise only distinct notification ids are counted.
                if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
                {
                    filter.Append($"SELECT COUNT_BIG(1) [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
                else
                {
                    // Basic row count
                    filter.Append($"SELECT COUNT_BIG(DISTINCT [DN].[DistributedNotificationId]) AS [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
            }

            // The table name and the joins come from the helper for this log database, and the
            // WHERE text below refers to the [DN] alias.
            filter.Append($" FROM {helper.GetLogDatabase_DistributedNotifications(logDatabase)}");

            filter.Append(helper.JoinAlarmsMonitorViews(logDatabase, searchParameters));

            filter.Append("\r\nWHERE [DN].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");

            if (searchParameters.StatusCodes != null && searchParameters.StatusCodes.Count > 0)
            {
                // Status codes are cast to int and inlined as a comma list, so codes 200 and 404
                // become "IN (200,404)".
                filter.Append($"\r\nAND [DN].[StatusCode] IN ({string.Join(",", searchParameters.StatusCodes.Select(c => (int)c).ToList())})");
            }

            return filter;
        }

        private List<DistributedNotification> Query(DynamicParameters p, string procedureName)
        {
            using (var con = base.CreateConnection())
            {
                // The rows are copied into a list before the connection is disposed at the end of
                // the using block.
                return [.. con.Query<DistributedNotification>(procedureName, p)];
            }
        }

        /// <summary>
        /// Same prefix-and-run steps as RawQuery_Count, but no commandTimeout is passed here, so
        /// the connection's default applies.
        /// </summary>
        List<NotificationSearchResultDistributedNotification> RawQuery_Select(string sql, DynamicParameters p, SearchParameters searchParameters)
        {
            var managementDatabaseSearch = AddAlarmsAndMonitorViews(searchParameters);

            managementDatabaseSearch.AppendLine(sql);

            using var con = base.CreateConnection();

            var result = con.Query<NotificationSearchResultDistributedNotification>(
                managementDatabaseSearch.ToString(),
                p,
                commandType: CommandType.Text
                ).ToList();

            return result;
        }
    }
}
