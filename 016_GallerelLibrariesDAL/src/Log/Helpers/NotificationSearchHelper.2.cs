using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.NotificationSearch;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers
{
    /// <summary>
    /// Class NotificationSearchHelper
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.DAL.Log.Helpers.BaseLogDatabaseHelper" />
    internal class NotificationSearchHelper : BaseLogDatabaseHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationSearchHelper"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public NotificationSearchHelper(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            _mathematicalOperatorsContext = new MathematicalOperators(connectionString: connectionString, currentUser: currentUser);
            _mathematicalOperators = _mathematicalOperatorsContext.SelectAll();
        }

        /// <summary>
        /// Join Alarms and Monitor Views in search.
        /// </summary>
        /// <param name="logDatabase">The log database.</param>
        /// <param name="searchParameters">The search parameters.</param>
        /// <returns>String.</returns>
        internal string JoinAlarmsMonitorViews(
            LogDatabase logDatabase,
            SearchParameters searchParameters)
        {
            StringBuilder sb = new StringBuilder();

            if (searchParameters.Alarms != null && searchParameters.Alarms.Count > 0)
            {
                sb.Append("\r\n JOIN @alarmIds AS [A] ON [A].[Id] = [DN].[AlarmId]");
            }

            if (searchParameters.MonitorViews != null && searchParameters.MonitorViews.Count > 0)
            {
                sb.Append("\r\n JOIN @monitorViewIds AS [MV] ON [MV].[Id] = [DN].[MonitorViewId]");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the log database distributed notifications.
        /// </summary>
        /// <param name="logDatabase">The log database.</param>
        /// <returns>String.</returns>
        internal string GetLogDatabase_DistributedNotifications(LogDatabase logDatabase)
        {
            return FormatLogDatabaseString(
                logDatabase: logDatabase,
                content: "[DistributedNotifications] AS [DN]");
        }
    }
}
