/*
 * Queries the local Enterprise SSO configuration object for server status and packs the result
 * into an SsoServiceInfo, so callers never handle COM errors themselves. On success it copies the
 * server, SQL server, database, account and event counts, and decodes two status bits. If the COM
 * class is not registered, it flags the SSO client as missing. Any other exception becomes a
 * failed result that carries the exception message.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.EnterpriseSingleSignOn.Interop;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

/// <summary>
/// Pulls Enterprise SSO status out of the local SSO Config OM via
/// <c>SSOConfigOM.GetServerStatus</c>.
/// </summary>
internal static class SsoInteropProbe
{
    // Status bit flags
    private const int SSO_STATUS_FLAG_ONLINE              = 0x00000001;
    private const int SSO_STATUS_FLAG_SECRET_SERVER_RUNNING = 0x00000002;

    // HRESULT for "Class is not registered" - returned when SSOConfigOM component is missing.
    private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

    public static SsoServiceInfo Probe()
    {
        var info = new SsoServiceInfo();

        try
        {
            // Creating the COM object is where a missing SSO registration surfaces as
            // REGDB_E_CLASSNOTREG, which the first catch handles.
            var om = (ISSOConfigOM)new SSOConfigOM();

            om.GetServerStatus(
                0,
                out var pstrServer,
                out var pstrSqlServer,
                out var pstrSqlDatabase,
                out var pstrAccount,
                out _,
                out _,
                out _,
                out var pEventCountWarning,
                out var pEventCountError,
                out _,
                out _,
                out _,
                out _,
                out _,
                out var pStatus);

            info.ProbeSucceeded           = true;
            info.ServerName               = pstrServer;
            info.SqlServer                = pstrSqlServer;
            info.SqlDatabase              = pstrSqlDatabase;
            info.ServiceAccount           = pstrAccount;
            info.EventCountWarning        = pEventCountWarning;
            info.EventCountError          = pEventCountError;
            // pStatus is a bit mask: for example 3 sets both flags, while 1 means online with the
            // secret server not running.
            info.IsOnline                 = (pStatus & SSO_STATUS_FLAG_ONLINE) != 0;
            info.IsSecretServerRunning    = (pStatus & SSO_STATUS_FLAG_SECRET_SERVER_RUNNING) != 0;
        }
        catch (COMException coex) when (coex.HResult == REGDB_E_CLASSNOTREG)
        {
            info.ProbeSucceeded = false;
            info.IsClientMissing = true;
            info.DiagnosticMessage = "The Enterprise SSO client is not installed on the agent host. Install the SSO client (part of BizTalk Server) so the agent can query SSO status.";
        }
        catch (Exception ex)
        {
            info.ProbeSucceeded = false;
            info.DiagnosticMessage = "Failed to query the Enterprise SSO system: " + ex.Message;
        }

        return info;
    }
}
