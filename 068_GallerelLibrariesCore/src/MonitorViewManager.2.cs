using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using LazyCache;

namespace Gallerel.Libraries.Core;

#pragma warning disable IDE0079
#pragma warning disable S1451
#pragma warning disable CA1062 // Null validation

/// <summary>
/// Manager for monitor views, their resources and status history. Single-view reads are cached
/// briefly and every write through this manager clears that cache.
/// </summary>
public class MonitorViewManager : BaseManager
{
    private readonly DAL.Config.MonitorViews _monitorViewsContext;

    #region Constructor

    public MonitorViewManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        this._monitorViewsContext = new DAL.Config.MonitorViews(this._connectionString, this._currentUser);
    }

    #endregion

    public IList<MonitorView> GetAll()
    {
        return this._monitorViewsContext.SelectAll(true).ToList();
    }

    public IList<MonitorView> GetAll(int numberOfItems, int page, string? filter = "", int? statusCode = null, int? integrationId = null, string? orderBy = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.SelectAll(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
    }

    public IList<MonitorView> GetAllActive(int numberOfItems, int page, string? filter = "", int? statusCode = null, int? integrationId = null, string? orderBy = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.SelectAll(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
    }

    public IList<MonitorView> GetAllLight(int numberOfItems, int page, string? filter = "", int? statusCode = null, int? integrationId = null, string? orderBy = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.SelectAllLight(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
    }

    public IList<MonitorView> GetAllLightActive(int numberOfItems, int page, string? filter = "", int? statusCode = null, int? integrationId = null, string? orderBy = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.SelectAllLight(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
    }

    public List<MonitorView> GetAllLightByIds(List<int> monitorViewIds)
    {
        return this._monitorViewsContext.GetAllLightByIds(monitorViewIds).ToList();
    }
    public IList<MonitorView> GetAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, int numberOfItems, int page, string? filter = "", string? orderBy = null)
    {
        return this._monitorViewsContext.SelectAllByMonitorAgentId(monitorAgentId, includeDeleted, numberOfItems, page, filter, orderBy).ToList();
    }

    public int CountAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, string? filter = "")
    {
        return this._monitorViewsContext.CountAllByMonitorAgentId(monitorAgentId, includeDeleted, filter);
    }

    public int CountAll(string? filter = "", int? statusCode = null, int? integrationId = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.CountAll(true, filter, statusCode, integrationId, tagIds);
    }

    public int CountAllActive(string? filter = "", int? statusCode = null, int? integrationId = null, List<int>? tagIds = null)
    {
        return this._monitorViewsContext.CountAll(false, filter, statusCode, integrationId, tagIds);
    }

    public IList<MonitorView> GetAllActive()
    {
        return this._monitorViewsContext.SelectAll(false).ToList();
    }

    [Obsolete("Use GetById")]
    public MonitorView GetByKey(int monitorViewId)
    {
        return this.GetById(monitorViewId);
    }

    public MonitorView GetById(int monitorViewId)
    {
        // Cached per id for 15 seconds, so changes made outside this manager can be stale for up
        // to that long.
        return this._cache.GetOrAdd(
            $"MonitorViewManager_GetById_{monitorViewId}",
            () => this._monitorViewsContext.SelectById(monitorViewId),
            DateTimeOffset.Now.AddSeconds(15));
    }

    public MonitorView GetByName(string name)
    {
        var monitorView = this._monitorViewsContext.SelectByName(name);

        return monitorView;
    }

    public List<MonitorView> GetMonitorViewsLightByRoles(bool includeDeleted, List<Role> roles, int numberOfItems = -1, int page = -1, string? filter = "", List<int>? statusCodes = null, List<int>? integrationIds = null, string? orderBy = null, List<int>? tagIds = null)
    {
        var monitorViews = new List<MonitorView>();

        // With no roles nothing is queried and an empty list is returned.
        if (roles.Count > 0)
        {
            // Role ids are passed de-duplicated through GetUniqueItemIds.
            monitorViews = this._monitorViewsContext.SelectLightByRoles(includeDeleted, roles.GetUniqueItemIds(), numberOfItems, page, filter, statusCodes, integrationIds, orderBy, tagIds).ToList();
        }

        return monitorViews;
    }

    public List<MonitorView> GetMonitorViewsByResource(int resourceId)
    {
        return this._monitorViewsContext.SelectByResource(resourceId).ToList();
    }

    public Dictionary<int, List<int>> GetMonitorViewIdsByResources(List<int> resourceIds)
    {
        return this._monitorViewsContext.SelectMonitorViewIdsByResources(resourceIds);
    }

    public MonitorView Save(MonitorView monitorView, Guid correlationId)
    {
        MonitorView result;

        // A view with a MessageViewId is treated as existing and updated; without one it is
        // inserted.
        if (monitorView.MessageViewId.HasValue)
        {
            result = this._monitorViewsContext.Update(monitorView, GetGuid(correlationId));
        }
        else
        {
            result = this._monitorViewsContext.Insert(monitorView, GetGuid(correlationId));
        }

        // Cleared after the write so that GetById does not keep serving the previous state of the
        // view.
        this.InvalidateCache();

        return result;
    }

    public List<ResourcesInMonitorViews> GetFilteredResourcesByMonitorViewId(int monitorViewId)
    {
        return this._monitorViewsContext.GetFilteredResourcesByMonitorViewId(monitorViewId);
    }

    /// <summary>
    /// Clears every entry whose key uses the MonitorViewManager_ prefix, which covers all GetById
    /// entries.
    /// </summary>
    public void InvalidateCache()
    {
        this._cache.Invalidate("MonitorViewManager_");
    }

    public void Delete(MonitorView monitorView, Guid correlationId)
    {
        this._monitorViewsContext.Delete(monitorView, GetGuid(correlationId));
        this.InvalidateCache();
    }

    public void Restore(MonitorView monitorView, Guid correlationId)
    {
        this._monitorViewsContext.Restore(monitorView, GetGuid(correlationId));
        this.InvalidateCache();
    }

    public int CountByRoles(bool includeDeleted, List<Role> roles, string? filter = null, List<int>? statusCodes = null, List<int>? integrationIds = null, List<int>? tagIds = null)
    {
        // Without roles the caller can see no views, so the count is zero without a database call.
        if (roles.Count == 0)
        {
            return 0;
        }

        return this._monitorViewsContext.CountByRoles(includeDeleted, roles.GetUniqueItemIds(), filter, statusCodes, integrationIds, tagIds);
    }

    /// <summary>
    /// Gets the active Monitor Views grouped by recurrence for auto scanning.
    /// </summary>
    /// <returns>A list of Monitor Views</returns>
    public List<MonitorView> GetMonitorViewsByRecurrence()
    {
        return this._monitorViewsContext.SelectByRecurrence();
    }

    public List<MonitorStatus> GetAllStatus()
    {
        return this._monitorViewsContext.SelectStatusAll(true);
    }

    public List<MonitorStatus> GetAllActiveStatus()
    {
        return this._monitorViewsContext.SelectStatusAll(false);
    }

    public List<MonitorStatus> GetAllStatusByRoles(List<Role> roles)
    {
        var statusInfo = new List<MonitorStatus>();

        if (roles.Count > 0)
        {
            statusInfo = this._monitorViewsContext.SelectStatusByRoles(roles.GetUniqueItemIds());
        }

        return statusInfo;
    }

    /// <summary>
    /// ExcludeResource and DeleteResource clear the cache after the write, so GetById returns the
    /// current resource set.
    /// </summary>
    public void ExcludeResource(int messageViewId, ResourceExcluded resourceExcluded)
    {
        this._monitorViewsContext.ExcludeResource(messageViewId, resourceExcluded);
        this.InvalidateCache();
    }

    public void DeleteResource(int messageViewId, int resourceId)
    {
        this._monitorViewsContext.DeleteResource(messageViewId, resourceId);
        this.InvalidateCache();
    }

    /// <summary>
    /// Gets the Monitor Views that are affected by the given alarm.
    /// </summary>
    /// <param name="alarm">The alarm to check against Monitor Views.</param>
    /// <returns>A list of Monitor Views that are affected by the alarm.</returns>
    public List<MonitorView> GetMonitorViewsLightByAlarm(Alarm alarm)
    {
        return this._monitorViewsContext.SelectLightByAlarm(alarm);
    }

    public List<MonitorView> GetMonitorViewsLightByResource(Resource resource)
    {
        return this._monitorViewsContext.SelectLightByResource(resource);
    }

    public bool IsNameAvailable(string name)
    {
        // A name counts as available only when no view with that name is found.
        return this._monitorViewsContext.SelectByName(name) is null;
    }

    /// <summary>
    /// Gets a list of status history for Monitor Views in a time span.
    /// </summary>
    /// <param name="roleIds">List of role IDs to filter by, can be null to select all</param>
    /// <param name="from">Start date, can be null to select from minDate</param>
    /// <param name="to">End date, can be null to select until today</param>
    /// <param name="monitorViewId">Optional MonitorView ID filter, cannot be used with roleIds</param>
    /// <param name="alwaysIncludePreviousAndNext">If true, always includes the previous and next history item outside the time range</param>
    /// <returns>A list of MonitorViewStatusHistoryInTimeSpan</returns>
    public List<MonitorViewStatusHistoryInTimeSpan> GetStatusHistoriesBetweenTimes(List<int> roleIds, DateTime? from = null, DateTime? to = null, int? monitorViewId = null, bool alwaysIncludePreviousAndNext = false)
    {
        return this._monitorViewsContext.SelectStatusHistoryBetweenTimes(roleIds, from, to, monitorViewId, alwaysIncludePreviousAndNext);
    }

    /// <summary>
    /// Adds new status history entries for monitor views with their current status.
    /// </summary>
    /// <param name="monitorViewsIdsStatuses">List of monitor view IDs and their current status</param>
    public void AddStatusHistory(List<KeyValuePair<int, MonitorStatusCode>> monitorViewsIdsStatuses)
    {
        this._monitorViewsContext.AddStatusHistory(monitorViewsIdsStatuses);
    }

    /// <summary>
    /// Gets the most recent status history for all monitor views.
    /// </summary>
    /// <param name="roleIds">List of role IDs to filter by, can be null or empty to get all</param>
    /// <returns>A list of the latest MonitorViewStatusHistory for quick status overview</returns>
    public List<MonitorViewStatusHistory> GetAllLatestStatusHistories(List<int> roleIds)
    {
        return this._monitorViewsContext.SelectAllLatestHistory(roleIds);
    }

    /// <summary>
    /// Cleans up old status history entries to prevent unlimited growth.
    /// </summary>
    public void CleanupStatusHistory(Guid correlationId)
    {
        this._monitorViewsContext.CleanupStatusHistory(correlationId);
    }
}
