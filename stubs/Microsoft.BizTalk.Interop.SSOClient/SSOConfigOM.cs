// Stand-in for the Enterprise SSO client's configuration object model (a COM server of BizTalk Server, Windows only,
// not served): creating SSOConfigOM fails with "class not registered", as on a machine without the SSO client.
using System.Runtime.InteropServices;

namespace Microsoft.EnterpriseSingleSignOn.Interop
{
    public interface ISSOConfigOM
    {
        void GetServerStatus(int flags, out string pstrServer, out string pstrSqlServer, out string pstrSqlDatabase, out string pstrAccount,
            out string pstrAdminGroup, out string pstrAffiliateAdminGroup, out string pstrVersion, out int pEventCountWarning, out int pEventCountError,
            out int pEventCountAudit, out int pAuditLevel, out int pTicketTimeout, out int pMaxConnections, out int pFlags, out int pStatus);
    }

    public class SSOConfigOM : ISSOConfigOM
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public SSOConfigOM()
        {
            throw new COMException("Class not registered: the Enterprise SSO client is not installed.", REGDB_E_CLASSNOTREG);
        }

        public void GetServerStatus(int flags, out string pstrServer, out string pstrSqlServer, out string pstrSqlDatabase, out string pstrAccount,
            out string pstrAdminGroup, out string pstrAffiliateAdminGroup, out string pstrVersion, out int pEventCountWarning, out int pEventCountError,
            out int pEventCountAudit, out int pAuditLevel, out int pTicketTimeout, out int pMaxConnections, out int pFlags, out int pStatus)
            => throw new COMException("Class not registered: the Enterprise SSO client is not installed.", REGDB_E_CLASSNOTREG);
    }
}
