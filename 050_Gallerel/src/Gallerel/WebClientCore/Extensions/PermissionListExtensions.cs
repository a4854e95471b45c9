/*
 * Lets a permission list answer directly whether an object type, or one object of it by id, is
 * permitted; Permission.IsPermitted makes the decision.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Extensions;

/// <summary>Permission checks on the user's permission list (Settings.UserPermissions).</summary>
public static class PermissionListExtensions
{
    public static bool IsPermitted(this List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null) =>
        Permission.IsPermitted(permissions, objectType, objectId);
}
