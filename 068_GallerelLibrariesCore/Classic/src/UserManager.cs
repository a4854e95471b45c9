// Classic (net48) side of 068's UserManager: the members the update service (128) calls, through the same procedures as 016's Users.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Each call opens and disposes its own connection. Save writes the user row and then its role
    /// links on the same connection, one call after another.
    /// </summary>
    public class UserManager
    {
        private readonly string _connectionString;
        private readonly string _domainUser;

        public UserManager(string connectionString, string domainUser)
        {
            _connectionString = connectionString;
            _domainUser = domainUser;
        }

        public List<User> GetAll()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                // includeDeleted = true here, unlike GetAllByRoleId, so deleted users are part of
                // this list.
                return connection.Query<User>("cnfg_Users_SelectAll", new { includeDeleted = true }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public List<User> GetAllByRoleId(int roleId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                // Only users of the role who are not deleted are returned.
                return connection.Query<User>("cnfg_Users_SelectByRoleId", new { roleId, includeDeleted = false }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Inserts a user without an id, updates one with an id, then links the user's roles it lacks.
        /// </summary>
        public User Save(User user, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@domain", user.Domain);
            p.Add("@name", user.Name);
            p.Add("@description", user.Description);
            p.Add("@mailAddress", user.MailAddress);
            p.Add("@domainUser", _domainUser);
            p.Add("@correlationId", correlationId);
            var procedure = "cnfg_Users_Insert";
            // A null UserId chooses the insert. Only an update sends IsActive and IsDeleted; an
            // insert does not pass either flag.
            if (user.UserId.HasValue)
            {
                p.Add("@userId", user.UserId.Value);
                p.Add("@isActive", user.IsActive);
                p.Add("@isDeleted", user.IsDeleted);
                procedure = "cnfg_Users_Update";
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                // First throws if the save procedure returns no row. The user row has to exist
                // first, so that saved.UserId is known for a new user before any role link is
                // written.
                var saved = connection.Query<User>(procedure, p, commandType: CommandType.StoredProcedure).First();
                // A null Roles on the returned row counts as no stored roles.
                var stored = saved.Roles ?? new List<Role>();
                // A role is inserted only when its RoleId is missing from the stored roles. For
                // example, requested roles {1, 3} with stored {1} insert only role 3. Roles are
                // only added here, never removed, and each insert is its own call.
                foreach (var role in user.Roles ?? new List<Role>())
                {
                    if (stored.Any(r => r.RoleId == role.RoleId))
                        continue;
                    connection.Execute("cnfg_UsersInRoles_Insert", new { roleId = role.RoleId, userId = saved.UserId, domainUser = _domainUser, correlationId }, commandType: CommandType.StoredProcedure);
                }

                // The row from the save procedure is returned as it was read, before the loop ran,
                // so roles linked in the loop are not added to its Roles list.
                return saved;
            }
        }
    }
}
