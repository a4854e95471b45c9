/*
 * Holds notification state that outlives a single sync cycle. Per resource, it records which
 * monitor views a status change touched, each view's earlier status, and which views have already
 * alerted. ResourceInMonitorViews is built for one or several views and grows through
 * AddMonitorView and MarkMonitorViewAlerted. GetMonitorViewStatusOldForReplay turns a record into
 * the old-status map used when a postponed mail is replayed. NotificationSyncerGlobalState
 * collects these records by resource id, together with tracked views, maintenance flags, alarm
 * groups and transition-judging bookkeeping.
 */
using static Gallerel.Libraries.DAL.Config.Resources;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.MonitoringServiceCore.Syncers
{
	public class ResourceInMonitorViews
	{
		public Dictionary<int, MonitorStatusCode> MonitorViewStatusOld { get; set; }
		public HashSet<int> MonitorViewsAlreadyAlerted { get; set; }
		public List<MonitorView> MonitorViews { get; set; }
		public int ResourceId { get; set; }
		public ChangeKind ChangeKind { get; set; }
		public MonitorStatusCode PreviousStatusCode { get; set; }

		public ResourceInMonitorViews(Resource r, List<MonitorView> mvs, Dictionary<int, MonitorStatusCode> mvsOld, ChangeKind changeKind = ChangeKind.changed, IEnumerable<int> monitorViewsAlreadyAlerted = null)
		{
			ResourceId = r.ResourceId.Value;
			ChangeKind = changeKind;
			PreviousStatusCode = r.PreviousStatusCode;

			MonitorViews = mvs;
			// Keeps only the old statuses of views present in mvs, so a view not in the list
			// cannot bring a stale status into a replay.
			MonitorViewStatusOld = mvsOld
				.Where(kvp => mvs.Any(mv => mv.MonitorViewId == kvp.Key))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			// Copied into a new set, so later marks never change the caller's collection.
			MonitorViewsAlreadyAlerted = monitorViewsAlreadyAlerted == null ? new HashSet<int>() : new HashSet<int>(monitorViewsAlreadyAlerted);
		}

		public ResourceInMonitorViews(Resource r, MonitorView mv, MonitorStatusCode mvOld, ChangeKind changeKind = ChangeKind.changed, IEnumerable<int> monitorViewsAlreadyAlerted = null)
		{
			ResourceId = r.ResourceId.Value;
			ChangeKind = changeKind;
			PreviousStatusCode = r.PreviousStatusCode;

			MonitorViews = new List<MonitorView> { mv };
			MonitorViewStatusOld = new Dictionary<int, MonitorStatusCode> { { mv.MonitorViewId.Value, mvOld } };
			MonitorViewsAlreadyAlerted = monitorViewsAlreadyAlerted == null ? new HashSet<int>() : new HashSet<int>(monitorViewsAlreadyAlerted);
		}

		public void AddMonitorView(MonitorView mv, MonitorStatusCode mvOld)
		{
			MonitorViews.Add(mv);
			// An earlier old status for the same view is kept, while the list gains
			// a second entry. The replay copes with this through Distinct.
			MonitorViewStatusOld.TryAdd(mv.MonitorViewId.Value, mvOld);
		}

		public void MarkMonitorViewAlerted(int monitorViewId)
		{
			MonitorViewsAlreadyAlerted.Add(monitorViewId);
		}

		/// <summary>
		/// Build per-MV statusOld for the replay mail.
		/// Alerted MVs replay their CURRENT status as old (filter always matches, no transition shown).
		/// UnAlerted MVs use its first-detection statusOld.
		/// </summary>
		public Dictionary<int, MonitorStatusCode> GetMonitorViewStatusOldForReplay(Dictionary<int, MonitorStatusCode> currentMonitorViewStatusOld)
		{
			// Example: view 7 is alerted and the current map holds 7→X, so it yields X. View 9 is
			// not alerted, so it yields its stored first-detection value. A view missing from the
			// chosen map yields Unknown, and views without an id are skipped.
			return MonitorViews
				.Where(mv => mv.MonitorViewId.HasValue)
				.Select(mv => mv.MonitorViewId.Value)
				.Distinct()
				.ToDictionary(
					monitorViewId => monitorViewId,
					monitorViewId => MonitorViewsAlreadyAlerted.Contains(monitorViewId)
						? currentMonitorViewStatusOld.GetValueOrDefault(monitorViewId, MonitorStatusCode.NOTHING_TO_MONITOR)
						: MonitorViewStatusOld.GetValueOrDefault(monitorViewId, MonitorStatusCode.NOTHING_TO_MONITOR));
		}
	}

	/// <summary>
	/// Notification state that is kept across sync cycles.
	/// </summary>
	public class NotificationSyncerGlobalState
	{
		/// <summary>
		/// Starts at the time of construction, in UTC.
		/// </summary>
		public DateTime LastCheck { get; set; } = DateTime.UtcNow;
		public Dictionary<int, ResourceInMonitorViews> PostponedResources { get; set; } = new Dictionary<int, ResourceInMonitorViews>();
		public Dictionary<int, MonitorView> TrackedMonitorViews { get; set; } = new Dictionary<int, MonitorView>();
		public Dictionary<int, bool> MonitorViewsInMaintenanceMode { get; set; } = new Dictionary<int, bool>();
		public List<AlarmGroup> AlarmGroups { get; set; } = new List<AlarmGroup>();

		/// <summary>
		/// Monitor view Ids whose processing was deferred.
		/// </summary>
		public HashSet<int> DeferredMonitorViewIds { get; set; } = new HashSet<int>();

		/// <summary>
		/// Pending judges of transitions sent ahead of the send window: (transitionId, monitorViewId, judgeAt).
		/// </summary>
		public HashSet<(int transitionId, int monitorViewId, DateTime judgeAt)> ChangesSentAheadOfWindow { get; set; } = new HashSet<(int, int, DateTime)>();

		/// <summary>
		/// Judge outcomes for transitions. Keyed by monitor view id: transitionId -> judgedAt.
		/// </summary>
		public Dictionary<int, Dictionary<int, DateTime>> JudgedChanges { get; set; } = new Dictionary<int, Dictionary<int, DateTime>>();
	}
}
