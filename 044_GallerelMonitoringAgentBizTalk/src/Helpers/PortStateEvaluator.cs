/*
 * Turns BizTalk port and receive location states into a status code and a log text, and adds queue
 * data to rows of waiting messaging instances. PortStateEvaluator has no state: callers pass the
 * raw status, the host name, the instance count and the schedule, and get a tuple back, or they
 * use AddWarning to add notes to a Resource. QueueInfoReader.Fill picks the retrying and scheduled
 * instances, runs one query per MessageBox server, database and host, then reads the configured
 * retry counts from the management database in one query. Database failures go to the warning
 * callback and leave the affected rows unfilled.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.BizTalk.Operations;
    using Microsoft.Data.SqlClient;
    using Gallerel.Libraries.Contracts.DataContracts;
    using PortStatus = Microsoft.BizTalk.ExplorerOM.PortStatus;

    internal static class PortStateEvaluator
    {
        internal const string StartedText = "Started";
        internal const string EnabledText = "Enabled";
        internal const string DisabledText = "Disabled";

        /// <summary>
        /// The stopped and unenlisted texts below are the base messages; for send ports HostNote
        /// may be appended to them, so they end without a full stop.
        /// </summary>
        internal const string SendPortStoppedText = "Send Port is in stopped state, stockpiling new messages and is currently not transmitting any messages in queue";
        internal const string SendPortUnenlistedText = "Send Port is unenlisted, and no more messages will be queued for transmission (potentially missing work to be done)";
        internal const string SendPortUnknownText = "Port state is unknown";

        internal const string SendPortGroupStoppedText = "Send Port Group is in the stopped state. Its subscription is kept, so new messages are queued but not transmitted until it is started";
        internal const string SendPortGroupUnenlistedText = "Send Port Group is unenlisted (Bound), and no more messages will be queued for it (potentially missing work to be done)";
        internal const string SendPortGroupUnknownText = "Send Port Group state is unknown";

        /// <summary>
        /// The host check only runs when hostName is given, so a call with only portStatus never
        /// reports missing host instances. A host name with a count of 0 or less counts as having
        /// no instances; for example, ("Started", "SendHost", 0) gives Error, while ("Started",
        /// "SendHost", 2) gives OK.
        /// </summary>
        public static (ResourceStatusCode StatusCode, string LogText) EvaluateSendPort(int portStatus, string hostName = null, int hostInstanceCount = 0)
        {
            var hostWithoutInstances = !string.IsNullOrWhiteSpace(hostName) && hostInstanceCount <= 0;

            switch (portStatus)
            {
                case (int)PortStatus.Started:
                    // A started port that no host instance can run is as bad as an unenlisted one,
                    // so it is raised from OK straight to Error and not just flagged.
                    return hostWithoutInstances
                        ? (ResourceStatusCode.Error, $"Send Port is started, but its send handler host '{hostName}' has no host instances, so nothing transmits its messages. " +
                                                     "Add a host instance or use a send handler on another host")
                        : (ResourceStatusCode.OK, StartedText);
                case (int)PortStatus.Stopped:
                    // Stopped keeps its Warning and Bound keeps its Error; a missing host only
                    // adds a note and never changes the code.
                    return (ResourceStatusCode.Warning, SendPortStoppedText + HostNote(hostWithoutInstances, hostName));
                case (int)PortStatus.Bound:
                    return (ResourceStatusCode.Error, SendPortUnenlistedText + HostNote(hostWithoutInstances, hostName));
                default:
                    // Any value outside the three mapped PortStatus members is an Error, and the
                    // host note is not added.
                    return (ResourceStatusCode.Error, SendPortUnknownText);
            }
        }

        /// <summary>
        /// Takes no host arguments, so a group never gets a host instance check.
        /// </summary>
        public static (ResourceStatusCode StatusCode, string LogText) EvaluateSendPortGroup(int portStatus)
        {
            switch (portStatus)
            {
                case (int)PortStatus.Started:
                    return (ResourceStatusCode.OK, StartedText);
                case (int)PortStatus.Stopped:
                    return (ResourceStatusCode.Warning, SendPortGroupStoppedText);
                case (int)PortStatus.Bound:
                    return (ResourceStatusCode.Error, SendPortGroupUnenlistedText);
                default:
                    return (ResourceStatusCode.Error, SendPortGroupUnknownText);
            }
        }

        /// <summary>
        /// The checks run in order of severity: disabled, then a host without instances, then the
        /// schedule. The first match wins, so a disabled location on an empty host reports Disabled
        /// plus the host note. utcNow can be passed in to fix the clock used for the schedule
        /// check.
        /// </summary>
        public static (ResourceStatusCode StatusCode, string LogText) EvaluateReceiveLocation(bool enabled, string hostName = null, int hostInstanceCount = 0, Models.ReceiveLocationSchedule schedule = null, DateTime? utcNow = null)
        {
            var hostWithoutInstances = !string.IsNullOrWhiteSpace(hostName) && hostInstanceCount <= 0;

            if (!enabled)
            {
                return (ResourceStatusCode.Error, DisabledText + HostNote(hostWithoutInstances, hostName));
            }

            if (hostWithoutInstances)
            {
                return (ResourceStatusCode.Error, $"Receive Location is enabled, but its receive handler host '{hostName}' has no host instances, so nothing receives messages. " +
                                                  "Add a host instance or use a receive handler on another host");
            }

            var scheduleWarning = EvaluateSchedule(schedule, utcNow ?? DateTime.UtcNow);

            return scheduleWarning ?? (ResourceStatusCode.OK, EnabledText);
        }

        /// <summary>
        /// Returns null when the schedule has nothing to report, so that the caller can fall back
        /// to OK.
        /// </summary>
        private static (ResourceStatusCode StatusCode, string LogText)? EvaluateSchedule(Models.ReceiveLocationSchedule schedule, DateTime utcNow)
        {
            if (schedule == null || !schedule.HasDates)
            {
                return null;
            }

            // Stop is checked before start, so a stop time that has passed gives an Error even
            // when the start time is still ahead. A stop equal to the current time already counts
            // as ended. A date that ToUtc cannot convert is skipped.
            if (schedule.StopEnabled && schedule.ToUtc(schedule.Stop) is DateTime stopUtc && stopUtc <= utcNow)
            {
                return (ResourceStatusCode.Error, $"Receive Location is enabled, but its schedule ended on {FormatScheduleDate(schedule, schedule.Stop)}, so it no longer receives messages. " +
                                                  "Remove the stop date or set a later one");
            }

            // A start equal to the current time counts as started; only a start that is still
            // ahead gives the Warning.
            if (schedule.StartEnabled && schedule.ToUtc(schedule.Start) is DateTime startUtc && startUtc > utcNow)
            {
                return (ResourceStatusCode.Warning, $"Receive Location is enabled, but its schedule starts on {FormatScheduleDate(schedule, schedule.Start)}. " +
                                                    "It does not receive messages until then");
            }

            return null;
        }

        private static string FormatScheduleDate(Models.ReceiveLocationSchedule schedule, DateTime value)
        {
            // Shows the schedule's own value, not the UTC one, together with its time zone, so the
            // text matches what is set on the location.
            return value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " (" + (string.IsNullOrWhiteSpace(schedule.TimeZone) ? "BizTalk server local time" : schedule.TimeZone) + ")";
        }

        /// <summary>
        /// Append a warning note to an existing resource status, keeping the more severe status.
        /// </summary>
        public static void AddWarning(Resource resource, string logText)
        {
            if (resource == null)
            {
                return;
            }

            // An empty or whitespace LogText is replaced, not joined, so the text never starts
            // with a blank line.
            resource.LogText = string.IsNullOrWhiteSpace(resource.LogText) ? logText : resource.LogText + "\r\n" + logText;

            // Only OK is raised. Warning and Error stay as they are.
            if (resource.StatusCode == ResourceStatusCode.OK)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
            }
        }

        private static string HostNote(bool hostWithoutInstances, string hostName)
        {
            // Starts with ". " so that it reads as a second sentence after a base text that has no
            // full stop.
            return hostWithoutInstances
                ? $". Host '{hostName}' has no host instances, so nothing can process its messages"
                : string.Empty;
        }
    }

    /// <summary>
    /// Reads queue information (next retry and service window) from the MessageBox host queues and the configured retry count from the management database.
    /// </summary>
    internal sealed class QueueInfoReader
    {
        /// <summary>
        /// Allows only 1 to 80 word characters, dots and hyphens, because the host name is put into
        /// the queue table name in the SQL text. The one-second timeout limits how long a match can
        /// run.
        /// </summary>
        private static readonly Regex HostNamePattern = new(@"^[\w.\-]{1,80}$", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
        /// <summary>
        /// Queue window values at or before this value mean the instance has no service window.
        /// </summary>
        private static readonly DateTime NoWindow = new(1900, 1, 1);

        private const string ConfiguredRetryCountSql =
            "SELECT sp.[uidGUID], spt.[nRetryCount] " +
            "FROM [dbo].[bts_sendport] sp WITH (NOLOCK) " +
            "JOIN [dbo].[bts_sendport_transport] spt WITH (NOLOCK) ON spt.[nSendPortID] = sp.[nID] AND spt.[bIsPrimary] = 1 " +
            "WHERE sp.[uidGUID] IN ({0})";

        private const string QueueSql =
            "SELECT q.[uidInstanceID], MAX(q.[nRetryCount]), MAX(q.[dtValid]), MIN(q.[dtStartWindow]), MIN(q.[dtEndWindow]) " +
            "FROM [dbo].[{0}] q WITH (NOLOCK) " +
            "WHERE q.[uidInstanceID] IN ({1}) " +
            "GROUP BY q.[uidInstanceID]";

        private readonly string _mgmtConnectionString;
        private readonly int _commandTimeoutSeconds;
        private readonly Action<string> _logWarning;

        internal QueueInfoReader(string mgmtConnectionString, int commandTimeoutSeconds, Action<string> logWarning)
        {
            _mgmtConnectionString = mgmtConnectionString;
            _commandTimeoutSeconds = commandTimeoutSeconds;
            _logWarning = logWarning;
        }

        /// <summary>
        /// Get information for messaging instances in retrying and service window states.
        /// </summary>
        internal void Fill(IList<MessageBoxServiceInstance> instances, IList<Models.ServiceInstance> rows)
        {
            // rows must match instances by position and be at least as long, because each instance
            // is paired with rows[index].
            var relevant = instances
                .Select((msi, index) => (msi, row: rows[index]))
                .Where(x => IsRetrying(x.msi) || x.msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.Scheduled)
                .ToList();

            if (relevant.Count == 0)
            {
                return;
            }

            // Each host has its own queue table inside its MessageBox, so one query is run per
            // server, database and host. A missing MessageBox gives null keys, and FillFromQueue
            // skips those with a warning. Instance IDs must be unique within a group, because
            // ToDictionary throws on a duplicate key.
            foreach (var group in relevant.GroupBy(x => (x.msi.MessageBox?.DBServer, x.msi.MessageBox?.DBName, x.msi.HostName)))
            {
                FillFromQueue(group.Key.DBServer, group.Key.DBName, group.Key.HostName,
                    group.ToDictionary(x => x.msi.ID, x => (x.msi, x.row)));
            }

            // Scheduled instances only need the service window; the configured retry count is read
            // only for retrying ones.
            var retrying = relevant.Where(x => IsRetrying(x.msi)).ToList();

            if (retrying.Count > 0)
            {
                FillConfiguredRetryCount(retrying);
            }
        }

        private static bool IsRetrying(MessageBoxServiceInstance msi)
        {
            // A dehydrated instance that is not an orchestration is treated as a messaging
            // instance that waits for its next retry.
            return msi.InstanceStatus == InstanceStatus.Dehydrated && msi.Class != ServiceClass.Orchestration;
        }

        /// <summary>
        /// Fill the service window of a row from the queue row values.
        /// </summary>
        internal static void SetServiceWindow(Models.ServiceInstance row, DateTime startUtc, DateTime endUtc, DateTime utcNow)
        {
            if (startUtc <= NoWindow || endUtc <= NoWindow)
            {
                return;
            }

            // Only the time of day of the stored start is used, so the window repeats daily. The
            // date comes from InstanceHelper.NextServiceWindowStart.
            var start = InstanceHelper.NextServiceWindowStart(startUtc.TimeOfDay, utcNow);
            var end = start.Date.Add(endUtc.TimeOfDay);

            // Handles windows that cross midnight. For example, if the next start is 22:00 and the
            // end time is 06:00, end is first 06:00 on the same day, which is not after the start,
            // so one day is added and it becomes 06:00 on the next day.
            if (end <= start)
            {
                end = end.AddDays(1);
            }

            // The runtime stores the host queue time values as UTC, so the returned values are UTC as well
            row.ScheduledForDateTime = DateTime.SpecifyKind(start, DateTimeKind.Utc);
            row.ServiceWindowEndDateTime = DateTime.SpecifyKind(end, DateTimeKind.Utc);
        }

        private void FillFromQueue(string server, string database, string hostName,
            Dictionary<Guid, (MessageBoxServiceInstance msi, Models.ServiceInstance row)> byId)
        {
            // Server, database and host names cannot be parameterized in SQL statements
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database) || string.IsNullOrEmpty(hostName) || !HostNamePattern.IsMatch(hostName))
            {
                _logWarning($"Queue information skipped for host '{hostName}' (MessageBox '{server}', database '{database}'): unknown MessageBox or host");
                return;
            }

            // Keeps the management connection settings, such as credentials and timeouts, but
            // points them to the instance's MessageBox server and database.
            var connectionStringBuilder = new SqlConnectionStringBuilder(_mgmtConnectionString)
            {
                DataSource = server,
                InitialCatalog = database
            };

            try
            {
                using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                using var command = connection.CreateCommand();

                // The queue table is named after the host with "Q" appended. Doubling "]" keeps
                // the name inside its brackets. The instance IDs are passed as parameters.
                command.CommandText = string.Format(QueueSql, (hostName + "Q").Replace("]", "]]"), AddIdParameters(command, byId.Keys));
                command.CommandTimeout = _commandTimeoutSeconds;

                connection.Open();

                using var reader = command.ExecuteReader();
                // Read once, so that every row in this result uses the same reference time.
                var utcNow = DateTime.UtcNow;

                while (reader.Read())
                {
                    // The query groups by instance ID, so each ID returns at most one row; IDs
                    // that are not in the map are ignored.
                    if (!byId.TryGetValue(reader.GetGuid(0), out var x))
                    {
                        continue;
                    }

                    if (IsRetrying(x.msi))
                    {
                        // The highest stored retry number and the latest valid time are used as
                        // the next retry; both are stored as UTC.
                        x.row.NextRetryNumber = reader.IsDBNull(1) ? null : Convert.ToInt32(reader.GetValue(1), CultureInfo.InvariantCulture);
                        x.row.NextRetryDateTime = reader.IsDBNull(2) ? null : DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc);
                    }
                    else if (!reader.IsDBNull(3) && !reader.IsDBNull(4))
                    {
                        // A window is set only when both window columns have values;
                        // SetServiceWindow also skips values at or before NoWindow.
                        SetServiceWindow(x.row, reader.GetDateTime(3), reader.GetDateTime(4), utcNow);
                    }
                }
            }
            catch (Exception ex) when (ex is SqlException or InvalidOperationException)
            {
                // Only SQL and connection state errors are caught; this host's rows stay unfilled
                // and the other groups still run.
                _logWarning($"Failed to read the queue information of host '{hostName}' from MessageBox '{server}', database '{database}'. The list shows the instances without retries and service windows. {ex.Message}");
            }
        }

        private void FillConfiguredRetryCount(List<(MessageBoxServiceInstance msi, Models.ServiceInstance row)> retrying)
        {
            // ServiceTypeID is used as the send port GUID. Distinct keeps each port to one
            // parameter.
            var sendPortIds = retrying.Select(x => x.msi.ServiceTypeID).Distinct().ToList();
            // Used only to name the server and database in the warning text.
            var connectionStringBuilder = new SqlConnectionStringBuilder(_mgmtConnectionString);

            try
            {
                var retryCountById = new Dictionary<Guid, int>();

                using (var connection = new SqlConnection(_mgmtConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(ConfiguredRetryCountSql, AddIdParameters(command, sendPortIds));
                    command.CommandTimeout = _commandTimeoutSeconds;

                    connection.Open();

                    using var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // The query joins only the primary transport. If a GUID still comes back
                        // twice, the last row wins.
                        retryCountById[reader.GetGuid(0)] = Convert.ToInt32(reader.GetValue(1), CultureInfo.InvariantCulture);
                    }
                }

                foreach (var x in retrying)
                {
                    // Rows whose send port is not found keep their current RetryCount.
                    if (retryCountById.TryGetValue(x.msi.ServiceTypeID, out var retryCount))
                    {
                        x.row.RetryCount = retryCount;
                    }
                }
            }
            catch (Exception ex) when (ex is SqlException or InvalidOperationException)
            {
                _logWarning($"Failed to read the send ports' retry count from '{connectionStringBuilder.DataSource}', database '{connectionStringBuilder.InitialCatalog}'. {ex.Message}");
            }
        }

        /// <summary>
        /// Add uniqueidentifier parameters with the actual values instead of concatenating GUIDs into the SQL statement.
        /// </summary>
        private static string AddIdParameters(SqlCommand command, IEnumerable<Guid> ids)
        {
            // Names are numbered from the list size; for example, three IDs add @id0, @id1 and
            // @id2 and return "@id0,@id1,@id2". Both callers only pass non-empty sets.
            var parameters = new List<string>();

            foreach (var id in ids)
            {
                var name = "@id" + parameters.Count;

                command.Parameters.Add(new SqlParameter(name, SqlDbType.UniqueIdentifier) { Value = id });
                parameters.Add(name);
            }

            return string.Join(",", parameters);
        }
    }
}
