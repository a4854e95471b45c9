	/*
	 * Loads and saves role permission trees through stored procedures. The database returns flat
	 * rows, and SetRecursiveChildrenPermissions nests them by ParentPermissionId before any caller
	 * sees them. Reads go through Query and are then narrowed in memory by object type or id.
	 * Writes walk a tree from the top down. Each node takes its parent's id, is inserted when it
	 * has no PermissionId or updated when it differs from the old node with the same id, and then
	 * its children are saved under that id. CreateDefaultParameters reads RoleId and object scope
	 * from every node, so these are stamped across whole trees before saving.
	 */
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Dapper;
	using Gallerel.Libraries.DAL.Base;
	using Gallerel.Libraries.DAL.TableTypes;
	using Gallerel.Libraries.Model.Config;
	using Gallerel.Libraries.Model.Config.Comparers;
	using Gallerel.Libraries.Model.Config.Interfaces;
	using Gallerel.Libraries.Model.Config.Permissions;

	namespace Gallerel.Libraries.DAL.Config
	{
		public class Permissions : DataAccess
		{
			public Permissions(string connectionString, string currentUser) : base(connectionString, currentUser)
			{
			}

			/// <summary>
			/// Select permissions by roles.
			/// </summary>
			/// <param name="roleIds"></param>
			/// <returns></returns>
			public List<Permission> SelectByRoles(List<int> roleIds)
			{
				var p = new DynamicParameters();
				IdArrayTableType.AddIdTable(p, roleIds, "roleIds");

				// No parent id is passed, so only rows without a parent come back as roots, each
				// with its descendants nested under it.
				return Query(p, procedureName: "cnfg_Permissions_SelectByRoles");
			}

			/// <summary>
			/// Selects by roles and object.
			/// </summary>
			/// <param name="roleIds"></param>
			/// <param name="objectType"></param>
			/// <param name="objectId"></param>
			/// <returns></returns>
			public List<Permission> SelectByRolesAndObject(List<int> roleIds, PermissionObjectTypes objectType, int objectId)
			{
				// Only roots are tested, so a matching child under a non-matching root is not
				// returned on its own. A root with a null ObjectId never matches.
				return SelectByRoles(roleIds).Where(p => (p.ObjectType == objectType && p.ObjectId.HasValue) ? p.ObjectId.Value == objectId : false).ToList();
			}

			/// <summary>
			/// Selects the by roles and several object types.
			/// </summary>
			/// <param name="roleIds"></param>
			/// <param name="objectTypes"></param>
			/// <returns></returns>
			public List<Permission> SelectByRolesAndObjectTypes(List<int> roleIds, List<PermissionObjectTypes> objectTypes)
			{
				// Keeps roots whose ObjectType is in objectTypes. An empty list gives an empty
				// result.
				return SelectByRoles(roleIds).Where(p => objectTypes.Any(o => (o == p.ObjectType))).ToList();
			}

			/// <summary>
			/// Selects by object.
			/// </summary>
			/// <param name="objectType"></param>
			/// <param name="objectId"></param>
			/// <returns></returns>
			public List<Permission> SelectByObject(PermissionObjectTypes objectType, int objectId)
			{
				List<Permission> flatPermissions;
				using (var conn = CreateConnection())
				{
					// Reads the whole table rather than calling a procedure, so the roots returned
					// can belong to any role.
					flatPermissions = conn.Query<Permission>("SELECT * FROM [Permissions] WITH (NOLOCK)").ToList();
				}

				return SetRecursiveChildrenPermissions(flatPermissions, null).Where(p => (p.ObjectType == objectType && p.ObjectId.HasValue) ? p.ObjectId.Value == objectId : false).ToList();
			}

			/// <summary>
			/// Only roles in roles are saved, and their old permissions are those of old roles with
			/// the same RoleId. Roles with a null RoleId are skipped, and nothing is deleted here.
			/// </summary>
			public void WithoutTransaction_InsertOrUpdateInRolesInObject(PermissionObjectTypes objectType, int objectId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
			{
				roles ??= new List<Role>();
				oldRoles ??= new List<Role>();

				foreach (Role role in roles)
				{
					if (role?.RoleId == null) continue;

					// When Permissions is null, an empty list is saved and is not assigned back to
					// the role.
					var permissions = role.Permissions ?? new List<Permission>();
					SetRoleId(permissions, role.RoleId.Value);
					foreach (var permission in permissions)
					{
						SetObjectScope(permission, objectType, objectId);
					}

					// Several old roles with the same id are merged into one old list.
					var oldPermissions = oldRoles
						.Where(or => or?.RoleId == role.RoleId)
						.SelectMany(or => or.Permissions ?? new List<Permission>())
						.ToList();

					WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
				}
			}

			/// <summary>
			/// ObjectType is set only on the given node, while ObjectId is pushed down to every
			/// descendant.
			/// </summary>
			public static void SetObjectScope(Permission permission, PermissionObjectTypes objectType, int objectId)
			{
				permission.ObjectType = objectType;
				SetObjectIdRecursive(permission, objectId);
			}

			private static void SetObjectIdRecursive(Permission permission, int objectId)
			{
				permission.ObjectId = objectId;
				foreach (var child in permission.Permissions ?? new List<Permission>())
				{
					SetObjectIdRecursive(child, objectId);
				}
			}

			/// <summary>
			/// Without transaction inserts the or update in role.
			/// </summary>
			/// <param name="roleId">The role id.</param>
			/// <param name="permissions">The permissions.</param>
			/// <param name="oldPermissions">The old permissions.</param>
			/// <returns></returns>
			internal List<Permission> WithoutTransaction_InsertOrUpdateInRole(int roleId, List<Permission> permissions, List<Permission> oldPermissions, Guid correlationId)
			{
				// Set role id for all permissions
				SetRoleId(permissions, roleId);

				// SetRoleId changes the caller's objects in place before they are saved.
				return WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
			}

			/// <summary>
			/// Without transaction inserts the or update.
			/// </summary>
			/// <param name="permissions">The permissions.</param>
			/// <param name="oldPermissions">The old permissions.</param>
			/// <returns></returns>
			internal List<Permission> WithoutTransaction_InsertOrUpdate(List<Permission> permissions, List<Permission> oldPermissions, Guid correlationId)
			{
				// A null list makes no database calls and gives back an empty list.
				if (permissions == null)
				{
					return new List<Permission>();
				}

				if (oldPermissions == null)
				{
					oldPermissions = new List<Permission>();
				}

				// Basically all permissions because level doesn't matter.
				var oldAllPermissions = GetAllPermissions(oldPermissions);

				// The old tree is flattened, so a node is matched by id at any depth. The top
				// level is saved with a null parent.
				return WithoutTransaction_InsertOrUpdateInternal(null, permissions, oldAllPermissions, correlationId);
			}

			/// <summary>
			/// Sets the role id.
			/// </summary>
			/// <param name="permissions">The permissions.</param>
			/// <param name="roleId">The role id.</param>
			internal void SetRoleId(List<Permission> permissions, int? roleId)
			{
				if (permissions != null)
				{
					// Set correct Role ID for all Permissions.
					foreach (var permission in permissions)
					{
						// The recursion below gives the same role id to every descendant.
						permission.RoleId = roleId;

						SetRoleId(permission.Permissions, roleId);
					}
				}
			}

			internal void WithoutTransaction_Delete(List<Permission> permissions, List<Permission> oldPermissions, Guid correlationId)
			{
				// Without old permissions there is nothing that could have been removed.
				if (oldPermissions == null || oldPermissions.Count == 0)
				{
					return;
				}

				// Both trees are flattened, so a node moved under another parent still counts as
				// present and is not deleted.
				var allPermissions = GetAllPermissions(permissions);
				var allOldPermissions = GetAllPermissions(oldPermissions);

				// Find old permissions that are not in the permissions any longer and delete them
				foreach (var permission in allOldPermissions.Except(allPermissions, new Permission_Id_Comparer()).Cast<Permission>().ToList())
				{
					// Each old node whose id, compared with Permission_Id_Comparer, is absent from
					// the new tree is hard-deleted.
					DeleteHard_Permission(permission, correlationId);

					// Remove parent references for old permissions
					foreach (var oldAllPermission in allOldPermissions.Where(oap => oap.ParentPermissionId == permission.PermissionId))
					{
						// This changes only the in-memory old objects and makes no database call.
						oldAllPermission.ParentPermissionId = null;
					}
				}
			}

			/// <summary>
			/// After this, a save takes the Insert branch for every node, because each PermissionId
			/// is null.
			/// </summary>
			internal void ClearPermissionIds(List<Permission> permissions)
			{
				if (permissions != null)
				{
					foreach (var permission in permissions)
					{
						permission.PermissionId = null;

						ClearPermissionIds(permission.Permissions);
					}
				}
			}
			#region Private methods.

			/// <summary>
			/// The current level is added before its children. For roots A and B, where A has a
			/// child A1, the result is A, B, A1.
			/// </summary>
			private List<Permission> GetAllPermissions(List<Permission> permissions)
			{
				List<Permission> all = new List<Permission>();

				if (permissions == null)
					return all;

				all.AddRange(permissions);

				foreach (var permission in permissions)
				{
					all.AddRange(GetAllPermissions(permission.Permissions));
				}

				return all;
			}

			/// <summary>
			/// Without transaction inserts the or update internal.
			/// </summary>
			/// <param name="parentPermissionId">The parent permission id.</param>
			/// <param name="permissions">The permissions.</param>
			/// <param name="oldAllPermissions">The old permissions.</param>
			/// <returns></returns>
			private List<Permission> WithoutTransaction_InsertOrUpdateInternal(int? parentPermissionId, List<Permission> permissions, List<Permission> oldAllPermissions, Guid correlationId)
			{
				if (permissions == null)
				{
					return null;
				}

				foreach (var permission in permissions)
				{
					// The parent id comes from the walk, so any ParentPermissionId already on the
					// input is overwritten.
					permission.ParentPermissionId = parentPermissionId;

					if (permission.PermissionId != null)
					{
						// Update
						var idComparer = new Permission_Id_Comparer();
						var dataComparer = new Permission_Data_Comparer();
						// SingleOrDefault throws if the flattened old list holds two nodes with
						// this id, for example when old roles with the same RoleId were merged.
						var oldPermission = oldAllPermissions.SingleOrDefault(oap => (idComparer.Equals(oap, permission)));
						// An update is sent when there is no old match or the data differs.
						// Unchanged nodes cost no database call.
						if (oldPermission == null || dataComparer.Equals(permission, oldPermission) == false)
						{
							Update(permission, correlationId);
						}
					}
					else
					{
						// Insert
						permission.PermissionId = Insert(permission, correlationId).PermissionId;
					}

					// PermissionId is set at this point by either branch. The children list is
					// replaced by the returned list, which is the same list or null.
					permission.Permissions = WithoutTransaction_InsertOrUpdateInternal(permission.PermissionId.Value, permission.Permissions, oldAllPermissions, correlationId);
				}

				return permissions;
			}

			private void DeleteHard_Permission(Permission permission, Guid correlationId)
			{
				var p = new DynamicParameters();
				// Old nodes come from the database, so PermissionId is expected to have a value.
				// Value throws if it is null.
				p.Add("@permissionId", permission.PermissionId.Value);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);
				Execute(p, "cnfg_Permissions_DeleteHard");
			}

			private Permission Update(Permission permission, Guid correlationId)
			{
				var p = CreateDefaultParameters(permission, correlationId);

				p.Add("@permissionId", permission.PermissionId.Value);

				// Passing ParentPermissionId makes Query keep the returned rows under that parent.
				// Single throws unless exactly one such row comes back.
				Query(p, "cnfg_Permissions_Update", permission.ParentPermissionId).Single();

				return permission;
			}

			private Permission Insert(Permission permission, Guid correlationId)
			{
				var p = CreateDefaultParameters(permission, correlationId);

				var data = Query(p, "cnfg_Permissions_Insert", permission.ParentPermissionId).Single();

				// The id created by the database is copied back onto the caller's object, so the
				// children can be saved under it.
				permission.PermissionId = data.PermissionId;

				return permission;
			}

			/// <summary>
			/// Creates the default parameters.
			/// </summary>
			/// <param name="permission">The permission.</param>
			/// <returns></returns>
			private DynamicParameters CreateDefaultParameters(Permission permission, Guid correlationId)
			{
				var p = new DynamicParameters();

				if (permission.ParentPermissionId.HasValue)
				{
					p.Add("@parentPermissionId", permission.ParentPermissionId.Value);
				}
				else
				{
					// Null is sent with an explicit Int32 type, so the parameter keeps a type even
					// without a value.
					p.Add("@parentPermissionId", null, System.Data.DbType.Int32);
				}

				if (permission.RoleId.HasValue)
				{
					p.Add("@roleId", permission.RoleId.Value);
				}
				else
				{
					p.Add("@roleId", null, System.Data.DbType.Int32);
				}

				p.Add("@objectType", (int)permission.ObjectType, System.Data.DbType.Int32);

				// The attribute on the enum value marks object types that must carry an object id.
				var objectIdAttribute = Common.Generic.Enums.GetAttributeOfType<Model.Config.Permissions.PermissionHasObjectIdAttribute>(permission.ObjectType, false);

				if (permission.ObjectId.HasValue)
				{
					p.Add("@objectId", permission.ObjectId.Value);
				}
				else
				{
					// No id is needed for the specified object type.
					if (objectIdAttribute == null)
					{
						// Must send null.
						p.Add("@objectId", null, System.Data.DbType.Int32);
					}
					else
					{ // We should have an ID but we've still not set it, throw specialized exception
						// A missing id is allowed only for object types without the attribute.
						throw new Model.Config.Permissions.PermissionMissingObjectIdException($"No object id was found for object type {permission.ObjectType}, this object type requires an id");
					}
				}

				p.Add("@permitted", permission.Permitted);
				// currentUser comes from the constructor.
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				return p;
			}

			private List<Permission> Query(DynamicParameters p, string procedureName, int? parentPermissionId = null)
			{
				List<Permission> flatPermissions;
				using (var conn = CreateConnection())
				{
					flatPermissions = conn.Query<Permission>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList();
				}

				return SetRecursiveChildrenPermissions(flatPermissions, parentPermissionId);
			}

			private List<Permission> SetRecursiveChildrenPermissions(List<Permission> permissions, int? parentPermissionId)
			{
				if (permissions == null)
				{
					return null;
				}

				var parents = new List<Permission>();

				// The Select resets each node's Permissions as it is enumerated. GroupBy reads the
				// whole sequence before yielding its first group, so every node is cleared before
				// any children are assigned. Null parents are grouped under -1.
				foreach (var group in permissions.Select(p => { p.Permissions = new List<Permission>(); return p; }).GroupBy(p => p.ParentPermissionId ?? -1))
				{
					if (group.Key != -1)
					{
						// The parent is looked up only within the same flat list. A group whose
						// parent is absent is dropped unless it is the requested level.
						var parent = permissions.FirstOrDefault(p => (p.PermissionId ?? -1) == group.Key);

						if (parent != null)
						{
							parent.Permissions = group.ToList();
						}
					}

					// With rows 1 (no parent), 2 (parent 1) and 3 (parent 1), a null
					// parentPermissionId returns [1] with children [2, 3], and a
					// parentPermissionId of 1 returns [2, 3].
					if (group.Key == (parentPermissionId ?? -1))
					{
						// This is the permissions we want.
						parents = group.ToList();
					}
				}

				// If no group matches, an empty list is returned, not null.
				return parents;
			}
			#endregion
		}
	}
