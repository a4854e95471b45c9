/*
 * Wraps the UserNotifications data context, passing counts, paged lists, and lookups by id, roles
 * and monitor view straight through, along with inserts, updates and deletes. Save picks insert or
 * update by whether the notification has an id. Each write passes the caller's correlation id on
 * to the context. Nothing is cached here, so no invalidation follows a write.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Base.Time;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    // This class is used to deal with User Notificaitions

    public class UserNotificationManager : BaseManager
    {
        private readonly UserNotifications userNotificationsContext;

        public UserNotificationManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            this.userNotificationsContext = new UserNotifications(connectionString, currentUser);
        }

        public virtual int CountAll(bool includeInactive, string filter, DateTimeRange dateTimeRange = null)
        {
            return this.userNotificationsContext.CountAll(includeInactive, filter, dateTimeRange);
        }

        /// <summary>
        /// Paging, filter, date range and ordering arguments go unchanged to the data context,
        /// which decides how they apply.
        /// </summary>
        public List<UserNotification> GetAll(bool includeInactive, int numberOfItems, int page, string filter = "", DateTimeRange dateTimeRange = null, string orderBy = "")
        {
            return this.userNotificationsContext.SelectAll(includeInactive, numberOfItems, page, filter, dateTimeRange, orderBy);
        }

        public UserNotification GetById(int userNotificationId)
        {
            return this.userNotificationsContext.SelectById(userNotificationId);
        }

        public List<UserNotification> GetActiveByRoles(List<int> roles)
        {
            return this.userNotificationsContext.SelectActiveByRoles(roles);
        }

        public List<UserNotification> GetAllInactiveWithTimeIntervalConfig()
        {
            return this.userNotificationsContext.SelectAllInactiveWithTimeIntervalConfig();
        }

        public UserNotification Save(UserNotification userNotification, Guid correlationId)
        {
            if (userNotification == null)
            {
                throw new ArgumentNullException("user");
            }

            UserNotification result;

            // A notification with an id is updated and one without is inserted. Unlike
            // UserManager.Save, nothing is invalidated afterwards.
            if (userNotification.UserNotificationId.HasValue)
            {
                // correlationId is non-nullable, so GetGuid returns it as given.
                result = this.userNotificationsContext.Update(userNotification, GetGuid(correlationId));
            }
            else
            {
                result = this.userNotificationsContext.Insert(userNotification, GetGuid(correlationId));
            }

            return result;
        }

        public void Delete(UserNotification user, Guid correlationId)
        {
            // The notification is forwarded without a null check at this level.
            this.userNotificationsContext.Delete(user, GetGuid(correlationId));
        }

        /// <summary>
        /// Call this to find which UserNotifications that are connected to a specific MonitorView.
        /// </summary>
        public List<UserNotification> GetByMonitorViewIds(List<int> monitorViewIds = null, List<int> roleIds = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
        {
            // Every filter is optional. Null lists, false and a null date are passed on as they
            // are, and the context decides what each means.
            return this.userNotificationsContext.SelectByMonitorViewIds(monitorViewIds, roleIds, onlyMaintenanceMode, startsBefore);
        }
    }
}
