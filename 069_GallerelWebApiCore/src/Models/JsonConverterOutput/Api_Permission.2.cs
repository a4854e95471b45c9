/*
 * Output form of a Permission that keeps only ObjectType and Permitted, copied once in the
 * constructor; the constructor throws NullReferenceException for a null Permission.
 */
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
}
