using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Gallerel.Libraries.Common.Windows.Security;

/// <summary>
/// Win32 logon types (LOGON32_LOGON_*); the numbers are Windows'.
/// </summary>
public enum LogonTypes
{
    LOGON32_LOGON_BATCH = 4,
    Batch = LOGON32_LOGON_BATCH
}

/// <summary>
/// Win32 logon providers (LOGON32_PROVIDER_*); the numbers are Windows'.
/// </summary>
public enum LogonProviderTypes
{
    WinNT50 = 3
}

/// <summary>
/// Windows sign-in for impersonation (advapi32; Windows only).
/// </summary>
public static class Impersonation
{
    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LogonUser(string userName, string domain, string password, LogonTypes logonType, int logonProvider, out SafeAccessTokenHandle token);
}
