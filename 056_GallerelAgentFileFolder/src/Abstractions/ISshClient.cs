using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// SFTP client abstraction over SSH.NET, hiding library types from consumers.
/// </summary>
public interface ISshClient : IAsyncDisposable
{
	/// <summary>
	/// Opens the SSH connection and authenticates the user (and optionally the server fingerprint).
	/// </summary>
	Task ConnectAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Closes the SFTP channel and SSH session cleanly.
	/// </summary>
	Task DisconnectAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Lists the immediate children of <paramref name="path"/>.
	/// Recursion is handled by the SFTP visitor pipeline.
	/// </summary>
	Task<List<SshDirectoryEntry>> ListDirectoryAsync(string path, CancellationToken cancellationToken);

	/// <summary>
	/// Retrieves a single file's metadata.
	/// </summary>
	Task<SshDirectoryEntry> GetFileInfoAsync(string fullPath, CancellationToken cancellationToken);

	/// <summary>
	/// Downloads a remote file's contents into <paramref name="destination"/>.
	/// Does not close/dispose the destination stream.
	/// </summary>
	Task DownloadToStreamAsync(string remotePath, Stream destination, CancellationToken cancellationToken);

	/// <summary>
	/// Gets the SFTP server version string (if available after connect).
	/// </summary>
	string ServerVersion { get; }
}
