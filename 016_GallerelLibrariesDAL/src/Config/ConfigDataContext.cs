/*
 * Loads users (passing false) and roles (passing true) once, when the context is constructed,
 * through the Users and Roles data classes. The results are exposed through AsQueryable, so LINQ
 * run on them works over the loaded sequences in memory rather than being sent back to the
 * database.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    public class ConfigDataContext
    {
        private readonly IEnumerable<User> users;
        private readonly IEnumerable<Role> roles;

        /// <summary>
        /// Both loads run in the constructor, so building a context costs two database reads, and
        /// later changes are not seen by an existing instance.
        /// </summary>
        public ConfigDataContext(string connectionString, string currentUser)
        {
            var contextUsers = new Users(connectionString, currentUser);
            users = contextUsers.SelectAll(false);

            var contextRoles = new Roles(connectionString, currentUser);
            roles = contextRoles.SelectAll(true);
        }

        public IQueryable<User> Users
        {
            get
            {
                return users.AsQueryable();
            }
        }

        public IQueryable<Role> Roles
        {
            get
            {
                return roles.AsQueryable();
            }
        }
    }
}
