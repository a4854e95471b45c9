namespace Gallerel.Libraries.Core;

using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Libraries.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Business layer for the Events table.
/// </summary>
public class EventManager : BaseManager
{
    private readonly Gallerel.Libraries.DAL.Log.Events _eventsContext;
    private readonly AuditManager _auditManager;

    public EventManager(string connectionString, string domainUser)
        : this(connectionString, domainUser, new Gallerel.Libraries.DAL.Log.Events(connectionString, domainUser), new AuditManager(connectionString, domainUser))
    {
    }

    /// <summary>
    /// Lets tests or callers supply their own events context and audit manager; the other
    /// constructor builds both from the connection string.
    /// </summary>
    public EventManager(string connectionString, string domainUser, Events eventsContext, AuditManager auditManager)
        : base(connectionString, domainUser)
    {
        _eventsContext = eventsContext;
        _auditManager = auditManager;
    }


    public DTACopyTrackedEvents CopyTrackedEvents(int maxNumberOfCopiedEventRows, string dateDiffUnit, int bizTalkLogAgentValueId, DTACopyTrackedEvents lastRun, Guid correlationId)
    {
        return _eventsContext.CopyTrackedEvents(maxNumberOfCopiedEventRows, dateDiffUnit, bizTalkLogAgentValueId, lastRun, GetGuid(correlationId));
    }

    public void DeleteOldEventsAndData(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
    {
        var logDatabasesManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        try
        {
            // Cleanup only runs on a reachable, writable log database; otherwise the call does
            // nothing and writes no audit entry.
            if (logDatabasesManager.IsAvailable(logDatabase) &&
                logDatabase.IsReadOnly == false)
            {
                // CorrelationId is cast from a nullable, so a helper without one throws here and
                // the failure is recorded in the audit log.
                _eventsContext.DeleteOldEventsAndData(logDatabase.Server, logDatabase.Database, (Guid)logAuditHelper.CorrelationId);
            }
        }
        catch (Exception ex)
        {
            // The full exception is sent to the logger, and only its message is appended for the
            // audit entry.
            var message = "There is a problem deleting old events and data in the Log Database: " + logDatabase.DatabaseOnServerToString();
            GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(ex, message);
            message += ". Error: " + ex.Message;
            // Errors are logged and audited, not rethrown, so one failing database does not stop
            // the caller from processing others.
            this._auditManager.Save(logAuditHelper.CreateLog(
                message,
                LogAuditStatus.FAL,
                LogAuditLevel.ERR));
        }
    }

    public void DeleteOldEventsWithNoDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper, List<LastDateTimeForTracked> lastDateTimeForTrackedBizTalk )
    {
        var logDatabasesManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        try
        {
            if (logDatabasesManager.IsAvailable(logDatabase) &&
                logDatabase.IsReadOnly == false)
            {
                // Only this cleanup is wrapped in the deadlock retry policy; an exception that
                // remains after the retries lands in the catch below.
                DeadlockRetryPolicy.Instance.Execute(() =>
                {
                    // The BizTalk tracked timestamps are passed on to the data layer together with
                    // the target server and database.
                    _eventsContext.DeleteOldEventsWithNoDataAndContext(logDatabase.Server, logDatabase.Database, lastDateTimeForTrackedBizTalk, (Guid)logAuditHelper.CorrelationId);
                });
            }
        }
        catch (Exception ex)
        {
            var message = $"There is a problem deleting old events with no data or context in Log Database: '{logDatabase.Database}' on server '{logDatabase.Server}'";
            GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(ex, message);
            message += ". Error: " + ex.Message;
            this._auditManager.Save(logAuditHelper.CreateLog(
                message,
                LogAuditStatus.FAL,
                LogAuditLevel.ERR));
        }
    }

    /// <summary>
    /// Deletes duplicated rows in EVT_Data and EVT_Context within the specified log database.
    /// </summary>
    /// <param name="logDatabase">The LogDatabase instance targeting which database to clean.</param>
    /// <param name="logAuditHelper">Helper used to create audit entries; must contain a valid CorrelationId for correlating logs.</param>

    public void DeleteDuplicatedDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
    {
        var logDatabasesManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        try
        {
            if (logDatabasesManager.IsAvailable(logDatabase) &&
                logDatabase.IsReadOnly == false)
            {
                // Same availability and read-only guard as the other cleanup methods; errors are
                // audited rather than thrown.
                _eventsContext.DeleteDuplicatedDataAndContext(logDatabase.Server, logDatabase.Database, (Guid)logAuditHelper.CorrelationId);
            }
        }
        catch (Exception ex)
        {
            var message = "There is a problem deleting duplicated data or context in database " + logDatabase.Database + " on server " + logDatabase.Server;
            GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(ex, message);
            message += ". Error: " + ex.Message;
            this._auditManager.Save(logAuditHelper.CreateLog(
                message,
                LogAuditStatus.FAL,
                LogAuditLevel.ERR));
        }
    }


