using Gallerel.Libraries.Utils.Windows.Security;
using System.Collections.Generic;

namespace Gallerel.Libraries.Utils.Windows.Security
{
    /// <summary>
    /// Static entry points for reading and granting account rights. Each call creates and disposes
    /// its own LocalSecurityAuthorityController, so nothing is shared between calls.
    /// </summary>
    public class LSAWrapper
    {
        /// <summary>
        /// Get defined rights for service account
        /// </summary>
        /// <param name="accountName">
        /// This is a string with the name of the account that the privilege are to be granted to, 
        /// including [Application server machine name]/ before the AD account, like "xyz/testUser".
        /// </param>
        /// <returns>A list with privilege names</returns>
        public static IList<string> GetRights(string accountName)
        {
            using (LocalSecurityAuthorityController controller = new LocalSecurityAuthorityController())
            {
                // Rights are read for the exact account string given, so the machine or domain
                // prefix must match the one used when granting.
                var rights = controller.GetRights(accountName);

                return rights;
            }
        }

        /// <summary>
        /// Grant Privilege to an account on local machine
        /// </summary>
        /// <param name="accountName">
        /// This is a string with the name of the account that the privilege are to be granted, 
        /// including [Application server machine name]/ before the AD account, like "xyz/testUser".
        /// </param>
        /// <param name="privilegeName">
        /// This is a string with the name of the privilege that are to be granted to the account. 
        /// The privilege name should start with Se. (like SeServiceLogonRight)
        /// Privilege Name Friendly Name Settings/Effect
        /// SeAuditPrivilege Generate security audits
        /// SeBackupPrivilege Back up files and directories
        /// SeBatchLogonRight Logon as a batch user
        /// SeChangeNotifyPrivilege Bypass traverse checking
        /// SeCreateGlobalPrivilege Create global objects
        /// SeCreatePagefilePrivilege Create a pagefile
        /// SeCreatePermanentPrivilege Create permanent shared objects
        /// SeCreateSymbolicLinkPrivilege Create symbolic links
        /// SeCreateTokenPrivilege Create a token object
        /// SeDebugPrivilege Debug programs
        /// SeDenyBatchLogonRight Deny log on as a batch job
        /// SeDenyInteractiveLogonRight Deny log on locally
        /// SeDenyNetworkLogonRight Deny access to this computer from the network
        /// SeDenyRemoteInteractiveLogonRight Deny log on through Terminal Services
        /// SeDenyServiceLogonRight Deny log on as a service
        /// SeEnableDelegationPrivilege Enable computer and user accounts to be trusted for delegation
        /// SeImpersonatePrivilege Impersonate a client after authentication
        /// SeIncreaseBasePriorityPrivilege Increase scheduling priority
        /// SeIncreaseQuotaPrivilege Adjust memory quotas for a process
        /// SeIncreaseWorkingSetPrivilege Increase a process working set
        /// SeInteractiveLogonRight Allow log on locally
        /// SeLoadDriverPrivilege Load and unload device drivers
        /// SeLockMemoryPrivilege Lock pages in memory
        /// SeMachineAccountPrivilege Add workstations to domain
        /// SeManageVolumePrivilege Perform volume maintenance tasks
        /// SeNetworkLogonRight Access this computer from the network
        /// SeProfileSingleProcessPrivilege Profile single process
        /// SeRelabelPrivilege Modify an object label
        /// SeRemoteInteractiveLogonRight Allow log on through Terminal Services
        /// SeRemoteShutdownPrivilege Force shutdown from a remote system
        /// SeRestorePrivilege Restore files and directories
        /// SeSecurityPrivilege Manage auditing and security log
        /// SeServiceLogonRight Log on as a service
        /// SeShutdownPrivilege Shut down the system
        /// SeSyncAgentPrivilege Synchronize directory service data
        /// SeSystemEnvironmentPrivilege Modify firmware environment values
        /// SeSystemProfilePrivilege Profile system performance
        /// SeSystemtimePrivilege Change the system time
        /// SeTakeOwnershipPrivilege Take ownership of files or other objects
        /// SeTcbPrivilege Act as part of the operating system
        /// SeTimeZonePrivilege Change the time zone
        /// SeTrustedCredManAccessPrivilege Access Credential Manager as a trusted caller
        /// SeUndockPrivilege Remove computer from docking station
        /// SeUnsolicitedInputPrivilege Not applicable
        /// </param>
        public static void SetRight(string accountName, string privilegeName)
        {
            // The controller is disposed whether or not SetRight throws. Common privilege names
            // are available as constants on LocalSecurityAuthorityRights.
            using (LocalSecurityAuthorityController controller = new LocalSecurityAuthorityController())
            {
                controller.SetRight(accountName, privilegeName);
            }
        }
    }
}
