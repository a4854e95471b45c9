/*
 * Carries one protection level plus the permission object types it applies to, for
 * GallerelAuthorizationHandlerBase to evaluate.
 */
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.Authorization.Model.Security;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Exceptions;

namespace Gallerel.Libraries.Authorization.Policies
{
    public class GallerelAuthorizeRequirement : IAuthorizationRequirement
    {
        public ProtectionLevels ProtectionLevel { get; }
        public PermissionObjectTypes[] PermissionObjectTypes { get; }

        /// <summary>
        /// Omitting the object types yields an empty array, which the handler rejects only for a
        /// level exactly equal to Repository_A or Repository_C.
        /// </summary>
        public GallerelAuthorizeRequirement(ProtectionLevels protectionLevel,
            params PermissionObjectTypes[] permissionObjectTypes)
        {
            ProtectionLevel = protectionLevel;
            PermissionObjectTypes = permissionObjectTypes;
        }
    }
}
