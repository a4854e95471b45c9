/*
 * An attribute whose constructor arguments are stored as ChildrenObjectTypes, an empty array when
 * none are given.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{
    public class PermissionChildren : Attribute
    {
        public PermissionObjectTypes[] ChildrenObjectTypes { get; set; } = Array.Empty<PermissionObjectTypes>();

        public PermissionChildren(params PermissionObjectTypes[] forObjectTypes)
        {
            this.ChildrenObjectTypes = forObjectTypes;
        }
    }
}
