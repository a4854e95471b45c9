/*
 * Manages Active Directory group records by forwarding reads and writes to an
 * ActiveDirectoryGroups data context built from the same connection string and user as the base
 * manager. Save, Delete and Restore end by clearing cached entries under three key prefixes, so
 * cached reads of groups, roles and users are rebuilt on their next call. Only the unpaged active
 * list and lookups by full name are cached; the counts, the paged lists and the id and role
 * queries go straight to the context.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class ActiveDirectoryGroupManager : BaseManager
{
    private readonly ActiveDirectoryGroups activeDirectoryGroupContext;

    public ActiveDirectoryGroupManager(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
        activeDirectoryGroupContext = new ActiveDirectoryGroups(connectionString, currentUser);
    }

    /// <summary>
    /// Chooses update or insert by whether ActiveDirectoryGroupId has a value. It returns the
    /// object the context gives back rather than the one passed in, and clears the caches only
    /// after the write has returned.
    /// </summary>
    public virtual ActiveDirectoryGroup Save(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
    {
        if (activeDirectoryGroup == null)
        {
            throw new ArgumentNullException("activeDirectoryGroup must be set");
        }

        // Update or Insert?
        if (activeDirectoryGroup.ActiveDirectoryGroupId.HasValue)
        {
            activeDirectoryGroup = activeDirectoryGroupContext.Update(activeDirectoryGroup, GetGuid(correlationId));
        }
        else
        {
            activeDirectoryGroup = activeDirectoryGroupContext.Insert(activeDirectoryGroup, GetGuid(correlationId));
        }

        // Invalidate cache from ActiveDirectoryGroup, Role and User
        InvalidateCache();

        return activeDirectoryGroup;
    }

    public virtual int CountAllActive(string filter)
    {
        return activeDirectoryGroupContext.CountAll(includeDeleted: false, filter);
    }

    /// <summary>
    /// Counts soft-deleted rows as well; CountAllActive leaves them out.
    /// </summary>
    public virtual int CountAll(string filter)
    {
        return activeDirectoryGroupContext.CountAll(includeDeleted: true, filter);
    }

    public virtual List<ActiveDirectoryGroup> GetAll()
    {
        // The positional true matches the includeDeleted: true of the paged overload, so this list
        // includes deleted groups.
        return activeDirectoryGroupContext.SelectAll(true);
    }

    public virtual List<ActiveDirectoryGroup> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return activeDirectoryGroupContext.SelectAll(includeDeleted:true, numberOfItems, page, filter, orderBy);
    }

    private const string cacheKey_AllActive = "ActiveDirectoryGroupManager_GetAllActive";
    /// <summary>
    /// Cached for 30 seconds under a fixed key that starts with ActiveDirectoryGroupManager_, the
    /// first prefix passed by InvalidateCache.
    /// </summary>
    public List<ActiveDirectoryGroup> GetAllActive()
    {
        return _cache.GetOrAdd(cacheKey_AllActive, () =>
            {
                return activeDirectoryGroupContext.SelectAll(false);
            },
            DateTimeOffset.Now.AddSeconds(30));
    }

    public List<ActiveDirectoryGroup> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return activeDirectoryGroupContext.SelectAll(includeDeleted:false, numberOfItems, page, filter, orderBy);
    }

    public virtual List<ActiveDirectoryGroup> GetAllByRoleId(int roleId)
    {
        return activeDirectoryGroupContext.SelectByRoleId(roleId, true);
    }

    public List<ActiveDirectoryGroup> GetAllActiveByRoleId(int roleId)
    {
        return activeDirectoryGroupContext.SelectByRoleId(roleId, false);
    }

    public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
    {
        activeDirectoryGroupContext.Delete(activeDirectoryGroup, GetGuid(correlationId));

        // Invalidate cache from ActiveDirectoryGroup, Role and User
        InvalidateCache();
    }

    /// <summary>
    /// Throws if no row has the id. Otherwise it clears IsDeleted and goes through Save, which
    /// picks its branch by ActiveDirectoryGroupId and clears the caches.
    /// </summary>
    public ActiveDirectoryGroup Restore(int id, Guid correlationId)
    {
        ActiveDirectoryGroup result = GetById(id);

        if (result == null)
        {
            throw new Exception($"Active Directory Group with Id: {id} does not exist.");
        }

        result.IsDeleted = false;

        return Save(result, GetGuid(correlationId));
    }

    [Obsolete("Use GetById")]
    public ActiveDirectoryGroup GetByKey(int activeDirectoryGroupId)
    {
        return GetById(activeDirectoryGroupId);
    }

    public ActiveDirectoryGroup GetById(int activeDirectoryGroupId)
    {
        return activeDirectoryGroupContext.SelectById(activeDirectoryGroupId);
    }

    public ActiveDirectoryGroup GetByFullName(string fullName)
    {
        // A null name throws NullReferenceException here, before the cache is consulted.
        if (!fullName.Contains("\\"))
        {
            throw new ArgumentException("Parameter is not a valid, full name format is: (domain\\activeDirectoryGroup)");
        }

        // Get cached item
        return _cache.GetOrAdd("ActiveDirectoryGroupManager_GetByFullName_" + fullName, () =>
        {
            // Do the real job
            string[] parts = fullName.Split('\\');
            // For "DOM\\Group" the parts are "DOM" and "Group", passed as ("Group", "DOM"): group
            // name first, then domain. Any text after a second backslash is ignored.
            return activeDirectoryGroupContext.SelectByFullName(parts[1], parts[0]);
        },
            DateTimeOffset.Now.AddSeconds(15));        
    }

    public bool IsNameAvailable(string domainGroupName)
    {
        // Inherits the backslash check, so a name without one throws instead of returning false. A
        // result cached within the last 15 seconds may be returned.
        if (GetByFullName(domainGroupName) == null)
        {
            return true;
        }

        return false;
    }

    public void InvalidateCache()
    {
        _cache.Invalidate(["ActiveDirectoryGroupManager_", "RoleManager_", "UserManager_"]);
    }
}
