using Gallerel.Libraries.Utils.Windows.Security;

namespace Gallerel.Libraries.Utils.Windows.Security
{
    /// <summary>
    /// Privilege names that can be read or granted for accounts.
    /// </summary>
    public class LocalSecurityAuthorityRights
    {
        /// <summary>
        /// Windows user-right constant names, as passed to LSAWrapper.SetRight and listed by
        /// GetRights.
        /// </summary>
        public const string LogonAsService = "SeServiceLogonRight";
        public const string LogonAsBatchJob = "SeBatchLogonRight";
        public const string InteractiveLogon = "SeInteractiveLogonRight";
        public const string NetworkLogon = "SeNetworkLogonRight";
        public const string GenerateSecurityAudits = "SeAuditPrivilege";
    }
}
