/*
 * Manages alarm plugins and the queue of alarms waiting for delivery, passing most calls to one
 * Alarms data-access object. Writes that must read a row before changing it (hard delete, restore
 * and the settings compare-and-swap) put the read and the write in one TransactionScope, so both
 * run in the same ambient transaction. Hard deletion is gated by the static HardDeleteRefusalFor,
 * which checks protection, existence, soft-deleted state and monitor view use, in that order. The
 * queue methods select, count, retry, reset and remove queued alarms, and the per-monitor-view
 * methods track recurrence, last sent status and settings migration.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Transactions;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Alarm manager
	/// </summary>
	public class AlarmManager : BaseManager
	{     
		/// <summary>
		/// Single data-access object shared by every method, created with the same connection
		/// string and user as the base class.
		/// </summary>
		private readonly Alarms _alarmContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlarmManager" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The DOMAIN\Username.</param>
		public AlarmManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			_alarmContext = new Alarms(connectionString, domainUser);
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <returns>IList&lt;Alarm&gt;.</returns>
		public IList<Alarm> GetAll()
		{
			// The flag is the include-deleted switch, so GetAll returns soft-deleted plugins too,
			// while GetAllActive leaves them out.
			return _alarmContext.SelectAll(true);
		}

		/// <summary>
		/// Gets all active.
		/// </summary>
		/// <returns>IList&lt;Alarm&gt;.</returns>
		public IList<Alarm> GetAllActive()
		{
			return _alarmContext.SelectAll(false);
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <param name="includeDeleted">Deleted [true/false]</param>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderBy">The order by.</param>
		/// <param name="onlyDefaults">The only defaults.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <returns>IList&lt;Alarm&gt;.</returns>
		public IList<Alarm> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "",
			string orderBy = "", bool onlyDefaults = false, int? monitorViewId = null)
		{
			// The -1 defaults for page size and page, and the other filters, are passed to the
			// data layer unchanged; ToList copies the result into a new list.
			return _alarmContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, onlyDefaults, monitorViewId).ToList();
		}

		/// <summary>
		/// Gets the default alarm plugins.
		/// </summary>
		/// <param name="includeDeleted">Deleted [true/false]</param>
		/// <returns>List&lt;Alarm&gt;.</returns>
		public List<Alarm> GetDefaultPlugins(bool includeDeleted = true)
		{
			// Unlike GetAll, includeDeleted defaults to true here, and filter and orderBy are
			// passed as null rather than as empty strings; only onlyDefaults narrows the result.
			return GetAll(includeDeleted, filter: null, orderBy: null, onlyDefaults: true).ToList();
		}

		/// <summary>
		/// Counts all.
		/// </summary>
		/// <param name="includeDeleted">Deleted [true/false]</param>
		/// <param name="filter">The filter.</param>
		/// <param name="onlyDefaults">The only defaults.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <returns>The total number of items.</returns>
		public int CountAll(bool includeDeleted = false, string filter = "", bool onlyDefaults = false, int? monitorViewId = null)
		{
			return _alarmContext.CountAll(includeDeleted, filter, onlyDefaults, monitorViewId);
		}

		/// <summary>
		/// Deprecated helper (spelled 'Key' not 'Id'). Use <see cref="GetById"/>.
		/// Example: <code>var alarm = manager.GetByKey(id);</code> -> <code>var alarm = manager.GetById(id);</code>.
		/// See <see cref="GetById"/> and the AlarmManager class for details.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <returns>Alarm.</returns>
		[Obsolete("Use GetById")]
		public Alarm GetByKey(int alarmId)
		{
			return GetById(alarmId);
		}

		/// <summary>
		/// Gets by primary Id.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="lightModel">The light model.</param>
		/// <returns>Alarm.</returns>
		public Alarm GetById(int alarmId, bool lightModel = true)
		{
			// lightModel defaults to true. Restore and UpdateSettingsIfUnchanged ask for false
			// because they write the loaded entity back through Update.
			return _alarmContext.SelectById(alarmId, lightModel);
		}

		/// <summary>
		/// Gets by name.
		/// </summary>
		/// <param name="name">The name of Alarm.</param>
		/// <returns>Alarm.</returns>
		public Alarm GetByName(string name)
		{
			return _alarmContext.SelectByName(name);
		}

		/// <summary>
		/// Gets all by monitor view.
		/// </summary>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <returns>A list of alarms enabled for this monitor view.</returns>
		public IList<Alarm> GetAllByMonitorView(int monitorViewId)
		{
			return _alarmContext.SelectForMonitorView(monitorViewId);
		}

		/// <summary>
		/// Gets the recurrence.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <returns>AlarmRecurrence.</returns>
		public AlarmRecurrence GetRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
		{
			return _alarmContext.SelectRecurrenceForAlarmInMonitorView(alarmId, monitorViewId);
		}

		/// <summary>
		/// Sets notification is sent.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <param name="lastSentStatusCode">The current status code.</param>
		/// <param name="lastSentDateTime">The last sent date time.</param>
		public void SetSentForAlarmInMonitorView(int alarmId, int monitorViewId,
			MonitorStatusCode lastSentStatusCode, DateTime lastSentDateTime)
		{
			_alarmContext.UpdateSentForAlarmInMonitorView(alarmId, monitorViewId, lastSentStatusCode, lastSentDateTime);
		}

		/// <summary>
		/// Inserts the specified alarm.
		/// </summary>
		/// <param name="alarm">The alarm.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Alarm.</returns>
		public Alarm Insert(Alarm alarm, Guid correlationId)
		{
			return _alarmContext.Insert(alarm, GetGuid(correlationId));
		}

		/// <summary>
		/// Deletes the specified alarm.
		/// </summary>
		/// <param name="alarm">The alarm.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void Delete(Alarm alarm, Guid correlationId)
		{
			// The alarm must carry an AlarmId: reading Value on an empty nullable throws
			// InvalidOperationException before the data layer is called.
			_alarmContext.Delete(alarm.AlarmId.Value, GetGuid(correlationId));
		}

		/// <summary>
		/// Hard-deletes an Alarm Plugin row: only soft-deleted, non-default plugins with no Monitor View
		/// referrer are removed; default plugins (Ids 1-4) and in-use plugins are refused.
		/// </summary>
		/// <param name="id">The Alarm Plugin Id.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Null on a successful hard-delete; otherwise a <see cref="HardDeleteRefusal"/>
		/// (<c>Protected</c> default plugins; <c>NotFound</c> when the row is missing; <c>NotDeleted</c> when the row is not soft-deleted;
		/// <c>InUse</c> when any Monitor View references the plugin).</returns>
		public HardDeleteRefusal HardDelete(int id, Guid correlationId)
		{
			// Required joins an ambient transaction when one exists and otherwise starts one, so
			// the read, the referrer check and the delete all work on the same state.
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				var alarm = GetById(id, true);
				// The plugin counts as in use only when the lookup has an entry for this id
				// holding at least one monitor view; a missing key and an empty list both mean
				// unused.
				var usedByMonitorViews = GetMonitorViewsByAlarmPluginIds(new List<int> { id }).TryGetValue(id, out var referrers) && referrers.Count > 0;

				var refusal = HardDeleteRefusalFor(id, alarm, usedByMonitorViews);

				if (refusal == null)
				{
					_alarmContext.HardDelete(id, GetGuid(correlationId));
				}

				// The scope is completed on both outcomes. A refusal writes nothing, and it is
				// returned as the method's result rather than thrown.
				scope.Complete();

				return refusal;
			}
		}

		/// <summary>
		/// Decides whether an Alarm Plugin may be hard-deleted: protected (Ids 1-4 / <see cref="Alarm.IsDefault"/>) > missing (-> NotFound) >
		/// not soft-deleted (-> NotDeleted) > in use (Monitor View referrers) > deletable (null).
		/// </summary>
		public static HardDeleteRefusal HardDeleteRefusalFor(int id, Alarm alarm, bool usedByMonitorViews)
		{
			// Example traces: id 3 with no row gives Protected with a null Name, because
			// protection is checked before existence. Id 12 with IsDefault true is also Protected.
			// Id 12 that exists and is not soft-deleted gives NotDeleted, even if monitor views
			// use it. Id 12 soft-deleted and referenced gives InUse, and id 12 soft-deleted and
			// unreferenced gives null.
			if ((id >= 1
					&& id <= 4)
				|| alarm?.IsDefault == true)
			{
				return new HardDeleteRefusal
				{
					Id = id,
					Name = alarm?.Name,
					Reason = "Protected"
				};
			}

			// Reached only for ids outside 1 to 4 whose plugin is not marked default; the
			// null-conditional IsDefault check before this already copes with a null alarm.
			if (alarm == null)
			{
				return new HardDeleteRefusal
				{
					Id = id,
					Reason = "NotFound"
				};
			}

			if (alarm.IsDeleted == false)
			{
				return new HardDeleteRefusal
				{
					Id = id,
					Name = alarm.Name,
					Reason = "NotDeleted"
				};
			}

			if (usedByMonitorViews)
			{
				return new HardDeleteRefusal
				{
					Id = id,
					Name = alarm.Name,
					Reason = "InUse"
				};
			}

			// Null means every check passed and HardDelete may remove the row.
			return null;
		}

		/// <summary>
		/// Restores the specified alarm.
		/// 
		/// The read and the update run under one transaction scope.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Alarm.</returns>
		public Alarm Restore(int alarmId, Guid correlationId)
		{
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// Loads the full model rather than the light one, because the entity is written
				// back whole through Update.
				var entity = GetById(alarmId, false);

				if (entity == null)
				{
					return null;
				}

				entity.IsDeleted = false;

				var updated = _alarmContext.Update(entity, GetGuid(correlationId));

				// The scope is completed only after Update returns; an exception from the read or
				// the update leaves it uncompleted, so the transaction is not committed.
				scope.Complete();

				return updated;
			}
		}

		/// <summary>
		/// Compare-and-swap settings write: writes <paramref name="newSettings"/> only when
		/// the current <see cref="Alarm.Settings"/> equal <paramref name="expectedSettings"/> (the same bytes
		/// clients loaded). Returns false when the row is missing or the settings changed in the meantime, so
		/// callers can report a conflict instead of silently overwriting the other writer's change.
		///
		/// The read and the write run under one transaction scope.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="expectedSettings">The settings the caller loaded.</param>
		/// <param name="newSettings">The new settings.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>True when the swap was applied; otherwise false.</returns>
		public bool UpdateSettingsIfUnchanged(int alarmId, string expectedSettings, string newSettings, Guid correlationId)
		{
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				var alarm = GetById(alarmId, false);

				// The comparison is ordinal, so any difference in case or character counts as a
				// change, and null expected settings match only a stored null. Example: the caller
				// loaded "A", another writer then saved "B", and the caller sends expected "A"; it
				// gets false and nothing is written.
				if (alarm == null || !string.Equals(alarm.Settings, expectedSettings, StringComparison.Ordinal))
				{
					// Returning here disposes the scope without Complete; no write has been made,
					// so only the read is abandoned.
					return false;
				}

				alarm.Settings = newSettings;

				_alarmContext.Update(alarm, GetGuid(correlationId));

				scope.Complete();

				return true;
			}
		}

		/// <summary>
		/// Saves the specified alarm.
		/// </summary>
		/// <param name="alarm">The alarm.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>The updated or inserted Alarm.</returns>
		public virtual Alarm Save(Alarm alarm, Guid correlationId)
		{
			// Every save clears IsDefault before choosing between insert and update, so a plugin
			// saved through this method never keeps or gains the default flag. UpdatePlugin does
			// not do this.
			alarm.IsDefault = false;

			if (alarm.AlarmId.HasValue)
			{
				return _alarmContext.Update(alarm, GetGuid(correlationId));
			}

			return _alarmContext.Insert(alarm, correlationId);
		}

		/// <summary>
		/// Updates the alarm plugin.
		/// </summary>
		/// <param name="alarm">The alarm.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Alarm.</returns>
		public Alarm UpdatePlugin(Alarm alarm, Guid correlationId)
		{
			return _alarmContext.UpdatePlugin(alarm, GetGuid(correlationId));
		}

		/// <summary>
		/// Queues an alarm for sending.
		/// </summary>
		/// <param name="alarmId">The alarm id.</param>
		/// <param name="lastException">The exception that caused the failure.</param>
		/// <param name="data">The data associated with the exception.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>A <see cref="QueuedAlarm"/>.</returns>
		public QueuedAlarm QueueAlarm(int alarmId, string lastException, string data, Guid correlationId)
		{
			return _alarmContext.QueueAlarm(alarmId, lastException, data, correlationId);
		}

		/// <summary>
		/// Selects alarm queue.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderBy">The order by.</param>
		/// <returns>Returns a list of Queued Alarms.</returns>
		public List<QueuedAlarm> SelectAlarmQueue(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
		{
			var items = this._alarmContext.SelectAlarmQueue(numberOfItems, page, filter, orderBy);
			// QueuedAlarmDataReader.Describe runs on each returned item before the list is handed
			// back; a null list skips it and is returned as null. SelectAlarmQueueForRetry does
			// not call Describe.
			items?.ForEach(QueuedAlarmDataReader.Describe);
			return items;
		}

		/// <summary>
		/// Selects queued alarms eligible for a delivery retry.
		/// </summary>
		/// <param name="numberOfItems">The maximum number of items to return.</param>
		/// <param name="maxRetries">The retry cap.</param>
		/// <returns>Returns a list of Queued Alarms.</returns>
		public List<QueuedAlarm> SelectAlarmQueueForRetry(int numberOfItems, int maxRetries)
		{
			// Both the item limit and the retry cap are required and are passed straight to the
			// data layer, which decides which rows qualify.
			return this._alarmContext.SelectAlarmQueueForRetry(numberOfItems, maxRetries);
		}

		/// <summary>
		/// Count alarm queue.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns>Number of queued alarms.</returns>
		public int CountAlarmQueue(string filter = "")
		{
			return this._alarmContext.CountAlarmQueue(filter);
		}

		/// <summary>
		/// Updates the notification exceptions in the NotificationQueue.
		/// </summary>
		/// <param name="idsAndExceptions">The ids and exceptions.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void UpdateQueuedAlarms(List<KeyValuePair<int, string>> idsAndExceptions, Guid correlationId)
		{
			// Each pair holds a notification queue id and the exception text to store for it; the
			// list is passed on as given.
			this._alarmContext.UpdateQueuedAlarms(idsAndExceptions, correlationId);
		}

		/// <summary>
		/// Removes the selected queued alarms.
		/// </summary>
		/// <param name="notificationQueueIds">The notification queue ids.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <param name="isAdminAction">The is admin action.</param>
		public void RemoveQueuedAlarms(List<int> notificationQueueIds, Guid correlationId, bool isAdminAction = false)
		{
			// isAdminAction defaults to false and is passed on; this class does not read it.
			this._alarmContext.RemoveQueuedAlarms(notificationQueueIds, correlationId, isAdminAction);
		}

		/// <summary>
		/// Resets the retry counter of the selected queued alarms.
		/// </summary>
		/// <param name="notificationQueueIds">The notification queue ids.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void ResetQueuedAlarmRetries(List<int> notificationQueueIds, Guid correlationId)
		{
			this._alarmContext.ResetQueuedAlarmRetries(notificationQueueIds, correlationId);
		}

		/// <summary>
		/// Resets the retry counter of all queued alarms (admin action).
		/// </summary>
		/// <param name="correlationId">The correlation id.</param>
		public void ResetAllQueuedAlarmRetries(Guid correlationId)
		{
			// Unlike ResetQueuedAlarmRetries, this takes no id list and acts on the whole queue.
			this._alarmContext.ResetAllQueuedAlarmRetries(correlationId);
		}

		/// <summary>
		/// Empty the alarm queue.
		/// </summary>
		/// <param name="correlationId">The correlation id.</param>
		public void PurgeQueuedAlarms(Guid correlationId)
		{
			this._alarmContext.PurgeQueuedAlarms(correlationId);
		}

		/// <summary>
		/// Determines whether [is name available] [the specified name].
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="id">The identifier.</param>
		/// <returns>True if name is available; otherwise, false.</returns>
		public bool IsNameAvailable(string name, int? id = null)
		{
			// The optional id is passed along with the name, and the availability decision is made
			// entirely in the data layer.
			return (this._alarmContext.IsNameAvailable(name, id));
		}

		/// <summary>
		/// Gets all specific options based on pagination and filter for migration.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <param name="onlyNotMigrated">If set to true only monitor view options that is not yet migrated will be returned.</param>
		/// <returns>A <see cref="List{Alarm}"/>.</returns>
		public List<(int MonitorViewAlarmId, Alarm Alarm)> GetAllSpecificOptions(int numberOfItems = -1, int page = -1, int? monitorViewId = null, bool onlyNotMigrated = false)
		{
			// Returns pairs of a MonitorViewAlarmId and its alarm rather than plain alarms; paging
			// defaults to -1 and is passed through unchanged.
			return this._alarmContext.GetAllSpecificOptions(numberOfItems, page, monitorViewId, onlyNotMigrated);
		}

		/// <summary>
		/// Moves an alarm between monitor views and adjusts the alarm plugin.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <param name="newAlarmId">The new alarm identifier.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void MoveAlarmInMonitorView(int alarmId, int monitorViewId, int newAlarmId, Guid correlationId)
		{
			this._alarmContext.MoveAlarmInMonitorView(alarmId, monitorViewId, newAlarmId, correlationId);
		}

		/// <summary>
		/// Marks the migration to new setting model for the specified alarm inside a specific monitorview.
		/// </summary>
		/// <param name="alarmId">The alarm identifier.</param>
		/// <param name="monitorViewId">The monitor view identifier.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void MarkAsMigrated(int alarmId, int monitorViewId, Guid correlationId)
		{
			this._alarmContext.MarkAsMigrated(alarmId, monitorViewId, correlationId);
		}

		/// <summary>
		/// Gets all monitor views grouped by alarm plugin IDs.
		/// </summary>
		/// <param name="alarmPluginIds">The alarm plugin identifiers.</param>
		/// <returns>Dictionary with AlarmId as key and list of MonitorViews as value.</returns>
		public Dictionary<int, List<MonitorView>> GetMonitorViewsByAlarmPluginIds(List<int> alarmPluginIds)
		{
			// HardDelete relies on this dictionary being keyed by plugin id. An id with no
			// referrers is treated as unused there, whether its key is absent or maps to an empty
			// list.
			return this._alarmContext.GetMonitorViewsByAlarmPluginIds(alarmPluginIds);
		}
	}
}
