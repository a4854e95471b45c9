/*
 * Holds a DOMAIN\User credential and applies it to remote access in three ways: as WMI connection
 * options, as an impersonated network identity for the duration of a delegate, and as credentials
 * for an event log session. Every helper takes a nullable account and falls back to the current
 * identity when it is null, so callers can pass an optional account straight through. The
 * constructor splits the name once into Domain and User, which LogonUser and EventLogSession take
 * separately, while WMI receives the combined UserName. IsAccessDenied lets callers recognise
 * permission failures across the exception types these routes produce.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace Gallerel.MonitoringAgent.WindowsServer.IIS
{
    /// <summary>
    /// Credentials of an account used to reach a remote server instead of the current identity.
    /// </summary>
    public sealed class ServerAccount
    {
        /// <summary>
        /// Logon type that clones the current token and uses the given credentials for outbound network connections only.
        /// </summary>
        private const int Logon32LogonNewCredentials = 9;

        /// <summary>The WinNT 5.0 logon provider.</summary>
        private const int Logon32ProviderWinNt50 = 3;

        /// <summary>Returns connection options carrying the account's credentials, if an account is given.</summary>
        /// <param name="account">The account.</param>
        /// <param name="options">The options.</param>
        public static ConnectionOptions ConnectionOptionsFor(ServerAccount account, ConnectionOptions options)
        {
            // The given options object is modified and returned, not copied, and a null one is
            // replaced by fresh defaults; with a null account no credentials are set and WMI
            // connects as the current identity.
            options ??= new ConnectionOptions();
            if (account != null)
            {
                options.Username = account.UserName;
                options.Password = account.Password;
            }

            return options;
        }

        /// <summary>Connection options for the account on fresh defaults.</summary>
        public static ConnectionOptions ConnectionOptionsFor(ServerAccount account) => ConnectionOptionsFor(account, null);

        /// <summary>
        /// Runs an action under the network identity of an account.
        /// </summary>
        /// <remarks>Impersonation is thread-bound and reverts when this call returns. The token is dropped when the method returns.</remarks>
        /// <exception cref="Win32Exception">The account cannot be logged on.</exception>
        public static T RunAsNetworkUser<T>(ServerAccount account, Func<T> action)
        {
            // With no account the delegate runs directly on the current identity, with no logon or
            // impersonation.
            if (account == null)
            {
                return action();
            }

            // LogonUser takes the split Domain and User rather than the combined UserName.
            if (!LogonUser(account.User, account.Domain, account.Password, Logon32LogonNewCredentials, Logon32ProviderWinNt50, out SafeAccessTokenHandle token))
            {
                // The error code is read right after the failed call and before Dispose, so no
                // later call can change it.
                var error = Marshal.GetLastWin32Error();
                // The out handle is disposed on the failure path too, because the out parameter is
                // always assigned.
                token.Dispose();
                throw new Win32Exception(error, $"Cannot start a network logon for the account '{account.UserName}'.");
            }

            using (token)
            {
                // RunImpersonated reverts when the delegate returns or throws, and the token is
                // disposed afterwards; work the delegate defers, such as a lazily evaluated
                // sequence, runs later under the caller's own identity.
                return WindowsIdentity.RunImpersonated(token, action);
            }
        }

        /// <summary>Returns a value indicating whether an exception means access was denied.</summary>
        /// <param name="ex">The exception.</param>
        public static bool IsAccessDenied(Exception ex)
        {
            // Three shapes count as access denied: UnauthorizedAccessException, a COMException
            // whose ErrorCode is 0x80070005, which as a signed int is -2147024891 and so needs
            // unchecked to compile, or a ManagementException with AccessDenied status. Since &&
            // binds tighter than ||, each type test pairs with its own code check; inner
            // exceptions are not inspected.
            if (ex is UnauthorizedAccessException)
            {
                return true;
            }

            // Access denied may arrive as a COM exception with HRESULT 0x80070005 or as a WMI access denied status.
            return ex is COMException com && com.ErrorCode == unchecked((int)0x80070005) || ex is ManagementException te && te.ErrorCode == ManagementStatus.AccessDenied;
        }

        /// <summary>
        /// Opens an event log session, using the account's credentials when an account is given.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="account">The account.</param>
        /// <returns>An <see cref="System.Diagnostics.Eventing.Reader.EventLogSession"/></returns>
        public static System.Diagnostics.Eventing.Reader.EventLogSession OpenEventLogSession(string address, ServerAccount account)
        {
            if (account == null)
            {
                // Without an account the session uses the current identity.
                return new System.Diagnostics.Eventing.Reader.EventLogSession(address);
            }

            // The password is copied character by character into a SecureString, which the
            // credentialed EventLogSession constructor takes, and then made read-only; Password
            // has to be non-null here or the loop throws.
            var securePassword = new SecureString();
            foreach (var character in account.Password)
            {
                securePassword.AppendChar(character);
            }

            securePassword.MakeReadOnly();
            // Domain and User are passed separately, and SessionAuthentication.Default leaves the
            // choice of authentication protocol to the system.
            return new System.Diagnostics.Eventing.Reader.EventLogSession(address, account.Domain, account.User, securePassword, System.Diagnostics.Eventing.Reader.SessionAuthentication.Default);
        }

        /// <summary>
        /// Logs a user on to the local machine for delegated (network-credential) access.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out SafeAccessTokenHandle token);

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerAccount"/> class.
        /// </summary>
        /// <param name="userName">DOMAIN\User.</param>
        /// <param name="password">The password.</param>
        public ServerAccount(string userName, string password)
        {
            // Both properties are set before validation, but a rejected name throws from the
            // constructor, so no partly built instance is ever returned.
            this.UserName = userName;
            this.Password = password;

            // Everything up to the first backslash is the domain, the rest is the user.
            var separator = userName?.IndexOf('\\') ?? -1;
            // The null-conditional gives -1 for a null name, and short-circuiting keeps
            // userName.Length from being read then. Rejected: no backslash (-1), a leading
            // backslash (0) or a trailing one. Example: LAB\monitor gives separator 3, Domain LAB
            // and User monitor; A\B\C gives Domain A and User B\C.
            if (separator <= 0 || separator == userName.Length - 1)
            {
                throw new InvalidOperationException($"The user name '{userName}' is not in the form DOMAIN\\User.");
            }

            this.Domain = userName.Substring(0, separator);
            this.User = userName.Substring(separator + 1);
        }

        /// <summary>Gets the name of the user</summary>
        public string UserName { get; }

        /// <summary>Gets the domain.</summary>
        public string Domain { get; }

        /// <summary>Gets the user name without the domain.</summary>
        public string User { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; }
    }
}
