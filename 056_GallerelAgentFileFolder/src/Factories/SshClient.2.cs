/*
 * Wraps an SFTP connection for the SSH pipelines behind ISshClient, built from one
 * SshConnectionGroup. ConnectAsync must run first: it checks the group, assembles password and
 * private-key authentication, optionally routes through a proxy, and stores the connected
 * SftpClient in _client. The listing, file-info and download methods call EnsureConnected and then
 * use that same client, mapping SSH.NET file entries to SshDirectoryEntry. DisposeAsync
 * disconnects, disposes and clears the client.
 */
using System.Text;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Gallerel.Agent.FileFolder.Factories;

/// <summary>Wraps SSH.NET <see cref="SftpClient"/> with async helpers used by the SFTP data pipelines.</summary>
public sealed class SshClient : ISshClient
{
    private readonly SshConnectionGroup _group;
    /// <summary>
    /// Null until ConnectAsync creates it and again after DisposeAsync; ServerVersion returns null
    /// in those states.
    /// </summary>
    private SftpClient? _client;

    /// <summary>Initializes a new instance of the <see cref="SshClient"/> class.</summary>
    /// <param name="group">The SSH connection group containing configuration.</param>
    public SshClient(SshConnectionGroup group)
    {
        _group = group;
    }

    /// <inheritdoc />
    public string? ServerVersion => _client?.ConnectionInfo?.ServerVersion;

    /// <inheritdoc />
    public async Task ConnectAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_group.Host))
        {
            throw new InvalidOperationException("SSH Host is required but not configured");
        }

        var authenticationMethods = new List<AuthenticationMethod>();

        // With both flags false there is no way to log in, so this fails before any connection is
        // attempted.
        if (!_group.UseUsernamePasswordEnabled && !_group.UsePrivateKeyEnabled)
        {
            throw new InvalidOperationException(
                "Failed to Create the SFTP client, at least one authentication method is required");
        }

        // With both flags set, password authentication is listed first and the private key second;
        // both use the same Username.
        if (_group.UseUsernamePasswordEnabled)
        {
            authenticationMethods.Add(new PasswordAuthenticationMethod(_group.Username, _group.Password));
        }

        if (_group.UsePrivateKeyEnabled)
        {
            if (string.IsNullOrWhiteSpace(_group.PrivateKey))
            {
                throw new InvalidOperationException("SFTP Key file authentication is enabled. Private key is required");
            }

            // PrivateKey holds the key text itself, not a file path, and is UTF-8 encoded into a
            // stream for PrivateKeyFile. A blank PassPhrase selects the overload without one.
            using var keyStream = new MemoryStream(Encoding.UTF8.GetBytes(_group.PrivateKey));
            var privateKeyFile = string.IsNullOrWhiteSpace(_group.PassPhrase)
                ? new PrivateKeyFile(keyStream)
                : new PrivateKeyFile(keyStream, _group.PassPhrase);

            authenticationMethods.Add(new PrivateKeyAuthenticationMethod(_group.Username, privateKeyFile));
        }

        // ProxyType.Unknown means a direct connection; any other value uses the proxy overload,
        // where MapProxyType turns unrecognised values into ProxyTypes.None.
        var connectionInfo = _group.ProxyType is Settings.Configurations.ProxyType.Unknown
            ? new ConnectionInfo(_group.Host, _group.Port, _group.Username, authenticationMethods.ToArray())
            : new ConnectionInfo(
                _group.Host,
                _group.Port,
                _group.Username,
                MapProxyType(_group.ProxyType),
                _group.ProxyHost,
                _group.ProxyPort,
                _group.ProxyUsername,
                _group.ProxyPassword,
                authenticationMethods.ToArray());

        _client = new SftpClient(connectionInfo);
        // The blocking Connect runs on the thread pool; the token only keeps it from starting when
        // already cancelled and does not interrupt a connect in progress.
        await Task.Run(() => _client.Connect(), cancellationToken);
    }

    /// <inheritdoc />
    public Task DisconnectAsync(CancellationToken cancellationToken)
    {
        // An absent or already closed client is left alone, so this can be called repeatedly.
        if (_client is not null && _client.IsConnected)
        {
            _client.Disconnect();
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<List<SshDirectoryEntry>> ListDirectoryAsync(string path, CancellationToken cancellationToken)
    {
        EnsureConnected();

        // The "." and ".." entries are dropped so callers see only real children; the listing runs
        // synchronously and the token is not consulted.
        var files = _client!.ListDirectory(path)
            .Where(f => f.Name != "." && f.Name != "..")
            .Select(MapToEntry)
            .ToList();

        return Task.FromResult(files);
    }

    /// <inheritdoc />
    public Task<SshDirectoryEntry?> GetFileInfoAsync(string fullPath, CancellationToken cancellationToken)
    {
        EnsureConnected();

        try
        {
            // Only a missing path becomes null; permission and connection errors still propagate.
            var file = _client!.Get(fullPath);
            return Task.FromResult<SshDirectoryEntry?>(MapToEntry(file));
        }
        catch (Renci.SshNet.Common.SftpPathNotFoundException)
        {
            return Task.FromResult<SshDirectoryEntry?>(null);
        }
    }

    /// <inheritdoc />
    public async Task DownloadToStreamAsync(string remotePath, Stream destination, CancellationToken cancellationToken)
    {
        EnsureConnected();

        // The remote stream is disposed when the method returns, after the copy; the destination
        // stream stays open and belongs to the caller.
        using var sourceStream = _client!.OpenRead(remotePath);
        await sourceStream.CopyToAsync(destination, cancellationToken);
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        if (_client is not null)
        {
            // Disconnect errors are swallowed so the client is still disposed; clearing _client
            // afterwards makes a second DisposeAsync do nothing.
            try
            {
                await DisconnectAsync(CancellationToken.None);
            }
            catch
            {
                // Ignore disconnect errors during disposal
            }

            _client.Dispose();
            _client = null;
        }
    }

    /// <summary>
    /// The list, file-info and download methods call this first, so using them before ConnectAsync
    /// or after disposal throws InvalidOperationException.
    /// </summary>
    private void EnsureConnected()
    {
        if (_client is null || !_client.IsConnected)
        {
            throw new InvalidOperationException(
                "SFTP client is not connected. Call ConnectAsync before listing files.");
        }
    }

    private static SshDirectoryEntry MapToEntry(ISftpFile f) => new()
    {
        Name = f.Name,
        FullName = f.FullName,
        Length = f.Length,
        LastWriteTimeUtc = f.LastWriteTimeUtc,
        IsRegularFile = f.IsRegularFile,
        IsDirectory = f.IsDirectory,
        IsSymbolicLink = f.IsSymbolicLink,
        IsSocket = f.IsSocket,
        IsNamedPipe = f.IsNamedPipe,
        IsCharacterDevice = f.IsCharacterDevice,
        IsBlockDevice = f.IsBlockDevice,
    };

    private static ProxyTypes MapProxyType(Settings.Configurations.ProxyType proxyType) => proxyType switch
    {
        Settings.Configurations.ProxyType.Socks4 => ProxyTypes.Socks4,
        Settings.Configurations.ProxyType.Socks5 => ProxyTypes.Socks5,
        Settings.Configurations.ProxyType.Http => ProxyTypes.Http,
        _ => ProxyTypes.None,
    };
}
