 /*
  * Wraps the Events data context with the calls that copy tracked events, reindex, look up
  * encoding sources, and delete and save events in the log database. Caller-supplied correlation
  * ids are passed through GetGuid first. The three maintenance deletes share one pattern: a new
  * LogDatabasesManager checks that the target database is available, and nothing runs when it is
  * read-only. Any exception in them is logged and saved through the AuditManager as an error entry
  * instead of reaching the caller. Only the deletion of events with no data or context runs inside
  * the deadlock retry policy.
  */
 using System ;
 using System.Threading.Tasks ;

 using Gallerel.Libraries.DAL.Log ;
 using Gallerel.Libraries.Model ;
 using Gallerel.Libraries.Model.Config ;
 using Gallerel.Libraries.Model.Log ;
 using Gallerel.Libraries.Core.Interfaces ;
 using Gallerel.Libraries.Core.Helpers ;
 using Microsoft.Extensions.Logging ;
 using Gallerel.Libraries.StaticLoggerFactory ;
 using Gallerel.Libraries.Model.BizTalkLogAgent ;
 using Gallerel.Libraries.Utils.Helpers ;
 using System.Collections.Generic ;
 using Gallerel.Libraries.Model.Api.v1_0 ;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Copy tracked events to Gallerel Log database
    /// </summary>
    public class EventManager:BaseManager
    {
        /// <summary>
        /// Data context that every method here delegates to; either supplied by the caller or built
        /// from the connection string in the short constructor.
        /// </summary>
        private readonly Events _eventsContext;
        /// <summary>
        /// Receives the error entries written when a maintenance delete fails.
        /// </summary>
        private readonly AuditManager _auditManager;

        /// <summary>
        /// Builds its own Events and AuditManager from the same connection string and user, so both
        /// work against the same database as the base manager.
        /// </summary>
        public EventManager(string connectionString, string domainUser):this(connectionString,domainUser,new Events(connectionString, domainUser),new AuditManager(connectionString, domainUser))
        {
        }

        /// <summary>
        /// Takes ready-made dependencies, which lets a caller share or substitute the data context
        /// and the audit manager.
        /// </summary>
        public EventManager(string connectionString, string domainUser, Events eventsContext, AuditManager auditManager):base(connectionString, domainUser)
        {
            _eventsContext = eventsContext;
            _auditManager = auditManager;
        }

        /// <summary>
        /// Copies new BizTalk events from a remote database into the local events table.
        /// </summary>
        /// <param name="maxNumberOfCopiedEventRows">Maximum number of rows to copy in one call</param>
        /// <param name="dateDiffUnit">Date diff unit (e.g., MILLISECOND, SECOND, YEAR)</param>
        /// <param name="bizTalkLogAgentValueId">The BizTalk Log Agent Value Id (used as LogAgentSourceId)</param>
        /// <param name="lastRun">Last known bookmark</param>
        /// <param name="correlationId">CorrelationId for audit/log</param>
        /// <returns>The last run bookmark for this invocation</returns>
        /// <remarks>
        /// Wraps <see cref="Events.CopyTrackedEvents"/>.
        /// </remarks>
        public DTACopyTrackedEvents CopyTrackedEvents(int maxNumberOfCopiedEventRows, string dateDiffUnit, int bizTalkLogAgentValueId, DTACopyTrackedEvents lastRun, Guid correlationId)
        {
            return _eventsContext.CopyTrackedEvents(maxNumberOfCopiedEventRows, dateDiffUnit, bizTalkLogAgentValueId, lastRun, GetGuid(correlationId));
        }

        /// <summary>
        /// Delete events in the Events table that are older than the <see cref="LogDatabase.DaysToKeepEvents"/> days
        /// </summary>
        public void DeleteOldEventsAndData(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
        {
            // A fresh LogDatabasesManager per call, using this manager's connection string and
            // user, answers the availability check.
            LogDatabasesManager ldbm = new LogDatabasesManager(_connectionString, _currentUser);

            try
            {
                // When the database is unavailable or read-only the method returns without
                // deleting and without writing any audit entry; only an exception produces one.
                if (ldbm.IsAvailable(logDatabase))
                {
                    // Don't delete old events etc when the database is read only.
                    if (!logDatabase.IsReadOnly)
                    {
                        // The helper's CorrelationId must be set: casting an empty nullable Guid
                        // throws, which lands in the catch below and is audited as a deletion
                        // error.
                        _eventsContext.DeleteOldEventsAndData(logDatabase.Server, logDatabase.Database, (Guid)logAuditHelper.CorrelationId);
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                // The message is logged together with the exception first and only afterwards
                // extended with its text, so the logger gets the full exception while the audit
                // entry gets the message as plain text.
                var error = $"There is a problem deleting old events and data in the Log Database: {logDatabase.DatabaseOnServerToString()}";
                GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(x, error);
                error += $". Error: {x.Message}";
                _auditManager.Save(logAuditHelper.CreateLog(error, LogAuditStatus.Error, LogAuditLevel.Error));
            }
        }
        /// <summary>
        /// Delete old Events and Context
        /// </summary>
        /// <param name="logDatabase"></param>
        /// <param name="logAuditHelper"></param>
        /// <param name="lastDateTimeForTrackedBizTalk"></param>
        public void DeleteOldEventsWithNoDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper, List<LastDateTimeForTracked> lastDateTimeForTrackedBizTalk)
        {
            LogDatabasesManager ldbm = new LogDatabasesManager(_connectionString, _currentUser);

            try
            {
                if (ldbm.IsAvailable(logDatabase))
                {
                    // Don't delete old events etc when the database is read only.
                    if (!logDatabase.IsReadOnly)
                    {
                        // Wrapped in DeadlockRetryPolicy, so the call may be repeated before a
                        // failure reaches the catch below; the other two deletes run once.
                        DeadlockRetryPolicy.Instance.Execute(() =>
                        {
                            // The list of last tracked date times is passed on unchanged with the
                            // server and database names.
                            _eventsContext.DeleteOldEventsWithNoDataAndContext(logDatabase.Server, logDatabase.Database, lastDateTimeForTrackedBizTalk, (Guid)logAuditHelper.CorrelationId);
                        });
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                // Unlike the first delete, the message names database and server separately
                // instead of using DatabaseOnServerToString.
                var error = $"There is a problem deleting old events with no data or context in Log Database: '{logDatabase.Database}' on server '{logDatabase.Server}'";
                GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(x, error);
                error += $". Error: {x.Message}";
                _auditManager.Save(logAuditHelper.CreateLog(error, LogAuditStatus.Error, LogAuditLevel.Error));
            }
        }

        /// <summary>
        /// Delete events with duplciated Data or Context
        /// </summary>
        /// <param name="logDatabase"></param>
        /// <param name="logAuditHelper"></param>
        public void DeleteDuplicatedDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
        {
            LogDatabasesManager ldbm = new LogDatabasesManager(_connectionString, _currentUser);

            try
            {
                if (ldbm.IsAvailable(logDatabase))
                {
                    // Don't work this SP when the database is read only.
                    if (!logDatabase.IsReadOnly)
                    {
                        // Runs once with no retry, guarded by the same availability and read-only
                        // checks as the other deletes.
                        _eventsContext.DeleteDuplicatedDataAndContext(logDatabase.Server, logDatabase.Database, (Guid)logAuditHelper.CorrelationId);
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                var error = $"There is a problem deleting duplicated data or context in database {logDatabase.Database} on server {logDatabase.Server}";
                GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(x, error);
                error += $". Error: {x.Message}";
                _auditManager.Save(logAuditHelper.CreateLog(error, LogAuditStatus.Error, LogAuditLevel.Error));
            }
        }

        /// <summary>
        /// Expression-bodied pass-through: the task is returned without being awaited, so its
        /// exceptions and cancellation surface to the caller, and the token goes straight to the
        /// data context.
        /// </summary>
        public Task<int> ReindexMessageTypeAsync(
            int messageTypeId,
            LogDatabase logDatabase,
            DateTime? fromDate,
            DateTime? toDate,
            DateTimeOffset processedBefore,
            Guid correlationId,
            System.Threading.CancellationToken cancellationToken)
            => _eventsContext.ReindexMessageTypeAsync(messageTypeId, logDatabase, fromDate, toDate, processedBefore, GetGuid(correlationId), cancellationToken);

        /// <summary>
        /// Reindex a single event.
        /// </summary>
        /// <param name="eventId">The EventId to reindex</param>
        /// <param name="logDatabase">Target log database</param>
        /// <param name="correlationId">Correlation ID for tracing</param>
        /// <returns>Number of events processed</returns>
        public int ReindexEvent(Guid eventId, LogDatabase logDatabase, Guid correlationId)
        {
            return _eventsContext.ReindexEvent(eventId, logDatabase, GetGuid(correlationId));
        }

        /// <summary>
        /// Get the encoding sources for a message.
        /// </summary>
        public EventEncodingSources GetEncodingSourcesByMessageGuid(Guid messageGuid, LogDatabase logDatabase)
        {
            return _eventsContext.SelectEncodingSourcesByMessageGuid(messageGuid, logDatabase);
        }

        /// <summary>
        /// Deletes the specified events.
        /// </summary>
        /// <param name="eventItem">The list of event items to delete.</param>
        /// <param name="correlationId">The correlation ID for tracking the operation.</param>
        public void DeleteEvents(List<EventItem> eventItem, Guid correlationId)
        {
            _eventsContext.DeleteEvents(eventItem, GetGuid(correlationId));
        }

        public virtual void UpdateProcessedEvent
            (
                    Model.Log.MessageProcessing.EventToProcess eventToProcess
                    ,
                    DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues
            )
        {
            _eventsContext.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);
        }

        /// <summary>
        /// Saves event with corresponding data and context 
        /// </summary>
        /// <param name="event">Full Event with Data and Context</param>
        /// <param name="messageGuid">Same MessageGuid will be sent for the entire batch (special case)</param>
        /// <param name="logAgentId">Id of Log Agent that sends the event</param>
        /// <param name="endPointId">The Id for the Endpoint.</param>
        /// <returns>
        /// Event was successfully logged
        /// </returns>
        [Obsolete("Send event with AgentSourceId = logAgentId instead", true)]
        public Guid Save(Event @event, Guid messageGuid, int logAgentId, int endPointId)
        {
            // Obsolete with error set to true, so any call is rejected at compile time; the body
            // overwrites MessageGuid, EndpointId and AgentSourceId on the passed event itself
            // before inserting.
            @event.MessageGuid = messageGuid;
            @event.EndpointId = endPointId;
            if (string.IsNullOrEmpty(@event.OriginalMessageTypeName)) @event.OriginalMessageTypeName = "Unknown";

            @event.AgentSourceId = logAgentId;

            return _eventsContext.Insert(@event).Value;
        }


        /// <summary>
        /// Saves event with corresponding data and context 
        /// </summary>
        public Guid? Save(Event @event)
        {
            // A null or empty message type name is replaced with "Unknown" on the caller's object,
            // so the stored event always has a type name; the nullable id from Insert is returned
            // as is.
            if (string.IsNullOrEmpty(@event.OriginalMessageTypeName)) @event.OriginalMessageTypeName = "Unknown";
            return _eventsContext.Insert(@event);
        }
    }
}
