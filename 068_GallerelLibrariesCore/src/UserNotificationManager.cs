/*
 * Handles reads and writes of user notifications by passing each call to one UserNotifications
 * data-access object, with optional filters forwarded unchanged. Writes take a correlation id
 * through BaseManager.GetGuid. Unlike UserManager, nothing here reads or clears the cache. Save
 * picks update or insert from whether the notification has an id, and Delete and Restore work from
 * an id alone, with no object loaded first.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Base.Time;

namespace Gallerel.Libraries.Core;

/// <summary>
/// <para>UserNotification business logic. This class is used to access the database for User operations.</para>
/// </summary>
public class UserNotificationManager : BaseManager
{
    /// <summary>
    /// Built once in the constructor from the same connection string and user as the base class,
    /// and used by every method.
    /// </summary>
    private readonly UserNotifications userNotificationsContext;

    /// <summary>
    /// <para>Used to instantiate objects needed in this class DAL class and define Connection string and more.</para>
    /// <param name="connectionString">The name of connection string. Name of connection string in the web.config or app.config</param>
    /// <param name="currentUser">In AD this is the Active Directory username. In the new database version this is the Database user.</param>
    /// </summary>
    public UserNotificationManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        this.userNotificationsContext = new UserNotifications(connectionString, currentUser);
    }

    /// <summary>
    /// <para>Returns the total number of UserNotifications that match a filter string and dateTimeRange.</para>
    /// </summary>
    public virtual int CountAll(bool includeInactive, bool includeDeleted, string filter, DateTimeRange? dateTimeRange = null)
    {
        // A null dateTimeRange, the default, is passed on as null; the two flags and the filter
        // also go through unchanged.
        return this.userNotificationsContext.CountAll(includeInactive, includeDeleted, filter, dateTimeRange);
    }

    /// <summary>
    /// <para>Get all UserNotifications, sorted by Name.</para>
    /// </summary>
    public List<UserNotification> GetAll(bool includeInactive, bool includeDeleted, int numberOfItems, int page,
        string filter = "", DateTimeRange? dateTimeRange = null, string orderBy = "")
    {
        // Arguments are forwarded in their declared order, so the optional filter, range and
        // ordering reach the data layer as given.
        return this.userNotificationsContext.SelectAll(includeInactive, includeDeleted, numberOfItems, page, filter, dateTimeRange, orderBy);
    }

    /// <summary>
    /// <para>Delete UserNotification by id.</para>
    /// </summary>
    public void Delete(int userNotificationId, Guid correlationId)
    {
        // Only the id and the correlation id are sent; nothing is loaded first.
        this.userNotificationsContext.Delete(userNotificationId, GetGuid(correlationId));
    }

    /// <summary>
    /// <para>Restore UserNotification by id.</para>
    /// </summary>
    public void Restore(int userNotificationId, Guid correlationId)
    {
        this.userNotificationsContext.Restore(userNotificationId, GetGuid(correlationId));
    }

    /// <summary>
    /// <para>Get a UserNotification by id.</para>
    /// </summary>
    public UserNotification GetById(int userNotificationId)
    {
        return this.userNotificationsContext.SelectById(userNotificationId);
    }

    /// <summary>
    /// <para>Get UserNotifications by roles id list.</para>
    /// </summary>
    public List<UserNotification> GetActiveByRoles(List<int> roles)
    {
        // The role id list goes to the data layer as given; this method adds no filtering of its
        // own.
        return this.userNotificationsContext.SelectActiveByRoles(roles);
    }

    /// <summary>
    /// <para>Get UserNotifications with IsActive or IsMaintenanceActive by roles id list.</para>
    /// <param name="monitorViewIds">The monitorViews that we wish to match the UserNotification.MonitorViewRefs by. If null, let all pass.</param>
    /// <param name="roleIds">The roleIds that we wish to match the UserNotification.RoleRefs by. If null, let all pass.</param>
    /// <param name="onlyMaintenanceMode">If null, let all pass. If false, match UserNotification.IsActive == true. If true, match UserNotification.IsMaintenanceActive == true.</param>
    /// <param name="startsBefore">If null, let all pass. Filters out UserNotifications which has a UserNotification.MaintenanceModeTimeInterval that starts after DateTime.</param>
    /// </summary>
    public List<UserNotification> GetByMonitorViewIds(List<int>? monitorViewIds = null, List<int>? roleIds = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
    {
        // Every filter is passed by name, so the data layer receives null for each list or date
        // the caller leaves out, and false for onlyMaintenanceMode.
        return this.userNotificationsContext.SelectByMonitorViewIds(monitorViewIds: monitorViewIds, roleIds: roleIds, onlyMaintenanceMode: onlyMaintenanceMode, startsBefore: startsBefore);
    }

    /// <summary>
    /// <para>Gets a list with all Inactive UserNotifications with a defined time interval.</para>
    /// </summary>
    public List<UserNotification> GetAllInactiveWithTimeIntervalConfig()
    {
        return this.userNotificationsContext.SelectAllInactiveWithTimeIntervalConfig();
    }

    /// <summary>
    /// <para>Saves a User into the database.</para>
    /// <para><i>User</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public UserNotification Save(UserNotification userNotification, Guid correlationId)
    {
        // A null notification throws before the data layer is called.
        if (userNotification == null)
        {
            throw new ArgumentNullException("user");
        }

        UserNotification retVal;

        // An id means a stored notification, which is updated; no id means a new one, which is
        // inserted. The correlation id goes through GetGuid either way.
        if (userNotification.UserNotificationId.HasValue)
        {
            retVal = this.userNotificationsContext.Update(userNotification, GetGuid(correlationId));
        }
        else
        {
            retVal = this.userNotificationsContext.Insert(userNotification, GetGuid(correlationId));
        }

        // Returns what the data layer returned for the chosen path.
        return retVal;
    }
}
