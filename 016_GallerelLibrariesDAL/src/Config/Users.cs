/*
 * Wraps the user stored procedures with Dapper. Every read goes through the private Query helper,
 * which folds joined user-and-role rows into User objects that carry their Roles. Insert and
 * Update write the user row and its role links inside one ambient TransactionScope, then reload
 * the user with SelectById once the scope has completed. Update compares the stored role set with
 * the incoming one by RoleId, deleting links that are gone and inserting new ones.
 */
using Dapper;
using Microsoft.Data.SqlClient;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// User database-methods
/// </summary>
public class Users(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
	/// <summary>
	/// Select all users
	/// </summary>
	/// <param name="includeDeleted">Include deleted</param>
	public IList<User> SelectAll(bool includeDeleted)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@includeDeleted", includeDeleted);
		return [.. Query("cnfg_Users_SelectAll", queryParameters)];
	}

	/// <summary>
	/// Search within Gallerel users.
	/// </summary>
	public IList<User> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@includeDeleted", includeDeleted);
		queryParameters.Add("@numberOfItems", numberOfItems);
		queryParameters.Add("@page", page);

		// An empty filter leaves @s unset, but a whitespace-only filter is still sent. orderBy, by
		// contrast, is skipped when it is whitespace.
		if (!string.IsNullOrEmpty(filter))
		{
			queryParameters.Add("@s", filter);
		}

		if (!string.IsNullOrWhiteSpace(orderBy))
		{
			queryParameters.Add("@orderBy", orderBy);
		}

		return [.. Query("cnfg_Users_SelectAll", queryParameters)];
	}

	public int CountAll(bool includeDeleted, string filter)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@includeDeleted", includeDeleted);


		if (!string.IsNullOrEmpty(filter))
		{
			queryParameters.Add("@s", filter);
		}

		// Uses the same filter rule as the paged SelectAll, so the count and the pages it
		// describes agree.
		return Count(queryParameters, "cnfg_Users_CountAll");
	}

	public IList<User> SelectByRoleId(int roleId, bool includeDeleted)
	{

		var queryParameters = new DynamicParameters();
		queryParameters.Add("@roleId", roleId);
		queryParameters.Add("@includeDeleted", includeDeleted);

		return [.. Query("cnfg_Users_SelectByRoleId", queryParameters)];
	}

	/// <summary>
	/// Insert a new User from Active Directory search.
	/// </summary>
	public virtual User Insert(User user, Guid correlationId)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@domain", user.Domain);
		queryParameters.Add("@name", user.Name);
		queryParameters.Add("@description", user.Description);
		queryParameters.Add("@mailAddress", user.MailAddress);
		queryParameters.Add("@domainUser", currentUser);
		queryParameters.Add("@correlationId", correlationId);

		User newUser;

		using (var scope = new TransactionScope(TransactionScopeOption.Required))
		{
			// The insert procedure returns the new row, and that row supplies the UserId the role
			// links need.
			newUser = Query("cnfg_Users_Insert", queryParameters).First();
						 
			newUser.Roles = user.Roles;

			// Passing null as oldRoles means every role in user.Roles is inserted as a new link.
			this
				.InsertOrUpdateRolesInUser(newUser, null, correlationId);
			
			scope.Complete();
		}

		// Reloads after the scope is disposed, so the returned user reflects the committed rows
		// and their roles.
		return SelectById(newUser.UserId!.Value);
	}

	/// <summary>
	/// Update a User from Active Directory search.
	/// </summary>
	public virtual User Update(User user, Guid correlationId)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@userId", user.UserId!.Value);
		queryParameters.Add("@domain", user.Domain);
		queryParameters.Add("@name", user.Name);
		queryParameters.Add("@description", user.Description);
		queryParameters.Add("@mailAddress", user.MailAddress);
		queryParameters.Add("@isActive", ((ConfigActiveDeletedItem)user).IsActive);
		queryParameters.Add("@isDeleted", ((ConfigDeletedItem)user).IsDeleted);
		queryParameters.Add("@domainUser", currentUser);
		queryParameters.Add("@correlationId", correlationId);

		using (var scope = new TransactionScope(TransactionScopeOption.Required))
		{
			// The procedure's result is discarded. SingleOrDefault throws if the rows returned map
			// to more than one user.
			Query("cnfg_Users_Update", queryParameters).SingleOrDefault();

			var roleDAL = new Roles(connectionString, currentUser);
			// Passing true loads deleted roles as well. A role that is already linked, even a
			// deleted one, is then treated as existing and is not inserted again.
			var oldRoles = roleDAL.SelectByUserId(user.UserId!.Value, true).ToList();

			// Example: old roles {1,2} and new roles {2,3} delete the link to role 1 here, and the
			// next call inserts role 3.
			DeleteRolesInUser(user, oldRoles, correlationId);
			InsertOrUpdateRolesInUser(user, oldRoles, correlationId);
			
			scope.Complete();
		}

		return SelectById(user.UserId!.Value);
	}

	private void DeleteRolesInUser(User user, List<Role>? oldRoles, Guid correlationId)
	{
		// Compares by RoleId only. user.Roles must be non-null here, unlike in
		// InsertOrUpdateRolesInUser.
		var useRolesToRemove = oldRoles!.Except<Role>(user.Roles!, new Role_Id_Comparer()).ToList();

		foreach (var roleToRemove in useRolesToRemove)
		{

			var queryParameters = new DynamicParameters();

			queryParameters.Add("@userId", user.UserId!.Value);
			queryParameters.Add("@roleId", roleToRemove.RoleId!.Value);
			queryParameters.Add("@domainUser", currentUser);
			queryParameters.Add("@correlationId", correlationId);

			Execute(queryParameters, "cnfg_UsersInRoles_DeleteByUserIdAndRoleId");
		}
	}

	private void InsertOrUpdateRolesInUser(User user, List<Role>? oldRoles, Guid correlationId)
	{
		// A null or empty role list adds nothing. On Update, the delete step has already removed
		// the old links at this point.
		if (user.Roles is null || user.Roles.Count == 0)
		{
			return;
		}

		if (oldRoles is null)
		{
			oldRoles = [];
		}


		foreach (var roleToAdd in user.Roles)
		{
			if (oldRoles.Contains(roleToAdd, new Role_Id_Comparer()))
			{
				continue;
			}

			var queryParameters = new DynamicParameters();
			queryParameters.Add("@roleId", roleToAdd.RoleId);
			queryParameters.Add("@userId", user.UserId);
			queryParameters.Add("@domainUser", currentUser);
			queryParameters.Add("@correlationId", correlationId);


			Execute(queryParameters, "cnfg_UsersInRoles_Insert");
		}
	}

	/// <summary>
	/// Select user by id
	/// </summary>
	/// <param name="userId">User id</param>
	/// <returns>User</returns>
	[Obsolete("Use SelectById", true)]
	public virtual User? SelectByKey(int? userId)
	{
		return this.SelectById(userId!.Value);
	}

	public User? SelectById(int userId)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@userId", userId);

		return Query("cnfg_Users_SelectByKey", queryParameters).FirstOrDefault();
	}

	/// <summary>
	/// Select user by full name.
	/// </summary>
	public virtual User? SelectByFullName(string userName, string domain, bool includeDeleted = false)
	{
		var queryParameters = new DynamicParameters();
		queryParameters.Add("@name", userName);
		queryParameters.Add("@domain", domain);
		queryParameters.Add("@includeDeleted", includeDeleted);

		return Query("cnfg_Users_SelectByDomainAndName", queryParameters).FirstOrDefault();
	}

	/// <summary>
	/// Delete an existing user (deprecated in trigger).
	/// </summary>
	public virtual void Delete(User user, Guid correlationId)
	{
		var sqlParameters = new List<SqlParameter>
		{
			new("@userId", SqlDbType.Int) { Value = user.UserId },
			new("@domainUser", SqlDbType.NVarChar) { Value = currentUser },
			new("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
		};

		using var connection = CreateConnection();
		// Runs with explicit SqlParameters on its own connection, outside any TransactionScope.
		using var cmd = GetSqlCommand(connection, "cnfg_Users_Delete", sqlParameters);
		cmd.ExecuteNonQuery();
	}

	/// <summary>
	/// Convert to User object.
	/// </summary>
	private IEnumerable<User> Query(string procedureName, DynamicParameters p)
	{
		User? current = null;
		var users = new List<User>();

		using var connection = CreateConnection();
		{
			// Each row is split at the RoleId column into a User and a Role. Dapper's own return
			// value is ignored, and the users list is the result.
			connection.Query<User, Role, User>(procedureName, (u, r) =>
			{
				// Starts a new User whenever the UserId changes from the previous row. Rows for
				// one user must come back adjacent, or that user appears more than once.
				if (current is null || current.UserId != u.UserId)
				{
					u.Roles = new Collection<Role>();
					users.Add(u);
					current = u;
				}

				// A null Role means the row carried no role columns, for example a user with no
				// roles, and it still leaves that user with an empty collection.
				if (r is not null)
				{
					current.Roles!.Add(r);
				}

				return current;
			}, p
			, splitOn: "RoleId"
			, commandType: CommandType.StoredProcedure
			);
		}

		return users;
	}
}
