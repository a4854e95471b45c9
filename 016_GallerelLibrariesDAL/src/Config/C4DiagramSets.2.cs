/*
 * Reads and writes C4 diagram sets through stored procedures, using Dapper and the helpers of the
 * DataAccess base class. The list and count calls each go through one shared core method, and a
 * flag there says whether the role id list should filter the results. The list query joins sets
 * with tags, so it returns one row per set and tag pair; these rows are folded back into one model
 * per set id. Single reads also load the set's roles and their permissions through the Roles and
 * Permissions classes. Insert and Update open an ambient TransactionScope, so the role and
 * permission writes made by the WithoutTransaction_ methods share one transaction with the set
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Data access for C4 Diagram Sets.
    /// </summary>
    public class C4DiagramSets : DataAccess
    {
        /// <summary>
        /// Identifies diagram sets as the object type when permissions are read or written, so that
        /// permissions of other object types with the same id are kept apart.
        /// </summary>
        private const PermissionObjectTypes C4DiagramSetPermissionObjectType = PermissionObjectTypes.C4DiagramSet;

        public C4DiagramSets(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public virtual async Task<List<C4DiagramSetModel>> SelectAllAsync()
        {
            // Passes -1 for both numberOfItems and page, an empty filter, "Name ASC" and no tags;
            // what -1 means is decided by cnfg_C4DiagramSets_SelectAll.
            return await SelectAllAsync(-1, -1, "", "Name ASC", null);
        }

        public virtual Task<List<C4DiagramSetModel>> SelectAllAsync(int numberOfItems, int page, string filter, string orderBy, List<int>? tagIds = null)
        {
            // Passing null role ids with filterByRoles false is how this overload differs from
            // SelectAllByRolesAsync.
            return SelectAllCoreAsync(numberOfItems, page, filter, orderBy, tagIds, roleIds: null, filterByRoles: false);
        }

        /// <summary>
        /// Shared implementation for SelectAllAsync and SelectAllByRolesAsync.
        /// </summary>
        private async Task<List<C4DiagramSetModel>> SelectAllCoreAsync(
            int numberOfItems,
            int page,
            string filter,
            string orderBy,
            List<int>? tagIds,
            List<int>? roleIds,
            bool filterByRoles)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            // A null filter is sent as an empty string, and a blank or whitespace orderBy falls
            // back to "Name ASC", so "  " becomes "Name ASC".
            parameters.Add("@filter", filter ?? "");
            parameters.Add("@orderBy", string.IsNullOrWhiteSpace(orderBy) ? "Name ASC" : orderBy);
            // Both id lists go through IdArrayTableType. The procedure also gets filterByRoles,
            // which tells it whether the roleIds list applies.
            IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
            parameters.Add("@filterByRoles", filterByRoles);

            using var connection = CreateConnection();
            // Keyed by C4DiagramSetId. The joined rows repeat a set once per tag, and this map
            // keeps a single model for each set.
            var diagramSetsById = new Dictionary<int, C4DiagramSetModel>();
            // With splitOn "ArticleTagId", the columns from ArticleTagId onward map into
            // SelectAllTagRow and the rest map into the set. Dapper's return value is discarded
            // because the result is built from the dictionary.
            await connection.QueryAsync<C4DiagramSetModel, SelectAllTagRow, C4DiagramSetModel>(
                "cnfg_C4DiagramSets_SelectAll",
                (set, tag) =>
                {
                    // The first row for an id becomes the kept instance. Its ArticleTags is reset
                    // to an empty list, so tags come only from the joined rows.
                    if (!diagramSetsById.TryGetValue(set.C4DiagramSetId, out var existingSet))
                    {
                        existingSet = set;
                        existingSet.ArticleTags = new List<ArticleTag>();
                        diagramSetsById[set.C4DiagramSetId] = existingSet;
                    }

                    // Skips rows that carry no tag (null row, null id or id 0 or below) and tags
                    // already added. For example, rows for set 5 with tag ids 3, 3 and null give
                    // set 5 the single tag 3.
                    if (tag != null && tag.ArticleTagId.HasValue && tag.ArticleTagId.Value > 0 && !existingSet.ArticleTags.Any(current => current.ArticleTagId == tag.ArticleTagId.Value))
                    {
                        existingSet.ArticleTags.Add(new ArticleTag
                        {
                            ArticleTagId = tag.ArticleTagId.Value,
                            Name = tag.Name,
                            IsActive = tag.IsActive,
                            IsDeleted = tag.IsDeleted,
                            CreatedBy = tag.CreatedBy,
                            Created = tag.Created,
                            ChangedBy = tag.ChangedBy,
                            Changed = tag.Changed
                        });
                    }

                    // Returns the kept instance for every row, whether or not this row added a
                    // tag.
                    return existingSet;
                },
                parameters,
                splitOn: "ArticleTagId",
                commandType: CommandType.StoredProcedure);

            // Holds one entry per distinct set id; a set with no tags comes back with an empty
            // ArticleTags list.
            return diagramSetsById.Values.ToList();
        }

        public virtual Task<int> CountAllAsync(string filter = "", List<int>? tagIds = null)
        {
            return CountAllCoreAsync(filter, tagIds, roleIds: null, filterByRoles: false);
        }

        /// <summary>
        /// Shared implementation for CountAllAsync and CountAllByRolesAsync.
        /// </summary>
        private async Task<int> CountAllCoreAsync(string filter, List<int>? tagIds, List<int>? roleIds, bool filterByRoles)
        {
            var parameters = new DynamicParameters();
            // Applies the same null-to-empty filter rule as the list query, but sends no paging or
            // ordering values.
            parameters.Add("@filter", filter ?? "");
            IdArrayTableType.AddIdTable(parameters, tagIds, "tagIds");
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
            parameters.Add("@filterByRoles", filterByRoles);
            return await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramSets_CountAll");
        }

        public virtual async Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);
            // excludeId is sent as @c4DiagramSetId and may be null.
            parameters.Add("@c4DiagramSetId", excludeId);
            // The name counts as available only when the procedure returns exactly 1. Any other
            // scalar, 0 included, gives false.
            return 1 == await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramSets_IsNameAvailable");
        }

        public virtual async Task<C4DiagramSetModel?> SelectByIdAsync(int c4DiagramSetId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            var result = await QueryFirstOrDefaultAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_SelectById");
            // When no set is found, the roles query is skipped and null is returned.
            if (result == null) return null;
            // LoadRoles runs synchronously, through separate Roles and Permissions instances.
            result.Roles = LoadRoles(result.C4DiagramSetId);
            return result;
        }

        public virtual async Task<C4DiagramSetModel?> InsertAsync(C4DiagramSetModel model, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", model.Name);
            parameters.Add("@description", model.Description);
            parameters.Add("@webSite", model.WebSite);
            parameters.Add("@diagramMode", (int)model.DiagramMode);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across the
            // await. If Complete is never reached, disposing the scope rolls back both the set row
            // and the role writes.
            using var scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            var result = await QuerySingleAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_Insert");
            // Old roles are null here because a new set has no earlier role links to compare with.
            InsertOrUpdateRolesAndPermissions(result.C4DiagramSetId, model.Roles, null, correlationId);
            // The returned model echoes the roles that were passed in; it does not reload them
            // from the database.
            result.Roles = model.Roles;
            scope.Complete();
            return result;
        }

        public virtual async Task<C4DiagramSetModel?> UpdateAsync(C4DiagramSetModel model, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", model.C4DiagramSetId);
            parameters.Add("@name", model.Name);
            parameters.Add("@description", model.Description);
            parameters.Add("@webSite", model.WebSite);
            parameters.Add("@diagramMode", (int)model.DiagramMode);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            using var scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
            // The old roles are read inside the scope before any change, so the delete and the
            // insert-or-update steps compare against the same snapshot.
            var oldRoles = LoadRoles(model.C4DiagramSetId);
            // Roles and permissions not kept in model.Roles are removed before the set row is
            // updated; new or changed ones are written afterwards.
            DeleteRolesAndPermissions(model.C4DiagramSetId, model.Roles, oldRoles, correlationId);
            var result = await QueryFirstOrDefaultAsync<C4DiagramSetModel>(parameters, "cnfg_C4DiagramSets_Update");
            InsertOrUpdateRolesAndPermissions(model.C4DiagramSetId, model.Roles, oldRoles, correlationId);
            // If the update procedure returns no row, the role changes above are still written and
            // the scope still completes, but null is returned.
            if (result != null)
                result.Roles = model.Roles;
            scope.Complete();
            return result;
        }

        public virtual async Task DeleteAsync(int c4DiagramSetId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            // Only the delete procedure runs here; this method opens no TransactionScope and makes
            // no role or permission calls.
            await ExecuteAsync(parameters, "cnfg_C4DiagramSets_Delete");
        }

        /// <summary>
        /// Returns the IDs of C4 diagram sets for the supplied role IDs.
        /// </summary>
        public virtual async Task<List<int>> SelectIdsByRolesAsync(List<int> roleIds, bool onlyPermitted)
        {
            var parameters = new DynamicParameters();
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
            // onlyPermitted is passed to the procedure unchanged.
            parameters.Add("@onlyPermitted", onlyPermitted);
            return await QueryAsync<int>(parameters, "cnfg_C4DiagramSets_SelectIdsByRoles");
        }

        #region Tags

        public virtual async Task<List<ArticleTag>> GetTagsByC4DiagramSetIdAsync(int c4DiagramSetId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            // Tags marked deleted are excluded, because includeDeleted is always sent as false.
            parameters.Add("@includeDeleted", false);
            return await QueryAsync<ArticleTag>(parameters, "cnfg_Tags_SelectByC4DiagramSetId");
        }

        public virtual async Task InsertTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4DiagramSets_Insert");
        }

        public virtual async Task DeleteTagInC4DiagramSetAsync(int tagId, int c4DiagramSetId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@tagId", tagId);
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4DiagramSets_Delete");
        }

        public virtual async Task DeleteAllTagsInC4DiagramSetAsync(int c4DiagramSetId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@c4DiagramSetId", c4DiagramSetId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            await ExecuteAsync(parameters, "cnfg_TagsInC4DiagramSets_DeleteByC4DiagramSetId");
        }

        public virtual async Task ReplaceTagsInC4DiagramSetAsync(int c4DiagramSetId, IEnumerable<int> tagIds, Guid correlationId)
        {
            // No TransactionScope is opened here. All tags are removed first, then each id is
            // inserted in enumeration order, one call at a time; an empty tagIds leaves the set
            // with no tags.
            var cid = correlationId;
            await DeleteAllTagsInC4DiagramSetAsync(c4DiagramSetId, cid);
            foreach (var tagId in tagIds)
                await InsertTagInC4DiagramSetAsync(tagId, c4DiagramSetId, cid);
        }

        /// <summary>
        /// Holds the tag columns of a list row. ArticleTagId is nullable so that a set without tags
        /// can still map; the mapper checks for both a null row and a null id.
        /// </summary>
        private sealed class SelectAllTagRow
        {
            public int? ArticleTagId { get; set; }
            public string Name { get; set; } = string.Empty;
            public bool IsActive { get; set; }
            public bool IsDeleted { get; set; }
            public string CreatedBy { get; set; } = string.Empty;
            public DateTime Created { get; set; }
            public string ChangedBy { get; set; } = string.Empty;
            public DateTime Changed { get; set; }
        }

        #endregion

        #region Roles and Permissions

        protected virtual List<Role> LoadRoles(int c4DiagramSetId)
        {
            // Deleted role links are included, because true is passed as includeDeleted.
            var roles = SelectRolesByC4DiagramSetId(c4DiagramSetId, true);
            // With no roles, the permission query is skipped.
            if (roles.Count == 0)
                return roles;

            // A single permissions query covers the whole set, and the results are then spread
            // across roles by RoleId. For permissions with RoleIds 2, 2 and 7, role 2 gets two
            // permissions and role 7 gets one.
            var permissions = SelectPermissionsByObject(C4DiagramSetPermissionObjectType, c4DiagramSetId);
            foreach (var role in roles)
            {
                role.Permissions = permissions.Where(permission => permission.RoleId == role.RoleId).ToList();
            }

            return roles;
        }

        protected virtual List<Role> SelectRolesByC4DiagramSetId(int c4DiagramSetId, bool includeDeleted)
        {
            // A new Roles instance is made on every call, with this instance's connection string
            // and user.
            var roles = new Roles(connectionString, currentUser);
            return roles.SelectByC4DiagramSetId(c4DiagramSetId, includeDeleted);
        }

        protected virtual List<Permission> SelectPermissionsByObject(PermissionObjectTypes objectType, int objectId)
        {
            var permissions = new Permissions(connectionString, currentUser);
            return permissions.SelectByObject(objectType, objectId);
        }

        protected virtual void DeleteRolesAndPermissions(int c4DiagramSetId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
        {
            var rolesDataAccess = new Roles(connectionString, currentUser);
            var permissionsDataAccess = new Permissions(connectionString, currentUser);
            rolesDataAccess.WithoutTransaction_DeleteRolesInC4DiagramSet(c4DiagramSetId, roles, oldRoles, correlationId);
            // Null role lists become empty lists for the permissions call, but are passed to the
            // roles call as they are.
            permissionsDataAccess.WithoutTransaction_DeleteInRolesInObject(roles ?? new(), oldRoles ?? new(), correlationId);
        }

        protected virtual void InsertOrUpdateRolesAndPermissions(int c4DiagramSetId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
        {
            var rolesDataAccess = new Roles(connectionString, currentUser);
            var permissionsDataAccess = new Permissions(connectionString, currentUser);
            rolesDataAccess.WithoutTransaction_InsertOrUpdateRolesInC4DiagramSet(c4DiagramSetId, roles, oldRoles, correlationId);
            // Permissions are written under this class's object type and the set id, again with
            // null role lists turned into empty lists.
            permissionsDataAccess.WithoutTransaction_InsertOrUpdateInRolesInObject(C4DiagramSetPermissionObjectType, c4DiagramSetId, roles ?? new(), oldRoles ?? new(), correlationId);
        }

        #endregion

        public virtual Task<List<C4DiagramSetModel>> SelectAllByRolesAsync(List<int> roleIds, int numberOfItems, int page, string filter, string orderBy, List<int>? tagIds = null)
        {
            // The only difference from SelectAllAsync is that roleIds is supplied and
            // filterByRoles is set to true.
            return SelectAllCoreAsync(numberOfItems, page, filter, orderBy, tagIds, roleIds, filterByRoles: true);
        }

        public virtual Task<int> CountAllByRolesAsync(List<int> roleIds, string filter = "", List<int>? tagIds = null)
        {
            // Counts with the same role filter, so that paging totals match SelectAllByRolesAsync.
            return CountAllCoreAsync(filter, tagIds, roleIds, filterByRoles: true);
        }
    }
}
