using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using Microsoft.Win32.SafeHandles;

namespace Gallerel.Libraries.Common.Windows.Security;

/// <summary>
/// Win32 logon types (LOGON32_LOGON_*); the numbers are Windows'.
/// </summary>
public enum LogonTypes
{
    LOGON32_LOGON_BATCH = 4
}

/// <summary>
/// Windows sign-in for impersonation: the account is signed in with advapi32's LogonUser
/// (Windows only) and its token is impersonated.
/// </summary>
public static class Impersonation
{
    /// <summary>
    /// Win32 logon types (LOGON32_LOGON_*) in the form the agents name them; the numbers are Windows'.
    /// </summary>
    public enum LogonTypes
    {
        Interactive = 2,
        Batch = 4,
        NewCredentials = 9,
        NewCredential = 9,
        LOGON32_LOGON_NEW_CREDENTIALS = 9,
        LOGON32_LOGON_NEW_CREDENTIALS_INBOUND = 9
    }

    /// <summary>
    /// Win32 logon providers (LOGON32_PROVIDER_*); the numbers are Windows'.
    /// </summary>
    public enum LogonProviderTypes
    {
        WinNT50 = 3
    }

    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LogonUser(string userName, string domain, string password, Security.LogonTypes logonType, int logonProvider, out SafeAccessTokenHandle token);

    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LogonUser(string userName, string domain, string password, LogonTypes logonType, int logonProvider, out SafeAccessTokenHandle token);

    /// <summary>
    /// Signs the account in; an empty domain means the local machine. Failure throws with the
    /// Win32 error.
    /// </summary>
    private static SafeAccessTokenHandle Logon(string domain, string user, string password, LogonTypes logonType)
    {
        if (!LogonUser(user, string.IsNullOrWhiteSpace(domain) ? "." : domain, password, logonType, 0, out var token))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        return token;
    }

#if NET48
    /// <summary>
    /// Impersonates the account until the returned context is disposed.
    /// </summary>
    public static WindowsImpersonationContext WithAccountv2(DomainUser domainUser, string password, LogonTypes logonType = LogonTypes.Interactive)
    {
        using (var token = Logon(domainUser.GetDomain(), domainUser.GetUser(), password, logonType))
            return new WindowsIdentity(token.DangerousGetHandle()).Impersonate();
    }
#endif

    /// <summary>
    /// Signs the account in and out: 0 when it signs in, else the Win32 error code.
    /// </summary>
    public static int TestAccount(DomainUser domainUser, string password, LogonTypes logonType)
    {
        try
        {
            using (Logon(domainUser.GetDomain(), domainUser.GetUser(), password, logonType))
                return 0;
        }
        catch (Win32Exception ex)
        {
            return ex.NativeErrorCode;
        }
    }

    /// <summary>
    /// Runs the action as the account.
    /// </summary>
    public static void ImpersonateUser(string domain, string user, string password, LogonTypes logonType, Action action)
    {
        using (var token = Logon(domain, user, password, logonType))
            WindowsIdentity.RunImpersonated(token, action);
    }
}
