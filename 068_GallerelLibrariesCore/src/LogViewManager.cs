/*
 * Reads and maintains log views through a LogViews context, offering full and light
 * (connector-free) listings, paging, counts and role-based listings. The first SelectAll or
 * SelectAllLight argument is true in the plain methods and false in the Active ones, which is the
 * only difference between them. Single lookups by id and unpaged role lookups go through the base
 * class cache. Save, Delete and Restore call InvalidateCache afterwards, and Delete and Restore
 * also drop the BPM repository lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;

namespace Gallerel.Libraries.Core;

public class LogViewManager:BaseManager
{
	private readonly LogViews logViewsContext;
	/// <summary>
	/// Public so other code can build or recognise role-lookup keys; it begins with
	/// LogViewManager_, the same prefix InvalidateCache passes.
	/// </summary>
	public const string CacheKeyPrefixByRoles = "LogViewManager_ByRoles_";

	public LogViewManager(string connectionString, string domainUser):base(connectionString, domainUser)
	{
		logViewsContext = new LogViews(connectionString, domainUser);
	}


	/// <summary>
	/// Returns all LogViews and it's connector items.
	/// </summary>
	public List<LogView> GetAll()
	{
		return logViewsContext.SelectAll(true);
	}

	/// <summary>
	/// Returns all LogViews and it's connector items.
	/// </summary>
	public IList<LogView> GetAll(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
	{
		// ToList copies whatever sequence the context returns, so the caller gets a materialised
		// IList.
		return logViewsContext.SelectAll(true, numberOfItems, page, filter, orderBy, tagIds, excludeAdminView).ToList();
	}

	public int CountAll(string filter = "", List<int> tagIds = null, bool excludeAdminView = false)
	{
		return logViewsContext.CountAll(true, filter, tagIds, excludeAdminView);
	}

	/// <summary>
	/// Returns all active LogViews and it's connector items.
	/// </summary>
	public IList<LogView> GetAllActive()
	{
		return logViewsContext.SelectAll(false).ToList();
	}

	/// <summary>
	/// Returns all active LogViews and it's connector items.
	/// </summary>
	public IList<LogView> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
	{
		return logViewsContext.SelectAll(false, numberOfItems, page, filter, orderBy, tagIds, excludeAdminView).ToList();
	}

	/// <summary>
	/// Returns all LogViews "Light" - without any connector items.
	/// </summary>
	public IList<LogView> GetAllLight(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
	{
		return logViewsContext.SelectAllLight(true, numberOfItems, page, filter, orderBy, tagIds, excludeAdminView).ToList();
	}

	public IList<LogView> GetAllLightActive(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
	{
		return logViewsContext.SelectAllLight(false, numberOfItems, page, filter, orderBy, tagIds, excludeAdminView).ToList();
	}

	public IList<LogView> GetAllLightBySearchFields(List<int> searchFieldIds, bool includeDeleted = false)
	{
		return logViewsContext.SelectAllLightBySearchFields(searchFieldIds, includeDeleted).ToList();
	}

	public int CountAllActive(string filter = "", List<int> tagIds = null, bool excludeAdminView = false)
	{
		return logViewsContext.CountAll(false, filter, tagIds, excludeAdminView);
	}

	/// <summary>
	/// Returns a LogView.
	/// </summary>
	/// <param name="logViewId">Integer - id for LogView.</param>
	/// <returns>The Logview or null.</returns>
	[Obsolete("Use GetById")]
	public LogView GetByKey(int logViewId)
	{
		return this.GetById(logViewId);
	}

	public LogView GetById(int logViewId)
	{
		// Cached per id under LogViewManager_{id} with an absolute expiry 15 seconds after the
		// first load, so a change made elsewhere can stay unseen for up to that long; writes
		// through this manager call InvalidateCache.
		return _cache.GetOrAdd(string.Format("LogViewManager_{0}", logViewId),() =>
		{
			return logViewsContext.SelectById(logViewId);
		}, DateTimeOffset.Now.AddSeconds(15));
	}

	public LogView GetByName(string name)
	{
		return logViewsContext.SelectByName(name);
	}

	public List<LogView> GetLogViewsLightByRoles(List<Role> roles)
	{
		List<LogView> retval;
		// A null roles list throws here; an empty one returns an empty list without touching cache
		// or database.
		if (roles.Count > 0)
		{
			// The key lists the unique role ids in the order GetUniqueItemIds yields them; for
			// example, roles 3 and 5 give LogViewManager_ByRoles_3,5.
			var cacheKeyFragment = string.Join(",", roles.GetUniqueItemIds().Select(roleId => roleId.ToString()));

			var cacheKey = $"{CacheKeyPrefixByRoles}{cacheKeyFragment}";

			// No expiry is given here, unlike GetById, so the cache's default applies.
			retval = _cache.GetOrAdd(cacheKey, () =>
			{
				return logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds());
			});
		}
		else
		{
			retval = new List<LogView>();
		}

		return retval;
	}


	public List<LogView> GetLogViewsLightByRoles(List<Role> roles, int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
	{
		List<LogView> retval = new List<LogView>();
		if (roles.Count > 0)
		{
			// Paged role results are never cached, so each call queries the database.
			retval = logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds(), numberOfItems, page, filter, orderBy, tagIds, excludeAdminView);
		}

		return retval.ToList();
	}

	public int CountByRoles(List<Role> roles, string filter = "", List<int> tagIds = null, bool excludeAdminView = false)
	{
		// No roles means no visible views, so 0 is returned without a query.
		if (roles.Count == 0)
		{
			return 0;
		}

		return logViewsContext.CountByRoles(roles.GetUniqueItemIds(), filter, tagIds, excludeAdminView);
	}

	public LogView Save(LogView logView, Guid correlationId)
	{
		LogView result;

		// LogViewId decides the path: a value means that row is updated, no value means a new
		// insert.
		if (logView.LogViewId.HasValue)
		{
			result = logViewsContext.Update(logView, GetGuid(correlationId));
		}
		else
		{
			result = logViewsContext.Insert(logView, GetGuid(correlationId));
		}

		// Runs after either write so that cached lookups by id and by roles do not serve the old
		// view.
		this.InvalidateCache();

		return result;
	}

	public void InvalidateCache()
	{
		this._cache.Invalidate("LogViewManager_");
	}

	public void Delete(LogView logView, Guid correlationId)
	{
		logViewsContext.Delete(logView, GetGuid(correlationId));
		this.InvalidateCache();

		// Only Delete and Restore drop the BPM lists; Save does not.
		this.DropRepositoryLists(RepositoryLists.BPMs);
	}

	public void Restore(LogView logView, Guid correlationId)
	{
		logViewsContext.Restore(logView, GetGuid(correlationId));
		this.InvalidateCache();

		this.DropRepositoryLists(RepositoryLists.BPMs);
	}

	public bool IsNameAvailable(string name)
	{
		// A name counts as available when SelectByName finds no view; whether deleted views or
		// letter case matter depends on that lookup.
		if (logViewsContext.SelectByName(name) == null)
		{
			return true;
		}

		return false;
	}
}
