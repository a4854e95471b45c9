/*
 * Wraps one SFTP session for a single connection group: ConnectAsync checks the group's host and
 * authentication settings, builds the SSH.NET connection info (direct or through a proxy) and
 * opens the connection. It stores the client in one field that the listing, lookup and download
 * methods all share. Those methods must run after ConnectAsync succeeds, because each first checks
 * that the stored client exists and is connected and throws otherwise. Remote entries are copied
 * into the agent's own entry model, so callers never handle SSH.NET file objects. Disposing
 * disconnects, ignores any disconnect error, then releases and clears the client.
 */
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Serilog;
using System.Text;
using ISshClient = Gallerel.Agent.FileFolder.Abstractions.ISshClient;
using ConnectionInfo = Renci.SshNet.ConnectionInfo;

namespace Gallerel.Agent.FileFolder.Factories
{
    /// <summary>
    /// Real SSH.NET wrapper implementation.
    /// </summary>
    public sealed class SshClient(SshConnectionGroup group) : ISshClient, IAsyncDisposable
    {
        /// <summary>
        /// Null until ConnectAsync builds it and again after DisposeAsync; EnsureConnected reads it
        /// to gate every file operation.
        /// </summary>
        private SftpClient? _client;

        /// <summary>
        /// Yields null before ConnectAsync has created a client.
        /// </summary>
        public string? ServerVersion => _client?.ConnectionInfo?.ServerVersion;

        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            // The host is checked first, so a missing host is reported before any authentication
            // problem.
            if (string.IsNullOrWhiteSpace(group.Host))
            {
                throw new InvalidOperationException("SSH Host is required but not configured");
            }

            var authenticationMethods = new List<AuthenticationMethod>();

            // Rejecting the case where both flags are off keeps the authentication method list
            // from ever being empty.
            if (group.UseUsernamePasswordEnabled == false && group.UsePrivateKeyEnabled == false)
            {
                throw new InvalidOperationException("Failed to Create the SFTP client, at least one authentication method is required");
            }
            
            // When both flags are on, the password method is added first and the key method
            // second, and both use the same username.
            if (group.UseUsernamePasswordEnabled)
            {
                authenticationMethods.Add(new PasswordAuthenticationMethod(group.Username, group.Password));
            }

            if (group.UsePrivateKeyEnabled)
            {
                // The key text must be present; a blank passphrase only means the key is read
                // without one.
                if (string.IsNullOrWhiteSpace(group.PrivateKey))
                {
                    throw new InvalidOperationException("SFTP Key file authentication is enabled. Private key is required");
                }

                // The key is held as text in settings, not as a file path, so it is turned into
                // UTF-8 bytes and parsed from memory; the stream is disposed when this block ends.
                using var keyStream = new MemoryStream(Encoding.UTF8.GetBytes(group.PrivateKey));
                
                PrivateKeyFile privateKeyFile;

                // A blank or whitespace passphrase selects the constructor without one, so
                // whitespace is never used as a passphrase.
                if (string.IsNullOrWhiteSpace(group.PassPhrase))
                {
                    privateKeyFile = new PrivateKeyFile(keyStream);
                }
                else
                {
                    privateKeyFile = new PrivateKeyFile(keyStream, group.PassPhrase);
                }

                authenticationMethods.Add(new PrivateKeyAuthenticationMethod(group.Username, privateKeyFile));
            }

            ConnectionInfo connectionInfo;

            // Build connection info
            if (group.ProxyType == Settings.Configurations.ProxyType.None)
            {
                connectionInfo = new ConnectionInfo(
                    group.Host,
                    group.Port,
                    group.Username,
                    authenticationMethods.ToArray());
            }
            else
            {
                // Proxy host, port and credentials are passed as configured; MapProxyType converts
                // the agent's proxy enum to SSH.NET's.
                connectionInfo = new ConnectionInfo(
                    group.Host,
                    group.Port,
                    group.Username,
                    MapProxyType(group.ProxyType),
                    group.ProxyHost,
                    group.ProxyPort,
                    group.ProxyUsername,
                    group.ProxyPassword,
                    authenticationMethods.ToArray());
            }

            // The client is created here rather than in the constructor, so building an SshClient
            // never touches the network.
            _client = new SftpClient(connectionInfo);

            // Async connection pattern
            await Task.Run(() =>
            {
                _client.Connect();  // Blocking operation wrapped in Task
            }, cancellationToken);
        }

        /// <summary>
        /// Returns a completed task because the disconnect runs synchronously; it does nothing when
        /// the client was never created or is already disconnected.
        /// </summary>
        public Task DisconnectAsync(CancellationToken cancellationToken)
        {
            if (_client != null && _client.IsConnected)
            {
                _client.Disconnect();
            }

            return Task.CompletedTask;
        }

        public Task<List<SshDirectoryEntry>> ListDirectoryAsync(
            string path,
            CancellationToken cancellationToken)
        {
            // Throws before the client is touched, so a call without a live connection fails with
            // a clear message instead of a null reference.
            EnsureConnected();

            // Entries named "." and ".." are dropped so only real children remain, and the whole
            // listing is fetched before the task is returned.
            var entries = _client!
                .ListDirectory(path)
                .Where(f => f.Name != "." && f.Name != "..")
                .Select(MapToEntry)
                .ToList();

            return Task.FromResult(entries);
        }

        public Task<SshDirectoryEntry?> GetFileInfoAsync(
            string fullPath,
            CancellationToken cancellationToken)
        {
            EnsureConnected();

            // A missing path is reported as null rather than as an exception; any other exception
            // still propagates.
            try
            {
                var file = _client!.Get(fullPath);
                return Task.FromResult<SshDirectoryEntry?>(MapToEntry(file));
            }
            catch (SftpPathNotFoundException)
            {
                return Task.FromResult<SshDirectoryEntry?>(null);
            }
        }

        public async Task DownloadToStreamAsync(
            string remotePath,
            Stream destination,
            CancellationToken cancellationToken)
        {
            EnsureConnected();

            // The remote stream is disposed after the copy; the caller keeps ownership of
            // destination, which is written from its current position.
            using var sourceStream = _client!.OpenRead(remotePath);
            await sourceStream.CopyToAsync(destination, cancellationToken);
        }

        public async ValueTask DisposeAsync()
        {
            // Repeated disposal does nothing after the first call, because the field is cleared at
            // the end.
            if (_client != null)
            {
                try
                {
                    await DisconnectAsync(CancellationToken.None);
                }
                catch
                {
                    // Ignore disconnect errors during dispose
                }

                _client.Dispose();
                _client = null;
            }
        }

        private void EnsureConnected()
        {
            if (_client is null || _client.IsConnected == false)
            {
                throw new InvalidOperationException("SFTP client is not connected. Call ConnectAsync before listing files.");
            }
        }

        /// <summary>
        /// Each type flag is copied on its own, so callers can tell files, folders, links and
        /// special entries apart without SSH.NET types.
        /// </summary>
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
            IsBlockDevice = f.IsBlockDevice
        };

        private static ProxyTypes MapProxyType(Settings.Configurations.ProxyType proxyType)
        {
            return proxyType switch
            {
                Gallerel.Agent.FileFolder.Settings.Configurations.ProxyType.Socks4 => ProxyTypes.Socks4,
                Gallerel.Agent.FileFolder.Settings.Configurations.ProxyType.Socks5 => ProxyTypes.Socks5,
                Gallerel.Agent.FileFolder.Settings.Configurations.ProxyType.Http => ProxyTypes.Http,
                _ => ProxyTypes.None // Should not be used since we check for None in the caller
            };
        }
    }
}
