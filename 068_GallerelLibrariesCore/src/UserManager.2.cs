/*
 * Manages users through the Users data context. It saves, deletes, restores, counts and lists
 * users, passing true to the context for the All methods and false for the Active ones. Full-name
 * lookups are cached for 15 seconds under UserManager_ keys. Every save or delete clears cached
 * user, role and directory-group entries.
 */
using LazyCache;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    public class UserManager : BaseManager
    {
        private readonly Users _usersContext;

        public UserManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            _usersContext = new Users(connectionString, currentUser);
        }

        public virtual User Save(User user, Guid correlationId)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            User result;

            // A user with an id is updated and one without is inserted. In both cases the caches
            // are cleared afterwards, so later lookups read the new data.
            if (user.UserId.HasValue)
            {
                // correlationId is a non-nullable Guid here, so GetGuid returns it unchanged and
                // never generates a new one on this path.
                result = _usersContext.Update(user, GetGuid(correlationId));
            }
            else
            {
                result = _usersContext.Insert(user, GetGuid(correlationId));
            }

            InvalidateCache();

            return result;
        }

        public virtual int CountAllActive(string filter)
        {
            return _usersContext.CountAll(false, filter);
        }

        public virtual int CountAll(string filter)
        {
            return _usersContext.CountAll(true, filter);
        }

        public virtual IList<User> GetAll()
        {
            return _usersContext.SelectAll(true);
        }

        public virtual IList<User> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
        {
            return _usersContext.SelectAll(true, numberOfItems, page, s, orderBy);
        }

        public IList<User> GetAllActive()
        {
            return _usersContext.SelectAll(false);
        }

        public IList<User> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
        {
            return _usersContext.SelectAll(false, numberOfItems, page, s, orderBy);
        }

        public virtual IList<User> GetAllByRoleId(int roleId)
        {
            return _usersContext.SelectByRoleId(roleId, true);
        }

        public IList<User> GetAllActiveByRoleId(int roleId)
        {
            return _usersContext.SelectByRoleId(roleId, false);
        }

        public virtual void Delete(User user, Guid correlationId)
        {
            _usersContext.Delete(user, GetGuid(correlationId));
            InvalidateCache();
        }

        public User Restore(int key, Guid correlationId)
        {
            // Restoring goes through Save, which clears the caches too. If GetById returns null,
            // setting IsDeleted throws NullReferenceException.
            var item = GetById(key);
            item.IsDeleted = false;

            return Save(item, GetGuid(correlationId));
        }

        public User GetById(int userId)
        {
            return _usersContext.SelectById(userId);
        }

        public User GetByFullName(string fullName, bool includeDeleted = false)
        {
            // A name that cannot be parsed makes the method throw ArgumentException without
            // querying.
            var parsed = User.ParseDomainUserName(fullName, out string domainName, out string userName);

            if (parsed)
            {
                // The key holds the raw full name and the flag, so lookups with and without
                // deleted users are cached separately. The UserManager_ prefix lets
                // InvalidateCache drop them.
                string key = $"UserManager_GetByFullName_{fullName}_{includeDeleted}";

                // The entry expires 15 seconds after it is added, however often it is read in
                // between.
                return _cache.GetOrAdd(key, () => _usersContext.SelectByFullName(userName, domainName, includeDeleted), DateTimeOffset.Now.AddSeconds(15)); // Cache for 15 seconds
            }
            else
            {
                throw new ArgumentException("Parameter is not a valid full name (domain\\user or user@domain.com)");
            }
        }

        public bool IsNameAvailable(string domainUserName)
        {
            var parsed = User.ParseDomainUserName(domainUserName, out string domainName, out string userName);

            if (parsed)
            {
                // Deleted users are included, so a name held by a deleted user is reported as
                // unavailable. This check is not cached.
                return (_usersContext.SelectByFullName(userName, domainName, true) == null) ? true : false;
            }
            else
            {
                throw new ArgumentException("Parameter is not a valid full name. Format is: (domain\\user or user@domain.com)");
            }
        }

        private void InvalidateCache()
        {
            // Removes every cached entry whose key starts with one of these prefixes, covering
            // role and directory-group manager caches as well as this class's own.
            _cache.Invalidate(new List<string>
            {
                "ActiveDirectoryGroupManager_",
                "RoleManager_",
                "UserManager_"
            });
        }
    }
}
