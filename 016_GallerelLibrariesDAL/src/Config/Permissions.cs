/*
 * Reads, saves and hard-deletes trees of role permissions through stored procedures, rebuilding
 * each flat row set into parent/child lists by ParentPermissionId. Saving runs in two phases:
 * first every node is stamped with its role and object scope and given ids of matching stored
 * rows, then the tree is walked top-down, inserting nodes without an id and updating changed ones.
 * Children are written only after their parent has an id, so each child can carry
 * ParentPermissionId. Deletion flattens the old and new trees and hard-deletes old nodes missing
 * from the new one. Every write passes the current user and a correlation id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;

using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.DAL.Config;

public class Permissions : Base.DataAccess
{
  public Permissions(string connectionString, string currentUser) :
    base(connectionString, currentUser)
  {

  }

  public List<Model.Config.Permission> SelectByRoles(List<int> roleIds)
  {
    var p = new DynamicParameters();
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");

    // The private Query below is called with no parent id, so only root permissions are returned,
    // each with its children attached.
    var permissions = Query(p, "cnfg_Permissions_SelectByRoles");
    return permissions;
  }

  public List<Model.Config.Permission> SelectByRolesAndObject(List<int> roleIds, PermissionObjectTypes objectType, int objectId)
  {
    // The filter runs in memory on roots only; children come along under their matching root
    // whatever their own ObjectId.
    var permissions = SelectByRoles(roleIds)
      .Where(p => p.ObjectType == objectType && (p.ObjectId.HasValue && p.ObjectId.Value == objectId))
      .ToList();

    return permissions;
  }

  public List<Model.Config.Permission> SelectByRolesAndObjectTypes(List<int> roleIds, List<PermissionObjectTypes> objectTypes)
  {
    var permissions = SelectByRoles(roleIds)
      .Where(p => objectTypes.Any(o => o == p.ObjectType))
      .ToList();

    return permissions;
  }

  public List<Model.Config.Permission> SelectByObject(PermissionObjectTypes objectType, int objectId)
  {
    List<Model.Config.Permission> all;
    using (var connection = CreateConnection())
    {
      // Every row is read so the whole tree can be rebuilt before filtering; passing null to the
      // rebuild keeps only roots.
      all = connection.Query<Model.Config.Permission>(@"SELECT * FROM [Permissions] WITH (NOLOCK)").ToList();
    }
    var permissions = SetRecursiveChildrenPermissions(all, null)
                        .Where(p => p.ObjectType == objectType && (p.ObjectId.HasValue && p.ObjectId.Value == objectId))
                        .ToList();
    return permissions;
  }

  public void WithoutTransaction_InsertOrUpdateInRolesInObject(PermissionObjectTypes objectType, int objectId, List<Model.Config.Role> roles, List<Model.Config.Role> oldRoles, Guid correlationId)
  {
    roles ??= new List<Model.Config.Role>();
    oldRoles ??= new List<Model.Config.Role>();

    foreach (var role in roles)
    {
      // Entries without a role id are skipped, which lets PrepareRolePermissionsInObject use
      // RoleId.Value.
      if (role?.RoleId is null) continue;

      var permissions = PrepareRolePermissionsInObject(role, objectType, objectId);

      // If several old roles share this id, their top-level permissions are concatenated into one
      // old set.
      var oldPermissions = oldRoles.Where(or => or?.RoleId == role.RoleId).SelectMany(or => or.Permissions ?? new List<Model.Config.Permission>()).ToList();

      WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
    }
  }

  public static void SetObjectScope(Model.Config.Permission permission, PermissionObjectTypes objectType, int objectId)
  {
    permission.ObjectType = objectType;
    // Only the root's ObjectType is set, while ObjectId is pushed down the whole subtree.
    SetObjectIdRecursive(permission, objectId);
  }

  private List<Model.Config.Permission> PrepareRolePermissionsInObject(Model.Config.Role role, PermissionObjectTypes objectType, int objectId)
  {
    // When role.Permissions is non-null this is the same list, so the role's own permission
    // objects are changed in place.
    var permissions = role.Permissions ?? new List<Model.Config.Permission>();
    SetRoleId(permissions, role.RoleId.Value);

    foreach (var permission in permissions)
    {
      if (permission is not null)
      {
        SetObjectScope(permission, objectType, objectId);
      }
    }

    // Stored rows are read only when there is something to match; an empty list is returned
    // untouched.
    if (permissions.Count > 0)
    {
      var existingPermissionsInObject = SelectByRolesAndObject(new List<int> { role.RoleId.Value }, objectType, objectId);

      var storedAllPermissions = GetAllPermissions(existingPermissionsInObject);

      // Ids are cleared before adoption, so a node whose id is not stored for this role and object
      // can still take a matching stored id.
      ForgetIdsNotStored(permissions, storedAllPermissions);
      AdoptExistingIds(permissions, storedAllPermissions, null);
    }

    return permissions;
  }

  public static void AdoptExistingIds(List<Model.Config.Permission> permissions, List<Model.Config.Permission> storedAllPermissions, int? parentPermissionId)
  {
    // With nothing stored there is nothing to adopt, and nodes without an id stay new and are
    // later inserted.
    if (permissions is null || storedAllPermissions is null || storedAllPermissions.Count == 0) return;

    foreach (var permission in permissions)
    {
      if (permission is not null && permission.PermissionId is null)
      {
        // A candidate needs the same parent id and object type, the same role when the node has
        // one, and at root level the same ObjectId. The highest id wins: stored roots 10 and 12
        // both matching give 12.
        permission.PermissionId = storedAllPermissions
                                   .Where(stored => stored.PermissionId is not null
                                                    && stored.ParentPermissionId == parentPermissionId
                                                    && stored.ObjectType == permission.ObjectType
                                                    && (permission.RoleId is null || stored.RoleId == permission.RoleId)
                                                    && (parentPermissionId is not null || stored.ObjectId == permission.ObjectId))
                                   .OrderByDescending(stored => stored.PermissionId)
                                   .FirstOrDefault()
                                   ?.PermissionId;
      }

      // Children are matched only under a parent that now has an id, using it as their parent;
      // under a parent still without one, the whole subtree stays new.
      if (permission?.PermissionId is not null)
        AdoptExistingIds(permission.Permissions, storedAllPermissions, permission.PermissionId);
    }
  }

  public static void ForgetIdsNotStored(List<Model.Config.Permission> permissions, List<Model.Config.Permission> storedAllPermissions)
  {
    if (permissions is null) return;

    // The stored trees are flattened, so an id counts as stored at any depth, not only at the
    // node's own level.
    var storedIds = new HashSet<int>((storedAllPermissions ?? new List<Model.Config.Permission>()).Where(stored => stored?.PermissionId is not null).Select(stored => stored.PermissionId.Value));
    ForgetIdsNotIn(permissions, storedIds);
  }

  private static void ForgetIdsNotIn(List<Model.Config.Permission> permissions, HashSet<int> storedIds)
  {
    foreach (var permission in permissions.Where(permission => permission is not null))
    {
      // An id missing from the stored set is dropped, so the node is inserted instead of updating
      // a row outside this scope.
      if (permission.PermissionId is int existingId && !storedIds.Contains(existingId))
      {
        permission.PermissionId = null;
      }

      if (permission.Permissions is not null)
        ForgetIdsNotIn(permission.Permissions, storedIds);
    }
  }

  public void AdoptExistingIdsInRole(int roleId, List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions)
  {
    if (permissions is null) return;

    SetRoleId(permissions, roleId);

    // Here the stored set is taken from the caller's old tree rather than read from the database.
    var storedAllPermissions = GetAllPermissions(oldPermissions);

    ForgetIdsNotStored(permissions, storedAllPermissions);
    AdoptExistingIds(permissions, storedAllPermissions, null);
  }

  private static void SetObjectIdRecursive(Model.Config.Permission permission, int objectId)
  {
    permission.ObjectId = objectId;
    // A null child list is treated as empty, so leaves end the recursion.
    foreach (var child in permission.Permissions ?? new List<Model.Config.Permission>())
    {
      SetObjectIdRecursive(child, objectId);
    }
  }

  internal List<Model.Config.Permission> WithoutTransaction_InsertOrUpdateInRole(int roleId, List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
  {
    SetRoleId(permissions, roleId);
    return WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
  }

  internal List<Model.Config.Permission> WithoutTransaction_InsertOrUpdate(List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
  {
    // Null means nothing to save and yields an empty list, not null.
    if (permissions is null)
      return new List<Model.Config.Permission>();

    oldPermissions ??= new List<Model.Config.Permission>();

    var storedAllPermissions = GetAllPermissions(oldPermissions);

    return WithoutTransaction_InsertOrUpdateInternal(null, permissions, storedAllPermissions, correlationId);
  }

  internal void SetRoleId(List<Model.Config.Permission> permissions, int? roleId)
  {
    if (permissions is not null)
    {
      foreach (var permission in permissions)
      {
        // Elements are stamped without a null check, so a null entry here throws.
        permission.RoleId = roleId;
        SetRoleId(permission.Permissions, roleId);
      }
    }
  }

  internal void WithoutTransaction_DeleteInRolesInObject(PermissionObjectTypes objectType, int objectId, List<Model.Config.Role> roles, List<Model.Config.Role> oldRoles, Guid correlationId)
  {
    foreach (var oldRole in oldRoles)
    {

      // SingleOrDefault throws if two current roles share the old role's id.
      var currentRole = roles.SingleOrDefault(r => r is not null && r.RoleId is not null && r.RoleId == oldRole.RoleId);

      if (currentRole is not null)
      {
        WithoutTransaction_Delete(PrepareRolePermissionsInObject(currentRole, objectType, objectId), oldRole.Permissions, correlationId);
      }
      else
      {
        // The role is gone from the current set, so every one of its old permissions is deleted.
        WithoutTransaction_Delete(null, oldRole.Permissions, correlationId);
      }
    }
  }

  internal void WithoutTransaction_Delete(List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
  {
    if (oldPermissions is null || oldPermissions.Count == 0) return;

    // A null new tree flattens to an empty list, which makes every old node a deletion.
    var allPermissions = GetAllPermissions(permissions);
    var oldAllPermissions = GetAllPermissions(oldPermissions);

    // ToList fixes the set to delete before the loop changes ParentPermissionId on old entries.
    foreach (var permission in oldAllPermissions.Except(allPermissions, new Permission_Id_Comparer()).Cast<Model.Config.Permission>().ToList())
    {
      DeleteHard_Permission(permission, correlationId);

      // Only the in-memory old entries are changed here: those that pointed at the deleted row
      // lose their parent id.
      foreach (var oap in oldAllPermissions.Where(oap => oap.ParentPermissionId == permission.PermissionId))
      {
        oap.ParentPermissionId = null;
      }
    }
  }

  private List<Model.Config.Permission> GetAllPermissions(List<Model.Config.Permission> permissions)
  {
    // Flattening puts a level's nodes first, then each node's subtree. Roots A and B, with A
    // having child C, give A, B, C.
    var returnPermissions = new List<Model.Config.Permission>();

    if (permissions is null) return returnPermissions;

    returnPermissions.AddRange(permissions);

    foreach (var permission in permissions)
    {
      returnPermissions.AddRange(GetAllPermissions(permission.Permissions));
    }

    return returnPermissions;
  }

  public static void InheritParentObjectId(Model.Config.Permission parent, Model.Config.Permission permission)
  {
    // A root has no parent and keeps its own ObjectId; a child takes its parent's ObjectId only
    // when the parent has one.
    if (parent?.ObjectId is int parentObjectId)
      if (permission is not null)
        permission.ObjectId = parentObjectId;
  }

  private List<Model.Config.Permission> WithoutTransaction_InsertOrUpdateInternal(Model.Config.Permission parent, List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldAllPermissions, Guid correlationId)
  {
    if (permissions is null)
      return null;

    foreach (var permission in permissions)
    {

      // Parent and object ids are set before comparing, so a move to another parent counts as a
      // data change.
      permission.ParentPermissionId = parent?.PermissionId;

      InheritParentObjectId(parent, permission);

      if (permission.PermissionId is not null)
      {
        var permissionComparer = new Permission_Id_Comparer();

        var dataComparer = new Permission_Data_Comparer();
        // The old node is looked up by Permission_Id_Comparer, and SingleOrDefault throws if two
        // old entries match.
        var oldPermission = oldAllPermissions.SingleOrDefault(oap => permissionComparer.Equals(oap, permission));

        // A node with an id is updated only if no old node matches it or its data differs, so
        // unchanged rows cause no write.
        if (oldPermission is null || !dataComparer.Equals(permission, oldPermission))
        {
          Update(permission, correlationId);
        }
      }
      else
      {
        // The new id is set before recursing, so the children below receive it as their
        // ParentPermissionId.
        permission.PermissionId = Insert(permission, correlationId).PermissionId;
      }

      // The returned list is the same child list, so the caller's tree ends up holding every
      // assigned id.
      permission.Permissions = WithoutTransaction_InsertOrUpdateInternal(permission, permission.Permissions, oldAllPermissions, correlationId);
    }

    return permissions;
  }

  private void DeleteHard_Permission(Model.Config.Permission permission, Guid correlationId)
  {
    var p = new DynamicParameters();
    p.Add("@permissionId", permission.PermissionId.Value);
    p.Add("@domainUser", currentUser);
    p.Add("@correlationId", correlationId);

    Execute(p, "cnfg_Permissions_DeleteHard");
  }

  private Model.Config.Permission Update(Model.Config.Permission permission, Guid correlationId)
  {
    var p = CreateDefaultParameters(permission, correlationId);
    p.Add("@permissionId", permission.PermissionId.Value);

    // The read-back is filtered to rows whose parent is the permission's parent, so a row under
    // any other parent counts as zero rows and throws.
    _ = SingleWritten(Query(p, "cnfg_Permissions_Update", permission.ParentPermissionId), permission, "update");
    return permission;
  }

  private Model.Config.Permission Insert(Model.Config.Permission permission, Guid correlationId)
  {
    var p = CreateDefaultParameters(permission, correlationId);
    var written = SingleWritten(Query(p, "cnfg_Permissions_Insert", permission.ParentPermissionId), permission, "insert");

    permission.PermissionId = written.PermissionId;

    return permission;
  }

  /// <summary>
  /// Exactly one read-back row is accepted; zero or several throw with the node's key fields.
  /// </summary>
  private static Model.Config.Permission SingleWritten(List<Model.Config.Permission> written, Model.Config.Permission permission, string operation)
  {
    if (written.Count == 1)
      return written[0];

    throw new InvalidOperationException($"Permission {operation} read back {written.Count} rows: PermissionId {permission.PermissionId?.ToString() ?? "new"}, RoleId {permission.RoleId?.ToString() ?? "none"}, {permission.ObjectType} ({(int)permission.ObjectType}), ObjectId {permission.ObjectId?.ToString() ?? "none"}, ParentPermissionId {permission.ParentPermissionId?.ToString() ?? "none"}.");
  }

  private DynamicParameters CreateDefaultParameters(Model.Config.Permission permission, Guid correlationId)
  {
    var p = new DynamicParameters();

    // Null ints are sent with an explicit DbType.Int32 so the parameter still has a type.
    if (permission.ParentPermissionId is not null)
      p.Add("@parentPermissionId", permission.ParentPermissionId.Value);
    else
      p.Add("@parentPermissionId", null, DbType.Int32);

    if (permission.RoleId is not null)
      p.Add("@roleId", permission.RoleId.Value);
    else
      p.Add("@roleId", null, DbType.Int32);

    p.Add("@objectType", (int)permission.ObjectType, DbType.Int32);

    // When PermissionHasObjectIdAttribute is found on the object type, a missing ObjectId throws
    // here, before any database call.
    var objectIdAttribute = Enums.GetAttributeOfType<PermissionHasObjectIdAttribute>(permission.ObjectType, false);

    if (permission.ObjectId is not null)
    {
      p.Add("@objectId", permission.ObjectId.Value);
    }
    else if (objectIdAttribute is not null)
    {
      throw new PermissionMissingObjectIdException($"No object id was found for object type {permission.ObjectType}, this object type requires an id");
    }
    else
    {
      p.Add("@objectId", null, DbType.Int32);
    }

    p.Add("@permitted", permission.Permitted);
    p.Add("@domainUser", currentUser);
    p.Add("@correlationId", correlationId);

    return p;
  }

  private List<Model.Config.Permission> Query(DynamicParameters p, string procedureName, int? parentPermissionId = null)
  {
    List<Model.Config.Permission> permissions;

    using (var connection = CreateConnection())
    {
      // The procedure's flat rows come back with ParentPermissionId but no child lists yet.
      permissions = connection.Query<Model.Config.Permission>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
    }

    // Only rows whose parent equals parentPermissionId are returned; null selects the roots.
    return SetRecursiveChildrenPermissions(permissions, parentPermissionId);

  }

  private List<Model.Config.Permission> SetRecursiveChildrenPermissions(List<Model.Config.Permission> permissions, int? parentPermissionId)
  {
    if (permissions is null) return null;

    var returnPermissions = new List<Model.Config.Permission>();

    // GroupBy reads the whole sequence on first use, so every row's child list is reset before any
    // parent is assigned. Roots share key -1, which a parent id never takes.
    foreach (var group in permissions.Select(p =>
                                             {
                                               p.Permissions = new List<Model.Config.Permission>();
                                               return p;
                                             })
                                       .GroupBy(p => p.ParentPermissionId ?? -1))
    {
      if (group.Key != -1)
      {
        // Rows 1 (no parent), 2 and 3 (parent 1) form groups -1 and 1; row 1 gets children 2 and
        // 3, and with a null parentPermissionId only row 1 is returned.
        var parent = permissions.FirstOrDefault(p => (p.PermissionId ?? -1) == group.Key);
        if (parent is not null)
        {
          // A group whose parent is not among the rows is attached nowhere and is returned only if
          // its key matches.
          parent.Permissions = group.ToList();
        }
      }

      if (group.Key == (parentPermissionId ?? -1))
      {
        returnPermissions = group.ToList();
      }
    }

    return returnPermissions;
  }

  /// <summary>
  /// Without transaction deletes the in roles in object.
  /// </summary>
  /// <param name="roles">The roles.</param>
  /// <param name="oldRoles">The old roles.</param>
  internal void WithoutTransaction_DeleteInRolesInObject(List<Role> roles, List<Role> oldRoles, Guid correlationId)
  {
    foreach (Role oldRole in oldRoles)
    {
      // SingleOrDefault throws if the new roles contain the same RoleId twice. A
      // role missing from the new list loses all of its old permissions.
      var role = roles.SingleOrDefault(r => r.RoleId == oldRole.RoleId);
      if (role != null)
      {
        WithoutTransaction_Delete(role.Permissions, oldRole.Permissions, correlationId);
      }
      else // Delete old roles.
      {
        WithoutTransaction_Delete(null, oldRole.Permissions, correlationId);
      }
    }
  }
}
