/*
 * An attribute that stores its constructor arguments as ForObjectTypes; with no arguments, params
 * supplies an empty array.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{
    public class PermissionGlobalAttribute : Attribute
    {
        public PermissionObjectTypes[] ForObjectTypes { get; set; } = Array.Empty<PermissionObjectTypes>();

        public PermissionGlobalAttribute(params PermissionObjectTypes[] forObjectTypes)
        {
            this.ForObjectTypes = forObjectTypes;
        }
    }
}
