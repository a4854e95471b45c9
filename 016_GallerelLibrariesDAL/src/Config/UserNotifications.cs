/*
 * Reads and writes user notifications through stored procedures using Dapper. Public methods build
 * DynamicParameters, either through CreateDefaultFilter or CreateDefaultInsertUpdateParameters,
 * and pass them to the inherited QueryMultiSelect, Count or Execute helpers. SelectActiveByRoles
 * is the exception and goes through the local Query method. Multi-result reads share the read
 * definitions from GetDataToFetch, which builds them once per instance and caches them in
 * _dataToFetch. Insert and Update run inside a TransactionScope and expect exactly one
 * notification back.
 */
using System.Data;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Models.Generic.Base.Time;

namespace Gallerel.Libraries.DAL.Config;

public class UserNotifications(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Null until the first GetDataToFetch call. After that, every multi-select on this instance
    /// reuses the same list, including the changed split column.
    /// </summary>
    private List<QueryMultiSelectData<UserNotification>> _dataToFetch;

    /// <summary>
    ///     Select all UserNotifications
    /// </summary>
    public List<UserNotification> SelectAll(
        bool includeInactive, bool includeDeleted, int numberOfItems, int page, string filter = "", DateTimeRange dateTimeRange = null, string orderBy = "")
    {
        // includeDeleted is added here rather than in CreateDefaultFilter, and CountAll adds it
        // the same way, so list and count see the same filter set.
        var parameters = CreateDefaultFilter(includeInactive, filter, dateTimeRange);
        parameters.Add("@includeDeleted", includeDeleted);

        //  FETCH NEXT @numberOfItems ROWS ONLY
        parameters.Add("@numberOfItems", numberOfItems);

        // OFFSET((@page - 1) * @numberOfItems) ROWS
        parameters.Add("@page", page);

        // A blank or whitespace-only orderBy is not sent at all. By contrast, filter is dropped
        // only when empty, so a filter of only spaces is still passed.
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        // The key selector groups rows by UserNotificationId so that child result sets can be
        // attached to their parent notification.
        return QueryMultiSelect(parameters, "cnfg_UserNotifications_SelectAll", GetDataToFetch(), i => i.UserNotificationId.Value);
    }

    public List<UserNotification> SelectAllInactiveWithTimeIntervalConfig()
    {
        var parameters = new DynamicParameters();

        return QueryMultiSelect(parameters, "cnfg_UserNotifications_SelectAllInactiveWithTimeIntervalConfig", GetDataToFetch(), i => i.UserNotificationId.Value);
    }

    public List<UserNotification> SelectByMonitorViewIds(List<int> monitorViewIds = null, List<int> roleIds = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
    {
        var parameters = new DynamicParameters();

        // Null lists become empty table parameters, so the procedure always receives both the
        // monitorViewIds and roleIds tables.
        IdArrayTableType.AddIdTable(parameters, monitorViewIds ?? [], "monitorViewIds");
        IdArrayTableType.AddIdTable(parameters, roleIds ?? [], "roleIds");

        parameters.Add("@onlyMaintenanceMode", onlyMaintenanceMode);

        // A null startsBefore is still added and reaches the procedure as a database null.
        parameters.Add("@startsBefore", startsBefore);

        return QueryMultiSelect(parameters, "cnfg_UserNotifications_SelectByMonitorViewIds", GetDataToFetch(), i => i.UserNotificationId.Value);
    }

    /// <summary>
    /// Only includeInactive is always present. filter and the date pair are added only when
    /// supplied, so callers never send nulls for them.
    /// </summary>
    private static DynamicParameters CreateDefaultFilter(bool includeInactive, string filter, DateTimeRange dateTimeRange)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeInactive", includeInactive);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        if (dateTimeRange is not null)
        {
            // DateTime2 keeps the full .NET tick precision, which SQL Server's DateTime type would
            // round.
            parameters.Add("@dateTimeStart", dateTimeRange.Start, DbType.DateTime2);
            parameters.Add("@dateTimeEnd", dateTimeRange.End, DbType.DateTime2);
        }

        return parameters;
    }

    public int CountAll(bool includeInactive, bool includeDeleted, string filter, DateTimeRange dateTimeRange = null)
    {
        var parameters = CreateDefaultFilter(includeInactive, filter, dateTimeRange);
        parameters.Add("@includeDeleted", includeDeleted);

        return Count(parameters, "cnfg_UserNotifications_CountAll");
    }

    public List<UserNotification> SelectActiveByRoles(List<int> roleIds)
    {
        var parameters = new DynamicParameters();

        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

        // This uses the flat notification/role mapper instead of GetDataToFetch, so only Roles are
        // attached to the results.
        var userNotifications = Query("cnfg_UserNotifications_SelectActiveByRoles", parameters);

        return userNotifications;
    }

    private DynamicParameters CreateDefaultInsertUpdateParameters(UserNotification userNotification, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@title", userNotification.Title);
        parameters.Add("@content", userNotification.Content);
        parameters.Add("@status", userNotification.Status);
        parameters.Add("@isPromoted", userNotification.IsPromoted);
        parameters.Add("@isGlobal", userNotification.IsGlobal);
        parameters.Add("@allMonitorViews", userNotification.AllMonitorViews);
        parameters.Add("@dateTimeStart", userNotification.StartDate, DbType.DateTime2);
        parameters.Add("@dateTimeEnd", userNotification.EndDate, DbType.DateTime2);
        // With no TimeIntervalConfig the id is sent as null instead of throwing.
        parameters.Add("@timeIntervalConfigId", userNotification.TimeIntervalConfig?.TimeIntervalConfigId);

        // Null role or view collections become empty lists, so the table parameters are always
        // added.
        var roleIds = new List<int>();
        if (userNotification.Roles != null)
        {
            roleIds = userNotification.Roles.GetUniqueItemIds();
        }

        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

        var messageViewIds = new List<int>();
        if (userNotification.MonitorViews != null)
        {
            messageViewIds = userNotification.MonitorViews.GetUniqueItemIds();
        }

        // The procedure receives monitor view ids under the table name messageViewIds.
        IdArrayTableType.AddIdTable(parameters, messageViewIds, "messageViewIds");

        // currentUser comes from the primary constructor and is recorded together with
        // correlationId.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return parameters;
    }

    public UserNotification SelectById(int userNotificationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@userNotificationId", userNotificationId);

        // Returns null when the procedure yields no notification.
        return QueryMultiSelect(parameters, "cnfg_UserNotifications_SelectById", GetDataToFetch(), i => i.UserNotificationId.Value).FirstOrDefault();
    }

    public UserNotification Insert(UserNotification userNotification, Guid correlationId)
    {
        var parameters = CreateDefaultInsertUpdateParameters(userNotification, correlationId);

        // Stored Procedure contains insert, IEnumerable
        // Best Practise: Enlist Store Procedures that modify persistent data
        using (var scope = new TransactionScope())
        {
            // Single throws if the procedure returns zero or several notifications. Complete is
            // then skipped, and disposing the scope rolls the insert back.
            var insert = QueryMultiSelect(parameters, "cnfg_UserNotifications_Insert", GetDataToFetch(), i => i.UserNotificationId.Value).Single();

            // Without Complete, disposing the TransactionScope rolls back every enlisted change.
            scope.Complete();

            return insert;
        }
    }

    public UserNotification Update(UserNotification userNotification, Guid correlationId)
    {
        var parameters = CreateDefaultInsertUpdateParameters(userNotification, correlationId);

        // Update requires an id. Value throws InvalidOperationException when UserNotificationId is
        // null.
        parameters.Add("@userNotificationId", userNotification.UserNotificationId.Value);

        // Stored Procedure contains UPDATE, IEnumerable
        // Best Practise: Enlist Store Procedures that modify persistent data
        using (var scope = new TransactionScope())
        {
            var update = QueryMultiSelect(parameters, "cnfg_UserNotifications_Update", GetDataToFetch(), i => i.UserNotificationId.Value).Single();

            scope.Complete();

            return update;
        }
    }

    public virtual void Delete(UserNotification userNotification, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // The nullable id is passed as is, so a notification without an id sends a database null.
        parameters.Add("@userNotificationId", userNotification.UserNotificationId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_UserNotifications_Delete");
    }

    /// <summary>
    /// Wraps the id in a stub notification so both overloads share one path. An override of the
    /// virtual overload therefore also applies here.
    /// </summary>
    public void Delete(int userNotificationId, Guid correlationId) => Delete(new UserNotification { UserNotificationId = userNotificationId }, correlationId);

    public void Restore(int userNotificationId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@userNotificationId", userNotificationId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_UserNotifications_Restore");
    }

    #region PrivateMethods

    /// <summary>
    /// Rows arrive one per notification/role pair and consecutive rows with the same id are merged.
    /// Rows for one notification must be adjacent. For example, rows (1,A),(1,B),(2,no role) give
    /// two notifications, the first with roles A and B and the second with an empty Roles list.
    /// </summary>
    private List<UserNotification> Query(string procedureName, DynamicParameters p)
    {
        UserNotification previous = null;
        var userNotification = new List<UserNotification>();

        using var cnn = CreateConnection();

        // splitOn "RoleId" maps the columns from RoleId onward to Role. Dapper's own return value
        // is ignored because the list is built in the closure.
        cnn.Query<UserNotification, Role, UserNotification>
        (
            procedureName, (u, r) =>
            {
                if (previous is null || previous.UserNotificationId != u.UserNotificationId)
                {
                    u.Roles = new List<Role>();
                    userNotification.Add(u);
                    previous = u;
                }

                // Dapper passes null for the Role when its RoleId column is null, leaving the
                // notification with an empty Roles list.
                if (r is not null)
                {
                    previous.Roles.Add(r);
                }

                // Returning previous rather than u keeps the mapper result pointing at the merged
                // notification.
                return previous;
            }, p, splitOn: "RoleId", commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure
        );

        return userNotification;
    }

    private List<QueryMultiSelectData<UserNotification>> GetDataToFetch()
    {
        // The definitions are built only once, so the SplitOn change below is also applied only
        // once.
        if (_dataToFetch != null)
        {
            return _dataToFetch;
        }

        // The supplied lambda receives the grid reader g and the dictionary lvD, whose values are
        // the notifications already read. It reads one extra result set of time intervals.
        _dataToFetch = MakeReadMethods<UserNotification, Role, MonitorView, TimeIntervalConfig, TimeInterval>(null,
            null,
            null,
            (tpl, lvD, g) =>
            {
                // Each row is a config id followed by a TimeInterval split at TimeIntervalId. The
                // interval is added to every notification whose config has that id, so
                // notifications sharing a config each get a copy. The returned 1 is discarded.
                _ = g.Read<int, TimeInterval, int>((timeIntervalConfigId, ti) =>
                {
                    // Find dependent UserNotification and fill in with TimeIntervals
                    foreach (var value in lvD.Values)
                    {
                        if (value.TimeIntervalConfig == null ||
                            value.TimeIntervalConfig.TimeIntervalConfigId != timeIntervalConfigId)
                        {
                            continue;
                        }

                        // The interval list is created on first use, so configs with no rows keep
                        // their existing value.
                        value.TimeIntervalConfig.TimeIntervals ??= [];

                        value.TimeIntervalConfig.TimeIntervals.Add(ti);
                    }

                    return 1;
                }, "TimeIntervalId").ToList();
            });

        // The second read definition splits on MessageViewId, matching the column name the
        // procedures use for monitor views.
        _dataToFetch[1].SplitOn = "MessageViewId";

        return _dataToFetch;
    }

    #endregion
}
