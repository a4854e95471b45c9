/*
 * Reads and writes Active Directory group records and their role links through stored procedures,
 * using Dapper. Each select, including the reads inside Insert and Update, goes through the
 * private Query helper, which folds joined group-and-role rows into groups that each carry a Roles
 * collection. Insert and Update write the group row and then reconcile its role links inside a
 * TransactionScope, and both return a fresh copy read through SelectById. Update loads the
 * existing roles once, deletes links that are no longer wanted, and then inserts the new ones,
 * with both steps comparing against that same list.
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

namespace Gallerel.Libraries.DAL.Config;

public class ActiveDirectoryGroups : DataAccess
{
    /// <param name="connectionString">The db connection string.</param>
    /// <param name="currentUser">Current user who executes the method.</param>
    public ActiveDirectoryGroups(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    { }


    public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        return this.Query("cnfg_ActiveDirectoryGroups_SelectAll", p);
    }

    /// <summary>
    /// Paged overload: the filter is sent only when it is not null or empty, and the ordering only
    /// when it is not null or whitespace, so the procedure's own defaults apply otherwise; a filter
    /// of spaces is still sent.
    /// </summary>
    public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        if (!string.IsNullOrEmpty(filter))
            p.Add("@filter", filter);
        if (!string.IsNullOrWhiteSpace(orderBy))
            p.Add("@orderBy", orderBy);

        return this.Query("cnfg_ActiveDirectoryGroups_SelectAll", p);
    }

    /// <summary>
    /// Uses the same filter rule as the paged SelectAll, so a count and its pages are built from
    /// the same parameters.
    /// </summary>
    public int CountAll(bool includeDeleted, string filter)
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
            p.Add("@filter", filter);

        return this.Count(p, "cnfg_ActiveDirectoryGroups_CountAll");
    }

    public List<ActiveDirectoryGroup> SelectByRoleId(int roleId, bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.Add("@roleId", roleId);
        p.Add("@includeDeleted", includeDeleted);

        return this.Query("cnfg_ActiveDirectoryGroups_SelectByRoleId", p);
    }

    public virtual ActiveDirectoryGroup Insert(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@domain", activeDirectoryGroup.DomainName);
        p.Add("@name", activeDirectoryGroup.GroupName);
        p.Add("@description", activeDirectoryGroup.Description);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        ActiveDirectoryGroup record;

        using (var connection = CreateConnection())
        {
            using (var tran = new TransactionScope())
            {
                // The insert procedure returns the new row, and First throws if it returns none,
                // so the transaction is never completed.
                record = this.Query("cnfg_ActiveDirectoryGroups_Insert", p).First();

                record.Roles = activeDirectoryGroup.Roles;

                // Passing null as the old roles means every role supplied on the input group is
                // inserted as a new link.
                InsertOrUpdateRolesInActiveDirectoryGroup(record, null, correlationId);

                tran.Complete();
            }
        }

        // Read after the scope ends, so the returned group holds its id, DomainGroupName and the
        // roles as stored.
        return this.SelectById(record.ActiveDirectoryGroupId.Value);
    }

    public virtual ActiveDirectoryGroup Update(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
    {
        var p = new DynamicParameters();
        // ActiveDirectoryGroupId.Value throws if the id is null, before any database call is made.
        p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
        p.Add("@domain", activeDirectoryGroup.DomainName);
        p.Add("@name", activeDirectoryGroup.GroupName);
        p.Add("@description", activeDirectoryGroup.Description);
        p.Add("@isActive", activeDirectoryGroup.IsActive);
        p.Add("@isDeleted", activeDirectoryGroup.IsDeleted);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        using (var tran = new TransactionScope())
        {
            this.Query("cnfg_ActiveDirectoryGroups_Update", p).SingleOrDefault();

            // Loads the group's current roles before any link changes, so the delete and insert
            // steps work from one snapshot.
            var oldRoles = new Roles(this.connectionString, this.currentUser).SelectByActiveDirectoryGroupId(activeDirectoryGroup.ActiveDirectoryGroupId.Value, true).ToList();

            DeleteRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);

            InsertOrUpdateRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);

            tran.Complete();
        }

        return this.SelectById(activeDirectoryGroup.ActiveDirectoryGroupId.Value);
    }

    /// <summary>
    /// With old roles {1,2,3} and new roles {2,4} under Role_Id_Comparer, links 1 and 3 are deleted
    /// here and 4 is added by the insert step. A null Roles list deletes every existing link.
    /// </summary>
    private void DeleteRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
    {
        List<Role> roles = null;

        if (activeDirectoryGroup.Roles != null)
        {
            // Find deleted roles
            roles = oldRoles.Except<Role>(activeDirectoryGroup.Roles, new Role_Id_Comparer()).ToList();
        }
        else
        {
            roles = oldRoles;
        }

        foreach (var item in roles)
        {
            var p = new DynamicParameters();
            p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
            p.Add("@roleId", item.RoleId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_ActiveDirectoryGroupsInRoles_Delete");
        }
    }

    /// <summary>
    /// Returns at once on null or empty Roles, so under Update a null or empty list ends with no
    /// links at all, since the delete step has already removed them.
    /// </summary>
    private void InsertOrUpdateRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
    {
        // No roles, no save
        if (activeDirectoryGroup.Roles == null || activeDirectoryGroup.Roles.Count == 0)
            return;

        if (oldRoles == null)
            oldRoles = new List<Role>();

        foreach (var item in activeDirectoryGroup.Roles)
        {
            // No old records found, insert it 
            if (!oldRoles.Contains(item, new Role_Id_Comparer()))
            {
                var p = new DynamicParameters();
                p.Add("@roleId", item.RoleId);
                p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);

                this.Execute(p, "cnfg_ActiveDirectoryGroupsInRoles_Insert");
            }
        }
    }

    /// <summary>
    /// Marked obsolete as an error, so any call fails to compile; it forwards to SelectById, and a
    /// null id throws on Value.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public virtual ActiveDirectoryGroup SelectByKey(int? activeDirectoryGroupId)
    {
        return this.SelectById(activeDirectoryGroupId.Value);
    }

    /// <summary>
    /// Returns null when no row matches. Otherwise DomainGroupName joins Domain and Name with a
    /// backslash, so "CORP" and "Admins" give "CORP\Admins".
    /// </summary>
    public ActiveDirectoryGroup SelectById(int activeDirectoryGroupId)
    {
        var activeDirectoryGroup = new ActiveDirectoryGroup();
        var p = new DynamicParameters();
        p.Add("@activeDirectoryGroupId", activeDirectoryGroupId);

        activeDirectoryGroup = this.Query("cnfg_ActiveDirectoryGroups_SelectByKey", p).FirstOrDefault();

        if (activeDirectoryGroup != null)
            activeDirectoryGroup.DomainGroupName = activeDirectoryGroup.Domain + "\\" + activeDirectoryGroup.Name;

        return activeDirectoryGroup;
    }

    /// <summary>
    /// Unlike SelectById, this does not fill DomainGroupName on the result.
    /// </summary>
    public virtual ActiveDirectoryGroup SelectByFullName(string groupName, string domain)
    {
        var p = new DynamicParameters();
        p.Add("@name", groupName);
        p.Add("@domain", domain);

        return this.Query("cnfg_ActiveDirectoryGroups_SelectByDomainAndName", p).FirstOrDefault();
    }

    /// <summary>
    /// Builds typed SqlParameters and runs the delete procedure directly with ExecuteNonQuery,
    /// outside the Dapper-based Query helper and without a TransactionScope.
    /// </summary>
    public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
    {
        var sqlUserID = new SqlParameter("@activeDirectoryGroupId", System.Data.SqlDbType.Int);
        sqlUserID.Value = activeDirectoryGroup.ActiveDirectoryGroupId;

        var sqlDomainUser = new SqlParameter("@domainUser", System.Data.SqlDbType.NVarChar);
        sqlDomainUser.Value = this.currentUser;

        var sqlCorrelationId = new SqlParameter("@correlationId", System.Data.SqlDbType.UniqueIdentifier);
        sqlCorrelationId.Value = correlationId;

        using (DbConnection dbConnection = CreateConnection())
        {
            using (var cmd = this.GetSqlCommand(dbConnection, "cnfg_ActiveDirectoryGroups_Delete", new List<SqlParameter>()
                {
                    sqlUserID,
                    sqlDomainUser,
                    sqlCorrelationId
                }))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Multi-maps each row at the RoleId column: the columns before it become the group and the
    /// columns from it on become the role. The records list, not Dapper's return value, is the
    /// result.
    /// </summary>
    private List<ActiveDirectoryGroup> Query(string procedureName, DynamicParameters p)
    {
        ActiveDirectoryGroup previousRecord = null;
        var records = new List<ActiveDirectoryGroup>();

        using (var cnn = this.CreateConnection())
        {
            // Execute stored procedure using dapper.

            var _ = cnn.Query<ActiveDirectoryGroup, Role, ActiveDirectoryGroup>(
                procedureName,
                map: (adg, r) =>
                {
                    // A new group starts only when the id differs from the previous row's. This
                    // relies on the procedure returning each group's rows one after another;
                    // otherwise the same group is added more than once. Rows (1,A), (1,B),
                    // (2,none) give group 1 with roles A and B, and group 2 with none.
                    if (previousRecord == null || adg.ActiveDirectoryGroupId != previousRecord.ActiveDirectoryGroupId)
                    {
                        adg.Roles = new Collection<Role>();
                        records.Add(adg);
                        previousRecord = adg;
                    }

                    // The role is null for a row with no role data, so a group without roles keeps
                    // its empty collection.
                    if (r != null)
                        previousRecord.Roles.Add(r);

                    return previousRecord;
                },
                p,
                commandType: CommandType.StoredProcedure,
                splitOn: "RoleId");
        }

        return records;
    }
}
