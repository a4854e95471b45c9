using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Handle LogView Manager.
	/// </summary>
	public class LogViewManager : BaseManager
	{
		private readonly Gallerel.Libraries.DAL.Config.LogViews logViewsContext;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="domainUser"></param>
		public LogViewManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			this.logViewsContext = new DAL.Config.LogViews(connectionString, domainUser);
		}

		/// <summary>
		/// Get all items.
		/// </summary>
		/// <remarks>Method should only be used by Configuration API on Azure (OnPrem)</remarks>
		/// <returns>Fully populated logViews objects</returns>
		public List<LogView> GetAll()
		{
			// This overload passes only includeDeleted, so deleted views are returned and no
			// paging or filter is applied.
			return this.logViewsContext.SelectAll(includeDeleted: true);
		}

		/// <summary>
		/// Get all items.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <returns>Light class logViews objects</returns>
		public IList<LogView> GetAll(int numberOfItems, int page, string filter = "", string? orderBy = null, List<int>? tagIds = null)
		{
			// Deleted views are included; the page size, page, filter, order and tags are passed
			// straight to the query.
			return this.logViewsContext.SelectAll(includeDeleted: true, numberOfItems, page, filter, orderBy, tagIds).ToList();
		}

		/// <summary>
		/// Count all items.
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="tagIds"></param>
		/// <returns>Count as int</returns>
		public int CountAll(string filter = "", List<int>? tagIds = null)
		{
			return this.logViewsContext.CountAll(includeDeleted: true, filter, tagIds);
		}

		/// <summary>
		/// Get all active items.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <returns>Light class logViews objects</returns>
		public IList<LogView> GetAllActive()
		{
			// Only views that are not deleted are returned.
			return this.logViewsContext.SelectAll(includeDeleted: false).ToList();
		}

		/// <summary>
		/// Get all active items.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <returns>Light class logViews objects</returns>
		public IList<LogView> GetAllActive(int numberOfItems, int page, string filter = "", string? orderBy = null, List<int>? tagIds = null)
		{
			return this.logViewsContext.SelectAll(includeDeleted: false, numberOfItems, page, filter, orderBy, tagIds).ToList();
		}


		/// <summary>
		/// Get all items.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <returns>Light class logViews objects</returns>
		public IList<LogView> GetAllLight(int numberOfItems, int page, string filter = "", string? orderBy = null, List<int>? tagIds = null)
		{
			// The first argument, true, includes deleted views, as in GetAll.
			return this.logViewsContext.SelectAllLight(true, numberOfItems, page, filter, orderBy, tagIds).ToList();
		}

		/// <summary>
		/// Get all active items.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <returns>Light class logViews objects</returns>
		public IList<LogView> GetAllLightActive(int numberOfItems, int page, string filter = "", string? orderBy = null, List<int>? tagIds = null)
		{
			return this.logViewsContext.SelectAllLight(false, numberOfItems, page, filter, orderBy, tagIds).ToList();
		}

		/// <summary>
		/// Get all items which has at least one search field that matches the given set of search fields.
		/// </summary>
		/// <param name="searchFieldIds"></param>
		/// <param name="includeDeleted"></param>
		/// <returns></returns>
		public IList<LogView> GetAllLightBySearchFields(List<int> searchFieldIds, bool includeDeleted = false)
		{
			return this.logViewsContext.SelectAllLightBySearchFields(searchFieldIds, includeDeleted).ToList();
		}

		/// <summary>
		/// Count all active items.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns>Count as int</returns>
		public int CountAllActive(string filter = "", List<int>? tagIds = null)
		{
			return this.logViewsContext.CountAll(includeDeleted: false, filter, tagIds);
		}

		/// <summary>
		/// Get item by logViewId.
		/// </summary>
		/// <remarks>Legacy method.</remarks>
		/// <param name="logViewId"></param>		
		/// <returns>Fully populated logViews object</returns>
		[Obsolete("Use GetById")]
		public LogView GetByKey(int logViewId)
		{
			return GetById(logViewId);
		}

		/// <summary>
		/// Get item by logViewId.
		/// </summary>
		/// <param name="logViewId"></param>		
		/// <returns>Fully populated logViews object</returns>
		public LogView GetById(int logViewId)
		{
			// The key starts with "LogViewManager_" so InvalidateCache, which matches on that
			// prefix, also drops it.
			var cacheKey = $"LogViewManager_{logViewId}";
			// Entries live for 15 seconds from creation, so a change made by another process can
			// be missed for up to that long; changes made through this manager clear the cache at
			// once.
			return _cache.GetOrAdd(cacheKey, () =>
			{
				return this.logViewsContext.SelectById(logViewId);
			}, DateTimeOffset.Now.AddSeconds(15));
		}

		/// <summary>
		/// Get item by name.
		/// </summary>
		/// <remarks>Public method</remarks>
		/// <param name="name"></param>		
		/// <returns>Fully populated logViews object</returns>
		public LogView GetByName(string name)
		{
			// This read does not use the cache.
			return this.logViewsContext.SelectByName(name);
		}

		/// <summary>
		///  Get LogViews light class by roles
		/// </summary>
		/// <param name="roles"></param>
		/// <returns></returns>
		public List<LogView> GetLogViewsLightByRoles(List<Role> roles)
		{
			// An empty role list returns a new empty list without touching the cache or the
			// database.
			if (roles.Count > 0)
			{
				// The key is built from the unique role ids, so lists holding the same roles in
				// the same order share one entry. The same roles given in a different order yield
				// a different key.
				var cacheKeyFragment = string.Join(",", roles.GetUniqueItemIds().Select(id => id.ToString()));
				var cacheKey = $"LogViewManager_ByRoles_{cacheKeyFragment}";
				// No expiry is passed here, unlike GetById, so the entry stays until
				// InvalidateCache runs or the cache's default policy removes it.
				return _cache.GetOrAdd(cacheKey, () =>
				{
					return this.logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds());
				});
			}
			return new List<LogView>();
		}

		/// <summary>
		///  Get LogViews light class by roles
		/// </summary>
		/// <param name="roles"></param>
		/// <returns></returns>
		public List<LogView> GetLogViewsLightByRoles(List<Role> roles, int numberOfItems, int page, string filter = "", string? orderBy = null, List<int>? tagIds = null)
		{
			var logViewIds = new List<LogView>();
			// With no roles the query is skipped and an empty list is returned.
			if (roles.Count > 0)
			{
				logViewIds = this.logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds(), numberOfItems, page, filter, orderBy, tagIds);
			}
			return logViewIds.ToList();
		}

		/// <summary>
		/// Count LogViews by roles
		/// </summary>
		/// <param name="roles"></param>
		/// <param name="filter"></param>
		/// <param name="tagIds"></param>
		/// <returns></returns>
		public int CountByRoles(List<Role> roles, string filter = "", List<int>? tagIds = null)
		{
			// No roles means nothing can match, so the count query is skipped.
			if (roles.Count == 0)
			{
				return 0;
			}

			return logViewsContext.CountByRoles(roles.GetUniqueItemIds(), filter, tagIds);
		}

		/// <summary>
		/// Save or Update logView.
		/// </summary>
		/// <param name="logView"></param>
		/// <param name="correlationId">The CorrelationId</param>
		public LogView Save(LogView logView, Guid correlationId)
		{
			LogView savedLogView;
			// A LogViewId marks a stored row, which is updated; without one the view is inserted.
			if (logView.LogViewId != null)
			{
				savedLogView = this.logViewsContext.Update(logView, GetGuid(correlationId));
			}
			else
			{
				savedLogView = this.logViewsContext.Insert(logView, GetGuid(correlationId));
			}

			// The cache is cleared after the write so later reads by id or by roles fetch the
			// saved state.
			InvalidateCache();

			return savedLogView;
		}

		/// <summary>
		/// Invalidates the cache.
		/// </summary>
		public void InvalidateCache()
		{
			// This removes every entry whose key starts with this prefix: single views and role
			// lists alike.
			this._cache.Invalidate("LogViewManager_");
		}

		/// <summary>
		/// Delete or Roll-Back logView.
		/// </summary>
		/// <param name="logView">logView to delete or roll-back.</param>
		/// <param name="correlationId">The CorrelationId</param>
		public void Delete(LogView logView, Guid correlationId)
		{
			// Delete and Restore clear the cache afterwards, so cached single views and role lists
			// do not keep the old state.
			logViewsContext.Delete(logView, GetGuid(correlationId));

			InvalidateCache();
		}

		/// <summary>
		/// Restore LogView
		/// </summary>
		/// <param name="logView"></param>
		/// <param name="correlationId">The CorrelationId</param>
		public void Restore(LogView logView, Guid correlationId)
		{
			logViewsContext.Restore(logView, GetGuid(correlationId));

			InvalidateCache();
		}

		/// <summary>
		/// Is a logView name available for use?
		/// </summary>
		public bool IsNameAvailable(string name)
		{
			// A name counts as taken whenever a view with it is found.
			var logViewFetched = logViewsContext.SelectByName(name);
			if (null == logViewFetched)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
