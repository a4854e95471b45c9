/*
 * Turns permission records into output objects that carry only each record's object type and
 * permitted flag, either singly or as a list for one user.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Models.JsonConverterOutput
{
    public class Api_Permission
    {
        public Api_Permission(Permission value)
        {
            ObjectType = value.ObjectType;
            Permitted = value.Permitted;
        }

        public PermissionObjectTypes ObjectType { get; set; }
        public bool Permitted { get; set; }
    }

    public class Api_UserPermissions
    {
        public List<Api_Permission> UserPermissions { get; private set; }

        public Api_UserPermissions(List<Permission> value)
        {
            // With a null list, UserPermissions stays null rather than becoming empty, and its
            // private setter fixes the value once the object is built.
            if (value != null)
            {
                UserPermissions = value.Select(v => new Api_Permission(v)).ToList();
            }
        }
    }
}
