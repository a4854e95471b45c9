using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Management class for handling CRUD-operations for Roles.
    /// </summary>
    public class RoleManager : BaseManager
    {
        private readonly Roles rolesContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleManager"/> class.
        /// </summary>
        /// <param name="connectionString">Database connection.</param>
        /// <param name="currentUser">UserId to pass to stored procedures.</param>
        public RoleManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            this.rolesContext = new Roles(connectionString, currentUser);
        }

        #region Select Roles

        /// <summary>
        /// Select only Roles that are active.
        /// </summary>
        /// <returns>List of Roles.</returns>
        public IList<Role> GetAllActive()
        {
            // Get from database
            return this.rolesContext.SelectAll(active: false);
        }

        /// <summary>
        /// Select only Roles that are active.
        /// </summary>
        /// <param name="s">Filter on RoleName and Description.</param>
        /// <returns>List of Roles.</returns>
        public IList<Role> GetAllActive(int numberOfItems, int page, string s, string orderBy = "")
        {
            // Get from database
            return this.rolesContext.SelectAll(false, numberOfItems, page, s, orderBy);
        }

        /// <summary>
        /// Selects All Active and Deleted Roles.
        /// </summary>
        /// <returns>List of Roles.</returns>
        public IList<Role> GetAll()
        {
            // Get from database
            return this.rolesContext.SelectAll(true);
        }

        /// <summary>
        /// Pages through all roles, deleted ones included, filtered by s and sorted by orderBy.
        /// </summary>
        public IList<Role> GetAll(int numberOfItems, int page, string s, string orderBy = "")
        {
            // Get from database
            return this.rolesContext.SelectAll(true, numberOfItems, page, s, orderBy);
        }

        /// <summary>
        /// Counts active roles matching the filter. Use it with the paged GetAllActive to work out
        /// the number of pages.
        /// </summary>
        public virtual int CountAllActive(string filter)
        {
            // Active-only counts pass false here, as GetAllActive does. CountAll and GetAll pass
            // true to include deleted roles.
            return this.rolesContext.CountAllRoles(active: false, filter);
        }

        /// <summary>
        /// Counts roles matching the filter, deleted ones included. Pairs with the paged GetAll.
        /// </summary>
        public virtual int CountAll(string filter)
        {
            return this.rolesContext.CountAllRoles(active: true, filter);
        }

        /// <summary>
        /// Select All Roles for specific Message View.
        /// </summary>
        /// <param name="messageViewId">Message View Id.</param>
        /// <returns>List of Roles, both deleted and active.</returns>
        public IList<Role> GetAllByMessageViewId(int messageViewId)
        {
            // Select from database
            return this.rolesContext.SelectByMessageViewId(messageViewId, selectDeleted: true);
        }

        /// <summary>
        /// Select only active Roles for specific Message View.
        /// </summary>
        /// <param name="messageViewId">Message View Id.</param>
        /// <returns>List of Roles, active.</returns>
        public IList<Role> GetAllActiveByMessageViewId(int messageViewId)
        {
            // Select from database
            return this.rolesContext.SelectByMessageViewId(messageViewId, selectDeleted: false);
        }

        /// <summary>
        /// Select all Roles by ActiveDirectoryGroupId.
        /// </summary>
        /// <param name="activeDirectoryGroupId">The id of the active directory group.</param>
        /// <returns>List of Roles, both deleted and active.</returns>
        public List<Role> GetAllByActiveDirectoryGroupId(int activeDirectoryGroupId)
        {
            // Select from database
            return this.rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, selectDeleted: true);
        }

        /// <summary>
        /// Select only active Roles by ActiveDirectoryGroupId.
        /// </summary>
        /// <param name="activeDirectoryGroupId">The id of the active directory group.</param>
        /// <returns>List of Roles, active.</returns>
        public List<Role> GetAllActiveByActiveDirectoryGroupId(int activeDirectoryGroupId)
        {
            // Select from database
            return this.rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, selectDeleted: false);
        }

        #endregion

        #region Delete Commands

        /// <summary>
        /// Removes a Role from the database and invalidates the cache.
        /// </summary>
        /// <param name="role">The Role instance to delete.</param>
        /// <param name="correlationId">Correlation id for instrumentation.</param>
        public virtual void Delete(Role role, Guid correlationId)
        {
            // Remove in database
            this.rolesContext.Delete(role, GetGuid(correlationId));

            // invalidate cache
            this.InvalidateCache();
        }

        #endregion

        #region Save

        /// <summary>
        /// Persists the role, then clears cached role, group and user data. A null role is rejected
        /// before any database call.
        /// </summary>
        public Role Save(Role role, Guid correlationId)
        {
            if (role == null)
            {
                throw new ArgumentNullException("Role can not be null on save");
            }

            Role updatedRole;
            // A role with a RoleId is treated as existing and updated. One without a RoleId is
            // inserted, so callers must leave RoleId empty for new roles.
            if (role.RoleId.HasValue)
            {
                updatedRole = this.rolesContext.Update(role, GetGuid(correlationId));
            }
            else
            {
                updatedRole = this.rolesContext.Insert(role, GetGuid(correlationId));
            }

            // invalidate cache
            this.InvalidateCache();

            // The role comes back from the data layer rather than being the instance passed in, so
            // callers should use the return value.
            return updatedRole;
        }

        #endregion

        #region Restore

        /// <summary>
        /// Restores a role by id and clears the cache, so restored roles appear in later reads.
        /// </summary>
        public void Restore(int roleId, Guid correlationId)
        {
            this.rolesContext.Restore(roleId, GetGuid(correlationId));

            // invalidate cache
            this.InvalidateCache();
        }

        #endregion

        #region Select Roles

        /// <summary>
        /// Select Role by RoleId.
        /// </summary>
        /// <param name="roleId">Role Id.</param>
        /// <returns>Role instance.</returns>
        [Obsolete("Use GetById")]
        public Role GetByKey(int roleId)
        {
            // Kept only as a forwarder so older callers still compile. New code calls GetById
            // directly.
            return GetById(roleId);
        }

        /// <summary>
        /// Reads straight from the database on every call. Nothing here reads from the cache.
        /// </summary>
        public Role GetById(int roleId)
        {
            // Get from database
            return this.rolesContext.SelectById(roleId);
        }

        /// <summary>
        /// Select Role by Name.
        /// </summary>
        /// <param name="name">Role Name (Case Sensitive).</param>
        /// <returns>Role instance.</returns>
        public Role GetByName(string name)
        {
            // Get from database
            return this.rolesContext.SelectByName(name);
        }

        #endregion

        #region Other

        /// <summary>
        /// A name is taken whenever SelectByName finds any role with it, the role being edited
        /// included. Renaming a role to its own current name therefore reports the name as
        /// unavailable.
        /// </summary>
        public bool IsNameAvailable(string roleName)
        {
            bool returnValue;

            if (this.rolesContext.SelectByName(roleName) == null)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Public so that callers changing roles outside this manager can clear the same cached
        /// data.
        /// </summary>
        public void InvalidateCache()
        {
            // Role changes also affect cached directory-group and user data, so all three prefixes
            // are cleared together. Dropping one would let that manager serve stale role
            // assignments.
            _cache.Invalidate(new List<string>() {"ActiveDirectoryGroupManager_", "RoleManager_", "UserManager_" });
        }
    }
}
