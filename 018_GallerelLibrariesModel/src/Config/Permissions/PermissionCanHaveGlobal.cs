/*
 * Its constructor arguments become GlobalObjectTypes, the permission object types named for global
 * access; params gives an empty array when none are passed. No AttributeUsage is declared, so the
 * attribute gets the default targets, allows a single use per target and is inherited.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{   /// <summary>
    /// All Items of this type can have global ACCESS permissions, and not only Admins in the Repository, can view all Items.
    /// Example on Access; If User has REPOSITORY VIEW GLOBAL; then they can view all Items in the Repository.
    /// If User only has Repository_Application_View they can view all Items with a permission for that specific Application.
    /// </summary>
    public class PermissionCanHaveGlobal : Attribute
    {
        public PermissionObjectTypes[] GlobalObjectTypes { get; set; } = Array.Empty<PermissionObjectTypes>();

        public PermissionCanHaveGlobal(params PermissionObjectTypes[] forObjectTypes)
        {
            this.GlobalObjectTypes = forObjectTypes;
        }
    }
}
