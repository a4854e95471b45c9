/*
 * Gives the agent an IFtpClient built on FtpWebRequest. ConnectAsync stores the location settings
 * in _config and proves them by listing the root. CreateRequest builds every later request from
 * that stored state, so ConnectAsync must succeed before DownloadToStreamAsync or GetListingAsync.
 * Each operation creates its own request. DisconnectAsync and DisposeAsync only clear the stored
 * settings. GetListingAsync checks the path, then walks directories through
 * GetListingInternalAsync, parsing each detailed listing with FtpListParser.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.FtpClients;

/// <summary>
/// Implementation of IFtpClient using System.Net.FtpWebRequest for FTP/FTPS operations.
/// </summary>
public sealed class SystemNetFtpClient : IFtpClient
{
    /// <summary>
    /// Depth 0 is the path the caller asked for, so listings are fetched for that path plus ten
    /// nested levels. A directory found at depth 10 is listed at depth 11, which returns empty
    /// without sending any request.
    /// </summary>
    private const int MaxRecursionDepth = 10;

    private readonly ILogger<SystemNetFtpClient> _logger;

    /// <summary>
    /// Null means not connected. The public operations check it, and CreateRequest reads it for
    /// host, port, credentials and modes.
    /// </summary>
    private FtpLocationConfiguration _config;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemNetFtpClient"/> class.
    /// </summary>
    public SystemNetFtpClient(ILogger<SystemNetFtpClient> logger)
    {
        this._logger = logger;
    }

    /// <summary>
    /// Opens a connection to the FTP server and stores the configuration for subsequent operations.
    /// </summary>
    public async Task ConnectAsync(FtpLocationConfiguration config, CancellationToken cancellationToken)
    {
        this._logger.LogInformation("Connecting to FTP server {Host}:{Port}", config.Host, config.Port);
        // Assigned before the test request because CreateRequest reads _config rather than the
        // argument.
        this._config = config;

        try
        {
            // Verify connectivity by listing the root directory
            var request = this.CreateRequest(WebRequestMethods.Ftp.ListDirectory, "/");
            using var response = (FtpWebResponse)await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null);

            this._logger.LogInformation("Connected to FTP server {Host} (status: {StatusDescription})", config.Host, response.StatusDescription?.TrimEnd());
        }
        catch (Exception ex)
        {
            // Reset so a failed connect leaves the client unconnected and later calls throw
            // InvalidOperationException instead of reusing bad settings.
            this._config = null;
            this._logger.LogError(ex, "Failed to connect to FTP server {Host}:{Port}", config.Host, config.Port);
            throw;
        }
    }

    /// <summary>
    /// Clears the active connection.
    /// </summary>
    public Task DisconnectAsync(CancellationToken cancellationToken)
    {
        this._config = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Downloads a file from the FTP server and writes the content to the specified stream.
    /// </summary>
    public async Task DownloadToStreamAsync(string remotePath, Stream destination, CancellationToken cancellationToken)
    {
        if (this._config == null)
            throw new InvalidOperationException("FTP client is not connected. Call ConnectAsync first.");

        // The path is rejected here, before any request is built from it.
        FtpPathValidator.ThrowIfPathTraversal(remotePath);

        try
        {
            var request = this.CreateRequest(WebRequestMethods.Ftp.DownloadFile, remotePath);
            using var response = (FtpWebResponse)await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null);
            using var responseStream = response.GetResponseStream();

            // The whole remote body is copied into the caller's stream, which is left open and
            // positioned after the data.
            await responseStream.CopyToAsync(destination, cancellationToken);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Failed to download file {RemotePath}", remotePath);
            throw;
        }
    }

    /// <summary>
    /// Gets a directory listing from the FTP server.
    /// </summary>
    public async Task<List<FtpFileItem>> GetListingAsync(string path, bool recursive, CancellationToken cancellationToken)
    {
        if (this._config == null)
            throw new InvalidOperationException("FTP client is not connected. Call ConnectAsync first.");

        FtpPathValidator.ThrowIfPathTraversal(path);

        try
        {
            var result = await this.GetListingInternalAsync(path, recursive, 0, cancellationToken);
            return result;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Failed to get listing for path {Path}", path);
            throw;
        }
    }

    /// <summary>
    /// Internal recursive method for getting directory listings with depth tracking.
    /// </summary>
    private async Task<List<FtpFileItem>> GetListingInternalAsync(string path, bool recursive, int depth, CancellationToken cancellationToken)
    {
        // For example, a request for /a with recursion lists /a at depth 0 and /a/b at depth 1. A
        // directory eleven levels below /a is reached at depth 11 and contributes nothing.
        if (depth > MaxRecursionDepth)
        {
            this._logger.LogWarning("Maximum FTP recursion depth ({MaxDepth}) reached at path {Path}", MaxRecursionDepth, path);
            return [];
        }

        var result = new List<FtpFileItem>();

        var request = this.CreateRequest(WebRequestMethods.Ftp.ListDirectoryDetails, path);
        using var response = (FtpWebResponse)await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null);
        using var stream = response.GetResponseStream();
        using var reader = new StreamReader(stream);
        var content = await reader.ReadToEndAsync(cancellationToken);

        // Passing the listed path lets the parser give each item a FullName that the recursion
        // below can request directly.
        var items = FtpListParser.Parse(content, path);

        foreach (var item in items)
        {
            // Dot entries point at the current or parent directory, so following them would list
            // the same tree again.
            if (item.Name is "." or "..")
                continue;

            // Results are pre-order: each directory appears before all of its descendants.
            result.Add(item);

            if (recursive && item.Type == FtpFileItemType.Directory)
            {
                var subItems = await this.GetListingInternalAsync(item.FullName, recursive, depth + 1, cancellationToken);
                result.AddRange(subItems);
            }
        }

        return result;
    }

    /// <summary>
    /// Creates a configured FtpWebRequest based on the stored connection configuration.
    /// </summary>
    private FtpWebRequest CreateRequest(string ftpMethod, string path)
    {
        var config = this._config;
        var normalizedPath = path.StartsWith('/') ? path : "/" + path;
        var uri = new Uri($"ftp://{config.Host}:{config.Port}{normalizedPath}");

        var request = (FtpWebRequest)WebRequest.Create(uri);
        request.Method = ftpMethod;
        request.Credentials = new NetworkCredential(config.Username, config.Password);
        // Both timeouts are 90000 milliseconds, that is 90 seconds.
        request.ReadWriteTimeout = 90000;
        request.Timeout = 90000;

        if (config.EncryptionMode != FtpEncryptionMode.None)
        {
            request.EnableSsl = true;
            // This callback is process-wide on ServicePointManager and is replaced on every
            // encrypted request. It accepts a server certificate only when there are no SSL policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback =
                (object _, X509Certificate _, X509Chain _, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        // Only the three active modes turn passive off. Any other value, including one not listed,
        // uses passive mode.
        request.UsePassive = config.ConnectionMode switch
        {
            FtpConnectionMode.AutoActive => false,
            FtpConnectionMode.PORT => false,
            FtpConnectionMode.EPRT => false,
            _ => true
        };

        return request;
    }

    /// <summary>
    /// Asynchronously disposes the FTP client.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        // Disposal does the same as DisconnectAsync, since the client holds no open resources
        // between calls.
        this._config = null;
        return ValueTask.CompletedTask;
    }
}
