using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Abstraction over FTP/FTPS client. Hides FluentFTP types and provides
/// a stable async API for connection and file enumeration.
/// </summary>
public interface IFtpClient : IAsyncDisposable
{
	/// <summary>
	/// Connects and authenticates the FTP/FTPS session.
	/// Configures encryption, connection mode, proxy, and timeout.
	/// </summary>
	Task ConnectAsync(FtpLocationConfiguration config, CancellationToken cancellationToken);

	/// <summary>
	/// Disconnects the FTP/FTPS session cleanly.
	/// </summary>
	Task DisconnectAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Lists entries at the specified remote path.
	/// </summary>
	/// <param name="path">Remote path (folder).</param>
	/// <param name="recursive">Recursively enumerate subdirectories.</param>
	Task<List<FtpFileItem>> GetListingAsync(string path, bool recursive, CancellationToken cancellationToken);

	/// <summary>
	/// Downloads a remote file to the supplied destination stream.
	/// The caller is responsible for the lifetime of the stream (this method does NOT dispose it).
	/// </summary>
	Task DownloadToStreamAsync(string remotePath, Stream destination, CancellationToken cancellationToken);
}
