using System.Diagnostics;
using System.Reflection;
using LazyCache;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using static Gallerel.Libraries.DAL.Config.Resources;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.Service.MonitoringServiceCore.Syncers
{
	public class NotificationSyncer
	{
		private readonly ILogger<NotificationSyncer> _logger;
		private readonly IAppCache _appCache;
		private readonly IEnumerable<IAlarmPluginBase> _alarmsPlugins;
		private readonly AuditManager _auditManager;
		private readonly ResourceManager _resourceManager;
		private readonly ArticleManager _articleManager;
		private readonly AlarmManager _alarmManager;
		private readonly IntegrationManager _integrationManager;
		private readonly CustomMetaDataManager _customMetaDataManager;
		private readonly MonitorViewManager _monitorViewManager;
		private readonly UserNotificationManager _userNotificationManager;
		private readonly SystemParameterManager _systemParameterManager;
		private readonly StylesheetManager _stylesheetManager;
		private readonly RoleManager _roleManager;
		private readonly NotificationSyncerGlobalState _notificationSyncerGlobalState;
		private readonly DistributeAlarmHelper _distributeAlarmHelper;
		private readonly ProductKeyService _productKeyService;

		public NotificationSyncer(ILogger<NotificationSyncer> logger, IAppCache appCache, IEnumerable<IAlarmPluginBase> alarmsPlugins, AuditManager auditManager,
			ResourceManager resourceManager, ArticleManager articleManager, AlarmManager alarmManager,
			IntegrationManager integrationManager, CustomMetaDataManager customMetaDataManager,
			MonitorViewManager monitorViewManager, UserNotificationManager userNotificationManager, SystemParameterManager systemParameterManager,
			StylesheetManager stylesheetManager, RoleManager roleManager, NotificationSyncerGlobalState notificationSyncerGlobalState,
			DistributeAlarmHelper distributeAlarmHelper, ProductKeyService productKeyService)
		{
			this._auditManager = auditManager;
			this._resourceManager = resourceManager;
			this._articleManager = articleManager;
			this._alarmManager = alarmManager;
			this._integrationManager = integrationManager;
			this._customMetaDataManager = customMetaDataManager;
			this._monitorViewManager = monitorViewManager;
			this._userNotificationManager = userNotificationManager;
			this._systemParameterManager = systemParameterManager;
			this._stylesheetManager = stylesheetManager;
			this._roleManager = roleManager;
			this._notificationSyncerGlobalState = notificationSyncerGlobalState;
			this._distributeAlarmHelper = distributeAlarmHelper;
			_logger = logger;
			_appCache = appCache;
			_alarmsPlugins = alarmsPlugins;
			_productKeyService = productKeyService;
		}

		public void Run(LogAuditHelper logAuditHelper, CancellationToken cancellationToken = default)
		{
			// A fresh evaluation of every Monitor View resets all accumulated state; it is rebuilt from this point on.
			foreach (var trackedMonitorView in _notificationSyncerGlobalState.TrackedMonitorViews.Values)
			{
				trackedMonitorView.Resources = null;
				trackedMonitorView.Integrations = null;
				trackedMonitorView.Roles = null;
				trackedMonitorView.Alarms = null;
				trackedMonitorView.StatusCode = null;
			}

			// Alarm distributions postponed by an auto healing and retained from the previous run must not execute with their distribution-time snapshot.
			// Reload their current configuration so configuration changes applied during the healing window are the ones that eventually execute.
			RestoreStoredAlarmSettings(_notificationSyncerGlobalState.AlarmGroups, alarmId => _alarmManager.GetById(alarmId, true));

			var stopwatch = Stopwatch.StartNew();
			_logger.LogDebug("Executing Notify");

			// One instant bounds both changed-resource queries and becomes LastCheck. The next
			// run's window starts exactly where this one ends.
			var currentCheck = DateTime.UtcNow;
			var changedResources = _resourceManager.GetChangedBetweenTimes(_notificationSyncerGlobalState.LastCheck, currentCheck, false);
			var postponedResources = _notificationSyncerGlobalState.PostponedResources.Count > 0
				? _resourceManager.GetByIds(_notificationSyncerGlobalState.PostponedResources.Values.Select(postponed => postponed.ResourceId).ToList())
				: new List<Resource>();
			var monitorViewStatusNow = _monitorViewManager.GetAllActiveStatus();

			var monitorViewStatusNowDict = monitorViewStatusNow
				.ToDictionary(mv => mv.MessageViewId, mv => mv.StatusCode ?? (MonitorStatusCode)(-1));

			// ToDictionary throws on a duplicate Monitor View id, so one latest history per view
			// is expected.
			var monitorViewStatusOld = _monitorViewManager.GetAllLatestStatusHistories(null)
				.ToDictionary(h => h.MonitorViewId);

			var monitorViewStatusOldDict = monitorViewStatusOld
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.StatusCode);

			// One default alarm per plugin GUID. A duplicate GUID throws.
			var defaultAlarms = _alarmManager.GetDefaultPlugins(false)
				.ToDictionary(a => a.Assembly.PluginGUID);

			// Identify which monitor views are affected by non-expired UserNotifications (maintenance windows)
			_notificationSyncerGlobalState.MonitorViewsInMaintenanceMode = _userNotificationManager.GetByMonitorViewIds(null, null, true)
				.SelectMany(a => a.MonitorViews)
				.Where(mv => mv.MonitorViewId.HasValue)
				.Select(mv => mv.MonitorViewId!.Value)
				.Distinct()
				.ToDictionary(mvId => mvId, _ => true);

			var statusCodesChanges = new List<(int MonitorViewId, int ResourceId, DateTime Changed)>();
			var resourceMonitorViewChanges = new List<(int MonitorViewId, int ResourceId, DateTime Changed)>();
			var sentAheadOfWindow = new HashSet<(int MonitorViewId, int ResourceId, DateTime Changed)>();

			// Postponed resources are replayed even when nothing changed, so a healing that
			// finishes in a quiet period is still judged.
			if (changedResources.Count > 0 || _notificationSyncerGlobalState.PostponedResources.Any())
			{
				if (_notificationSyncerGlobalState.PostponedResources.Count > 0)
				{
					// The map is copied and then cleared before the replay. CheckChangedResource
					// returns early for any resource id still in PostponedResources and re-adds
					// the resources whose healing is still pending. Without the clear, every
					// replay would stop on its own entry.
					var postponedResourcesToProcess = new Dictionary<int, ResourceInMonitorViews>(_notificationSyncerGlobalState.PostponedResources);
					_notificationSyncerGlobalState.PostponedResources.Clear();

					// Only resources returned by GetByIds are replayed. An id that is not returned
					// is no longer kept, because the map was cleared above.
					foreach (var resource in postponedResources)
					{
						var resourceId = resource.ResourceId!.Value;
						var postponedInMonitorView = postponedResourcesToProcess[resourceId];

						// The previous status captured when the resource was postponed replaces
						// the stored one. The replay then compares against the status from before
						// the healing window.
						resource.PreviousStatusCode = postponedInMonitorView.PreviousStatusCode;

						var monitorViewStatusOldForReplay = postponedInMonitorView.GetMonitorViewStatusOldForReplay(monitorViewStatusOldDict);

						// Only this resource is mapped, to the Monitor Views recorded at
						// postponement. Passing true as hasExplicitMonitorViews makes
						// ResolveMonitorViewIdsForChangedResource use exactly these views.
						var monitorViewsForResource = new Dictionary<int, List<int>> { [resourceId] = postponedInMonitorView.MonitorViews.Select(mv => mv.MonitorViewId!.Value).ToList() };

						var (judgedMonitorViewIds, alertedMonitorViewIds) = CheckChangedResource(
							resource,
							postponedInMonitorView.ChangeKind,
							monitorViewStatusOldForReplay,
							monitorViewStatusNowDict,
							defaultAlarms,
							monitorViewsForResource,
							true,
							null,
							postponedInMonitorView.MonitorViewsAlreadyAlerted);

						// Judged views are recorded so the next run knows these changes were
						// judged.
						resourceMonitorViewChanges.AddRange(judgedMonitorViewIds.Select(monitorViewId => (monitorViewId, resourceId, resource.Changed)));

						foreach (var monitorViewId in alertedMonitorViewIds)
						{
							// Changes that alerted on replay are remembered by Monitor View,
							// resource and Changed time. The same change is then not judged again
							// if it shows up in a later changed-resource query.
							sentAheadOfWindow.Add((monitorViewId, resourceId, resource.Changed));
						}
					}
				}

				// This runs after the replay, which has re-filled PostponedResources. A new change
				// for a resource still awaiting its healing therefore returns without judging.
				statusCodesChanges.AddRange(CheckChangedResources(changedResources, monitorViewStatusOldDict, monitorViewStatusNowDict, defaultAlarms));
			}

			// Evaluate every Monitor View, not only the ones a resource change pointed at, so alarms whose trigger flips without any resource
			// changing are still picked up. The status-code guard ensures a Monitor View is only processed when its evaluated state differs from the state
			// already recorded (or needs a status set for the first time).
			var monitorViewStatusChanges = monitorViewStatusNow
				.Where(mvs =>
					!_notificationSyncerGlobalState.MonitorViewsInMaintenanceMode.ContainsKey(mvs.MessageViewId) &&
					((mvs.StatusCode == null && monitorViewStatusOldDict.ContainsKey(mvs.MessageViewId) && monitorViewStatusOldDict[mvs.MessageViewId] != (MonitorStatusCode)(-1)) ||
					 (mvs.StatusCode != null && (!monitorViewStatusOldDict.ContainsKey(mvs.MessageViewId) || monitorViewStatusOldDict[mvs.MessageViewId] != mvs.StatusCode.Value))))
				.ToDictionary(mvs => mvs.MessageViewId, mvs => mvs.StatusCode ?? (MonitorStatusCode)(-1));

			var deferredMonitorViewIds = new HashSet<int>();

			if (monitorViewStatusChanges.Any())
			{
				var resourceMonitorViews = _resourceManager.GetAllIdsByMonitorViews(monitorViewStatusChanges.Keys.ToList(), null, true);
				var monitorViewChangedResources = _resourceManager.GetChangedBetweenTimes(_notificationSyncerGlobalState.LastCheck, currentCheck, true);
				var monitorViewIdsToSkipStatusHistory = new HashSet<int>();

				foreach (var monitorViewStatus in monitorViewStatusChanges)
				{
					// A Monitor View already part of a pending alarm distribution is handled by that distribution.
					if (_notificationSyncerGlobalState.AlarmGroups.Any(a => a.MonitorViews.Any(i => i.MonitorViewId!.Value == monitorViewStatus.Key)))
					{
						continue;
					}

					var monitorView = GetOrMakeMonitorView(monitorViewStatus.Key);
					var monitorViewId = monitorView.MonitorViewId!.Value;

					// The ??= keeps values already set in this run, for example the current status
					// set by CheckChangedResource.
					monitorView.Alarms ??= _alarmManager.GetAllByMonitorView(monitorViewId).ToList();
					monitorView.StatusCode ??= monitorViewStatus.Value;

					if (monitorView.Alarms.Count != 0)
						// There must be at least one Alarm to alert
					{
						var skippedOnlyAutoHealingResources = false;
						var newAlertedResources = new List<Resource>();

						if (resourceMonitorViews.TryGetValue(monitorViewId, out var allResourcesInMonitorView))
						{
							foreach (var changedResource in monitorViewChangedResources)
							{
								// A change that names its own Monitor View counts only for that
								// view. Otherwise membership decides.
								var belongsToMonitorView = changedResource.ChangedMonitorViewId.HasValue
									? changedResource.ChangedMonitorViewId.Value == monitorViewId
									: allResourcesInMonitorView.Any(r => r.ResourceId == changedResource.ResourceId);

								if (belongsToMonitorView)
								{
									// A postponed change alerts nothing now. When nothing else
									// alerts, it keeps the status history from updating, so the
									// transition is looked at again.
									if (ShouldPostponeForAutoHealing(changedResource))
									{
										skippedOnlyAutoHealingResources = true;
									}
									else
									{
										newAlertedResources.Add(changedResource);
									}
								}
							}
						}

						EnsureMonitorViewAlarmDataLoaded(monitorView);

						var culpritResources = new List<Resource>();

						// A view with no recorded history has no culprits.
						if (monitorViewStatusOld.TryGetValue(monitorViewId, out var statusHistory))
						{
							foreach (var culprit in SelectTransitionCulprits(monitorView.Resources, statusHistory.StatusCode, statusHistory.DateTime, monitorViewStatus.Value, _notificationSyncerGlobalState.JudgedChanges.GetValueOrDefault(monitorViewId)))
							{
								// A culprit still awaiting an auto healing is judged once the healing has executed.
								if (ShouldPostponeForAutoHealing(culprit) || IsPostponedForMonitorView(culprit.ResourceId!.Value, monitorViewId))
								{
									skippedOnlyAutoHealingResources = true;
									continue;
								}

								// A culprit already taken from this run's changes is not added
								// twice.
								if (!newAlertedResources.Any(r => r.ResourceId == culprit.ResourceId))
								{
									culpritResources.Add(culprit);
								}
							}
						}

						// The first run that finds culprits defers the transition and carries the
						// id into DeferredMonitorViewIds. The next run then processes it, so a
						// transition waits at most one run. A deferred view also gets no status
						// history, so the next run sees the same transition again.
						var defer = ShouldDeferMonitorViewTransition(culpritResources.Count > 0, _notificationSyncerGlobalState.DeferredMonitorViewIds.Contains(monitorViewId));

						if (defer)
						{
							deferredMonitorViewIds.Add(monitorViewId);
						}
						else
						{
							// When the worst expected status of the members already equals the
							// view's current status, the culprits' changes are also marked as sent
							// ahead of the window.
							var stateReplayed = GetMembersState(monitorView.Resources) == monitorViewStatus.Value;

							foreach (var culprit in culpritResources)
							{
								// Clearing the custom metadata makes
								// AddChangedResourceToAlarmGroup load it again for this culprit.
								culprit.CustomMetaDatas = null;
								newAlertedResources.Add(culprit);

								if (stateReplayed)
								{
									sentAheadOfWindow.Add((monitorViewId, culprit.ResourceId!.Value, culprit.Changed));
								}
							}

							foreach (var changedResource in newAlertedResources)
							{
								AddAlarmGroups(changedResource, monitorView, monitorView.Alarms);
							}
						}

						var addedChangedResource = !defer && newAlertedResources.Count > 0;

						// The warning is raised only when history is written and nothing alerted.
						if (ShouldSkipMonitorViewStatusHistoryUpdate(skippedOnlyAutoHealingResources, addedChangedResource, defer))
						{
							monitorViewIdsToSkipStatusHistory.Add(monitorViewId);
						}
						else if (!addedChangedResource)
						{
							// The Monitor View's evaluated trigger state changed since the last run but no changed resource could be
							// identified as the cause. Surface that explicitly instead of leaving the state change unexplained.
							var message = $"Monitor view with id {monitorViewId} changed state from {GetMonitorStatusCodeOrDefault(monitorViewStatusOldDict, monitorViewId)} to {monitorViewStatus.Value}, but no resource could be identified as the cause, so no alarm was sent for it.";
							_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Warning));
							_logger.LogWarning(message);
						}
					}
				}

				// History is written for every changed view outside the skip set. This includes
				// views left to a pending distribution and views without alarms.
				var monitorViewsToAddHistoryTo = monitorViewStatusChanges
					.Where(i => !monitorViewIdsToSkipStatusHistory.Contains(i.Key))
					.Select(i => new KeyValuePair<int, MonitorStatusCode>(i.Key, i.Value))
					.ToList();

				if (monitorViewsToAddHistoryTo.Count > 0)
				{
					_monitorViewManager.AddStatusHistory(monitorViewsToAddHistoryTo);
				}
			}

			var alertedAlarmGroups = new List<AlarmGroup>();

			if (_notificationSyncerGlobalState.AlarmGroups.Count > 0)
			{
				// Load Statuscodes on all other monitor views
				var allAffectedMonitorViewIds = _notificationSyncerGlobalState.TrackedMonitorViews.Values.Select(mv => mv.MonitorViewId!.Value).ToList();

				if (allAffectedMonitorViewIds.Count > 0)
				{
					var restOfMonitorViews = _monitorViewManager.GetAllLightByIds(allAffectedMonitorViewIds);

					foreach (var restOfMonitorView in restOfMonitorViews)
					{
						var trackedMonitorView = _notificationSyncerGlobalState.TrackedMonitorViews[restOfMonitorView.MonitorViewId!.Value];

						// Update all Properties in TrackedMonitorView
						trackedMonitorView.Name = restOfMonitorView.Name;
						trackedMonitorView.Description = restOfMonitorView.Description;
						trackedMonitorView.WebSite = restOfMonitorView.WebSite;

						// A status set earlier in this run is kept. Untracked ids fall back to -1.
						trackedMonitorView.StatusCode ??= GetMonitorStatusCodeOrDefault(monitorViewStatusNowDict, restOfMonitorView.MonitorViewId.Value);
					}
				}
				var mvs = _notificationSyncerGlobalState.AlarmGroups
					.SelectMany(alarmGroup => alarmGroup.MonitorViews)
					.Distinct();

				foreach (var monitorView in mvs)
				{
					EnsureMonitorViewAlarmDataLoaded(monitorView);
				}

				alertedAlarmGroups = ExecuteAlarm(_notificationSyncerGlobalState.AlarmGroups, defaultAlarms, logAuditHelper, cancellationToken);
			}

			// Resources still postponed by an auto healing remember the Monitor Views already alerted in this run,
			// so their later replay does not alert those Monitor Views again.
			if (_notificationSyncerGlobalState.PostponedResources.Count > 0 && alertedAlarmGroups.Count > 0)
			{
				MarkAlertedMonitorViewsForPostponedResources(alertedAlarmGroups, _notificationSyncerGlobalState.PostponedResources.Values);
			}

			_notificationSyncerGlobalState.AlarmGroups.Clear();
			_notificationSyncerGlobalState.TrackedMonitorViews.Clear();
			_notificationSyncerGlobalState.DeferredMonitorViewIds = deferredMonitorViewIds;
			// Only changes stamped later than currentCheck are carried into the next run. A change
			// stamped exactly at currentCheck is dropped here.
			_notificationSyncerGlobalState.ChangesSentAheadOfWindow = KeepChangesAheadOfWindow(_notificationSyncerGlobalState.ChangesSentAheadOfWindow.Concat(sentAheadOfWindow), currentCheck);
			// Replay results are enumerated after the new changes. When both hold the same Monitor
			// View and resource, the replayed Changed value is the one kept.
			RecordJudgedChanges(_notificationSyncerGlobalState.JudgedChanges, statusCodesChanges.Concat(resourceMonitorViewChanges));

			_notificationSyncerGlobalState.LastCheck = currentCheck;

			stopwatch.Stop();
			_logger.LogDebug($"Time elapsed in Notify: {stopwatch.Elapsed.TotalMilliseconds} ms");
			stopwatch.Reset();
		}

		/// <summary>
		/// Determines which Monitor Views a changed Resource affects.
		/// </summary>
		/// <remarks>
		/// A <c>Resource Monitor View Snapshot</c> (batch membership replay collapsed into one change with
		/// <c>ChangedMonitorViewId</c> set) must be attributed only to that Monitor View. <c>monitorViews</c> maps each
		/// <c>ResourceId</c> to every Monitor View the Resource belongs to, and is used when ownership is not explicit.
		/// </remarks>
		/// <returns>Judged Monitor View ids paired with the resource id, used to record Monitor View status history.</returns>
		public List<(int MonitorViewId, int ResourceId, DateTime Changed)> CheckChangedResources(List<ChangedResource> changedResources, Dictionary<int, MonitorStatusCode> monitorViewStatusOld, Dictionary<int, MonitorStatusCode> monitorViewStatusNow, Dictionary<Guid, Alarm> defaultAlarms, Dictionary<int, List<int>>? monitorViews = null)
		{
			var judgedMonitorViews = new List<(int MonitorViewId, int ResourceId, DateTime Changed)>();

			if (changedResources.Count == 0)
			{
				return judgedMonitorViews;
			}

			// This is captured before the map is filled in below, so a map looked up here is never
			// treated as explicit ownership.
			var hasExplicitMonitorViews = monitorViews != null;

			// One query for every changed resource with no explicit owner, rather than one query per resource.
			monitorViews ??= GetCurrentMonitorViews(changedResources);

			foreach (var changedResource in changedResources)
			{
				var (judgedMonitorViewIds, _) = CheckChangedResource(changedResource, changedResource.ChangeKind, monitorViewStatusOld, monitorViewStatusNow, defaultAlarms, monitorViews, hasExplicitMonitorViews, changedResource.ChangedMonitorViewId);

				judgedMonitorViews.AddRange(judgedMonitorViewIds.Select(monitorViewId => (monitorViewId, changedResource.ResourceId!.Value, changedResource.Changed)));
			}

			return judgedMonitorViews;
		}

		/// <summary>
		/// The Monitor Views of every changed resource that does not name its own Monitor View, keyed by resource id.
		/// </summary>
		private Dictionary<int, List<int>> GetCurrentMonitorViews(IEnumerable<ChangedResource> changedResources)
		{
			var resourceIds = changedResources
				.Where(changedResource => !changedResource.ChangedMonitorViewId.HasValue && changedResource.ResourceId.HasValue)
				.Select(changedResource => changedResource.ResourceId!.Value)
				.Distinct()
				.ToList();

			if (resourceIds.Count == 0)
			{
				return new Dictionary<int, List<int>>();
			}

			return _monitorViewManager.GetMonitorViewIdsByResources(resourceIds);
		}

		/// <summary>
		/// Truth-table decision for executing an alarm distribution for a single Monitor View.
		/// </summary>
		/// <remarks>
		/// <list type="bullet">
		/// <item>Transition (<paramref name="monitorStatusBefore"/> != <paramref name="monitorStatusNow"/>): distribute every alarm of the Monitor View.</item>
		/// <item>No transition, but the alarm's configuration <see cref="Alarm.AlarmTriggerType"/> is set to "alert <b>ResourceChangeTriggered</b>": notify only with the resource-change-triggered alarms.</item>
		/// <item>No transition, and no alarm is configured to "alert ResourceChangeTriggered": skip the Monitor View; nothing relevant changed.</item>
		/// </list>
		/// </remarks>
		/// <param name="monitorStatusBefore">Monitor View's status when it was last recorded (see <see cref="GetMonitorStatusCodeOrDefault"/>).</param>
		/// <param name="monitorStatusNow">Monitor View's status code at evaluation time (see <see cref="GetMonitorStatusCodeOrDefault"/>).</param>
		/// <param name="triggerOnResource">True when an alarm notifies on any changed resource (alarm configured with "alert ResourceChangeTriggered"). See <see cref="IsAlarmTriggerOnResource"/>.</param>
		/// <returns>
		/// <see cref="AlarmExecutionDecision.Skip"/> when the distribution's alarm trigger cannot fire for the changed resources,
		/// <see cref="AlarmExecutionDecision.All"/> when the Monitor View status is transitioning from <paramref name="monitorStatusBefore"/> to <paramref name="monitorStatusNow"/>,
		/// <see cref="AlarmExecutionDecision.ResourceOnly"/> when the alarm itself is resource-change-triggered and the status is unchanged.
		/// </returns>
		/// <seealso cref="GetMonitorStatusCodeOrDefault"/>
		/// <seealso cref="IsAlarmTriggerOnResource"/>
		public static AlarmExecutionDecision GetAlarmExecutionDecision(MonitorStatusCode monitorStatusBefore, MonitorStatusCode monitorStatusNow, bool triggerOnResource)
		{
			if (monitorStatusNow != monitorStatusBefore)
			{
				// Status transition: distribute with all alarms.
				return AlarmExecutionDecision.All;
			}

			if (!triggerOnResource)
			{
				// Unchanged status and the alarm's configuration is not triggered by any resource change: nothing for it to notify on.
				return AlarmExecutionDecision.Skip;
			}

			// Unchanged status but the alarm's configuration is resource-change-triggered.
			return AlarmExecutionDecision.ResourceOnly;
		}

		/// <summary>
		/// A Monitor View's status history is skipped while one of its changed Resources is still
		/// postponed by an auto healing, or while its transition is deferred.
		/// </summary>
		public static bool ShouldSkipMonitorViewStatusHistoryUpdate(bool skippedOnlyAutoHealingResources, bool addedChangedResource, bool deferred = false)
		{
			// Skipped together with added returns false, because an alert went out and history is
			// recorded. Skipped without added returns true.
			return deferred || (skippedOnlyAutoHealingResources && !addedChangedResource);
		}

		/// <summary>
		/// The resources that caused a Monitor View status transition - empty when the recorded and current
		/// states are equal or unknown.
		/// </summary>
		/// <remarks>
		/// A worsening transition is caused by members whose expected status is worse than the recorded state.
		/// <para>An improving transition is caused by members that changed after the recorded state and recovered.
		/// A change judged earlier for the Monitor View is not judged again.</para>
		/// </remarks>
		public static List<Resource> SelectTransitionCulprits(IEnumerable<Resource> members, MonitorStatusCode recordedStatus, DateTime recordedAt, MonitorStatusCode currentStatus, IReadOnlyDictionary<int, DateTime>? changesJudgedEarlier = null)
		{
			// Unknown states (-1) on either side, or equal states, give no culprits.
			if (members == null
			    || recordedStatus == currentStatus
			    || recordedStatus == (MonitorStatusCode)(-1)
			    || currentStatus == (MonitorStatusCode)(-1))
			{
				return new List<Resource>();
			}

			// This relies on a higher MonitorStatusCode meaning a worse state. For a record of 1
			// and a current state of 2, members whose expected status is above 1 are culprits.
			if (currentStatus > recordedStatus)
			{
				return members.Where(r => r.ExpectedStatusCode > recordedStatus).ToList();
			}

			// Members that changed after the recorded state and whose previous status was worse than their expected status.
			return members
				.Where(r => r.Changed > recordedAt && r.PreviousStatusCode > r.ExpectedStatusCode)
				.Where(r => changesJudgedEarlier == null || !changesJudgedEarlier.TryGetValue(r.ResourceId!.Value, out var judgedEarlier) || judgedEarlier != r.Changed)
				.ToList();
		}

		/// <summary>
		/// The Monitor Views a changed resource should be judged for - its currently recorded status is unchanged.
		/// </summary>
		public static List<int> SelectMonitorViewsJudgedWithoutChange(IEnumerable<int> monitorViewIds, IReadOnlyDictionary<int, MonitorStatusCode> monitorViewStatusOld, IReadOnlyDictionary<int, MonitorStatusCode> monitorViewStatusNow)
		{
			// A status missing on either side counts as -1, so two missing statuses compare equal
			// and the view is returned.
			return monitorViewIds
				.Where(monitorViewId => monitorViewStatusOld.GetValueOrDefault(monitorViewId, (MonitorStatusCode)(-1)) == monitorViewStatusNow.GetValueOrDefault(monitorViewId, (MonitorStatusCode)(-1)))
				.ToList();
		}

		/// <summary>
		/// Records, per Monitor View, the resource changes judged in the current run so the next run can tell which changes were already judged.
		/// Only the latest judged change per resource and Monitor View is kept.
		/// </summary>
		public static void RecordJudgedChanges(Dictionary<int, Dictionary<int, DateTime>> judgedChanges, IEnumerable<(int MonitorViewId, int ResourceId, DateTime Changed)> judgedThisRun)
		{
			foreach (var (monitorViewId, resourceId, changed) in judgedThisRun)
			{
				if (!judgedChanges.TryGetValue(monitorViewId, out var changesJudgedEarlier))
				{
					changesJudgedEarlier = new Dictionary<int, DateTime>();
					judgedChanges[monitorViewId] = changesJudgedEarlier;
				}

				changesJudgedEarlier[resourceId] = changed;
			}
		}

		/// <summary>
		/// The worst Resource Expected Status among the Monitor View's members - the state the Monitor View settles at once every member healing has been replayed.
		/// </summary>
		public static MonitorStatusCode GetMembersState(IEnumerable<Resource>? members)
		{
			// An empty or null member list gives -1. Otherwise the highest expected status wins.
			return members == null ? (MonitorStatusCode)(-1) : members.Select(member => member.ExpectedStatusCode).DefaultIfEmpty((MonitorStatusCode)(-1)).Max();
		}

		/// <summary>
		/// A transition with culprits is judged in a later run, not now, unless it was already deferred in the last run.
		/// </summary>
		public static bool ShouldDeferMonitorViewTransition(bool hasCulpritsOutsideWindow, bool wasDeferredLastRun)
		{
			// Culprits with no earlier deferral return true. A deferral last run returns false
			// whether or not there are culprits.
			return hasCulpritsOutsideWindow && !wasDeferredLastRun;
		}

		/// <summary>
		/// Whether a changed resource was already judged against its Monitor View ahead of the window.
		/// </summary>
		public static bool IsSentAheadOfWindow(ISet<(int MonitorViewId, int ResourceId, DateTime Changed)> changesSentAheadOfWindow, int monitorViewId, Resource resource)
		{
			return changesSentAheadOfWindow.Contains((monitorViewId, resource.ResourceId!.Value, resource.Changed));
		}

		/// <summary>
		/// Changes judged ahead of the window persist until the window has fully passed them, so a change that is still inside the next window is not judged twice.
		/// </summary>
		public static HashSet<(int MonitorViewId, int ResourceId, DateTime Changed)> KeepChangesAheadOfWindow(IEnumerable<(int MonitorViewId, int ResourceId, DateTime Changed)> changesSentAheadOfWindow, DateTime currentCheck)
		{
			// The comparison is strictly after, so a change at the boundary is not kept.
			return changesSentAheadOfWindow.Where(change => change.Changed > currentCheck).ToHashSet();
		}

		/// <summary>
		/// The Monitor Views a single changed resource is judged for, and the ones that raised an alert for it. Every judged Monitor View is recorded for Monitor View status history, whether or not it alerted.
		/// </summary>
		private (List<int> JudgedMonitorViewIds, List<int> AlertedMonitorViewIds) CheckChangedResource(Resource resource, ChangeKind changeKind, Dictionary<int, MonitorStatusCode> monitorViewStatusOld, Dictionary<int, MonitorStatusCode> monitorViewStatusNow, Dictionary<Guid, Alarm> defaultAlarms, Dictionary<int, List<int>> monitorViews, bool hasExplicitMonitorViews = false, int? changedMonitorViewId = null, IEnumerable<int>? monitorViewsAlreadyAlerted = null)
		{
			var resourceId = resource.ResourceId!.Value;
			var judgedMonitorViewIds = new List<int>();
			var alertedMonitorViewIds = new List<int>();

			if (ShouldSkipChangedResourceNotification(resource, changeKind))
			{
				// An auto healed return to the previous status alerts nothing. Views whose status
				// did not move are still reported as judged, so their history is recorded.
				return (SelectMonitorViewsJudgedWithoutChange(ResolveMonitorViewIdsForChangedResource(resourceId, monitorViews, hasExplicitMonitorViews, changedMonitorViewId), monitorViewStatusOld, monitorViewStatusNow), alertedMonitorViewIds);
			}

			if (_notificationSyncerGlobalState.PostponedResources.ContainsKey(resourceId))
				// If already in queue, wait for the queue to complete before alerting
			{
				return (judgedMonitorViewIds, alertedMonitorViewIds);
			}

			var monitorViewIds = ResolveMonitorViewIdsForChangedResource(resourceId, monitorViews, hasExplicitMonitorViews, changedMonitorViewId);

			// A change already judged ahead of the window is still reported as judged, but not judged again.
			var judged = monitorViewIds.Where(monitorViewId => IsSentAheadOfWindow(_notificationSyncerGlobalState.ChangesSentAheadOfWindow, monitorViewId, resource)).ToList();

			var monitorViewObjects = monitorViewIds
				.Where(monitorViewId => !judged.Contains(monitorViewId))
				.Select(GetOrMakeMonitorView)
				.ToList();

			// Every resolved view was already judged ahead of the window. When no view resolves at
			// all, the method goes on with an empty list.
			if (monitorViewObjects.Count == 0 && monitorViewIds.Count > 0)
			{
				return (judged, alertedMonitorViewIds);
			}
			if (ShouldPostponeForAutoHealing(resource))
			{
				// Might be that earlier status code will change later on due to auto healing
				_notificationSyncerGlobalState.PostponedResources[resourceId] = new ResourceInMonitorViews(resource, monitorViewObjects, monitorViewStatusOld, changeKind, monitorViewsAlreadyAlerted);
				return (judged, alertedMonitorViewIds);
			}

			foreach (var monitorView in monitorViewObjects)
			{
				var mvId = monitorView.MonitorViewId!.Value;

				var monitorViewStatusNowValue = GetMonitorStatusCodeOrDefault(monitorViewStatusNow, mvId);

				// Always store the computed/immediately retrieved monitor view status at the time of the change detection.
				var monitorViewStatusBefore = GetMonitorStatusCodeOrDefault(monitorViewStatusOld, mvId);
				monitorView.StatusCode = monitorViewStatusNowValue;

				// A view in maintenance is not judged here. The resource is queued per view and
				// replayed once the maintenance window no longer covers it.
				if (_notificationSyncerGlobalState.MonitorViewsInMaintenanceMode.ContainsKey(mvId))
				{
					if (_notificationSyncerGlobalState.PostponedResources.ContainsKey(resourceId))
					{
						_notificationSyncerGlobalState.PostponedResources[resourceId].AddMonitorView(monitorView, monitorViewStatusBefore);
					}
					else
					{
						_notificationSyncerGlobalState.PostponedResources[resourceId] = new ResourceInMonitorViews(resource, monitorView, monitorViewStatusBefore, changeKind, monitorViewsAlreadyAlerted);
					}
					continue;
				}

				monitorView.Alarms ??= _alarmManager.GetAllByMonitorView(mvId).ToList();

				// Judged now, whether or not it alerts.
				judged.Add(mvId);

				// One resource-change-triggered alarm is enough for an unchanged status to give
				// ResourceOnly instead of Skip.
				var alarmDistributionIncludesChangedResources = monitorView.Alarms.Any(a => IsAlarmTriggerOnResource(a, defaultAlarms));
				var alarmDecision = GetAlarmExecutionDecision(monitorViewStatusBefore, monitorViewStatusNowValue, alarmDistributionIncludesChangedResources);

				if (alarmDecision != AlarmExecutionDecision.Skip)
				{
					var alarmsToExecute = monitorView.Alarms;
					if (alarmDecision == AlarmExecutionDecision.ResourceOnly)
					{
						// Resource-triggered only: notify with the resource-change-triggered alarms.
						alarmsToExecute = monitorView.Alarms.Where(a => IsAlarmTriggerOnResource(a, defaultAlarms)).ToList();
					}

					AddAlarmGroups(resource, monitorView, alarmsToExecute);

					alertedMonitorViewIds.Add(mvId);
				}
			}

			return (judged, alertedMonitorViewIds);
		}

		/// <summary>
		/// Marks, on the supplied postponed resources, the Monitor Views that the given alarm groups alerted on.
		/// </summary>
		public static void MarkAlertedMonitorViewsForPostponedResources(IEnumerable<AlarmGroup> alarmGroups, IEnumerable<ResourceInMonitorViews> postponedResources)
		{
			// Only groups that hold at least one changed resource for a view count as alerting
			// that view.
			var alertedMonitorViewIds = alarmGroups
				.SelectMany(ag => ag.ChangedResourcesByMonitorView
					.Where(kvp => kvp.Value.Count > 0)
					.Select(kvp => kvp.Key))
				.Distinct()
				.ToHashSet();

			if (alertedMonitorViewIds.Count == 0)
			{
				return;
			}

			foreach (var postponedResource in postponedResources)
			{
				foreach (var monitorViewId in postponedResource.MonitorViews
					.Where(mv => mv.MonitorViewId.HasValue)
					.Select(mv => mv.MonitorViewId!.Value)
					.Distinct()
					.Where(alertedMonitorViewIds.Contains))
				{
					postponedResource.MarkMonitorViewAlerted(monitorViewId);
				}
			}
		}

		/// <summary>
		/// Replaces alarm settings captured for a distribution postponed by an auto healing with the alarms' current configuration. Alarms that no longer exist have their distribution dropped.
		/// </summary>
		public static void RestoreStoredAlarmSettings(List<AlarmGroup> retainedAlarmGroups, Func<int, Alarm?> getStoredAlarm)
		{
			// The list is iterated over a copy because groups whose alarm no longer exists are
			// removed during the loop.
			foreach (var alarmGroup in retainedAlarmGroups.ToList())
			{
				var storedAlarm = getStoredAlarm(alarmGroup.Alarm.AlarmId!.Value);
				if (storedAlarm == null)
				{
					retainedAlarmGroups.Remove(alarmGroup);
					continue;
				}

				CopyStoredAlarmSettings(alarmGroup.Alarm, storedAlarm);
			}
		}

		/// <summary>
		/// An auto healed change that brought the Resource back to its previous status is not notified.
		/// </summary>
		public static bool ShouldSkipChangedResourceNotification(Resource resource, ChangeKind changeKind)
		{
			return changeKind.HasFlag(ChangeKind.AutoHealed) && resource.ExpectedStatusCode == resource.PreviousStatusCode;
		}

		/// <summary>
		/// Resolves which Monitor View(s) a changed Resource may be judged against.
		/// </summary>
		/// <remarks>
		/// Priority:
		/// 1. <paramref name="hasExplicitMonitorViews"/> and the Resource present in <paramref name="monitorViews"/> uses its entries,
		///    so batched Status Snapshot Sync is never re-attributed to unrelated Monitor Views.
		/// 2. Otherwise a known <see cref="ChangedResource.ChangedMonitorViewId"/> wins.
		/// 3. Otherwise fall back to resolving through membership.
		/// </remarks>
		public static List<int> ResolveMonitorViewIdsForChangedResource(int resourceId, Dictionary<int, List<int>> monitorViews, bool hasExplicitMonitorViews = false, int? changedMonitorViewId = null)
		{
			if (hasExplicitMonitorViews && monitorViews.TryGetValue(resourceId, out var explicitMonitorViews))
			{
				return explicitMonitorViews;
			}

			if (changedMonitorViewId.HasValue)
			{
				return new List<int> { changedMonitorViewId.Value };
			}

			return monitorViews.TryGetValue(resourceId, out var resolvedMonitorViews) ? resolvedMonitorViews : new List<int>();
		}

		private List<AlarmGroup> ExecuteAlarm(List<AlarmGroup> alarmGroups, Dictionary<Guid, Alarm> defaultAlarms, LogAuditHelper logAuditHelper, CancellationToken cancellationToken)
		{
			var monitorViewIdsWithDistributeAlarm = new List<AlarmGroup>();
			if (alarmGroups.Count > 0)
			{
				var stopwatch = new Stopwatch();
				stopwatch.Start();

				_logger.LogDebug("Executing Alarm");

				var version = Assembly.GetExecutingAssembly();
				var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(version.Location);
				var versionNumber = fileVersion.FileVersion ?? string.Empty;

				// Both values are cached for 15 minutes, so a changed parameter shows up only
				// after that.
				var userName = _appCache.GetOrAdd(SystemParameterKeys.CustomerName, () => _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value, DateTimeOffset.Now.AddMinutes(15));
				var environment = _appCache.GetOrAdd(SystemParameterKeys.EnvironmentName, () => _systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value, DateTimeOffset.Now.AddMinutes(15));

				var productStatus = GetProductStatus();

				_distributeAlarmHelper.SettingsInheritance(alarmGroups, defaultAlarms);

				var affectedResources = alarmGroups
					.SelectMany(a => a.ChangedResourcesByMonitorView.Values.SelectMany(r => r))
					.DistinctBy(r => r.ResourceId!.Value)
					.ToList();

				if (affectedResources.Count > 0)
				{
					// Batch-load related articles so alarm payloads can render article metadata without N+1 queries.
					_articleManager.GetAllRelatedByResources(affectedResources, false, false, false);
				}

				_logger.LogDebug($"AlarmGroups bigger than 0. AlarmGroups.Count: {alarmGroups.Count}");

				// The loop runs over a copy because groups are removed from alarmGroups inside it.
				foreach (var alarmGroup in alarmGroups.ToList())
				{
					cancellationToken.ThrowIfCancellationRequested();

					var deleteCurrentAlarmGroup = false;
					var alertExecuted = false;
					IAlarmPluginBase? alarmPluginStd = _alarmsPlugins.FirstOrDefault(ap => ap.PluginGUID == alarmGroup.Alarm.Assembly.PluginGUID);

					if (alarmPluginStd != null)
					{
						try
						{
							_logger.LogDebug($"Executing Alarm [Id={alarmPluginStd.AlarmPluginId}].");

							var resourceCount = alarmGroup.ChangedResourcesByMonitorView.Values
								.SelectMany(r => r)
								.DistinctBy(r => r.ResourceId)
								.Count();

							_logger.LogDebug($"Number of monitor views '{alarmGroup.MonitorViews.Count}', number of resources '{resourceCount}', Environment '{environment}', Customer '{userName}', Version '{versionNumber}'.");

							var alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(alarmGroup, environment, userName, versionNumber);

							if (alarmObject != null)
							{
								// The whole batch is dropped when none of its Monitor Views has a changed resource.
								if (!alarmObject.MonitorViews.Any(mv => mv.ChangedResources.Any()))
								{
									_logger.LogWarning($"Skipping alarm '{alarmGroup.Alarm.Name}' [AlarmId={alarmGroup.Alarm.AlarmId}, Id={alarmPluginStd.AlarmPluginId}] because no changed resources were identified for the affected monitor views (ids: {string.Join(", ", alarmGroup.MonitorViews.Select(mv => mv.MonitorViewId))}).");
									// A dropped group is removed but not returned as alerted.
									alarmGroups.Remove(alarmGroup);
									continue;
								}

								alarmObject.ProductStatus = productStatus;
								_logger.LogDebug($"Product status: IsTrial: {alarmObject.ProductStatus.IsTrial}");

								var stopwatchAlarm = new Stopwatch();
								stopwatchAlarm.Start();

								// CorrelationId must be set, since casting a null Guid? throws.
								var distributeAlarm = _distributeAlarmHelper.SendAlarm(alarmPluginStd, alarmGroup.Alarm, alarmObject, _distributeAlarmHelper.CreateLightStylesheet(alarmGroup.Alarm.Stylesheet), (Guid)logAuditHelper.CorrelationId!, true, null, cancellationToken);

								// The threshold is 30000 ms, which is 30 seconds, measured around
								// SendAlarm only.
								if (stopwatchAlarm.ElapsedMilliseconds > 30000)
								{
									var auditLog = logAuditHelper.CreateLog("The operation is lengthy (Notifier) (>30 seconds). Plugin: " + alarmPluginStd.Name, LogAuditStatus.Warning, LogAuditLevel.Warning);
									_auditManager.Save(auditLog);
								}

								// Both flags are set before the rethrow, and the catch below does
								// not reset them. A group whose plugin returned an exception is
								// therefore still removed and returned as alerted.
								if (distributeAlarm is { Exception: not null })
								{
									_logger.LogDebug("Failed to execute alarm, added to queue.");

									deleteCurrentAlarmGroup = true;
									alertExecuted = true;
									throw distributeAlarm.Exception;
								}
								else
								{
									_logger.LogDebug("Alarm executed.");
									// Execution is done and this alarm group can be deleted from AlarmGroup.
									deleteCurrentAlarmGroup = true;
									alertExecuted = true;
								}
							}
							else
							{
								// A null alarm object is only logged. The group stays in
								// alarmGroups and is not returned as alerted.
								throw new InvalidDataException("AlarmObject is null...");
							}
						}
						catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
						{
							throw;
						}
						catch (Exception exception)
						{
							// An exception was thrown in the plugin, report it and log it.
							var message = $"Alarm plugin failed to handle distributed alarm. Alarm '{alarmPluginStd.Name}' with id {alarmPluginStd.AlarmPluginId}. Log GUID: {Guid.NewGuid()}";

							// Add log
							_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Error));
							_logger.LogCritical(exception, message);
						}
					}
					else
					{
						var message = $"Alarm plugin failed to handle distributed alarm. Alarm '{alarmGroup.Alarm.Name}' with id {alarmGroup.Alarm.AlarmId}  was not found";

						// Add log
						_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Error));
						_logger.LogCritical(message);

						// A missing plugin removes the group but does not count it as alerted.
						deleteCurrentAlarmGroup = true;
					}

					if (deleteCurrentAlarmGroup)
					{
						alarmGroups.Remove(alarmGroup);
					}

					// If alert was executed add it to the alerted groups returned to the caller
					if (alertExecuted)
					{
						monitorViewIdsWithDistributeAlarm.Add(alarmGroup);
					}
				}
				stopwatch.Stop();
				_logger.LogDebug($"Time elapsed in ExecuteAlarm: {stopwatch.Elapsed.TotalMilliseconds} ms");
				stopwatch.Reset();
			}
			return monitorViewIdsWithDistributeAlarm;
		}

		private ProductStatus GetProductStatus()
		{
			// The product status is cached for 15 minutes under a fixed key shared by every run.
			return _appCache.GetOrAdd("GallerelLicense_MonitoringService_ProductStatus",
				() =>
				{
					var productKeyAes = _productKeyService.GetProductKey();

					return new ProductStatus
					{
						IsTrial = productKeyAes.Type == ProductKeyType.Trial,
						ExpirationDate = productKeyAes.ExpiryDate
					};
				},
				DateTimeOffset.Now.AddMinutes(15));
		}

		private MonitorView GetOrMakeMonitorView(int mvId)
		{
			// Each id has one instance per run, shared by every alarm group. The instances are
			// cleared at the end of Run.
			if (!_notificationSyncerGlobalState.TrackedMonitorViews.ContainsKey(mvId))
			{
				_notificationSyncerGlobalState.TrackedMonitorViews[mvId] = new MonitorView { MonitorViewId = mvId };
			}

			return _notificationSyncerGlobalState.TrackedMonitorViews[mvId];
		}

		/// <summary>
		/// An auto healing that will be executed shortly against a Resource in the resolved status code postpones notification for that Resource.
		/// </summary>
		public static bool ShouldPostponeForAutoHealing(Resource resource)
		{
			// Postponing needs an active, undeleted healing that postpones alerts. It must target
			// the resource's current status and be pending or executing.
			return resource.AutoHealings != null && resource.AutoHealings.Any(ah => ah.IsActive && !ah.IsDeleted && ah.PostponeAlerts && ah.StatusCode == resource.StatusCode && ah.State is AutoHealingState.PENDING or AutoHealingState.Executing);
		}

		/// <summary>
		/// Whether a Resource is postponed for the given Monitor View, with its alert pending until the auto healing has executed.
		/// </summary>
		private bool IsPostponedForMonitorView(int resourceId, int monitorViewId)
		{
			return _notificationSyncerGlobalState.PostponedResources.TryGetValue(resourceId, out var postponed)
				&& postponed.MonitorViews.Any(mv => mv.MonitorViewId == monitorViewId);
		}

		/// <summary>
		/// Resolves a Monitor View status code from <paramref name="mvs"/>, or <paramref name="def"/> (<c>-1</c> = unset) when missing.
		/// </summary>
		/// <remarks>
		/// <c>-1</c> means no status information is available for the Monitor View.
		/// </remarks>
		private MonitorStatusCode GetMonitorStatusCodeOrDefault(Dictionary<int, MonitorStatusCode> mvs, int monitorViewId, MonitorStatusCode def = (MonitorStatusCode)(-1))
		{
			if (mvs.ContainsKey(monitorViewId)) return mvs[monitorViewId];
			return def;
		}

		/// <summary>
		/// An alarm notifies on any changed resource when its configuration is <see cref="AlarmTriggerTypes.ResourceState"/>.
		/// </summary>
		private bool IsAlarmTriggerOnResource(Alarm alarm, Dictionary<Guid, Alarm> defaultAlarms)
		{
			// Overriding and default alarms use their own trigger type. Other alarms take the
			// trigger type of the default alarm for the same plugin, and false when there is none.
			if (alarm.OverrideMonitoringStateOptions || alarm.IsDefault)
			{
				return alarm.AlarmTriggerType == AlarmTriggerTypes.ResourceState;
			}

			return !alarm.OverrideMonitoringStateOptions && defaultAlarms.ContainsKey(alarm.Assembly.PluginGUID) && defaultAlarms[alarm.Assembly.PluginGUID].AlarmTriggerType == AlarmTriggerTypes.ResourceState;
		}

		private void EnsureMonitorViewAlarmDataLoaded(MonitorView monitorView)
		{
			int monitorViewId = monitorView.MonitorViewId!.Value;

			// Each part is loaded once per instance. Run resets the parts at its start.
			monitorView.Resources ??= _resourceManager.GetAllByMessageViewId(monitorViewId);

			monitorView.Integrations ??= LoadActiveIntegrationsWithCustomMetaData(monitorViewId);

			monitorView.Roles ??= _roleManager.GetAllActiveByMessageViewId(monitorViewId).ToList();
		}

		private List<Integration> LoadActiveIntegrationsWithCustomMetaData(int monitorViewId)
		{
			var integrations = _integrationManager.GetAllActiveByMessageViewId(monitorViewId).ToList();
			foreach (var integration in integrations)
			{
				integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId!.Value);
			}
			return integrations;
		}

		private void AddAlarmGroups(Resource resource, MonitorView mv, List<Alarm> alarmsToExecute)
		{
			foreach (var alarm in alarmsToExecute)
			{
				// There is one group per AlarmId, and it collects every Monitor View that alarm
				// covers.
				var alarmGroup = _notificationSyncerGlobalState.AlarmGroups.FirstOrDefault(ag => ag.Alarm.AlarmId == alarm.AlarmId);

				if (alarmGroup == null)
				{
					alarmGroup = new AlarmGroup { Alarm = alarm };
					// The Alarm instance from the Monitor View graph may be distinct from the stored one,
					// so the alarm's current stored configuration is applied first.
					CopyStoredAlarmSettings(alarmGroup.Alarm, _alarmManager.GetById(alarm.AlarmId!.Value, true));
					_notificationSyncerGlobalState.AlarmGroups.Add(alarmGroup);
				}

				if (!alarmGroup.MonitorViews.Any(amv => amv.MonitorViewId == mv.MonitorViewId))
				{
					EnsureMonitorViewAlarmDataLoaded(mv);
					alarmGroup.MonitorViews.Add(mv);
				}

				if (mv.MonitorViewId.HasValue)
				{
					if (!alarmGroup.ChangedResourcesByMonitorView.ContainsKey(mv.MonitorViewId.Value))
					{
						alarmGroup.ChangedResourcesByMonitorView[mv.MonitorViewId.Value] = new List<Resource>();
					}
				}

				AddChangedResourceToAlarmGroup(alarmGroup, mv, resource);
			}
		}

		private static void CopyStoredAlarmSettings(Alarm alarm, Alarm storedAlarm)
		{
			alarm.Settings = storedAlarm.Settings;

			// The stylesheet is replaced only when the alarm uses one and a stored one exists.
			// Otherwise the current one stays.
			if (alarm.UsingStylesheet && storedAlarm.Stylesheet != null)
			{
				alarm.Stylesheet = storedAlarm.Stylesheet;
			}
		}

		private void AddChangedResourceToAlarmGroup(AlarmGroup alarmGroup, MonitorView mv, Resource? resource)
		{
			if (resource == null || !mv.MonitorViewId.HasValue)
			{
				return;
			}

			if (resource.CustomMetaDatas == null)
			{
				resource.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByResourceId(resource.ResourceId!.Value);
			}

			if (!alarmGroup.ChangedResourcesByMonitorView.ContainsKey(mv.MonitorViewId.Value))
			{
				alarmGroup.ChangedResourcesByMonitorView[mv.MonitorViewId.Value] = new List<Resource>();
			}

			var resourcesInMonitorView = alarmGroup.ChangedResourcesByMonitorView[mv.MonitorViewId.Value];

			// The first instance added for a resource id is kept. Later instances with the same id
			// are ignored.
			if (!resourcesInMonitorView.Any(ar => ar.ResourceId == resource.ResourceId))
			{
				resourcesInMonitorView.Add(resource);
			}
		}

		public enum AlarmExecutionDecision
		{
			Skip,
			All,
			ResourceOnly
		}
	}
}
