/*
 * Manages directory group records by passing reads, counts, saves, deletes and restores to an
 * ActiveDirectoryGroups data-access object built from the same connection string and user. Two
 * reads are memoised in the shared cache: the unpaged active list for 30 seconds under one fixed
 * key, and lookups by DOMAIN\group name for 15 seconds under one key per name. Every write path
 * here (Save, Delete, and Restore through Save) ends in InvalidateCache. That clears those entries
 * and the role and user manager entries, so cached reads reflect a change as soon as it is written
 * through this class.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Active Directory Group Manager
	/// </summary>
	public class ActiveDirectoryGroupManager : BaseManager
	{
		/// <summary>
		/// Data-access object for the group rows, created once per manager with the same connection
		/// string and user that the base class receives.
		/// </summary>
		private readonly ActiveDirectoryGroups activeDirectoryGroupContext;
		/// <summary>
		/// Fixed cache key for GetAllActive. It begins with the class name and an underscore, so
		/// the prefix passed in InvalidateCache covers it.
		/// </summary>
		private const string cacheKey_AllActive = "ActiveDirectoryGroupManager_GetAllActive";

		/// <summary>
		/// Initializes a new instance of the <see cref="ActiveDirectoryGroupManager"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="currentUser">The current user.</param>
		public ActiveDirectoryGroupManager(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
			this.activeDirectoryGroupContext = new ActiveDirectoryGroups(connectionString, currentUser);
		}

		/// <summary>
		/// Saves the specified active directory group.
		/// </summary>
		/// <param name="activeDirectoryGroup">The active directory group.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>ActiveDirectoryGroup.</returns>
		/// <exception cref="System.ArgumentNullException">activeDirectoryGroup must be set</exception>
		public virtual ActiveDirectoryGroup Save(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
		{
			if (activeDirectoryGroup == null)
			{
				throw new ArgumentNullException("activeDirectoryGroup must be set");
			}

			// A group that already has an id is updated and one without an id is inserted. The
			// object returned by the data layer replaces the argument, so callers should use the
			// return value.
			if (activeDirectoryGroup.ActiveDirectoryGroupId.HasValue)
			{
				activeDirectoryGroup = this.activeDirectoryGroupContext.Update(activeDirectoryGroup, GetGuid(correlationId));
			}
			else
			{
				activeDirectoryGroup = this.activeDirectoryGroupContext.Insert(activeDirectoryGroup, GetGuid(correlationId));
			}

			// Runs after both branches, so the cached active list and any cached full-name lookups
			// are dropped once the row has changed.
			this.InvalidateCache();

			return activeDirectoryGroup;
		}

		/// <summary>
		/// Counts all active.
		/// </summary>
		/// <param name="filter">The filter string.</param>
		/// <returns>Number of items that matches the filter</returns>
		public virtual int CountAllActive(string filter)
		{
			// The leading flag is false in every active variant and true in every all variant of
			// this class; SelectAll(false) is what backs GetAllActive.
			return this.activeDirectoryGroupContext.CountAll(false, filter);
		}

		/// <summary>
		/// Counts all.
		/// </summary>
		/// <param name="filter">The filter string.</param>
		/// <returns>Number of items that matches the filter</returns>
		public virtual int CountAll(string filter)
		{
			return this.activeDirectoryGroupContext.CountAll(true, filter);
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <returns>Returns a list of Active Directory Group objects containing all Active Directory Groups</returns>
		public virtual List<ActiveDirectoryGroup> GetAll()
		{
			return this.activeDirectoryGroupContext.SelectAll(true);
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter string.</param>
		/// <param name="orderBy">The order by.</param>
		/// <returns>Returns a list of Active Directory Group objects containing all Active Directory Groups</returns>
		public virtual List<ActiveDirectoryGroup> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			return this.activeDirectoryGroupContext.SelectAll(true, numberOfItems, page, filter, orderBy);
		}

		/// <summary>
		/// Gets all active, cached.
		/// </summary>
		/// <returns>Returns a list of Active Directory Group objects containing all Active Directory Groups</returns>
		public List<ActiveDirectoryGroup> GetAllActive()
		{
			// Returns the cached list when one is present; otherwise it loads SelectAll(false) and
			// keeps it until 30 seconds after this call, or until InvalidateCache runs.
			return _cache.GetOrAdd(
				cacheKey_AllActive,
				() => this.activeDirectoryGroupContext.SelectAll(false),
				DateTimeOffset.Now.AddSeconds(30));
		}

		/// <summary>
		/// Gets all active.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter string.</param>
		/// <param name="orderBy">The order by.</param>
		/// <returns>Returns a list of Active Directory Group objects containing all Active Directory Groups</returns>
		public List<ActiveDirectoryGroup> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			// The paged variant is never cached, so each call goes to the data layer.
			return this.activeDirectoryGroupContext.SelectAll(false, numberOfItems, page, filter, orderBy);
		}

		/// <summary>
		/// Gets all by role id.
		/// </summary>
		/// <param name="roleId">The role id.</param>
		/// <returns>Returns a list of Active Directory Group objects containing Active Directory Groups</returns>
		public virtual List<ActiveDirectoryGroup> GetAllByRoleId(int roleId)
		{
			return this.activeDirectoryGroupContext.SelectByRoleId(roleId, true);
		}

		/// <summary>
		/// Gets all active by role id.
		/// </summary>
		/// <param name="roleId">The role id.</param>
		/// <returns>Returns a list of Active Directory Group objects containing Active Directory Groups</returns>
		public List<ActiveDirectoryGroup> GetAllActiveByRoleId(int roleId)
		{
			return this.activeDirectoryGroupContext.SelectByRoleId(roleId, false);
		}

		/// <summary>
		/// Deletes the specified active directory group.
		/// </summary>
		/// <param name="activeDirectoryGroup">The active directory group.</param>
		/// <param name="correlationId">The correlation id.</param>
		public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
		{
			this.activeDirectoryGroupContext.Delete(activeDirectoryGroup, GetGuid(correlationId));
			this.InvalidateCache();
		}

		/// <summary>
		/// Restores the specified identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>ActiveDirectoryGroup.</returns>
		/// <exception cref="Exception">Active Directory Group with Id: {id} does not exist.</exception>
		public ActiveDirectoryGroup Restore(int id, Guid correlationId)
		{
			// A missing id throws before anything is written. The loaded group is then un-deleted
			// and passed to Save, which takes the update branch because the row has an id, and
			// which also clears the cache.
			var activeDirectoryGroup = this.GetById(id) ?? throw new Exception($"Active Directory Group with Id: {id} does not exist.");

			activeDirectoryGroup.IsDeleted = false;

			return this.Save(activeDirectoryGroup, GetGuid(correlationId));
		}

		/// <summary>
		/// Deprecated helper (spelled 'Key' not 'Id'). Use <see cref="GetById"/>.
		/// Example: <code>var group = manager.GetByKey(id);</code> -> <code>var group = manager.GetById(id);</code>.
		/// See <see cref="GetById"/> and the ActiveDirectoryGroupManager class for details.
		/// </summary>
		/// <param name="activeDirectoryGroupId">The active directory group identifier.</param>
		/// <returns>ActiveDirectoryGroup.</returns>
		[Obsolete("Use GetById")]
		public ActiveDirectoryGroup GetByKey(int activeDirectoryGroupId)
		{
			return this.GetById(activeDirectoryGroupId);
		}

		/// <summary>
		/// Gets by identifier.
		/// </summary>
		/// <param name="activeDirectoryGroupId">The active directory group identifier.</param>
		/// <returns>ActiveDirectoryGroup.</returns>
		public ActiveDirectoryGroup GetById(int activeDirectoryGroupId)
		{
			return this.activeDirectoryGroupContext.SelectById(activeDirectoryGroupId);
		}

		/// <summary>
		/// Gets by full name.
		/// </summary>
		/// <param name="fullName">The full name.</param>
		/// <returns>ActiveDirectoryGroup.</returns>
		/// <exception cref="ArgumentException">Parameter is not a valid, full name format is: (domain\activeDirectoryGroup)</exception>
		public ActiveDirectoryGroup GetByFullName(string fullName)
		{
			// Only the presence of a backslash is checked. The text before the first backslash is
			// used as the domain, and the text after it, up to any second backslash, is used as
			// the group name.
			if (!fullName.Contains("\\"))
			{
				throw new ArgumentException(
					"Parameter is not a valid, full name format is: (domain\\activeDirectoryGroup)");
			}

			// Example: "CORP\Admins" is cached under
			// ActiveDirectoryGroupManager_GetByFullName_CORP\Admins and loaded as
			// SelectByFullName("Admins", "CORP"). The entry expires 15 seconds after the call that
			// creates it, or earlier when InvalidateCache runs.
			return this._cache.GetOrAdd(
				"ActiveDirectoryGroupManager_GetByFullName_" + fullName,
				() => this.activeDirectoryGroupContext.SelectByFullName(fullName.Split('\\')[1], fullName.Split('\\')[0]),
				DateTimeOffset.Now.AddSeconds(15));
		}

		/// <summary>
		/// Determines whether [is name available] [the specified domain group name].
		/// </summary>
		/// <param name="domainGroupName">Name of the domain group.</param>
		/// <returns>
		///   <c>true</c> if [is name available] [the specified domain group name]; otherwise, <c>false</c>.
		/// </returns>
		public bool IsNameAvailable(string domainGroupName)
		{
			// Returns true if name is available to be used

			if (GetByFullName(domainGroupName) == null)
			{
				// A name counts as free only when the cached lookup finds no group. A name without
				// a backslash throws ArgumentException from GetByFullName instead of returning
				// false.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Invalidates all memory cache containing any Active Directory Group Manager specific resources
		/// </summary>
		public void InvalidateCache()
		{
			// Each string ends in an underscore and matches the start of this class's cache keys.
			// The RoleManager and UserManager prefixes are passed as well, so those managers'
			// cached results are cleared whenever a group changes here.
			_cache.Invalidate([
				nameof(ActiveDirectoryGroupManager)+ "_",
				nameof(RoleManager) + "_",
				nameof(UserManager) + "_"
			]);
		}
	}
}
