/*
 * Reads and writes monitor events in SQL Server through Dapper. Fixed lookups, inserts and cleanup
 * go through stored procedures, while the monitor search builds SQL text that spans several log
 * databases. The search methods share one pattern: DefaultLogDateTimeParameters creates the date
 * parameters, GetMonitorSearchWhereFilter builds one subquery per log database, the subqueries are
 * joined with UNION, and the filter parameters collected along the way are added just before the
 * query runs. Multi-mapping callbacks fold joined rows back into one object per event. Failed
 * search queries are logged with their generated SQL and rethrown.
 */
namespace Gallerel.Libraries.DAL.Log;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using Common.Generic;

using Dapper;


using Libraries.Model.Config;
using Libraries.Model.Log;
using Libraries.Model.Log.MonitorSearch;
using Libraries.StaticLoggerFactory;

using Helpers;


using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Model.Api.v4.MonitorSearchResult;

using TableTypes;

/// <summary>
/// The primary constructor hands both values to the base class and also captures them, so methods
/// below can pass them to MonitorSearchHelper and send currentUser as the domain user.
/// </summary>
public class MonitorEvents(
    string connectionString,
    string currentUser
    )
    : Base.DataAccess(
        connectionString,
        currentUser
    )
{
    public List<MonitorEvent> SelectByMonitorViewId(int monitorViewId, DateTime fromDate, DateTime toDate, string server, string database)
    {
        // The from/to range is passed as plain DateTime here, unlike the search methods, which
        // send DateTimeOffset.
        DynamicParameters p = new();
        p.Add("@monitorViewId", monitorViewId);
        p.Add("@fromDate", fromDate);
        p.Add("@toDate", toDate);
        p.Add("@logServerName", server);
        p.Add("@logDatabaseName", database);

        return Query(p, "Log_MonitorEvents_SelectByMessageViewId");
    }

    /// <summary>
    /// Takes the same parameters as SelectByMonitorViewId, so callers can pair a count with the
    /// matching list.
    /// </summary>
    public int CountByMonitorViewId(int monitorViewId, DateTime fromDate, DateTime toDate, string server, string database)
    {
        DynamicParameters p = new();
        p.Add("@monitorViewId", monitorViewId);
        p.Add("@fromDate", fromDate);
        p.Add("@toDate", toDate);
        p.Add("@logServerName", server);
        p.Add("@logDatabaseName", database);

        return Count(p, "Log_MonitorEvents_CountByMonitorViewId");
    }

    /// <summary>
    /// Paging is left to the stored procedure: page, page size and offset are all passed through
    /// unchanged, and nothing is computed here.
    /// </summary>
    public List<MonitorEvent> SelectByResourceId(int resourceId, DateTime fromDate, DateTime toDate, string server, string database, int numberOfItems, int page, int numberOfItemsOffset)
    {
        DynamicParameters p = new();
        p.Add("@resourceId", resourceId);
        p.Add("@fromDate", fromDate);
        p.Add("@toDate", toDate);
        p.Add("@logServerName", server);
        p.Add("@logDatabaseName", database);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@numberOfItemsOffset", numberOfItemsOffset);
        p.Add("@page", page);

        return Query(p, "Log_MonitorEvents_SelectByResourceId");
    }

    public int CountByResourceId(int resourceId, DateTime fromDate, DateTime toDate, string server, string database)
    {
        DynamicParameters p = new();
        p.Add("@resourceId", resourceId);
        p.Add("@fromDate", fromDate);
        p.Add("@toDate", toDate);
        p.Add("@logServerName", server);
        p.Add("@logDatabaseName", database);

        return Count(p, "Log_MonitorEvents_CountByResourceId");
    }

    public virtual void InsertEvent(MonitorEvent monitorEvent)
    {
        // Dereferences monitorEvent.Resource, so the event must carry a resource before it is
        // inserted.
        DynamicParameters p = new();
        p.Add("@logDateTime", monitorEvent.LogDateTime, DbType.DateTimeOffset);
        p.Add("@resourceId", monitorEvent.Resource.ResourceId);
        p.Add("@statusCode", monitorEvent.StatusCode);
        p.Add("@errorCode", monitorEvent.ErrorCode);
        p.Add("@expectedStatusCode", monitorEvent.ExpectedStatusCode);
        p.Add("@logText", monitorEvent.LogText);
        // The user recorded for the insert is the one given to the constructor, not a value taken
        // from the event.
        p.Add("@domainUser", currentUser);

        Execute(p, "Log_MonitorEvents_Insert");
    }

    public virtual void DeleteOldMonitorEvents(string server, string database, Guid correlationId)
    {
        // The correlation id is passed through so the cleanup run can be matched with other work
        // that uses the same id.
        DynamicParameters p = new();
        p.Add("@serverName", server);
        p.Add("@databaseName", database);
        p.Add("@correlationId", correlationId);
        p.Add("@domainUser", currentUser);

        Execute(p, "Log_Monitor_DatabaseCleanup");
    }

    public List<SearchResources> MonitorSearchResources(SearchParameters searchParameters, int monitorViewId)
    {
        // Returns an empty list when there are no log databases, even though the SQL below reads
        // only the Resources table and never the log databases.
        if (searchParameters.LogDatabases is null || searchParameters.LogDatabases.Count == 0)
        {
            return [];
        }

        // ReSharper disable once IdentifierTypo
        var p = DefaultLogDateTimeParameters(searchParameters);

        // Get from source
        p.Add("@monitorViewId", monitorViewId);

        // Loads the monitor view's resources into a table variable through a stored procedure,
        // then returns those resources whose Changed time falls in the requested range. The
        // columns are aliased to match SearchResources.
        string sql = @"
    DECLARE @resourcesInMonitorViews TABLE (
	    MonitorViewId INT NOT NULL,
	    ResourceId INT NOT NULL,
	    MonitorAgentId INT NULL,
	    ApplicationId INT NULL,
	    CategoryId INT NULL
    );

    DECLARE @monitorViewIds IdArrayTableType;
    INSERT INTO @monitorViewIds VALUES (@monitorViewId);

    INSERT INTO @resourcesInMonitorViews 
	    EXEC [dbo].[cnfg_ResourcesInMonitorViews_SelectAllIds] @monitorViewIds, DEFAULT, DEFAULT;

    SELECT 
        R.[ResourceId], R.[SourceId] AS [MonitorAgentId], R.[CategoryId], R.[ApplicationId]
    FROM [Resources] R WITH (NOLOCK)
    WHERE (
        R.[Changed] BETWEEN @logDateTimeFrom AND @logDateTimeTo AND
        R.[ResourceId] IN (SELECT [ResourceId] FROM @resourcesInMonitorViews)
    )";

        try
        {
            return RawQuery_Resources(sql, p);
        }
        catch (Exception ex)
        {
            // The logged text is a runnable script that declares the parameters, so the failing
            // query can be replayed by hand; throw then rethrows with the original stack trace.
            GallerelLoggerFactory.CreateLogger(typeof(MonitorEvents)).LogError(ex,
                $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'\r\n,@monitorViewId INT = '{monitorViewId}'\r\n{sql}\r\n'");
            throw;
        }
    }

    public MonitorSearchCount MonitorSearchCount(SearchParameters searchParameters)
    {
        // With no databases or no resources there is nothing to count, so a zero result with an
        // empty list is returned instead of running an empty UNION.
        if (searchParameters.LogDatabases is null
            || (searchParameters.LogDatabases.Count == 0)
            || searchParameters.Resources is null
            || searchParameters.Resources.Count == 0)
        {
            return new MonitorSearchCount
            {
                TotalNumberOfItemsAvailable = 0,
                SearchCountInLogDatabases = []
            };
        }

        // ReSharper disable once IdentifierTypo
        var p = DefaultLogDateTimeParameters(searchParameters);

        // Collects entries added by the filter builder for every database; it is applied to p only
        // after all subqueries are built.
        var parameters = new List<string>();
        var helper = new MonitorSearchHelper(connectionString, currentUser);
        var first = true;

        // Build UNION query for all LogDatabases
        var unionQueries = new StringBuilder();

        // Each database contributes one row of the form (count, LogDatabaseId). UNION removes
        // identical rows, so a database listed twice is counted once.
        foreach (var logDatabase in searchParameters.LogDatabases)
        {
            var currentSub = GetMonitorSearchWhereFilter(
                searchParameters,
                helper,
                logDatabase,
                true,
                parameters
            );

            if (first)
            {
                first = false; // Skip first UNION statement. There is no previous.
            }
            else
            {
                unionQueries.AppendLine("UNION");
            }

            unionQueries.AppendLine($"({currentSub})");
        }

        // Get from all the results from all LogDatabases
        p.AddResourcesIdsTable(searchParameters.Resources, "resources");

        try
        {
            AddParameters(p, parameters);

            MonitorSearchCount items = new();

            string sqlQuery = unionQueries.ToString();
            List<MonitorSearchCountLogDatabase> items2 =
                RawQuery_Count(sqlQuery, p);
            // Databases with no matches are dropped, then the rest are summed; counts of 5, 0 and
            // 3 give a list of two entries and a total of 8.
            items.SearchCountInLogDatabases = (items2)
                .Where(db => db.TotalNumberOfItemsAvailable > 0)
                .ToList();
            items.TotalNumberOfItemsAvailable = items
                .SearchCountInLogDatabases
                .Sum(db => db.TotalNumberOfItemsAvailable);
            return items;
        }
        catch (Exception ex)
        {
            GallerelLoggerFactory.CreateLogger(typeof(MonitorEvents)).LogError(ex,
                $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'\r\n{unionQueries}\r\n'");
            throw;
        }
    }

    /// <summary>
    /// Maps rows by column name into SearchResources and buffers them with ToList before the
    /// connection is disposed.
    /// </summary>
    private List<SearchResources> RawQuery_Resources(
        string sql,
        DynamicParameters? p
    )
    {
        using DbConnection con = CreateConnection();

        return con.Query<SearchResources>(
            sql,
            p,
            commandType: CommandType.Text,
            commandTimeout: DefaultCommandTimeoutSeconds).ToList();
    }

    /// <summary>
    /// Same pattern as RawQuery_Resources; each row is one database's count.
    /// </summary>
    private List<MonitorSearchCountLogDatabase> RawQuery_Count(
        string sql,
        DynamicParameters? p
    )
    {
        using DbConnection con = CreateConnection();

        return con.Query<MonitorSearchCountLogDatabase>(
            sql,
            p,
            commandType: CommandType.Text,
            commandTimeout: DefaultCommandTimeoutSeconds).ToList();
    }

    /// <summary>
    /// Builds the two date parameters used by every search query. It has a side effect: it may
    /// change searchParameters.To.
    /// </summary>
    private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
    {
        // Only .Net DateTimeOffset are allowed for DateTime/From parameters
        // That is .NET limitation and not SQL Server
        var p = new DynamicParameters();
        p.Add(
            "@logDateTimeFrom",
            (searchParameters.From),
            DbType.DateTimeOffset);

        // Only a To value that sits exactly on a whole second is widened. For example,
        // 12:00:05.000 becomes 12:00:05.9999999, so BETWEEN includes every event in that second.
        // After the first call Millisecond is 999, so a second call on the same object leaves it
        // alone.
        if (
            searchParameters.To.Millisecond == 0 &&
            searchParameters.To.Microsecond == 0 &&
            searchParameters.To.Nanosecond == 0)
        {
            // Add 9999999 ticks to grab the whole second.
            searchParameters.To = searchParameters.To.AddTicks(9999999);
        }

        p.Add(
            "@logDateTimeTo",
            (searchParameters.To),
            DbType.DateTimeOffset);
        return p;
    }

    public List<MonitorSearchResultEvent> MonitorSearch(SearchParameters searchParameters, int monitorViewId)
    {
        // Requires LogDatabases to be non-null and non-empty, because the UNION text is placed
        // directly inside the FROM clause below.
        var helper = new MonitorSearchHelper(connectionString, currentUser);

        // ReSharper disable once IdentifierTypo
        var p = DefaultLogDateTimeParameters(searchParameters);

        // Get from source
        p.Add("@monitorViewId", monitorViewId);

        var parameters = new List<string>();

        // PAGING
        var from = searchParameters.NumberOfItems * (searchParameters.Page - 1) + 1;
        var to = from - 1 + searchParameters.NumberOfItems;

        var first = true;

        // Build UNION query for all LogDatabases
        var unionQueries = new StringBuilder();

        foreach (var logDatabase in searchParameters.LogDatabases!)
        {
            var currentSub = GetMonitorSearchWhereFilter(
                searchParameters,
                helper,
                logDatabase,
                false,
                parameters
            );

            if (first)
            {
                first = false; // Skip first UNION statement. There is no previous.
            }
            else
            {
                unionQueries.AppendLine("UNION");
            }

            unionQueries.AppendLine($"({currentSub})");
        }

        // Get from all the results from all LogDatabases
        var sql = $@" 
;WITH [SearchResult] AS 
    (SELECT ROW_NUMBER() OVER (ORDER BY [LogDateTime] DESC) AS [RowNumber], *
FROM ({unionQueries}) AS [SRLogs])
SELECT 
    SR.[MonitorEventId],
    SR.[LogDateTime],
    SR.[StatusCode],
    SR.[ExpectedStatusCode],
    SR.[ErrorCode],
    SR.[LogText],
    SR.[ReceiptStatus],
    SR.[CreatedBy],
    SR.[Created],
    R.[ResourceId],
    R.[Name],
    R.[Description],
    R.[ErrorCode],
    R.[StatusCode],
    R.[LogText],
    R.[WebSite],
    R.[ExpectedOkStatusCode],
    R.[ExpectedWarningStatusCode],
    R.[ExpectedErrorStatusCode],
    R.[ExpectedUnavailableStatusCode],
    S.[SourceId] AS [MonitorAgentId],
    S.[Name],
    S.[Description],
    S.[Server],
    S.[Environment],
    S.[Version],
    S.[AgentType],
    S.[IsSupportingMetrics],
    S.[IsSupportingDynamicValues],
    S.[WebSite],
    C.[CategoryId],
    C.[Name],
    C.[Description],
    C.[WebSite],
    A.[ApplicationId],
    A.[Name],
    A.[Description],
    A.[WebSite]
FROM 
    [SearchResult] SR 
    JOIN [Resources] R WITH (NOLOCK) ON (R.[ResourceId] = SR.[ResourceId] AND R.[IsDeleted]=0)
    JOIN [Sources] S WITH (NOLOCK) ON (S.[SourceId] = SR.[MonitorAgentId] AND S.[IsDeleted]=0)
    LEFT JOIN [Categories] C WITH (NOLOCK) ON (C.[CategoryId] = SR.[CategoryId] AND C.[IsDeleted]=0)
    LEFT JOIN [Applications] A WITH (NOLOCK) ON (A.[ApplicationId] = SR.[ApplicationId] AND A.[IsDeleted]=0)
WHERE [RowNumber] BETWEEN {from} AND {to}
ORDER BY [SR].[RowNumber]
";

        // The resource id table parameter is added after the SQL text is built; the filter
        // subqueries can refer to it as "resources".
        p.AddResourcesIdsTable(searchParameters.Resources, "resources");

        try
        {
            // Must run after every call to GetMonitorSearchWhereFilter, since those calls fill the
            // parameters list.
            AddParameters(p, parameters);
            return RawQuery_Select(sql, p);
        }
        catch (Exception ex)
        {
            GallerelLoggerFactory.CreateLogger(typeof(MonitorEvents))
                .LogError(ex,
                    $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'\r\n,@monitorViewId INT = '{monitorViewId}'\r\n{sql}\r\n'",
                    searchParameters.From, searchParameters.To, monitorViewId);
            throw;
        }
    }

    /// <summary>
    /// Builds one SELECT against a single log database. isCount switches between a count row and
    /// the event columns that MonitorSearch numbers and joins; both share the same FROM, JOIN and
    /// WHERE parts.
    /// </summary>
    private static StringBuilder GetMonitorSearchWhereFilter(
        SearchParameters searchParameters,
        MonitorSearchHelper helper,
        LogDatabase logDatabase,
        bool isCount,
        List<string> parameters
    )
    {
        var sql = new StringBuilder();

        if (isCount)
        {
            // When GroupBy is set, every joined row is counted; otherwise each event is counted
            // once even if the joins repeat it.
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            {
                sql.Append($"SELECT COUNT_BIG(1) [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
            }
            else
            {
                sql.Append($"SELECT COUNT_BIG(DISTINCT [ME].[MonitorEventId]) AS [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
            }
        }
        else
        {
            // DISTINCT removes duplicate event rows caused by the joins, and the literal
            // LogDatabaseId tags each row with the database it came from.
            sql.Append($"SELECT DISTINCT {logDatabase.LogDatabaseId} AS [LogDatabaseId],"
                       + "RT.[ResourceId],RT.[MonitorAgentId],RT.[CategoryId],RT.[ApplicationId],ME.[MonitorEventId],ME.[LogDateTime],ME.[StatusCode],ME.[ExpectedStatusCode],ME.[ErrorCode],ME.[LogText],ME.[ReceiptStatus],ME.[CreatedBy],ME.[Created]");
        }

        sql.Append($" FROM {helper.GetIMLogDatabase_MonitorEvents(logDatabase)}");
        sql.Append(helper.JoinResources(logDatabase, searchParameters));

        // Add JOIN to Resource if needed
        if (helper.RecursiveContains(searchParameters.FilterGroups, f => f.ResourceDetailId
                                                                         is not null
                                                                         and not ResourceDetailId.ResourceId
                                                                         and not ResourceDetailId.ResourceName))
        {
            sql.Append("\r\n JOIN Resources AS [R] WITH (NOLOCK) ON ([R].[ResourceId] = [RT].[ResourceId] AND [R].[IsDeleted]=0)");
        }

        sql.Append("\r\nWHERE [ME].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");
        // The helper appends the remaining filter conditions and may add entries to parameters,
        // which the caller later applies to p.
        sql.Append(helper.AddWhereCauseFilters(searchParameters, logDatabase, parameters));

        return sql;
    }

    /// <summary>
    /// Runs a stored procedure whose rows repeat each event once per joined row. Consecutive rows
    /// with the same MonitorEventId are merged into one event, so the procedure must return an
    /// event's rows together. The callback fills monitorEvents directly, and Dapper's own result is
    /// discarded.
    /// </summary>
    private List<MonitorEvent> Query(DynamicParameters p, string procedureName)
    {
        MonitorEvent? currentMonitorEvent = null;
        var monitorEvents = new List<MonitorEvent>();
        Resource? currentResource = null;

        using (DbConnection con = CreateConnection())
        {
            // NOTE! The ResourceId must be the element after the monitorEvents for Dapper Auto Mapping to work as expected.
            const string keys = "ResourceId,MonitorAgentId,CategoryId,ApplicationId";

            // Dapper buffers by default, so every callback runs before the using block disposes
            // the connection.
            _ = con.Query<MonitorEvent, Resource, MonitorAgent, Category, Application, MonitorEvent>(
                procedureName,
                (monitorEvent, resource, sender, category, application) =>
                {
                    if ((currentMonitorEvent == null) || (currentMonitorEvent.MonitorEventId != monitorEvent.MonitorEventId))
                    {
                        // An empty placeholder resource lets the ResourceId comparison below pick
                        // up the first real resource for this event.
                        monitorEvent.Resource = new Resource();

                        monitorEvents.Add(monitorEvent);
                        currentMonitorEvent = monitorEvent;
                    }

                    // Resource has changed to a new
                    if (
                        (resource != null)
                        && (currentMonitorEvent.Resource.ResourceId != resource.ResourceId))
                    {
                        currentResource = resource;
                        // Placeholders allow the Id comparisons below to run before any agent,
                        // category or application is assigned.
                        currentResource.MonitorAgent = new MonitorAgent();
                        currentResource.Category = new Category();
                        currentResource.Application = new Application();
                        currentMonitorEvent.Resource = currentResource;
                    }

                    // An agent, category or application is replaced only when its id differs from
                    // the current one, so repeated rows for the same resource leave it unchanged.
                    if ((sender is not null) && currentResource!.MonitorAgent.MonitorAgentId != sender.MonitorAgentId)
                    {
                        currentResource.MonitorAgent = sender;
                    }

                    if ((category is not null) && currentResource!.Category.CategoryId != category.CategoryId)
                    {
                        currentResource.Category = category;
                    }

                    if ((application is not null) && currentResource!.Application.ApplicationId != application.ApplicationId)
                    {
                        currentResource.Application = application;
                    }

                    // ReSharper disable once AccessToModifiedClosure
                    return currentMonitorEvent;
                },
                p,
                splitOn: keys,
                commandType: CommandType.StoredProcedure
            );
        }

        return monitorEvents;
    }

    /// <summary>
    /// Works like Query for the search SQL, but assigns the agent, category and application
    /// straight from the row. Because of the LEFT JOINs, category and application can be null when
    /// no match exists.
    /// </summary>
    private List<MonitorSearchResultEvent> RawQuery_Select(
        string sql,
        DynamicParameters p
    )
    {
        MonitorSearchResultEvent currentMonitorEvent = null!;
        var monitorEvents = new List<MonitorSearchResultEvent>();
        Resource? currentResource = null;

        using (DbConnection con = CreateConnection())
        {
            // NOTE! The ResourceId must be the element after the monitorEvents for Dapper Auto Mapping to work as expected.
            const string keys = "ResourceId,MonitorAgentId,CategoryId,ApplicationId";

            _ = con.Query<MonitorSearchResultEvent, Resource, MonitorAgent, Category, Application, MonitorSearchResultEvent>(
                sql,
                (monitorEvent, resource, sender, category, application) =>
                {
                    if ((currentMonitorEvent == null) || (currentMonitorEvent.MonitorEventId != monitorEvent.MonitorEventId))
                    {
                        monitorEvent.Resource = new Resource();

                        monitorEvents.Add(monitorEvent);
                        currentMonitorEvent = monitorEvent;
                    }

                    // Resource has changed to a new
                    if (
                        (resource != null)
                        && (currentMonitorEvent.Resource.ResourceId != resource.ResourceId))
                    {
                        currentResource = resource;
                        currentResource.MonitorAgent = sender;
                        currentResource.Category = category;
                        currentResource.Application = application;
                        currentMonitorEvent.Resource = currentResource;
                    }

                    // ReSharper disable once AccessToModifiedClosure
                    return currentMonitorEvent;
                }, p, splitOn: keys, commandType: CommandType.Text);
        }

        return monitorEvents;
    }

    /// <summary>
    /// Groups events in a time window by resource, together with the event just before and just
    /// after the window for each resource. The stored procedure must return four result sets, in
    /// the order they are read below.
    /// </summary>
    public List<MonitorEventInTimeSpan> SelectAllBetweenTimes(
        List<LogDatabase> logDatabases,
        DateTime from,
        DateTime to,
        int? resourceId = null,
        int? monitorViewId = null,
        string? resourceName = null)
    {
        var p = new DynamicParameters();
        p.AddDatabaseTable(logDatabases);

        p.Add("@fromDateTime", from);
        p.Add("@toDateTime", to);
        p.Add("@resourceId", resourceId);
        p.Add("@monitorViewId", monitorViewId);
        p.Add("@resourceName", resourceName);

        var result =
            new Dictionary<int, MonitorEventInTimeSpan>();

        using (DbConnection con = CreateConnection())
        {
            using SqlMapper.GridReader results = con.QueryMultiple(
                "Log_MonitorEvents_SelectBetweenTimes",
                p,
                commandType: CommandType.StoredProcedure
            );

            // The first result set holds the resources, keyed by id for lookups while the event
            // sets are read.
            var resources = results
                .Read<Resource>()
                .ToDictionary(r => r.ResourceId);

            // Each event row ends with a ResourceId column that is split off as an int and used as
            // the grouping key. The callback's return value is discarded; ToList makes every row
            // be read before the next result set.
            _ = results
                .Read<MonitorEvent, int, int>((e, rId) =>
                {
                    GetMonitorEventInTimeSpan(rId).List.Add(e);
                    return 1;
                }, "ResourceId")
                .ToList();

            _ = results.Read<MonitorEvent, int, int>((e, rId) =>
            {
                // Sets the previous event for a resource; a resource that appears only here still
                // gets an entry, with an empty List.
                GetMonitorEventInTimeSpan(rId).Previous = e;
                return 1;
            }, "ResourceId")
            .ToList();

            _ = results.Read<MonitorEvent, int, int>((e, rId) =>
            {
                // Sets the next event in the same way. Resources with no row in any of the three
                // event sets are not part of the result.
                GetMonitorEventInTimeSpan(rId).Next = e;

                return 1;
            }, "ResourceId")
            .ToList();

            return result.Values.ToList();

            // Returns the entry for a resource, creating it on first use. resources[rId] throws if
            // an event names a resource missing from the first result set.
            MonitorEventInTimeSpan GetMonitorEventInTimeSpan(int rId)
            {
                if (!result.TryGetValue(rId, out MonitorEventInTimeSpan? value))
                {
                    value = new MonitorEventInTimeSpan
                    {
                        Resource = resources[rId],
                        List = []
                    };

                    result[rId] = value;
                }

                return result[rId];
            }
        }
    }
}
