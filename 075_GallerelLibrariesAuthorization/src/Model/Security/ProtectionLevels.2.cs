using System;

namespace Gallerel.Libraries.Authorization.Model.Security
{
    /// <summary>
    /// Represents the protection levels for security checks.
    /// </summary>
    [Flags]
    public enum ProtectionLevels : Int32
    {
        /// <summary>
        /// Represents none protection.
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents IsInRole(PortalRoles.Authenticated).
        /// </summary>
        Authenticated = 1,

        /// <summary>
        /// Represents IsInRole(PortalRoles.Administrator).
        /// </summary>
        Administrator = 2,

        #region Access/Create/Modify/LogView
        // Include [PermissionAttribute(GallerelFeature.Access)] in action methods
        Access = 4,

        // Include [PermissionAttribute(GallerelFeature.Create)] in action methods.
        Create = 8,
        // Include [PermissionAttribute(GallerelFeature.Modify)] in action methods.
        Modify = 16,
        // Include [PermissionAttribute(GallerelFeature.LogView)] in action methods.
        LogViews = 32,
        // Include [PermissionAttribute(GallerelFeature.MonitorView)] in action methods.
        MonitorViews = 64,
        #endregion

        #region Repository

        // Include [PermissionAttribute(GallerelFeature.Repository)] in action methods.
        Repository = 128,

        /// <summary>
        /// These are sub-flags of Repository, combined with bitwise OR, for example Repository |
        /// Repository_A = 128 + 256 = 384. Checks should test individual bits with HasFlag or a
        /// mask, because values are combined.
        /// </summary>
        Repository_A = 256,
        Repository_C = 512,
        Repository_AC = Repository_A | Repository_C,
        Repository_M = 1024
        #endregion
    }
}
