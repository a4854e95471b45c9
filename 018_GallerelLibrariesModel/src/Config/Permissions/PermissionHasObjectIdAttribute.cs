/*
 * A marker attribute with no data, so only its presence on a target matters.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{
    public class PermissionHasObjectIdAttribute : Attribute
    {
        public PermissionHasObjectIdAttribute()
        {
        }
    }
}
