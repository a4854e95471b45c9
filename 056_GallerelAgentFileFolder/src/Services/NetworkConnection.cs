using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Exceptions;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Represents a network connection to a UNC share with automatic cleanup.
/// Uses WNetAddConnection2 to establish a network session for remote file access.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class NetworkConnection : IDisposable
{
    private readonly string _networkPath;
    private readonly ILogger _logger;
    private bool _disposed;

    private const int RESOURCETYPE_DISK = 0x00000001;

    /// <summary>Winerror.h ERROR_SESSION_CREDENTIAL_CONFLICT: returned by WNetAddConnection2
    /// when the same user attempts to connect to the same server with different credentials.</summary>
    private const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

    /// <summary>
    /// Field order and Unicode marshalling must match the Win32 NETRESOURCE layout used by the
    /// wide-character entry points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string? lpLocalName;
        public string? lpRemoteName;
        public string? lpComment;
        public string? lpProvider;
    }

    /// <summary>
    /// There is no SetLastError here because both functions return their error code directly, with
    /// 0 meaning success.
    /// </summary>
    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2(
        ref NETRESOURCE netResource,
        string? password,
        string? username,
        int flags);

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetCancelConnection2(
        string lpName,
        int dwFlags,
        [MarshalAs(UnmanagedType.Bool)] bool fForce);

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkConnection"/> class.
    /// </summary>
    /// <param name="networkPath">The UNC path to connect to.</param>
    /// <param name="credentials">The network credentials.</param>
    /// <param name="logger">The logger instance.</param>
    public NetworkConnection(string networkPath, System.Net.NetworkCredential credentials, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(networkPath);
        ArgumentNullException.ThrowIfNull(credentials);
        ArgumentNullException.ThrowIfNull(logger);

        _networkPath = networkPath;
        _logger = logger;

        // With no local name, no drive letter is mapped. Only dwType and lpRemoteName are set.
        var netResource = new NETRESOURCE
        {
            dwType = RESOURCETYPE_DISK,
            lpRemoteName = networkPath
        };

        var username = string.IsNullOrWhiteSpace(credentials.Domain)
            ? credentials.UserName
            : $@"{credentials.Domain}\{credentials.UserName}";

        // Flags 0 means the connection is not remembered in the user profile.
        var result = WNetAddConnection2(ref netResource, credentials.Password, username, 0);

        // Error 1219: ERROR_SESSION_CREDENTIAL_CONFLICT
        // The same user is already connected to the server with a different credential.
        // Disconnect and retry with the configured credential.
        if (result == ERROR_SESSION_CREDENTIAL_CONFLICT)
        {
            _logger.LogWarning(
                "Multiple connections to a server or shared resource by the same user, using more than one user name, are not allowed. Attempting to disconnect '{NetworkPath}' and retry.",
                networkPath);

            // Force cancels even with open files. Its result is not checked, and the retry decides
            // the outcome.
            WNetCancelConnection2(networkPath, 0, true);
            result = WNetAddConnection2(ref netResource, credentials.Password, username, 0);

            // If still conflicting, the server also holds an IPC$ session under different
            // credentials. Disconnect IPC$ as well and retry.
            if (result == ERROR_SESSION_CREDENTIAL_CONFLICT)
            {
                // For "\\fs01\share\dir", Uri gives Host "fs01", so "\\fs01\IPC$" is cancelled. A
                // path Uri cannot parse throws UriFormatException here rather than an
                // authentication error.
                Uri? uri = new Uri(networkPath);
                var server = uri.Host;
                var ipcPath = $@"\\{server}\IPC$";
                _logger.LogWarning(
                    "Still failing with credential conflict. Attempting to disconnect '{IpcShare}' and retry.",
                    ipcPath);

                WNetCancelConnection2(ipcPath, 0, true);
                result = WNetAddConnection2(ref netResource, credentials.Password, username, 0);
            }
        }

        // Any remaining error, including a third conflict, becomes an authentication error
        // carrying the combined user name. Because the constructor throws, no Dispose runs for it.
        if (result != 0)
        {
            throw SmbAuthenticationException.FromWin32Error(
                SmbAuthenticationMode.NetworkCredential,
                username,
                result);
        }

        _logger.LogDebug("Successfully connected to network path: {NetworkPath}", networkPath);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Forced, so open handles do not keep the session alive after the action.
        var result = WNetCancelConnection2(_networkPath, 0, true);

        if (result != 0)
        {
            _logger.LogWarning(
                "Failed to disconnect from network path {NetworkPath}. Error code: {ErrorCode}",
                _networkPath,
                result);
        }
        else
        {
            _logger.LogDebug("Disconnected from network path: {NetworkPath}", _networkPath);
        }

        // This is set even after a failed cancel, so a repeated Dispose does not try again.
        _disposed = true;
    }
}
