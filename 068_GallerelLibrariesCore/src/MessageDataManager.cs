/*
 * Wraps the message data access object for tracked message bodies. It covers copying tracked data
 * in batches, deleting message data for agents without events, deleting old audit entries and
 * updating stored body details. The copy and update calls forward to the one data access object
 * created in the constructor. The two delete methods first check that the target log database is
 * available and not read-only. They catch any exception raised inside their try block, log it
 * under the EventManager category and save a failure audit entry, so such errors do not reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Libraries.Utils.Helpers;
using Polly;

namespace Gallerel.Libraries.Core
{
    public class MessageDataManager : BaseManager
    {
        private readonly AuditManager _auditManager;

        /// <summary>
        /// Shared by the copy, delete and update calls, and built with the same connection string
        /// and user as this manager.
        /// </summary>
        private readonly Gallerel.Libraries.DAL.Log.MessageData _messageDataDal;

        public MessageDataManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _messageDataDal = new Gallerel.Libraries.DAL.Log.MessageData(connectionString, domainUser);
            _auditManager = new AuditManager(connectionString, domainUser);
        }

        /// <summary>
        /// Call DTA API to Copy tracked DATA (message bodies)
        /// </summary>
        /// <returns>The copied tracked data.</returns>
        public DTACopyTrackedData CopyTrackedData(
            int maxNumberOfCopiedDataRows,
            int logAgentValueId,
            DTACopyTrackedData lastTrackedData,
            bool continueOnMissingParts,
            Guid correlationId)
        {
            // The correlation id goes through GetGuid before it reaches the data access layer, and
            // the copied batch comes back unchanged.
            return _messageDataDal.CopyTrackedData(
                maxNumberOfCopiedDataRows,
                logAgentValueId,
                lastTrackedData,
                continueOnMissingParts,
                GetGuid(correlationId));
        }

        /// <summary>
        /// Call DTA API to Copy tracked DATA (message bodies)
        /// </summary>
        /// <returns>The copied tracked data.</returns>
        public DTACopyTrackedData RetryCopyTrackedData(
            int maxNumberOfCopiedDataRows,
            int logAgentValueId,
            DTACopyTrackedData lastTrackedData,
            bool continueOnMissingParts,
            Guid correlationId)
        {
            return _messageDataDal.RetryCopyTrackedData(
            maxNumberOfCopiedDataRows,
            logAgentValueId,
            lastTrackedData,
            continueOnMissingParts,
            correlationId);
        }

        /// <summary>
        /// Deletes messagedata in a specific gallerel log for logagents who have no events.
        /// Should be called once a day to ensure no messagedata exists for LogAgents who don't
        /// generate events.
        /// </summary>
        /// <param name="logDatabase">The log to delete messagedata in, defined by database, server and domain user.</param>
        /// <param name="logAgents">A list with active logagents</param>
        /// <param name="days">Number of days old messagedata to be deleted.</param>
        public void DeleteMessageDataForMissingEvents(
            LogDatabase logDatabase,
            List<LogAgent> logAgents,
            int days,
            LogAuditHelper logAuditHelper)
        {
            try
            {
                // Taking the time once keeps both date conditions measured against the same
                // moment.
                var utcNow = DateTime.UtcNow;

                // Conditions.
                if (
                logDatabase.StartDate.AddDays(days) < utcNow &&
                    // Database is old
                    (logDatabase.EndDate == DateTime.MinValue || logDatabase.EndDate > utcNow.Subtract(TimeSpan.FromDays(days + 7))))
                    // Leave a weeks margin.
                {
                    // Created here instead of in the constructor, so a delete that fails this
                    // check never builds it.
                    var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);

                    // Perform Delete.
                    if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
                    {
                        _messageDataDal.DeleteMessageDataRowsForMissingEvents(
                            days,
                            logAgents,
                            logDatabase.Server,
                            logDatabase.Database,
                            (Guid)logAuditHelper.CorrelationId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the database and server, so a failure can be traced to the
                // right log.
                var logText =
                    $"Problem to Delete message data for missing events older than {days} days in log {logDatabase.DatabaseOnServerToString()}";
                GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(ex, logText);
                // The failure is both logged and saved as an audit entry, and the method then
                // returns normally.
                this._auditManager.Save(logAuditHelper.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
            }
        }

        /// <summary>
        /// Delete Log Audits in database older than X.
        /// </summary>
        /// <param name="logDatabase">The log to delete logaudits in, defined by database, server and domain user.</param>
        /// <param name="days">Number of days old log audits to be deleted.</param>
        public int DeleteLogAudits(
            LogDatabase logDatabase,
            int days,
            LogAuditHelper logAuditHelper,
            Guid correlationId)
        {
            // Both helpers are built before the try block, so an exception from their constructors
            // is not caught here.
            var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            var logAudits = new LogAudits(_connectionString, _currentUser);

            // Stays 0 when the database is unavailable or read-only, or when the delete throws, so
            // a 0 result does not show whether the delete ran.
            var rows = 0;
            try
            {
                // Perform Delete.
                if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
                {
                    // The row count comes from the data access layer and is passed back to the
                    // caller.
                    rows = logAudits.DeleteByDays(days, logDatabase.Server, logDatabase.Database, GetGuid(correlationId));
                }
            }
            catch (Exception ex)
            {
                var logText = $"There is a problem to Delete log audits older than {days} days in the database {logDatabase.Database} on server {logDatabase.Server}";
                GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(ex, logText);
                this._auditManager.Save(logAuditHelper.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
            }

            return rows;
        }

        /// <summary>
        /// Marks messagedata in separate log (TrackedDatas) with LogDatabaseId, based on Logagent. Also sets DateExpires for the logdatabase, based on RetentionDays.
        /// </summary>
        /// <param name="messageGuid">The GUID for the message to update</param>
        /// <param name="bodyId">Part exists search result</param>

        public void Update(LogDatabase logDatabase, Guid messageGuid, int bodyId, long size)
        {
            // The write runs through the policy inherited from the base manager instead of calling
            // the data access object directly.
            policy.Execute(() =>
            { _messageDataDal.Update(logDatabase, messageGuid, bodyId, size); });
        }
    }
}
