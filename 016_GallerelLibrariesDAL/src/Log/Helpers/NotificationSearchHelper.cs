/*
 * Builds SQL text for notification searches: the log-database-qualified [DistributedNotifications]
 * source aliased [DN], plus JOINs that narrow it to the requested alarm and monitor view ids
 * through table-valued parameters.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.NotificationSearch;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers;

internal class NotificationSearchHelper : BaseLogDatabaseHelper
{
    public NotificationSearchHelper(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
        _mathematicalOperatorsContext = new MathematicalOperators(connectionString, currentUser);
        // The operator list is read once here, at construction, and kept for this helper's
        // lifetime.
        _mathematicalOperators = _mathematicalOperatorsContext.SelectAll();
    }

    internal string JoinAlarmsMonitorViews(LogDatabase logDatabase, SearchParameters searchParameters)
    {
        var join = new StringBuilder();

        // The inner JOIN keeps only notifications whose AlarmId is in @alarmIds; a null or empty
        // list adds no JOIN, so alarms then do not restrict the search.
        if (searchParameters.Alarms != null && searchParameters.Alarms.Count > 0)
        {
            join.Append("\r\n JOIN @alarmIds AS [A] ON [A].[Id] = [DN].[AlarmId]");
        }

        if (searchParameters.MonitorViews != null && searchParameters.MonitorViews.Count > 0)
        {
            join.Append("\r\n JOIN @monitorViewIds AS [MV] ON [MV].[Id] = [DN].[MonitorViewId]");
        }

        return join.ToString();
    }

    internal string GetLogDatabase_DistributedNotifications(LogDatabase logDatabase)
    {
        return FormatLogDatabaseString(logDatabase, "[DistributedNotifications] AS [DN]");
    }
}
