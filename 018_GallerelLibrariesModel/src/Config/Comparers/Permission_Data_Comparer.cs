/*
 * Treats two Permission objects as equal when the parent permission, role, object type, object id
 * and permitted flag all match. GetHashCode mixes in those five fields in the same order, using
 * fixed negatives for null ids.
 */
using System.Collections.Generic;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire Permission entity.
/// </summary>
public class Permission_Data_Comparer : IEqualityComparer<Permission>
{
/// <inheritdoc/>
    public bool Equals(Permission? x, Permission? y)
    {
        // Null arguments are handled before the fields are read.
        if (x is null && y is null)
            return true;

        // Exactly one null argument means the two are unequal.
        if (x is null || y is null)
            return false;

        if (x.ParentPermissionId != y.ParentPermissionId)
            return false;

        if (x.RoleId != y.RoleId)
            return false;

        if (x.ObjectType != y.ObjectType)
            return false;

        if (x.ObjectId != y.ObjectId)
            return false;

        if (x.Permitted != y.Permitted)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(Permission obj)
    {
        if (obj != null)
        {
            // The hash is seeded from the parent id, or -1 when it is null. Each later field is
            // mixed in by multiplying by 16777619 and XORing.
            var hashCode = (obj.ParentPermissionId is null ? -1 : obj.ParentPermissionId.GetHashCode());
            hashCode = hashCode * 16777619 ^ (obj.RoleId is null ? -2 : obj.RoleId.GetHashCode());
            hashCode = hashCode * 16777619 ^ obj.ObjectType.GetHashCode();
            hashCode = hashCode * 16777619 ^ (obj.ObjectId is null ? -2 : obj.ObjectId.GetHashCode());
            hashCode = hashCode * 16777619 ^ obj.Permitted.GetHashCode();

            return hashCode;
        }

        return 0;
    }
}
