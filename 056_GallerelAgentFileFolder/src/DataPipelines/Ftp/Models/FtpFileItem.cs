using System;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

/// <summary>
/// Represents a file or directory item on an FTP server.
/// </summary>
public sealed class FtpFileItem
{
    /// <summary>
    /// Name of the item (without path).
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Full path on FTP server.
    /// </summary>
    public required string FullName { get; init; }

    /// <summary>
    /// Size in bytes. Always 0 for directories.
    /// </summary>
    public required long Size { get; init; }

    /// <summary>
    /// Last modification time from FTP server.
    /// </summary>
    public required DateTime Modified { get; set; }

    /// <summary>
    /// Type of the item (File, Directory, etc.).
    /// </summary>
    public required FtpFileItemType Type { get; init; }
}
