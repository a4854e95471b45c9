/*
 * Passes distributed notification inserts, searches and search counts to a
 * DistributedNotifications DAL instance built from the connection string and domain user. Search
 * and count take the same SearchParameters, so a caller can use one parameter object for both a
 * page of results and its totals.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Api.v4;
using NotificationSearchResult = Gallerel.Libraries.Model.Api.v4.NotificationSearchResult;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.NotificationSearch;

namespace Gallerel.Libraries.Core
{
    public class DistributedNotificationManager : BaseManager
    {
        private readonly DistributedNotifications _distributedNotificationContext;
        public DistributedNotificationManager(
            string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _distributedNotificationContext = new DistributedNotifications(connectionString, domainUser);
        }

        /// <summary>
        /// The correlation id goes through BaseManager.GetGuid first, and the Guid? that the DAL
        /// returns is handed back unchanged.
        /// </summary>
        public Guid? Insert(DistributedNotification distributedNotification, Guid correlationId)
        {
            return _distributedNotificationContext.Insert(distributedNotification, BaseManager.GetGuid(correlationId));
        }

        public NotificationSearchResult.NotificationSearchCount NotificationSearchCount(SearchParameters searchParameters)
        {
            return _distributedNotificationContext.NotificationSearchCount(searchParameters);
        }

        public List<NotificationSearchResult.NotificationSearchResultDistributedNotification> NotificationSearch(SearchParameters searchParameters)
        {
            return _distributedNotificationContext.NotificationSearch(searchParameters);
        }
    }
}
