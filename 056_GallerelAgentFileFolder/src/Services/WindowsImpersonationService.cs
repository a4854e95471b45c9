using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Exceptions;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Provides Windows impersonation for UNC path access using LogonUser and WindowsIdentity.Impersonate.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class WindowsImpersonationService : IWindowsImpersonationService
{
    private readonly ILogger<WindowsImpersonationService> _logger;

    // LOGON32_LOGON_INTERACTIVE = 2: Required for UNC path access
    private const int LOGON32_LOGON_INTERACTIVE = 2;
    // LOGON32_LOGON_NEW_CREDENTIALS = 9: Token suited for outbound authentication only.
    private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
    private const int LOGON32_PROVIDER_DEFAULT = 0;

    [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LogonUser(
        string lpszUsername,
        string lpszDomain,
        string lpszPassword,
        int dwLogonType,
        int dwLogonProvider,
        out SafeAccessTokenHandle phToken);

    /// <summary>
    /// Initializes a new instance of the <see cref="WindowsImpersonationService"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public WindowsImpersonationService(ILogger<WindowsImpersonationService> logger)
    {
        ArgumentNullException.ThrowIfNull(logger);
        _logger = logger;
    }

    /// <inheritdoc/>
    public T ExecuteImpersonated<T>(Impersonation impersonation, Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(impersonation);
        ArgumentNullException.ThrowIfNull(action);

        // When disabled, the action runs under the service's own identity and no logon is
        // attempted.
        if (!impersonation.Enabled)
        {
            return action();
        }

        var (domain, username) = ParseDomainUser(impersonation.DomainUser);

        _logger.LogDebug(
            "Attempting impersonation as {Domain}\\{Username}",
            domain ?? ".",
            username);

        // "." makes LogonUser check the local account database when no domain was given.
        var standardSuccess = LogonUser(
            username,
            domain ?? ".",
            impersonation.Password,
            LOGON32_LOGON_INTERACTIVE,
            LOGON32_PROVIDER_DEFAULT,
            out var standardToken);

        if (!standardSuccess)
        {
            // Read the error code before any other interop call can overwrite it.
            var errCode = Marshal.GetLastWin32Error();
            throw SmbAuthenticationException.FromWin32Error(
                SmbAuthenticationMode.Impersonation,
                impersonation.DomainUser,
                errCode);
        }

        // The token is disposed once RunImpersonated returns or throws. Work the action defers,
        // such as a lazy sequence or an unfinished task, runs after impersonation has ended.
        using (standardToken)
        {
            _logger.LogDebug("LogonUser succeeded, executing action under impersonation");
            return WindowsIdentity.RunImpersonated(standardToken, action);
        }
    }

    /// <inheritdoc/>
    public T ExecuteWithNetworkCredential<T>(string uncPath, Impersonation credential, Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(credential);
        ArgumentNullException.ThrowIfNull(action);

        // A null or blank path skips the connection and runs the action directly. A path that is
        // not UNC is not rejected here.
        if (!credential.Enabled || string.IsNullOrWhiteSpace(uncPath))
        {
            return action();
        }

        var (domain, username) = ParseDomainUser(credential.DomainUser);
        var networkCredential = CreateNetworkCredential(username, credential.Password, domain);

        _logger.LogDebug(
            "Establishing network connection to {UncPath} as {Username}",
            uncPath,
            credential.DomainUser);

        // NetworkConnection handles credential-conflict via WNetCancelConnection2(force=TRUE).
        // If that is still not enough (e.g. IPC$ is also holding a conflicting session), the
        // NetworkConnection constructor additionally tries disconnecting the IPC$ share.
        using var connection = new NetworkConnection(uncPath, networkCredential, _logger);
        // The connection is cancelled as soon as this method returns, so all share access must
        // complete inside the action.
        return action();
    }

    /// <inheritdoc/>
    public bool IsUncPath(string path)
    {
        // Only a leading double backslash counts, so drive-letter and relative paths return false.
        return !string.IsNullOrWhiteSpace(path) && path.StartsWith(@"\\", StringComparison.Ordinal);
    }

    #region Private Methods

    /// <summary>
    /// Parses a domain\user or user@domain format into separate domain and username components.
    /// </summary>
    /// <param name="domainUser">The combined domain and username string.</param>
    /// <returns>A tuple containing the domain and username (domain may be null for local accounts).</returns>
    private static (string? Domain, string Username) ParseDomainUser(string domainUser)
    {
        // A blank value yields an empty user name, which is passed on to the logon call unchanged.
        if (string.IsNullOrWhiteSpace(domainUser))
        {
            return (null, string.Empty);
        }

        // Check for domain\username format
        var backslashIndex = domainUser.IndexOf('\\');
        // The index must be above zero, so a leading backslash is not a separator. Backslash is
        // checked before @, so "CORP\svc" gives ("CORP", "svc") and "CORP\svc@x" gives ("CORP",
        // "svc@x").
        if (backslashIndex > 0)
        {
            var domain = domainUser[..backslashIndex];
            var username = domainUser[(backslashIndex + 1)..];
            return (domain, username);
        }

        // Check for username@domain format
        var atIndex = domainUser.IndexOf('@');
        // A leading @ is not a separator either, so such a value falls through as a local user
        // name.
        if (atIndex > 0)
        {
            var username = domainUser[..atIndex];
            var domain = domainUser[(atIndex + 1)..];
            return (domain, username);
        }

        // No domain specified - treat as local account
        return (null, domainUser);
    }

    /// <summary>
    /// Creates a NetworkCredential with proper domain handling.
    /// </summary>
    /// <param name="username">The username without domain.</param>
    /// <param name="password">The password.</param>
    /// <param name="domain">The domain (may be null for local accounts).</param>
    /// <returns>A configured NetworkCredential instance.</returns>
    private static System.Net.NetworkCredential CreateNetworkCredential(
        string username,
        string password,
        string? domain)
    {
        // A blank domain leaves NetworkCredential.Domain empty, so NetworkConnection sends the
        // bare user name.
        return string.IsNullOrWhiteSpace(domain)
            ? new System.Net.NetworkCredential(username, password)
            : new System.Net.NetworkCredential(username, password, domain);
    }

    #endregion
}
