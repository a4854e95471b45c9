/*
 * Builds model paths of the form staticPermissions.pN.value, where N comes from the integer value
 * of BaseObjectType, so all three paths change together when it is set.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Models.Parts
{
    public class PermissionsRepositoryGlobalPart
    {
        /// <summary>Set to true to disable all actions and controls inside the partial page.</summary>
        public bool ReadOnly { get; set; }

        public PermissionObjectTypes BaseObjectType { get; set; }

        private string CreateStaticPermissions(int objectType)
        {
            return $"staticPermissions.p{objectType}.value";
        }

        public string NgModelX10 { get => CreateStaticPermissions((int)BaseObjectType); }
        /// <summary>
        /// With BaseObjectType at 3, NgModelX10 gives p3, this gives p130 ((3 + 10) * 10), and
        /// NgModelX201 gives p131.
        /// </summary>
        public string NgModelX200 { get => CreateStaticPermissions(((int)BaseObjectType + 10) * 10); }
        public string NgModelX201 { get => CreateStaticPermissions(((int)BaseObjectType + 10) * 10 + 1); }
    }     
}
