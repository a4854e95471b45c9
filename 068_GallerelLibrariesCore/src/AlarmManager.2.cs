/*
 * Gives callers one entry point for alarm data, with most methods forwarding to a single Alarms
 * context built from the same connection string and domain user as the base manager. It covers
 * alarm definitions (listing, counting, lookup, insert, save, delete, restore), per-monitor-view
 * state (recurrence, sent status, specific options and their migration) and a queue of alarms with
 * retry counters. Most definition writes pass the caller's correlation id through GetGuid first.
 * Queue, move and migration calls, and the insert branch of Save, pass it unchanged. The context
 * field is the only state, so the order of calls on the manager does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
    public class AlarmManager : BaseManager
    {
        /// <summary>
        /// Created once in the constructor and used by every forwarding call, so all calls share
        /// the base manager's credentials.
        /// </summary>
        private readonly Alarms _alarmContext;

        public AlarmManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            _alarmContext = new Alarms(connectionString, domainUser);
        }

        public IList<Alarm> GetAll()
        {
            // Passes true as SelectAll's first argument, the slot the overload below fills with
            // includeDeleted; GetAllActive leaves that argument at the context's default.
            return _alarmContext.SelectAll(true);
        }

        public IList<Alarm> GetAllActive()
        {
            return _alarmContext.SelectAll();
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless GetAll above, which passes true, and
        /// not to this overload, whose includeDeleted defaults to false. ToList copies the
        /// context's result into a new list.
        /// </summary>
        public IList<Alarm> GetAll(bool includeDeleted = false,
                                   int numberOfItems = -1,
                                   int page = -1,
                                   string? filter = "",
                                   string orderBy = "",
                                   bool onlyDefaults = false,
                                   int? monitorViewId = null)
        {
            return _alarmContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, onlyDefaults, monitorViewId).ToList();
        }

        public List<Alarm> GetDefaultPlugins(bool includeDeleted = true)
        {
            // Unlike GetAll, includeDeleted defaults to true here; numberOfItems and page stay at
            // -1, filter is passed as null, and the null-forgiving operator lets null reach the
            // non-nullable orderBy.
            return GetAll(includeDeleted, filter: null, orderBy: null!, onlyDefaults: true).ToList();
        }

        public int CountAll(bool includeDeleted = false, string? filter = "", bool onlyDefaults = false, int? monitorViewId = null)
        {
            return _alarmContext.CountAll(includeDeleted, filter, onlyDefaults, monitorViewId);
        }

        [Obsolete("Use GetById")]
        public Alarm? GetByKey(int alarmId)
        {
            // Keeps the old name working and always asks for the light model, because lightModel
            // is left at its default.
            return GetById(alarmId);
        }

        public Alarm? GetById(int alarmId, bool lightModel = true)
        {
            return _alarmContext.SelectById(alarmId, lightModel);
        }

        public Alarm? GetByName(string name)
        {
            return _alarmContext.SelectByName(name);
        }

        public IList<Alarm> GetAllByMonitorView(int monitorViewId)
        {
            return _alarmContext.SelectForMonitorView(monitorViewId);
        }

        /// <summary>
        /// Gets the recurring-reminder configuration for an alarm as used in a specific monitor view.
        /// </summary>
        public AlarmRecurrence? GetRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
        {
            return _alarmContext.SelectRecurrenceForAlarmInMonitorView(alarmId, monitorViewId);
        }

        /// <summary>
        /// Marks an alarm as sent in a specific monitor view.
        /// </summary>
        public void SetSentForAlarmInMonitorView(int alarmId, int monitorViewId, MonitorStatusCode lastSentStatusCode, DateTime lastSentDateTime)
        {
            _alarmContext.UpdateSentForAlarmInMonitorView(alarmId, monitorViewId, lastSentStatusCode, lastSentDateTime);
        }

        public Alarm Insert(Alarm alarm, Guid correlationId)
        {
            return _alarmContext.Insert(alarm, GetGuid(correlationId));
        }

        public void Delete(Alarm alarm, Guid correlationId)
        {
            // AlarmId!.Value throws InvalidOperationException when the alarm has no id, so only
            // saved alarms can be deleted this way; the context receives just the id.
            _alarmContext.Delete(alarm.AlarmId!.Value, GetGuid(correlationId));
        }

        public void HardDelete(int id, Guid correlationId)
        {
            // Takes a bare id rather than an entity, unlike Delete above.
            _alarmContext.HardDelete(id, GetGuid(correlationId));
        }

        /// <summary>
        /// Loads the light model and saves it back with IsDeleted cleared; an unknown id gives null.
        /// </summary>
        public Alarm Restore(int alarmId, Guid correlationId)
        {
            var entity = GetById(alarmId);
            if (entity == null)
            {
                return null;
            }
            entity.IsDeleted = false;
            return _alarmContext.Update(entity, GetGuid(correlationId));
        }


        /// <summary>
        /// Virtual, so a subclass can replace the insert-or-update choice.
        /// </summary>
        public virtual Alarm Save(Alarm alarm, Guid correlationId)
        {
            alarm.IsDefault = false; // API can never save as default 

            // IsDefault is already cleared before this branch, so both paths store false. An
            // AlarmId with a value updates; a null AlarmId inserts.
            if (alarm.AlarmId.HasValue)
            {
                return _alarmContext.Update(alarm, GetGuid(correlationId));
            }
            else
            {
                return _alarmContext.Insert(alarm, correlationId); // No GetGuid due to migration issue.
            }

        }

        public Alarm UpdatePlugin(Alarm alarm, Guid correlationId)
        {
            // A separate write path from Save: it does not clear IsDefault and it does not branch
            // on AlarmId.
            return _alarmContext.UpdatePlugin(alarm, GetGuid(correlationId));
        }

        public QueuedAlarm QueueAlarm(int alarmId, string? lastException, string? data, Guid correlationId)
        {
            // The correlation id goes to the context as given, without GetGuid.
            return _alarmContext.QueueAlarm(alarmId, lastException, data, correlationId);
        }

        public List<QueuedAlarm> SelectAlarmQueue(int numberOfItems = -1, int page = -1, string filter = "")
        {
            return _alarmContext.SelectAlarmQueue(numberOfItems, page, filter);
        }

        public List<QueuedAlarm> SelectAlarmQueueForRetry(int numberOfItems, int maxRetries)
        {
            return _alarmContext.SelectAlarmQueueForRetry(numberOfItems, maxRetries);
        }

        public int CountAlarmQueue(string filter = "")
        {
            return _alarmContext.CountAlarmQueue(filter);
        }

        /// <summary>
        /// Each pair holds a queue id and the exception text to store for it.
        /// </summary>
        public void UpdateQueuedAlarms(List<KeyValuePair<int, string>> idsAndExceptions, Guid correlationId)
        {
            _alarmContext.UpdateQueuedAlarms(idsAndExceptions, correlationId);
        }

        public void RemoveQueuedAlarms(List<int> notificationQueueIds, Guid correlationId)
        {
            _alarmContext.RemoveQueuedAlarms(notificationQueueIds, correlationId);
        }

        public void ResetQueuedAlarmRetries(List<int> notificationQueueIds, Guid correlationId)
        {
            _alarmContext.ResetQueuedAlarmRetries(notificationQueueIds, correlationId);
        }

        public void ResetAllQueuedAlarmRetries(Guid correlationId)
        {
            _alarmContext.ResetAllQueuedAlarmRetries(correlationId);
        }

        public void PurgeQueuedAlarms(Guid correlationId)
        {
            _alarmContext.PurgeQueuedAlarms(correlationId);
        }

        public bool IsNameAvailable(string name, int? id = null)
        {
            // The optional id lets the context leave one record out of the name check, for example
            // the alarm being renamed.
            return _alarmContext.IsNameAvailable(name, id);
        }

        public List<(int MonitorViewId, Alarm Alarm)> GetAllSpecificOptions(int numberOfItems = -1, int page = -1, int? monitorViewId = null, bool onlyNotMigrated = false)
        {
            // Each tuple pairs a monitor view id with the alarm configured for it; onlyNotMigrated
            // narrows the list to entries that MarkAsMigrated has not yet handled.
            return _alarmContext.GetAllSpecificOptions(numberOfItems, page, monitorViewId, onlyNotMigrated);
        }

        public void MoveAlarmInMonitorView(int alarmId, int monitorViewId, int newAlarmId, Guid correlationId)
        {
            // Like MarkAsMigrated, this passes the correlation id without GetGuid.
            _alarmContext.MoveAlarmInMonitorView(alarmId, monitorViewId, newAlarmId, correlationId);
        }

        public void MarkAsMigrated(int alarmId, int monitorViewId, Guid correlationId)
        {
            _alarmContext.MarkAsMigrated(alarmId, monitorViewId, correlationId);
        }

        public Dictionary<int, List<MonitorView>> GetMonitorViewsByAlarmPluginIds(List<int> alarmPluginIds)
        {
            return _alarmContext.GetMonitorViewsByAlarmPluginIds(alarmPluginIds);
        }
    }
}
