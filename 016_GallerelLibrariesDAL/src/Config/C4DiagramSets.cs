/*
 * Reads and writes diagram sets and their tags through stored procedures, using Dapper over the
 * connection and query helpers of the DataAccess base. Listing and counting share one parameter
 * shape so that a page and its total are built from the same filter, tag and visibility inputs.
 * Reading one set fills its roles, each with its own permissions, and its tags through separate
 * queries. Insert and update run the set row and the role and permission changes in one ambient
 * TransactionScope, so either all of them land or none do. Tag links are kept separately, always
 * under the same item type value.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.DAL.Config;

public class C4DiagramSets : DataAccess
{
    /// <summary>
    /// Used by LoadRoles to select permissions; the role and permission write helpers pass
    /// PermissionObjectTypes.C4DiagramSet directly, which is the same value.
    /// </summary>
    private const PermissionObjectTypes C4DiagramSetPermissionObjectType = PermissionObjectTypes.C4DiagramSet;

    public C4DiagramSets(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public virtual async Task<List<C4DiagramSetModel>> SelectAllAsync()
    {
        // Calls the paged overload with -1 for both item count and page, no filter, no tags and
        // ascending name order.
        return await SelectAllAsync(-1, -1, "", "Name ASC");
    }

    public virtual Task<List<C4DiagramSetModel>> SelectAllAsync(int numberOfItems, int page, string filter, string orderBy, List<int> tagIds = null, bool includeDeleted = false)
    {
        return SelectAllCoreAsync(numberOfItems, page, filter, orderBy, tagIds, null, false, includeDeleted);
    }

    public virtual Task<List<C4DiagramSetModel>> SelectAllInSetsAsync(IReadOnlyCollection<int> readableSetIds,
        int numberOfItems, int page, string filter, string orderBy, List<int> tagIds = null, bool includeDeleted = false)
    {
        return SelectAllCoreAsync(numberOfItems, page, filter, orderBy, tagIds, readableSetIds, true, includeDeleted);
    }

    /// <summary>
    /// Shared body of both list methods. filterBySets is sent as its own flag, so the procedure can
    /// tell a call with no visibility limit (null set list, flag false) from one limited to a given
    /// list, even an empty one.
    /// </summary>
    private async Task<List<C4DiagramSetModel>> SelectAllCoreAsync(int numberOfItems, int page, string filter,
        string orderBy, List<int> tagIds, IReadOnlyCollection<int> readableSetIds, bool filterBySets, bool includeDeleted)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        // A null filter becomes an empty string, and a blank orderBy falls back to name ascending,
        // so the procedure never receives null for these.
        parameters.Add("@filter", filter ?? "");
        parameters.Add("@orderBy", string.IsNullOrWhiteSpace(orderBy) ? "Name ASC" : orderBy);
        IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
        IdArrayTableType.AddIdTable(parameters, readableSetIds, "readableC4DiagramSetIds");
        parameters.Add("@filterBySets", filterBySets);
        parameters.Add("@includeDeleted", includeDeleted);

        using var connection = CreateConnection();
        // Collects one model per set id, because the procedure returns one row per set and tag
        // pair.
        var diagramSetsById = new Dictionary<int, C4DiagramSetModel>();

        // Each row is split at the TagId column into the set part and the tag part. For a set with
        // tags 4 and 9, two rows arrive and both resolve to the same model, which ends with two
        // tags. A set with no tags arrives once with a null TagId and ends with an empty list.
        await connection.QueryAsync<C4DiagramSetModel, SelectAllTagRow, C4DiagramSetModel>(
            "cnfg_C4DiagramSets_SelectAll",
            (set, tag) =>
            {
                // The first row seen for a set becomes the kept instance. Later rows for the same
                // id only contribute their tag, and their set columns are dropped.
                if (!diagramSetsById.TryGetValue(set.C4DiagramSetId, out var current))
                {
                    current = set;
                    current.Tags = new List<Tag>();
                    diagramSetsById[set.C4DiagramSetId] = current;
                }

                // Skips rows whose TagId is null or not positive, and skips a tag already on the
                // set, so a repeated row does not add the same tag twice.
                if (tag is { TagId: > 0 } && current.Tags.All(currentTag => currentTag.TagId != tag.TagId))
                {
                    current.Tags.Add(new Tag
                    {
                        TagId = tag.TagId.Value,
                        Name = tag.Name,
                        IsActive = tag.IsActive,
                        IsDeleted = tag.IsDeleted,
                        CreatedBy = tag.CreatedBy,
                        Created = tag.Created,
                        ChangedBy = tag.ChangedBy,
                        Changed = tag.Changed
                    });
                }

                // The value returned to Dapper is not used; the result is read from the dictionary
                // afterwards.
                return current;
            },
            parameters,
            commandType: System.Data.CommandType.StoredProcedure,
            splitOn: "TagId");

        return diagramSetsById.Values.ToList();
    }

    public virtual Task<int> CountAllAsync(string filter = "", List<int> tagIds = null, bool includeDeleted = false)
    {
        return CountAllCoreAsync(filter, tagIds, null, false, includeDeleted);
    }

    public virtual Task<int> CountAllInSetsAsync(IReadOnlyCollection<int> readableSetIds, string filter = "",
        List<int> tagIds = null, bool includeDeleted = false)
    {
        return CountAllCoreAsync(filter, tagIds, readableSetIds, true, includeDeleted);
    }

    /// <summary>
    /// Builds the same filter, tag, set-list and deleted parameters as SelectAllCoreAsync, minus
    /// paging and ordering, so a count matches the list it sizes.
    /// </summary>
    private async Task<int> CountAllCoreAsync(string filter, List<int> tagIds, IReadOnlyCollection<int> readableSetIds,
        bool filterBySets, bool includeDeleted)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@filter", filter ?? "");
        IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
        IdArrayTableType.AddIdTable(parameters, readableSetIds, "readableC4DiagramSetIds");
        parameters.Add("@filterBySets", filterBySets);
        parameters.Add("@includeDeleted", includeDeleted);

        var count = await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramSets_CountAll");
        return count;
    }

    /// <summary>
    /// Pass excludeId when renaming an existing set so its own name is not counted against it.
    /// Leave it null when creating.
    /// </summary>
    public virtual async Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", name);
        parameters.Add("@c4DiagramSetId", excludeId);

        var count = await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramSets_IsNameAvailable");
        // Only a scalar of exactly 1 means available; 0 or any other value returns false.
        return count == 1;
    }

    /// <summary>
    /// Returns null when no row matches. Otherwise it adds roles, including deleted ones, with
    /// their permissions, and then the set's non-deleted tags.
    /// </summary>
    public virtual async Task<C4DiagramSetModel> SelectByIdAsync(int c4DiagramSetId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@c4DiagramSetId", c4DiagramSetId);

        var query = await QueryFirstOrDefaultAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_SelectById");

        if (query == null)
        {
            return null;
        }

        query.Roles = LoadRoles(query.C4DiagramSetId);
        query.Tags = await GetTagsByC4DiagramSetIdAsync(query.C4DiagramSetId);

        return query;
    }

    public virtual async Task<C4DiagramSetModel> InsertAsync(
        C4DiagramSetModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", model.Name);
        parameters.Add("@description", model.Description);
        parameters.Add("@webSite", model.WebSite);
        parameters.Add("@diagramMode", (int)model.DiagramMode);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits, so the insert
        // and the role and permission writes, whose helpers carry no transaction of their own,
        // enlist in it. If anything throws before Complete, disposing the scope rolls everything
        // back.
        using var scope = new System.Transactions.TransactionScope(
            System.Transactions.TransactionScopeOption.Required,
            System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

        var result = await QuerySingleAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_Insert");
        // Needs the id generated by the insert, so it must run after the insert query. Passing
        // null for oldRoles treats every given role as new.
        InsertOrUpdateRolesAndPermissions(result.C4DiagramSetId, model.Roles, null, correlationId);

        // The returned model carries the roles as they were sent, not reread from the store.
        result.Roles = model.Roles;

        scope.Complete();

        return result;
    }

    public virtual async Task<C4DiagramSetModel> UpdateAsync(
        C4DiagramSetModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@c4DiagramSetId", model.C4DiagramSetId);
        parameters.Add("@name", model.Name);
        parameters.Add("@description", model.Description);
        parameters.Add("@webSite", model.WebSite);
        parameters.Add("@diagramMode", (int)model.DiagramMode);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using var scope = new System.Transactions.TransactionScope(
            System.Transactions.TransactionScopeOption.Required,
            System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

        // Roles are read before any change so that the delete step and the insert/update step
        // compare the new roles against the same prior state.
        var oldRoles = LoadRoles(model.C4DiagramSetId);
        // Removals run before the row update and the inserts, all inside the same scope.
        DeleteRolesAndPermissions(model.C4DiagramSetId, model.Roles, oldRoles, correlationId);

        var result = await QueryFirstOrDefaultAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_Update");

        InsertOrUpdateRolesAndPermissions(model.C4DiagramSetId, model.Roles, oldRoles, correlationId);

        // When the update procedure returns no row, the method returns null. The role and
        // permission steps have still run and the scope still completes.
        if (result != null)
        {
            result.Roles = model.Roles;
        }

        scope.Complete();

        return result;
    }

    public virtual async Task DeleteAsync(int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4DiagramSets_Delete");
    }

    public virtual async Task RestoreAsync(int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4DiagramSets_Restore");
    }

    public virtual async Task HardDeleteAsync(int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@c4DiagramSetId", c4DiagramSetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4DiagramSets_HardDelete");
    }

    /// <summary>
    /// The role ids go as a table-valued parameter. onlyPermitted is passed unchanged to the
    /// procedure, which decides its effect.
    /// </summary>
    public virtual async Task<List<int>> SelectIdsByRolesAsync(List<int> roleIds, bool onlyPermitted)
    {
        var parameters = new DynamicParameters();

        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
        parameters.Add("@onlyPermitted", onlyPermitted);

        var result = await QueryAsync<int>(parameters, "cnfg_C4DiagramSets_SelectIdsByRoles");
        return result;
    }

    public virtual async Task<List<Tag>> GetTagsByC4DiagramSetIdAsync(int c4DiagramSetId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@itemId", c4DiagramSetId);
        // Every tag method here passes the same item type value 68. It must stay identical across
        // select, insert and delete, or the links written will not be found again.
        parameters.Add("@itemType", 68);
        parameters.Add("@includeDeleted", false);

        var result = await QueryAsync<Tag>(parameters, "cnfg_Tags_SelectByItemId");
        return result;
    }

    public virtual async Task InsertTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@tagId", tagId);
        parameters.Add("@itemId", c4DiagramSetId);
        parameters.Add("@itemType", 68);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_TagsInItems_Insert");
    }

    public virtual async Task DeleteTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@tagId", tagId);
        parameters.Add("@itemId", c4DiagramSetId);
        parameters.Add("@itemType", 68);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_TagsInItems_Delete");
    }

    public virtual async Task DeleteAllTagsInC4DiagramSetAsync(int c4DiagramSetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@itemId", c4DiagramSetId);
        parameters.Add("@itemType", 68);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_TagsInItems_DeleteByItem");
    }

    /// <summary>
    /// Clears every tag link on the set, then inserts one link per given id in order, all under one
    /// correlation id. An empty tagIds simply leaves the set with no tags. A duplicate id is
    /// inserted twice, and the result depends on the insert procedure.
    /// </summary>
    public virtual async Task ReplaceTagsInC4DiagramSetAsync(int c4DiagramSetId, IEnumerable<int> tagIds,
        Guid correlationId)
    {
        var cid = correlationId;

        await DeleteAllTagsInC4DiagramSetAsync(c4DiagramSetId, cid);

        foreach (var tid in tagIds)
        {
            await InsertTagInC4DiagramSetAsync(tid, c4DiagramSetId, cid);
        }
    }

    /// <summary>
    /// Roles are loaded with deleted ones included. When there are none, the permission query is
    /// skipped. Otherwise each role gets the subset of the set's permissions whose RoleId matches,
    /// or an empty list. For example, permissions for roles 3 and 5 are split so role 3 holds only
    /// its own.
    /// </summary>
    protected virtual List<Role> LoadRoles(int c4DiagramSetId)
    {
        var roles = SelectRolesByC4DiagramSetId(c4DiagramSetId, true);

        if (roles.Count == 0)
        {
            return roles;
        }

        var permissions = SelectPermissionsByObject(C4DiagramSetPermissionObjectType, c4DiagramSetId);

        foreach (var role in roles)
        {
            role.Permissions = permissions
                .Where(permission => permission.RoleId == role.RoleId)
                .ToList();
        }

        return roles;
    }

    /// <summary>
    /// Builds a Roles data access object with this instance's connection string and user. Being
    /// protected virtual, this and the helpers below can be replaced in a subclass.
    /// </summary>
    protected virtual List<Role> SelectRolesByC4DiagramSetId(int c4DiagramSetId, bool includeDeleted)
    {
        var rolesDal = new Roles(connectionString, currentUser);

        return rolesDal.SelectByC4DiagramSetId(c4DiagramSetId, includeDeleted);
    }

    protected virtual List<Permission> SelectPermissionsByObject(PermissionObjectTypes objectType, int objectId)
    {
        var permissionsDal = new Permissions(connectionString, currentUser);

        return permissionsDal.SelectByObject(objectType, objectId);
    }

    /// <summary>
    /// Both DAL calls rely on the caller's ambient transaction.
    /// </summary>
    protected virtual void DeleteRolesAndPermissions(int c4DiagramSetId, List<Role> roles, List<Role> oldRoles,
        Guid correlationId)
    {
        var rolesDal = new Roles(connectionString, currentUser);
        var permissionsDal = new Permissions(connectionString, currentUser);

        rolesDal.WithoutTransaction_DeleteRolesInC4DiagramSet(c4DiagramSetId, roles, oldRoles, correlationId);

        // Null role lists become empty lists for the permissions call only; the roles call
        // receives them as given.
        permissionsDal.WithoutTransaction_DeleteInRolesInObject(
            PermissionObjectTypes.C4DiagramSet,
            c4DiagramSetId,
            roles ?? new List<Role>(),
            oldRoles ?? new List<Role>(),
            correlationId);
    }

    protected virtual void InsertOrUpdateRolesAndPermissions(int c4DiagramSetId, List<Role> roles,
        List<Role> oldRoles, Guid correlationId)
    {
        var rolesDal = new Roles(connectionString, currentUser);
        var permissionsDal = new Permissions(connectionString, currentUser);

        rolesDal.WithoutTransaction_InsertOrUpdateRolesInC4DiagramSet(c4DiagramSetId, roles, oldRoles, correlationId);

        permissionsDal.WithoutTransaction_InsertOrUpdateInRolesInObject(
            PermissionObjectTypes.C4DiagramSet,
            c4DiagramSetId,
            roles ?? new List<Role>(),
            oldRoles ?? new List<Role>(),
            correlationId);
    }

    /// <summary>
    /// Holds the tag columns of one SelectAll row. TagId is nullable so that a row for a set
    /// without tags can still bind, and the strings default to empty when their columns are null.
    /// </summary>
    private sealed class SelectAllTagRow
    {
        public int? TagId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; } = string.Empty;
        public DateTime Changed { get; set; }
    }
}
