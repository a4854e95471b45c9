/*
 * Handles roles by forwarding reads to a Roles data context, where an includeDeleted flag
 * separates all roles from active ones. Every write (Delete, Save, Restore) is followed by
 * InvalidateCache. That call clears cached entries under several key strings, including ones used
 * by other managers, so cached role-based data does not outlive the change. Invalidation runs only
 * after the write returns, so a write that throws leaves the cache as it was.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System.Linq;

namespace Gallerel.Libraries.Core;

public class RoleManager : BaseManager
{
	private readonly Roles rolesContext;

	public RoleManager(string connectionString, string currentUser) : base(connectionString, currentUser)
	{
		// Built from the constructor arguments directly rather than from inherited fields.
		rolesContext = new Roles(connectionString, currentUser);
	}

	/// <summary>
	///     Get all active Roles
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAllActive()
	{
		// False means deleted roles are left out; GetAll passes true instead.
		return rolesContext.SelectAll(false);
	}

	/// <summary>
	///     Get all active Roles
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAllActive(int numberOfItems, int page, string s, string orderBy = "")
	{
		return rolesContext.SelectAll(false, numberOfItems, page, s, orderBy);
	}

	/// <summary>
	///     Get all Roles
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAll()
	{
		var items = rolesContext.SelectAll(true);

		return items;
	}

	/// <summary>
	///     Get all Roles
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAll(int numberOfItems, int page, string s, string orderBy = "")
	{
		return rolesContext.SelectAll(includeDeleted: true, numberOfItems, page, s, orderBy);
	}

	/// <summary>
	///     Counts all active Roles
	/// </summary>
	/// <returns></returns>
	public virtual int CountAllActive(string filter = "")
	{
		return rolesContext.CountAllRoles(false, filter);
	}

	/// <summary>
	///     Counts all Roles
	/// </summary>
	/// <returns></returns>
	public virtual int CountAll(string filter = "")
	{
		return rolesContext.CountAllRoles(includeDeleted: true, filter);
	}

	/// <summary>
	///     Get all Role used by a specific Monitor View
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAllByMessageViewId(int messageViewId)
	{
		return rolesContext.SelectByMessageViewId(messageViewId, true);
	}

	/// <summary>
	///     Get all active Role used by a specific Monitor View
	/// </summary>
	/// <returns></returns>
	public IList<Role> GetAllActiveByMessageViewId(int messageViewId)
	{
		return rolesContext.SelectByMessageViewId(messageViewId, false);
	}

	/// <summary>
	///     Get all roles in an AD-GROUP
	/// </summary>
	/// <returns></returns>
	public List<Role> GetAllByActiveDirectoryGroupId(int activeDirectoryGroupId)
    {
		return rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, true);
	}

	/// <summary>
	///     Get all active roles in an AD-GROUP
	/// </summary>
	/// <returns></returns>
	public List<Role> GetAllActiveByActiveDirectoryGroupId(int activeDirectoryGroupId)
	{
		return rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, false);
	}

	/// <summary>
	///     Deletes a Role
	/// </summary>
	/// <returns></returns>
	public virtual void Delete(Role role, Guid correlationId)
	{
		rolesContext.Delete(role, GetGuid(correlationId));
		// Reached only if the delete returns without throwing.
		InvalidateCache();
	}

	/// <summary>
	///     Saves an Role to the data store
	/// </summary>
	/// <returns></returns>
	public Role Save(Role role, Guid correlationId)
	{
		if (role == null)
		{
			throw new ArgumentNullException("Role can not be null on save");
		}

		Role retRole;

		// The id decides the path. For example, a new Role whose RoleId is null goes to Insert,
		// and a loaded role with RoleId 7 goes to Update.
		if (role.RoleId.HasValue)
		{
			retRole = rolesContext.Update(role, GetGuid(correlationId));
		}
		else
		{
			retRole = rolesContext.Insert(role, GetGuid(correlationId));
		}

		// Runs after both the insert and the update path, so a renamed role and a new role both
		// clear the cache.
		InvalidateCache();

		return retRole;
	}

    public void Restore(int roleId, Guid correlationId)
    {
		rolesContext.Restore(roleId, GetGuid(correlationId));
        // A restored role can change permissions again, so its cache is cleared just as on delete.
        InvalidateCache();
    }

	/// <summary>
	///     Gets an Role from data store by primary key
	/// </summary>
	/// <returns></returns>
	[Obsolete("Use GetById")]
	public Role GetByKey(int roleId)
	{
		return GetById(roleId);
	}

	public Role GetById(int roleId)
	{
		var item = rolesContext.SelectById(roleId);

		return item;
	}

	/// <summary>
	///     Gets an Role from data store by name
	/// </summary>
	/// <returns></returns>
	public Role GetByName(string name)
	{
		var newRole = rolesContext.SelectByName(name);

		return newRole;
	}

	/// <summary>
	///     Returns boolean value if Name is available (not used)
	///     Used to avoid duplicate role names
	/// </summary>
	/// <returns></returns>
	public bool IsNameAvailable(string roleName)
	{
		// Availability means only that SelectByName returned null; how names are matched is
		// decided by SelectByName.
		if (rolesContext.SelectByName(roleName) == null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	///     Invalidates all roles cached data
	/// </summary>
	public void InvalidateCache()
	{
		// Clears five key strings in one call, covering entries cached by other managers as well
		// as this one. Any new cache that depends on roles needs its key string added to this
		// list, or it will keep stale data after role changes.
		_cache.Invalidate(new[] { "ActiveDirectoryGroupManager_", "RoleManager_", "UserManager_", "LogViewManager_ByRoles_", "UserPermissions_GetByRolesAndObjectTypes_" }.ToList());
	}
}