    /// <summary>
    /// Reindexes the original message type string of events matching the specified messageTypeId within the selected log database.
    /// </summary>
    /// <param name="messageTypeId">Id of the message type to match.</param>
    /// <param name="logDatabase">LogDatabase instance targeting which database to process.</param>
    /// <param name="fromDate">Optional start of DateUtc range; when null there is no lower bound.</param>
    /// <param name="toDate">Optional end of DateUtc range; when null there is no upper bound.</param>
    /// <param name="correlationId">Correlation id that can be used as a complement to Log Audit Entry tables.</param>
    /// <returns>The number of rows updated.</returns>
    public int ReindexMessageType(int messageTypeId, LogDatabase logDatabase, DateTime? fromDate, DateTime? toDate, Guid correlationId)
    {
        // GetGuid is applied to the correlation id before it reaches the data layer, as in the
        // other write calls here.
        return _eventsContext.ReindexMessageType(messageTypeId, logDatabase, fromDate, toDate, GetGuid(correlationId));
    }

    public int ReindexEvent(Guid eventId, LogDatabase logDatabase, Guid correlationId)
    {
        return _eventsContext.ReindexEvent(eventId, logDatabase, GetGuid(correlationId));
    }

    public EventEncodingSources GetEncodingSourcesByMessageGuid(Guid messageGuid, LogDatabase logDatabase)
    {
        return _eventsContext.SelectEncodingSourcesByMessageGuid(messageGuid, logDatabase);
    }

    public void DeleteEvents(List<EventItem> eventItem, Guid correlationId)
    {
        _eventsContext.DeleteEvents(eventItem, GetGuid(correlationId));
    }

    /// <summary>
    /// Retrieves the amount of events that have not been processed.
    /// </summary>
    public int GetNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
    {
        return _eventsContext.SelectNumberOfUnprocessed(messageTypeId, logDatabase);
    }

    public virtual void UpdateProcessedEvent(Gallerel.Libraries.Model.Log.MessageProcessing.EventToProcess eventToProcess, DefaultContextPropertyValues defaultContextPropertyValues)
    {
        _eventsContext.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);
    }

    /// <summary>
    /// Saves an Event (Step) to an INSERT statement into database
    /// </summary>
    /// <param name="event">Event with information specified.</param>
    /// <param name="messageGuid">Message the event belongs to.</param>
    /// <param name="logAgentId">Log agent the event comes from.</param>
    /// <param name="endPointId">Endpoint of the event.</param>
    /// <returns>Guid, key of inserted event</returns>
    [Obsolete("Send event with AgentSourceId = logAgentId instead", true)]
    public Guid Save(Event @event, Guid messageGuid, int logAgentId, int endPointId)
    {
        @event.MessageGuid = messageGuid;
        @event.EndpointId = endPointId;

        // A null or empty message type name is stored as "Unknown".
        if (string.IsNullOrEmpty(@event.OriginalMessageTypeName))
        {
            @event.OriginalMessageTypeName = "Unknown";
        }

        @event.AgentSourceId = logAgentId;
        // Value throws when Insert returns no key; the non-obsolete overload returns the nullable
        // instead.
        return _eventsContext.Insert(@event).Value;
    }

    public Guid? Save(Event @event)
    {
        if (string.IsNullOrEmpty(@event.OriginalMessageTypeName))
        {
            @event.OriginalMessageTypeName = "Unknown";
        }

        return _eventsContext.Insert(@event);
    }

    public int CountAll(DateTime fromDateTime, DateTime toDateTime)
    {
        // Sums counts from every log database whose interval overlaps the range, so events spread
        // over several databases are all counted.
        var listOfLogDatabases = new LogDatabasesManager(this._connectionString, this._currentUser).SelectLogDatabasesInInterval(fromDateTime, toDateTime, true);

        var amountOfEvents = 0;

        foreach (var logDatabase in listOfLogDatabases)
        {
            // Each database is queried with the full range, so the range is not split per
            // database.
            amountOfEvents += _eventsContext.CountAll(fromDateTime, toDateTime, logDatabase);
        }

        return amountOfEvents;
    }
}
