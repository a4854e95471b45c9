/*
 * Manages users in the configuration database through a Users data-access object, building on
 * BaseManager for the shared cache and correlation ids. Save chooses update or insert by whether
 * the user has an id; Save and Delete then clear the cached entries of this manager and of the
 * role and Active Directory group managers. GetByFullName parses a domain user name in either of
 * two formats and caches the lookup for 15 seconds, while IsNameAvailable queries uncached.
 * Restore loads a user, clears its deleted flag and goes through Save, so it takes the same update
 * and invalidation path.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// <para>User business logic. This class is used to access the database for User operations.</para>
/// </summary>
public class UserManager : BaseManager
{
    /// <summary>
    /// Created once in the constructor with the same connection string and user as the base class.
    /// </summary>
    private readonly Users _usersContext;

    /// <summary>
    /// <para>Used to instantiate objects needed in this class DAL class and define Connection string and more.</para>
    /// <param name="connectionString">The name of connection string. Name of connection string in the web.config or app.config</param>
    /// <param name="currentUser">In AD this is the Active Directory username. In the new database version this is the Database user.</param>
    /// </summary>
    public UserManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        _usersContext = new Users(connectionString, currentUser);
    }

    /// <summary>
    /// <para>Saves a User into the database.</para>
    /// <para><i>User</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual User Save(User user, Guid correlationId)
    {
        // Checked before choosing a path, so a null user reaches neither the data layer nor the
        // cache invalidation.
        if (user is null)
        {
            throw new ArgumentNullException(nameof(user));
        }

        User result;

        // An id means a stored user, which is updated in place; no id means a new user, which is
        // inserted.
        if (user.UserId.HasValue)
        {
            result = _usersContext.Update(user, GetGuid(correlationId));
        }
        else
        {
            result = _usersContext.Insert(user, GetGuid(correlationId));
        }

        // Runs only after the write returned, so a failing write leaves the cache as it was.
        InvalidateCache();

        return result;
    }

    /// <summary>
    /// <para>Count number of active Users (not deleted) that match an filter against the name.</para>
    /// </summary>
    public virtual int CountAllActive(string filter)
    {
        // The first argument is includeDeleted: false here counts only users not marked deleted,
        // while CountAll passes true.
        return _usersContext.CountAll(false, filter);
    }

    /// <summary>
    /// <para>Returns the total number of Users that match a filter string.</para>
    /// </summary>
    public virtual int CountAll(string filter)
    {
        return _usersContext.CountAll(true, filter);
    }

    /// <summary>
    /// <para>Gets a list with all the Users, including "deleted" ones, sorted by full name.</para>
    /// <para><i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual IList<User> GetAll()
    {
        return _usersContext.SelectAll(includeDeleted: true);
    }

    /// <summary>
    /// <para>Gets a list with a specific number of Users, including "deleted" ones, skipping a certain number of pages, with a specific filter, sorted by DomainUser.</para>
    /// </summary>
    public virtual IList<User> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Passes includeDeleted as true, with page size, page, filter and ordering unchanged.
        return _usersContext.SelectAll(true, numberOfItems, page, s, orderBy);
    }

    /// <summary>
    /// <para>Gets a list with all the ACTIVE Users (NOT DELETED), sorted by full name.</para>
    /// <para><i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public IList<User> GetAllActive()
    {
        return _usersContext.SelectAll(includeDeleted: false);
    }

    /// <summary>
    /// <para>Gets a list with Users, NOT DELETED user, skipping a certain number of pages, with a specific filter, sorted by DomainUser.</para>
    /// </summary>
    public IList<User> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return _usersContext.SelectAll(false, numberOfItems, page, s, orderBy);
    }

    /// <summary>
    /// <para>Gets a list with all Users, including DELETED, with the same RoleId, sorted by full name.</para>
    /// <para><i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual IList<User> GetAllByRoleId(int roleId)
    {
        return _usersContext.SelectByRoleId(roleId, includeDeleted: true);
    }

    /// <summary>
    /// <para>Gets a list with active Users, not deleted, with the same RoleId, sorted by full name.</para>
    /// <para><i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public IList<User> GetAllActiveByRoleId(int roleId)
    {
        return _usersContext.SelectByRoleId(roleId, includeDeleted: false);
    }

    /// <summary>
    /// <para>Deletes an User from the database.</para>
    /// <para><i>User</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual void Delete(User user, Guid correlationId)
    {
        // The user is passed to the data layer as given, and the cache is cleared only after the
        // delete returns.
        _usersContext.Delete(user, GetGuid(correlationId));
        this.InvalidateCache();
    }

    /// <summary>
    /// <para>Undo delete of an User from the database.</para>
    /// </summary>
    public User Restore(int key, Guid correlationId)
    {
        // Loads the user fresh, so the save carries all its stored values with only IsDeleted
        // changed.
        User user = this.GetById(key);
        user.IsDeleted = false;
        // The loaded user has an id, so Save updates it and clears the cache; passing the id
        // through GetGuid again leaves it unchanged.
        return this.Save(user, GetGuid(correlationId));
    }

    ///<summary>
    /// <para>Gets an User with a specific id.</para>
    ///<param name="userId">The userId.</param>
    /// </summary>
    public User GetById(int userId)
    {
        return _usersContext.SelectById(userId);
    }

    ///<summary>
    /// <para>Get an User by Full Name.</para>
    ///<param name="fullName">A active directory user name or a Gallerel user name. Format (domain\user or user@domain.com).</param>
    ///<param name="includeDeleted">Include deleted users that also matches the full name (there should only be one match).</param>
    /// </summary>
    public User GetByFullName(string fullName, bool includeDeleted = false)
    {
        if (User.ParseDomainUserName(fullName, out string domainName, out string userName))
        {
            // The key holds the raw full name and includeDeleted, so domain\bob and bob@domain are
            // cached separately, as are the two flag values. The key starts with the UserManager_
            // text that InvalidateCache names, and each entry expires 15 seconds after it is added
            // in any case.
            return this._cache.GetOrAdd(
            $"UserManager_GetByFullName_{fullName}_{includeDeleted}",
            () => _usersContext.SelectByFullName(userName, domainName, includeDeleted),
            DateTimeOffset.Now.AddSeconds(15));
        }

        // A name that does not parse throws instead of returning null, so a null result from this
        // method comes only from the lookup.
        throw new ArgumentException("Parameter is not a valid full name (domain\\user or user@domain.com)");
    }

    ///<summary>
    /// <para>Verifies if user (userName, domain) exists in Gallerel Config database.</para>
    ///<param name="domainUserName">A user full name. Format is: (domain\user or user@domain.com).</param>
    ///<returns>If not found true; otherwise false.</returns>
    /// </summary>
    public bool IsNameAvailable(string domainUserName)
    {
        if (User.ParseDomainUserName(domainUserName, out string domainName, out string userName))
        {
            // Deleted users are included, so a name held by a deleted user is not available. This
            // check skips the cache, so it reflects the database at the time of the call.
            return _usersContext.SelectByFullName(userName, domainName, true) is null;
        }

        throw new ArgumentException("Parameter is not a valid full name. Format is: (domain\\user or user@domain.com)");
    }

    /// <summary>
    /// <para>Invalidates cache based on tags.</para>
    /// </summary>
    private void InvalidateCache()
    {
        // Passes the key prefixes of this manager and of RoleManager and
        // ActiveDirectoryGroupManager. The prefixes are built with nameof, so renaming a class
        // keeps its prefix in step.
        this._cache.Invalidate(startFilters:
        [
            $"{nameof(ActiveDirectoryGroupManager)}_",
            $"{nameof(RoleManager)}_",
            $"{nameof(UserManager)}_"
            ]);
    }
}
