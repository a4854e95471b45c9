/*
 * Builds Angular binding paths into staticPermissions for one base permission object type, so a
 * template can bind three switches from that one type.
 */
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Models.Parts
{
    public class PermissionsRepositoryGlobalPart
    {
        public bool ReadOnly { get; set; }

        public PermissionObjectTypes BaseObjectType { get; set; }

        private string CreateStaticPermissions(int objectType) => $"staticPermissions.p{objectType}.value";

        public string NgModelX10 => CreateStaticPermissions((int)BaseObjectType);

        /// <summary>
        /// For BaseObjectType 3, NgModelX10 gives staticPermissions.p3.value, this gives p130 and
        /// NgModelX201 gives p131.
        /// </summary>
        public string NgModelX200 => CreateStaticPermissions((((int)BaseObjectType) + 10) * 10);

        public string NgModelX201 => CreateStaticPermissions((((int)BaseObjectType) + 10) * 10 + 1);
    }
}
