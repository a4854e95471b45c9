/*
 * Reads and writes roles and their links to users, directory groups, permissions, message views
 * and C4 diagram sets through stored procedures called with Dapper. Most reads go through the
 * private Query helper, which turns joined role and user rows into Role objects that carry their
 * Users. Insert and Update run the role write and every link change inside one TransactionScope.
 * Each one works out link changes by comparing the wanted collections with the stored ones, then
 * re-reads the role with SelectById after commit. The internal WithoutTransaction_ methods open no
 * scope of their own and join whatever ambient transaction the caller holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.DAL.Config;

public class Roles : DataAccess
{
    public Roles(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }
    #region public methods

    /// <summary>
    /// Returns every role from the unpaged form of the select-all procedure, with each role's users
    /// attached by Query; includeDeleted is passed straight through as a procedure parameter.
    /// </summary>
    public IList<Role> SelectAll(bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        var result = Query("cnfg_Roles_SelectAll", parameters);

        return result.ToList();
    }

    public IList<Role> SelectAll(bool includeDeleted, int numberOfItems, int page, string s, string orderBy = "")
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (!string.IsNullOrEmpty(s))
        {
            parameters.Add("@s", s);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        var result = Query("cnfg_Roles_SelectAll", parameters);

        return result.ToList();
    }

    /// <summary>
    /// Returns the roles linked to one message view. Users are filled by Query's grouping.
    /// </summary>
    public List<Role> SelectByMessageViewId(int messageViewId, bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@messageViewId", messageViewId);
        parameters.Add("@includeDeleted", includeDeleted);

        var result = Query("cnfg_Roles_SelectByMessageViewId", parameters);

        return result;
    }

    /// <summary>
    /// Maps rows straight to Role without the user join. Each role is given an empty Users
    /// collection, so callers get an empty list instead of null.
    /// </summary>
    public List<Role> SelectByC4DiagramSetId(int c4DiagramSetId, bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@includeDeleted", includeDeleted);

        using (var connection = CreateConnection())
        {
            var listOfItems =
                connection.Query<Role>(sql: "cnfg_Roles_SelectByC4DiagramSetId", param: parameters,
                    commandType: CommandType.StoredProcedure)
                    .ToList();

            foreach (var item in listOfItems)
            {
                item.Users = new Collection<User>();
            }

            return listOfItems;
        }
    }

    /// <summary>
    /// Roles held by one user, grouped with their users by Query.
    /// </summary>
    public IList<Role> SelectByUserId(int userId, bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@userId", userId);
        parameters.Add("@includeDeleted", includeDeleted);

        var result = Query("cnfg_Roles_SelectByUserId", parameters);

        return result.ToList();
    }

    /// <summary>
    /// Roles linked to one directory group, grouped with their users by Query.
    /// </summary>
    public List<Role> SelectByActiveDirectoryGroupId(int activeDirectoryGroupId, bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@activeDirectoryGroupId", activeDirectoryGroupId);
        parameters.Add("@includeDeleted", includeDeleted);

        var result = Query("cnfg_Roles_SelectByActiveDirectoryGroupId", parameters);

        return result.ToList();
    }

    public int CountAllRoles(bool includeDeleted, string filter)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        var result = Count(parameters, "cnfg_Roles_CountAll");

        return result;
    }

    /// <summary>
    /// Deletes a role through explicitly typed SqlParameters on a command built by GetSqlCommand.
    /// The current user and the correlation id go along with the role id.
    /// </summary>
    public virtual void Delete(Role role, Guid correlationId)
    {
        var roleIdSqlParameter = new SqlParameter("@roleId", SqlDbType.Int)
        {
            Value = role.RoleId
        };

        var domainUserSqlParameter = new SqlParameter("@domainUser", SqlDbType.NVarChar)
        {
            Value = currentUser
        };

        var correlationIdSqlParameter = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
        {
            Value = correlationId
        };

        var parameterList = new List<SqlParameter>
        {
            roleIdSqlParameter,
            domainUserSqlParameter,
            correlationIdSqlParameter
        };

        using (var connection = CreateConnection())
        using (var command = GetSqlCommand(connection, "cnfg_Roles_Delete", parameterList))
        {
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Signatures that match the Insert and SelectAll method groups of the Users and
    /// ActiveDirectoryGroups clients, so CreateIfNotExists can be given either client.
    /// </summary>
    private delegate T Context_Insert<T>(T toInsert, Guid correlationId);
    private delegate ICollection<T> Context_SelectAll<T>(bool includeDeleted);


    /// <summary>
    /// Creates the items in list that the store does not yet hold, matching them with the given
    /// comparer. It returns the stored counterparts of the input items.
    /// </summary>
    private ICollection<T> CreateIfNotExists<T>(Role insertedRole, ICollection<T> list,
        IEqualityComparer<T> comparer,
        Context_SelectAll<T> context_SelectAll,
        Context_Insert<T> context_Insert,
        Guid correlationId)
    {
        // Deleted items are read too (true), so an item that exists only in deleted form is
        // treated as existing and is not created again.
        var all = context_SelectAll(true);
        // Except yields the input items that have no match in all, with duplicates removed. For
        // example, input {a, b, b} against stored {a} gives {b}.
        var createList = list.Except(all, comparer);

        foreach (var candidateToInsert in createList)
        {
            // T has no constraint, so the Roles property is set through dynamic binding; a T
            // without a settable Roles member fails at run time here.
            dynamic candidate = candidateToInsert;

            //New role DomainUser is assigned to role, then create roles
            candidate.Roles = new Collection<Role>
            {
                insertedRole
            };

            // The new item carries the inserted role in its Roles collection, and the value the
            // insert delegate returns is discarded.
            context_Insert(candidate, correlationId);
        }


        // all was read before the inserts, so the returned list holds only the stored items that
        // matched an input item. Items created in the loop above are not in it.
        return list.Where(u => all.Any(au => comparer.Equals(u, au)))
            .Select(u => all.First(au => comparer.Equals(u, au)))
            .ToList();
    }

    /// <summary>
    /// Inserts a role and all its links in one transaction, then returns a fresh read of the stored
    /// role.
    /// </summary>
    public Role Insert(Role role, Guid correlationId)
    {
        var permissionsClient = new Permissions(connectionString, currentUser);

        var parameters = CreateDefaultInsertUpdateParameters(role, correlationId);

        Role result;

        using (var connection = CreateConnection())
        {
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // First throws if the insert procedure returns no row, and the scope then rolls
                // back without completing.
                result = Query("cnfg_Roles_Insert", parameters).First();

                // The returned row only has users from the join, so the caller's wanted
                // collections are copied onto it before the link steps read them.
                result.Users = role.Users;
                result.ActiveDirectoryGroups = role.ActiveDirectoryGroups;
                result.Permissions = role.Permissions;
                result.MessageViewIds = role.MessageViewIds;
                result.C4DiagramSetIds = role.C4DiagramSetIds;

                var userClient = new Users(connectionString, currentUser);
                var activeDirectoryGroupsClient = new ActiveDirectoryGroups(connectionString, currentUser);
                // Existence of users is judged by domain user name here, while the link steps
                // below compare users by id.
                var userIdComparer = new User_DomainUserNameComparer();
                var adg_IdComparer = new ActiveDirectoryGroup_Id_Comparer();

                // Replaces Users with the stored counterparts that CreateIfNotExists returns.
                result.Users = CreateIfNotExists(result, result.Users, userIdComparer, userClient.SelectAll,
                    userClient.Insert, correlationId);

                result.ActiveDirectoryGroups = CreateIfNotExists(result, result.ActiveDirectoryGroups, adg_IdComparer,
                    activeDirectoryGroupsClient.SelectAll, activeDirectoryGroupsClient.Insert, correlationId);


                // Passing null as the old list makes every item in the role's collection count as
                // new, so each one gets a link row.
                InsertOrUpdateUsersInRole(result, null, correlationId);
                InsertOrUpdateActiveDirectoryGroupsInRole(result, null, correlationId);

                // The permissions client writes the permission links and its return value becomes
                // the role's Permissions.
                result.Permissions = permissionsClient.WithoutTransaction_InsertOrUpdateInRole(result.RoleId.Value, result.Permissions, null, correlationId);
                InsertMessageViewsInRoles(result, null, correlationId);
                InsertC4DiagramSetsInRole(result, null, correlationId);

                // Commits everything written above; an exception before this line leaves the scope
                // uncompleted and the writes are rolled back when it is disposed.
                scope.Complete();
            }
        }

        // Re-read after commit so the caller gets the stored state, including the C4 diagram set
        // ids that SelectById loads.
        return SelectById(result.RoleId.Value);
    }

    /// <summary>
    /// Shared parameters for insert and update: name, description, the acting user and the
    /// correlation id.
    /// </summary>
    private DynamicParameters CreateDefaultInsertUpdateParameters(Role role, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", role.Name);
        parameters.Add("@description", role.Description);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return parameters;
    }

    /// <summary>
    /// Updates a role and brings each of its link sets in line with the collections on the passed
    /// role, all inside one transaction.
    /// </summary>
    public Role Update(Role role, Guid correlationId)
    {
        var userClient = new Users(connectionString, currentUser);
        var activeDirectoryGroupsClient = new ActiveDirectoryGroups(connectionString, currentUser);
        var permissionClient = new Permissions(connectionString, currentUser);

        var parameters = CreateDefaultInsertUpdateParameters(role, correlationId);

        // RoleId, IsActive and IsDeleted are only sent on update; insert takes its id from the
        // procedure result.
        parameters.Add("@roleId", role.RoleId);
        parameters.Add("@isActive", role.IsActive);
        parameters.Add("@isDeleted", role.IsDeleted);

        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // The before-state of every link set is captured before the update procedure and the
            // link writes run, so each diff compares against what was stored at the start.
            var usersBefore = userClient.SelectByRoleId(role.RoleId.Value, true).ToList();
            var adgBefore = activeDirectoryGroupsClient.SelectByRoleId(role.RoleId.Value, true);

            var permissionsBefore = permissionClient.SelectByRoles(new List<int> { role.RoleId.Value });
            var messageViewIdsBefore = this.SelectMessageViewIdsByRoleId(role.RoleId.Value);
            var c4DiagramSetIdsBefore = this.SelectC4DiagramSetIdsByRoleId(role.RoleId.Value);

            // The row returned by the update procedure is not used further; the method's result
            // comes from SelectById at the end.
            var result = Query("cnfg_Roles_Update", parameters).FirstOrDefault();

            // Removals run before additions. Each pair uses the same before-list, so an item
            // present in both old and new lists is neither deleted nor inserted again.
            DeleteUsersInRole(role, usersBefore, correlationId);
            DeleteActiveDirectoryGroupsInRole(role, adgBefore, correlationId);
            DeleteMessageViewsInRoles(role, messageViewIdsBefore, correlationId);
            this.DeleteC4DiagramSetsInRole(role, c4DiagramSetIdsBefore, correlationId);

            InsertOrUpdateUsersInRole(role, usersBefore, correlationId);
            InsertOrUpdateActiveDirectoryGroupsInRole(role, adgBefore, correlationId);

            // Message views and C4 diagram sets are skipped by their helpers when the role's id
            // list is null, so null leaves those links as they are.
            this.InsertMessageViewsInRoles(role, messageViewIdsBefore, correlationId);
            this.InsertC4DiagramSetsInRole(role, c4DiagramSetIdsBefore, correlationId);

            if (role.Permissions != null)
            {
                //Only update permissions if they are passed inte service (not null). Used by methods which don't want to update permissions.
                permissionClient.WithoutTransaction_Delete(role.Permissions, permissionsBefore, correlationId);
                var permissions = permissionClient.WithoutTransaction_InsertOrUpdateInRole(role.RoleId.Value, role.Permissions,
                    permissionsBefore, correlationId);
            }

            scope.Complete();
        }

        // Fresh read after commit, as in Insert.
        return SelectById(role.RoleId.Value);
    }

    /// <summary>
    /// Undoes a role's deletion through the restore procedure, recording the acting user and
    /// correlation id.
    /// </summary>
    public void Restore(int roleId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_Roles_Restore");
    }

    /// <summary>
    /// Adds links between a message view and each role in roles that is not in oldRoles by role id;
    /// nothing is updated or removed here. For example, roles {1,2,3} with oldRoles {2} inserts
    /// links for 1 and 3.
    /// </summary>
    internal void WithoutTransaction_InsertOrUpdateRolesInMessageView(int messageViewId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
    {
        //No inserts/updates to perform
        if (roles is null || roles.Count == 0)
        {
            return;
        }

        //If input is null, set to empty object to be able to perform LINQ queries
        if (oldRoles is null)
        {
            oldRoles = new List<Role>();
        }

        // A comparer instance is created per element; equality is by role id.
        var toInsert = roles.Where(r1 =>
                    oldRoles.Contains(r1, new Role_Id_Comparer()) == false
                );

        foreach (var adg in toInsert)
        {
            //Insert
            WithoutTransaction_InsertRoleInMessageView(adg.RoleId.Value, messageViewId, correlationId);
        }
    }

    /// <summary>
    /// Removes the links for roles that are in oldRoles but not in roles. A null roles is treated
    /// as empty, so every old link is removed. For example, oldRoles {1,2} with roles {2} removes
    /// role 1.
    /// </summary>
    internal void WithoutTransaction_DeleteRolesInMessageView(int messageViewId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
    {
        //If input is null, set to empty object to be able to perform LINQ queries
        if (roles is null)
        {
            roles = new List<Role>();
        }

        var toDelete = oldRoles.Except<Role>(roles, new Role_Id_Comparer()).ToList();

        foreach (var role in toDelete)
        {
            var roleId = role.RoleId.Value;

            WithoutTransaction_DeleteRoleInMessageView(roleId, messageViewId, correlationId);
        }
    }

    /// <summary>
    /// Same insert-only diff as the message view version, applied to C4 diagram set links.
    /// </summary>
    internal void WithoutTransaction_InsertOrUpdateRolesInC4DiagramSet(int c4DiagramSetId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
    {
        //No inserts/updates to perform
        if (roles is null || roles.Count == 0)
        {
            return;
        }

        //If input is null, set to empty object to be able to perform LINQ queries
        if (oldRoles is null)
        {
            oldRoles = new List<Role>();
        }

        var toInsert = roles.Where(r1 =>
            oldRoles.Contains(r1, new Role_Id_Comparer()) == false
        );

        foreach (var adg in toInsert)
        {
            //Insert
            WithoutTransaction_InsertRoleInC4DiagramSet(adg.RoleId.Value, c4DiagramSetId, correlationId);
        }
    }

    /// <summary>
    /// Removes C4 diagram set links for roles dropped from the list. A null roles removes all old
    /// links, while a null oldRoles removes nothing.
    /// </summary>
    internal void WithoutTransaction_DeleteRolesInC4DiagramSet(int c4DiagramSetId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
    {
        //If input is null, set to empty object to be able to perform LINQ queries
        if (roles is null)
        {
            roles = new List<Role>();
        }

        //If input is null, set to empty object to be able to perform LINQ queries
        if (oldRoles is null)
        {
            oldRoles = new List<Role>();
        }

        var toDelete = oldRoles.Except<Role>(roles, new Role_Id_Comparer()).ToList();

        foreach (var role in toDelete)
        {
            var roleId = role.RoleId.Value;

            WithoutTransaction_DeleteRoleInC4DiagramSet(roleId, c4DiagramSetId, correlationId);
        }
    }

    /// <summary>
    /// Writes one role and message view link row.
    /// </summary>
    internal void WithoutTransaction_InsertRoleInMessageView(int roleId, int messageViewId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);
        parameters.Add("@messageViewId", messageViewId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_RolesInMessageViews_Insert");
    }

    /// <summary>
    /// A call where both ids are zero returns without touching the database; if only one id is
    /// zero, the call still goes through.
    /// </summary>
    internal void WithoutTransaction_DeleteRoleInMessageView(int roleId, int messageViewId, Guid correlationId)
    {
        if (roleId == 0 && messageViewId == 0)
        {
            return;
        }

        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);
        parameters.Add("@messageViewId", messageViewId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_RolesInMessageViews_Delete");
    }

    /// <summary>
    /// Writes one role and C4 diagram set link row.
    /// </summary>
    internal void WithoutTransaction_InsertRoleInC4DiagramSet(int roleId, int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);
        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_RolesInC4DiagramSets_Insert");
    }

    /// <summary>
    /// Removes one role and C4 diagram set link row. Unlike the message view version, it has no
    /// zero-id guard.
    /// </summary>
    internal void WithoutTransaction_DeleteRoleInC4DiagramSet(int roleId, int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);
        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_RolesInC4DiagramSets_Delete");
    }

    /// <summary>
    /// A null MessageViewIds means the caller is not changing message views, so nothing is deleted.
    /// An empty list means none are wanted, so every old link is removed.
    /// </summary>
    internal void DeleteMessageViewsInRoles(Role role, List<int> oldMessageViewIds, Guid correlationId)
    {
        if (role.MessageViewIds is null)
        {
            return;
        }

        if (oldMessageViewIds is null)
        {
            oldMessageViewIds = new List<int>();
        }

        var newMessageViewIds = role.MessageViewIds ?? new List<int>();

        //Delete in DB
        foreach (var id in oldMessageViewIds.Except(newMessageViewIds).ToList())
        {
            var roleId = role.RoleId.Value;

            this.WithoutTransaction_DeleteRoleInMessageView(roleId, id, correlationId);
        }
    }

    /// <summary>
    /// Inserts links for ids in the role's list that are not among the old ids. With old {5,6} and
    /// new {4,5} only 4 is added, and a null old list adds every id.
    /// </summary>
    internal void InsertMessageViewsInRoles(Role role, List<int> oldMessageViewIds, Guid correlationId)
    {
        if (role.MessageViewIds is null)
        {
            return;
        }
        if (oldMessageViewIds is null)
        {
            oldMessageViewIds = new List<int>();
        }
        var newMessageViewIds = role.MessageViewIds ?? new List<int>();

        var toAdd = newMessageViewIds.Except(oldMessageViewIds).ToList();

        var roleId = role.RoleId.Value;

        //Insert to DB
        foreach (var id in toAdd)
        {
            WithoutTransaction_InsertRoleInMessageView(roleId, id, correlationId);
        }
    }

    /// <summary>
    /// Reads the message view ids linked to a role on a new connection, as a plain list of ints.
    /// </summary>
    private List<int> SelectMessageViewIdsByRoleId(int roleId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);

        using (var connection = this.CreateConnection())
        {
            var result = connection.Query<int>(
                    "cnfg_RolesInMessageViews_SelectMessageViewIdsByRoleId",
                    parameters,
                    commandType: CommandType.StoredProcedure)
                .ToList();

            return result;
        }
    }

    /// <summary>
    /// Reads the C4 diagram set ids linked to a role on a new connection. SelectById and Update
    /// both use it.
    /// </summary>
    private List<int> SelectC4DiagramSetIdsByRoleId(int roleId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);

        using (var connection = this.CreateConnection())
        {
            var result = connection.Query<int>(
                    "cnfg_RolesInC4DiagramSets_SelectC4DiagramSetIdsByRoleId",
                    parameters,
                    commandType: CommandType.StoredProcedure)
                .ToList();

            return result;
        }
    }

    /// <summary>
    /// Adds the C4 diagram set links present in the role's id list but absent from oldIds. A null
    /// list on the role leaves the links unchanged.
    /// </summary>
    private void InsertC4DiagramSetsInRole(Role role, List<int> oldIds, Guid correlationId)
    {
        if (role.C4DiagramSetIds is null)
        {
            return;
        }

        if (oldIds is null)
        {
            oldIds = new List<int>();
        }

        var toAdd = role.C4DiagramSetIds.Except(oldIds).ToList();
        var roleId = role.RoleId.Value;

        //Insert to DB
        foreach (var id in toAdd)
        {
            this.WithoutTransaction_InsertRoleInC4DiagramSet(roleId, id, correlationId);
        }
    }

    /// <summary>
    /// Removes the C4 diagram set links present in oldIds but absent from the role's list. A null
    /// list on the role means no change, not remove all.
    /// </summary>
    private void DeleteC4DiagramSetsInRole(Role role, List<int> oldIds, Guid correlationId)
    {
        if (role.C4DiagramSetIds is null)
        {
            return;
        }

        if (oldIds is null)
        {
            oldIds = new List<int>();
        }

        foreach (var id in oldIds.Except(role.C4DiagramSetIds).ToList())
        {
            WithoutTransaction_DeleteRoleInC4DiagramSet(role.RoleId.Value, id, correlationId);
        }
    }

    /// <summary>
    /// Marked obsolete with error set to true, so any call to it fails to compile; it only forwards
    /// to SelectById.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public virtual Role SelectByKey(int? roleId)
    {
        return SelectById(roleId.Value);
    }

    /// <summary>
    /// Returns null when no role has this id. Otherwise it adds the role's C4 diagram set ids with
    /// a second call.
    /// </summary>
    public Role SelectById(int roleId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@roleId", roleId);

        var result = Query("cnfg_Roles_SelectByKey", parameters).FirstOrDefault();

        if (result is not null)
        {
            result.C4DiagramSetIds = SelectC4DiagramSetIdsByRoleId(roleId);
        }

        return result;
    }

    /// <summary>
    /// Returns the first role with this name, or null. The C4 diagram set ids are not loaded here.
    /// </summary>
    public virtual Role SelectByName(string name)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", name);

        var role = Query("cnfg_Roles_SelectByName", parameters).FirstOrDefault();

        return role;
    }


    /// <summary>
    /// Runs a role procedure whose rows join each role to its users, and folds them into one Role
    /// per role id. A new Role starts whenever the RoleId differs from the previous row, so the
    /// procedure must return each role's rows together. For example, rows (1,u1), (1,u2), (2,no
    /// user) give role 1 with two users and role 2 with none.
    /// </summary>
    private List<Role> Query(string procedureName, DynamicParameters p)
    {
        Role current = null;
        var items = new List<Role>();

        using (var connection = CreateConnection())
        {
            // splitOn "UserId" maps the columns from UserId onward to User and the columns before
            // it to Role.
            connection.Query<Role, User, Role>(
                procedureName, (role, user) =>
                {
                    if (current == null || current.RoleId != role.RoleId)
                    {
                        role.Users = new Collection<User>(); // create domainUsers collection
                        items.Add(role);
                        current = role;
                    }

                    // A row that maps to no User adds nothing, so a role without users keeps its
                    // empty collection.
                    if (user != null)
                    {
                        current.Users.Add(user);
                    }

                    // The value returned from the callback is not used; the results are collected
                    // in items.
                    return current;
                },
                p,
                commandType: CommandType.StoredProcedure,
                splitOn: "UserId"
            );
        }

        return items;
    }

    /// <summary>
    /// Removes user links for users in the before-list whose id is not in the role's current Users.
    /// </summary>
    private void DeleteUsersInRole(Role role, List<User> oldUsers, Guid correlationId)
    {
        //Delete users that are no longer in the new List of users
        foreach (var user in oldUsers.Except<User>(role.Users, new User_Id_Comparer()).ToList())
        {
            var parameters = new DynamicParameters();

            parameters.Add("@userId", user.UserId.Value);
            parameters.Add("@roleId", role.RoleId.Value);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_UsersInRoles_DeleteByUserIdAndRoleId");
        }
    }

    /// <summary>
    /// Adds user links for the role's users whose id is not in oldUsers. An empty or null Users
    /// list adds nothing and removes nothing, and a null oldUsers links every user.
    /// </summary>
    private void InsertOrUpdateUsersInRole(Role role, List<User> oldUsers, Guid correlationId)
    {
        //No inserts/updates to perform
        if (role.Users is null || role.Users.Count == 0)
        {
            return;
        }

        //If input is null, set to empty object to be able to perform LINQ queries
        if (oldUsers is null)
        {
            oldUsers = new List<User>();
        }

        // The list is materialized before any link rows are written.
        var toInsert = role.Users.Where(d1 =>
                    oldUsers.Contains(d1, new User_Id_Comparer()) == false
                ).ToList()
            ;

        foreach (var r in toInsert)
        {
            //Insert
            var parameters = new DynamicParameters();

            parameters.Add("@userId", r.UserId);
            parameters.Add("@roleId", role.RoleId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_UsersInRoles_Insert");
        }
    }

    /// <summary>
    /// Removes directory group links for groups in the before-list whose id is not in the role's
    /// current groups.
    /// </summary>
    private void DeleteActiveDirectoryGroupsInRole(Role role, List<ActiveDirectoryGroup> oldActiveDirectoryGroups,
        Guid correlationId)
    {
        //Delete groups that are no longer in the new List of groups
        foreach (var adg in oldActiveDirectoryGroups.Except<ActiveDirectoryGroup>(role.ActiveDirectoryGroups, new ActiveDirectoryGroup_Id_Comparer()).ToList())
        {
            var parameters = new DynamicParameters();

            parameters.Add("@activeDirectoryGroupId", adg.ActiveDirectoryGroupId.Value);
            parameters.Add("@roleId", role.RoleId.Value);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_ActiveDirectoryGroupsInRoles_Delete");
        }
    }

    /// <summary>
    /// Adds directory group links for the role's groups whose id is not in the before-list. An
    /// empty or null list adds nothing, and a null before-list links every group.
    /// </summary>
    private void InsertOrUpdateActiveDirectoryGroupsInRole(Role role, List<ActiveDirectoryGroup> oldActiveDirectoryGroups,
        Guid correlationId)
    {
        //No inserts/updates to perform
        if (role.ActiveDirectoryGroups is null || role.ActiveDirectoryGroups.Count == 0)
        {
            return;
        }

        //If input is null, set to empty object to be able to perform LINQ queries
        if (oldActiveDirectoryGroups is null)
        {
            oldActiveDirectoryGroups = new List<ActiveDirectoryGroup>();
        }

        var toInsert = role.ActiveDirectoryGroups.Where(d1 =>
           oldActiveDirectoryGroups.Contains(d1, new ActiveDirectoryGroup_Id_Comparer()) == false
        );

        // The query is deferred, so each group is compared with the before-list as the loop
        // reaches it.
        foreach (var adg in toInsert)
        {
            //Insert
            var parameters = new DynamicParameters();

            parameters.Add("@roleId", role.RoleId);
            parameters.Add("@activeDirectoryGroupId", adg.ActiveDirectoryGroupId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_ActiveDirectoryGroupsInRoles_Insert");
        }
    }
    #endregion
}
