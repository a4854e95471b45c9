/*
 * Same shape as PermissionGlobalAttribute: the constructor's permission object types become
 * ForObjectTypes, and calling it without arguments gives an empty array.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{
    public class PermissionMasterAccessAttribute : Attribute
    {
        public PermissionObjectTypes[] ForObjectTypes { get; set; } = Array.Empty<PermissionObjectTypes>();

        public PermissionMasterAccessAttribute(params PermissionObjectTypes[] forObjectTypes)
        {
            this.ForObjectTypes = forObjectTypes;
        }
    }
}
