/*
 * Stores the appliances' log notifications and reads them back for a notification rule. Where
 * turns the rule's filled filters into a WHERE clause and Parameters supplies a value for every
 * name it may use, so both the count and the paged list run the same filter. Old rows are removed
 * by age with CleanupAllNotifications.
 */
using Dapper;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DataPower.DAL.Data
{
    /// <summary>
    /// The log notifications (SNMP traps) of the appliances, counted and listed by the filters of
    /// a notification rule.
    /// </summary>
    public class LogNotificationsDataAccess : DataAccessBase
    {
        /// <summary>
        /// The columns SelectByCodeAndTime reads; they are the inserted ones minus Internal, named
        /// as DpLogNotification's properties so that Dapper maps them.
        /// </summary>
        private const string Columns = "LogNotificationId, DataPowerId, Type, Severity, Text, LogDateTime, Object, ObjectName, TransId, Domain, EventCode";

        public LogNotificationsDataAccess(string connectionString) : base(connectionString)
        {
        }

        public void Insert(DpLogNotification notification)
        {
            Insert(notification, false);
        }

        public void Insert(DpLogInternalNotification notification)
        {
            Insert(notification, true);
        }

        /// <summary>
        /// Shared by both public overloads. For internal notifications the SQL writes NULL literals
        /// for Object and ObjectName, so no such values are read from the object.
        /// </summary>
        private void Insert(object notification, bool internalNotification)
        {
            using (var connection = Open())
            {
                // The notification's properties become the named parameters; Internal and the new
                // id are added beside them.
                var parameters = new DynamicParameters(notification);
                parameters.Add("Internal", internalNotification);
                parameters.Add("LogNotificationId", Guid.NewGuid());
                connection.Execute(
                    "INSERT INTO dbo.LogNotification (LogNotificationId, DataPowerId, Type, Severity, Text, LogDateTime, Object, ObjectName, TransId, Domain, EventCode, Internal) " +
                    "VALUES (@LogNotificationId, @DataPowerId, @Type, @Severity, @Text, @LogDateTime, " + (internalNotification ? "NULL, NULL" : "@Object, @ObjectName") + ", @TransId, @Domain, @EventCode, @Internal)",
                    parameters);
            }
        }

        /// <summary>
        /// The number of the appliance's notifications since <paramref name="from"/> that match the rule.
        /// </summary>
        public int CountByCodeAndTime(Guid dataPowerId, DateTime from, DataPowerNotificationRule rule)
        {
            using (var connection = Open())
            {
                // The WHERE clause is built from the rule; the values travel only as parameters.
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.LogNotification WHERE " + Where(rule), Parameters(dataPowerId, from, rule));
            }
        }

        /// <summary>
        /// One page (from 1) of the matching notifications, newest first.
        /// </summary>
        public IEnumerable<DpLogNotification> SelectByCodeAndTime(Guid dataPowerId, DateTime from, DataPowerNotificationRule rule, int page, int numberOfItems)
        {
            var parameters = Parameters(dataPowerId, from, rule);
            // Pages start at 1: page 1 with 20 items skips 0 rows, page 3 skips 40.
            parameters.Add("skip", (page - 1) * numberOfItems);
            parameters.Add("take", numberOfItems);
            using (var connection = Open())
            {
                // Dapper buffers the rows by default, so they are read before the connection is
                // disposed.
                return connection.Query<DpLogNotification>(
                    $"SELECT {Columns} FROM dbo.LogNotification WHERE {Where(rule)} ORDER BY LogDateTime DESC OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY",
                    parameters);
            }
        }

        /// <summary>
        /// Deletes the notifications older than the given number of days.
        /// </summary>
        public void CleanupAllNotifications(int daysToKeep)
        {
            using (var connection = Open())
            {
                // With 30, the rows whose LogDateTime is more than 30 days before the server's
                // current time are deleted.
                connection.Execute("DELETE FROM dbo.LogNotification WHERE LogDateTime < DATEADD(day, -@daysToKeep, SYSDATETIME())", new { daysToKeep });
            }
        }

        /// <summary>
        /// A filter the rule leaves empty matches every notification; a severity takes that one and
        /// the more severe ones; the text is a LIKE pattern.
        /// </summary>
        private static string Where(DataPowerNotificationRule rule)
        {
            // Every query is limited to one appliance and to the rows from the given time on.
            var where = "DataPowerId = @dataPowerId AND LogDateTime >= @from";
            if (rule.Severity.HasValue)
                where += " AND Severity <= @severity";
            if (!string.IsNullOrEmpty(rule.EventCode))
                where += rule.EventCodeOperator == Operators.NE ? " AND EventCode <> @eventCode" : " AND EventCode = @eventCode";
            if (!string.IsNullOrEmpty(rule.Domain))
                where += rule.DomainOperator == Operators.NE ? " AND Domain <> @domain" : " AND Domain = @domain";
            if (!string.IsNullOrEmpty(rule.Text))
                where += " AND Text LIKE @text";
            if (rule.Type.HasValue)
                where += " AND Type = @type";
            return where;
        }

        /// <summary>
        /// Every filter value is added whether or not Where uses it, so the names here must stay
        /// the same as in Where.
        /// </summary>
        private static DynamicParameters Parameters(Guid dataPowerId, DateTime from, DataPowerNotificationRule rule)
        {
            var parameters = new DynamicParameters();
            parameters.Add("dataPowerId", dataPowerId);
            parameters.Add("from", from);
            // The cast sends the severity as its number, or null, to compare with the numeric
            // column.
            parameters.Add("severity", (int?)rule.Severity);
            parameters.Add("eventCode", rule.EventCode);
            parameters.Add("domain", rule.Domain);
            parameters.Add("text", rule.Text);
            parameters.Add("type", rule.Type);
            return parameters;
        }
    }
}
