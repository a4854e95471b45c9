/*
 * Keeps notification state for each resource and monitor view, plus the state a syncer carries
 * across checks. A ResourceInMonitorViews records a resource's change kind, its previous status,
 * the monitor views it appears in, each view's status before the change, and the views already
 * alerted. Callers can add views and mark views alerted over time.
 * GetMonitorViewStatusOldForReplay then builds the old-status map for a later pass.
 * NotificationSyncerGlobalState groups the collections kept between checks, all starting empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.MonitoringServiceCore.Syncers;
 
public class ResourceInMonitorViews
{
  /// <summary>
  /// Old status keyed by monitor view id. Through the list constructor, it only holds ids matching
  /// a view in MonitorViews at construction time.
  /// </summary>
  public Dictionary<int, Gallerel.Libraries.Model.Config.MonitorStatusCode> MonitorViewStatusOld
  {
    get;
    set;
  }
  public HashSet<int> MonitorViewsAlreadyAlerted
  {
    get;
    set;
  }
  public List<Gallerel.Libraries.Model.Config.MonitorView> MonitorViews
  {
    get;
    set;
  }
  public int ResourceId
  {
    get;
    set;
  }
  public Gallerel.Libraries.DAL.Config.Resources.ChangeKind ChangeKind
  {
    get;
    set;
  }
  public Gallerel.Libraries.Model.Config.MonitorStatusCode PreviousStatusCode
  {
    get;
    set;
  }
  /// <summary>
  /// Builds the entry for a resource found in several views, with a status change as the default
  /// change kind.
  /// </summary>
  public ResourceInMonitorViews(Gallerel.Libraries.Model.Config.Resource r, List<Gallerel.Libraries.Model.Config.MonitorView> mvs, Dictionary<int, Gallerel.Libraries.Model.Config.MonitorStatusCode> mvsOld, Gallerel.Libraries.DAL.Config.Resources.ChangeKind changeKind = Gallerel.Libraries.DAL.Config.Resources.ChangeKind.ChangedStatus, IEnumerable<int> monitorViewsAlreadyAlerted = null)
  {
    this.ResourceId = r.ResourceId.Value;
    this.ChangeKind = changeKind;
    this.PreviousStatusCode = r.PreviousStatusCode;
    this.MonitorViews = mvs;
    // Keys in mvsOld that match no view in mvs are dropped. For example, mvsOld {3:a, 7:b} with
    // views 3 and 5 gives {3:a}, so view 5 has no stored old status.
    this.MonitorViewStatusOld = mvsOld.Where<KeyValuePair<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>>((Func<KeyValuePair<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>, bool>) (kvp => mvs.Any<Gallerel.Libraries.Model.Config.MonitorView>((Func<Gallerel.Libraries.Model.Config.MonitorView, bool>) (mv => mv.MonitorViewId == kvp.Key)))).ToDictionary<KeyValuePair<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>, int, Gallerel.Libraries.Model.Config.MonitorStatusCode>((Func<KeyValuePair<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>, int>) (kvp => kvp.Key), (Func<KeyValuePair<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>, Gallerel.Libraries.Model.Config.MonitorStatusCode>) (kvp => kvp.Value));
    // The ids are copied into a new set, so later MarkMonitorViewAlerted calls never change the
    // caller's collection. Repeated ids collapse to one.
    this.MonitorViewsAlreadyAlerted = monitorViewsAlreadyAlerted == null ? new HashSet<int>() : new HashSet<int>(monitorViewsAlreadyAlerted);
  }
  /// <summary>
  /// Single-view form. The view must have a MonitorViewId, because its Value becomes the only key
  /// of the old-status map.
  /// </summary>
  public ResourceInMonitorViews(Gallerel.Libraries.Model.Config.Resource r, Gallerel.Libraries.Model.Config.MonitorView mv, Gallerel.Libraries.Model.Config.MonitorStatusCode mvOld, Gallerel.Libraries.DAL.Config.Resources.ChangeKind changeKind = Gallerel.Libraries.DAL.Config.Resources.ChangeKind.ChangedStatus, IEnumerable<int> monitorViewsAlreadyAlerted = null)
  {
    this.ResourceId = r.ResourceId.Value;
    this.ChangeKind = changeKind;
    this.PreviousStatusCode = r.PreviousStatusCode;
    this.MonitorViews = new List<Gallerel.Libraries.Model.Config.MonitorView>() { mv };
    this.MonitorViewStatusOld = new Dictionary<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>()
    {
      [mv.MonitorViewId.Value] = mvOld
    };
    this.MonitorViewsAlreadyAlerted = monitorViewsAlreadyAlerted == null ? new HashSet<int>() : new HashSet<int>(monitorViewsAlreadyAlerted);
  }
  public void AddMonitorView(Gallerel.Libraries.Model.Config.MonitorView mv, Gallerel.Libraries.Model.Config.MonitorStatusCode mvOld)
  {
    this.MonitorViews.Add(mv);
    // An earlier old status for the same view is kept, while the list above gains a duplicate
    // entry on repeat calls.
    this.MonitorViewStatusOld.TryAdd(mv.MonitorViewId.Value, mvOld);
  }
  /// <summary>
  /// Marking the same id twice has no further effect, because the set ignores the repeat.
  /// </summary>
  public void MarkMonitorViewAlerted(int monitorViewId) => this.MonitorViewsAlreadyAlerted.Add(monitorViewId);
  /// <summary>
  /// Views without an id are skipped, and repeated ids from AddMonitorView count once. Alerted
  /// views take their old status from the caller's map, and the rest take the stored one. A missing
  /// entry becomes (MonitorStatusCode)(-1). For example, views 3 and 5, alerted {5}, stored {3:a,
  /// 5:b} and current {5:c} give {3:a, 5:c}.
  /// </summary>
  public Dictionary<int, Gallerel.Libraries.Model.Config.MonitorStatusCode> GetMonitorViewStatusOldForReplay(Dictionary<int, Gallerel.Libraries.Model.Config.MonitorStatusCode> currentMonitorViewStatusOld) => this.MonitorViews.Where<Gallerel.Libraries.Model.Config.MonitorView>((Func<Gallerel.Libraries.Model.Config.MonitorView, bool>) (mv => mv.MonitorViewId.HasValue)).Select<Gallerel.Libraries.Model.Config.MonitorView, int>((Func<Gallerel.Libraries.Model.Config.MonitorView, int>) (mv => mv.MonitorViewId.Value)).Distinct<int>().ToDictionary<int, int, Gallerel.Libraries.Model.Config.MonitorStatusCode>((Func<int, int>) (monitorViewId => monitorViewId), (Func<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>) (monitorViewId => this.MonitorViewsAlreadyAlerted.Contains(monitorViewId) ? currentMonitorViewStatusOld.GetValueOrDefault<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>(monitorViewId, (Gallerel.Libraries.Model.Config.MonitorStatusCode) (-1)) : this.MonitorViewStatusOld.GetValueOrDefault<int, Gallerel.Libraries.Model.Config.MonitorStatusCode>(monitorViewId, (Gallerel.Libraries.Model.Config.MonitorStatusCode) (-1))));
}

public class NotificationSyncerGlobalState
{
  /// <summary>
  /// Starts at the UTC time the state object is created.
  /// </summary>
  public DateTime LastCheck { get; set; } = DateTime.UtcNow;
  public Dictionary<int, ResourceInMonitorViews> PostponedResources { get; set; } = new Dictionary<int, ResourceInMonitorViews>();
  public Dictionary<int, Gallerel.Libraries.Model.Config.MonitorView> TrackedMonitorViews { get; set; } = new Dictionary<int, Gallerel.Libraries.Model.Config.MonitorView>();
  public Dictionary<int, bool> MonitorViewsInMaintenanceMode { get; set; } = new Dictionary<int, bool>();
  public List<Gallerel.Libraries.Model.Config.AlarmGroup> AlarmGroups { get; set; } = new List<Gallerel.Libraries.Model.Config.AlarmGroup>();
  public HashSet<int> DeferredMonitorViewIds { get; set; } = new HashSet<int>();
  /// <summary>
  /// Each entry is a whole tuple, so the same resource and view with a different detection time is
  /// a separate entry.
  /// </summary>
  public HashSet<(int resourceId, int monitorViewId, DateTime detectedAtUtc)> ChangesSentAheadOfWindow { get; set; } = new HashSet<(int resourceId, int monitorViewId, DateTime detectedAtUtc)>();
  /// <summary>
  /// Two-level map from an outer int key to inner int keys, each holding a DateTime.
  /// </summary>
  public Dictionary<int, Dictionary<int, DateTime>> JudgedChanges { get; set; } = new Dictionary<int, Dictionary<int, DateTime>>();
}
